namespace Evvilix.Integration.Business.Adapter.Service
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1087.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Galbemex.BusinessServices.Generic")]
    public enum CompanyAccess {
        
        Ok,
        
        UserHasNotAccessToCompany,
        
        IllegalControlDigitsForCompany,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1087.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="ContextResult.StatusCode", Namespace="http://schemas.datacontract.org/2004/07/Galbemex.BusinessServices.Generic")]
    public enum ContextResultStatusCode {
        
        Ok,
        
        CultureNotSupported,
        
        ProgramTextFileNotFound,
        
        WrongVersionOfProgramTextFile,
        
        UnknownUser,
        
        MissingModulesForUser,
        
        CompanyNoOutsideLegalInterval,
        
        UnknownCompany,
        
        NotAccessToCompany,
        
        CompanyDatabaseNotFound,
        
        CompanyDatabaseNeedsUpgrade,
        
        UpgradeOfCompanyDatabaseNotCompleted,
        
        MissingServiceOperationId,
        
        FailedToSerializeServiceOperationInput,
        
        ServiceOperationContributionIsMissing,
        
        FailedToCreateServiceOperationOutput,
        
        ExceptionDuringExecutionOfServiceOperationContribution,
        
        ServiceOperationCancelled,
        
        FailedToSerializeServiceOperationOutput,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1087.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Galbemex.BusinessServices.Generic")]
    public enum CultureId {
        
        Danish__Denmark,
        
        English__UnitedKingdom,
        
        Estonian__Estonia,
        
        Finnish__Finland,
        
        German__Germany,
        
        Latvian__Latvia,
        
        Lithuanian__Lithuania,
        
        Norwegian_Bokmaal__Norway,
        
        Polish__Poland,
        
        Russian__Russia,
        
        Swedish__Sweden,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1087.0")]
    public delegate void GetPriceCompletedEventHandler(object sender, GetPriceCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1087.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Galbemex.BusinessServices.Generic")]
    public enum Priority {
        
        Lowest,
        
        BelowNormal,
        
        Normal,
        
        AboveNormal,
        
        Highest,
    }
}
