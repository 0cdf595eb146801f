/*
 * Holds connection settings that serialize as XML attributes: the server, user name, stored
 * password, encryption and formatter choices. Server and user name are trimmed, and blank values
 * become null. Password holds base64 text produced by Windows data protection at machine scope,
 * and PlainTextPassword encrypts on set and decrypts on get, with the user name as entropy. So
 * User must be set first and left unchanged; otherwise the stored password cannot be read back.
 */
using System;
using System.Xml;
using System.Xml.Serialization;


using System.Text;
using System.Security.Cryptography;
using Evvilix.Sys.Lib.Messaging;

namespace Evvilix.eShop.Lib.Configuration
{
    public class FusionConnectionConfig
    {
        /// <summary>
        /// Null means unset; FusionServer then reads as "localhost".
        /// </summary>
        private string m_strFusionServer;
        private string m_strUser;

        /// <summary>
        /// Defaults for a new instance; attributes read from XML replace them.
        /// </summary>
        public FusionConnectionConfig()
        {
            Encryption = ConnectionEncryption.None;
            Formatter = ConnectionFormatter.Binary;
        }

        [XmlAttribute]
        public string FusionServer
        {
            get
            {
                return m_strFusionServer ?? "localhost";
            }
            set
            {
                // Trims the value, and an empty or all-blank result is kept as null, so "  " reads
                // back as "localhost".
                if (value != null)
                {
                    m_strFusionServer = value.Trim();
                    if (m_strFusionServer.Length == 0)
                    {
                        m_strFusionServer = null;
                    }
                }
                else
                {
                    m_strFusionServer = null;
                }
            }
        }

        [XmlAttribute]
        public string User
        {
            get
            {
                return m_strUser;
            }
            set
            {
                // Same trimming as the server, but an unset user stays null rather than getting a
                // default.
                if (value != null)
                {
                    m_strUser = value.Trim();
                    if (m_strUser.Length == 0)
                    {
                        m_strUser = null;
                    }
                }
                else
                {
                    m_strUser = null;
                }
            }
        }

        /// <summary>
        /// Holds the base64 of the protected bytes, not the password itself; set PlainTextPassword
        /// to fill it.
        /// </summary>
        [XmlAttribute]
        public string Password
        {
            get;
            set;
        }

        [XmlAttribute]
        public ConnectionEncryption Encryption
        {
            get;
            set;
        }

        [XmlAttribute]
        public ConnectionFormatter Formatter
        {
            get;
            set;
        }


        [XmlIgnore]
        public string PlainTextPassword
        {
            get
            {
                // A null user makes the encoding call throw. Decrypting only works on the machine
                // that encrypted, and with the same user name, because both the machine scope and
                // the entropy must match. Otherwise Unprotect throws.
                byte[] entropy = Encoding.UTF8.GetBytes(this.m_strUser);
                byte[] usermodified = Convert.FromBase64String(this.Password);
                byte[] originalmodified = ProtectedData.Unprotect(usermodified, entropy, DataProtectionScope.LocalMachine);
                return Encoding.UTF8.GetString(originalmodified);
            }
            set
            {
                // A null password is stored as the encrypted empty string, so reading it back
                // gives "" rather than null.
                if (value == null)
                {
                    value = "";
                }

                byte[] entropy = Encoding.UTF8.GetBytes(this.m_strUser);
                byte[] modified = Encoding.UTF8.GetBytes(value);
                byte[] usermodified = ProtectedData.Protect(modified, entropy, DataProtectionScope.LocalMachine);
                // Every set encrypts again and overwrites the stored password.
                this.Password = System.Convert.ToBase64String(usermodified);
            }
        }
    }
}
