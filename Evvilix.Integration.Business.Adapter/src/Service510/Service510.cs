namespace Evvilix.Integration.Business.Adapter.Service510 {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1087.0")]
    public delegate void GetPriceCompletedEventHandler(object sender, GetPriceCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1087.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="ServiceOperationResult.StatusCode", Namespace="http://schemas.datacontract.org/2004/07/Galbemex.BusinessServices")]
    public enum ServiceOperationResultStatusCode {
        
        /// <remarks/>
        Ok,
        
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
        ExceptionDuringStartingOfBusinessInstance,
        
        /// <remarks/>
        ExceptionDuringExecutionOfDispatch,
        
        /// <remarks/>
        CultureNotSupported,
        
        /// <remarks/>
        ProgramTextFileNotFound,
        
        /// <remarks/>
        WrongVersionOfProgramTextFile,
        
        /// <remarks/>
        UnknownUser,
        
        /// <remarks/>
        MissingModulesForUser,
        
        /// <remarks/>
        CompanyNoOutsideLegalInterval,
        
        /// <remarks/>
        UnknownCompany,
        
        /// <remarks/>
        NotAccessToCompany,
        
        /// <remarks/>
        CompanyDatabaseNotFound,
        
        /// <remarks/>
        CompanyDatabaseNeedsUpgrade,
        
        /// <remarks/>
        UpgradeOfCompanyDatabaseNotCompleted,
        
        /// <remarks/>
        MissingServiceOperationId,
        
        /// <remarks/>
        FailedToSerializeServiceOperationParameters,
        
        /// <remarks/>
        ServiceOperationContributionIsMissing,
        
        /// <remarks/>
        ExceptionDuringExecutionOfServiceOperationContribution,
        
        /// <remarks/>
        ServiceOperationCancelled,
        
        /// <remarks/>
        FailedToSerializeServiceOperationResults,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1087.0")]
    public delegate void TestCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
}
