using System;

namespace Galbemex.Payment.Terminal.Exceptions
{
    /// <summary>
    /// A response did not belong to the transaction this terminal sent, or the gateway reported a
    /// security fault.
    /// </summary>
    [Serializable]
    public class SecurityException : PaymentException
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SecurityException"/> class.
        /// </summary>
        public SecurityException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="SecurityException"/> class.
        /// </summary>
        public SecurityException(string message, Exception innerException) : base(message, innerException) { }

        #endregion Constructors
    }
}
