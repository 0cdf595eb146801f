namespace Evvilix.Integration.Business.Adapter.Service530 {
    /// <summary>
    /// De egenskaper som finns på ett resultat vid applikationsanrop.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ServiceOperationResult", Namespace="http://schemas.datacontract.org/2004/07/Galbemex.BusinessServices")]
    [System.SerializableAttribute()]
    public class ServiceOperationResult : ExtensibleData {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private CompanyAccess CompanyAccessField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private ContextResultStatusCode ContextStatusField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Collections.ObjectModel.ReadOnlyCollection<Message> MessagesField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private ResponseStatusCode ResponseStatusField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool SucceededField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private SystemAccess SystemAccessField;
        
        /// <summary>
        /// Access och andra åtkomst inställningar för arbetade med applikationer med anledning av multibolag (CompanyAccess)
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public CompanyAccess CompanyAccess {
            get {
                return this.CompanyAccessField;
            }
            set {
                if ((this.CompanyAccessField.Equals(value) != true)) {
                    this.CompanyAccessField = value;
                    this.RaisePropertyChanged("CompanyAccess");
                }
            }
        }
        
        /// <summary>
        /// Ett värde som visar om anropet har gått bra.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ContextResultStatusCode ContextStatus {
            get {
                return this.ContextStatusField;
            }
            set {
                if ((this.ContextStatusField.Equals(value) != true)) {
                    this.ContextStatusField = value;
                    this.RaisePropertyChanged("ContextStatus");
                }
            }
        }
        
        /// <summary>
        /// Alla Messages som returneras vid anropet.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.ObjectModel.ReadOnlyCollection<Message> Messages {
            get {
                return this.MessagesField;
            }
            set {
                if ((object.ReferenceEquals(this.MessagesField, value) != true)) {
                    this.MessagesField = value;
                    this.RaisePropertyChanged("Messages");
                }
            }
        }
        
        /// <summary>
        /// Ett värde som visar om anropet har returnerats med någon responstid innan timeout.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ResponseStatusCode ResponseStatus {
            get {
                return this.ResponseStatusField;
            }
            set {
                if ((this.ResponseStatusField.Equals(value) != true)) {
                    this.ResponseStatusField = value;
                    this.RaisePropertyChanged("ResponseStatus");
                }
            }
        }
        
        /// <summary>
        /// Ett boolskt värde som anger om anropet har gått bra.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool Succeeded {
            get {
                return this.SucceededField;
            }
            set {
                if ((this.SucceededField.Equals(value) != true)) {
                    this.SucceededField = value;
                    this.RaisePropertyChanged("Succeeded");
                }
            }
        }
        
        /// <summary>
        /// Access och andra åtkomst inställningar för arbetade med applikationer med anledning av licensinställningar (SystemAccess)
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SystemAccess SystemAccess {
            get {
                return this.SystemAccessField;
            }
            set {
                if ((this.SystemAccessField.Equals(value) != true)) {
                    this.SystemAccessField = value;
                    this.RaisePropertyChanged("SystemAccess");
                }
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Message", Namespace="http://schemas.datacontract.org/2004/07/Galbemex.BusinessServices.Generic")]
    [System.SerializableAttribute()]
    public class Message : ExtensibleData {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Severity SeverityField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string TextField;
        
        /// <summary>
        /// Vilken typ av information som Message ska innehålla, t.ex.System.Severity.Information eller System.Severity.Error.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Severity Severity {
            get {
                return this.SeverityField;
            }
            set {
                if ((this.SeverityField.Equals(value) != true)) {
                    this.SeverityField = value;
                    this.RaisePropertyChanged("Severity");
                }
            }
        }
        
        /// <summary>
        /// Den text som kan visas för användaren i Message. Text kan till exempel innehålla en felbeskrivning.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Text {
            get {
                return this.TextField;
            }
            set {
                if ((object.ReferenceEquals(this.TextField, value) != true)) {
                    this.TextField = value;
                    this.RaisePropertyChanged("Text");
                }
            }
        }
    }
    
    /// <summary>
    /// De egenskaper som finns i contexten vid applikationsanrop.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ServiceOperationContext", Namespace="http://schemas.datacontract.org/2004/07/Galbemex.BusinessServices")]
    [System.SerializableAttribute()]
    public class ServiceOperationContext : ExtensibleData {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int CompanyNoField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private CultureId CultureIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Priority PriorityField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string SiteIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string UserNameField;
        
        /// <summary>
        /// CompanyNo
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int CompanyNo {
            get {
                return this.CompanyNoField;
            }
            set {
                if ((this.CompanyNoField.Equals(value) != true)) {
                    this.CompanyNoField = value;
                    this.RaisePropertyChanged("CompanyNo");
                }
            }
        }
        
        /// <summary>
        /// Id för kultur som används vid hämtning av sträng i resource-fil.
        ///<br />
        ///Sätts detta till CultureId.USER_CULTURE så hämtas denna informationen från Jobbkön.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public CultureId CultureId {
            get {
                return this.CultureIdField;
            }
            set {
                if ((this.CultureIdField.Equals(value) != true)) {
                    this.CultureIdField = value;
                    this.RaisePropertyChanged("CultureId");
                }
            }
        }
        
        /// <summary>
        /// Prioritet för beräkningar, 0=Högsta prioritet.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Priority Priority {
            get {
                return this.PriorityField;
            }
            set {
                if ((this.PriorityField.Equals(value) != true)) {
                    this.PriorityField = value;
                    this.RaisePropertyChanged("Priority");
                }
            }
        }
        
        /// <summary>
        /// Ange SiteId om TE-flödet kopplas till en specifik Site i flera-orter-licens
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SiteId {
            get {
                return this.SiteIdField;
            }
            set {
                if ((object.ReferenceEquals(this.SiteIdField, value) != true)) {
                    this.SiteIdField = value;
                    this.RaisePropertyChanged("SiteId");
                }
            }
        }
        
        /// <summary>
        /// Överskriver användarnamn {Namn Efternamn (#UT000124)} som används för att skapa användare vid null
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string UserName {
            get {
                return this.UserNameField;
            }
            set {
                if ((object.ReferenceEquals(this.UserNameField, value) != true)) {
                    this.UserNameField = value;
                    this.RaisePropertyChanged("UserName");
                }
            }
        }
    }
}
