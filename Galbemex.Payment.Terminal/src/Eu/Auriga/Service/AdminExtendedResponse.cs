namespace Galbemex.Payment.Terminal.Eu.Auriga.Service
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="java:eu.auriganet.epayment.webservice.admin.x2009.x09.x23")]
    public partial class AdminExtendedResponse : AdminResponse
    {
        
        private string authCodeField;
        
        private string paymentMethodField;
        
        private string cardTypeField;
        
        private string authorizedAmountField;
        
        private string feeAmountField;
        
        private string riskScoreField;
        
        private string threeDSecureField;
        
        private string batchIdField;
        
        private string issuingBankField;
        
        private string ipCountryField;
        
        private string issuingCountryField;
        
        private string cardNumField;
        
        private string currencyField;
        
        private string expDateField;
        
        private string creditAmountField;
        
        private string creditStatusCodeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string AuthCode {
            get {
                return this.authCodeField;
            }
            set {
                this.authCodeField = value;
                this.RaisePropertyChanged("AuthCode");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string PaymentMethod {
            get {
                return this.paymentMethodField;
            }
            set {
                this.paymentMethodField = value;
                this.RaisePropertyChanged("PaymentMethod");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public string CardType {
            get {
                return this.cardTypeField;
            }
            set {
                this.cardTypeField = value;
                this.RaisePropertyChanged("CardType");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string AuthorizedAmount {
            get {
                return this.authorizedAmountField;
            }
            set {
                this.authorizedAmountField = value;
                this.RaisePropertyChanged("AuthorizedAmount");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public string FeeAmount {
            get {
                return this.feeAmountField;
            }
            set {
                this.feeAmountField = value;
                this.RaisePropertyChanged("FeeAmount");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=5)]
        public string RiskScore {
            get {
                return this.riskScoreField;
            }
            set {
                this.riskScoreField = value;
                this.RaisePropertyChanged("RiskScore");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=6)]
        public string ThreeDSecure {
            get {
                return this.threeDSecureField;
            }
            set {
                this.threeDSecureField = value;
                this.RaisePropertyChanged("ThreeDSecure");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=7)]
        public string BatchId {
            get {
                return this.batchIdField;
            }
            set {
                this.batchIdField = value;
                this.RaisePropertyChanged("BatchId");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=8)]
        public string IssuingBank {
            get {
                return this.issuingBankField;
            }
            set {
                this.issuingBankField = value;
                this.RaisePropertyChanged("IssuingBank");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=9)]
        public string IpCountry {
            get {
                return this.ipCountryField;
            }
            set {
                this.ipCountryField = value;
                this.RaisePropertyChanged("IpCountry");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=10)]
        public string IssuingCountry {
            get {
                return this.issuingCountryField;
            }
            set {
                this.issuingCountryField = value;
                this.RaisePropertyChanged("IssuingCountry");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=11)]
        public string CardNum {
            get {
                return this.cardNumField;
            }
            set {
                this.cardNumField = value;
                this.RaisePropertyChanged("CardNum");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=12)]
        public string Currency {
            get {
                return this.currencyField;
            }
            set {
                this.currencyField = value;
                this.RaisePropertyChanged("Currency");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=13)]
        public string ExpDate {
            get {
                return this.expDateField;
            }
            set {
                this.expDateField = value;
                this.RaisePropertyChanged("ExpDate");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=14)]
        public string CreditAmount {
            get {
                return this.creditAmountField;
            }
            set {
                this.creditAmountField = value;
                this.RaisePropertyChanged("CreditAmount");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=15)]
        public string CreditStatusCode {
            get {
                return this.creditStatusCodeField;
            }
            set {
                this.creditStatusCodeField = value;
                this.RaisePropertyChanged("CreditStatusCode");
            }
        }
    }
}
