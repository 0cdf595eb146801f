using System.CodeDom.Compiler;
using System.ServiceModel;

namespace Galbemex.Payment.Terminal.No.Bbs.Service
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://BBS.EPayment", ConfigurationName = "No.Bbs.Service.INetaxept")]
    public interface INetaxept
    {
        [OperationContract(Action = "http://BBS.EPayment/INetaxept/Register", ReplyAction = "http://BBS.EPayment/INetaxept/RegisterResponse")]
        [FaultContract(typeof(SecurityException), Action = "http://BBS.EPayment/INetaxept/RegisterSecurityExceptionFault", Name = "SecurityException", Namespace = Contract.Namespace)]
        [FaultContract(typeof(BBSException), Action = "http://BBS.EPayment/INetaxept/RegisterBBSExceptionFault", Name = "BBSException", Namespace = Contract.Namespace)]
        [FaultContract(typeof(AuthenticationException), Action = "http://BBS.EPayment/INetaxept/RegisterAuthenticationExceptionFault", Name = "AuthenticationException", Namespace = Contract.Namespace)]
        [FaultContract(typeof(UniqueTransactionIdException), Action = "http://BBS.EPayment/INetaxept/RegisterUniqueTransactionIdExceptionFault", Name = "UniqueTransactionIdException", Namespace = Contract.Namespace)]
        [FaultContract(typeof(ValidationException), Action = "http://BBS.EPayment/INetaxept/RegisterValidationExceptionFault", Name = "ValidationException", Namespace = Contract.Namespace)]
        RegisterResponse Register(string merchantId, string token, RegisterRequest request);

        [OperationContract(Action = "http://BBS.EPayment/INetaxept/Query", ReplyAction = "http://BBS.EPayment/INetaxept/QueryResponse")]
        [FaultContract(typeof(AuthenticationException), Action = "http://BBS.EPayment/INetaxept/QueryAuthenticationExceptionFault", Name = "AuthenticationException", Namespace = Contract.Namespace)]
        [FaultContract(typeof(SecurityException), Action = "http://BBS.EPayment/INetaxept/QuerySecurityExceptionFault", Name = "SecurityException", Namespace = Contract.Namespace)]
        [FaultContract(typeof(BBSException), Action = "http://BBS.EPayment/INetaxept/QueryBBSExceptionFault", Name = "BBSException", Namespace = Contract.Namespace)]
        QueryResponse Query(string merchantId, string token, QueryRequest request);

        [OperationContract(Action = "http://BBS.EPayment/INetaxept/Process", ReplyAction = "http://BBS.EPayment/INetaxept/ProcessResponse")]
        [FaultContract(typeof(AuthenticationException), Action = "http://BBS.EPayment/INetaxept/ProcessAuthenticationExceptionFault", Name = "AuthenticationException", Namespace = Contract.Namespace)]
        [FaultContract(typeof(SecurityException), Action = "http://BBS.EPayment/INetaxept/ProcessSecurityExceptionFault", Name = "SecurityException", Namespace = Contract.Namespace)]
        [FaultContract(typeof(ValidationException), Action = "http://BBS.EPayment/INetaxept/ProcessValidationExceptionFault", Name = "ValidationException", Namespace = Contract.Namespace)]
        [FaultContract(typeof(BBSException), Action = "http://BBS.EPayment/INetaxept/ProcessBBSExceptionFault", Name = "BBSException", Namespace = Contract.Namespace)]
        ProcessResponse Process(string merchantId, string token, ProcessRequest request);
    }
}
