namespace Evvilix.Integration.Business.Adapter.Service {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1087.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Galbemex.BusinessServices.Generic")]
    public enum SystemAccess {
        
        /// <remarks/>
        Ok,
        
        /// <remarks/>
        InvalidSystemKey,
        
        /// <remarks/>
        NotLicensedToUseDatabaseSystem,
        
        /// <remarks/>
        DemoPeriodExpired,
        
        /// <remarks/>
        MoreThanOneYearSinceLastLogOff,
        
        /// <remarks/>
        LicensedUsersPerModuleExceeded,
        
        /// <remarks/>
        InvalidSpecialVersion,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1087.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="Response.StatusCode", Namespace="http://schemas.datacontract.org/2004/07/Galbemex.BusinessServices.Generic")]
    public enum ResponseStatusCode {
        
        /// <remarks/>
        Ok,
        
        /// <remarks/>
        BusinessServerIsAlreadyRunning,
        
        /// <remarks/>
        FailedToLoadServices,
        
        /// <remarks/>
        FailedToInitializeServiceHost,
        
        /// <remarks/>
        BusinessServerIsShuttingDown,
        
        /// <remarks/>
        FailedToInitializeBusinessInstance,
        
        /// <remarks/>
        AssemblyNotFound,
        
        /// <remarks/>
        FailedToRegisterAssembly,
        
        /// <remarks/>
        ClassNotFound,
        
        /// <remarks/>
        FailedToReadRegistry,
        
        /// <remarks/>
        FailedToStartComponentManager,
        
        /// <remarks/>
        VbsHasNewerObjectModel,
        
        /// <remarks/>
        VbsHasOlderObjectModel,
        
        /// <remarks/>
        FailedToLoadComponents,
        
        /// <remarks/>
        ExceptionDuringSubscriptionForEvents,
        
        /// <remarks/>
        FailedToDecompressModelInformation,
        
        /// <remarks/>
        DatabaseSystemNotSelected,
        
        /// <remarks/>
        DatabaseServerNotAccessible,
        
        /// <remarks/>
        DatabaseSystemNeedsUpgrade,
        
        /// <remarks/>
        NotAccessToSystem,
        
        /// <remarks/>
        DatabaseHasNewerDataModel,
        
        /// <remarks/>
        CatalogDatabaseNeedsUpgrade,
        
        /// <remarks/>
        SystemDatabaseNeedsUpgrade,
        
        /// <remarks/>
        UpgradeOfSystemDatabaseNotCompleted,
        
        /// <remarks/>
        DatabaseWithCommonTablesNeedsUpgrade,
        
        /// <remarks/>
        DatabaseError,
        
        /// <remarks/>
        FailedToStartBusinessInstance,
        
        /// <remarks/>
        IllegalConnectionStringForTheCatalogDatabase,
        
        /// <remarks/>
        ExceptionDuringStartingOfBusinessInstance,
        
        /// <remarks/>
        ServiceClientAborted,
        
        /// <remarks/>
        ExceptionDuringExecutionOfDispatch,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1087.0")]
    public delegate void TestCompletedEventHandler(object sender, TestCompletedEventArgs e);
}
