namespace Evvilix.Integration.Business.Adapter.Service1401 {
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="TestInput", Namespace="http://schemas.datacontract.org/2004/07/Galbemex.UtilityServices")]
    public partial class TestInput : ExtensibleData {
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="TestOutput", Namespace="http://schemas.datacontract.org/2004/07/Galbemex.UtilityServices")]
    public partial class TestOutput : ExtensibleData {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Message", Namespace="http://schemas.datacontract.org/2004/07/Galbemex.BusinessServices.Generic")]
    public class Message : Service1401.ExtensibleData {
        
        private Service1401.Severity SeverityField;
        
        private string TextField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Service1401.Severity Severity {
            get {
                return this.SeverityField;
            }
            set {
                this.SeverityField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Text {
            get {
                return this.TextField;
            }
            set {
                this.TextField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Priority", Namespace="http://schemas.datacontract.org/2004/07/Galbemex.BusinessServices.Generic")]
    public enum Priority : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Lowest = -2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BelowNormal = -1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Normal = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AboveNormal = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Highest = 2,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IUtilityServiceChannel : IUtilityService, System.ServiceModel.IClientChannel {
    }
    
    /// <summary>
    /// The client of the ERP's UtilityService (1401). Without endpoint configuration it talks SOAP 1.1
    /// over plain HTTP (BasicHttpBinding); the caller sets the address.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class UtilityServiceClient : System.ServiceModel.ClientBase<IUtilityService>, IUtilityService {
        
        public UtilityServiceClient() : 
                base(new System.ServiceModel.BasicHttpBinding(), new System.ServiceModel.EndpointAddress("http://localhost/UtilityService")) {
        }
        
        public UtilityServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetPriceResponse IUtilityService.GetPrice(GetPriceRequest request) {
            return base.Channel.GetPrice(request);
        }
        
        public GetPriceOutput GetPrice(ServiceOperationContext serviceOperationContext, GetPriceInput getPriceInput, out ServiceOperationResult serviceOperationResult) {
            GetPriceRequest inValue = new GetPriceRequest();
            inValue.serviceOperationContext = serviceOperationContext;
            inValue.getPriceInput = getPriceInput;
            GetPriceResponse retVal = ((IUtilityService)(this)).GetPrice(inValue);
            serviceOperationResult = retVal.serviceOperationResult;
            return retVal.GetPriceResult;
        }
        
        public System.Threading.Tasks.Task<GetPriceResponse> GetPriceAsync(GetPriceRequest request) {
            return base.Channel.GetPriceAsync(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        TestResponse IUtilityService.Test(TestRequest request) {
            return base.Channel.Test(request);
        }
        
        public TestOutput Test(ServiceOperationContext serviceOperationContext, TestInput testInput, out ServiceOperationResult serviceOperationResult) {
            TestRequest inValue = new TestRequest();
            inValue.serviceOperationContext = serviceOperationContext;
            inValue.testInput = testInput;
            TestResponse retVal = ((IUtilityService)(this)).Test(inValue);
            serviceOperationResult = retVal.serviceOperationResult;
            return retVal.TestResult;
        }
        
        public System.Threading.Tasks.Task<TestResponse> TestAsync(TestRequest request) {
            return base.Channel.TestAsync(request);
        }
    }
}
