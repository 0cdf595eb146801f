/*
 * Exception that adapter handlers throw to report a numeric error code. AdapterService copies Code
 * and Message into the reply, and logs the exception only while RequiresLogging is true, which
 * subclasses may override.
 */
using System;
using System.Runtime.Serialization;

namespace Evvilix.Fusion.Lib {
    [Serializable]
    public class FusionAdapterException : ApplicationException {
        private const string InternalCodeName = "InternalCode";

        /// <summary>
        /// Code is kept in Data under InternalCode, and the getter unboxes it, so Data must hold an
        /// int there.
        /// </summary>
        public virtual int Code {
            get { return (int)this.Data[InternalCodeName]; }
            private set { this.Data[InternalCodeName] = value; }
        }

        public virtual bool RequiresLogging {
            get { return true; }
        }

        public FusionAdapterException(string message, int code)
            : base(message) {
            this.Code = code;
        }

        public FusionAdapterException(string message, int code, Exception innerException)
            : base(message, innerException) {
            this.Code = code;
        }

        public FusionAdapterException(SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }
    }
}
