namespace Evvilix.Integration.Business.Adapter.Service1110 {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SystemAccess", Namespace="http://schemas.datacontract.org/2004/07/Galbemex.BusinessServices.Generic")]
    public enum SystemAccess : int {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Ok = 0,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidSystemKey = 1,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotLicensedToUseDatabaseSystem = 2,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DemoPeriodExpired = 3,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MoreThanOneYearSinceLastLogOff = 4,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LicensedUsersPerModuleExceeded = 5,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidSpecialVersion = 6,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Response.StatusCode", Namespace="http://schemas.datacontract.org/2004/07/Galbemex.BusinessServices.Generic")]
    public enum ResponseStatusCode : int {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Ok = 0,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BusinessServerIsAlreadyRunning = 1,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FailedToLoadServices = 2,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FailedToInitializeServiceHost = 3,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BusinessServerIsShuttingDown = 4,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FailedToInitializeBusinessInstance = 5,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AssemblyNotFound = 6,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FailedToRegisterAssembly = 7,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ClassNotFound = 8,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FailedToReadRegistry = 9,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        VbsHasNewerObjectModel = 10,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        VbsHasOlderObjectModel = 11,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FailedToLoadComponents = 12,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ExceptionDuringSubscriptionForEvents = 13,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FailedToDecompressModelInformation = 14,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DatabaseSystemNotSelected = 15,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DatabaseServerNotAccessible = 16,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DatabaseSystemNeedsUpgrade = 17,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotAccessToSystem = 18,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DatabaseHasNewerDataModel = 19,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CatalogDatabaseNeedsUpgrade = 20,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SystemDatabaseNeedsUpgrade = 21,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpgradeOfSystemDatabaseNotCompleted = 22,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DatabaseWithCommonTablesNeedsUpgrade = 23,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DatabaseError = 24,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FailedToStartBusinessInstance = 25,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        IllegalConnectionStringForTheCatalogDatabase = 26,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ExceptionDuringStartingOfBusinessInstance = 27,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BusinessInstanceIsShuttingDown = 28,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FailedToInitializeModel = 29,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ServiceClientAborted = 30,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ExceptionDuringExecutionOfDispatch = 31,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotEnoughVbsNamedUserLicenses = 32,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotEnoughVbsServerIntegrationLicenses = 33,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        VbsNamedUserAlreadyHasRequestPending = 34,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        VbsServerIntegrationModuleInLicenseIsNotActivated = 35,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        VbsNamedUserModuleInLicenseIsNotActivated = 36,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        VbsLicenseNotActivated = 37,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UndefinedLicenseError = 38,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ContextResult.StatusCode", Namespace="http://schemas.datacontract.org/2004/07/Galbemex.BusinessServices.Generic")]
    public enum ContextResultStatusCode : int {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Ok = 0,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CultureNotSupported = 1,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ProgramTextFileNotFound = 2,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        WrongVersionOfProgramTextFile = 3,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AuthenticatedUserMustBeIntegrationUserIfDifferentFromContextUser = 4,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AuthenticatedUserMustBeCombinedUserIfEqualToContextUserOrContextUserIsBlank = 5,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SiteIdAndUserNameShouldMatchAuthenticatedSiteUser = 6,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SiteIdIsRequiredWhenUserNameIsStatedByAServiceAccount = 7,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        VudOperationFailed = 8,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UnknownUser = 9,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CredentialLocked = 10,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CredentialExpired = 11,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CredentialNotValidYet = 12,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MissingModulesForUser = 13,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FailedToWriteSessionRow = 14,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CompanyNoOutsideLegalInterval = 15,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SiteIdAndUserNameIsRequiredWhenCompanyIsStatedByAServiceAccount = 16,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UnknownCompany = 17,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UserHasNotAccessToCompany = 18,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CompanyNotLicensed = 19,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CompanyDatabaseNotFound = 20,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CompanyDatabaseNeedsUpgrade = 21,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MissingServiceOperationId = 22,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FailedToSerializeServiceOperationInput = 23,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ServiceOperationContributionIsMissing = 24,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FailedToCreateServiceOperationOutput = 25,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ExceptionDuringExecutionOfServiceOperationContribution = 26,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ServiceOperationCancelled = 27,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FailedToSerializeServiceOperationOutput = 28,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CultureId", Namespace="http://schemas.datacontract.org/2004/07/Galbemex.BusinessServices.Generic")]
    public enum CultureId : int {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Danish__Denmark = 1030,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        English__UnitedStates = 1033,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        English__UnitedKingdom = 2057,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Estonian__Estonia = 1061,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Finnish__Finland = 1035,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        German__Germany = 1031,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Latvian__Latvia = 1062,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Lithuanian__Lithuania = 1063,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Norwegian_Bokmaal__Norway = 1044,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Polish__Poland = 1045,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Russian__Russia = 1049,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Swedish__Sweden = 1053,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Priority", Namespace="http://schemas.datacontract.org/2004/07/Galbemex.BusinessServices.Generic")]
    public enum Priority : int {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Lowest = -2,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BelowNormal = -1,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Normal = 0,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AboveNormal = 1,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Highest = 2,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Severity", Namespace="http://schemas.datacontract.org/2004/07/Galbemex.BusinessServices.Generic")]
    public enum Severity : int {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error = 0,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Warning = 1,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Information = 2,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Trace = 3,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="Service1110.IUtilityService")]
    public interface IUtilityService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUtilityService/GetPrice", ReplyAction="http://tempuri.org/IUtilityService/GetPriceResponse")]
        GetPriceResponse GetPrice(GetPriceRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUtilityService/GetPrice", ReplyAction="http://tempuri.org/IUtilityService/GetPriceResponse")]
        System.Threading.Tasks.Task<GetPriceResponse> GetPriceAsync(GetPriceRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUtilityService/Test", ReplyAction="http://tempuri.org/IUtilityService/TestResponse")]
        TestResponse Test(TestRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUtilityService/Test", ReplyAction="http://tempuri.org/IUtilityService/TestResponse")]
        System.Threading.Tasks.Task<TestResponse> TestAsync(TestRequest request);
    }
}
