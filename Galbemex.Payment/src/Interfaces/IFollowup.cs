/*
 * Exposes the payment operations to COM clients as one flat interface, using plain strings where
 * the other interfaces take InternalRef. Each operation returns a result string. The transaction
 * id is passed by ref, so an implementation can both read it and hand back a new one.
 */
using System.Runtime.InteropServices;

namespace Galbemex.Payment.Interfaces
{
    /// <summary>
    /// The fixed GUID is the interface's COM identity, so changing it breaks clients bound to it.
    /// </summary>
    [Guid("5AD039DC-F30C-11DB-81EE-8BB156D89593"), ComVisible(true)]
    public interface IFollowup
    {
        bool Connect(string user, string password);
        string Ping();
        string Authorize(string cardNumber, string cardCode, string cardExpire, decimal amount, string currency, bool exactAmount, bool autoCapture, string internalRef, ref string transactionId);
        string Refund(decimal amount, string currency, string internalRef, ref string transactionId);
        string Sale(decimal amount, string currency, string internalRef, ref string transactionId);
        string VoidAuthorize(decimal amount, string currency, string internalRef, ref string transactionId);
        string VoidRefund(decimal amount, string currency, string internalRef, ref string transactionId);
        string VoidSale(decimal amount, string currency, string internalRef, ref string transactionId);
        void Disconnect();
    }
}
