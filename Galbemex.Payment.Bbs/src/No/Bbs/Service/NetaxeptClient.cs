using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;

// Client proxy and message, data and fault contracts of the Netaxept service that INetaxept names.
// The generated proxy is not in the repository; this holds the members the Bbs commands use.
namespace Galbemex.Payment.Bbs.No.Bbs.Service
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public partial class NetaxeptClient : ClientBase<INetaxept>, INetaxept
    {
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

        public List<ProcessResponse> Batch(string merchantId, string token, List<ProcessRequest> requests)
        {
            return Channel.Batch(merchantId, token, requests);
        }
    }

    internal static class Contract
    {
        public const string Namespace = "http://schemas.datacontract.org/2004/07/BBS.EPayment.ServiceLibrary";
    }

    [DataContract(Namespace = Contract.Namespace)]
    public class RegisterRequest
    {
    }

    [DataContract(Namespace = Contract.Namespace)]
    public class RegisterResponse
    {
    }

    [DataContract(Namespace = Contract.Namespace)]
    public class QueryRequest
    {
        [DataMember]
        public string TransactionId { get; set; }
    }

    [DataContract(Namespace = Contract.Namespace)]
    [KnownType(typeof(PaymentInfo))]
    public class QueryResponse
    {
    }

    [DataContract(Namespace = Contract.Namespace)]
    public class PaymentInfo : QueryResponse
    {
        [DataMember]
        public OrderInformation OrderInformation { get; set; }

        [DataMember]
        public Summary Summary { get; set; }
    }

    [DataContract(Namespace = Contract.Namespace)]
    public class OrderInformation
    {
        [DataMember]
        public string Amount { get; set; }
    }

    [DataContract(Namespace = Contract.Namespace)]
    public class Summary
    {
        [DataMember]
        public string AmountCaptured { get; set; }

        [DataMember]
        public string AmountCredited { get; set; }

        [DataMember]
        public string AuthorizationId { get; set; }
    }

    [DataContract(Namespace = Contract.Namespace)]
    public class ProcessRequest
    {
        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string Operation { get; set; }

        [DataMember]
        public string TransactionAmount { get; set; }

        [DataMember]
        public string TransactionId { get; set; }

        [DataMember]
        public string TransactionReconRef { get; set; }
    }

    [DataContract(Namespace = Contract.Namespace)]
    public class ProcessResponse
    {
        [DataMember]
        public string AuthorizationId { get; set; }

        [DataMember]
        public string Operation { get; set; }

        [DataMember]
        public string ResponseCode { get; set; }

        [DataMember]
        public string ResponseSource { get; set; }

        [DataMember]
        public string ResponseText { get; set; }
    }

    [DataContract(Namespace = Contract.Namespace)]
    public class Result
    {
        [DataMember]
        public string ResponseCode { get; set; }

        [DataMember]
        public string ResponseSource { get; set; }

        [DataMember]
        public string ResponseText { get; set; }
    }

    [DataContract(Namespace = Contract.Namespace)]
    public class GenericError
    {
        [DataMember]
        public string Message { get; set; }
    }

    [DataContract(Namespace = Contract.Namespace)]
    public class BBSException : GenericError
    {
        [DataMember]
        public Result Result { get; set; }
    }

    [DataContract(Namespace = Contract.Namespace)]
    public class AuthenticationException : GenericError { }

    [DataContract(Namespace = Contract.Namespace)]
    public class SecurityException : GenericError { }

    [DataContract(Namespace = Contract.Namespace)]
    public class ValidationException : GenericError { }

    [DataContract(Namespace = Contract.Namespace)]
    public class UniqueTransactionIdException : GenericError { }

    [DataContract(Namespace = Contract.Namespace)]
    public class MerchantTranslationException : GenericError { }

    [DataContract(Namespace = Contract.Namespace)]
    public class QueryException : GenericError { }

    [DataContract(Namespace = Contract.Namespace)]
    public class NotSupportedException : GenericError { }
}
