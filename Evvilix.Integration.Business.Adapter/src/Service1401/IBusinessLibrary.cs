using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Xml.Serialization;

namespace Evvilix.Integration.Business.Adapter.Service1401
{
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="ContextResult.StatusCode", Namespace="http://schemas.datacontract.org/2004/07/Galbemex.BusinessServices.Generic")]
    public enum ContextResultStatusCode
    {
        
        [EnumMemberAttribute()]
        Ok = 0,

        [EnumMemberAttribute()]
        CultureNotSupported = 1,

        [EnumMemberAttribute()]
        ProgramTextFileNotFound = 2,
        
        [EnumMemberAttribute()]
        WrongVersionOfProgramTextFile = 3,
        
        [EnumMemberAttribute()]
        AuthenticatedUserMustBeIntegrationUserIfDifferentFromContextUser = 4,
        
        [EnumMemberAttribute()]
        AuthenticatedUserMustBeCombinedUserIfEqualToContextUserOrContextUserIsBlank = 5,
        
        [EnumMemberAttribute()]
        SiteIdAndUserNameShouldMatchAuthenticatedSiteUser = 6,
        
        [EnumMemberAttribute()]
        SiteIdIsRequiredWhenUserNameIsStatedByAServiceAccount = 7,
        
        [EnumMemberAttribute()]
        VudOperationFailed = 8,
        
        [EnumMemberAttribute()]
        UnknownUser = 9,
        
        [EnumMemberAttribute()]
        CredentialLocked = 10,
        
        [EnumMemberAttribute()]
        CredentialExpired = 11,
        
        [EnumMemberAttribute()]
        CredentialNotValidYet = 12,
        
        [EnumMemberAttribute()]
        MissingModulesForUser = 13,
        
        [EnumMemberAttribute()]
        FailedToWriteSessionRow = 14,
        
        [EnumMemberAttribute()]
        CompanyNoOutsideLegalInterval = 15,
        
        [EnumMemberAttribute()]
        SiteIdAndUserNameIsRequiredWhenCompanyIsStatedByAServiceAccount = 16,
        
        [EnumMemberAttribute()]
        UnknownCompany = 17,
        
        [EnumMemberAttribute()]
        UserHasNotAccessToCompany = 18,
        
        [EnumMemberAttribute()]
        CompanyNotLicensed = 19,
        
        [EnumMemberAttribute()]
        CompanyDatabaseNotFound = 20,
        
        [EnumMemberAttribute()]
        CompanyDatabaseNeedsUpgrade = 21,
        
        [EnumMemberAttribute()]
        MissingServiceOperationId = 22,
        
        [EnumMemberAttribute()]
        FailedToSerializeServiceOperationInput = 23,
        
        [EnumMemberAttribute()]
        ServiceOperationContributionIsMissing = 24,
        
        [EnumMemberAttribute()]
        FailedToCreateServiceOperationOutput = 25,
        
        [EnumMemberAttribute()]
        ExceptionDuringExecutionOfServiceOperationContribution = 26,
        
        [EnumMemberAttribute()]
        ServiceOperationCancelled = 27,
        
        [EnumMemberAttribute()]
        FailedToSerializeServiceOperationOutput = 28,
    }
    
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="CultureId", Namespace="http://schemas.datacontract.org/2004/07/Galbemex.BusinessServices.Generic")]
    public enum CultureId
    {
        
        [EnumMemberAttribute()]
        Danish__Denmark = 1030,
        
        [EnumMemberAttribute()]
        English__UnitedKingdom = 2057,
        
        [EnumMemberAttribute()]
        Estonian__Estonia = 1061,
        
        [EnumMemberAttribute()]
        Finnish__Finland = 1035,
        
        [EnumMemberAttribute()]
        German__Germany = 1031,
        
        [EnumMemberAttribute()]
        Latvian__Latvia = 1062,
        
        [EnumMemberAttribute()]
        Lithuanian__Lithuania = 1063,
        
        [EnumMemberAttribute()]
        Norwegian_Bokmaal__Norway = 1044,
        
        [EnumMemberAttribute()]
        Polish__Poland = 1045,
        
        [EnumMemberAttribute()]
        Russian__Russia = 1049,
        
        [EnumMemberAttribute()]
        Swedish__Sweden = 1053,
    }
    
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(ConfigurationName="Service1401.IUtilityService")]
    public interface IUtilityService
    {
        
        [OperationContractAttribute(Action="http://tempuri.org/IUtilityService/GetPrice", ReplyAction="http://tempuri.org/IUtilityService/GetPriceResponse")]
        GetPriceResponse GetPrice(GetPriceRequest request);
        
        [OperationContractAttribute(Action="http://tempuri.org/IUtilityService/GetPrice", ReplyAction="http://tempuri.org/IUtilityService/GetPriceResponse")]
        System.Threading.Tasks.Task<GetPriceResponse> GetPriceAsync(GetPriceRequest request);
        
        [OperationContractAttribute(Action="http://tempuri.org/IUtilityService/Test", ReplyAction="http://tempuri.org/IUtilityService/TestResponse")]
        TestResponse Test(TestRequest request);
        
        [OperationContractAttribute(Action="http://tempuri.org/IUtilityService/Test", ReplyAction="http://tempuri.org/IUtilityService/TestResponse")]
        System.Threading.Tasks.Task<TestResponse> TestAsync(TestRequest request);
    }
    
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="Response.StatusCode", Namespace="http://schemas.datacontract.org/2004/07/Galbemex.BusinessServices.Generic")]
    public enum ResponseStatusCode
    {
        
        [EnumMemberAttribute()]
        Ok = 0,
        
        [EnumMemberAttribute()]
        BusinessServerIsAlreadyRunning = 1,
        
        [EnumMemberAttribute()]
        FailedToLoadServices = 2,
        
        [EnumMemberAttribute()]
        FailedToInitializeServiceHost = 3,
        
        [EnumMemberAttribute()]
        BusinessServerIsShuttingDown = 4,
        
        [EnumMemberAttribute()]
        FailedToInitializeBusinessInstance = 5,
        
        [EnumMemberAttribute()]
        AssemblyNotFound = 6,
        
        [EnumMemberAttribute()]
        FailedToRegisterAssembly = 7,
        
        [EnumMemberAttribute()]
        ClassNotFound = 8,
        
        [EnumMemberAttribute()]
        FailedToReadRegistry = 9,
        
        [EnumMemberAttribute()]
        VbsHasNewerObjectModel = 10,
        
        [EnumMemberAttribute()]
        VbsHasOlderObjectModel = 11,
        
        [EnumMemberAttribute()]
        FailedToLoadComponents = 12,
        
        [EnumMemberAttribute()]
        ExceptionDuringSubscriptionForEvents = 13,
        
        [EnumMemberAttribute()]
        FailedToDecompressModelInformation = 14,
        
        [EnumMemberAttribute()]
        DatabaseSystemNotSelected = 15,
        
        [EnumMemberAttribute()]
        DatabaseServerNotAccessible = 16,
        
        [EnumMemberAttribute()]
        DatabaseSystemNeedsUpgrade = 17,
        
        [EnumMemberAttribute()]
        NotAccessToSystem = 18,
        
        [EnumMemberAttribute()]
        DatabaseHasNewerDataModel = 19,
        
        [EnumMemberAttribute()]
        CatalogDatabaseNeedsUpgrade = 20,
        
        [EnumMemberAttribute()]
        SystemDatabaseNeedsUpgrade = 21,
        
        [EnumMemberAttribute()]
        UpgradeOfSystemDatabaseNotCompleted = 22,
        
        [EnumMemberAttribute()]
        DatabaseWithCommonTablesNeedsUpgrade = 23,
        
        [EnumMemberAttribute()]
        DatabaseError = 24,
        
        [EnumMemberAttribute()]
        FailedToStartBusinessInstance = 25,
        
        [EnumMemberAttribute()]
        IllegalConnectionStringForTheCatalogDatabase = 26,
        
        [EnumMemberAttribute()]
        ExceptionDuringStartingOfBusinessInstance = 27,
        
        [EnumMemberAttribute()]
        BusinessInstanceIsShuttingDown = 28,
        
        [EnumMemberAttribute()]
        FailedToInitializeModel = 29,
        
        [EnumMemberAttribute()]
        ServiceClientAborted = 30,
        
        [EnumMemberAttribute()]
        ExceptionDuringExecutionOfDispatch = 31,
        
        [EnumMemberAttribute()]
        NotEnoughVbsNamedUserLicenses = 32,
        
        [EnumMemberAttribute()]
        NotEnoughVbsServerIntegrationLicenses = 33,
        
        [EnumMemberAttribute()]
        VbsNamedUserAlreadyHasRequestPending = 34,
        
        [EnumMemberAttribute()]
        VbsServerIntegrationModuleInLicenseIsNotActivated = 35,
        
        [EnumMemberAttribute()]
        VbsNamedUserModuleInLicenseIsNotActivated = 36,
        
        [EnumMemberAttribute()]
        VbsLicenseNotActivated = 37,
        
        [EnumMemberAttribute()]
        UndefinedLicenseError = 38,
    }
    
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="Severity", Namespace="http://schemas.datacontract.org/2004/07/Galbemex.BusinessServices.Generic")]
    public enum Severity
    {
        
        [EnumMemberAttribute()]
        Error = 0,
        
        [EnumMemberAttribute()]
        Warning = 1,
        
        [EnumMemberAttribute()]
        Information = 2,
        
        [EnumMemberAttribute()]
        Trace = 3,
    }
    
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="SystemAccess", Namespace="http://schemas.datacontract.org/2004/07/Galbemex.BusinessServices.Generic")]
    public enum SystemAccess
    {
        
        [EnumMemberAttribute()]
        Ok = 0,
        
        [EnumMemberAttribute()]
        InvalidSystemKey = 1,
        
        [EnumMemberAttribute()]
        NotLicensedToUseDatabaseSystem = 2,
        
        [EnumMemberAttribute()]
        DemoPeriodExpired = 3,
        
        [EnumMemberAttribute()]
        MoreThanOneYearSinceLastLogOff = 4,
        
        [EnumMemberAttribute()]
        LicensedUsersPerModuleExceeded = 5,
        
        [EnumMemberAttribute()]
        InvalidSpecialVersion = 6,
    }
}
