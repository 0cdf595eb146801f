/*
 * Wraps a byte array as a named attachment with a text encoding and an optional bag of named
 * properties, so a message can carry raw bytes. Content hands back the array that was passed in,
 * while ContentType and ContentMode are fixed values. The serialization constructor and
 * GetObjectData exchange the four fields under the keys Name, Array, Props and Encoding, so those
 * keys must stay in step on both sides. Dispose only drops references and closes nothing.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text;

namespace Evvilix.Sys.Lib.Messaging
{
    /// <summary>
    /// 字节附件。
    /// </summary>
    /// <remarks>
    /// 通过 <see cref="ByteAttachment"/> 类，您可以指定附带字节的消息。
    /// 注意。如果您正在基础结构中使用.NET Remoting，则可以传输诸如字节阵列之类的可串行化对象。
    /// 可序列化对象在整个网络中通过值而不是通过引用传递。
    /// 
    /// .NET Framework 中的某些类实现 ISerializable 接口以控制对象本身的格式设置，
    /// 但这样做需要用户具有远程时调用 SerializationInfo 类的权限，
    /// 分配给它们的默认安全策略是 LinkDemand。
    /// </remarks>
    [Serializable()]
    public class ByteAttachment : IAttachment, ISerializable, IDisposable
    {
        /// <summary>
        /// Name, bytes, properties and encoding are exposed read-only through properties and are
        /// never validated, so a null name or null array is accepted as is.
        /// </summary>
        private string m_strName;
        private byte[] m_array;
        private Hashtable m_Props;
        private Encoding m_Encoding;

        /// <summary>
        /// 初始化 ByteAttachment 类的新实例。
        /// </summary>
        public ByteAttachment()
        {
            // UTF8 is the default both for instances built with no arguments and for the
            // two-argument constructor, which chains here.
            this.m_Encoding = Encoding.UTF8;
        }

        /// <summary>
        /// 初始化 ByteAttachment 类的新实例。
        /// </summary>
        /// <param name="attachmentName">附件名</param>
        /// <param name="array">要附加的字节</param>
        public ByteAttachment(string attachmentName, byte[] array)
            : this()
        {
            this.m_strName = attachmentName;
            this.m_array = array;
        }

        /// <summary>
        /// 初始化 ByteAttachment 类的新实例。
        /// </summary>
        /// <param name="attachmentName">附件名</param>
        /// <param name="array"> 要附加的字节</param>
        /// <param name="encoding">字节编码</param>
        public ByteAttachment(string attachmentName, byte[] array, Encoding encoding) : this(attachmentName, array)
        {
            // Runs after the chained constructors, so an explicit encoding, even null, replaces
            // the UTF8 default.
            this.m_Encoding = encoding;
        }

        /// <summary>
        /// 获取附件的名称。
        /// </summary>
        /// <value>附件的名称。</value>
        public string Name
        {
            get { return m_strName; }
        }

        /// <summary>
        /// 获取附件内容的类型。
        /// </summary>
        /// <value>返回一个 AttachmentContentType 枚举值。</value>
        /// <remarks>
        /// 附件可以包含需要不同方式处理的不同类型数据。 
        /// AttachmentContentType 属性指示附件中包含的数据类型，
        /// 以便给定类型的数据可以使用不同的代码处理程序。
        /// ContentType 属性不可写。
        /// </remarks>
        public AttachmentContentType ContentType
        {
            // Always Bytearray whatever the array holds, so consumers can pick a byte handler from
            // the type alone.
            get { return AttachmentContentType.Bytearray; }
        }

        /// <summary>
        /// 获取数据在磁盘上的保留形式。
        /// </summary>
        /// <value>如果是默认形式则返回 AttachmentContentType.None 。</value>
        /// <remarks>
        /// 引擎或模块可能需要特殊保留形式的内容数据。
        /// 例如，SPEL 模板引擎无法解析由流表示的模板内容。
        /// ContentMode 属性不可写。
        /// </remarks>
        public AttachmentContentMode ContentMode
        {
            get { return AttachmentContentMode.None; }
        }

        /// <summary>
        /// 获取附件内容。
        /// </summary>
        /// <value>返回附件内容。</value>
        public object Content
        {
            // Returns the stored array reference itself, so later changes the caller makes to that
            // array show up here.
            get { return m_array; }
        }

        /// <summary>
        /// 获取字节编码。
        /// </summary>
        public Encoding Encoding
        {
            get { return this.m_Encoding; }
        }

        /// <summary>
        /// 获取或设置附加到此附件的属性。
        /// </summary>
        /// <param name="name">name 属性，一个区分大小写的属性名。</param>
        /// <value>返回附加到此附件的属性。</value>
        public object this[string name]
        {
            get
            {
                // Null or empty names read as missing, and no table exists until the first
                // successful set, so a fresh attachment returns null for every name.
                if (name != null && name.Length > 0 &&
                    m_Props != null)
                {
                    return m_Props[name];
                }
                return (null);
            }
            set
            {
                // Null values and empty names are dropped silently, so setting a property to null
                // does not remove it and the earlier value stays.
                if (name != null && name.Length > 0 &&
                    value != null)
                {
                    if (m_Props == null)
                    {
                        // Created lazily and case-insensitive, so "Type" and "type" address the
                        // same entry.
                        m_Props = CollectionsUtil.CreateCaseInsensitiveHashtable();
                    }
                    m_Props[name] = value;
                }
            }
        }
        #region Serialization

        /// <summary>
        /// 从序列化流反序列化一个 ByteAttachment 类的新实例。
        /// </summary>
        protected ByteAttachment(SerializationInfo info, StreamingContext context)
        {
            // Keys must match those written by GetObjectData; reading order does not matter
            // because SerializationInfo looks values up by name.
            m_strName = info.GetString("Name");
            m_array = (byte[])info.GetValue("Array", typeof(byte[]));
            // Comes back null when the sender never set a property, matching the lazy creation in
            // the indexer.
            m_Props = (Hashtable)info.GetValue("Props", typeof(Hashtable));
            m_Encoding = (Encoding)info.GetValue("Encoding", typeof(Encoding));
        }

        #region ISerializable members
        /// <summary>
        /// 使用序列化对象所需的数据填充 SerializationInfo。
        /// </summary>
        /// <param name="info">填充了序列化对象所需的全部数据的 SerializationInfo。</param>
        /// <param name="context">此序列化的目标。</param>
        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Writes under the same four keys the protected constructor reads; renaming a key on
            // one side alone breaks deserialization.
            info.AddValue("Encoding", m_Encoding);
            info.AddValue("Name", m_strName);
            info.AddValue("Array", m_array);
            info.AddValue("Props", m_Props);
        }
        #endregion
        #endregion

        #region IDisposable members
        /// <summary>
        /// Finalize an instance of the <see cref="ByteAttachment"/> class
        /// </summary>
        ~ByteAttachment()
        {
            // Cleanup only nulls fields, so running it from the finalizer touches no other
            // objects.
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
            // There is no disposed flag, so repeated Dispose calls are harmless; afterwards Name,
            // Content and Encoding return null.
            m_array = null;
            m_Props = null;
            m_strName = null;
            m_Encoding = null;
        }
        #endregion
    }
}
