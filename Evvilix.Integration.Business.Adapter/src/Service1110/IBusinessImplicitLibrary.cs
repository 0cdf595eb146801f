using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Evvilix.Integration.Business.Adapter.Service1110
{
    [DebuggerStepThrough]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="ImplicitSavingResult", Namespace="http://schemas.datacontract.org/2004/07/Galbemex.BusinessServices.Generic")]
    [SerializableAttribute()]
    public partial class ImplicitSavingResult : ExtensibleData
    {
        
        [OptionalFieldAttribute()]
        private ReadOnlyCollectionOfMessageiYVmGtYy MessagesField;
        
        [OptionalFieldAttribute()]
        private ImplicitSavingResult.StatusCode StatusField;
        
        [OptionalFieldAttribute()]
        private bool SucceededField;
        
        [DataMemberAttribute()]
        public ReadOnlyCollectionOfMessageiYVmGtYy Messages
        {
            get
            {
                return this.MessagesField;
            }
            set
            {
                if ((object.ReferenceEquals(this.MessagesField, value) != true))
                {
                    this.MessagesField = value;
                    this.RaisePropertyChanged("Messages");
                }
            }
        }

        [DataMemberAttribute()]
        public StatusCode Status
        {
            get
            {
                return this.StatusField;
            }
            set
            {
                if ((this.StatusField.Equals(value) != true))
                {
                    this.StatusField = value;
                    this.RaisePropertyChanged("Status");
                }
            }
        }

        [DataMemberAttribute()]
        public bool Succeeded
        {
            get
            {
                return this.SucceededField;
            }
            set
            {
                if ((this.SucceededField.Equals(value) != true))
                {
                    this.SucceededField = value;
                    this.RaisePropertyChanged("Succeeded");
                }
            }
        }

        [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
        [DataContractAttribute(Name="ImplicitSavingResult.StatusCode", Namespace="http://schemas.datacontract.org/2004/07/Galbemex.BusinessServices.Generic")]
        public enum StatusCode
        {
            
            [EnumMemberAttribute()]
            Ok = 0,

            [EnumMemberAttribute()]
            ErrorsEncountered = 1,
        }
    }
    
    [DebuggerStepThrough]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="Message", Namespace="http://schemas.datacontract.org/2004/07/Galbemex.BusinessServices.Generic")]
    [SerializableAttribute()]
    public partial class Message : ExtensibleData
    {
        
        [OptionalFieldAttribute()]
        private Service1110.Severity SeverityField;
        
        [OptionalFieldAttribute()]
        private string TextField;
        
        [DataMemberAttribute()]
        public Service1110.Severity Severity
        {
            get
            {
                return this.SeverityField;
            }
            set
            {
                if ((this.SeverityField.Equals(value) != true))
                {
                    this.SeverityField = value;
                    this.RaisePropertyChanged("Severity");
                }
            }
        }
        
        [DataMemberAttribute()]
        public string Text
        {
            get
            {
                return this.TextField;
            }
            set
            {
                if ((object.ReferenceEquals(this.TextField, value) != true))
                {
                    this.TextField = value;
                    this.RaisePropertyChanged("Text");
                }
            }
        }
    }
    
    [DebuggerStepThrough]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="ServiceOperationContext", Namespace="http://schemas.datacontract.org/2004/07/Galbemex.BusinessServices")]
    [SerializableAttribute()]
    public partial class ServiceOperationContext : ExtensibleData
    {
        
        [OptionalFieldAttribute()]
        private int CompanyNoField;
        
        [OptionalFieldAttribute()]
        private CultureId CultureIdField;
        
        [OptionalFieldAttribute()]
        private Priority PriorityField;
        
        [OptionalFieldAttribute()]
        private string SiteIdField;
        
        [OptionalFieldAttribute()]
        private string UserNameField;
        
        [DataMemberAttribute()]
        public int CompanyNo
        {
            get
            {
                return this.CompanyNoField;
            }
            set
            {
                if ((this.CompanyNoField.Equals(value) != true))
                {
                    this.CompanyNoField = value;
                    this.RaisePropertyChanged("CompanyNo");
                }
            }
        }
        
        [DataMemberAttribute()]
        public CultureId CultureId
        {
            get
            {
                return this.CultureIdField;
            }
            set
            {
                if ((this.CultureIdField.Equals(value) != true))
                {
                    this.CultureIdField = value;
                    this.RaisePropertyChanged("CultureId");
                }
            }
        }
        
        [DataMemberAttribute()]
        public Priority Priority
        {
            get
            {
                return this.PriorityField;
            }
            set
            {
                if ((this.PriorityField.Equals(value) != true))
                {
                    this.PriorityField = value;
                    this.RaisePropertyChanged("Priority");
                }
            }
        }
        
        [DataMemberAttribute()]
        public string SiteId
        {
            get
            {
                return this.SiteIdField;
            }
            set
            {
                if ((object.ReferenceEquals(this.SiteIdField, value) != true))
                {
                    this.SiteIdField = value;
                    this.RaisePropertyChanged("SiteId");
                }
            }
        }

        [DataMemberAttribute()]
        public string UserName
        {
            get
            {
                return this.UserNameField;
            }
            set
            {
                if ((object.ReferenceEquals(this.UserNameField, value) != true))
                {
                    this.UserNameField = value;
                    this.RaisePropertyChanged("UserName");
                }
            }
        }
    }
    
    [DebuggerStepThrough]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="ReadOnlyCollectionOfMessageiYVmGtYy", Namespace="http://schemas.datacontract.org/2004/07/System.Collections.ObjectModel")]
    [SerializableAttribute()]
    public partial class ReadOnlyCollectionOfMessageiYVmGtYy : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged
    {
        
        [NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private Message[] listField;
        
        [BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData
        {
            get
            {
                return this.extensionDataField;
            }
            set
            {
                this.extensionDataField = value;
            }
        }
        
        [DataMemberAttribute(IsRequired=true)]
        public Message[] list
        {
            get
            {
                return this.listField;
            }
            set
            {
                if ((object.ReferenceEquals(this.listField, value) != true))
                {
                    this.listField = value;
                    this.RaisePropertyChanged("list");
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null))
            {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [DebuggerStepThrough]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="GetPrice", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class GetPriceRequest
    {
        
        [MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public ServiceOperationContext serviceOperationContext;
        
        [MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public GetPriceInput getPriceInput;
        
        public GetPriceRequest()
        {
        }
        
        public GetPriceRequest(ServiceOperationContext serviceOperationContext, GetPriceInput getPriceInput)
        {
            this.serviceOperationContext = serviceOperationContext;
            this.getPriceInput = getPriceInput;
        }
    }
    
    [DebuggerStepThrough]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="GetPriceResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class GetPriceResponse
    {
        
        [MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public GetPriceOutput GetPriceResult;
        
        [MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public ServiceOperationResult serviceOperationResult;
        
        public GetPriceResponse()
        {
        }
        
        public GetPriceResponse(GetPriceOutput GetPriceResult, ServiceOperationResult serviceOperationResult)
        {
            this.GetPriceResult = GetPriceResult;
            this.serviceOperationResult = serviceOperationResult;
        }
    }
    
    [DebuggerStepThrough]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="Test", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class TestRequest
    {
        
        [MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public ServiceOperationContext serviceOperationContext;
        
        [MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public TestInput testInput;
        
        public TestRequest()
        {
        }
        
        public TestRequest(ServiceOperationContext serviceOperationContext, TestInput testInput)
        {
            this.serviceOperationContext = serviceOperationContext;
            this.testInput = testInput;
        }
    }
    
    [DebuggerStepThrough]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(WrapperName="TestResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class TestResponse
    {
        
        [MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public TestOutput TestResult;
        
        [MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public ServiceOperationResult serviceOperationResult;
        
        public TestResponse()
        {
        }
        
        public TestResponse(TestOutput TestResult, ServiceOperationResult serviceOperationResult)
        {
            this.TestResult = TestResult;
            this.serviceOperationResult = serviceOperationResult;
        }
    }
}
