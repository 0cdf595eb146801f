/*
 * Contracts for a message built from a head, a body and attachments, and for an endpoint that
 * sends and receives messages and subscribes to named channels.
 */
using System;
using System.Runtime.Serialization;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.Sys.Lib.Messaging
{
    #region IMessage

    public interface IMessage : ISerializable, IDisposable
    {
        IMessageHead Head { get; }
        IMessageBody Body { get; set; }
        IMessageAttachments Attachments { get; set; }
    }

    #endregion

    #region IEndpoint

    public interface IEndpoint : IDisposable
    {
        string Name { get; }
        int TotalMessages { get; }
        int PeakMessages { get; }
        Address Address { get; }
        void SubscribeToChannel(params string[] channelNames);
        /// <summary>
        /// Unlike the void overload, this overload returns an IMessage and takes a nullable
        /// timeout.
        /// </summary>
        IMessage SendMessage(IMessage message, int? timeout);
        void SendMessage(IMessage message);
        void ReceiveMessage(IMessage message);
        event MessageEventHandler OnReceiveMessage;
    }

    #endregion
}
