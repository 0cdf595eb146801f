/*
 * Declares card authorization: Execute sends the request, then Result and TransactionId report its
 * outcome.
 */
namespace Galbemex.Payment.Interfaces
{
    public interface IAuthorize
    {
        void Execute(string cardNumber, string cardCode, string cardExpire, decimal amount, string currency, bool exactAmount, bool autoCapture, InternalRef internalRef);
        string Result();
        bool AutoCapture { get; }
        string TransactionId { get; }
    }
}
