/*
 * Carries an open stream as a named attachment for in-process messages, with the same lazily
 * created case-insensitive property table as the other attachments. The closeStream flag becomes
 * ContentMode CloseStream, which decides whether Dispose and serialization close the stream. When
 * serialized, the stream is read from the start into bytes and written out under FileAttachment's
 * type name and keys, so the receiving side rebuilds a FileAttachment rather than a
 * StreamAttachment.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Evvilix.Sys.Lib.Messaging
{
    /// <summary>
    /// 流附件。
    /// </summary>
    /// <remarks>
    /// 通过 <see cref="StreamAttachment"/> 类，您可以指定附带流的消息。
    /// 此类型仅适用于本地消息。
    /// </remarks>
    [Serializable]
    public class StreamAttachment : IAttachment, ISerializable, IDisposable
    {
        private string m_strName;
        private Stream m_Stream;
        private Hashtable m_Props;
        private AttachmentContentMode m_ContentMode;
        private bool m_disposed;

        /// <summary>
        /// 初始化 StreamAttachment 类的新实例。
        /// </summary>
        /// <param name="name">附件名。</param>
        /// <param name="stream">附加的数据流。</param>
        /// <param name="closeStream">指定如何处理附件的关闭。</param>
        /// <remarks>
        /// 如果设置为 true 则发送方关闭流，若设置为 false 则接收方关闭流。
        /// </remarks>
        public StreamAttachment(string name, Stream stream, bool closeStream)
        {
            m_strName = name;
            m_Stream = stream;
            // CloseStream makes this object close the stream on Dispose or after serialization;
            // None leaves closing the stream to whoever else holds it.
            m_ContentMode = closeStream ? AttachmentContentMode.CloseStream : AttachmentContentMode.None;
        }

        /// <summary>
        /// 获取附件的名称。
        /// </summary>
        public string Name
        {
            get { return m_strName; }
        }

        /// <summary>
        /// 获取或设置附件属性。
        /// </summary>
        /// <param name="name">属性的名称。</param>
        public object this[string name]
        {
            get
            {
                if (name != null && name.Length > 0 &&
                    m_Props != null)
                {
                    return m_Props[name];
                }
                return (null);
            }
            set
            {
                // Null values and empty names are ignored, so an entry cannot be cleared by
                // setting it to null.
                if (name != null && name.Length > 0 &&
                    value != null)
                {
                    if (m_Props == null)
                    {
                        // Case-insensitive, so names differing only in case share one entry.
                        m_Props = CollectionsUtil.CreateCaseInsensitiveHashtable();
                    }
                    m_Props[name] = value;
                }
            }
        }

        /// <summary>
        /// 获取附件内容的类型。
        /// </summary>
        public AttachmentContentType ContentType
        {
            get { return AttachmentContentType.Stream; }
        }

        /// <summary>
        /// 获取附件数内容的保存方式。
        /// </summary>
        public AttachmentContentMode ContentMode
        {
            get { return m_ContentMode; }
        }

        /// <summary>
        /// 获取附件内容。
        /// </summary>
        public object Content
        {
            // Returns the stream itself, at whatever position the last reader left it.
            get { return m_Stream; }
        }

        #region IDisposable members
        /// <summary>
        /// Finalize an instance of the <see cref="StreamAttachment"/> class
        /// </summary>
        ~StreamAttachment()
        {
            Dispose(false);
        }

        /// <summary>
        /// Performs tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose(bool disposing) executes in two distinct scenarios.
        /// If disposing equals true, the method has been called directly
        /// or indirectly by a user's code. Managed and unmanaged resources
        /// can be disposed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing; the finalizer path leaves the
            // stream alone because it is a managed object.
            if (!this.m_disposed)
            {
                this.m_disposed = true;
                if (disposing)
                {
                    // Invalidate the stream
                    if ((m_ContentMode & AttachmentContentMode.CloseStream) == AttachmentContentMode.CloseStream)
                    {
                        // Close stream
                        if (m_Stream != null)
                        {
                            // Errors from Close are swallowed so Dispose does not throw; the
                            // reference is cleared only after a successful close.
                            try { m_Stream.Close(); m_Stream = null; }
                            catch { }
                        }
                    }
                    m_Props = null;
                    m_strName = null;
                }
            }
        }
        #endregion

        #region Serialization
        /// <summary>
        /// Initializes a new instance of the StreamAttachment class 
        /// from a serialization stream.
        /// </summary>
        /// <param name="info">serialization info</param>
        /// <param name="context">streaming context</param>
        protected StreamAttachment(SerializationInfo info, StreamingContext context)
        {
            // 当前设计无法达到服务功能
        }

        #region ISerializable members
        /// <summary>
        /// Populates a SerializationInfo with the data needed to serialize the target object.
        /// </summary>
        /// <param name="info">The SerializationInfo to populate with data.</param>
        /// <param name="context">The destination for this serialization.</param>
        /// <remarks>
        /// You can't serialize the attachment object directly.
        /// It will look for avaiable file stream
        /// If we read the file stream ourself, we limit the attachment usage.
        /// </remarks>
        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // With this type name, the formatter builds a FileAttachment on the receiving end,
            // which turns the bytes into a temporary file, so this class's serialization
            // constructor is not used there.
            info.FullTypeName = typeof(FileAttachment).FullName;

            byte[] bytes = null;

            if (m_Stream != null)
            {
                if (m_Stream.CanSeek)
                {
                    // Seekable streams are rewound so the whole content is sent whatever was read
                    // before; other streams are read from their current position.
                    m_Stream.Seek(0, SeekOrigin.Begin);
                }

                if (m_Stream.CanRead)
                {
                    // The buffer is sized from Length, so the whole stream is held in memory at
                    // once.
                    bytes = new byte[m_Stream.Length];
                    m_Stream.Read(bytes, 0, bytes.Length);
                }

                if ((m_ContentMode & AttachmentContentMode.CloseStream) == AttachmentContentMode.CloseStream)
                {
                    // After serialization the stream is closed and cannot be read again, though
                    // m_Stream still refers to it.
                    m_Stream.Close();
                }
            }

            // The same three keys that FileAttachment's protected constructor reads.
            info.AddValue("Name", m_strName);
            info.AddValue("FileContent", bytes);
            info.AddValue("Props", m_Props);
        }
        #endregion
        #endregion
    }
}
