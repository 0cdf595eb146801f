/*
 * Contracts for a serializable, disposable set of message attachments that can be reached by
 * position or by name, and for a single attachment that carries content along with how it is held
 * and what form it takes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Soap;
using System.Runtime.Serialization.Formatters.Binary;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.Sys.Lib.Messaging
{
    #region IMessageAttachments

    public interface IMessageAttachments : ISerializable, IDisposable, IEnumerable
    {
        int AttachmentCount { get; }
        IAttachment this[int index] { get; }
        IAttachment this[string name] { get; }
        void AddAttachment(IAttachment attachment);
    }
    #endregion

    #region IAttachment

    public interface IAttachment : ISerializable, IDisposable
    {
        string Name { get; }
        /// <summary>
        /// AttachmentContentMode is a flag set, so one attachment can combine modes such as
        /// FileCopy and CloseStream.
        /// </summary>
        AttachmentContentMode ContentMode { get; }
        AttachmentContentType ContentType { get; }
        object Content { get; }
        object this[string name] { get; set; }
    }

    #endregion
}
