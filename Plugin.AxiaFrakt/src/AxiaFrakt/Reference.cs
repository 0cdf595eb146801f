namespace Plugin.AxiaFrakt.AxiaFrakt {
    
    
    [System.Runtime.Serialization.DataContractAttribute(Name="HentStatusRequest", Namespace="http://tempuri.org/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class HentStatusRequest : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private int ImportIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string OrdreNrField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ExternalIDField;
        
        /// <summary>
        /// Gets or sets the value associated with the extension data member.
        /// </summary>
        /// <remarks>Unused extension data will be stored in this member.
        /// Do not change the value of this property unless you are implementing a custom serializer.
        /// This property should not be used elsewhere in your code.
        /// </remarks>
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the value of ImportId.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int ImportId {
            get {
                return this.ImportIdField;
            }
            set {
                if ((this.ImportIdField.Equals(value) != true)) {
                    this.ImportIdField = value;
                    this.RaisePropertyChanged("ImportId");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the value of OrdreNr.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string OrdreNr {
            get {
                return this.OrdreNrField;
            }
            set {
                if ((object.ReferenceEquals(this.OrdreNrField, value) != true)) {
                    this.OrdreNrField = value;
                    this.RaisePropertyChanged("OrdreNr");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the value of ExternalID.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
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
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Raises the PropertyChanged event for this <see cref="HentStatusRequest"/>.
        /// </summary>
        /// <param name="propertyName">Name of the propert that changed.</param>
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="ResponseBase", Namespace="http://tempuri.org/")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ImportResponseType))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(HentStatusResponse))]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class ResponseBase : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        /// <summary>
        /// Gets or sets the value associated with the extension data member.
        /// </summary>
        /// <remarks>Unused extension data will be stored in this member.
        /// Do not change the value of this property unless you are implementing a custom serializer.
        /// This property should not be used elsewhere in your code.
        /// </remarks>
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Raises the PropertyChanged event for this <see cref="ResponseBase"/>.
        /// </summary>
        /// <param name="propertyName">Name of the propert that changed.</param>
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="ImportResponseType", Namespace="http://tempuri.org/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class ImportResponseType : ResponseBase {
        
        private bool StatusOKField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string FeilmeldingField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string SendingNrField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string StackTraceField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string Label_URLField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string TrackAndTraceURLField;
        
        /// <summary>
        /// Gets or sets the value of StatusOK.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public bool StatusOK {
            get {
                return this.StatusOKField;
            }
            set {
                if ((this.StatusOKField.Equals(value) != true)) {
                    this.StatusOKField = value;
                    this.RaisePropertyChanged("StatusOK");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the value of Feilmelding.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Feilmelding {
            get {
                return this.FeilmeldingField;
            }
            set {
                if ((object.ReferenceEquals(this.FeilmeldingField, value) != true)) {
                    this.FeilmeldingField = value;
                    this.RaisePropertyChanged("Feilmelding");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the value of SendingNr.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string SendingNr {
            get {
                return this.SendingNrField;
            }
            set {
                if ((object.ReferenceEquals(this.SendingNrField, value) != true)) {
                    this.SendingNrField = value;
                    this.RaisePropertyChanged("SendingNr");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the value of StackTrace.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string StackTrace {
            get {
                return this.StackTraceField;
            }
            set {
                if ((object.ReferenceEquals(this.StackTraceField, value) != true)) {
                    this.StackTraceField = value;
                    this.RaisePropertyChanged("StackTrace");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the value of Label_URL.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string Label_URL {
            get {
                return this.Label_URLField;
            }
            set {
                if ((object.ReferenceEquals(this.Label_URLField, value) != true)) {
                    this.Label_URLField = value;
                    this.RaisePropertyChanged("Label_URL");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the value of TrackAndTraceURL.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=5)]
        public string TrackAndTraceURL {
            get {
                return this.TrackAndTraceURLField;
            }
            set {
                if ((object.ReferenceEquals(this.TrackAndTraceURLField, value) != true)) {
                    this.TrackAndTraceURLField = value;
                    this.RaisePropertyChanged("TrackAndTraceURL");
                }
            }
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="HentStatusResponse", Namespace="http://tempuri.org/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class HentStatusResponse : ResponseBase {
        
        private bool StatusOKField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string FeilmeldingField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string StatusField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string SendingsNrField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string KvittertPrisField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string KvittertVektField;
        
        private System.Nullable<System.DateTime> KvittertDatoField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string TrackAndTraceURLField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string EstimertPrisField;
        
        /// <summary>
        /// Gets or sets the value of StatusOK.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public bool StatusOK {
            get {
                return this.StatusOKField;
            }
            set {
                if ((this.StatusOKField.Equals(value) != true)) {
                    this.StatusOKField = value;
                    this.RaisePropertyChanged("StatusOK");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the value of Feilmelding.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Feilmelding {
            get {
                return this.FeilmeldingField;
            }
            set {
                if ((object.ReferenceEquals(this.FeilmeldingField, value) != true)) {
                    this.FeilmeldingField = value;
                    this.RaisePropertyChanged("Feilmelding");
                }
            }
        }

        /// <summary>
        /// Gets or sets the value of Status.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string Status {
            get {
                return this.StatusField;
            }
            set {
                if ((object.ReferenceEquals(this.StatusField, value) != true)) {
                    this.StatusField = value;
                    this.RaisePropertyChanged("Status");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the value of SendingsNr.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string SendingsNr {
            get {
                return this.SendingsNrField;
            }
            set {
                if ((object.ReferenceEquals(this.SendingsNrField, value) != true)) {
                    this.SendingsNrField = value;
                    this.RaisePropertyChanged("SendingsNr");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the value of KvittertPris.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string KvittertPris {
            get {
                return this.KvittertPrisField;
            }
            set {
                if ((object.ReferenceEquals(this.KvittertPrisField, value) != true)) {
                    this.KvittertPrisField = value;
                    this.RaisePropertyChanged("KvittertPris");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the value of KvittertVekt.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=5)]
        public string KvittertVekt {
            get {
                return this.KvittertVektField;
            }
            set {
                if ((object.ReferenceEquals(this.KvittertVektField, value) != true)) {
                    this.KvittertVektField = value;
                    this.RaisePropertyChanged("KvittertVekt");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the value of KvittertDato.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=6)]
        public System.Nullable<System.DateTime> KvittertDato {
            get {
                return this.KvittertDatoField;
            }
            set {
                if ((this.KvittertDatoField.Equals(value) != true)) {
                    this.KvittertDatoField = value;
                    this.RaisePropertyChanged("KvittertDato");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the value of TrackAndTraceURL.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=7)]
        public string TrackAndTraceURL {
            get {
                return this.TrackAndTraceURLField;
            }
            set {
                if ((object.ReferenceEquals(this.TrackAndTraceURLField, value) != true)) {
                    this.TrackAndTraceURLField = value;
                    this.RaisePropertyChanged("TrackAndTraceURL");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the value of EstimertPris.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=8)]
        public string EstimertPris {
            get {
                return this.EstimertPrisField;
            }
            set {
                if ((object.ReferenceEquals(this.EstimertPrisField, value) != true)) {
                    this.EstimertPrisField = value;
                    this.RaisePropertyChanged("EstimertPris");
                }
            }
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="RequestBase", Namespace="http://tempuri.org/")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ImportRequest))]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class RequestBase : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private bool PrimaryKeySearchField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string UserIDField;
        
        private int MaxSearchRowsField;
        
        /// <summary>
        /// Gets or sets the value associated with the extension data member.
        /// </summary>
        /// <remarks>Unused extension data will be stored in this member.
        /// Do not change the value of this property unless you are implementing a custom serializer.
        /// This property should not be used elsewhere in your code.
        /// </remarks>
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the value of PrimaryKeySearch.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public bool PrimaryKeySearch {
            get {
                return this.PrimaryKeySearchField;
            }
            set {
                if ((this.PrimaryKeySearchField.Equals(value) != true)) {
                    this.PrimaryKeySearchField = value;
                    this.RaisePropertyChanged("PrimaryKeySearch");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the value of UserID.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string UserID {
            get {
                return this.UserIDField;
            }
            set {
                if ((object.ReferenceEquals(this.UserIDField, value) != true)) {
                    this.UserIDField = value;
                    this.RaisePropertyChanged("UserID");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the value of MaxSearchRows.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=2)]
        public int MaxSearchRows {
            get {
                return this.MaxSearchRowsField;
            }
            set {
                if ((this.MaxSearchRowsField.Equals(value) != true)) {
                    this.MaxSearchRowsField = value;
                    this.RaisePropertyChanged("MaxSearchRows");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Raises the PropertyChanged event for this <see cref="RequestBase"/>.
        /// </summary>
        /// <param name="propertyName">Name of the propert that changed.</param>
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="ImportRequest", Namespace="http://tempuri.org/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class ImportRequest : RequestBase {
        
        private int ImportIDField;
        
        private int VersionField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private ImportConsignment[] ConsigmentsField;
        
        private bool ReturningLabelField;
        
        /// <summary>
        /// Gets or sets the value of ImportID.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int ImportID {
            get {
                return this.ImportIDField;
            }
            set {
                if ((this.ImportIDField.Equals(value) != true)) {
                    this.ImportIDField = value;
                    this.RaisePropertyChanged("ImportID");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the value of Version.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int Version {
            get {
                return this.VersionField;
            }
            set {
                if ((this.VersionField.Equals(value) != true)) {
                    this.VersionField = value;
                    this.RaisePropertyChanged("Version");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the value of Consigments.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public ImportConsignment[] Consigments {
            get {
                return this.ConsigmentsField;
            }
            set {
                if ((object.ReferenceEquals(this.ConsigmentsField, value) != true)) {
                    this.ConsigmentsField = value;
                    this.RaisePropertyChanged("Consigments");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the value of ReturningLabel.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=3)]
        public bool ReturningLabel {
            get {
                return this.ReturningLabelField;
            }
            set {
                if ((this.ReturningLabelField.Equals(value) != true)) {
                    this.ReturningLabelField = value;
                    this.RaisePropertyChanged("ReturningLabel");
                }
            }
        }
    }
}
