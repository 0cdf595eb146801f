/*
 * Carries a message's routing and bookkeeping data: id, type, sender, receiver, current target
 * address, timeout, session, method and error details. Every constructor stamps Created and sets
 * status Active. Each Status assignment also stamps StatusChanged, so the pair records when the
 * message last changed stage. Custom serialization writes a named subset of fields and reads them
 * back in the same shape.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Evvilix.Sys.Lib.Messaging
{
    [Serializable]
    public class MessageHead : IMessageHead, ISerializable, IDisposable
    {
        /// <summary>
        /// Default wait in milliseconds: 1000*60*4 = 240000, four minutes.
        /// </summary>
        private const int DefaultMessageTimeout = 1000*60*4;
        private MessageStatus _status;
        private string _method;
        private bool _disposed = false;

        public MessageHead() : this(MessageType.OneWay, null, null, false)
        {

        }
        public MessageHead(Address receiver)
            : this(MessageType.OneWay, null, receiver, false)
        {

        }

        public MessageHead(MessageType messageType, Address sender, Address receiver, bool guaranteeDelivery)
            : this(messageType, sender, receiver, guaranteeDelivery, null, null)
        {
        }
        /// <summary>
        /// Address starts as the receiver but is set separately, so the target can change later
        /// while Receiver keeps the original.
        /// </summary>
        public MessageHead(MessageType messageType, Address sender, Address receiver, bool guaranteeDelivery, string method, string sessionId)
        {
            MessageId = Guid.NewGuid();
            Sender = sender;
            Receiver = receiver;
            Created = DateTime.Now;
            Address = receiver;
            Type = messageType;
            GuaranteeDelivery = guaranteeDelivery;
            Method = method;
            SessionId = sessionId;
            Status = MessageStatus.Active;
            Timeout = DefaultMessageTimeout;
        }
        /// <summary>
        /// Keeps the supplied MessageId and, unlike the other full constructor, leaves Method and
        /// SessionId null.
        /// </summary>
        public MessageHead(Guid messageId, MessageType messageType, Address sender, Address receiver, bool guaranteeDelivery)
        {
            MessageId = messageId;
            Sender = sender;
            Receiver = receiver;
            Created = DateTime.Now;
            Address = receiver;
            Type = messageType;
            Status = MessageStatus.Active;
            GuaranteeDelivery = guaranteeDelivery;
            Timeout = DefaultMessageTimeout;
        }

        #region IMessageHead Members

        public Guid MessageId { get; private set; }
        public MessageType Type { get; set; }
        public DateTime Created { get; private set; }
        public DateTime StatusChanged { get; private set; }
        public string SerializationFile { get; set; }
        public bool GuaranteeDelivery { get; set; }
        public bool SecureDelivery { get; set; }
        public Address Sender { get; private set; }
        public Address Receiver { get; private set; }
        public Address Address { get; set; }
        public int Timeout { get; set; }
        public string SessionId { get; set; }
        public bool SameThread { get; set; }
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>
        /// The setter trims, so "  Save " is stored as "Save"; an empty or all-whitespace value
        /// becomes null, so Method is either null or non-blank.
        /// </summary>
        public string Method
        {
            get { return _method; }
            set
            {
                if (value != null)
                {
                    _method = value.Trim();
                    if (_method.Length == 0)
                        _method = null;
                }
                else
                    _method = null;
            }
        }
        public MessageStatus Status
        {
            get { return _status; }
            // Every assignment stamps StatusChanged with local time, even when the value is
            // unchanged.
            set
            {
                _status = value;
                StatusChanged = DateTime.Now;
            }
        }

        #endregion

        ~MessageHead()
        {
            Dispose(false);
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only an explicit Dispose clears the addresses. Both paths set Disposed through the
        /// field, so StatusChanged keeps the time of the last real change.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    Sender = null;
                    Receiver = null;
                    Address = null;
                }
                _status = MessageStatus.Disposed;
                _disposed = true;
            }
        }

        #endregion
        #region ISerializable Members
        /// <summary>
        /// _status and _method are written straight to the fields, so StatusChanged comes from the
        /// stream and Method is not trimmed again.
        /// </summary>
        protected MessageHead(SerializationInfo info, StreamingContext context)
        {
            MessageId = (Guid)info.GetValue("MessageId", typeof(Guid));
            Type = (MessageType)info.GetValue("Type", typeof(MessageType));
            _status = (MessageStatus)info.GetValue("Status", typeof(MessageStatus));
            Sender = info.GetValue("Sender", typeof(Address)) as Address;
            Receiver = info.GetValue("Receiver", typeof(Address)) as Address;
            Address = info.GetValue("Address", typeof(Address)) as Address;
            GuaranteeDelivery = info.GetBoolean("GuaranteeDelivery");
            Created = info.GetDateTime("Created");
            StatusChanged = info.GetDateTime("StatusChanged");
            Timeout = info.GetInt32("Timeout");
            SessionId = info.GetString("SessionId");
            _method = info.GetString("Method");
            ErrorCode = info.GetInt32("ErrorCode");
            ErrorMessage = info.GetString("ErrorMessage");
        }

        /// <summary>
        /// SerializationFile, SecureDelivery and SameThread are not written, so after a round trip
        /// they read null, false and false.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.SetType(typeof(MessageHead));
            info.AddValue("MessageId", MessageId);
            info.AddValue("Type", Type);
            info.AddValue("Status", _status);
            info.AddValue("Sender", Sender);
            info.AddValue("Receiver", Receiver);
            info.AddValue("Address", Address);
            info.AddValue("GuaranteeDelivery", GuaranteeDelivery);
            info.AddValue("Created", Created);
            info.AddValue("StatusChanged", StatusChanged);
            info.AddValue("Timeout", Timeout);
            info.AddValue("SessionId", SessionId);
            info.AddValue("Method", _method);
            info.AddValue("ErrorCode", ErrorCode);
            info.AddValue("ErrorMessage", ErrorMessage);
        }

        #endregion
    }
}
