namespace Galbemex.Payment.Terminal.Eu.Auriga.Service
{
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="multiquery", WrapperNamespace="https://epayment.auriganet.eu/2009/09/23/admin", IsWrapped=true)]
    public partial class multiqueryRequest
    {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://epayment.auriganet.eu/2009/09/23/admin", Order=0)]
        public long merchantid;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://epayment.auriganet.eu/2009/09/23/admin", Order=1)]
        [System.Xml.Serialization.XmlArrayItemAttribute("JavaLangstring")]
        public string[] custrefnoList;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://epayment.auriganet.eu/2009/09/23/admin", Order=2)]
        public string mac;
        
        public multiqueryRequest() {}
        
        public multiqueryRequest(long merchantid, string[] custrefnoList, string mac) {
            this.merchantid = merchantid;
            this.custrefnoList = custrefnoList;
            this.mac = mac;
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="multiqueryResponse", WrapperNamespace="https://epayment.auriganet.eu/2009/09/23/admin", IsWrapped=true)]
    public partial class multiqueryResponse
    {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://epayment.auriganet.eu/2009/09/23/admin", Order=0)]
        public AdminExtendedResponse[] @return;
        
        public multiqueryResponse() {}
        
        public multiqueryResponse(AdminExtendedResponse[] @return) {
            this.@return = @return;
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class AdminPortTypeClient : System.ServiceModel.ClientBase<AdminPortType>, AdminPortType {
        public AdminPortTypeClient() {}
        
        public AdminPortTypeClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public AdminPortTypeClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public AdminPortTypeClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public AdminPortTypeClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public AdminTransactionListResponse transactionList(long merchantid, string @object, string mac) {
            return base.Channel.transactionList(merchantid, @object, mac);
        }
        
        public AdminResponse creditAnnul(long merchantid, long transactionid, string mac) {
            return base.Channel.creditAnnul(merchantid, transactionid, mac);
        }
        
        public AdminExtendedResponse recurPay2(long merchantId, string subscriptionRefNo, string customerRefNo, long amount, long vat, string mac) {
            return base.Channel.recurPay2(merchantId, subscriptionRefNo, customerRefNo, amount, vat, mac);
        }
        
        public AdminPingResponse ping() {
            return base.Channel.ping();
        }
        
        public AdminExtendedResponse[] multiquery2(long merchantid, long[] transactionList, string mac) {
            return base.Channel.multiquery2(merchantid, transactionList, mac);
        }
        
        public AdminExtendedResponse recurPay(long merchantid, long subscriptionid, string customerrefno, long amount, long vat, string mac) {
            return base.Channel.recurPay(merchantid, subscriptionid, customerrefno, amount, vat, mac);
        }
        
        public AdminResponse uccheck(long merchantid, string @object, string mac) {
            return base.Channel.uccheck(merchantid, @object, mac);
        }
        
        public AdminPrepaidQueryResponse prepaidQuery(long merchantid, long transactionid, string mac) {
            return base.Channel.prepaidQuery(merchantid, transactionid, mac);
        }
        
        public AdminExtendedResponse splitAuth(long merchantid, long subscriptionid, string customerrefno, long amount, long vat, string mac) {
            return base.Channel.splitAuth(merchantid, subscriptionid, customerrefno, amount, vat, mac);
        }
        
        public AdminExtendedResponse query2(long merchantid, long transactionid, string mac) {
            return base.Channel.query2(merchantid, transactionid, mac);
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        multiqueryResponse AdminPortType.multiquery(multiqueryRequest request) {
            return base.Channel.multiquery(request);
        }
        
        public AdminExtendedResponse[] multiquery(long merchantid, string[] custrefnoList, string mac) {
            multiqueryRequest inValue = new multiqueryRequest();
            inValue.merchantid = merchantid;
            inValue.custrefnoList = custrefnoList;
            inValue.mac = mac;
            multiqueryResponse retVal = ((AdminPortType)(this)).multiquery(inValue);
            return retVal.@return;
        }
        
        public AdminExtendedResponse supAuth(long merchantid, long transactionid, long amount, long vat, string mac) {
            return base.Channel.supAuth(merchantid, transactionid, amount, vat, mac);
        }
        
        public AdminResponse credit(long merchantid, long transactionid, long amount, long vat, string mac) {
            return base.Channel.credit(merchantid, transactionid, amount, vat, mac);
        }
        
        public AdminBatchResponse getBatch(long merchantid, long batchId, string mac) {
            return base.Channel.getBatch(merchantid, batchId, mac);
        }
        
        public AdminExtendedResponse query(long merchantid, string customerrefno, string mac) {
            return base.Channel.query(merchantid, customerrefno, mac);
        }
        
        public AdminResponse creditInvoiceRows(long merchantid, long transactionId, ArticleNumberQuantity[] articleNumberQuantity, string mac) {
            return base.Channel.creditInvoiceRows(merchantid, transactionId, articleNumberQuantity, mac);
        }
        
        public AdminResponse capture(long merchantid, long transactionid, string mac) {
            return base.Channel.capture(merchantid, transactionid, mac);
        }
        
        public AdminResponse authRev(long merchantid, long transactionid, long amount, long vat, string mac) {
            return base.Channel.authRev(merchantid, transactionid, amount, vat, mac);
        }
        
        public AdminBatchListResponse batchList(long merchantid, string date, string mac) {
            return base.Channel.batchList(merchantid, date, mac);
        }
        
        public AdminBalanceResponse balanceInquiry(long merchantid, string @object, string mac) {
            return base.Channel.balanceInquiry(merchantid, @object, mac);
        }
        
        public AdminResponse annul(long merchantid, long transactionid, string mac) {
            return base.Channel.annul(merchantid, transactionid, mac);
        }
        
        public AdminResponse confirm(long merchantid, long transactionid, string deliverydate, string mac) {
            return base.Channel.confirm(merchantid, transactionid, deliverydate, mac);
        }
    }
}
