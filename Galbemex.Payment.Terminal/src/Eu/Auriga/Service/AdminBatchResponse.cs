namespace Galbemex.Payment.Terminal.Eu.Auriga.Service
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="java:eu.auriganet.epayment.webservice.admin.x2009.x09.x23")]
    public partial class AdminBatchResponse : AdminResponse
    {
        
        private BatchItem batchItemField;
        
        private TransactionItem[] transactionListField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public BatchItem BatchItem {
            get {
                return this.batchItemField;
            }
            set {
                this.batchItemField = value;
                this.RaisePropertyChanged("BatchItem");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TransactionList", IsNullable=true, Order=1)]
        public TransactionItem[] TransactionList {
            get {
                return this.transactionListField;
            }
            set {
                this.transactionListField = value;
                this.RaisePropertyChanged("TransactionList");
            }
        }
    }
}
