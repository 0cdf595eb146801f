namespace Galbemex.Payment.Interfaces
{
    /// <summary>
    /// Declares voiding a sale: Execute first, then read Result and TransactionId for the outcome.
    /// </summary>
    public interface IVoidSale
    {
        void Execute(decimal amount, string currency, InternalRef internalRef, string transactionId);
        string Result();
        string TransactionId { get; }
    }
}
