/*
 * Maps error codes to message templates and formats them with values the caller supplies. Both Get
 * overloads share one table, which is built on first use. SetError calls Get to produce the text
 * and, when a message is given, writes the code and text into its head. AdapterService calls
 * SetError with a reply that is null for one-way messages, and then only the text is returned.
 */
using System.Collections.Generic;
using Evvilix.Sys.Lib.Messaging;

namespace Evvilix.Fusion.Lib {
    public static class FusionTexts {
        private static Dictionary<int, string> _texts;

        /// <summary>
        /// Filled once on first access, and later accesses return the same dictionary.
        /// </summary>
        private static Dictionary<int, string> Texts {
            get {
                if (_texts == null) {
                    _texts = new Dictionary<int, string>();
                    _texts[(int)FusionErrorCode.OK] = @"OK";

                    _texts[(int)FusionErrorCode.AuthenticationFailed] = @"Fusion.Authentication failed, invalid username and/or password.";
                    _texts[(int)FusionErrorCode.MissingBody] = @"The message is missing Body or Body is of wrong Type.";
                    _texts[(int)FusionErrorCode.MethodNotSupported] = @"The method {0} is not supported (unknown).";
                    _texts[(int)FusionErrorCode.MissingSessionId] = @"The SessionId was missing";
                    _texts[(int)FusionErrorCode.InvalidSessionId] = @"The SessionId was invalid (unknown or timed out)";

                    _texts[(int)FusionErrorCode.ConnectFailed] = @"The connection {0} failed: {1}";
                    _texts[(int)FusionErrorCode.WrongBodyType] = @"The Body {0} is of wrong type, type {1} was expected.";
                    _texts[(int)FusionErrorCode.AuthorizationFailed] = @"The user has not access to the method {0}.";
                    _texts[(int)FusionErrorCode.MethodExceptionThrown] = @"The method {0} threw the following exception: {1}";
                    _texts[(int)FusionErrorCode.MissingParameter] = @"The parameter {0} was missing or had illegal value.";
                    _texts[(int)FusionErrorCode.ItemNotFound] = @"Could not find {0}.";

                    _texts[(int)FusionErrorCode.RepositoryAlreadyExists] = @"Could not create repository, filearea or file.";
                    _texts[(int)FusionErrorCode.CreateFailed] = @"Could not create {0}";

                    _texts[(int)FusionErrorCode.DeserializeFailed] = @"Error loading or deserializing {0}";
                    _texts[(int)FusionErrorCode.TimeOut] = @"A message to {0} timed out.";
                    _texts[(int)FusionErrorCode.NotSupported] = @"{0} is not supported.";
                    _texts[(int)FusionErrorCode.RequiresRequest] = @"The method {0} requires a request message to be processed (not one-way).";
                    _texts[(int)FusionErrorCode.MissingMethod] = @"Missing method in message";
                    _texts[(int)FusionErrorCode.SmtpException] = @"SMTP server threw an exception: {0}";
                    _texts[(int)FusionErrorCode.DeleteFailed] = @"Could not delete repository, filearea or file: {0}";
                    _texts[(int)FusionErrorCode.SetupConnectionError] = @"Error on Setup Connection {0}: {1}";
                }
                return _texts;
            }
        }

        /// <summary>
        /// Looks the code up as a plain int, so codes outside FusionErrorCode also work, and an
        /// unknown code such as 999 gives "Error #999". If string.Format throws, for example
        /// because fewer parameters are passed than the template uses, the raw template is returned
        /// instead.
        /// </summary>
        public static string Get(int errorCode, params object[] parameters) {
            string errorMsg;
            Texts.TryGetValue(errorCode, out errorMsg);
            if (string.IsNullOrEmpty(errorMsg) == false) {
                try {
                    return string.Format(errorMsg, parameters);
                }
                catch {
                    return errorMsg;
                }
            }
            return string.Format("Error #{0}", errorCode);
        }

        /// <summary>
        /// Same lookup for enum values. The fallback prints the enum's name for a defined value and
        /// its number otherwise. Example: MethodNotSupported with "Foo" gives "The method Foo is
        /// not supported (unknown).", while with no parameters the template is returned with {0}
        /// unchanged.
        /// </summary>
        public static string Get(FusionErrorCode errorCode, params object[] parameters) {
            string errorMsg;
            Texts.TryGetValue((int)errorCode, out errorMsg);
            if (string.IsNullOrEmpty(errorMsg) == false) {
                try {
                    return string.Format(errorMsg, parameters);
                }
                catch {
                    return errorMsg;
                }
            }
            return string.Format("Error #{0}", errorCode);
        }

        /// <summary>
        /// Accepts a null message. The text is returned in every case, and the code and text are
        /// written to the head only when a message exists.
        /// </summary>
        public static string SetError(this IMessage message, FusionErrorCode errorCode, params object[] parameters) {
            string errorText = Get(errorCode, parameters);
            if (message != null) {
                message.Head.ErrorCode = (int)errorCode;
                message.Head.ErrorMessage = errorText;
            }
            return errorText;
        }
    }
}
