/*
 * Exception for COM server failures; the constructors without an explicit code pass 512 to
 * FusionAdapterException.
 */
using System;
using System.Runtime.Serialization;

namespace Evvilix.Fusion.Lib.Utils
{
    [Serializable]
    public class ComServerException : FusionAdapterException
    {
        public ComServerException(string message) : base(message, 512)
        {
        }

        public ComServerException(string message, int code) : base(message, code)
        {
        }

        public ComServerException(string message, Exception innerException)
            : base(message, 512, innerException)
        {
        }

        /// <summary>
        /// Lets a [Serializable] exception be rebuilt from serialized data.
        /// </summary>
        public ComServerException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
