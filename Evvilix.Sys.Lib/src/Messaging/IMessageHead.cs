/*
 * Contract for a message header: its identity, type and status, delivery options, timestamps, the
 * addresses involved, timeout, session, method name and error details, all serializable and
 * disposable.
 */
using System;
using System.Runtime.Serialization;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.Sys.Lib.Messaging
{
    #region IMessageHead

    public interface IMessageHead : ISerializable, IDisposable
    {
        /// <summary>
        /// MessageId, Created, StatusChanged, Sender and Receiver are read-only through this
        /// interface, and Address is the only address that can be set.
        /// </summary>
        Guid MessageId { get; }
        MessageType Type { get; set; }
        MessageStatus Status { get; set; }
        bool GuaranteeDelivery { get; set; }
        bool SecureDelivery { get; set; }
        string SerializationFile { get; set; }
        DateTime Created { get; }
        DateTime StatusChanged { get; }
        Address Sender { get; }
        Address Receiver { get; }
        Address Address { get; set; }
        int Timeout { get; set; }
        string SessionId { get; set; }
        string Method { get; set; }
        int ErrorCode { get; set; }
        string ErrorMessage { get; set; }
        bool SameThread { get; set; }
    }

    #endregion
}
