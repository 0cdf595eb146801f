/*
 * Presents a file on disk as a named attachment whose Content is the file path. Serializing reads
 * the whole file into a byte array under FileContent. Deserializing writes those bytes into a new
 * file under Transport.FolderAttachment, points the path at that copy and switches ContentMode
 * from OriginalFile to FileCopy. Dispose deletes only that temporary copy and never the sender's
 * original file.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Security.Permissions;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.Sys.Lib.Messaging
{
    /// <summary>
    /// 文件附件。
    /// </summary>
    /// <remarks>
    /// 通过 <see cref="FileAttachment"/> 类，您可以指定附带文件的消息。
    /// 当使用.NET远程处理在系统之间传递文件附件时，传递的是中间XML文件，通过.NET远程处理进行传输。
    /// 流控制的可用性取决于分配给 FileAttachment 远程处理调用的策略。
    /// 注意，需要远程对象系统处于受信任的环境中。
    /// </remarks>
    [Serializable]
    public class FileAttachment : IAttachment, ISerializable, IDisposable
    {
        /// <summary>
        /// The path is stored as given and not checked until serialization.
        /// </summary>
        private string m_strName;
        private string m_strFilePath;
        // 当质询的附件的时候才会赋值
        private string m_strTemporaryFile;
        private Hashtable m_Props;
        /// <summary>
        /// OriginalFile for instances built by the sender, FileCopy for instances rebuilt from a
        /// serialization stream.
        /// </summary>
        private AttachmentContentMode m_ContentMode;
        private bool disposed;

        /// <summary>
        /// 初始化 FileAttachment 类的新实例。
        /// </summary>
        /// <param name="attachmentName">附件名。</param>
        /// <param name="fileName">文件路径。</param>
        public FileAttachment(string attachmentName, string fileName)
        {
            m_strName = attachmentName;
            m_strFilePath = fileName;
            // The file is not opened here; a missing file only shows up later as null FileContent
            // when serialized.
            m_ContentMode = AttachmentContentMode.OriginalFile;
        }

        /// <summary>
        /// 获取附件的名称。
        /// </summary>
        public string Name
        {
            get { return m_strName; }
        }

        /// <summary>
        /// 获取附件内容的类型。
        /// </summary>
        /// <remarks>
        /// 附件可以包含需要不同方式处理的不同类型数据。 
        /// AttachmentContentType 属性指示附件中包含的数据类型，
        /// 以便给定类型的数据可以使用不同的代码处理程序。
        /// ContentType 属性不可写。
        /// </remarks>
        public AttachmentContentType ContentType
        {
            get { return AttachmentContentType.Filepath; }
        }

        /// <summary>
        /// 获取数据在磁盘上的保留形式。
        /// </summary>
        /// <remarks>
        /// 引擎或模块可能需要特殊保留形式的内容数据。 例如，SPEL 模板引擎无法解析由流表示的模板数据。
        /// ContentMode 属性不可写。
        /// </remarks>
        public AttachmentContentMode ContentMode
        {
            get { return m_ContentMode; }
        }

        /// <summary>
        /// 获取附件内容。
        /// </summary>
        public object Content
        {
            // Returns a path, not bytes; on a deserialized instance it is the temporary copy, or
            // null if no content arrived.
            get { return m_strFilePath; }
        }

        /// <summary>
        /// Gets and sets properties attached to this attachment
        /// </summary>
        public object this[string name]
        {
            get
            {
                // Null or empty names read as missing, and lookups ignore case because of how the
                // table is created below.
                if (name != null &&
                    name.Length > 0 &&
                    m_Props != null)
                {
                    return (m_Props[name]);
                }
                return (null);
            }
            set
            {
                // Null values are ignored rather than removing an existing entry.
                if (name != null &&
                    name.Length > 0 &&
                    value != null)
                {
                    if (m_Props == null)
                    {
                        m_Props = CollectionsUtil.CreateCaseInsensitiveHashtable();
                    }
                    m_Props[name] = value;
                }
            }
        }

        #region Serialization
        /// <summary>
        /// Initializes a new instance of the FileAttachment class 
        /// from a serialization stream.
        /// </summary>
        /// <param name="info">serialization info</param>
        /// <param name="context">streaming context</param>
        protected FileAttachment(SerializationInfo info, StreamingContext context)
        {
            m_strName = info.GetString("Name");
            // Null when the sender's file was missing; then no file is written and both paths stay
            // null.
            byte[] bytes = (byte[])info.GetValue("FileContent", typeof(byte[]));

            if (bytes != null)
            {
                // Path.GetFileName strips any directory part of the attachment name. For example,
                // "report.pdf" becomes "report.pdf_" plus the first 8 characters of a new GUID
                // plus ".attach", so receiving the same name twice does not reuse a file.
                string strFileName = Path.GetFileName(m_strName) + "_" + Guid.NewGuid().ToString().Substring(0, 8) + ".attach";
                strFileName = FileUtil.JoinPath(Transport.FolderAttachment, strFileName);

                if (!FileUtil.FileExist(Transport.FolderAttachment))
                {
                    FileUtil.CreateDirectory(Transport.FolderAttachment);
                }

                // FileMode.Create overwrites any file that already has this name.
                using (FileStream fs = File.Open(strFileName, FileMode.Create))
                {
                    fs.Write(bytes, 0, bytes.Length);
                    fs.Flush();
                }
                m_strTemporaryFile = strFileName;
            }
            // Assigned outside the if, so when no bytes arrived the path becomes null.
            m_strFilePath = m_strTemporaryFile;
            // FileCopy is set even when no file was written.
            m_ContentMode = AttachmentContentMode.FileCopy;
            m_Props = (Hashtable)info.GetValue("Props", typeof(Hashtable));
        }

        #region ISerializable members
        /// <summary>
        /// Populates a SerializationInfo with the data needed to serialize the target object.
        /// </summary>
        /// <param name="info">The SerializationInfo to populate with data.</param>
        /// <param name="context">The destination for this serialization.</param>
        /// <remarks>
        /// You can't serialize the attachment object directly.
        /// It will look for avaiable file stream.
        /// If we read the file stream ourself, we limit the attachment usage.
        /// </remarks>
        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Reads the whole file into memory; a null path or a missing file sends null content
            // instead of failing.
            byte[] bytes = null;
            if (m_strFilePath != null && 
                FileUtil.FileExist(m_strFilePath))
            {
                using (FileStream fs = File.OpenRead(m_strFilePath))
                {
                    if (fs.CanRead)
                    {
                        bytes = new byte[fs.Length];
                        fs.Read(bytes, 0, bytes.Length);
                    }
                }
            }
            // These keys must match this class's protected constructor and also
            // StreamAttachment.GetObjectData, which serializes under this type's name.
            info.AddValue("Name", m_strName);
            info.AddValue("FileContent", bytes);
            info.AddValue("Props", m_Props);
        }
        #endregion
        #endregion

        #region IDisposable members
        /// <summary>
        /// Finalize an instance of the <see cref="FileAttachment"/> class
        /// </summary>
        ~FileAttachment()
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
            // The guard makes cleanup run once, and the finalizer path skips the deletion.
            if (!this.disposed)
            {
                this.disposed = true;
                if (disposing)
                {
                    // Only the copy made during deserialization is deleted; the path held in
                    // m_strFilePath is left alone.
                    FileUtil.DeleteFile(m_strTemporaryFile);
                    m_Props = null;
                    m_strName = null;
                    m_strFilePath = null;
                }
            }
        }
        #endregion
    }
}
