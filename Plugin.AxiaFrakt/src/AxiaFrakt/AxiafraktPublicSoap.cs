namespace Plugin.AxiaFrakt.AxiaFrakt {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="AxiaFrakt.AxiafraktPublicSoap")]
    public interface AxiafraktPublicSoap {
        
        // CODEGEN: Generating message contract since the wrapper name (hentStatusRequest1) of message hentStatusRequest does not match the default value (hentStatus)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/hentStatus", ReplyAction="*")]
        hentStatusResponse1 hentStatus(hentStatusRequest1 request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/hentStatus", ReplyAction="*")]
        System.Threading.Tasks.Task<hentStatusResponse1> hentStatusAsync(hentStatusRequest1 request);
        
        // CODEGEN: Generating message contract since the operation ImportSending is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ImportSending", ReplyAction="*")]
        ImportSendingResponse ImportSending(ImportSendingRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ImportSending", ReplyAction="*")]
        System.Threading.Tasks.Task<ImportSendingResponse> ImportSendingAsync(ImportSendingRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/getAKIMTrackTrace", ReplyAction="*")]
        getAKIMTrackTraceResponse getAKIMTrackTrace(getAKIMTrackTraceRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/getAKIMTrackTrace", ReplyAction="*")]
        System.Threading.Tasks.Task<getAKIMTrackTraceResponse> getAKIMTrackTraceAsync(getAKIMTrackTraceRequest request);
        
        // CODEGEN: Generating message contract since the operation getConsignments is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/getConsignments", ReplyAction="*")]
        getConsignmentsResponse getConsignments(getConsignmentsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/getConsignments", ReplyAction="*")]
        System.Threading.Tasks.Task<getConsignmentsResponse> getConsignmentsAsync(getConsignmentsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/getPostNordBasested", ReplyAction="*")]
        getPostNordBasestedResponse getPostNordBasested(getPostNordBasestedRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/getPostNordBasested", ReplyAction="*")]
        System.Threading.Tasks.Task<getPostNordBasestedResponse> getPostNordBasestedAsync(getPostNordBasestedRequest request);
    }
}
