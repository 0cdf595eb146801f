/*
 * Loads the base payment layer's client list from a file named under the configured directory and
 * exposes it through one lazily created, process-wide Config instance. ConfigSection holds a
 * ClientCollection keyed by each Client's Key, and its CloneClient copies a client under a new
 * name. The Encrypt override converts every client password with Utilities.Encrypt or
 * Utilities.Decrypt. Because each Client gets a fresh key when constructed, a clone is always a
 * separate entry rather than a replacement of the original.
 */
using System.Configuration;
using System.IO;

namespace Galbemex.Payment.Base
{
    public class Config : Payment.Config<ConfigSection>
    {
        private static readonly object syncLock = new object();

        private static Config m_instance;

        private Config(string config, string section) : base (config, section)
        {
        }

        /// <summary>
        /// Double-checked creation: the outer null test skips the lock once the instance exists,
        /// and the inner test stops a second waiting thread from building another instance.
        /// </summary>
        public static Config GetConfig()
        {
            if (null == m_instance)
            {
                lock (syncLock)
                {
                    if (null == m_instance)
                    {
                        // The ConfigurationDirectory setting is joined with "Base.config" and then
                        // with the application path; if that setting is a rooted path,
                        // Path.Combine keeps it and ignores the application path.
                        string config = Path.Combine(PaymentConfig.GetConfig().GetAppSetting("ConfigurationDirectory"), "Base.config");
                        m_instance = new Config(Path.Combine(Utilities.GetApplicationPath(), config), "BaseConfig");
                    }
                }
            }

            return m_instance;
        }

        protected override ConfigurationSection CreateNewSection()
        {
            return new ConfigSection();
        }

        /// <summary>
        /// When encrypt is true, every client's password is replaced by its Utilities.Encrypt
        /// result, otherwise by its Utilities.Decrypt result. Decrypt gives null when the text
        /// cannot be unprotected, so such a password becomes null.
        /// </summary>
        protected override void Encrypt(bool encrypt)
        {
            foreach (Client client in GetSection("BaseConfig").Clients)
            {
                client.Password = encrypt ? Utilities.Encrypt(client.Password) : Utilities.Decrypt(client.Password);
            }
        }
    }

    public class ConfigSection : System.Configuration.ConfigurationSection
    {
        [ConfigurationProperty("clients")]
        public ClientCollection Clients
        {
            get { return (ClientCollection)base["clients"]; }
            set { base["clients"] = value; }
        }

        /// <summary>
        /// The copy takes every setting except Key, which the new Client generates itself, so the
        /// clone is added next to the original. Removal happens only after the add, and only when
        /// deleteOldClient is set.
        /// </summary>
        public void CloneClient(string clientKey, string name, bool deleteOldClient)
        {
            Client oldClient = Clients[clientKey];
            Clients.Add(new Client
                            {
                                Disabled = oldClient.Disabled,
                                Disconnected = oldClient.Disconnected,
                                Role = oldClient.Role,
                                TestMode = oldClient.TestMode,
                                Trace = oldClient.Trace,
                                Psp = oldClient.Psp,
                                Password = oldClient.Password,
                                Name = name
                            });

            if (deleteOldClient)
            {
                Clients.Remove(clientKey);
            }
        }
    }

    [ConfigurationCollection(typeof(Client), CollectionType = ConfigurationElementCollectionType.AddRemoveClearMap)]
    public class ClientCollection : ElementCollection<Client>
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new Client();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((Client)element).Key;
        }
    }

    public class Client : ConfigurationElement
    {
        private const string DISABLED = "disabled";
        private const string DISCONNECTED = "disconnected";
        private const string KEY = "key";
        private const string NAME = "name";
        private const string PASSWORD = "password";
        private const string PSP = "psp";
        private const string ROLE = "role";
        private const string TESTMODE = "testmode";
        private const string TRACE = "trace";

        /// <summary>
        /// Each new element starts with a 32-digit hex GUID as its key; a key attribute read from
        /// the file takes its place.
        /// </summary>
        public Client()
        {
            Key = System.Guid.NewGuid().ToString("N");
        }

        [ConfigurationProperty(KEY, IsRequired = true, IsKey = true)]
        public string Key
        {
            get { return (string)base[KEY]; }
            set { base[KEY] = value; }
        }

        [ConfigurationProperty(PSP, IsRequired = true)]
        public string Psp
        {
            get { return (string)base[PSP]; }
            set { base[PSP] = value; }
        }

        [ConfigurationProperty(NAME, IsRequired = true)]
        public string Name
        {
            get { return (string)base[NAME]; }
            set { base[NAME] = value; }
        }

        [ConfigurationProperty(PASSWORD, IsRequired = true)]
        public string Password
        {
            get { return (string)base[PASSWORD]; }
            set { base[PASSWORD] = value; }
        }

        [ConfigurationProperty(ROLE)]
        public string Role
        {
            get { return (string)base[ROLE]; }
            set { base[ROLE] = value; }
        }

        /// <summary>
        /// The boolean flags carry no default, so a flag left out of the file reads as false.
        /// </summary>
        [ConfigurationProperty(DISABLED)]
        public bool Disabled
        {
            get { return (bool)base[DISABLED]; }
            set { base[DISABLED] = value; }
        }

        [ConfigurationProperty(TRACE)]
        public bool Trace
        {
            get { return (bool)base[TRACE]; }
            set { base[TRACE] = value; }
        }

        [ConfigurationProperty(TESTMODE)]
        public bool TestMode
        {
            get { return (bool)base[TESTMODE]; }
            set { base[TESTMODE] = value; }
        }

        [ConfigurationProperty(DISCONNECTED)]
        public bool Disconnected
        {
            get { return (bool)base[DISCONNECTED]; }
            set { base[DISCONNECTED] = value; }
        }
    }
}
