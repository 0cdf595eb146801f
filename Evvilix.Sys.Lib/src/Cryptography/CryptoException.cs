/*
 * Exception type for cryptographic failures, offering the standard message, inner-exception and
 * serialization constructors.
 */
using System;
using System.Runtime.Serialization;

namespace Evvilix.Sys.Lib.Cryptography
{
    [Serializable()]
    public class CryptoException : Exception
    {
        public CryptoException() { }

        public CryptoException(string message)
            : base(message) { }

        public CryptoException(string message, Exception innerException)
            : base(message, innerException) { }

        protected CryptoException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }
}
