using System;
using System.Collections.Generic;
using System.Globalization;

namespace Galbemex.Payment.Terminal
{
    /// <summary>
    /// A payment the merchant asks the terminal to take. TerminalContext.Execute validates it and
    /// hands it to the selected provider's request handler.
    /// </summary>
    [Serializable]
    public class PaymentRequest
    {
        public PaymentRequest()
        {
            this.Customer = new Customer();
            this.UserData = new Dictionary<string, object>();
        }

        /// <summary>
        /// Amount including VAT, in the currency's major unit.
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>
        /// The VAT part of the amount.
        /// </summary>
        public decimal Vat { get; set; }

        /// <summary>
        /// Three-letter ISO-4217 currency code.
        /// </summary>
        public string Currency { get; set; }

        public string Description { get; set; }

        public string Comment { get; set; }

        /// <summary>
        /// The merchant's reference of the payment (the order number).
        /// </summary>
        public string InternalRef { get; set; }

        /// <summary>
        /// The provider's transaction id. Set by the merchant or by the provider's request handler.
        /// </summary>
        public string TransactionId { get; set; }

        /// <summary>
        /// Culture name of the customer's language, for example "nb-NO" or "en-GB".
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// The culture named by Language, or the current UI culture when no language is given.
        /// </summary>
        public CultureInfo LanguageCulture
        {
            get { return string.IsNullOrEmpty(this.Language) ? CultureInfo.CurrentUICulture : CultureInfo.GetCultureInfo(this.Language); }
        }

        /// <summary>
        /// Payment means and operation, set by the provider's request handler.
        /// </summary>
        public TransactionTypes TransactionType { get; set; }

        /// <summary>
        /// True once the request has been handed to the provider.
        /// </summary>
        public bool Delivered { get; set; }

        /// <summary>
        /// Values the handlers keep between the request and the response, such as the return URLs.
        /// </summary>
        public Dictionary<string, object> UserData { get; private set; }

        public Customer Customer { get; set; }
    }

    /// <summary>
    /// The customer paying.
    /// </summary>
    [Serializable]
    public class Customer
    {
        public string Number { get; set; }

        public string Name { get; set; }

        public string Email { get; set; }

        public string Phone { get; set; }

        /// <summary>
        /// Two-letter country code of the delivery address.
        /// </summary>
        public string DeliveryCountry { get; set; }
    }
}
