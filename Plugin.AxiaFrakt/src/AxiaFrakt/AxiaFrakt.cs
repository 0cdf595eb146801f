#pragma warning disable 1591

namespace Plugin.AxiaFrakt.AxiaFrakt {
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="ImportConsignment", Namespace="http://tempuri.org/")]
    public class ImportConsignment : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        private int LineNoField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ConsignmentNoField;
        
        private int ConsignorIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ConsignorCodeField;
        
        private int CarrierIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CarrierCodeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string OrderNoField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ProductField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string RemarkField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string PayerField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string RecipientCustomerNoField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string RecipientNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string RecipientAddressField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string RecipientCountryCodeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string RecipientZipCodeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string RecipientPlaceField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string InvoiceNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string InvoiceAddressField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string InvoiceCountryCodeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string InvoiceZipCodeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string InvoicePlaceField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string RecipientPhoneNoField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string RecipientCellphoneNoField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string RecipientReferenceField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string RecipientEmailField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DeliveryInstructionField;
        
        private int NoOfEuroPalletsField;
        
        private int GoodsLineNoOfCollisField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string GoodsLineDescriptionField;
        
        private double GoodsLineWeightField;
        
        private double GoodsLineVolumeField;
        
        private double GoodsLineLoadMeterField;
        
        private bool HazardGoodsField;
        
        private int HazardNoField;
        
        private double GiroAmountField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string GiroCurrencyField;
        
        private bool IDContractField;
        
        private bool SaturdayExpressField;
        
        private bool LateCollectionField;
        
        private bool SMSToRecipientField;
        
        private bool SpecialGoodsField;
        
        private bool WarmGoodsField;
        
        private int UserIdField;
        
        private bool HasInsuranceField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string InsuranceTextField;
        
        private int StatusField;
        
        private bool HasWarmGoodsField;
        
        private bool HasCoolGoodsField;
        
        private bool HasPrivateDeliveryField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string PrivateDeliveryCodeField;
        
        private bool HasExpressField;
        
        private int ServiceCodeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string TermsField;
        
        private int fremforselField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string merkingField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CustomerKodeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string bareridField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ServiceDropIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string term_kode_schenkerField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string KIDnoField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ExternalIDField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private ImportColli[] CollisField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private ImportGoodsLines[] GoodslinesField;

        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int LineNo {
            get {
                return this.LineNoField;
            }
            set {
                if ((this.LineNoField.Equals(value) != true)) {
                    this.LineNoField = value;
                    this.RaisePropertyChanged("LineNo");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string ConsignmentNo {
            get {
                return this.ConsignmentNoField;
            }
            set {
                if ((object.ReferenceEquals(this.ConsignmentNoField, value) != true)) {
                    this.ConsignmentNoField = value;
                    this.RaisePropertyChanged("ConsignmentNo");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=2)]
        public int ConsignorId {
            get {
                return this.ConsignorIdField;
            }
            set {
                if ((this.ConsignorIdField.Equals(value) != true)) {
                    this.ConsignorIdField = value;
                    this.RaisePropertyChanged("ConsignorId");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string ConsignorCode {
            get {
                return this.ConsignorCodeField;
            }
            set {
                if ((object.ReferenceEquals(this.ConsignorCodeField, value) != true)) {
                    this.ConsignorCodeField = value;
                    this.RaisePropertyChanged("ConsignorCode");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=4)]
        public int CarrierId {
            get {
                return this.CarrierIdField;
            }
            set {
                if ((this.CarrierIdField.Equals(value) != true)) {
                    this.CarrierIdField = value;
                    this.RaisePropertyChanged("CarrierId");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=5)]
        public string CarrierCode {
            get {
                return this.CarrierCodeField;
            }
            set {
                if ((object.ReferenceEquals(this.CarrierCodeField, value) != true)) {
                    this.CarrierCodeField = value;
                    this.RaisePropertyChanged("CarrierCode");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=6)]
        public string OrderNo {
            get {
                return this.OrderNoField;
            }
            set {
                if ((object.ReferenceEquals(this.OrderNoField, value) != true)) {
                    this.OrderNoField = value;
                    this.RaisePropertyChanged("OrderNo");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=7)]
        public string Product {
            get {
                return this.ProductField;
            }
            set {
                if ((object.ReferenceEquals(this.ProductField, value) != true)) {
                    this.ProductField = value;
                    this.RaisePropertyChanged("Product");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=8)]
        public string Remark {
            get {
                return this.RemarkField;
            }
            set {
                if ((object.ReferenceEquals(this.RemarkField, value) != true)) {
                    this.RemarkField = value;
                    this.RaisePropertyChanged("Remark");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=9)]
        public string Payer {
            get {
                return this.PayerField;
            }
            set {
                if ((object.ReferenceEquals(this.PayerField, value) != true)) {
                    this.PayerField = value;
                    this.RaisePropertyChanged("Payer");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=10)]
        public string RecipientCustomerNo {
            get {
                return this.RecipientCustomerNoField;
            }
            set {
                if ((object.ReferenceEquals(this.RecipientCustomerNoField, value) != true)) {
                    this.RecipientCustomerNoField = value;
                    this.RaisePropertyChanged("RecipientCustomerNo");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=11)]
        public string RecipientName {
            get {
                return this.RecipientNameField;
            }
            set {
                if ((object.ReferenceEquals(this.RecipientNameField, value) != true)) {
                    this.RecipientNameField = value;
                    this.RaisePropertyChanged("RecipientName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=12)]
        public string RecipientAddress {
            get {
                return this.RecipientAddressField;
            }
            set {
                if ((object.ReferenceEquals(this.RecipientAddressField, value) != true)) {
                    this.RecipientAddressField = value;
                    this.RaisePropertyChanged("RecipientAddress");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=13)]
        public string RecipientCountryCode {
            get {
                return this.RecipientCountryCodeField;
            }
            set {
                if ((object.ReferenceEquals(this.RecipientCountryCodeField, value) != true)) {
                    this.RecipientCountryCodeField = value;
                    this.RaisePropertyChanged("RecipientCountryCode");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=14)]
        public string RecipientZipCode {
            get {
                return this.RecipientZipCodeField;
            }
            set {
                if ((object.ReferenceEquals(this.RecipientZipCodeField, value) != true)) {
                    this.RecipientZipCodeField = value;
                    this.RaisePropertyChanged("RecipientZipCode");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=15)]
        public string RecipientPlace {
            get {
                return this.RecipientPlaceField;
            }
            set {
                if ((object.ReferenceEquals(this.RecipientPlaceField, value) != true)) {
                    this.RecipientPlaceField = value;
                    this.RaisePropertyChanged("RecipientPlace");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=16)]
        public string InvoiceName {
            get {
                return this.InvoiceNameField;
            }
            set {
                if ((object.ReferenceEquals(this.InvoiceNameField, value) != true)) {
                    this.InvoiceNameField = value;
                    this.RaisePropertyChanged("InvoiceName");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=17)]
        public string InvoiceAddress {
            get {
                return this.InvoiceAddressField;
            }
            set {
                if ((object.ReferenceEquals(this.InvoiceAddressField, value) != true)) {
                    this.InvoiceAddressField = value;
                    this.RaisePropertyChanged("InvoiceAddress");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=18)]
        public string InvoiceCountryCode {
            get {
                return this.InvoiceCountryCodeField;
            }
            set {
                if ((object.ReferenceEquals(this.InvoiceCountryCodeField, value) != true)) {
                    this.InvoiceCountryCodeField = value;
                    this.RaisePropertyChanged("InvoiceCountryCode");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=19)]
        public string InvoiceZipCode {
            get {
                return this.InvoiceZipCodeField;
            }
            set {
                if ((object.ReferenceEquals(this.InvoiceZipCodeField, value) != true)) {
                    this.InvoiceZipCodeField = value;
                    this.RaisePropertyChanged("InvoiceZipCode");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=20)]
        public string InvoicePlace {
            get {
                return this.InvoicePlaceField;
            }
            set {
                if ((object.ReferenceEquals(this.InvoicePlaceField, value) != true)) {
                    this.InvoicePlaceField = value;
                    this.RaisePropertyChanged("InvoicePlace");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=21)]
        public string RecipientPhoneNo {
            get {
                return this.RecipientPhoneNoField;
            }
            set {
                if ((object.ReferenceEquals(this.RecipientPhoneNoField, value) != true)) {
                    this.RecipientPhoneNoField = value;
                    this.RaisePropertyChanged("RecipientPhoneNo");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=22)]
        public string RecipientCellphoneNo {
            get {
                return this.RecipientCellphoneNoField;
            }
            set {
                if ((object.ReferenceEquals(this.RecipientCellphoneNoField, value) != true)) {
                    this.RecipientCellphoneNoField = value;
                    this.RaisePropertyChanged("RecipientCellphoneNo");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=23)]
        public string RecipientReference {
            get {
                return this.RecipientReferenceField;
            }
            set {
                if ((object.ReferenceEquals(this.RecipientReferenceField, value) != true)) {
                    this.RecipientReferenceField = value;
                    this.RaisePropertyChanged("RecipientReference");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=24)]
        public string RecipientEmail {
            get {
                return this.RecipientEmailField;
            }
            set {
                if ((object.ReferenceEquals(this.RecipientEmailField, value) != true)) {
                    this.RecipientEmailField = value;
                    this.RaisePropertyChanged("RecipientEmail");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=25)]
        public string DeliveryInstruction {
            get {
                return this.DeliveryInstructionField;
            }
            set {
                if ((object.ReferenceEquals(this.DeliveryInstructionField, value) != true)) {
                    this.DeliveryInstructionField = value;
                    this.RaisePropertyChanged("DeliveryInstruction");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=26)]
        public int NoOfEuroPallets {
            get {
                return this.NoOfEuroPalletsField;
            }
            set {
                if ((this.NoOfEuroPalletsField.Equals(value) != true)) {
                    this.NoOfEuroPalletsField = value;
                    this.RaisePropertyChanged("NoOfEuroPallets");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=27)]
        public int GoodsLineNoOfCollis {
            get {
                return this.GoodsLineNoOfCollisField;
            }
            set {
                if ((this.GoodsLineNoOfCollisField.Equals(value) != true)) {
                    this.GoodsLineNoOfCollisField = value;
                    this.RaisePropertyChanged("GoodsLineNoOfCollis");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=28)]
        public string GoodsLineDescription {
            get {
                return this.GoodsLineDescriptionField;
            }
            set {
                if ((object.ReferenceEquals(this.GoodsLineDescriptionField, value) != true)) {
                    this.GoodsLineDescriptionField = value;
                    this.RaisePropertyChanged("GoodsLineDescription");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=29)]
        public double GoodsLineWeight {
            get {
                return this.GoodsLineWeightField;
            }
            set {
                if ((this.GoodsLineWeightField.Equals(value) != true)) {
                    this.GoodsLineWeightField = value;
                    this.RaisePropertyChanged("GoodsLineWeight");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=30)]
        public double GoodsLineVolume {
            get {
                return this.GoodsLineVolumeField;
            }
            set {
                if ((this.GoodsLineVolumeField.Equals(value) != true)) {
                    this.GoodsLineVolumeField = value;
                    this.RaisePropertyChanged("GoodsLineVolume");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=31)]
        public double GoodsLineLoadMeter {
            get {
                return this.GoodsLineLoadMeterField;
            }
            set {
                if ((this.GoodsLineLoadMeterField.Equals(value) != true)) {
                    this.GoodsLineLoadMeterField = value;
                    this.RaisePropertyChanged("GoodsLineLoadMeter");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=32)]
        public bool HazardGoods {
            get {
                return this.HazardGoodsField;
            }
            set {
                if ((this.HazardGoodsField.Equals(value) != true)) {
                    this.HazardGoodsField = value;
                    this.RaisePropertyChanged("HazardGoods");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=33)]
        public int HazardNo {
            get {
                return this.HazardNoField;
            }
            set {
                if ((this.HazardNoField.Equals(value) != true)) {
                    this.HazardNoField = value;
                    this.RaisePropertyChanged("HazardNo");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=34)]
        public double GiroAmount {
            get {
                return this.GiroAmountField;
            }
            set {
                if ((this.GiroAmountField.Equals(value) != true)) {
                    this.GiroAmountField = value;
                    this.RaisePropertyChanged("GiroAmount");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=35)]
        public string GiroCurrency {
            get {
                return this.GiroCurrencyField;
            }
            set {
                if ((object.ReferenceEquals(this.GiroCurrencyField, value) != true)) {
                    this.GiroCurrencyField = value;
                    this.RaisePropertyChanged("GiroCurrency");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=36)]
        public bool IDContract {
            get {
                return this.IDContractField;
            }
            set {
                if ((this.IDContractField.Equals(value) != true)) {
                    this.IDContractField = value;
                    this.RaisePropertyChanged("IDContract");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=37)]
        public bool SaturdayExpress {
            get {
                return this.SaturdayExpressField;
            }
            set {
                if ((this.SaturdayExpressField.Equals(value) != true)) {
                    this.SaturdayExpressField = value;
                    this.RaisePropertyChanged("SaturdayExpress");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=38)]
        public bool LateCollection {
            get {
                return this.LateCollectionField;
            }
            set {
                if ((this.LateCollectionField.Equals(value) != true)) {
                    this.LateCollectionField = value;
                    this.RaisePropertyChanged("LateCollection");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=39)]
        public bool SMSToRecipient {
            get {
                return this.SMSToRecipientField;
            }
            set {
                if ((this.SMSToRecipientField.Equals(value) != true)) {
                    this.SMSToRecipientField = value;
                    this.RaisePropertyChanged("SMSToRecipient");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=40)]
        public bool SpecialGoods {
            get {
                return this.SpecialGoodsField;
            }
            set {
                if ((this.SpecialGoodsField.Equals(value) != true)) {
                    this.SpecialGoodsField = value;
                    this.RaisePropertyChanged("SpecialGoods");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=41)]
        public bool WarmGoods {
            get {
                return this.WarmGoodsField;
            }
            set {
                if ((this.WarmGoodsField.Equals(value) != true)) {
                    this.WarmGoodsField = value;
                    this.RaisePropertyChanged("WarmGoods");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=42)]
        public int UserId {
            get {
                return this.UserIdField;
            }
            set {
                if ((this.UserIdField.Equals(value) != true)) {
                    this.UserIdField = value;
                    this.RaisePropertyChanged("UserId");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=43)]
        public bool HasInsurance {
            get {
                return this.HasInsuranceField;
            }
            set {
                if ((this.HasInsuranceField.Equals(value) != true)) {
                    this.HasInsuranceField = value;
                    this.RaisePropertyChanged("HasInsurance");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=44)]
        public string InsuranceText {
            get {
                return this.InsuranceTextField;
            }
            set {
                if ((object.ReferenceEquals(this.InsuranceTextField, value) != true)) {
                    this.InsuranceTextField = value;
                    this.RaisePropertyChanged("InsuranceText");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=45)]
        public int Status {
            get {
                return this.StatusField;
            }
            set {
                if ((this.StatusField.Equals(value) != true)) {
                    this.StatusField = value;
                    this.RaisePropertyChanged("Status");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=46)]
        public bool HasWarmGoods {
            get {
                return this.HasWarmGoodsField;
            }
            set {
                if ((this.HasWarmGoodsField.Equals(value) != true)) {
                    this.HasWarmGoodsField = value;
                    this.RaisePropertyChanged("HasWarmGoods");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=47)]
        public bool HasCoolGoods {
            get {
                return this.HasCoolGoodsField;
            }
            set {
                if ((this.HasCoolGoodsField.Equals(value) != true)) {
                    this.HasCoolGoodsField = value;
                    this.RaisePropertyChanged("HasCoolGoods");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=48)]
        public bool HasPrivateDelivery {
            get {
                return this.HasPrivateDeliveryField;
            }
            set {
                if ((this.HasPrivateDeliveryField.Equals(value) != true)) {
                    this.HasPrivateDeliveryField = value;
                    this.RaisePropertyChanged("HasPrivateDelivery");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=49)]
        public string PrivateDeliveryCode {
            get {
                return this.PrivateDeliveryCodeField;
            }
            set {
                if ((object.ReferenceEquals(this.PrivateDeliveryCodeField, value) != true)) {
                    this.PrivateDeliveryCodeField = value;
                    this.RaisePropertyChanged("PrivateDeliveryCode");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=50)]
        public bool HasExpress {
            get {
                return this.HasExpressField;
            }
            set {
                if ((this.HasExpressField.Equals(value) != true)) {
                    this.HasExpressField = value;
                    this.RaisePropertyChanged("HasExpress");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=51)]
        public int ServiceCode {
            get {
                return this.ServiceCodeField;
            }
            set {
                if ((this.ServiceCodeField.Equals(value) != true)) {
                    this.ServiceCodeField = value;
                    this.RaisePropertyChanged("ServiceCode");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=52)]
        public string Terms {
            get {
                return this.TermsField;
            }
            set {
                if ((object.ReferenceEquals(this.TermsField, value) != true)) {
                    this.TermsField = value;
                    this.RaisePropertyChanged("Terms");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=53)]
        public int fremforsel {
            get {
                return this.fremforselField;
            }
            set {
                if ((this.fremforselField.Equals(value) != true)) {
                    this.fremforselField = value;
                    this.RaisePropertyChanged("fremforsel");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=54)]
        public string merking {
            get {
                return this.merkingField;
            }
            set {
                if ((object.ReferenceEquals(this.merkingField, value) != true)) {
                    this.merkingField = value;
                    this.RaisePropertyChanged("merking");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=55)]
        public string CustomerKode {
            get {
                return this.CustomerKodeField;
            }
            set {
                if ((object.ReferenceEquals(this.CustomerKodeField, value) != true)) {
                    this.CustomerKodeField = value;
                    this.RaisePropertyChanged("CustomerKode");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=56)]
        public string barerid {
            get {
                return this.bareridField;
            }
            set {
                if ((object.ReferenceEquals(this.bareridField, value) != true)) {
                    this.bareridField = value;
                    this.RaisePropertyChanged("barerid");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=57)]
        public string ServiceDropId {
            get {
                return this.ServiceDropIdField;
            }
            set {
                if ((object.ReferenceEquals(this.ServiceDropIdField, value) != true)) {
                    this.ServiceDropIdField = value;
                    this.RaisePropertyChanged("ServiceDropId");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=58)]
        public string term_kode_schenker {
            get {
                return this.term_kode_schenkerField;
            }
            set {
                if ((object.ReferenceEquals(this.term_kode_schenkerField, value) != true)) {
                    this.term_kode_schenkerField = value;
                    this.RaisePropertyChanged("term_kode_schenker");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=59)]
        public string KIDno {
            get {
                return this.KIDnoField;
            }
            set {
                if ((object.ReferenceEquals(this.KIDnoField, value) != true)) {
                    this.KIDnoField = value;
                    this.RaisePropertyChanged("KIDno");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=60)]
        public string ExternalID {
            get {
                return this.ExternalIDField;
            }
            set {
                if ((object.ReferenceEquals(this.ExternalIDField, value) != true)) {
                    this.ExternalIDField = value;
                    this.RaisePropertyChanged("ExternalID");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=61)]
        public ImportColli[] Collis {
            get {
                return this.CollisField;
            }
            set {
                if ((object.ReferenceEquals(this.CollisField, value) != true)) {
                    this.CollisField = value;
                    this.RaisePropertyChanged("Collis");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=62)]
        public ImportGoodsLines[] Goodslines {
            get {
                return this.GoodslinesField;
            }
            set {
                if ((object.ReferenceEquals(this.GoodslinesField, value) != true)) {
                    this.GoodslinesField = value;
                    this.RaisePropertyChanged("Goodslines");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="ImportColli", Namespace="http://tempuri.org/")]
    public class ImportColli : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private int LineNoField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ColliNoField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int LineNo {
            get {
                return this.LineNoField;
            }
            set {
                if ((this.LineNoField.Equals(value) != true)) {
                    this.LineNoField = value;
                    this.RaisePropertyChanged("LineNo");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string ColliNo {
            get {
                return this.ColliNoField;
            }
            set {
                if ((object.ReferenceEquals(this.ColliNoField, value) != true)) {
                    this.ColliNoField = value;
                    this.RaisePropertyChanged("ColliNo");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="ImportGoodsLines", Namespace="http://tempuri.org/")]
    public class ImportGoodsLines : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private int NoOfColliField;
        
        private decimal WeightField;
        
        private decimal VolumeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string GoodsDescriptionField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int NoOfColli {
            get {
                return this.NoOfColliField;
            }
            set {
                if ((this.NoOfColliField.Equals(value) != true)) {
                    this.NoOfColliField = value;
                    this.RaisePropertyChanged("NoOfColli");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public decimal Weight {
            get {
                return this.WeightField;
            }
            set {
                if ((this.WeightField.Equals(value) != true)) {
                    this.WeightField = value;
                    this.RaisePropertyChanged("Weight");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=2)]
        public decimal Volume {
            get {
                return this.VolumeField;
            }
            set {
                if ((this.VolumeField.Equals(value) != true)) {
                    this.VolumeField = value;
                    this.RaisePropertyChanged("Volume");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string GoodsDescription {
            get {
                return this.GoodsDescriptionField;
            }
            set {
                if ((object.ReferenceEquals(this.GoodsDescriptionField, value) != true)) {
                    this.GoodsDescriptionField = value;
                    this.RaisePropertyChanged("GoodsDescription");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

#pragma warning restore 1591
