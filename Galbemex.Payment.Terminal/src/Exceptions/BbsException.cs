using System;

namespace Galbemex.Payment.Terminal.Exceptions
{
    
    /// <summary>
    /// NullParameterException
    /// </summary>
	internal class NullParameterException : ParameterException
	{

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="NullParameterException"/> class.
        /// </summary>
		public NullParameterException() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="NullParameterException"/> class.
        /// </summary>
        public NullParameterException(string paramName) : base(paramName) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="NullParameterException"/> class.
        /// </summary>
        public NullParameterException(string paramName, string message) : base(paramName, message) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="NullParameterException"/> class.
        /// </summary>
        public NullParameterException(string paramName, string message, Exception innerException) : base(paramName, message, innerException) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="NullParameterException"/> class.
        /// </summary>
        public NullParameterException(string message, Exception innerException) : base(message, innerException) { }

        #endregion Constructors

    }

    /// <summary>
    /// ParameterException
    /// </summary>
	internal class ParameterException : PaymentException
	{
        /// <summary>
        /// The value is stored in Exception.Data under "Parameter", so it goes wherever Data goes.
        /// </summary>
        public string Parameter { 
            get { return Data["Parameter"] as string; }
            internal set { Data["Parameter"] = value; }
        }

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterException"/> class.
        /// </summary>
		public ParameterException() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterException"/> class.
        /// </summary>
        public ParameterException(string paramName) { this.Parameter = paramName; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterException"/> class.
        /// </summary>
        public ParameterException(string paramName, string message) : base(message) { this.Parameter = paramName; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterException"/> class.
        /// </summary>
        public ParameterException(string paramName, string message, Exception innerException) : base(message, innerException) { this.Parameter = paramName; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterException"/> class.
        /// </summary>
        public ParameterException(string message, Exception innerException) : base(message, innerException) { }

        #endregion Constructors

    }

    /// <summary>
    /// PaymentGatewayException for errors reported by the payment gateway
    /// </summary>
	internal class PaymentGatewayException : PaymentException 
	{
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PaymentGatewayException" /> class.
        /// </summary>
        public PaymentGatewayException() : base() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="PaymentGatewayException" /> class.
        /// </summary>
        public PaymentGatewayException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="PaymentGatewayException" /> class.
        /// </summary>
        public PaymentGatewayException(string message, System.Exception innerException) : base(message, innerException) { }

        #endregion Constructors
	}
}
