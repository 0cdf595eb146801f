#pragma warning disable 1591

namespace Evvilix.Integration.Business.Adapter.Service510 {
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
        
        private decimal discount6PercentField;
        
        private bool discount6PercentFieldSpecified;
        
        private decimal discountAmount1ExclVatField;
        
        private bool discountAmount1ExclVatFieldSpecified;
        
        private decimal discountAmount1InclVatField;
        
        private bool discountAmount1InclVatFieldSpecified;
        
        private decimal discountAmount2ExclVatField;
        
        private bool discountAmount2ExclVatFieldSpecified;
        
        private decimal discountAmount2InclVatField;
        
        private bool discountAmount2InclVatFieldSpecified;
        
        private decimal discountAmount3ExclVatField;
        
        private bool discountAmount3ExclVatFieldSpecified;
        
        private decimal discountAmount3InclVatField;
        
        private bool discountAmount3InclVatFieldSpecified;
        
        private decimal discountAmount4ExclVatField;
        
        private bool discountAmount4ExclVatFieldSpecified;
        
        private decimal discountAmount4InclVatField;
        
        private bool discountAmount4InclVatFieldSpecified;
        
        private decimal discountAmount5ExclVatField;
        
        private bool discountAmount5ExclVatFieldSpecified;
        
        private decimal discountAmount5InclVatField;
        
        private bool discountAmount5InclVatFieldSpecified;
        
        private decimal discountAmount6ExclVatField;
        
        private bool discountAmount6ExclVatFieldSpecified;
        
        private decimal discountAmount6InclVatField;
        
        private bool discountAmount6InclVatFieldSpecified;
        
        private ServiceOperationResultStatusCode operationResultField;
        
        private bool operationResultFieldSpecified;
        
        private decimal priceAfterDiscountExclVatField;
        
        private bool priceAfterDiscountExclVatFieldSpecified;
        
        private decimal priceAfterDiscountInclVatField;
        
        private bool priceAfterDiscountInclVatFieldSpecified;
        
        private decimal priceExclVatField;
        
        private bool priceExclVatFieldSpecified;
        
        private decimal priceInclVatField;
        
        private bool priceInclVatFieldSpecified;
        
        private decimal suggestedPriceExclVatField;
        
        private bool suggestedPriceExclVatFieldSpecified;
        
        private decimal suggestedPriceInclVatField;
        
        private bool suggestedPriceInclVatFieldSpecified;
        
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
        public decimal Discount6Percent {
            get {
                return this.discount6PercentField;
            }
            set {
                this.discount6PercentField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Discount6PercentSpecified {
            get {
                return this.discount6PercentFieldSpecified;
            }
            set {
                this.discount6PercentFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public decimal DiscountAmount1ExclVat {
            get {
                return this.discountAmount1ExclVatField;
            }
            set {
                this.discountAmount1ExclVatField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DiscountAmount1ExclVatSpecified {
            get {
                return this.discountAmount1ExclVatFieldSpecified;
            }
            set {
                this.discountAmount1ExclVatFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public decimal DiscountAmount1InclVat {
            get {
                return this.discountAmount1InclVatField;
            }
            set {
                this.discountAmount1InclVatField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DiscountAmount1InclVatSpecified {
            get {
                return this.discountAmount1InclVatFieldSpecified;
            }
            set {
                this.discountAmount1InclVatFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public decimal DiscountAmount2ExclVat {
            get {
                return this.discountAmount2ExclVatField;
            }
            set {
                this.discountAmount2ExclVatField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DiscountAmount2ExclVatSpecified {
            get {
                return this.discountAmount2ExclVatFieldSpecified;
            }
            set {
                this.discountAmount2ExclVatFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public decimal DiscountAmount2InclVat {
            get {
                return this.discountAmount2InclVatField;
            }
            set {
                this.discountAmount2InclVatField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DiscountAmount2InclVatSpecified {
            get {
                return this.discountAmount2InclVatFieldSpecified;
            }
            set {
                this.discountAmount2InclVatFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public decimal DiscountAmount3ExclVat {
            get {
                return this.discountAmount3ExclVatField;
            }
            set {
                this.discountAmount3ExclVatField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DiscountAmount3ExclVatSpecified {
            get {
                return this.discountAmount3ExclVatFieldSpecified;
            }
            set {
                this.discountAmount3ExclVatFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public decimal DiscountAmount3InclVat {
            get {
                return this.discountAmount3InclVatField;
            }
            set {
                this.discountAmount3InclVatField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DiscountAmount3InclVatSpecified {
            get {
                return this.discountAmount3InclVatFieldSpecified;
            }
            set {
                this.discountAmount3InclVatFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public decimal DiscountAmount4ExclVat {
            get {
                return this.discountAmount4ExclVatField;
            }
            set {
                this.discountAmount4ExclVatField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DiscountAmount4ExclVatSpecified {
            get {
                return this.discountAmount4ExclVatFieldSpecified;
            }
            set {
                this.discountAmount4ExclVatFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public decimal DiscountAmount4InclVat {
            get {
                return this.discountAmount4InclVatField;
            }
            set {
                this.discountAmount4InclVatField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DiscountAmount4InclVatSpecified {
            get {
                return this.discountAmount4InclVatFieldSpecified;
            }
            set {
                this.discountAmount4InclVatFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public decimal DiscountAmount5ExclVat {
            get {
                return this.discountAmount5ExclVatField;
            }
            set {
                this.discountAmount5ExclVatField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DiscountAmount5ExclVatSpecified {
            get {
                return this.discountAmount5ExclVatFieldSpecified;
            }
            set {
                this.discountAmount5ExclVatFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public decimal DiscountAmount5InclVat {
            get {
                return this.discountAmount5InclVatField;
            }
            set {
                this.discountAmount5InclVatField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DiscountAmount5InclVatSpecified {
            get {
                return this.discountAmount5InclVatFieldSpecified;
            }
            set {
                this.discountAmount5InclVatFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public decimal DiscountAmount6ExclVat {
            get {
                return this.discountAmount6ExclVatField;
            }
            set {
                this.discountAmount6ExclVatField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DiscountAmount6ExclVatSpecified {
            get {
                return this.discountAmount6ExclVatFieldSpecified;
            }
            set {
                this.discountAmount6ExclVatFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public decimal DiscountAmount6InclVat {
            get {
                return this.discountAmount6InclVatField;
            }
            set {
                this.discountAmount6InclVatField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DiscountAmount6InclVatSpecified {
            get {
                return this.discountAmount6InclVatFieldSpecified;
            }
            set {
                this.discountAmount6InclVatFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public ServiceOperationResultStatusCode OperationResult {
            get {
                return this.operationResultField;
            }
            set {
                this.operationResultField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OperationResultSpecified {
            get {
                return this.operationResultFieldSpecified;
            }
            set {
                this.operationResultFieldSpecified = value;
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
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PriceExclVatSpecified {
            get {
                return this.priceExclVatFieldSpecified;
            }
            set {
                this.priceExclVatFieldSpecified = value;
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
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PriceInclVatSpecified {
            get {
                return this.priceInclVatFieldSpecified;
            }
            set {
                this.priceInclVatFieldSpecified = value;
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
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SuggestedPriceExclVatSpecified {
            get {
                return this.suggestedPriceExclVatFieldSpecified;
            }
            set {
                this.suggestedPriceExclVatFieldSpecified = value;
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
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SuggestedPriceInclVatSpecified {
            get {
                return this.suggestedPriceInclVatFieldSpecified;
            }
            set {
                this.suggestedPriceInclVatFieldSpecified = value;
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
}
