namespace Evvilix.Integration.Business.Adapter.Service1110 {
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="TestInput", Namespace="http://schemas.datacontract.org/2004/07/Galbemex.UtilityServices")]
    [System.SerializableAttribute()]
    public partial class TestInput : ExtensibleData {
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="TestOutput", Namespace="http://schemas.datacontract.org/2004/07/Galbemex.UtilityServices")]
    [System.SerializableAttribute()]
    public partial class TestOutput : ExtensibleData {
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IUtilityServiceChannel : IUtilityService, System.ServiceModel.IClientChannel {
    }
    
    /// <summary>
    /// The client of the ERP's UtilityService (1110). Without endpoint configuration it talks SOAP 1.1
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
