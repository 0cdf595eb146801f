namespace Evvilix.Integration.Business.Adapter.Service530 {
    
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
    /// The client of the ERP's UtilityService (5.30). Without endpoint configuration it talks SOAP 1.1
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
        
        public GetPriceOutput GetPrice(out ServiceOperationResult serviceOperationResult, ServiceOperationContext serviceOperationContext, GetPriceInput getPriceInput) {
            return base.Channel.GetPrice(out serviceOperationResult, serviceOperationContext, getPriceInput);
        }
        
        public TestOutput Test(out ServiceOperationResult serviceOperationResult, ServiceOperationContext serviceOperationContext, TestInput testInput) {
            return base.Channel.Test(out serviceOperationResult, serviceOperationContext, testInput);
        }
    }
}
