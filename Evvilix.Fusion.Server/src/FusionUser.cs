/*
 * Keeps one server user's account record: identity strings, a salted password hash, a list of
 * named connection configurations, a list of named scheduled tasks and a case-insensitive bag of
 * extra values. The public properties carry XmlAttribute and XmlArrayItem markings so the record
 * can be written to and read from XML. The internal methods give the server add, replace, look-up
 * and delete by name or by index over the two lists. Nearly every change sets a dirty flag, which
 * the owner reads and resets through IsDirty. Passwords are hashed together with the current user
 * id, so the id must be set before SetPassword and ValidatePassword are used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Runtime.InteropServices;

using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Utils;
using Evvilix.Sys.Lib.Cryptography;

namespace Evvilix.Fusion.Server
{

    [Guid("29B4D4A0-D148-4f3f-B720-55D9BA437E39")]
    public class FusionUser : IFusionUser, IDisposable
    {
        public FusionUser ()
        {
            // A new user starts dirty, so it counts as changed until IsDirty is reset.
            m_dirty = true;
            m_scheduledTasks = new List<ScheduledTask>();
            m_connections = new List<ConnectionConfiguration>();
            // Property names are compared ignoring case, so "Theme" and "theme" address the same
            // entry.
            m_properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Copies only id, full name, email and roles; the password, home path, connections, tasks
        /// and properties start empty.
        /// </summary>
        internal FusionUser (FusionUser user) : this ()
        {
            m_userId = user.UserId;
            m_fullName = user.Fullname;
            m_email = user.Email;
            m_roles = user.Roles;
        }
        #region IFusionUser Members

        [XmlAttribute]
        public string UserId
        {
            get { return m_userId; }
            set { m_userId = Utilities.SetString(value); m_dirty = true; }
        }
        [XmlAttribute]
        public string Password
        {
            get { return m_password; }
            set { m_password = value; m_dirty = true; }
        }
        [XmlAttribute]
        public string Fullname
        {
            get { return m_fullName; }
            set { m_fullName = Utilities.SetString(value); m_dirty = true; }
        }
        [XmlAttribute]
        public string Email
        {
            get { return m_email; }
            set { m_email = Utilities.SetString(value); m_dirty = true; }
        }
        [XmlAttribute]
        public string Roles
        {
            get { return m_roles; }
            set { m_roles = Utilities.SetString(value); m_dirty = true; }
        }
        [XmlAttribute]
        public string Homepath
        {
            get { return m_homePath; }
            set { m_homePath = Utilities.SetString(value); }
        }
        [XmlArrayItem(ElementName="Connection")]
        public ConnectionConfiguration[] Connections
        {
            // Returns null rather than an empty array when there are no connections. Each call
            // returns a new array, so editing the array does not change the list, though its
            // elements are the same objects.
            get { return m_connections.Count == 0 ? null : m_connections.ToArray(); }
            // Setting replaces the whole list, and null leaves it empty. Names are not checked for
            // duplicates here, unlike in AddConnection.
            set { m_connections.Clear(); if (value != null) m_connections.AddRange(value); m_dirty = true; }
        }
        [XmlArrayItem(ElementName = "ScheduledTask")]
        public ScheduledTask[] ScheduledTasks
        {
            get { return m_scheduledTasks.Count == 0 ? null : m_scheduledTasks.ToArray(); }
            set { m_scheduledTasks.Clear(); if (value != null) m_scheduledTasks.AddRange(value); m_dirty = true; }
        }
        [XmlIgnore]
        public int ConnectionCount { get { return m_connections.Count; } }
        [XmlIgnore]
        public int ScheduledTaskCount { get { return m_scheduledTasks.Count; } }
        [XmlIgnore]
        internal bool IsDirty { get { return m_dirty; } set { m_dirty = value; } }
        [XmlIgnore]
        public object this[string name]
        {
            get
            {
                // A null name or an unknown key yields null.
                object value = null;
                if (name != null)
                    m_properties.TryGetValue(name, out value);
                return value;
            }
            set
            {
                if (name == null)
                    return;
                // Assigning null removes the entry, so stored values are never null and reading a
                // removed name gives null, as for a missing one.
                if (value != null)
                    m_properties[name] = value;
                else if (m_properties.ContainsKey(name))
                    m_properties.Remove(name);
            }
        }

        #endregion

        #region internal methods
        internal bool AddConnection (ConnectionConfiguration connection)
        {
            // Rejects null and any connection whose name already exists; returns whether it was
            // added.
            if (connection != null && GetConnection(connection.Name) == null)
            { m_connections.Add (connection); m_dirty = true; return true; }
            return false;
        }
        internal bool SetConnection (string parent, ConnectionConfiguration connection)
        {
            // With a parent name, the connection becomes a subconnection of that top-level entry;
            // an unknown parent returns false and changes nothing.
            if (!string.IsNullOrEmpty(parent)) // get parent connection and place there the passed connection
            {
                var pc = GetConnection(parent);
                if (pc != null)
                {
                    pc.SetSubconnection(connection);
                    m_dirty = true;
                    return true;
                }
            }
            else
            {
                for (int i = 0; i < m_connections.Count; i++)
                {
                    var cc = m_connections[i];
                    if (cc.Name.IsEqual(connection.Name))
                    {
                        // Replaces in place so the entry keeps its position in the list.
                        m_connections[i] = connection;
                        m_dirty = true;
                        return true;
                    }
                }
                // No same-named entry exists, so the connection is appended.
                return AddConnection (connection);
            }
            return false;
        }

        internal void DeleteConnection(string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                var conn = GetConnection(name);
                if (conn != null)
                { m_connections.Remove(conn); m_dirty = true; }
            }
        }
        internal void DeleteConnection(int i)
        {
            if (i >= 0 && i < m_connections.Count)
            { m_connections.RemoveAt(i); m_dirty = true; }
        }
        internal void ClearConnections ()
        {
            m_connections.Clear();
            m_dirty = true;
        }
        internal ConnectionConfiguration GetConnection(string name)
        {
            // Returns the first match; null or empty names never match.
            return string.IsNullOrEmpty(name) ? null : m_connections.FirstOrDefault(con => con.Name.IsEqual(name));
        }
        internal ConnectionConfiguration GetConnection(string name, string type, string adapterName)
        {
            if (!string.IsNullOrEmpty(adapterName))
            {
                foreach (var con in m_connections)
                {
                    // The adapter name "Fusion" matches connections of any adapter. Within that
                    // filter, a given name must match and, when a type is given, so must the type;
                    // with a null name, the first entry of the given type is returned. Example:
                    // name null, type "X", adapter "Fusion" returns the first connection of type
                    // "X" whatever its adapter. With both name and type null, nothing is returned.
                    if (adapterName == "Fusion" || con.Adapter.IsEqual(adapterName))
                    {
                        if (name != null)
                        {
                            if (!con.Name.IsEqual(name)) continue;
                            if (type != null)
                            {
                                if (!con.Type.IsEqual(type)) continue;
                                return con;
                            }
                            else return con;
                        }
                        else if (type != null && con.Type.IsEqual(type))
                            return con;
                    }
                }
            }
            return null;
        }
        internal ConnectionConfiguration GetConnection(int i)
        {
            // Out-of-range indexes give null instead of throwing.
            return i >= 0 && i < m_connections.Count ? m_connections[i] : null;
        }

        internal void AddScheduledTask(ScheduledTask task)
        {
            // A task whose name already exists is ignored without notice.
            if (GetScheduledTask(task.Name) == null)
            {
                m_scheduledTasks.Add(task);
                m_dirty = true;
            }
        }
        internal ScheduledTask GetScheduledTask(string name)
        {
            return m_scheduledTasks.FirstOrDefault(t => name.IsEqual(t.Name));
        }
        internal void SetScheduledTask(ScheduledTask task)
        {
            for (int i = 0; i < m_scheduledTasks.Count; i++)
            {
                var ct = m_scheduledTasks[i];
                // Replaces a same-named task at its index; otherwise the task is appended at the
                // end.
                if (task.Name.IsEqual(ct.Name))
                { m_scheduledTasks[i] = task; m_dirty = true; return; }
            }
            m_scheduledTasks.Add(task); m_dirty = true;
        }
        internal ScheduledTask GetScheduledTask(int i)
        {
            return i >= 0 && i < m_scheduledTasks.Count ? m_scheduledTasks[i] : null;
        }
        internal void DeleteScheduledTask(int i)
        {
            if (i >= 0 && i < m_scheduledTasks.Count)
            { m_scheduledTasks.RemoveAt(i); m_dirty = true; }
        }
        internal void DeleteScheduledTask(string name)
        {
            var task = GetScheduledTask(name);
            if (task != null)
            { m_scheduledTasks.Remove(task); m_dirty = true; }
        }
        #endregion

        #region Validation and Password
        internal void SetPassword (string password)
        {
            // Null counts as the empty password.
            if (password == null) password = "";
            // The user id is appended before hashing, so for id "ann" and password "pw" the hashed
            // text is "pwann". Changing UserId afterwards makes that hash fail validation until
            // the password is set again.
            m_password = Crypto.GeneratePasswordHash(password + m_userId); m_dirty = true;
        }
        internal bool ValidatePassword (string password)
        {
            // If the id, the input or the stored hash is null, the check passes only when both the
            // input and the stored password are null or empty, so an account with no password
            // accepts an empty login.
            if (m_userId != null && password != null && m_password != null)
            {
                // Stored values that Crypto.IsBCryptHash recognizes are checked with the default
                // VerifyHash; any other stored value is checked as a SHA1 digest of the same
                // password-plus-id text.
                if (Crypto.IsBCryptHash(m_password) ? Crypto.VerifyHash(password + m_userId, m_password) : Crypto.VerifyHash (password + m_userId, DigestAlgorithm.SHA1, m_password))
                    return true;
            }
            else if (string.IsNullOrEmpty(password) && string.IsNullOrEmpty(m_password))
                return true;
                return false;
        }
        #endregion

        #region Internal State & Props   ===============
        internal void Invalidate()
        {
            // Only the property bag is cleared; identity, password, connections and tasks stay,
            // and the dirty flag is not touched.
            m_properties.Clear();
        }
        #endregion

        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
            // An explicit Dispose stops the finalizer from running the same cleanup again.
            GC.SuppressFinalize(this);
        }
        ~FusionUser()
        {
            Dispose(false);
        }
        #endregion

        #region Private Dispose Method
        private void Dispose(bool disposing)
        {
            // The flag makes cleanup run once; both the explicit and the finalizer paths release
            // the same three collections whatever the value of disposing.
            if (!m_disposed)
            {
                Utilities.DisposeObject(m_properties);
                Utilities.DisposeObject(m_scheduledTasks);
                Utilities.DisposeObject(m_connections);
                m_disposed = true;
            }
        }
        #endregion

        #region Data Members
        private string m_roles;
        private string m_email;
        private string m_userId;
        private string m_password;
        private string m_fullName;
        private string m_homePath;
        /// <summary>
        /// m_disposed is set only by Dispose(bool).
        /// </summary>
        private bool m_dirty, m_disposed;
        private readonly Dictionary<string,object> m_properties;
        private readonly List<ScheduledTask> m_scheduledTasks;
        private readonly List<ConnectionConfiguration> m_connections;
        #endregion
    }
}
