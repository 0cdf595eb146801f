namespace Evvilix.Integration.Business.Adapter.Service1401 {
    using System.CodeDom.Compiler;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ExtensibleData", Namespace="http://schemas.datacontract.org/2004/07/Galbemex.BusinessServices")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(GetPriceInput))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(GetPriceOutput))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TestInput))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TestOutput))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ServiceOperationResult))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ImplicitSavingResult))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Message))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ServiceOperationContext))]
    public class ExtensibleData : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="GetPriceInput", Namespace="http://schemas.datacontract.org/2004/07/Galbemex.UtilityServices")]
    public class GetPriceInput : Service1401.ExtensibleData {
        
        private int CustomerNoField;
        
        private string PostCodeField;
        
        private string ProductNoField;
        
        private decimal QuantityField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int CustomerNo {
            get {
                return this.CustomerNoField;
            }
            set {
                this.CustomerNoField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PostCode {
            get {
                return this.PostCodeField;
            }
            set {
                this.PostCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ProductNo {
            get {
                return this.ProductNoField;
            }
            set {
                this.ProductNoField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal Quantity {
            get {
                return this.QuantityField;
            }
            set {
                this.QuantityField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="GetPriceOutput", Namespace="http://schemas.datacontract.org/2004/07/Galbemex.UtilityServices")]
    public class GetPriceOutput : Service1401.ExtensibleData {
        
        private decimal CostAmountField;
        
        private decimal CostAmountDomesticField;
        
        private decimal CostPriceField;
        
        private decimal CostPriceDomesticField;
        
        private string CurrencyIsoCodeField;
        
        private decimal Discount1PercentField;
        
        private decimal Discount2PercentField;
        
        private decimal Discount3PercentField;
        
        private decimal Discount4PercentField;
        
        private decimal Discount5PercentField;
        
        private decimal Discount6PercentField;
        
        private decimal DiscountAmount1ExclVatField;
        
        private decimal DiscountAmount1InclVatField;
        
        private decimal DiscountAmount2ExclVatField;
        
        private decimal DiscountAmount2InclVatField;
        
        private decimal DiscountAmount3ExclVatField;
        
        private decimal DiscountAmount3InclVatField;
        
        private decimal DiscountAmount4ExclVatField;
        
        private decimal DiscountAmount4InclVatField;
        
        private decimal DiscountAmount5ExclVatField;
        
        private decimal DiscountAmount5InclVatField;
        
        private decimal DiscountAmount6ExclVatField;
        
        private decimal DiscountAmount6InclVatField;
        
        private decimal PriceAfterDiscountExclVatField;
        
        private decimal PriceAfterDiscountInclVatField;
        
        private decimal PriceExclVatField;
        
        private decimal PriceInclVatField;
        
        private decimal QuantityPerUnitField;
        
        private decimal SuggestedPriceExclVatField;
        
        private decimal SuggestedPriceInclVatField;
        
        private decimal VatPercentField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal CostAmount {
            get {
                return this.CostAmountField;
            }
            set {
                this.CostAmountField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal CostAmountDomestic {
            get {
                return this.CostAmountDomesticField;
            }
            set {
                this.CostAmountDomesticField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal CostPrice {
            get {
                return this.CostPriceField;
            }
            set {
                this.CostPriceField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal CostPriceDomestic {
            get {
                return this.CostPriceDomesticField;
            }
            set {
                this.CostPriceDomesticField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CurrencyIsoCode {
            get {
                return this.CurrencyIsoCodeField;
            }
            set {
                this.CurrencyIsoCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal Discount1Percent {
            get {
                return this.Discount1PercentField;
            }
            set {
                this.Discount1PercentField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal Discount2Percent {
            get {
                return this.Discount2PercentField;
            }
            set {
                this.Discount2PercentField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal Discount3Percent {
            get {
                return this.Discount3PercentField;
            }
            set {
                this.Discount3PercentField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal Discount4Percent {
            get {
                return this.Discount4PercentField;
            }
            set {
                this.Discount4PercentField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal Discount5Percent {
            get {
                return this.Discount5PercentField;
            }
            set {
                this.Discount5PercentField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal Discount6Percent {
            get {
                return this.Discount6PercentField;
            }
            set {
                this.Discount6PercentField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal DiscountAmount1ExclVat {
            get {
                return this.DiscountAmount1ExclVatField;
            }
            set {
                this.DiscountAmount1ExclVatField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal DiscountAmount1InclVat {
            get {
                return this.DiscountAmount1InclVatField;
            }
            set {
                this.DiscountAmount1InclVatField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal DiscountAmount2ExclVat {
            get {
                return this.DiscountAmount2ExclVatField;
            }
            set {
                this.DiscountAmount2ExclVatField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal DiscountAmount2InclVat {
            get {
                return this.DiscountAmount2InclVatField;
            }
            set {
                this.DiscountAmount2InclVatField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal DiscountAmount3ExclVat {
            get {
                return this.DiscountAmount3ExclVatField;
            }
            set {
                this.DiscountAmount3ExclVatField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal DiscountAmount3InclVat {
            get {
                return this.DiscountAmount3InclVatField;
            }
            set {
                this.DiscountAmount3InclVatField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal DiscountAmount4ExclVat {
            get {
                return this.DiscountAmount4ExclVatField;
            }
            set {
                this.DiscountAmount4ExclVatField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal DiscountAmount4InclVat {
            get {
                return this.DiscountAmount4InclVatField;
            }
            set {
                this.DiscountAmount4InclVatField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal DiscountAmount5ExclVat {
            get {
                return this.DiscountAmount5ExclVatField;
            }
            set {
                this.DiscountAmount5ExclVatField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal DiscountAmount5InclVat {
            get {
                return this.DiscountAmount5InclVatField;
            }
            set {
                this.DiscountAmount5InclVatField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal DiscountAmount6ExclVat {
            get {
                return this.DiscountAmount6ExclVatField;
            }
            set {
                this.DiscountAmount6ExclVatField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal DiscountAmount6InclVat {
            get {
                return this.DiscountAmount6InclVatField;
            }
            set {
                this.DiscountAmount6InclVatField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal PriceAfterDiscountExclVat {
            get {
                return this.PriceAfterDiscountExclVatField;
            }
            set {
                this.PriceAfterDiscountExclVatField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal PriceAfterDiscountInclVat {
            get {
                return this.PriceAfterDiscountInclVatField;
            }
            set {
                this.PriceAfterDiscountInclVatField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal PriceExclVat {
            get {
                return this.PriceExclVatField;
            }
            set {
                this.PriceExclVatField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal PriceInclVat {
            get {
                return this.PriceInclVatField;
            }
            set {
                this.PriceInclVatField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal QuantityPerUnit {
            get {
                return this.QuantityPerUnitField;
            }
            set {
                this.QuantityPerUnitField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal SuggestedPriceExclVat {
            get {
                return this.SuggestedPriceExclVatField;
            }
            set {
                this.SuggestedPriceExclVatField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal SuggestedPriceInclVat {
            get {
                return this.SuggestedPriceInclVatField;
            }
            set {
                this.SuggestedPriceInclVatField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal VatPercent {
            get {
                return this.VatPercentField;
            }
            set {
                this.VatPercentField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetPrice", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetPriceRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public Service1401.ServiceOperationContext serviceOperationContext;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public Service1401.GetPriceInput getPriceInput;
        
        public GetPriceRequest() {
        }
        
        public GetPriceRequest(Service1401.ServiceOperationContext serviceOperationContext, Service1401.GetPriceInput getPriceInput) {
            this.serviceOperationContext = serviceOperationContext;
            this.getPriceInput = getPriceInput;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetPriceResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GetPriceResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public Service1401.GetPriceOutput GetPriceResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public Service1401.ServiceOperationResult serviceOperationResult;
        
        public GetPriceResponse() {
        }
        
        public GetPriceResponse(Service1401.GetPriceOutput GetPriceResult, Service1401.ServiceOperationResult serviceOperationResult) {
            this.GetPriceResult = GetPriceResult;
            this.serviceOperationResult = serviceOperationResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ServiceOperationResult", Namespace="http://schemas.datacontract.org/2004/07/Galbemex.BusinessServices")]
    public class ServiceOperationResult : Service1401.ExtensibleData {
        
        private bool AllSucceededField;
        
        private Service1401.ContextResultStatusCode ContextStatusField;
        
        private Service1401.ImplicitSavingResult ImplicitSavingResultField;
        
        private System.Collections.ObjectModel.ReadOnlyCollection<Service1401.Message> MessagesField;
        
        private Service1401.ResponseStatusCode ResponseStatusField;
        
        private bool SucceededField;
        
        private Service1401.SystemAccess SystemAccessField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool AllSucceeded {
            get {
                return this.AllSucceededField;
            }
            set {
                this.AllSucceededField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Service1401.ContextResultStatusCode ContextStatus {
            get {
                return this.ContextStatusField;
            }
            set {
                this.ContextStatusField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public Service1401.ImplicitSavingResult ImplicitSavingResult {
            get {
                return this.ImplicitSavingResultField;
            }
            set {
                this.ImplicitSavingResultField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.ObjectModel.ReadOnlyCollection<Service1401.Message> Messages {
            get {
                return this.MessagesField;
            }
            set {
                this.MessagesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Service1401.ResponseStatusCode ResponseStatus {
            get {
                return this.ResponseStatusField;
            }
            set {
                this.ResponseStatusField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool Succeeded {
            get {
                return this.SucceededField;
            }
            set {
                this.SucceededField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Service1401.SystemAccess SystemAccess {
            get {
                return this.SystemAccessField;
            }
            set {
                this.SystemAccessField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ImplicitSavingResult", Namespace="http://schemas.datacontract.org/2004/07/Galbemex.BusinessServices.Generic")]
    public class ImplicitSavingResult : Service1401.ExtensibleData {
        
        private System.Collections.ObjectModel.ReadOnlyCollection<Service1401.Message> MessagesField;
        
        private Service1401.ImplicitSavingResult.StatusCode StatusField;
        
        private bool SucceededField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.ObjectModel.ReadOnlyCollection<Service1401.Message> Messages {
            get {
                return this.MessagesField;
            }
            set {
                this.MessagesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Service1401.ImplicitSavingResult.StatusCode Status {
            get {
                return this.StatusField;
            }
            set {
                this.StatusField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool Succeeded {
            get {
                return this.SucceededField;
            }
            set {
                this.SucceededField = value;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
        [System.Runtime.Serialization.DataContractAttribute(Name="ImplicitSavingResult.StatusCode", Namespace="http://schemas.datacontract.org/2004/07/Galbemex.BusinessServices.Generic")]
        public enum StatusCode {
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            Ok,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            ErrorsEncountered,
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ServiceOperationContext", Namespace="http://schemas.datacontract.org/2004/07/Galbemex.BusinessServices")]
    public class ServiceOperationContext : Service1401.ExtensibleData {
        
        private int CompanyNoField;
        
        private Service1401.CultureId CultureIdField;
        
        private Service1401.Priority PriorityField;
        
        private string SiteIdField;
        
        private string UserNameField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int CompanyNo {
            get {
                return this.CompanyNoField;
            }
            set {
                this.CompanyNoField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Service1401.CultureId CultureId {
            get {
                return this.CultureIdField;
            }
            set {
                this.CultureIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Service1401.Priority Priority {
            get {
                return this.PriorityField;
            }
            set {
                this.PriorityField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SiteId {
            get {
                return this.SiteIdField;
            }
            set {
                this.SiteIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string UserName {
            get {
                return this.UserNameField;
            }
            set {
                this.UserNameField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="Test", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class TestRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public Service1401.ServiceOperationContext serviceOperationContext;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public Service1401.TestInput testInput;
        
        public TestRequest() {
        }
        
        public TestRequest(Service1401.ServiceOperationContext serviceOperationContext, Service1401.TestInput testInput) {
            this.serviceOperationContext = serviceOperationContext;
            this.testInput = testInput;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="TestResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class TestResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public Service1401.TestOutput TestResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public Service1401.ServiceOperationResult serviceOperationResult;
        
        public TestResponse() {
        }
        
        public TestResponse(Service1401.TestOutput TestResult, Service1401.ServiceOperationResult serviceOperationResult) {
            this.TestResult = TestResult;
            this.serviceOperationResult = serviceOperationResult;
        }
    }
}
