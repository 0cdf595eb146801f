#pragma warning disable 1591

namespace Evvilix.Integration.Business.Adapter.Service530 {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/Galbemex.BusinessServices", Name="ExtensibleData")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(GetPriceInput))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(GetPriceOutput))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TestInput))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TestOutput))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ServiceOperationResult))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Message))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ServiceOperationContext))]
    public partial class ExtensibleData : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        /// <remarks/>
        [System.ComponentModel.Browsable(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        /// <remarks/>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        /// <remarks/>
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/Galbemex.UtilityServices", Name="GetPriceInput")]
    public partial class GetPriceInput : ExtensibleData {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int CustomerNoField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string PostCodeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ProductNoField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private decimal QuantityField;
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int CustomerNo {
            get {
                return this.CustomerNoField;
            }
            set {
                if ((this.CustomerNoField.Equals(value) != true)) {
                    this.CustomerNoField = value;
                    this.RaisePropertyChanged("CustomerNo");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PostCode {
            get {
                return this.PostCodeField;
            }
            set {
                if ((object.ReferenceEquals(this.PostCodeField, value) != true)) {
                    this.PostCodeField = value;
                    this.RaisePropertyChanged("PostCode");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ProductNo {
            get {
                return this.ProductNoField;
            }
            set {
                if ((object.ReferenceEquals(this.ProductNoField, value) != true)) {
                    this.ProductNoField = value;
                    this.RaisePropertyChanged("ProductNo");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal Quantity {
            get {
                return this.QuantityField;
            }
            set {
                if ((this.QuantityField.Equals(value) != true)) {
                    this.QuantityField = value;
                    this.RaisePropertyChanged("Quantity");
                }
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/Galbemex.UtilityServices", Name="GetPriceOutput")]
    public partial class GetPriceOutput : ExtensibleData {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private decimal CostAmountField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private decimal CostAmountDomesticField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private decimal CostPriceField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private decimal CostPriceDomesticField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CurrencyIsoCodeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private decimal Discount1PercentField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private decimal Discount2PercentField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private decimal Discount3PercentField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private decimal Discount4PercentField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private decimal Discount5PercentField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private decimal Discount6PercentField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private decimal DiscountAmount1ExclVatField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private decimal DiscountAmount1InclVatField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private decimal DiscountAmount2ExclVatField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private decimal DiscountAmount2InclVatField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private decimal DiscountAmount3ExclVatField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private decimal DiscountAmount3InclVatField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private decimal DiscountAmount4ExclVatField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private decimal DiscountAmount4InclVatField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private decimal DiscountAmount5ExclVatField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private decimal DiscountAmount5InclVatField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private decimal DiscountAmount6ExclVatField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private decimal DiscountAmount6InclVatField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private decimal PriceAfterDiscountExclVatField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private decimal PriceAfterDiscountInclVatField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private decimal PriceExclVatField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private decimal PriceInclVatField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private decimal QuantityPerUnitField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private decimal SuggestedPriceExclVatField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private decimal SuggestedPriceInclVatField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private decimal VatPercentField;
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal CostAmount {
            get {
                return this.CostAmountField;
            }
            set {
                if ((this.CostAmountField.Equals(value) != true)) {
                    this.CostAmountField = value;
                    this.RaisePropertyChanged("CostAmount");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal CostAmountDomestic {
            get {
                return this.CostAmountDomesticField;
            }
            set {
                if ((this.CostAmountDomesticField.Equals(value) != true)) {
                    this.CostAmountDomesticField = value;
                    this.RaisePropertyChanged("CostAmountDomestic");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal CostPrice {
            get {
                return this.CostPriceField;
            }
            set {
                if ((this.CostPriceField.Equals(value) != true)) {
                    this.CostPriceField = value;
                    this.RaisePropertyChanged("CostPrice");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal CostPriceDomestic {
            get {
                return this.CostPriceDomesticField;
            }
            set {
                if ((this.CostPriceDomesticField.Equals(value) != true)) {
                    this.CostPriceDomesticField = value;
                    this.RaisePropertyChanged("CostPriceDomestic");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CurrencyIsoCode {
            get {
                return this.CurrencyIsoCodeField;
            }
            set {
                if ((object.ReferenceEquals(this.CurrencyIsoCodeField, value) != true)) {
                    this.CurrencyIsoCodeField = value;
                    this.RaisePropertyChanged("CurrencyIsoCode");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal Discount1Percent {
            get {
                return this.Discount1PercentField;
            }
            set {
                if ((this.Discount1PercentField.Equals(value) != true)) {
                    this.Discount1PercentField = value;
                    this.RaisePropertyChanged("Discount1Percent");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal Discount2Percent {
            get {
                return this.Discount2PercentField;
            }
            set {
                if ((this.Discount2PercentField.Equals(value) != true)) {
                    this.Discount2PercentField = value;
                    this.RaisePropertyChanged("Discount2Percent");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal Discount3Percent {
            get {
                return this.Discount3PercentField;
            }
            set {
                if ((this.Discount3PercentField.Equals(value) != true)) {
                    this.Discount3PercentField = value;
                    this.RaisePropertyChanged("Discount3Percent");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal Discount4Percent {
            get {
                return this.Discount4PercentField;
            }
            set {
                if ((this.Discount4PercentField.Equals(value) != true)) {
                    this.Discount4PercentField = value;
                    this.RaisePropertyChanged("Discount4Percent");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal Discount5Percent {
            get {
                return this.Discount5PercentField;
            }
            set {
                if ((this.Discount5PercentField.Equals(value) != true)) {
                    this.Discount5PercentField = value;
                    this.RaisePropertyChanged("Discount5Percent");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal Discount6Percent {
            get {
                return this.Discount6PercentField;
            }
            set {
                if ((this.Discount6PercentField.Equals(value) != true)) {
                    this.Discount6PercentField = value;
                    this.RaisePropertyChanged("Discount6Percent");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal DiscountAmount1ExclVat {
            get {
                return this.DiscountAmount1ExclVatField;
            }
            set {
                if ((this.DiscountAmount1ExclVatField.Equals(value) != true)) {
                    this.DiscountAmount1ExclVatField = value;
                    this.RaisePropertyChanged("DiscountAmount1ExclVat");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal DiscountAmount1InclVat {
            get {
                return this.DiscountAmount1InclVatField;
            }
            set {
                if ((this.DiscountAmount1InclVatField.Equals(value) != true)) {
                    this.DiscountAmount1InclVatField = value;
                    this.RaisePropertyChanged("DiscountAmount1InclVat");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal DiscountAmount2ExclVat {
            get {
                return this.DiscountAmount2ExclVatField;
            }
            set {
                if ((this.DiscountAmount2ExclVatField.Equals(value) != true)) {
                    this.DiscountAmount2ExclVatField = value;
                    this.RaisePropertyChanged("DiscountAmount2ExclVat");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal DiscountAmount2InclVat {
            get {
                return this.DiscountAmount2InclVatField;
            }
            set {
                if ((this.DiscountAmount2InclVatField.Equals(value) != true)) {
                    this.DiscountAmount2InclVatField = value;
                    this.RaisePropertyChanged("DiscountAmount2InclVat");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal DiscountAmount3ExclVat {
            get {
                return this.DiscountAmount3ExclVatField;
            }
            set {
                if ((this.DiscountAmount3ExclVatField.Equals(value) != true)) {
                    this.DiscountAmount3ExclVatField = value;
                    this.RaisePropertyChanged("DiscountAmount3ExclVat");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal DiscountAmount3InclVat {
            get {
                return this.DiscountAmount3InclVatField;
            }
            set {
                if ((this.DiscountAmount3InclVatField.Equals(value) != true)) {
                    this.DiscountAmount3InclVatField = value;
                    this.RaisePropertyChanged("DiscountAmount3InclVat");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal DiscountAmount4ExclVat {
            get {
                return this.DiscountAmount4ExclVatField;
            }
            set {
                if ((this.DiscountAmount4ExclVatField.Equals(value) != true)) {
                    this.DiscountAmount4ExclVatField = value;
                    this.RaisePropertyChanged("DiscountAmount4ExclVat");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal DiscountAmount4InclVat {
            get {
                return this.DiscountAmount4InclVatField;
            }
            set {
                if ((this.DiscountAmount4InclVatField.Equals(value) != true)) {
                    this.DiscountAmount4InclVatField = value;
                    this.RaisePropertyChanged("DiscountAmount4InclVat");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal DiscountAmount5ExclVat {
            get {
                return this.DiscountAmount5ExclVatField;
            }
            set {
                if ((this.DiscountAmount5ExclVatField.Equals(value) != true)) {
                    this.DiscountAmount5ExclVatField = value;
                    this.RaisePropertyChanged("DiscountAmount5ExclVat");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal DiscountAmount5InclVat {
            get {
                return this.DiscountAmount5InclVatField;
            }
            set {
                if ((this.DiscountAmount5InclVatField.Equals(value) != true)) {
                    this.DiscountAmount5InclVatField = value;
                    this.RaisePropertyChanged("DiscountAmount5InclVat");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal DiscountAmount6ExclVat {
            get {
                return this.DiscountAmount6ExclVatField;
            }
            set {
                if ((this.DiscountAmount6ExclVatField.Equals(value) != true)) {
                    this.DiscountAmount6ExclVatField = value;
                    this.RaisePropertyChanged("DiscountAmount6ExclVat");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal DiscountAmount6InclVat {
            get {
                return this.DiscountAmount6InclVatField;
            }
            set {
                if ((this.DiscountAmount6InclVatField.Equals(value) != true)) {
                    this.DiscountAmount6InclVatField = value;
                    this.RaisePropertyChanged("DiscountAmount6InclVat");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal PriceAfterDiscountExclVat {
            get {
                return this.PriceAfterDiscountExclVatField;
            }
            set {
                if ((this.PriceAfterDiscountExclVatField.Equals(value) != true)) {
                    this.PriceAfterDiscountExclVatField = value;
                    this.RaisePropertyChanged("PriceAfterDiscountExclVat");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal PriceAfterDiscountInclVat {
            get {
                return this.PriceAfterDiscountInclVatField;
            }
            set {
                if ((this.PriceAfterDiscountInclVatField.Equals(value) != true)) {
                    this.PriceAfterDiscountInclVatField = value;
                    this.RaisePropertyChanged("PriceAfterDiscountInclVat");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal PriceExclVat {
            get {
                return this.PriceExclVatField;
            }
            set {
                if ((this.PriceExclVatField.Equals(value) != true)) {
                    this.PriceExclVatField = value;
                    this.RaisePropertyChanged("PriceExclVat");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal PriceInclVat {
            get {
                return this.PriceInclVatField;
            }
            set {
                if ((this.PriceInclVatField.Equals(value) != true)) {
                    this.PriceInclVatField = value;
                    this.RaisePropertyChanged("PriceInclVat");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal QuantityPerUnit {
            get {
                return this.QuantityPerUnitField;
            }
            set {
                if ((this.QuantityPerUnitField.Equals(value) != true)) {
                    this.QuantityPerUnitField = value;
                    this.RaisePropertyChanged("QuantityPerUnit");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal SuggestedPriceExclVat {
            get {
                return this.SuggestedPriceExclVatField;
            }
            set {
                if ((this.SuggestedPriceExclVatField.Equals(value) != true)) {
                    this.SuggestedPriceExclVatField = value;
                    this.RaisePropertyChanged("SuggestedPriceExclVat");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal SuggestedPriceInclVat {
            get {
                return this.SuggestedPriceInclVatField;
            }
            set {
                if ((this.SuggestedPriceInclVatField.Equals(value) != true)) {
                    this.SuggestedPriceInclVatField = value;
                    this.RaisePropertyChanged("SuggestedPriceInclVat");
                }
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal VatPercent {
            get {
                return this.VatPercentField;
            }
            set {
                if ((this.VatPercentField.Equals(value) != true)) {
                    this.VatPercentField = value;
                    this.RaisePropertyChanged("VatPercent");
                }
            }
        }
    }
}

#pragma warning restore 1591
