using System.CodeDom.Compiler;
using System.ServiceModel;


namespace Galbemex.Payment.Bbs.No.Bbs.Service
{
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace = "http://BBS.EPayment", ConfigurationName = "No.Bbs.Service.INetaxept")]
    public interface INetaxept
    {

        [OperationContract(Action = "http://BBS.EPayment/INetaxept/Register", ReplyAction = "http://BBS.EPayment/INetaxept/RegisterResponse")]
        [FaultContract(typeof(MerchantTranslationException), Action = "http://BBS.EPayment/INetaxept/RegisterMerchantTranslationExceptionFault", Name = "MerchantTranslationException", Namespace = "http://schemas.datacontract.org/2004/07/BBS.EPayment.ServiceLibrary")]
        [FaultContract(typeof(SecurityException), Action = "http://BBS.EPayment/INetaxept/RegisterSecurityExceptionFault", Name = "SecurityException", Namespace = "http://schemas.datacontract.org/2004/07/BBS.EPayment.ServiceLibrary")]
        [FaultContract(typeof(BBSException), Action = "http://BBS.EPayment/INetaxept/RegisterBBSExceptionFault", Name = "BBSException", Namespace = "http://schemas.datacontract.org/2004/07/BBS.EPayment.ServiceLibrary")]
        [FaultContract(typeof(AuthenticationException), Action = "http://BBS.EPayment/INetaxept/RegisterAuthenticationExceptionFault", Name = "AuthenticationException", Namespace = "http://schemas.datacontract.org/2004/07/BBS.EPayment.ServiceLibrary")]
        [FaultContract(typeof(UniqueTransactionIdException), Action = "http://BBS.EPayment/INetaxept/RegisterUniqueTransactionIdExceptionFault", Name = "UniqueTransactionIdException", Namespace = "http://schemas.datacontract.org/2004/07/BBS.EPayment.ServiceLibrary")]
        [FaultContract(typeof(GenericError), Action = "http://BBS.EPayment/INetaxept/RegisterGenericErrorFault", Name = "GenericError", Namespace = "http://schemas.datacontract.org/2004/07/BBS.EPayment.ServiceLibrary")]
        [FaultContract(typeof(ValidationException), Action = "http://BBS.EPayment/INetaxept/RegisterValidationExceptionFault", Name = "ValidationException", Namespace = "http://schemas.datacontract.org/2004/07/BBS.EPayment.ServiceLibrary")]
        RegisterResponse Register(string merchantId, string token, RegisterRequest request);

        [OperationContract(Action = "http://BBS.EPayment/INetaxept/Query", ReplyAction = "http://BBS.EPayment/INetaxept/QueryResponse")]
        [FaultContract(typeof(AuthenticationException), Action = "http://BBS.EPayment/INetaxept/QueryAuthenticationExceptionFault", Name = "AuthenticationException", Namespace = "http://schemas.datacontract.org/2004/07/BBS.EPayment.ServiceLibrary")]
        [FaultContract(typeof(QueryException), Action = "http://BBS.EPayment/INetaxept/QueryQueryExceptionFault", Name = "QueryException", Namespace = "http://schemas.datacontract.org/2004/07/BBS.EPayment.ServiceLibrary")]
        QueryResponse Query(string merchantId, string token, QueryRequest request);

        [OperationContract(Action = "http://BBS.EPayment/INetaxept/Process", ReplyAction = "http://BBS.EPayment/INetaxept/ProcessResponse")]
        [FaultContract(typeof(NotSupportedException), Action = "http://BBS.EPayment/INetaxept/ProcessNotSupportedExceptionFault", Name = "NotSupportedException", Namespace = "http://schemas.datacontract.org/2004/07/BBS.EPayment.ServiceLibrary")]
        [FaultContract(typeof(MerchantTranslationException), Action = "http://BBS.EPayment/INetaxept/ProcessMerchantTranslationExceptionFault", Name = "MerchantTranslationException", Namespace = "http://schemas.datacontract.org/2004/07/BBS.EPayment.ServiceLibrary")]
        [FaultContract(typeof(AuthenticationException), Action = "http://BBS.EPayment/INetaxept/ProcessAuthenticationExceptionFault", Name = "AuthenticationException", Namespace = "http://schemas.datacontract.org/2004/07/BBS.EPayment.ServiceLibrary")]
        [FaultContract(typeof(GenericError), Action = "http://BBS.EPayment/INetaxept/ProcessGenericErrorFault", Name = "GenericError", Namespace = "http://schemas.datacontract.org/2004/07/BBS.EPayment.ServiceLibrary")]
        [FaultContract(typeof(ValidationException), Action = "http://BBS.EPayment/INetaxept/ProcessValidationExceptionFault", Name = "ValidationException", Namespace = "http://schemas.datacontract.org/2004/07/BBS.EPayment.ServiceLibrary")]
        [FaultContract(typeof(BBSException), Action = "http://BBS.EPayment/INetaxept/ProcessBBSExceptionFault", Name = "BBSException", Namespace = "http://schemas.datacontract.org/2004/07/BBS.EPayment.ServiceLibrary")]
        ProcessResponse Process(string merchantId, string token, ProcessRequest request);

        [OperationContract(Action = "http://BBS.EPayment/INetaxept/Batch", ReplyAction = "http://BBS.EPayment/INetaxept/BatchResponse")]
        [FaultContract(typeof(AuthenticationException), Action = "http://BBS.EPayment/INetaxept/BatchAuthenticationExceptionFault", Name = "AuthenticationException", Namespace = "http://schemas.datacontract.org/2004/07/BBS.EPayment.ServiceLibrary")]
        [FaultContract(typeof(MerchantTranslationException), Action = "http://BBS.EPayment/INetaxept/BatchMerchantTranslationExceptionFault", Name = "MerchantTranslationException", Namespace = "http://schemas.datacontract.org/2004/07/BBS.EPayment.ServiceLibrary")]
        [FaultContract(typeof(GenericError), Action = "http://BBS.EPayment/INetaxept/BatchGenericErrorFault", Name = "GenericError", Namespace = "http://schemas.datacontract.org/2004/07/BBS.EPayment.ServiceLibrary")]
        System.Collections.Generic.List<ProcessResponse> Batch(string merchantId, string token, System.Collections.Generic.List<ProcessRequest> requests);
    }
}
