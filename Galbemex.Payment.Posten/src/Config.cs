/*
 * Loads the provider's config file once per process and hands out its per-client sections. The
 * file path combines the application path, the ConfigurationDirectory app setting and
 * Posten.config. The overrides create empty sections, copy a section under a new name, and encrypt
 * or decrypt the stored secrets in place.
 */
using System.Configuration;

namespace Galbemex.Payment.Posten
{
    public class Config : Config<ConfigSection>
    {
        private static Config m_instance;
        private Config(string config) : base(config) { }

        static readonly object SyncLock = new object();

        #region Methods
        public static Config GetConfig()
        {
            // Double-checked locking: the second null test inside the lock keeps two threads that
            // both saw null from building two instances.
            if (null == m_instance)
                lock (SyncLock)
                    if (null == m_instance)
                    {
                        // Path.Combine returns the second path alone when it is rooted, so an
                        // absolute directory setting replaces the application path.
                        var name = System.IO.Path.Combine(PaymentConfig.GetConfig().GetAppSetting("ConfigurationDirectory"), "Posten.config");
                        m_instance = new Config(System.IO.Path.Combine(Base.Utilities.GetApplicationPath(), name));
                    }

            return m_instance;
        }

        protected override ConfigurationSection CreateNewSection()
        {
            return new ConfigSection();
        }

        protected override ConfigurationSection CloneSection(string oldName, string newName)
        {
            // Copies the four scalar values, then each merchant's Disabled, Id and Currency, into
            // a newly added section named newName.
            var oldSection = GetConfig().GetSection(oldName);
            var newSection = GetConfig().AddSection(newName);

            newSection.FollowupUrl.Value = oldSection.FollowupUrl.Value;
            newSection.ResponseUrl.Value = oldSection.ResponseUrl.Value;
            newSection.SecretWord.Value = oldSection.SecretWord.Value;
            newSection.ApiVersion.Value = oldSection.ApiVersion.Value;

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

        protected override void Encrypt(bool encrypt)
        {
            foreach (var cs in GetSections())
            {
                // Only sections of this provider's type are changed; the secret word and every
                // merchant id are transformed in the direction that encrypt selects.
                if (cs is ConfigSection)
                {
                    ConfigSection section = (ConfigSection)cs;

                    section.SecretWord.Value = encrypt ? Base.Utilities.Encrypt(section.SecretWord.Value) : Base.Utilities.Decrypt(section.SecretWord.Value);
                    foreach (Merchant merchant in section.Merchants)
                        merchant.Id = encrypt ? Base.Utilities.Encrypt(merchant.Id) : Base.Utilities.Decrypt(merchant.Id);
                }
            }
        }
        #endregion
    }
}
