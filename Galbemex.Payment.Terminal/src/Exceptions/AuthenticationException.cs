using System;

namespace Galbemex.Payment.Terminal.Exceptions
{
    /// <summary>
    /// The payment gateway refused the merchant's credentials.
    /// </summary>
    [Serializable]
    public class AuthenticationException : PaymentException
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthenticationException"/> class.
        /// </summary>
        public AuthenticationException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthenticationException"/> class.
        /// </summary>
        public AuthenticationException(string message, Exception innerException) : base(message, innerException) { }

        #endregion Constructors
    }
}
