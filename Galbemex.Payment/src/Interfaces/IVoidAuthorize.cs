namespace Galbemex.Payment.Interfaces
{
    /// <summary>
    /// Declares voiding an authorization by transaction id; after Execute, Result and TransactionId
    /// expose what happened.
    /// </summary>
    public interface IVoidAuthorize
    {
        void Execute(decimal amount, string currency, InternalRef internalRef, string transactionId);
        string Result();
        string TransactionId { get; }
    }
}
