/*
 * Builds a family of payment exceptions whose message always starts on a new line with the local
 * time, followed by the description. Each one is also written to the trace listeners as it is
 * constructed. The subclasses only put a category tag such as "CONFIG Exception: " before the
 * description and pass it up. So ConfigException("x") ends up with the message
 * "\r\n<time>\r\nCONFIG Exception: x".
 */
using System;
using System.Diagnostics;

namespace Galbemex.Payment.Exceptions
{
    public class PspException : ApplicationException
    {
        /// <summary>
        /// The trace write happens at construction, so a message is logged even if the exception is
        /// later caught and swallowed. DateTime.Now is read twice, so the logged time can differ
        /// slightly from the one in Message.
        /// </summary>
        public PspException(string description)
            : base(String.Format("\r\n{0}\r\n{1}", DateTime.Now, description))
        {
            Trace.WriteLine(String.Format("\r\n{0}\r\n{1}", DateTime.Now, description));
        }

        /// <summary>
        /// innerEx must not be null, because its Message is read while the base arguments are
        /// built. The message gets the inner exception's text on a third line, and only the trace
        /// output also gets its stack trace.
        /// </summary>
        public PspException(string description, Exception innerEx)
            : base(String.Format("\r\n{0}\r\n{1}\r\n{2}", DateTime.Now, description, innerEx.Message), innerEx)
        {
            Trace.WriteLine(String.Format("\r\n{0}\r\n{1}\r\n{2}\r\n{3}", DateTime.Now, description, innerEx.Message,
                                          innerEx.StackTrace));
        }
    }

    /// <summary>
    /// Every subclass follows this pattern: a fixed uppercase tag, then the description, with both
    /// constructors forwarding unchanged.
    /// </summary>
    public class ConfigException : PspException
    {
        public ConfigException(string description)
            : base(String.Format("CONFIG Exception: {0}", description))
        {
        }

        public ConfigException(string description, Exception innerEx)
            : base(String.Format("CONFIG Exception: {0}", description), innerEx)
        {
        }
    }

    public class RequestException : PspException
    {
        public RequestException(string description)
            : base(String.Format("REQUEST Exception: {0}", description))
        {
        }

        public RequestException(string description, Exception innerEx)
            : base(String.Format("REQUEST Exception: {0}", description), innerEx)
        {
        }
    }

    public class ResponseException : PspException
    {
        public ResponseException(string description)
            : base(String.Format("RESPONSE Exception: {0}", description))
        {
        }

        public ResponseException(string description, Exception innerEx)
            : base(String.Format("RESPONSE Exception: {0}", description), innerEx)
        {
        }
    }

    public class CommandException : PspException
    {
        public CommandException(string description)
            : base(String.Format("COMMAND Exception: {0}", description))
        {
        }

        public CommandException(string description, Exception innerEx)
            : base(String.Format("COMMAND Exception: {0}", description), innerEx)
        {
        }
    }

    public class ExecuteException : PspException
    {
        public ExecuteException(string description)
            : base(String.Format("EXECUTE Exception: {0}", description))
        {
        }

        public ExecuteException(string description, Exception innerEx)
            : base(String.Format("EXECUTE Exception: {0}", description), innerEx)
        {
        }
    }

    public class ParameterException : PspException
    {
        public ParameterException(string description)
            : base(String.Format("PARAMETER Exception: {0}", description))
        {
        }

        public ParameterException(string description, Exception innerEx)
            : base(String.Format("PARAMETER Exception: {0}", description), innerEx)
        {
        }
    }
}
