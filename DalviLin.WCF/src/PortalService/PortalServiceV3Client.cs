namespace DalviLin.WCF.PortalService {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class PortalServiceV3Client : System.ServiceModel.ClientBase<IPortalServiceV3>, IPortalServiceV3 {
        
        public PortalServiceV3Client() {
        }
        
        public PortalServiceV3Client(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public PortalServiceV3Client(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public PortalServiceV3Client(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public PortalServiceV3Client(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public void DeAuthorizeAccelerator(System.Guid serviceId, System.Guid entityGuid, string machineId) {
            base.Channel.DeAuthorizeAccelerator(serviceId, entityGuid, machineId);
        }
        
        public bool SendCredentialsEmail(System.Guid serviceId, string email) {
            return base.Channel.SendCredentialsEmail(serviceId, email);
        }
        
        public bool InitiateClientHandshake(out int checkOffset, out System.Guid serviceId, string clientType, string clientVersion, string machineId, uint checkVal) {
            return base.Channel.InitiateClientHandshake(out checkOffset, out serviceId, clientType, clientVersion, machineId, checkVal);
        }
        
        public bool CompleteClientHandshake(System.Guid serviceId, uint checkVal) {
            return base.Channel.CompleteClientHandshake(serviceId, checkVal);
        }
        
        public AuthenticationResultV3 Authenticate(System.Guid serviceId, string loginStr, string passwordHash) {
            return base.Channel.Authenticate(serviceId, loginStr, passwordHash);
        }
        
        public AuthenticationResultV3 AuthenticateWithSecurityQuestions(System.Guid serviceId, System.Guid userGuid, string a1, string a2, string a3) {
            return base.Channel.AuthenticateWithSecurityQuestions(serviceId, userGuid, a1, a2, a3);
        }
        
        public void Logout(System.Guid serviceId) {
            base.Channel.Logout(serviceId);
        }
        
        public bool SetAuthenticatedUser(System.Guid serviceId, System.Guid userGuid) {
            return base.Channel.SetAuthenticatedUser(serviceId, userGuid);
        }
        
        public string ActivationCodeLookup(System.Guid serviceId, string activationCode) {
            return base.Channel.ActivationCodeLookup(serviceId, activationCode);
        }
        
        public string CreateAccount(System.Guid serviceId, NameValue[] pairs, ref string login) {
            return base.Channel.CreateAccount(serviceId, pairs, ref login);
        }
        
        public TransportPackage SendReceive(System.Guid serviceId, TransportPackage requestPackage) {
            return base.Channel.SendReceive(serviceId, requestPackage);
        }
        
        public BinaryTransportPackage SendReceiveBinary(System.Guid serviceId, BinaryTransportPackage requestPackage) {
            return base.Channel.SendReceiveBinary(serviceId, requestPackage);
        }
        
        public string[] LookupUsersByEmail(System.Guid serviceId, string email) {
            return base.Channel.LookupUsersByEmail(serviceId, email);
        }
        
        public bool SendTempPasswordEmail(System.Guid serviceId, string email) {
            return base.Channel.SendTempPasswordEmail(serviceId, email);
        }
        
        public DalviLin.WCF.PortalService.Command PerformCommand(System.Guid serviceId, DalviLin.WCF.PortalService.Command cmd) {
            return base.Channel.PerformCommand(serviceId, cmd);
        }
        
        public ReportTransport BuildLabSimAnywhereReport(System.Guid serviceId, System.Guid reportInstance, string buildMethod, System.Guid dataContextId, string[] filters) {
            return base.Channel.BuildLabSimAnywhereReport(serviceId, reportInstance, buildMethod, dataContextId, filters);
        }
        
        public bool InitializeExamSession(out bool restoreSession, System.Guid serviceId, System.Guid sessionId, System.Guid[] questionIds) {
            return base.Channel.InitializeExamSession(out restoreSession, serviceId, sessionId, questionIds);
        }
        
        public System.Guid[] RestoreExamSession(out System.Nullable<double>[] questionScores, out string[] questionResponses, out System.Nullable<int>[] questionTimes, out int questionIndex, System.Guid serviceId, System.Guid sessionId) {
            return base.Channel.RestoreExamSession(out questionScores, out questionResponses, out questionTimes, out questionIndex, serviceId, sessionId);
        }
        
        public void PostExamSessionQuestionScore(System.Guid serviceId, System.Guid sessionId, System.Guid questionId, double questionScore, string questionResponse, int timeInQuestion, float questionWeight) {
            base.Channel.PostExamSessionQuestionScore(serviceId, sessionId, questionId, questionScore, questionResponse, timeInQuestion, questionWeight);
        }
        
        public void CompleteExamSession(System.Guid serviceId, System.Guid sessionId, double finalScore, System.Nullable<double> passingScore, int totalTime) {
            base.Channel.CompleteExamSession(serviceId, sessionId, finalScore, passingScore, totalTime);
        }
        
        public ProductPricePackage GetProductPricePackage(System.Guid serviceId, string productId) {
            return base.Channel.GetProductPricePackage(serviceId, productId);
        }
        
        public void UpdateProductPricePackage(System.Guid serviceId, ProductPricePackage package) {
            base.Channel.UpdateProductPricePackage(serviceId, package);
        }
        
        public void PerformPromotionsBatch(System.Guid serviceId, string[] productIds, Promotion[] promotions) {
            base.Channel.PerformPromotionsBatch(serviceId, productIds, promotions);
        }
        
        public Promotion GetPromotion(System.Guid serviceId, string promotionCode) {
            return base.Channel.GetPromotion(serviceId, promotionCode);
        }
        
        public void SetUserValue(System.Guid serviceId, System.Guid userGuid, string name, string value) {
            base.Channel.SetUserValue(serviceId, userGuid, name, value);
        }
        
        public void SetUserValueByLogin(System.Guid serviceId, string login, string name, string value) {
            base.Channel.SetUserValueByLogin(serviceId, login, name, value);
        }
        
        public string ExecuteDataSet(System.Guid serviceId, string storedProcedure, string[] parameters) {
            return base.Channel.ExecuteDataSet(serviceId, storedProcedure, parameters);
        }
        
        public bool ValidateAcceleratorLogin(out System.Guid entityGuid, out string[] availableOutlines, System.Guid serviceId, string login, string password) {
            return base.Channel.ValidateAcceleratorLogin(out entityGuid, out availableOutlines, serviceId, login, password);
        }
        
        public bool AuthorizeAccelerator(out string[] availableOutlines, System.Guid serviceId, System.Guid entityGuid, string machineId, int port, string share, string clientTypes) {
            return base.Channel.AuthorizeAccelerator(out availableOutlines, serviceId, entityGuid, machineId, port, share, clientTypes);
        }
        
        public string GetAcceleratorUpdateUri(System.Guid serviceId, string installedVersion) {
            return base.Channel.GetAcceleratorUpdateUri(serviceId, installedVersion);
        }
    }
}
