/*
 * Dispatches messages arriving on a named endpoint to handler delegates that subclasses register
 * by method name, and registers a built-in Ping handler. Each message passes checks in a fixed
 * order: session id, session lookup through the server, method name, registered handler, body
 * type, role, then request requirement. The first failed check ends processing. For request
 * messages a reply is built up front and sent at the end with either the handler's output or an
 * error code and text from FusionTexts. One-way messages only get logged errors.
 */
using System;
using System.Collections.Specialized;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.Fusion.Lib {
    public abstract class AdapterService : IDisposable {
        /// <summary>
        /// Registered handlers keyed by method name. The dictionary is case-insensitive, so "ping"
        /// finds the "Ping" entry, and Add throws ArgumentException when a name differing only in
        /// case is registered a second time.
        /// </summary>
        private readonly HybridDictionary m_adapterMethods;
        private bool m_disposed;

        protected AdapterService(string serviceName, IFusionServer server) {
            this.MyEndpoint = new Endpoint(serviceName);
            this.MyEndpoint.OnReceiveMessage += this.ProcessService;
            this.Server = server;
            this.MyAddress = this.MyEndpoint.Address;
            this.m_adapterMethods = new HybridDictionary(true);
            // Ping has no roles and no body type, so any valid session can call it and gets an
            // empty reply. A subclass that registers "Ping" again throws.
            this.AddMethod("Ping",
                           delegate(IMessage request, IMessage response, AdapterService adapterService,
                                    IFusionSession session) { Ping(request, response, adapterService, session); });
        }

        #region IDisposable Members

        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        ~AdapterService() {
            this.Dispose(false);
        }

        public IFusionServer Server { get; private set; }
        public Endpoint MyEndpoint { get; private set; }
        public Address MyAddress { get; private set; }

        /// <summary>
        /// The overloads differ only in defaults. Null roles let any session call, and a null body
        /// type accepts any body. requireRequest defaults to false.
        /// </summary>
        public void AddMethod(string name, AdapterMethod meth) {
            this.m_adapterMethods.Add(name, new AdapterMethodInfo(name, null, null, meth, false));
        }

        public void AddMethod(string name, string roles, Type bodyType, AdapterMethod method) {
            this.m_adapterMethods.Add(name, new AdapterMethodInfo(name, roles, bodyType, method, false));
        }

        public void AddMethod(string name, string roles, Type bodyType, AdapterMethod method, bool requireRequest) {
            this.m_adapterMethods.Add(name, new AdapterMethodInfo(name, roles, bodyType, method, requireRequest));
        }

        /// <summary>
        /// Only the explicit Dispose path releases and clears the endpoint. The finalizer path just
        /// marks the instance disposed, and repeated calls do nothing further.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (!this.m_disposed) {
                if (disposing) {
                    Utilities.DisposeObject(this.MyEndpoint);
                    this.MyEndpoint = null;
                }
            }
            this.m_disposed = true;
        }

        private void ProcessService(IMessage message) {
            if (message == null) {
                return;
            }

            // Stays null for one-way messages. SetError then only returns text, and the finally
            // block sends nothing.
            IMessage reply = null;
            try {
                if (message.Head.Type == MessageType.Request) {
                    //
                    // This message is a request so we need to respond to it.
                    //
                    reply = new Message(message.Head.MessageId, MessageType.Reply, new MessageBody(), 
                                        this.MyAddress, message.Head.Sender);
                }

                IFusionSession session;
                // Each failing check below writes the error into the reply and returns. The
                // finally block still sends that reply, so the requester learns why its call was
                // refused.
                if (string.IsNullOrEmpty(message.Head.SessionId)) {
                    string errorMessage = FusionTexts.SetError(reply, FusionErrorCode.MissingSessionId);
                    Logging.Log(LogContent.Server, errorMessage,
                                "Invoked method: " + message.Head.Method + "\n" + "Sender: " +
                                message.Head.Sender.Endpoint + "\n" + "Type: " + message.Head.Type);
                    return;
                }
                session = this.Server.GetSession(message.Head.SessionId);
                if (session == null) {
                    string errorMessage = FusionTexts.SetError(reply, FusionErrorCode.InvalidSessionId);
                    Logging.Log(LogContent.Server, errorMessage,
                                "Invoked method: " + message.Head.Method + "\n" + "Sender: " +
                                message.Head.Sender.Endpoint + "\n" + "Type: " + message.Head.Type);
                    return;
                }
                if (string.IsNullOrEmpty(message.Head.Method)) {
                    string errorMessage = FusionTexts.SetError(reply, FusionErrorCode.MissingMethod);
                    Logging.Log(LogContent.Exception, errorMessage,
                                "Sender : " + message.Head.Sender.Endpoint + "\n" + "Type: " + message.Head.Type);
                    return;
                }
                // HybridDictionary returns null for an unknown key instead of throwing, and the
                // null check relies on that. Example: a request for a method Foo that was never
                // added gets a reply with ErrorCode MethodNotSupported and text "The method Foo is
                // not supported (unknown)."
                var methodInfo = (AdapterMethodInfo)this.m_adapterMethods[message.Head.Method];
                if (methodInfo == null) {
                    string errorMessage = FusionTexts.SetError(reply, FusionErrorCode.MethodNotSupported, message.Head.Method);
                    Logging.Log(LogContent.Exception, errorMessage);
                    return;
                }
                // A body type is enforced only when one was registered. IsInstanceOfType also
                // accepts subclasses and implementers of BodyType.
                if (methodInfo.BodyType != null) {
                    if (message.Body == null) {
                        string errorMessage = FusionTexts.SetError(reply, FusionErrorCode.MissingBody);
                        Logging.Log(LogContent.Exception, errorMessage);
                        return;
                    }
                    if (methodInfo.BodyType.IsInstanceOfType(message.Body) == false) {
                        string errorMessage = FusionTexts.SetError(reply, FusionErrorCode.WrongBodyType, message.Body, methodInfo.BodyType);
                        Logging.Log(LogContent.Exception, errorMessage);
                        return;
                    }
                }

                // Administrator sessions skip this check, and a null Roles leaves the method open.
                // Otherwise the whole Roles string is passed to IsInRole as given.
                if (session.IsInRole("Administrator") == false &&
                    methodInfo.Roles != null && session.IsInRole(methodInfo.Roles) == false) {
                    string errorMessage = FusionTexts.SetError(reply, FusionErrorCode.AuthorizationFailed, methodInfo.Name);
                    Logging.Log(LogContent.Exception, errorMessage);
                    return;
                }

                // This check comes after authorization. A one-way call to a request-only method is
                // therefore logged and dropped without running the handler and without a reply.
                if (methodInfo.RequireRequest && reply == null) {
                    Logging.Log(LogContent.Exception, FusionTexts.Get(FusionErrorCode.RequiresRequest, methodInfo.Name));
                    return;
                }

                try {
                    // The handler fills the reply in place. Because reply is null for one-way
                    // messages, handlers must accept a null response.
                    methodInfo.Method(message, reply, this, session);
                    return;
                }
                catch (FusionAdapterException ex) {
                    // The adapter exception's own code and message go to the requester instead of
                    // MethodExceptionThrown. Logging is skipped when RequiresLogging is false.
                    if (reply != null) {
                        reply.Head.ErrorCode = ex.Code;
                        reply.Head.ErrorMessage = ex.Message;
                    }
                    if (ex.RequiresLogging) {
                        string errorMessage = FusionTexts.Get(FusionErrorCode.MethodExceptionThrown, methodInfo.Name,
                                                              ex.Message);
                        Logging.Log(LogContent.Exception, errorMessage, ex);
                    }
                    return;
                }
                catch (Exception ex) {
                    string errorMessage = FusionTexts.SetError(reply, FusionErrorCode.MethodExceptionThrown, methodInfo.Name, ex.Message);
                    Logging.Log(LogContent.Exception, errorMessage, ex);
                    return;
                }
            }
            finally {
                // Always send reply if there is one.
                if (reply != null) {
                    this.MyEndpoint.SendMessage(reply);
                }
            }
        }

        private static void Ping(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session) {
            // Return empty response
        }

        #region Nested type: AdapterMethodInfo

        private class AdapterMethodInfo {
            public readonly Type BodyType;
            public readonly AdapterMethod Method;
            public readonly string Name;
            public readonly bool RequireRequest;
            public readonly string Roles;

            public AdapterMethodInfo(string name, string roles, Type bodyType, AdapterMethod method,
                                     bool requireRequest) {
                this.Name = name;
                this.Roles = roles;
                this.BodyType = bodyType;
                this.Method = method;
                this.RequireRequest = requireRequest;
            }
        }

        #endregion
    }
}
