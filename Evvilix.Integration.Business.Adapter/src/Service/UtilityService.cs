#pragma warning disable 1591

namespace Evvilix.Integration.Business.Adapter.Service {
    
    /// <summary>
    /// The SOAP 1.1 (ASMX) client of the ERP's UtilityService (5.20).
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1087.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="BasicHttpBinding_IUtilityService", Namespace="http://tempuri.org/")]
    public partial class UtilityService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public UtilityService() {
            this.Url = global::Evvilix.Integration.Business.Adapter.Properties.Settings.Default.Evvilix_Integration_Business_Adapter_Service_UtilityService;
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/IUtilityService/GetPrice", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public GetPriceOutput GetPrice([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] ServiceOperationContext serviceOperationContext, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] GetPriceInput getPriceInput, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] out ServiceOperationResult serviceOperationResult) {
            object[] results = this.Invoke("GetPrice", new object[] {
                        serviceOperationContext,
                        getPriceInput});
            serviceOperationResult = ((ServiceOperationResult)(results[1]));
            return ((GetPriceOutput)(results[0]));
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1087.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetPriceCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetPriceCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public GetPriceOutput Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((GetPriceOutput)(this.results[0]));
            }
        }

    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1087.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class TestCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal TestCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
    }
}

#pragma warning restore 1591
