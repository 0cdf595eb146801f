using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using Evvilix.Sys.Lib;

namespace Plugin.AxiaFrakt.AxiaFrakt {
    [DebuggerStepThrough]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public class AxiafraktPublicSoapClient : System.ServiceModel.ClientBase<Plugin.AxiaFrakt.AxiaFrakt.AxiafraktPublicSoap>, Plugin.AxiaFrakt.AxiaFrakt.AxiafraktPublicSoap {
        public AxiafraktPublicSoapClient() {
        }

        public AxiafraktPublicSoapClient(string endpointConfigurationName) :
                base(endpointConfigurationName) {
        }

        public AxiafraktPublicSoapClient(string endpointConfigurationName, string remoteAddress) :
                base(endpointConfigurationName, remoteAddress) {
        }

        public AxiafraktPublicSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
                base(endpointConfigurationName, remoteAddress) {
        }

        public AxiafraktPublicSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
                base(binding, remoteAddress) {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        Plugin.AxiaFrakt.AxiaFrakt.hentStatusResponse1 Plugin.AxiaFrakt.AxiaFrakt.AxiafraktPublicSoap.hentStatus(Plugin.AxiaFrakt.AxiaFrakt.hentStatusRequest1 request) {
            return base.Channel.hentStatus(request);
        }

        public Plugin.AxiaFrakt.AxiaFrakt.HentStatusResponse hentStatus(Plugin.AxiaFrakt.AxiaFrakt.HentStatusRequest request) {
            Plugin.AxiaFrakt.AxiaFrakt.hentStatusRequest1 inValue = new Plugin.AxiaFrakt.AxiaFrakt.hentStatusRequest1();
            inValue.Body = new Plugin.AxiaFrakt.AxiaFrakt.hentStatusRequest1Body();
            inValue.Body.request = request;
            Plugin.AxiaFrakt.AxiaFrakt.hentStatusResponse1 retVal = ((Plugin.AxiaFrakt.AxiaFrakt.AxiafraktPublicSoap) (this)).hentStatus(inValue);
            return retVal.Body.hentStatusResult;
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Plugin.AxiaFrakt.AxiaFrakt.hentStatusResponse1> Plugin.AxiaFrakt.AxiaFrakt.AxiafraktPublicSoap.hentStatusAsync(Plugin.AxiaFrakt.AxiaFrakt.hentStatusRequest1 request) {
            return base.Channel.hentStatusAsync(request);
        }

        public System.Threading.Tasks.Task<Plugin.AxiaFrakt.AxiaFrakt.hentStatusResponse1> hentStatusAsync(Plugin.AxiaFrakt.AxiaFrakt.HentStatusRequest request) {
            Plugin.AxiaFrakt.AxiaFrakt.hentStatusRequest1 inValue = new Plugin.AxiaFrakt.AxiaFrakt.hentStatusRequest1();
            inValue.Body = new Plugin.AxiaFrakt.AxiaFrakt.hentStatusRequest1Body();
            inValue.Body.request = request;
            return ((Plugin.AxiaFrakt.AxiaFrakt.AxiafraktPublicSoap) (this)).hentStatusAsync(inValue);
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        Plugin.AxiaFrakt.AxiaFrakt.ImportSendingResponse Plugin.AxiaFrakt.AxiaFrakt.AxiafraktPublicSoap.ImportSending(Plugin.AxiaFrakt.AxiaFrakt.ImportSendingRequest request) {
            return base.Channel.ImportSending(request);
        }

        public Plugin.AxiaFrakt.AxiaFrakt.ImportResponseType ImportSending(Plugin.AxiaFrakt.AxiaFrakt.ImportRequest request) {
            Plugin.AxiaFrakt.AxiaFrakt.ImportSendingRequest inValue = new Plugin.AxiaFrakt.AxiaFrakt.ImportSendingRequest();
            inValue.Body = new Plugin.AxiaFrakt.AxiaFrakt.ImportSendingRequestBody();
            inValue.Body.request = request;
            Plugin.AxiaFrakt.AxiaFrakt.ImportSendingResponse retVal = ((Plugin.AxiaFrakt.AxiaFrakt.AxiafraktPublicSoap) (this)).ImportSending(inValue);
            return retVal.Body.ImportSendingResult;
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Plugin.AxiaFrakt.AxiaFrakt.ImportSendingResponse> Plugin.AxiaFrakt.AxiaFrakt.AxiafraktPublicSoap.ImportSendingAsync(Plugin.AxiaFrakt.AxiaFrakt.ImportSendingRequest request) {
            return base.Channel.ImportSendingAsync(request);
        }

        public System.Threading.Tasks.Task<Plugin.AxiaFrakt.AxiaFrakt.ImportSendingResponse> ImportSendingAsync(Plugin.AxiaFrakt.AxiaFrakt.ImportRequest request) {
            Plugin.AxiaFrakt.AxiaFrakt.ImportSendingRequest inValue = new Plugin.AxiaFrakt.AxiaFrakt.ImportSendingRequest();
            inValue.Body = new Plugin.AxiaFrakt.AxiaFrakt.ImportSendingRequestBody();
            inValue.Body.request = request;
            return ((Plugin.AxiaFrakt.AxiaFrakt.AxiafraktPublicSoap) (this)).ImportSendingAsync(inValue);
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        Plugin.AxiaFrakt.AxiaFrakt.getAKIMTrackTraceResponse Plugin.AxiaFrakt.AxiaFrakt.AxiafraktPublicSoap.getAKIMTrackTrace(Plugin.AxiaFrakt.AxiaFrakt.getAKIMTrackTraceRequest request) {
            return base.Channel.getAKIMTrackTrace(request);
        }

        public string getAKIMTrackTrace(string SendingNr, int TranspID) {
            Plugin.AxiaFrakt.AxiaFrakt.getAKIMTrackTraceRequest inValue = new Plugin.AxiaFrakt.AxiaFrakt.getAKIMTrackTraceRequest();
            inValue.Body = new Plugin.AxiaFrakt.AxiaFrakt.getAKIMTrackTraceRequestBody();
            inValue.Body.SendingNr = SendingNr;
            inValue.Body.TranspID = TranspID;
            Plugin.AxiaFrakt.AxiaFrakt.getAKIMTrackTraceResponse retVal = ((Plugin.AxiaFrakt.AxiaFrakt.AxiafraktPublicSoap) (this)).getAKIMTrackTrace(inValue);
            return retVal.Body.getAKIMTrackTraceResult;
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Plugin.AxiaFrakt.AxiaFrakt.getAKIMTrackTraceResponse> Plugin.AxiaFrakt.AxiaFrakt.AxiafraktPublicSoap.getAKIMTrackTraceAsync(Plugin.AxiaFrakt.AxiaFrakt.getAKIMTrackTraceRequest request) {
            return base.Channel.getAKIMTrackTraceAsync(request);
        }

        public System.Threading.Tasks.Task<Plugin.AxiaFrakt.AxiaFrakt.getAKIMTrackTraceResponse> getAKIMTrackTraceAsync(string SendingNr, int TranspID) {
            Plugin.AxiaFrakt.AxiaFrakt.getAKIMTrackTraceRequest inValue = new Plugin.AxiaFrakt.AxiaFrakt.getAKIMTrackTraceRequest();
            inValue.Body = new Plugin.AxiaFrakt.AxiaFrakt.getAKIMTrackTraceRequestBody();
            inValue.Body.SendingNr = SendingNr;
            inValue.Body.TranspID = TranspID;
            return ((Plugin.AxiaFrakt.AxiaFrakt.AxiafraktPublicSoap) (this)).getAKIMTrackTraceAsync(inValue);
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        Plugin.AxiaFrakt.AxiaFrakt.getConsignmentsResponse Plugin.AxiaFrakt.AxiaFrakt.AxiafraktPublicSoap.getConsignments(Plugin.AxiaFrakt.AxiaFrakt.getConsignmentsRequest request) {
            return base.Channel.getConsignments(request);
        }

        public Plugin.AxiaFrakt.AxiaFrakt.ConsignmentsResponse getConsignments(Plugin.AxiaFrakt.AxiaFrakt.ConsignmentsRequest request) {
            Plugin.AxiaFrakt.AxiaFrakt.getConsignmentsRequest inValue = new Plugin.AxiaFrakt.AxiaFrakt.getConsignmentsRequest();
            inValue.Body = new Plugin.AxiaFrakt.AxiaFrakt.getConsignmentsRequestBody();
            inValue.Body.request = request;
            Plugin.AxiaFrakt.AxiaFrakt.getConsignmentsResponse retVal = ((Plugin.AxiaFrakt.AxiaFrakt.AxiafraktPublicSoap) (this)).getConsignments(inValue);
            return retVal.Body.getConsignmentsResult;
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Plugin.AxiaFrakt.AxiaFrakt.getConsignmentsResponse> Plugin.AxiaFrakt.AxiaFrakt.AxiafraktPublicSoap.getConsignmentsAsync(Plugin.AxiaFrakt.AxiaFrakt.getConsignmentsRequest request) {
            return base.Channel.getConsignmentsAsync(request);
        }

        public System.Threading.Tasks.Task<Plugin.AxiaFrakt.AxiaFrakt.getConsignmentsResponse> getConsignmentsAsync(Plugin.AxiaFrakt.AxiaFrakt.ConsignmentsRequest request) {
            Plugin.AxiaFrakt.AxiaFrakt.getConsignmentsRequest inValue = new Plugin.AxiaFrakt.AxiaFrakt.getConsignmentsRequest();
            inValue.Body = new Plugin.AxiaFrakt.AxiaFrakt.getConsignmentsRequestBody();
            inValue.Body.request = request;
            return ((Plugin.AxiaFrakt.AxiaFrakt.AxiafraktPublicSoap) (this)).getConsignmentsAsync(inValue);
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        Plugin.AxiaFrakt.AxiaFrakt.getPostNordBasestedResponse Plugin.AxiaFrakt.AxiaFrakt.AxiafraktPublicSoap.getPostNordBasested(Plugin.AxiaFrakt.AxiaFrakt.getPostNordBasestedRequest request) {
            return base.Channel.getPostNordBasested(request);
        }

        public string getPostNordBasested(string landkode, string postnr) {
            Plugin.AxiaFrakt.AxiaFrakt.getPostNordBasestedRequest inValue = new Plugin.AxiaFrakt.AxiaFrakt.getPostNordBasestedRequest();
            inValue.Body = new Plugin.AxiaFrakt.AxiaFrakt.getPostNordBasestedRequestBody();
            inValue.Body.landkode = landkode;
            inValue.Body.postnr = postnr;
            Plugin.AxiaFrakt.AxiaFrakt.getPostNordBasestedResponse retVal = ((Plugin.AxiaFrakt.AxiaFrakt.AxiafraktPublicSoap) (this)).getPostNordBasested(inValue);
            return retVal.Body.getPostNordBasestedResult;
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Plugin.AxiaFrakt.AxiaFrakt.getPostNordBasestedResponse> Plugin.AxiaFrakt.AxiaFrakt.AxiafraktPublicSoap.getPostNordBasestedAsync(Plugin.AxiaFrakt.AxiaFrakt.getPostNordBasestedRequest request) {
            return base.Channel.getPostNordBasestedAsync(request);
        }

        public System.Threading.Tasks.Task<Plugin.AxiaFrakt.AxiaFrakt.getPostNordBasestedResponse> getPostNordBasestedAsync(string landkode, string postnr) {
            Plugin.AxiaFrakt.AxiaFrakt.getPostNordBasestedRequest inValue = new Plugin.AxiaFrakt.AxiaFrakt.getPostNordBasestedRequest();
            inValue.Body = new Plugin.AxiaFrakt.AxiaFrakt.getPostNordBasestedRequestBody();
            inValue.Body.landkode = landkode;
            inValue.Body.postnr = postnr;
            return ((Plugin.AxiaFrakt.AxiaFrakt.AxiafraktPublicSoap) (this)).getPostNordBasestedAsync(inValue);
        }
    }
}
