/*
 * Exception for messaging failures with the usual three constructors; Endpoint throws it when a
 * disposed endpoint is asked to subscribe.
 */
using System;

namespace Evvilix.Sys.Lib.Messaging
{
    [Serializable]
    public class MessagingException : Exception
    {
        public MessagingException()
        {
        }

        public MessagingException(string message)
            : base(message)
        {
        }

        public MessagingException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
