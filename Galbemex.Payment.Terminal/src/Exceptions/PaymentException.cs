using System;

namespace Galbemex.Payment.Terminal.Exceptions
{
    /// <summary>
    /// Base exception of the payment terminal. The handlers keep it on TerminalContext.Error.
    /// </summary>
    [Serializable]
    public class PaymentException : ApplicationException
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PaymentException"/> class.
        /// </summary>
        public PaymentException() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="PaymentException"/> class.
        /// </summary>
        public PaymentException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="PaymentException"/> class.
        /// </summary>
        public PaymentException(string message, Exception innerException) : base(message, innerException) { }

        #endregion Constructors
    }
}
