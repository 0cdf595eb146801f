/*
 * Adds to the common provider section the three values every Posten command needs: the response
 * URL sent in requests, the secret word appended to every MAC, and the API version; each must be
 * present in the config file.
 */
using System.Configuration;

namespace Galbemex.Payment.Posten
{
    public class ConfigSection : PspConfigSection
    {    
        #region Constants
        private const string RESPONSEURL = "responseUrl";
        private const string SECRETWORD = "secretWord";
        private const string APIVERSION = "apiVersion";
        #endregion

        /// <summary>
        /// Merchant response url
        /// </summary>
        [ConfigurationProperty(RESPONSEURL, IsRequired = true)]
        public Element ResponseUrl
        {
            // Stored in the base configuration dictionary under the element name; the setter
            // replaces the whole element.
            get { return (Element)this[RESPONSEURL];}
            set { this[RESPONSEURL] = value; }
        }
    
        /// <summary>
        /// The secret word
        /// </summary>
        [ConfigurationProperty(SECRETWORD, IsRequired = true)]
        public Element SecretWord
        {
            get { return (Element)this[SECRETWORD]; }
            set { this[SECRETWORD] = value; }
        }

        /// <summary>
        /// Posten API version.
        /// </summary>
        [ConfigurationProperty(APIVERSION, IsRequired = true)]
        public Element ApiVersion
        {
            get { return (Element)this[APIVERSION]; }
            set { this[APIVERSION] = value; }
        }
    }
}
