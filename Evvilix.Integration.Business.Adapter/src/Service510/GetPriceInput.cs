#pragma warning disable 1591

namespace Evvilix.Integration.Business.Adapter.Service510 {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1087.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Galbemex.UtilityServices")]
    public partial class GetPriceInput {
        
        private int companyNoField;
        
        private bool companyNoFieldSpecified;
        
        private int customerNoField;
        
        private bool customerNoFieldSpecified;
        
        private string postCodeField;
        
        private string productNoField;
        
        private decimal quantityField;
        
        private bool quantityFieldSpecified;
        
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
}

#pragma warning restore 1591
