namespace DalviLin.WCF.PortalService {
    using System.Runtime.Serialization;
    
    #region OrbisServer.CommandPriority
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/OrbisServer", Name="CommandPriority")]
    public enum CommandPriority : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Normal = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Low = 1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        High = 2,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Critical = 3,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Admin = 4,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ResourceData = 5,

        // Other names callers use for the members above; they are not part of the data contract.
        LOW = Low,
        Medium = Normal,
        high = High,
        HighPriority = High,
        AlmostImmediate = High,
        Immediate = Critical,
        Urgent = Critical,
        Maximum = Critical,
        Preemptive = Critical,
        Blocking = Critical,
        CriticalActionByUser = Critical,
    }
    #endregion
    
    #region OrbisServer.CommandStatus
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/OrbisServer", Name="CommandStatus")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum CommandStatus : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InProgress = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Completed = 1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Canceled = 2,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error = 3,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        OKMore = 4,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        CompleteWithError = 5,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        New = 6,

        // Other names callers use for the members above; they are not part of the data contract.
        Pending = InProgress,
        Complete = Completed,
        COMPLETE = Completed,
        Success = Completed,
        Successful = Completed,
        Succeeded = Completed,
        Succeded = Completed,
        OK = Completed,
        Ok = Completed,
        ok = Completed,
        ResponseOK = Completed,
        Bingo = Completed,
        Failed = Error,
        Fail = Error,
        Failure = Error,
        ServerError = Error,
        Rejected = Error,
        COMPLETE_W_ERRORS = CompleteWithError,
    }
    #endregion
    
    #region OrbisServer.CommandType
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/OrbisServer", Name="CommandType")]
    public enum CommandType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        StartMonitoring = 1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        EndMonitoring = 2,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RefreshContainers = 3,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestInboxMessages = 4,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestSentMessages = 5,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestMessageText = 6,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestClassesForTeacher = 7,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestClassesForSchool = 8,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestStudentsForClass = 9,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestClassesForStudent = 10,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestSupportingObjects = 11,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestTeachersForSchool = 12,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestAdminsForSchool = 13,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestStudentsForSchool = 14,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestStaffForSchool = 15,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestStaffForOrganization = 16,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestAdminsForOrganization = 17,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestManagersForCompany = 18,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestEmployeesForCompany = 19,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestAdminsForCompany = 20,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestTeamsForManager = 21,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestMembersForTeam = 22,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestOrganizations = 23,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestSchoolsForOrganization = 24,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestSchoolsByState = 25,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestCompaniesByState = 26,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SendMessage = 27,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        FindAccounts = 28,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestProducts = 29,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestProductActivationsForUser = 30,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestResourcesForProduct = 31,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestResourceResultsForUser = 32,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestLicensesForEntity = 33,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestOrganization = 34,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestSchool = 35,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidateInbox = 36,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidateSentItems = 37,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ApplyObjectUpdates = 38,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        CreateLicense = 39,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        DeleteLicense = 40,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpdateLicense = 41,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestActivatedUsersForLicense = 42,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ActivateUsers = 43,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        CreateUserAccount = 44,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        DeleteUserAccount = 45,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        PromoteUserToAdmin = 46,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        DemoteUserFromAdmin = 47,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        CreateSchool = 48,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        DeleteSchool = 49,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        CreateOrUpdateClass = 50,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        DeleteClass = 51,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpdateEnrollmentForStudent = 52,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        DropStudentFromClass = 53,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        CreateCompany = 54,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        DeleteCompany = 55,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestCompany = 56,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        CreateOrUpdateTeam = 57,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        DeleteTeam = 58,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestTeamsForMember = 59,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        DropEmployeeFromTeam = 60,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestTeamsForCompany = 61,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpdateTeamMemberships = 62,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        CreateNewOrganization = 63,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RemoveActivation = 64,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        AddActivations = 65,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        JoinUserToEstablishment = 66,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        JoinSchoolToOrganization = 67,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        PostScore = 68,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        UndeleteUserAccount = 69,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SetContentSources = 70,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetContentSources = 71,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ApplySchoolContentSourcesToOrganization = 72,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetBookmarksForUser = 73,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        AddBookmark = 74,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RemoveBookmark = 75,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetNote = 76,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SetNote = 77,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        DeleteNote = 78,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetOrbisUpdateInfo = 79,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetMachineIdInfo = 80,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SetMaxMachineIds = 81,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ResetMachineIds = 82,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        UseActivationCode = 83,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        MergeUserAccounts = 84,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ImportAcademicAccounts = 85,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ImportCorporateAccounts = 86,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        PublishPatch = 87,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestPatches = 88,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GenerateActivationCodes = 89,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        JoinCommunity = 90,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetProfile = 91,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetBio = 92,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SetBio = 93,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetRankAndProgress = 94,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        CreateStudyGroup = 95,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetStudyGroupsForUser = 96,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        AddStudyGroupComment = 97,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetStudyGroupComments = 98,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidateStudyGroupComments = 99,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        DeleteStudyGroupComment = 100,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        InviteToStudyGroup = 101,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetAvailableGroups = 102,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        JoinStudyGroup = 103,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        LeaveStudyGroup = 104,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetStudyGroupMembersRankAndProgress = 105,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidateStudyGroupMembers = 106,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Ping = 107,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        DeleteSentMessage = 108,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        DeleteReceivedMessage = 109,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        VerifyRegistration = 110,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetReportDefinitions = 111,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetMyProgress = 112,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestTrialOffers = 113,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidateTrialOffers = 114,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetCurrentOfferForUser = 115,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GiveOfferToUser = 116,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetReportStatus = 117,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GiveOfferToUsers = 118,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        DeactivateActivationCode = 119,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestProductsForProductId = 120,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestProductIds = 121,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        CreateProductId = 122,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        DeleteProductId = 123,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GenerateActivationCodesForOrder = 124,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetStudentsForCleanup = 125,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        CleanupStudentsFromSchool = 126,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        MergeSchools = 127,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RemoveCleanupReport = 128,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ClearProgressForClass = 129,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        CheckClearedProgress = 130,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RestoreProgressForClass = 131,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RestoreProgressForStudent = 132,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RestoreAllProgressForStudent = 133,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        CheckClearedClassProgress = 134,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestCommunicationTriggers = 135,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ApplyCommunicationTriggers = 136,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidateCommunicationTriggers = 137,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        PushPopups = 138,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        EndSession = 139,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestReportProductsForUser = 140,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestSCORMLicensesForEntity = 141,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestSCORMActivations = 142,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        DeleteSCORMLicense = 143,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GenerateSCORMPassword = 144,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetContactUsInfo = 145,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetSchoolActivationDates = 146,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetStudentsByCdidAndOwner = 147,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestReportProductsForOwner = 148,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetOutlineProgressForUser = 149,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestReportProductsForGroup = 150,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        MoveStudentToNewSchool = 151,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetResourceScoreSummary = 152,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetLastResponseDetails = 153,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SetPreloadCourse = 154,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetPreloadCourse = 155,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetCertifications = 156,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetCertificationExamsForClass = 157,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetExamSessionsForStudent = 158,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetExamSessionIsDuringScheduledTime = 159,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetExamSessionsForCertificationExam = 160,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetValidatedResourceForProduct = 161,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        CreateOrUpdateExamSession = 162,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        DeleteExamSession = 163,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        CreateOrUpdateCertificationExam = 164,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ExamSessionGetExamForm = 165,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetCertificationsForProduct = 166,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetTeacherCanScheduleCertificationExam = 167,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetProductsForCertification = 168,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidateCertificationExams = 169,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidateStudentExamSessions = 170,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        PostQuestionResponse = 171,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetPreventedStudentsForCertificationExam = 172,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetAccelleratorsForEntity = 173,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetAcceleratorsForEntity = 174,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RefreshAccelerators = 175,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpdateSchoolBlackboardLink = 176,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetPossibleSecurityQuestions = 177,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpdateAccountSecurity = 178,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetSecurityQuestionIndexes = 179,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetTemporaryPasswordForUser = 180,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestUserAccount = 181,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetUserHistory = 182,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetProductActivationsHistoryForUser = 183,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetUserValue = 184,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SetUserValue = 185,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ClearProgressForUser = 186,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetCourseUpdateInfoForEstablishment = 187,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SetCourseUpdateInfoForEstablishment = 188,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        PostFeatureUsage = 189,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpdateUserBlackboardLink = 190,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpdateClassBlackboardLink = 191,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Init = 192,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetStatus = 193,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        CreateStudentForClass = 194,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetInstructorsForClass = 195,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetOrganizationManagers = 196,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetEmbeddedUsersForLicense = 197,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        EmbeddedMessagesAdministrationUpdateMessage = 198,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        EmbeddedMessagesAdministrationInsertMessage = 199,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetResourcesForActivation = 200,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ClassesLastUpdated = 201,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpdateClasses = 202,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        CertificationExamPreventingClassesGet = 203,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        MachineCheck = 204,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        DeactivateUserPin = 205,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RequestInstanceAndLock = 206,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        FreeObjectLock = 207,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GetAccountUsageHistory = 208,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Include = 209,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        MoveUserSettings = 210,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ReloadLicense = 211,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ResetAccount = 212,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        StripeCreateAccountManagementSession = 213,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpdateCourseOutlines = 214,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RunReport = 215,

        // Other names callers use for the members above; they are not part of the data contract.
        NONE = None,
        Null = None,
        FullSelect = None,
        UpdateStatus = RefreshContainers,
        GetClassById = RequestStudentsForClass,
        GetStudentsForClass = RequestStudentsForClass,
        GetClassesForTeacher = RequestClassesForTeacher,
        GetClassesForStudent = RequestClassesForStudent,
        GetInstructorsForSchool = RequestTeachersForSchool,
        GetSchoolAdmins = RequestAdminsForSchool,
        LoadUsersBySchoolId = RequestStudentsForSchool,
        LoadNonAdmins = RequestStaffForOrganization,
        GetUsersForOrganization = RequestStaffForOrganization,
        LoadOrgAdmins = RequestAdminsForOrganization,
        GetOrganizationAdmins = RequestAdminsForOrganization,
        LoadManagers = RequestManagersForCompany,
        GetInstructorsForCompany = RequestManagersForCompany,
        LoadEmployees = RequestEmployeesForCompany,
        LoadUsersByCompany = RequestAdminsForCompany,
        GetCompanyAdmins = RequestAdminsForCompany,
        FetchTeams = RequestMembersForTeam,
        GetTeamUsers = RequestMembersForTeam,
        RefreshOrganizations = RequestOrganization,
        LoadSchools = RequestSchoolsForOrganization,
        LoadCompaniesByState = RequestCompaniesByState,
        ObjectSearch = FindAccounts,
        Availability_List = RequestProducts,
        LoadResources = RequestResourcesForProduct,
        LoadResourcesByCDId = RequestResourcesForProduct,
        FetchResourcesByCDId = RequestResourcesForProduct,
        RetrievingCourseProperty = RequestResourcesForProduct,
        LoadResourceResults = RequestResourceResultsForUser,
        LoadUserResults = RequestResourceResultsForUser,
        ScoreHistory = RequestResourceResultsForUser,
        ResourcesCompletion = RequestResourceResultsForUser,
        LoadCompany = RequestCompany,
        LoadTeamsByCompany = RequestTeamsForCompany,
        GetTeamsForProfessional = RequestTeamsForMember,
        DeleteInboxMessage = DeleteReceivedMessage,
        PortalObjectSave = ApplyObjectUpdates,
        UpdateEstablishment = ApplyObjectUpdates,
        UpdateOrgainization = ApplyObjectUpdates,
        SetObject = ApplyObjectUpdates,
        UpdateObject = ApplyObjectUpdates,
        AddSchoolLicense = CreateLicense,
        GetActivationsForLicense = RequestActivatedUsersForLicense,
        ManageLicenseActivations = ActivateUsers,
        PortalAccessUserCreate = CreateUserAccount,
        DeleteUser = DeleteUserAccount,
        ActivateUser = UndeleteUserAccount,
        ADM_SetOrgAdmin = PromoteUserToAdmin,
        PortalAccessSetAdmin = PromoteUserToAdmin,
        PortalAccessRemoveAdmin = DemoteUserFromAdmin,
        InsertSchool = CreateSchool,
        DeleteEstablishment = DeleteSchool,
        TeacherSaveClass = CreateOrUpdateClass,
        EnrollUserInClass = UpdateEnrollmentForStudent,
        RemoveMappingForAccount = DropStudentFromClass,
        InsertCompany = CreateCompany,
        UnenrollTeam = DropEmployeeFromTeam,
        UpdateMemberTeams = UpdateTeamMemberships,
        CreateOrganization = CreateNewOrganization,
        DeassignSerial = RemoveActivation,
        AssociateAccount = JoinUserToEstablishment,
        AssociateEstablishment = JoinUserToEstablishment,
        JoinOrganization = JoinSchoolToOrganization,
        ChangeEstablishmentOwner = JoinSchoolToOrganization,
        HandleScore_v2 = PostScore,
        InsertBookmark = AddBookmark,
        DeleteBookmark = RemoveBookmark,
        GETNOTE = GetNote,
        UPDATENOTE = SetNote,
        DELETENOTE = DeleteNote,
        QueryLatestClientVersion = GetOrbisUpdateInfo,
        GetMicroDocConfig = GetMachineIdInfo,
        UpdateMicroDocConfig = SetMaxMachineIds,
        AssignSerial = UseActivationCode,
        UserProductActivation = UseActivationCode,
        MergeAccount = MergeUserAccounts,
        C_ImportSchoolPicture = ImportAcademicAccounts,
        C_ImportCompanyPicture = ImportCorporateAccounts,
        GetPatchesInformation = RequestPatches,
        GetPatchList = RequestPatches,
        CreateActivationCode = GenerateActivationCodes,
        GetUserProgress = GetMyProgress,
        GetStudentsForDeletion = GetStudentsForCleanup,
        EraseStudentsFromSchool = CleanupStudentsFromSchool,
        DeleteTemporaryExcelReport = RemoveCleanupReport,
        ClearClassProgress = ClearProgressForClass,
        CheckedCleanedProgress = CheckClearedProgress,
        RestoreStudentProgress = RestoreProgressForClass,
        GetBackup = RestoreProgressForStudent,
        GetTriggers = RequestCommunicationTriggers,
        GetUpdatedTriggers = ApplyCommunicationTriggers,
        SaveCmTrigger = ApplyCommunicationTriggers,
        GetCurrentUserProducts = RequestReportProductsForUser,
        GetScormLicenses = RequestSCORMLicensesForEntity,
        GetContactInfo = GetContactUsInfo,
        SchoolRegistrations = GetSchoolActivationDates,
        ManagerProductUserList = GetStudentsByCdidAndOwner,
        GetProgressForUser = GetOutlineProgressForUser,
        GetUserProgressInfo = GetOutlineProgressForUser,
        SavePreloadContent = SetPreloadCourse,
        GetOfflineContentInfo = GetPreloadCourse,
        GetAllCertifications = GetCertifications,
        CertificationExamSessionSchedule = CreateOrUpdateExamSession,
        CertificationExamSessionDelete = DeleteExamSession,
        CreateOrUpdateClassExam = CreateOrUpdateCertificationExam,
        CheckTeacherHasSchedules = GetTeacherCanScheduleCertificationExam,
        GetProductCertificationById = GetProductsForCertification,
        GetClassCertificationById = GetCertificationExamsForClass,
        InvalidateCertificationExam = InvalidateCertificationExams,
        PostExamResults = PostQuestionResponse,
        RequestAccelerators = GetAcceleratorsForEntity,
        ServerPurposeRestored = RefreshAccelerators,
        GetSecurityQuestionList = GetPossibleSecurityQuestions,
        GetPasswordQuestions = GetPossibleSecurityQuestions,
        UpdateUserSecurity = UpdateAccountSecurity,
        GetAccountSecurityQuestions = GetSecurityQuestionIndexes,
        GetUserSecurity = GetSecurityQuestionIndexes,
        GetAccountLastLogons = GetUserHistory,
        FindCustomProperty = GetUserValue,
        GetPolicy = GetUserValue,
        SaveCustomProperty = SetUserValue,
        ClearUserProgress = ClearProgressForUser,
        GetCourseUpdates = GetCourseUpdateInfoForEstablishment,
        SetCourseUpdates = SetCourseUpdateInfoForEstablishment,
        ReportUtilization = PostFeatureUsage,
        SaveBbUserLink = UpdateUserBlackboardLink,
        SaveBbClassLink = UpdateClassBlackboardLink,
        SaveBbSchoolLink = UpdateSchoolBlackboardLink,
    }
    #endregion
}
