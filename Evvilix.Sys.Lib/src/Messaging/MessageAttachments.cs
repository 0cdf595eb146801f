/*
 * Holds a message's attachments in a list that can be read by position or by name and enumerated
 * in insertion order. Lookups for missing entries return null instead of throwing. Disposing
 * disposes each attachment and drops the list; serialization carries the list as one value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Evvilix.Sys.Lib.Messaging
{
    [Serializable]
    public class MessageAttachments : IMessageAttachments, ISerializable, IDisposable, IEnumerable
    {
        private List<IAttachment> m_attachments;
        private bool m_disposed = false;

        public MessageAttachments()
        {
            m_attachments = new List<IAttachment>(3);
        }

        #region IMessageAttachments Members

        public int AttachmentCount
        {
            get { return m_attachments.Count; }
        }
        public IAttachment this[int index]
        {
            get
            {
                // Any index below zero or past the end returns null; index 3 in a list of three
                // gives null.
                return index < 0 || index >= m_attachments.Count ? null : m_attachments[index];
            }
        }
        public IAttachment this[string name]
        {
            // Matches the name exactly, with case counting; with duplicate names the earliest
            // added attachment wins, and no match gives null.
            get { return m_attachments.FirstOrDefault(t => t.Name == name); }
        }
        /// <summary>
        /// Null attachments are ignored and any failure while adding is swallowed, so the call
        /// never throws.
        /// </summary>
        public void AddAttachment(IAttachment attachment)
        {
            if (attachment != null)
            {
                try
                {
                    m_attachments.Add(attachment);
                }
                catch
                {
                }
            }
        }

        #endregion
        ~MessageAttachments()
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
        /// The flag is set before the attachments are disposed, so a re-entrant call during
        /// disposal does nothing; null entries are skipped.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                m_disposed = true;
                if (disposing)
                {
                    foreach (IAttachment attachment in m_attachments)
                    {
                        if (attachment != null)
                            attachment.Dispose();
                    }
                    m_attachments = null;
                }
            }
        }

        #endregion

        #region ISerializable Members
        protected MessageAttachments(SerializationInfo info, StreamingContext context)
        {
            m_attachments = (List<IAttachment>) info.GetValue("Attachments", typeof (List<IAttachment>));
        }
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.SetType(typeof (MessageAttachments));
            info.AddValue("Attachments", m_attachments);
        }

        #endregion

        #region IEnumerable Members

        public IEnumerator GetEnumerator()
        {
            return m_attachments.GetEnumerator();
        }

        #endregion
    }
}
