/*
 * Client side of the messaging link. It connects to a server host by trying a fixed list of ports,
 * logs on to obtain a session id, and sends requests and one-way messages that carry that id to
 * named services. All instances share the static Transport, which each constructor starts, while
 * each instance owns its own endpoint. Connection and session problems are logged and collected in
 * Errors rather than thrown. A RevalidateSessionId flag makes the next IsAuthenticated check ask
 * the server again before trusting the cached id. The flag is raised on connect, on a lost
 * connection and on an InvalidSessionId reply.
 */
using System.Collections;
using System.Text;
using System.Xml.Serialization;
using Evvilix.Sys.Lib.Error;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;
using Utilities = Evvilix.Sys.Lib.Utils.Utilities;
using System;

namespace Evvilix.Fusion.Lib {
    public class FusionClient : IDisposable {
        /// <summary>
        /// Connect tries these in array order, and the first port on which Transport.Connect
        /// returns a destination wins.
        /// </summary>
        public static readonly int[] FusionPorts = new[] {6792, 7568, 8166, 9854, 14066, 17798, 18445, 20535, 36331, 41538};
        private bool m_disposed;

        private ConnectionEncryption m_encryptionType = ConnectionEncryption.None;
        private ConnectionFormatter m_formatterType = ConnectionFormatter.Binary;

        public FusionClient() : this(null) {
        }

        public FusionClient(string server) {
            this.Errors = new ErrorHandler();
            this.FusionServer = server;

            // Seeded from a fresh Guid hash so that clients created in quick succession still get
            // different name suffixes.
            var random = new Random(Guid.NewGuid().GetHashCode());

            // Transport is process-wide, so only the first client names it. The format places the
            // AppDomain name before the random number, giving T-<domain name>-<number>.
            if (Transport.Name == null) {
                Transport.Name = string.Format("T-{1}-{0}", random.Next(), AppDomain.CurrentDomain.FriendlyName);
            }

            // Each client gets its own endpoint, named the same way with an E- prefix. Its address
            // becomes the sender of every message this client builds.
            this.ClientEndpoint = new Endpoint(string.Format("E-{1}-{0}", random.Next(), AppDomain.CurrentDomain.FriendlyName));
            this.ClientAddress = this.ClientEndpoint.Address;

            Transport.Start();
        }

        #region IDisposable Members

        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        ~FusionClient() {
            this.Dispose(false);
        }

        /// <summary>
        /// Only an explicit Dispose releases the endpoint, and the shared Transport is left
        /// running.
        /// </summary>
        private void Dispose(bool disposing) {
            if (!this.m_disposed) {
                if (disposing) {
                    Utilities.DisposeObject(this.ClientEndpoint);
                }
            }
            this.m_disposed = true;
        }

        [XmlIgnore]
        public string FusionServer { get; private set; }

        [XmlIgnore]
        public ErrorHandler Errors { get; private set; }

        [XmlIgnore]
        public string SessionId { get; private set; }

        [XmlIgnore]
        public string DestinationFusionServer { get; private set; }

        protected Endpoint ClientEndpoint { get; private set; }

        protected Address ClientAddress { get; private set; }

        protected bool RevalidateSessionId { get; set; }

        public bool Connect() {
            // Raised on every connect attempt so that the next IsAuthenticated check confirms the
            // session with the server.
            this.RevalidateSessionId = true;
            this.Errors.Clear();

            // An existing connection to the current destination is reused as is. Otherwise the
            // ports are tried one by one.
            if (Transport.IsConnected(this.DestinationFusionServer) == false) {
                if (this.FusionServer == null) {
                    Logging.Log(LogContent.Exception, @"Connect() cannot execute because fusion server's address is missing.",
                                Severity.Critical);
                    this.Errors.AddError(@"Connect() cannot execute because fusion server's address is missing.");
                }
                this.DestinationFusionServer = null;
                // An exception on one port is logged and the next port is tried. The loop stops at
                // the first non-null destination.
                for (int i = 0; i < FusionPorts.Length && this.DestinationFusionServer == null; ++i) {
                    try {
                        this.DestinationFusionServer = Transport.Connect(this.FusionServer, FusionPorts[i], this.m_encryptionType, this.m_formatterType);
                    }
                    catch (Exception ex) {
                        Logging.Log(LogContent.Exception, @"Error during connect in FusionClient.Connect()", ex);
                    }
                }
                // When every port failed, the recorded error lists all the tried ports separated
                // by spaces.
                if (DestinationFusionServer == null) {
                    StringBuilder ports = new StringBuilder("Possible reasons are:\r\n - the Fusion Server is not running\r\n - none of the following ports are opened: ");
                    foreach (int port in FusionPorts) {
                        ports.Append(port);
                        ports.Append(@" ");
                    }

                    Logging.Log(LogContent.Exception, @"Cannot connect to Fusion Server", ports.ToString(), Severity.Critical);
                    this.Errors.AddError(@"Cannot connect to Fusion Server: " + this.FusionServer + "\n\n" + ports);
                }
            }
            // The result comes from Transport rather than from the loop, so it is also true when
            // an existing connection was reused.
            return Transport.IsConnected(this.DestinationFusionServer);
        }

        /// <summary>
        /// Convenience method setting the server name and then invoking <see cref="Connect()"/>.
        /// </summary>
        public bool Connect(string server) {
            // Forgetting the destination when the host changes stops Connect from treating the old
            // server's connection as current.
            if (server != this.FusionServer) {
                this.DestinationFusionServer = null;
            }
            this.FusionServer = server;
            return this.Connect();
        }

        public bool Connect(string server, ConnectionEncryption encryption, ConnectionFormatter formatter) {
            if (server != this.FusionServer) {
                this.DestinationFusionServer = null;
            }
            this.FusionServer = server;
            this.m_encryptionType = encryption;
            this.m_formatterType = formatter;
            return this.Connect();
        }

        public bool IsConnectedToFusion {
            get {
                bool connected = Transport.IsConnected(this.DestinationFusionServer);
                if (connected == false) {
                    // If we are no longer connected to fusion, the session will be removed on the server.
                    // Therefore we must force the session to be revalidated.
                    this.RevalidateSessionId = true;
                }

                return connected;
            }
        }

        /// <summary>
        /// Stops the shared Transport for every client in the process, not only this one. The
        /// endpoint and session id are kept.
        /// </summary>
        public void Disconnect() {
            Transport.Stop(500);
        }

        /// <summary>
        /// Messages built here carry the current SessionId, which is null before Logon. In that
        /// case the server's AdapterService answers MissingSessionId.
        /// </summary>
        public IMessage SendRequestMessage(IMessageBody body, string service, string method, int timeout) {
            var message = new Message(MessageType.Request, body, this.ClientAddress, new Address(service, this.DestinationFusionServer));
            message.Head.Method = method;
            message.Head.SessionId = this.SessionId;

            return this.SendRequestMessage(message, timeout);
        }

        public IMessage SendRequestMessage(IMessageBody body, string service, string method, int timeout, IMessageAttachments att) {
            Message message = new Message(MessageType.Request, body, this.ClientAddress, new Address(service, this.DestinationFusionServer));
            message.Head.Method = method;
            message.Head.SessionId = this.SessionId;
            message.Attachments = att;

            return this.SendRequestMessage(message, timeout);
        }

        public void SendMessage(IMessage message) {
            this.ClientEndpoint.SendMessage(message);
        }

        /// <summary>
        /// All request overloads end here. An InvalidSessionId reply raises the revalidation flag,
        /// so the next IsAuthenticated call checks with the server and drops the id. A null reply
        /// is returned unchanged.
        /// </summary>
        public IMessage SendRequestMessage(IMessage message, int timeout) {
            IMessage reply = this.ClientEndpoint.SendMessage(message, timeout);
            if (reply != null && reply.Head.ErrorCode == (int)FusionErrorCode.InvalidSessionId) {
                this.RevalidateSessionId = true;
            }

            return reply;
        }

        /// <summary>
        /// Only Request messages get replies from AdapterService. CreateMessage below builds OneWay
        /// messages, which are processed but never answered.
        /// </summary>
        public IMessage CreateRequestMessage(string service, string method) {
            var message = new Message(MessageType.Request, new MessageBody(), this.ClientAddress, new Address(service, this.DestinationFusionServer));
            message.Head.Method = method;
            message.Head.SessionId = this.SessionId;

            return message;
        }

        public IMessage CreateMessage(string service, string method) {
            var message = new Message(MessageType.OneWay, new MessageBody(), this.ClientAddress, new Address(service, this.DestinationFusionServer));
            message.Head.Method = method;
            message.Head.SessionId = this.SessionId;

            return message;
        }

        public void SendMessage(IMessageBody body, string service, string method, params IAttachment[] attachments) {
            var message = new Message(MessageType.OneWay, body, this.ClientAddress, new Address(service, this.DestinationFusionServer));
            message.Head.SessionId = this.SessionId;
            message.Head.Method = method;

            // An attachments collection is set only when at least one attachment is passed.
            // Otherwise the message carries none.
            if (attachments != null && attachments.Length > 0) {
                IMessageAttachments atts = new MessageAttachments();
                foreach (IAttachment attachment in attachments) {
                    atts.AddAttachment(attachment);
                }
                message.Attachments = atts;
            }

            this.SendMessage(message);
        }

        public bool Logon(string userName, string password) {
            this.Errors.Clear();
            var body = new MessageBody();
            body.Add("User", userName);
            body.Add("Password", password);

            var address = new Address("Fusion.Authentication", this.DestinationFusionServer);
            IMessage message = new Message(MessageType.Request, body, this.ClientAddress, address, "Logon", null) {Head = {SecureDelivery = true}}; // encrypt this call

            IMessage response = this.SendRequestMessage(message, 60000);
            // The old session id is dropped once the response arrives, so any failure below leaves
            // the client logged off.
            this.SessionId = null;
            if (response == null) {
                Logging.Log(LogContent.Exception, @"Authentication failed. No response from Fusion Server", Severity.Critical);
                this.Errors.AddError(@"Authentication failed. No response from Fusion Server");

                return false;
            }

            if (response.Head.ErrorCode != 0) {
                Logging.Log(LogContent.Exception, @"Authentication failed. ErrorCode: " + response.Head.ErrorCode, response.Head.ErrorMessage, Severity.Critical);
                this.Errors.AddError(@"Authentication failed. " + "\nErrorCode: " + response.Head.ErrorCode + "\nErrorMessage: " + response.Head.ErrorMessage);
                return false;
            }

            // On success the session id comes from the response head, not from the body.
            this.SessionId = response.Head.SessionId;
            return true;
        }

        public void Logoff() {
            // Sent without waiting for a reply, and the local session id is cleared either way.
            if (this.SessionId != null) {
                var address = new Address("Fusion.Authentication", this.DestinationFusionServer);
                IMessage message = new Message(MessageType.Request, null, this.ClientAddress, address, "Logoff", this.SessionId);

                this.SendMessage(message);
                this.SessionId = null;
            }
        }

        /// <summary>
        /// May block on a server round trip. With no session id it returns false at once. When
        /// revalidation is pending it sends an IsAuthenticated request, and any error or missing
        /// response clears SessionId, so later calls stay false until the next Logon.
        /// </summary>
        public bool IsAuthenticated {
            get {
                if (this.SessionId == null) {
                    return false;
                }

                if (this.RevalidateSessionId) {
                    var address = new Address("Fusion.Authentication", this.DestinationFusionServer);

                    IMessage message = new Message(MessageType.Request, null, this.ClientAddress, address, "IsAuthenticated", this.SessionId);
                    IMessage response = this.SendRequestMessage(message, 4000);

                    if (response != null && response.Head.ErrorCode == (int)FusionErrorCode.OK) {
                        this.RevalidateSessionId = false;
                    }
                    else {
                        this.SessionId = null;
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Returns null for a null path, a failed or missing reply, or a DirectoryInfo body entry
        /// that is not an IDictionary.
        /// </summary>
        public IDictionary GetDirectoryInfo(string directoryPath) {
            if (directoryPath != null) {
                var address = new Address("Fusion.System", this.DestinationFusionServer);
                var message = new Message(MessageType.Request, new MessageBody(), this.ClientAddress, address, "GetDirectoryInfo", this.SessionId);
                message.Body["directory"] = directoryPath;

                IMessage response = this.SendRequestMessage(message, 10000);
                if (response != null && response.Head.ErrorCode == (int)FusionErrorCode.OK) {
                    return response.Body["DirectoryInfo"] as IDictionary;
                }
            }

            return null;
        }
    }
}
