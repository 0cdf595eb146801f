using System.CodeDom.Compiler;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;

// Client proxy and message, data and fault contracts of the Netaxept service that the terminal's
// Bbs handlers call. The generated proxy is not in the repository; this holds the members the
// terminal uses.
namespace Galbemex.Payment.Terminal.No.Bbs.Service
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public partial class NetaxeptClient : ClientBase<INetaxept>, INetaxept
    {
        public NetaxeptClient()
        {
        }

        public NetaxeptClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public RegisterResponse Register(string merchantId, string token, RegisterRequest request)
        {
            return Channel.Register(merchantId, token, request);
        }

        public QueryResponse Query(string merchantId, string token, QueryRequest request)
        {
            return Channel.Query(merchantId, token, request);
        }

        public ProcessResponse Process(string merchantId, string token, ProcessRequest request)
        {
            return Channel.Process(merchantId, token, request);
        }
    }

    internal static class Contract
    {
        public const string Namespace = "http://schemas.datacontract.org/2004/07/BBS.EPayment.ServiceLibrary";
    }

    [DataContract(Namespace = Contract.Namespace)]
    public class RegisterRequest
    {
        [DataMember] public Customer Customer { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public Environment Environment { get; set; }
        [DataMember] public Order Order { get; set; }
        [DataMember] public string ServiceType { get; set; }
        [DataMember] public Terminal Terminal { get; set; }
        [DataMember] public string TransactionId { get; set; }
        [DataMember] public string TransactionReconRef { get; set; }
    }

    [DataContract(Namespace = Contract.Namespace)]
    public class RegisterResponse
    {
        [DataMember] public string TransactionId { get; set; }
    }

    [DataContract(Namespace = Contract.Namespace)]
    public class Order
    {
        [DataMember] public string Amount { get; set; }
        [DataMember] public string CurrencyCode { get; set; }
        [DataMember] public string OrderNumber { get; set; }
    }

    [DataContract(Namespace = Contract.Namespace)]
    public class Terminal
    {
        [DataMember] public string Language { get; set; }
        [DataMember] public string OrderDescription { get; set; }
        [DataMember] public string PaymentMethodList { get; set; }
        [DataMember] public string RedirectUrl { get; set; }
    }

    [DataContract(Namespace = Contract.Namespace)]
    public class Environment
    {
        [DataMember] public string Language { get; set; }
        [DataMember] public string WebServicePlatform { get; set; }
    }

    [DataContract(Namespace = Contract.Namespace)]
    public class Customer
    {
        [DataMember] public string Country { get; set; }
        [DataMember] public string CustomerNumber { get; set; }
        [DataMember] public string Email { get; set; }
        [DataMember] public string LastName { get; set; }
        [DataMember] public string PhoneNumber { get; set; }
    }

    [DataContract(Namespace = Contract.Namespace)]
    public class QueryRequest
    {
        [DataMember] public string TransactionId { get; set; }
    }

    [DataContract(Namespace = Contract.Namespace)]
    [KnownType(typeof(PaymentInfo))]
    public class QueryResponse
    {
    }

    [DataContract(Namespace = Contract.Namespace)]
    public class PaymentInfo : QueryResponse
    {
        [DataMember] public CardInformation CardInformation { get; set; }
        [DataMember] public CustomerInformation CustomerInformation { get; set; }
        [DataMember] public OrderInformation OrderInformation { get; set; }
        [DataMember] public SecurityInformation SecurityInformation { get; set; }
        [DataMember] public Summary Summary { get; set; }
        [DataMember] public string TransactionId { get; set; }
    }

    [DataContract(Namespace = Contract.Namespace)]
    public class CardInformation
    {
        [DataMember] public string ExpiryDate { get; set; }
        [DataMember] public string MaskedPAN { get; set; }
        [DataMember] public string PaymentMethod { get; set; }
    }

    [DataContract(Namespace = Contract.Namespace)]
    public class CustomerInformation
    {
        [DataMember] public string IP { get; set; }
    }

    [DataContract(Namespace = Contract.Namespace)]
    public class OrderInformation
    {
        [DataMember] public string Amount { get; set; }
    }

    [DataContract(Namespace = Contract.Namespace)]
    public class SecurityInformation
    {
        [DataMember] public string CustomerIPCountry { get; set; }
    }

    [DataContract(Namespace = Contract.Namespace)]
    public class Summary
    {
        [DataMember] public string AmountCaptured { get; set; }
        [DataMember] public string AmountCredited { get; set; }
        [DataMember] public bool Annulled { get; set; }
        [DataMember] public bool Authorized { get; set; }
    }

    [DataContract(Namespace = Contract.Namespace)]
    public class ProcessRequest
    {
        [DataMember] public string Operation { get; set; }
        [DataMember] public string TransactionAmount { get; set; }
        [DataMember] public string TransactionId { get; set; }
        [DataMember] public string TransactionReconRef { get; set; }
    }

    [DataContract(Namespace = Contract.Namespace)]
    public class ProcessResponse
    {
        [DataMember] public string AuthorizationId { get; set; }
        [DataMember] public string ResponseCode { get; set; }
        [DataMember] public string ResponseSource { get; set; }
        [DataMember] public string ResponseText { get; set; }
        [DataMember] public string TransactionId { get; set; }
    }

    [DataContract(Namespace = Contract.Namespace)]
    public class Result
    {
        [DataMember] public string ResponseCode { get; set; }
        [DataMember] public string ResponseSource { get; set; }
        [DataMember] public string ResponseText { get; set; }
    }

    [DataContract(Namespace = Contract.Namespace)]
    public class GenericError
    {
        [DataMember] public string Message { get; set; }
    }

    [DataContract(Namespace = Contract.Namespace)]
    public class BBSException : GenericError
    {
        [DataMember] public Result Result { get; set; }
    }

    [DataContract(Namespace = Contract.Namespace)]
    public class AuthenticationException : GenericError { }

    [DataContract(Namespace = Contract.Namespace)]
    public class SecurityException : GenericError { }

    [DataContract(Namespace = Contract.Namespace)]
    public class ValidationException : GenericError { }

    [DataContract(Namespace = Contract.Namespace)]
    public class UniqueTransactionIdException : GenericError { }
}
