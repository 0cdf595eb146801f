using System.Configuration;

namespace Galbemex.Payment.Bbs
{
    /// <summary>
    /// Per-client settings for Bbs (Netaxept): the followup URL, debug reply and merchants of
    /// PspConfigSection plus the merchant password sent as the service token.
    /// </summary>
    public class ConfigSection : PspConfigSection
    {
        #region Constants
        private const string PASSWORD = "password";
        #endregion

        /// <summary>
        /// The merchant password (Netaxept token)
        /// </summary>
        [ConfigurationProperty(PASSWORD, IsRequired = true)]
        public Element Password
        {
            get { return (Element)this[PASSWORD]; }
            set { this[PASSWORD] = value; }
        }
    }
}
