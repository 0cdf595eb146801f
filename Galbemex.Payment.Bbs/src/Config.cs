using System.Configuration;

namespace Galbemex.Payment.Bbs
{
    /// <summary>
    /// Singleton configuration for the Bbs plug-in, holding one ConfigSection per client, read
    /// from Bbs.config in the configured directory.
    /// </summary>
    public class Config : Config<ConfigSection>
    {
        private static Config m_instance;
        private Config(string config) : base(config) { }

        static readonly object SyncLock = new object();

        #region Methods
        public static Config GetConfig()
        {
            if (null == m_instance)
                lock (SyncLock)
                    if (null == m_instance)
                    {
                        var name = System.IO.Path.Combine(PaymentConfig.GetConfig().GetAppSetting("ConfigurationDirectory"), "Bbs.config");
                        m_instance = new Config(System.IO.Path.Combine(Base.Utilities.GetApplicationPath(), name));
                    }

            return m_instance;
        }

        protected override ConfigurationSection CreateNewSection()
        {
            return new ConfigSection();
        }

        /// <summary>
        /// Copies the follow-up URL, password and every merchant from the old section into a newly
        /// added section.
        /// </summary>
        protected override ConfigurationSection CloneSection(string oldName, string newName)
        {
            var oldSection = GetConfig().GetSection(oldName);
            var newSection = GetConfig().AddSection(newName);

            newSection.FollowupUrl.Value = oldSection.FollowupUrl.Value;
            newSection.Password.Value = oldSection.Password.Value;

            foreach (Merchant oldMerchant in oldSection.Merchants)
            {
                var newMerchant = new Merchant();
                newMerchant.Disabled = oldMerchant.Disabled;
                newMerchant.Id = oldMerchant.Id;
                newMerchant.Currency = oldMerchant.Currency;
                newSection.Merchants.Add(newMerchant);
            }

            return newSection;
        }

        /// <summary>
        /// Encrypts or decrypts the password and every merchant id in place, in each section that
        /// is a ConfigSection.
        /// </summary>
        protected override void Encrypt(bool encrypt)
        {
            foreach (var cs in GetSections())
            {
                if (cs is ConfigSection)
                {
                    ConfigSection section = (ConfigSection)cs;

                    section.Password.Value = encrypt ? Base.Utilities.Encrypt(section.Password.Value) : Base.Utilities.Decrypt(section.Password.Value);
                    foreach (Merchant merchant in section.Merchants)
                        merchant.Id = encrypt ? Base.Utilities.Encrypt(merchant.Id) : Base.Utilities.Decrypt(merchant.Id);
                }
            }
        }
        #endregion
    }
}
