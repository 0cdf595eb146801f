using System;

namespace Galbemex.Payment.Terminal
{
    /// <summary>
    /// The outcome of a payment or a void, as the provider's response handler found it.
    /// </summary>
    [Serializable]
    public class PaymentResponse
    {
        public string TransactionId { get; set; }

        public TransactionStatus TransactionStatus { get; set; }

        public string StatusCode { get; set; }

        public string StatusMessage { get; set; }

        /// <summary>
        /// True when the response was checked to come from the provider for this request.
        /// </summary>
        public bool Validated { get; set; }

        public decimal AuthorizedAmount { get; set; }

        public CreditCardType CreditCardType { get; set; }

        public string CreditCardVisibleNumber { get; set; }

        public string CreditCardExpireDate { get; set; }
    }
}
