/*
 * Bundles a head, a body and attachments into one serializable message. Dispose cascades to each
 * part, and custom serialization writes the parts under fixed keys so the receiving side rebuilds
 * the same structure. The hash code follows the head's MessageId.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Evvilix.Sys.Lib.Messaging
{
    [Serializable]
    public class Message : IMessage, ISerializable, IDisposable
    {
        private bool _disposed;
        ~Message()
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
        /// Parts are disposed only on an explicit Dispose; the finalizer just sets the flag and
        /// leaves the parts to their own finalizers.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (Head != null)
                    {
                        Head.Dispose();
                        Head = null;
                    }
                    if (Body != null)
                    {
                        Body.Dispose();
                        Body = null;
                    }
                    if (Attachments != null)
                    {
                        Attachments.Dispose();
                        Attachments = null;
                    }
                }
                _disposed = true;
            }
        }

        #endregion
        public Message(MessageType messageType, Address sender, Address receiver)
            : this(messageType, null, sender, receiver, null, null)
        {

        }
        public Message(MessageType messageType, IMessageBody body, Address sender, Address receiver)
            : this(messageType, body, sender, receiver, null, null)
        {

        }
        /// <summary>
        /// MessageHead generates a fresh MessageId here; Attachments stays null in this and the
        /// shorter overloads.
        /// </summary>
        public Message(MessageType messageType, IMessageBody body, Address sender, Address receiver, string method, string sessionId)
        {
            Head = new MessageHead(messageType, sender, receiver, false, method, sessionId);
            Body = body;
        }
        public Message(Guid messageId, MessageType messageType, IMessageBody body, Address sender, Address receiver)
            : this(messageId, messageType, body, sender, receiver, false, null)
        {

        }
        /// <summary>
        /// Keeps the caller's MessageId; because Endpoint matches replies to pending requests by
        /// MessageId, a reply built this way can carry its request's id. Method and SessionId stay
        /// null.
        /// </summary>
        public Message(Guid messageId, MessageType messageType, IMessageBody body, Address sender, Address receiver, bool guaranteeDelivery, IMessageAttachments attachments)
        {
            Head = new MessageHead(messageId, messageType, sender, receiver, guaranteeDelivery);
            Body = body;
            Attachments = attachments;
        }

        #region IMessage Members

        public IMessageHead Head { get; private set; }
        public IMessageBody Body { get; set; }
        public IMessageAttachments Attachments { get; set; }

        #endregion

        #region ISerializable Members
        /// <summary>
        /// Reads the keys GetObjectData writes; a message sent without attachments comes back with
        /// Attachments null.
        /// </summary>
        protected Message(SerializationInfo info, StreamingContext context)
        {
            Attachments = (IMessageAttachments) info.GetValue("Attachment", typeof (Object));
            Body = (IMessageBody) info.GetValue("Body", typeof (Object));
            Head = (IMessageHead) info.GetValue("Head", typeof (Object));
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.SetType(typeof (Message));
            info.AddValue("Attachment", Attachments);
            info.AddValue("Body", Body);
            info.AddValue("Head", Head);
        }

        #endregion
        /// <summary>
        /// After Dispose nulls Head, the hash falls back to the object's default, so it differs
        /// from the value before.
        /// </summary>
        public override int GetHashCode()
        {
            return (Head == null) ? base.GetHashCode() : Head.MessageId.GetHashCode();
        }
    }
}
