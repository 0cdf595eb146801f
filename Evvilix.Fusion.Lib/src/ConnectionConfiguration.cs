/*
 * Holds one named connection definition that is read and written by XmlSerializer, together with a
 * property collection and a list of child connections of the same type. Several setters normalise
 * text through Utilities.SetString and raise a dirty flag, which IsDirty merges with the property
 * collection's own flag. The plain password stays in memory and crosses the XML boundary only
 * through EncryptedPassword, which encrypts on read and decrypts on write, with the Adapter text
 * feeding both paths. Status is assigned from outside, reset across the whole child tree by
 * Invalidate and gathered across it by GetFailed.
 */
namespace Evvilix.Fusion.Lib
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Security.Cryptography;
    using System.Text;
    using System.Xml.Serialization;
    using Evvilix.Sys.Lib;
    using Evvilix.Sys.Lib.Convert;
    using Evvilix.Sys.Lib.Cryptography;
    using Evvilix.Sys.Lib.Log;
    using Evvilix.Sys.Lib.Utils;
    using Evvilix.Sys.Lib.Xml;

    /// <summary>
    /// Summary description for Connection.
    /// </summary>
    [Serializable]
    public class ConnectionConfiguration
    {
        /// <summary>
        /// Creates both collections up front, and the Props setter never stores null, so members
        /// that use m_props or m_subConnections need no null checks.
        /// </summary>
        public ConnectionConfiguration()
        {
            this.m_props = new PropertyCollection();
            this.m_subConnections = new List<ConnectionConfiguration>();
        }

        /// <summary>
        /// Chaining to the default constructor creates the collections before the setters run. All
        /// four setters raise the dirty flag, so a new instance reports IsDirty as true.
        /// </summary>
        public ConnectionConfiguration(string name, string type, string adapter, string logonid)
            : this()
        {
            this.Name = name;
            this.Type = type;
            this.Adapter = adapter;
            this.LogonId = logonid;
        }

        [XmlAttribute]
        public string Name
        {
            get { return this.m_strName;   }
            set { this.m_strName = Utilities.SetString(value); this.m_fDirty = true; }
        }

        [XmlAttribute]
        public string Type
        {
            get { return this.m_strType;   }
            set { this.m_strType = Utilities.SetString(value); this.m_fDirty = true; }
        }

        [XmlAttribute]
        public string Adapter
        {
            get { return this.m_strAdapter;  }
            set { this.m_strAdapter = Utilities.SetString(value); this.m_fDirty = true; }
        }

        [XmlAttribute]
        public string Server
        {
            get { return this.m_strServer;  }
            set { this.m_strServer = Utilities.SetString(value); this.m_fDirty = true; }
        }

        [XmlAttribute]
        public string Source
        {
            get { return this.m_strSource;  }
            set { this.m_strSource = Utilities.SetString(value); }
        }

        [XmlAttribute]
        public string Provider
        {
            get { return this.m_strProvider;  }
            set { this.m_strProvider = Utilities.SetString(value); }
        }

        [XmlAttribute]
        public string Company
        {
            get { return this.m_strCompany;  }
            set { this.m_strCompany = Utilities.SetString(value); }
        }

        [XmlAttribute]
        public string Owner
        {
            get { return this.m_strOwner;  }
            set { this.m_strOwner = Utilities.SetString(value); }
        }

        [XmlAttribute]
        public string LogonId
        {
            get { return this.m_strLogonId;  }
            set { this.m_strLogonId = Utilities.SetString(value); this.m_fDirty = true; }
        }

        /// <summary>
        /// The plain text is never serialized; it is persisted only through EncryptedPassword under
        /// the attribute name Password.
        /// </summary>
        [XmlIgnore]
        public string Password
        {
            get { return this.m_strPassword;  }
            set { this.m_strPassword = Utilities.SetString(value); this.m_fDirty = true; }
        }

        /// <summary>
        /// Reading encrypts the current Password and Base64-encodes it. Writing decrypts and stores
        /// the result through Password, which also marks the object dirty. Both directions read
        /// Adapter, so Adapter must already hold the same value that was used when the text was
        /// produced.
        /// </summary>
        [XmlAttribute("Password")]
        public string EncryptedPassword
        {
            get { return this._EncryptPassword(this.Password); }
            set { this.Password = this._DecryptPassword(value); }
        }

        [XmlAttribute]
        public bool IntegratedSecurity
        {
            get { return this.m_bIntegratedSecurity; }
            set { this.m_bIntegratedSecurity = value; this.m_fDirty = true; }
        }

        [XmlElement]
        public string Description
        {
            get { return this.m_strDescription;  }
            set { this.m_strDescription = Utilities.SetString(value); this.m_fDirty = true; }
        }

        [XmlArrayItem(typeof(Property), ElementName="Prop")]
        [XmlArray(ElementName="Props")]
        public PropertyCollection Props
        {
            get { return this.m_props; }
            set
            {
                // A null assignment empties the current collection instead of storing null, so the
                // getter never returns null.
                if (value == null)
                {
                    this.m_props.Clear();
                }
                else
                {
                    this.m_props = value;
                }
            }
        }

        [XmlArrayItem(ElementName="SubConnection")]
        public ConnectionConfiguration[] SubConnections
        {
            get
            {
                // An empty list is reported as null, and XmlSerializer writes no element for a
                // null array. Callers that enumerate this property must handle null even though
                // the internal list always exists.
                if (this.m_subConnections.Count == 0)
                {
                    return null;
                }

                return this.m_subConnections.ToArray();
            }

            set
            {
                // The passed elements are copied into the internal list, so later edits to the
                // caller's array are not seen. A null value simply empties the list, and every
                // assignment marks the object dirty.
                this.m_subConnections.Clear();
                if (value != null)
                {
                    this.m_subConnections.AddRange(value);
                }

                this.m_fDirty = true;
            }
        }

        [XmlIgnore]
        public int SubconnectionCount
        {
            get { return this.m_subConnections.Count; }
        }

        [XmlIgnore]
        public ConnectionStatus Status
        {
            get { return this.m_status; }
            set { this.m_status = value; }
        }

        [XmlIgnore]
        public string StatusMessage
        {
            get; set;
        }

        [XmlIgnore]
        public bool IsDirty
        {
            // True when either this object's own flag or the property collection's flag is set.
            // Child connections are not consulted. Setters that run during deserialization raise
            // the flag, so a freshly loaded instance reports dirty until this is set to false.
            get { return this.m_fDirty || this.m_props.IsDirty; }
            set
            {
                // Setting false clears both flags. Setting true raises only this object's own
                // flag.
                this.m_fDirty = value;
                if (!value)
                {
                    this.m_props.IsDirty = false;
                }
            }
        }

        public void AddProperty(Property prop)
        {
            // Any exception from Add is swallowed, and the dirty flag is raised only when Add
            // returns normally.
            try
            {
                this.m_props.Add(prop);
                this.m_fDirty = true;
            }
            catch
            {
            }
        }

        public Property GetProperty(int i)
        {
            // Any failure, such as an index outside the collection or an item that is not a
            // Property, yields null instead of an exception.
            try
            {
                Property prop = (Property)this.m_props[i];
                return prop;
            }
            catch
            {
            }

            return null;
        }

        public void AddSubconnection(ConnectionConfiguration subconnection)
        {
            // Rejects this instance itself and any entry already in the list. The class does not
            // override Equals, so IndexOf compares references, and two distinct objects with the
            // same Name can both be added.
            if ((subconnection != this) && (this.m_subConnections.IndexOf(subconnection) == -1))
            {
                this.m_subConnections.Add(subconnection);
                this.m_fDirty = true;
            }
        }

        public void SetSubconnection(ConnectionConfiguration subconnection)
        {
            // Replaces the first child whose Name matches by IsEqual, keeping its position. When
            // none matches, the object goes through AddSubconnection, so the self and duplicate
            // checks apply only on that path.
            for (int i = 0; i < this.m_subConnections.Count; i++)
            {
                ConnectionConfiguration sc = (ConnectionConfiguration)this.m_subConnections[i];
                if (sc.Name.IsEqual(subconnection.Name))
                {
                    this.m_subConnections[i] = subconnection;
                    this.m_fDirty = true;
                    return;
                }
            }

            this.AddSubconnection(subconnection);
        }

        /// <summary>
        /// Delete subconnection at index i
        /// </summary>
        public void DeleteSubconnection(int i)
        {
            if (i < 0 || i >= this.m_subConnections.Count)
            {
                return;
            }

            this.m_subConnections.RemoveAt(i);
            this.m_fDirty = true;
        }

        /// <summary>
        /// Delete the given subconnection
        /// </summary>
        public void DeleteSubconnection(ConnectionConfiguration subconnection)
        {
            try
            {
                // List.Remove returns false rather than throwing when the item is absent, so the
                // dirty flag is raised whether or not anything was removed.
                this.m_subConnections.Remove(subconnection);
                this.m_fDirty = true;
            }
            catch
            {
            }
        }

        public void DeleteSubconnection(string name)
        {
            // Only the first child with a matching name is removed, and the dirty flag stays
            // unchanged when none matches.
            for (int i = 0; i < this.m_subConnections.Count; i++)
            {
                ConnectionConfiguration sc = (ConnectionConfiguration)this.m_subConnections[i];
                if (sc.Name.IsEqual(name))
                {
                    this.m_subConnections.RemoveAt(i);
                    this.m_fDirty = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Clear subconnections
        /// </summary>
        public void ClearSubconnections()
        {
            this.m_subConnections.Clear();
            this.m_fDirty = true;
        }

        public ConnectionConfiguration GetSubconnection(int i)
        {
            // An index outside the list yields null instead of an exception.
            if (i < 0 || i >= this.m_subConnections.Count)
            {
                return null;
            }

            return (ConnectionConfiguration)this.m_subConnections[i];
        }

        public ConnectionConfiguration GetSubconnection(string name, string type)
        {
            // Only direct children are searched, and the first match in list order wins. For
            // example, ("Db", null) returns the first child named Db of any type, ("Db", "Sql")
            // requires both values to match, and (null, "Sql") matches on type alone. (null, null)
            // matches nothing and returns null.
            foreach (ConnectionConfiguration sc in this.m_subConnections)
            {
                if (name != null)
                {
                    if (!name.IsEqual(sc.Name))
                    {
                        continue;
                    }

                    if (type == null)
                    {
                        return sc;
                    }
                    else
                    {
                        if (!type.IsEqual(sc.Type))
                        {
                            continue;
                        }

                        return sc;
                    }
                }
                else
                {
                    if (type != null && type.IsEqual(sc.Type))
                    {
                        return sc;
                    }
                }
            }

            return null;
        }

        public void Invalidate()
        {
            // Resets this node and every descendant to NotProcessed, visiting depth first.
            this.m_status = ConnectionStatus.NotProcessed;
            foreach (ConnectionConfiguration sc in this.m_subConnections)
            {
                sc.Invalidate();
            }
        }

        public void GetFailed(IList failList)
        {
            // A null list does nothing, and the children are not visited either.
            if (failList != null)
            {
                // Only Connected and NotFound count as success. Any other status, including
                // NotProcessed, adds this node's name before its children's names, giving
                // pre-order.
                if ((this.m_status != ConnectionStatus.Connected) && (this.m_status != ConnectionStatus.NotFound))
                {
                    failList.Add(this.m_strName);
                }

                foreach (ConnectionConfiguration sc in this.m_subConnections)
                {
                    sc.GetFailed(failList);
                }
            }
        }

        private string _EncryptPassword(string password)
        {
            // A null password returns null, so no Password attribute is written. The Adapter bytes
            // serve as DPAPI entropy, and Encoding.UTF8.GetBytes throws ArgumentNullException when
            // Adapter is null. LocalMachine scope ties the ciphertext to this machine rather than
            // to a user account.
            if (password != null)
            {
                byte[] addData = Encoding.UTF8.GetBytes(this.Adapter);
                byte[] unEncryptedPasswordBytes = Encoding.UTF8.GetBytes(password);
                byte[] encryptedDataBytes = ProtectedData.Protect(unEncryptedPasswordBytes, addData, DataProtectionScope.LocalMachine);

                return System.Convert.ToBase64String(encryptedDataBytes);
            }

            return null;
        }

        private string _DecryptPassword(string encryptedPassword)
        {
            if (encryptedPassword != null)
            {
                // A value with this prefix is tried only through DPAPI. A failure there is logged,
                // and the method then falls through to return null.
                if (encryptedPassword.StartsWith("AQ"))
                {
                    // This is a machine-specific encrypted password
                    try
                    {
                        byte[] addData = Encoding.UTF8.GetBytes(this.Adapter);
                        byte[] encryptedDataBytes = System.Convert.FromBase64String(encryptedPassword);
                        byte[] decryptedPasswordBytes = ProtectedData.Unprotect(encryptedDataBytes, addData, DataProtectionScope.LocalMachine);
                        return Encoding.UTF8.GetString(decryptedPasswordBytes);
                    }
                    catch (Exception e)
                    {
                            Logging.Log(LogContent.Errors, "Unable to decrypt connection password for connection " + this.Name, e);
                    }
                }
                else
                {
                    // Mono's DPAPI (the encrypt path above, on Linux) writes no "AQ" header, so a
                    // value that DPAPI accepts is taken as DPAPI before the RijndaelEnhanced path.
                    try
                    {
                        // Values without the prefix are tried through DPAPI first. Only a
                        // CryptographicException or a FormatException moves on to the Rijndael
                        // path below, and any other exception propagates.
                        byte[] decryptedPasswordBytes = ProtectedData.Unprotect(System.Convert.FromBase64String(encryptedPassword), Encoding.UTF8.GetBytes(this.Adapter), DataProtectionScope.LocalMachine);
                        return Encoding.UTF8.GetString(decryptedPasswordBytes);
                    }
                    catch (CryptographicException)
                    {
                    }
                    catch (FormatException)
                    {
                    }
                    // The key phrase is the ASCII prefix text, then the adapter name, then the
                    // ASCII suffix text, so the Adapter value must match the one used when the
                    // text was encrypted. Any exception from Decrypt propagates to the
                    // EncryptedPassword setter's caller.
                    using (RijndaelEnhanced rijndael = new RijndaelEnhanced(Encoding.ASCII.GetString(ConnectionConfiguration.s_keyPrefix) + this.Adapter + Encoding.ASCII.GetString(ConnectionConfiguration.s_keySuffix), -1, -1, -1, DigestAlgorithm.SHA1, null, 3))
                    {
                        return rijndael.Decrypt(encryptedPassword);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The list instance is never replaced; the SubConnections setter refills it in place.
        /// </summary>
        private readonly List<ConnectionConfiguration> m_subConnections;

        private PropertyCollection m_props;
        private ConnectionStatus m_status;
        private bool m_bIntegratedSecurity;
        /// <summary>
        /// Covers only this object's own fields. The property collection keeps a separate flag, and
        /// IsDirty combines the two.
        /// </summary>
        private bool m_fDirty;
        private string m_strAdapter;
        private string m_strCompany;
        private string m_strDescription;
        private string m_strLogonId;
        private string m_strName;
        private string m_strOwner;
        private string m_strPassword;
        private string m_strProvider;
        private string m_strServer;
        private string m_strSource;
        private string m_strType;

        /// <summary>
        /// Both arrays are turned into ASCII text and placed around the adapter name to form the
        /// Rijndael key phrase.
        /// </summary>
        private static readonly byte[] s_keyPrefix = new byte[] { 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30 };
        private static readonly byte[] s_keySuffix = new byte[] { 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30 };
    }
}
