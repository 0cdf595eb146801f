using System;
using System.IO;

namespace Evvilix.Sys.Lib.Messaging
{
    #region ConnectionCode

    [Serializable]
    public enum ConnectionCode
    {
        /// <summary>
        /// The value 2 is not used, so NullName is 3.
        /// </summary>
        Success         = 0,
        Failed          = 1,
        NullName        = 3
    }

    #endregion

    #region ConnectionFormatter

    /// <summary>
    /// Chooses how messages are serialized on a connection.
    /// </summary>
    [Serializable]
    public enum ConnectionFormatter
    {
        Binary,
        Soap,
        // The name 032's connection settings write. Soap cannot carry a message: its body is a generic Dictionary,
        // which SoapFormatter does not serialize (Mono's fails to read it back), so the name joins Binary.
        XML = Binary
    }

    #endregion

    #region ConnectionEncryption

    [Serializable]
    public enum ConnectionEncryption
    {
        Auto,
        Always,
        /// <summary>Nothing forced: as Auto, only secure-delivery messages are encrypted.</summary>
        None = Auto,
        Buzz = Auto
    }

    #endregion

    #region StreamHeader

    /// <summary>
    /// Flags written at the start of a stream to tell the serializer used and whether it is
    /// encrypted.
    /// </summary>
    [Flags]
    internal enum StreamHeader
    {
        None      = 0,
        Soap      = 1,
        Binary    = 2,
        Encrypted = 4
    }

    #endregion

    #region MessageType

    [Serializable]
    public enum MessageType
    {
        None,
        OneWay,
        Request,
        Response,
        // Names the callers use: those waiting for a reply are requests, the others one-way.
        Reply = Response,
        DataOut = Request, Command = Request, ActionRequest = Request,
        Send = OneWay, Inform = OneWay, Action = OneWay, Task = OneWay, Notification = OneWay
    }

    #endregion

    #region MessageStatus

    /// <summary>
    /// Default is an alias of Active, and every later member is numbered on from Active, so
    /// inserting a member moves their values.
    /// </summary>
    [Serializable]
    public enum MessageStatus
    {
        Unknown,
        Disposed,
        Active,
        Default = Active,
        QueuedByTransporter,
        QueuedByEndpoint,
        Processing,
        Accepted,
        Rejected,
        Processed,
        Sent,
        Serialized,
        Invalid,
        Timeout
    }

    #endregion

    #region MessageAttachments

    /// <summary>
    /// Flags: content may be copied from a file or used as the original file, and a stream may be
    /// closed after use.
    /// </summary>
    [Serializable]
    [Flags]
    public enum AttachmentContentMode
    {
        None            = 0x00,
        FileCopy        = 0x01,
        OriginalFile    = 0x02,
        CloseStream     = 0x04,
        Save            = CloseStream
    }

    /// <summary>
    /// Form in which an attachment holds its content.
    /// </summary>
    [Serializable]
    public enum AttachmentContentType
    {
        None,
        Stream,
        Filepath,
        Bytearray,
        String,
        // Other names of the forms above
        ByteArray = Bytearray, Byte = Bytearray, Binary = Bytearray, xml = Bytearray,
        FilePath = Filepath, File = Filepath, videofile = Filepath,
        plaintext = Stream, html = String
    }

    #endregion

    #region WelcomeResponse

    /// <summary>
    /// The byte the listener answers a connecting transporter with.
    /// </summary>
    public static class WelcomeResponse
    {
        public enum Value : byte
        {
            OK      = 0,
            BadName = 1
        }
    }

    #endregion
}
