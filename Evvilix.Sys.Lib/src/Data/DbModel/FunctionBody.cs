using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.Sys.Lib.Data.DbModel
{
    /// <summary>
    ///     The class is used to describe a function body.
    /// </summary>
    public class FunctionBody
    {
        private string m_strAttachment;
        private string m_strBody;
        private string m_strProvider;
        
        /// <summary>
        ///     Initialize a new instance of the FunctionBody class.
        /// </summary>
        public FunctionBody()
        {
            
        }
        
        /// <summary>
        ///     Initialize a new instance of the FunctionBody class.
        /// </summary>
        /// <param name="provider">The database provider impact.</param>
        public FunctionBody(string provider)
        {
            // The constructor stores the provider as given, bypassing the setter's trim, so " x "
            // stays untrimmed unless it is set again later.
            this.m_strProvider = provider;
        }
        
        /// <summary>
        ///     Gets or sets the function body.
        /// </summary>
        [XmlText]
        public string Body
        {
            get
            {
                return this.m_strBody;
            }
            
            set
            {
                if (value != null)
                {
                    this.m_strBody = value.Trim();
                    if (this.m_strBody.Length == 0)
                    {
                        this.m_strBody = null;
                    }
                }
                else
                {
                    this.m_strBody = null;
                }
            }
        }
        
        /// <summary>
        ///     Gets or sets the path of the attachment file that save function body.
        /// </summary>
        [XmlAttribute]
        public string Attachment
        {
            get
            {
                return this.m_strAttachment;
            }
            
            set
            {
                if (value != null)
                {
                    this.m_strAttachment = value.Trim();
                    if (this.m_strAttachment.Length == 0)
                    {
                        this.m_strAttachment = null;
                    }
                }
                else
                {
                    this.m_strAttachment = null;
                }
            }
        }
        
        /// <summary>
        ///     Gets or sets the database provider impact.
        /// </summary>
        [XmlAttribute]
        public string Provider
        {
            get
            {
                return this.m_strProvider;
            }
            
            set
            {
                if (value != null)
                {
                    this.m_strProvider = value.Trim();
                    if (this.m_strProvider.Length == 0)
                    {
                        this.m_strProvider = null;
                    }
                }
                else
                {
                    this.m_strProvider = null;
                }
            }
        }
        
        /// <summary>
        ///     Gets the content of body.
        /// </summary>
        /// <param name="modelPath">The model path.</param>
        /// <returns>The content of body</returns>
        public string GetBodyContent(string modelPath)
        {
            if (this.m_strBody != null)
            {
                return this.m_strBody;
            }
            
            string  bodyPath = FileUtil.JoinPath(modelPath, this.m_strAttachment);
            // The true argument makes StreamReader detect the encoding from the byte order mark. A
            // missing file throws instead of returning null.
            using (var sr = new StreamReader(bodyPath, true))
            {
                return sr.ReadToEnd();
            }
        }

        /// <summary>
        ///     Determines whether the specified provider is equal to the current Provider.
        /// </summary>
        /// <param name="provider">The provider to compare with the current FunctionBody.</param>
        public bool IsEqualProvider(string provider)
        {
            if (string.Compare(this.m_strProvider, provider, true,CultureInfo.InvariantCulture) == 0)
            {
                return true;
            }
            
            return false;
        }
    }
}
