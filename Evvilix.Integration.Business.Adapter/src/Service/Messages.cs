#pragma warning disable 1591

namespace Evvilix.Integration.Business.Adapter.Service {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1087.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Galbemex.UtilityServices")]
    public partial class GetPriceInput {
        
        private int customerNoField;
        
        private bool customerNoFieldSpecified;
        
        private string postCodeField;
        
        private string productNoField;
        
        private decimal quantityField;
        
        private bool quantityFieldSpecified;
        
        /// <remarks/>
        public int CustomerNo {
            get {
                return this.customerNoField;
            }
            set {
                this.customerNoField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CustomerNoSpecified {
            get {
                return this.customerNoFieldSpecified;
            }
            set {
                this.customerNoFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string PostCode {
            get {
                return this.postCodeField;
            }
            set {
                this.postCodeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string ProductNo {
            get {
                return this.productNoField;
            }
            set {
                this.productNoField = value;
            }
        }

        /// <remarks/>
        public decimal Quantity {
            get {
                return this.quantityField;
            }
            set {
                this.quantityField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool QuantitySpecified {
            get {
                return this.quantityFieldSpecified;
            }
            set {
                this.quantityFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1087.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Galbemex.UtilityServices")]
    public partial class GetPriceOutput {
        
        private string currencyIsoCodeField;
        
        private decimal discount1PercentField;
        
        private bool discount1PercentFieldSpecified;
        
        private decimal discount2PercentField;
        
        private bool discount2PercentFieldSpecified;
        
        private decimal discount3PercentField;
        
        private bool discount3PercentFieldSpecified;
        
        private decimal discount4PercentField;
        
        private bool discount4PercentFieldSpecified;
        
        private decimal discount5PercentField;
        
        private bool discount5PercentFieldSpecified;
        
        private decimal priceAfterDiscountExclVatField;
        
        private bool priceAfterDiscountExclVatFieldSpecified;
        
        private decimal priceAfterDiscountInclVatField;
        
        private bool priceAfterDiscountInclVatFieldSpecified;
        
        private decimal priceExclVatField;
        
        private decimal priceInclVatField;
        
        private decimal suggestedPriceExclVatField;
        
        private decimal suggestedPriceInclVatField;
        
        private decimal vatPercentField;
        
        private bool vatPercentFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string CurrencyIsoCode {
            get {
                return this.currencyIsoCodeField;
            }
            set {
                this.currencyIsoCodeField = value;
            }
        }

        /// <remarks/>
        public decimal Discount1Percent {
            get {
                return this.discount1PercentField;
            }
            set {
                this.discount1PercentField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Discount1PercentSpecified {
            get {
                return this.discount1PercentFieldSpecified;
            }
            set {
                this.discount1PercentFieldSpecified = value;
            }
        }

        /// <remarks/>
        public decimal Discount2Percent {
            get {
                return this.discount2PercentField;
            }
            set {
                this.discount2PercentField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Discount2PercentSpecified {
            get {
                return this.discount2PercentFieldSpecified;
            }
            set {
                this.discount2PercentFieldSpecified = value;
            }
        }

        /// <remarks/>
        public decimal Discount3Percent {
            get {
                return this.discount3PercentField;
            }
            set {
                this.discount3PercentField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Discount3PercentSpecified {
            get {
                return this.discount3PercentFieldSpecified;
            }
            set {
                this.discount3PercentFieldSpecified = value;
            }
        }

        /// <remarks/>
        public decimal Discount4Percent {
            get {
                return this.discount4PercentField;
            }
            set {
                this.discount4PercentField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Discount4PercentSpecified {
            get {
                return this.discount4PercentFieldSpecified;
            }
            set {
                this.discount4PercentFieldSpecified = value;
            }
        }

        /// <remarks/>
        public decimal Discount5Percent {
            get {
                return this.discount5PercentField;
            }
            set {
                this.discount5PercentField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Discount5PercentSpecified {
            get {
                return this.discount5PercentFieldSpecified;
            }
            set {
                this.discount5PercentFieldSpecified = value;
            }
        }

        /// <remarks/>
        public decimal PriceAfterDiscountExclVat {
            get {
                return this.priceAfterDiscountExclVatField;
            }
            set {
                this.priceAfterDiscountExclVatField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PriceAfterDiscountExclVatSpecified {
            get {
                return this.priceAfterDiscountExclVatFieldSpecified;
            }
            set {
                this.priceAfterDiscountExclVatFieldSpecified = value;
            }
        }

        /// <remarks/>
        public decimal PriceAfterDiscountInclVat {
            get {
                return this.priceAfterDiscountInclVatField;
            }
            set {
                this.priceAfterDiscountInclVatField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PriceAfterDiscountInclVatSpecified {
            get {
                return this.priceAfterDiscountInclVatFieldSpecified;
            }
            set {
                this.priceAfterDiscountInclVatFieldSpecified = value;
            }
        }

        /// <remarks/>
        public decimal PriceExclVat {
            get {
                return this.priceExclVatField;
            }
            set {
                this.priceExclVatField = value;
            }
        }

        /// <remarks/>
        public decimal PriceInclVat {
            get {
                return this.priceInclVatField;
            }
            set {
                this.priceInclVatField = value;
            }
        }

        /// <remarks/>
        public decimal SuggestedPriceExclVat {
            get {
                return this.suggestedPriceExclVatField;
            }
            set {
                this.suggestedPriceExclVatField = value;
            }
        }

        /// <remarks/>
        public decimal SuggestedPriceInclVat {
            get {
                return this.suggestedPriceInclVatField;
            }
            set {
                this.suggestedPriceInclVatField = value;
            }
        }

        /// <remarks/>
        public decimal VatPercent {
            get {
                return this.vatPercentField;
            }
            set {
                this.vatPercentField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool VatPercentSpecified {
            get {
                return this.vatPercentFieldSpecified;
            }
            set {
                this.vatPercentFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1087.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Galbemex.BusinessServices")]
    public partial class ServiceOperationContext {
        
        private int companyNoField;
        
        private bool companyNoFieldSpecified;
        
        private CultureId cultureIdField;
        
        private bool cultureIdFieldSpecified;
        
        private Priority priorityField;
        
        private bool priorityFieldSpecified;
        
        private string siteIdField;
        
        private string userNameField;
        
        /// <remarks/>
        public int CompanyNo {
            get {
                return this.companyNoField;
            }
            set {
                this.companyNoField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CompanyNoSpecified {
            get {
                return this.companyNoFieldSpecified;
            }
            set {
                this.companyNoFieldSpecified = value;
            }
        }

        /// <remarks/>
        public CultureId CultureId {
            get {
                return this.cultureIdField;
            }
            set {
                this.cultureIdField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CultureIdSpecified {
            get {
                return this.cultureIdFieldSpecified;
            }
            set {
                this.cultureIdFieldSpecified = value;
            }
        }

        /// <remarks/>
        public Priority Priority {
            get {
                return this.priorityField;
            }
            set {
                this.priorityField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PrioritySpecified {
            get {
                return this.priorityFieldSpecified;
            }
            set {
                this.priorityFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string SiteId {
            get {
                return this.siteIdField;
            }
            set {
                this.siteIdField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string UserName {
            get {
                return this.userNameField;
            }
            set {
                this.userNameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1087.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Galbemex.BusinessServices")]
    public partial class ServiceOperationResult {
        
        private ContextResultStatusCode contextStatusField;
        
        private bool succeededField;
        
        /// <remarks/>
        public ContextResultStatusCode ContextStatus {
            get {
                return this.contextStatusField;
            }
            set {
                this.contextStatusField = value;
            }
        }

        /// <remarks/>
        public bool Succeeded {
            get {
                return this.succeededField;
            }
            set {
                this.succeededField = value;
            }
        }
    }
}

#pragma warning restore 1591
