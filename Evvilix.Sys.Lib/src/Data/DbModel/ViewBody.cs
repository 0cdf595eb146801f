/*
 * Holds one provider's SQL for a view, either inline as the element text or as the name of an
 * attachment file, and supplies that SQL on request. Provider matching ignores case, and View
 * relies on it to pick bodies and reject duplicates.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Globalization;
using Evvilix.Sys.Lib.Utils;


namespace Evvilix.Sys.Lib.Data.DbModel
{
    /// <summary>
    /// 视图定义
    /// </summary>
    public class ViewBody
    {
        #region Fields 
        private string m_strAttachment;

        private string m_strBody;
        private string m_strProvider;

        #endregion Fields 

        #region Constructors 
        public ViewBody() {}

        public ViewBody(string provider)
        {
            this.m_strProvider = provider;
        }
        #endregion Constructors 
        #region Properties
        /// <summary>
        /// 视图语句
        /// </summary>
        [XmlText]
        public string Body
        {
            get { return m_strBody; }
            set
            {
                // Trimming with blank-to-null matters because GetBodyContent treats a null Body as
                // the signal to read the attachment instead.
                if (value != null)
                {
                    this.m_strBody = value.Trim();
                    if (m_strBody.Length == 0)
                        this.m_strBody = null;
                }
                else
                    this.m_strBody = null;
            }
        }

        /// <summary>
        /// 附件语句
        /// </summary>
        [XmlAttribute]
        public string Attachment
        {
            get { return m_strAttachment; }
            set
            {
                if (value != null)
                {
                    this.m_strAttachment = value.Trim();
                    if (m_strAttachment.Length == 0)
                        this.m_strAttachment = null;
                }
                else
                    this.m_strAttachment = null;
            }
        }

        /// <summary>
        /// 提供者
        /// </summary>
        [XmlAttribute]
        public string Provider
        {
            get
            {
                return m_strProvider;
            }
            set
            {
                // Blank providers become null, so a body with Provider=" " matches requests for no
                // provider.
                if (value != null)
                {
                    this.m_strProvider = value.Trim();
                    if (m_strProvider.Length == 0)
                        m_strProvider = null;
                }
                else
                    m_strProvider = null;
            }
        }
        #endregion Properties

        #region Methods 
        public string GetBodyContent(string modelPath)
        {
            string ret;
            // Inline text wins. Only when Body is null is the attachment, resolved against
            // modelPath, read whole, with the encoding detected from a byte order mark; I/O errors
            // reach the caller.
            if (m_strBody == null)
            {
                string sFile = FileUtil.JoinPath(modelPath, m_strAttachment);

                using (StreamReader reader = new StreamReader(sFile, true))
                {
                    ret = reader.ReadToEnd();
                }

            }
            else
            {
                ret = m_strBody;
            }
            return ret;
        }

        public bool IsEqualProvider(string provider)
        {
            // Compares ignoring case with the invariant culture, and a null Provider matches only
            // a null argument, so "ORACLE" equals "oracle" but null does not equal "Oracle".
            if (string.Compare(m_strProvider, provider, true, CultureInfo.InvariantCulture) == 0)
                return true;
            return false;
        }
        #endregion Methods 
    }//class end
}//namespace end
