/*
 * Exception type thrown by the security helpers, such as a failed logon check, offering the
 * standard constructors including the protected one used during deserialization.
 */
using System;

namespace Evvilix.Sys.Lib.Security
{
    /// <summary>
    /// 安全异常
    /// </summary>
    [Serializable]
    public class SecurityException : Exception
    {
        public SecurityException() { }

        public SecurityException(string message) : base(message) { }

        public SecurityException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// 初始化异常
        /// </summary>
        protected SecurityException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }
    }
}
