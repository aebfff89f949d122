namespace DalviLin.WCF.PortalService {
 
 
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="PortalService.IPortalServiceV3")]
    public interface IPortalServiceV3 {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPortalServiceV3/DeAuthorizeAccelerator", ReplyAction="http://tempuri.org/IPortalServiceV3/DeAuthorizeAcceleratorResponse")]
        void DeAuthorizeAccelerator(System.Guid serviceId, System.Guid entityGuid, string machineId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPortalServiceV3/SendCredentialsEmail", ReplyAction="http://tempuri.org/IPortalServiceV3/SendCredentialsEmailResponse")]
        bool SendCredentialsEmail(System.Guid serviceId, string email);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPortalServiceV3/InitiateClientHandshake", ReplyAction="http://tempuri.org/IPortalServiceV3/InitiateClientHandshakeResponse")]
        bool InitiateClientHandshake(out int checkOffset, out System.Guid serviceId, string clientType, string clientVersion, string machineId, uint checkVal);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPortalServiceV3/CompleteClientHandshake", ReplyAction="http://tempuri.org/IPortalServiceV3/CompleteClientHandshakeResponse")]
        bool CompleteClientHandshake(System.Guid serviceId, uint checkVal);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPortalServiceV3/Authenticate", ReplyAction="http://tempuri.org/IPortalServiceV3/AuthenticateResponse")]
        AuthenticationResultV3 Authenticate(System.Guid serviceId, string loginStr, string passwordHash);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPortalServiceV3/AuthenticateWithSecurityQuestions", ReplyAction="http://tempuri.org/IPortalServiceV3/AuthenticateWithSecurityQuestionsResponse")]
        AuthenticationResultV3 AuthenticateWithSecurityQuestions(System.Guid serviceId, System.Guid userGuid, string a1, string a2, string a3);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IPortalServiceV3/Logout")]
        void Logout(System.Guid serviceId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPortalServiceV3/SetAuthenticatedUser", ReplyAction="http://tempuri.org/IPortalServiceV3/SetAuthenticatedUserResponse")]
        bool SetAuthenticatedUser(System.Guid serviceId, System.Guid userGuid);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPortalServiceV3/ActivationCodeLookup", ReplyAction="http://tempuri.org/IPortalServiceV3/ActivationCodeLookupResponse")]
        string ActivationCodeLookup(System.Guid serviceId, string activationCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPortalServiceV3/CreateAccount", ReplyAction="http://tempuri.org/IPortalServiceV3/CreateAccountResponse")]
        string CreateAccount(System.Guid serviceId, NameValue[] pairs, ref string login);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPortalServiceV3/SendReceive", ReplyAction="http://tempuri.org/IPortalServiceV3/SendReceiveResponse")]
        TransportPackage SendReceive(System.Guid serviceId, TransportPackage requestPackage);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPortalServiceV3/SendReceiveBinary", ReplyAction="http://tempuri.org/IPortalServiceV3/SendReceiveBinaryResponse")]
        BinaryTransportPackage SendReceiveBinary(System.Guid serviceId, BinaryTransportPackage requestPackage);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPortalServiceV3/LookupUsersByEmail", ReplyAction="http://tempuri.org/IPortalServiceV3/LookupUsersByEmailResponse")]
        string[] LookupUsersByEmail(System.Guid serviceId, string email);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPortalServiceV3/SendTempPasswordEmail", ReplyAction="http://tempuri.org/IPortalServiceV3/SendTempPasswordEmailResponse")]
        bool SendTempPasswordEmail(System.Guid serviceId, string email);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPortalServiceV3/PerformCommand", ReplyAction="http://tempuri.org/IPortalServiceV3/PerformCommandResponse")]
        Command PerformCommand(System.Guid serviceId, Command cmd);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPortalServiceV3/BuildLabSimAnywhereReport", ReplyAction="http://tempuri.org/IPortalServiceV3/BuildLabSimAnywhereReportResponse")]
        ReportTransport BuildLabSimAnywhereReport(System.Guid serviceId, System.Guid reportInstance, string buildMethod, System.Guid dataContextId, string[] filters);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPortalServiceV3/InitializeExamSession", ReplyAction="http://tempuri.org/IPortalServiceV3/InitializeExamSessionResponse")]
        bool InitializeExamSession(out bool restoreSession, System.Guid serviceId, System.Guid sessionId, System.Guid[] questionIds);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPortalServiceV3/RestoreExamSession", ReplyAction="http://tempuri.org/IPortalServiceV3/RestoreExamSessionResponse")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="questionIds")]
        System.Guid[] RestoreExamSession(out System.Nullable<double>[] questionScores, out string[] questionResponses, out System.Nullable<int>[] questionTimes, out int questionIndex, System.Guid serviceId, System.Guid sessionId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPortalServiceV3/PostExamSessionQuestionScore", ReplyAction="http://tempuri.org/IPortalServiceV3/PostExamSessionQuestionScoreResponse")]
        void PostExamSessionQuestionScore(System.Guid serviceId, System.Guid sessionId, System.Guid questionId, double questionScore, string questionResponse, int timeInQuestion, float questionWeight);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPortalServiceV3/CompleteExamSession", ReplyAction="http://tempuri.org/IPortalServiceV3/CompleteExamSessionResponse")]
        void CompleteExamSession(System.Guid serviceId, System.Guid sessionId, double finalScore, System.Nullable<double> passingScore, int totalTime);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPortalServiceV3/GetProductPricePackage", ReplyAction="http://tempuri.org/IPortalServiceV3/GetProductPricePackageResponse")]
        ProductPricePackage GetProductPricePackage(System.Guid serviceId, string productId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPortalServiceV3/UpdateProductPricePackage", ReplyAction="http://tempuri.org/IPortalServiceV3/UpdateProductPricePackageResponse")]
        void UpdateProductPricePackage(System.Guid serviceId, ProductPricePackage package);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPortalServiceV3/PerformPromotionsBatch", ReplyAction="http://tempuri.org/IPortalServiceV3/PerformPromotionsBatchResponse")]
        void PerformPromotionsBatch(System.Guid serviceId, string[] productIds, Promotion[] promotions);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPortalServiceV3/GetPromotion", ReplyAction="http://tempuri.org/IPortalServiceV3/GetPromotionResponse")]
        Promotion GetPromotion(System.Guid serviceId, string promotionCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPortalServiceV3/SetUserValue", ReplyAction="http://tempuri.org/IPortalServiceV3/SetUserValueResponse")]
        void SetUserValue(System.Guid serviceId, System.Guid userGuid, string name, string value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPortalServiceV3/SetUserValueByLogin", ReplyAction="http://tempuri.org/IPortalServiceV3/SetUserValueByLoginResponse")]
        void SetUserValueByLogin(System.Guid serviceId, string login, string name, string value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPortalServiceV3/ExecuteDataSet", ReplyAction="http://tempuri.org/IPortalServiceV3/ExecuteDataSetResponse")]
        string ExecuteDataSet(System.Guid serviceId, string storedProcedure, string[] parameters);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPortalServiceV3/ValidateAcceleratorLogin", ReplyAction="http://tempuri.org/IPortalServiceV3/ValidateAcceleratorLoginResponse")]
        bool ValidateAcceleratorLogin(out System.Guid entityGuid, out string[] availableOutlines, System.Guid serviceId, string login, string password);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPortalServiceV3/AuthorizeAccelerator", ReplyAction="http://tempuri.org/IPortalServiceV3/AuthorizeAcceleratorResponse")]
        bool AuthorizeAccelerator(out string[] availableOutlines, System.Guid serviceId, System.Guid entityGuid, string machineId, int port, string share, string clientTypes);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPortalServiceV3/GetAcceleratorUpdateUri", ReplyAction="http://tempuri.org/IPortalServiceV3/GetAcceleratorUpdateUriResponse")]
        string GetAcceleratorUpdateUri(System.Guid serviceId, string installedVersion);
    }
    
    [global::System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/OrbisServer", Name="PortalObjectType")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum PortalObjectType : int {
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        License = 0,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        User = 1,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Message = 2,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Class = 3,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        School = 4,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Organization = 5,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Company = 6,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Team = 7,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Product = 8,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ProductActivation = 9,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Resource = 10,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ResourceResult = 11,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ContentSource = 12,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Bookmark = 13,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Note = 14,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Profile = 15,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        StudyGroup = 16,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        StudyGroupComment = 17,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        RankAndProgress = 18,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ReportDefinition = 19,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        TrialOffer = 20,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ProductId = 21,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        OrderActivationCode = 22,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        CommunicationTrigger = 23,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        PopupHtmlText = 24,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        SCORMLicense = 25,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Generic = 26,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        OutlineProgress = 27,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ResourceScoreSummary = 28,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        CertificationExam = 29,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ExamSession = 30,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Certification = 31,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        ExamForm = 32,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        LicenseContent = 33,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        LicenseUser = 34,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        LicenseProduct = 35,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        Package = 36,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        PackageContent = 37,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        RosterItem = 38,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        TimeSpentOnResource = 39,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute()]
        DemoAccount = 40,

        // Other names callers use for the members above; they are not part of the data contract.
        Popup = PopupHtmlText,
        ScormLicense = SCORMLicense,
    }
}
