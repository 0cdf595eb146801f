/*
 * Keeps the list of FusionUser accounts and saves it to, and loads it from, an XML config file
 * through ConfigFile. Lookups match user ids without regard to case. The list's own dirty flag and
 * each user's flag together decide whether a save is needed, and both are cleared only after a
 * successful save or a fresh load. When no file can be read, two default accounts with empty
 * passwords are created, and the file is written out if it did not exist.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using Evvilix.Fusion.Lib;

using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Xml;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Cryptography;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.Fusion.Server
{
    /// <summary>
    /// Result of AddUser; only None and Exists are returned in this class.
    /// </summary>
    public enum UserError
    {
        None,
        Exists,
        MissingUserId
    }
    

    [Guid ("F0DCC670-CE9C-4804-92B3-80CC92F7A042")]
    public class UserAdmin : IDisposable
    {
        public UserAdmin ()
        {
            m_users = new List<FusionUser>();
        }

        /// <summary>
        /// The getter returns a copy, so the serializer sees a snapshot. The setter replaces the
        /// whole list; null leaves it empty with capacity 8.
        /// </summary>
        [XmlElement(ElementName="User")]
        public FusionUser[] Users
        {
            get { return m_users.ToArray(); }
            set
            {
                m_users.Clear();
                if (value != null)
                {
                    if (value.Length > m_users.Capacity)
                        m_users.Capacity = value.Length;
                    m_users.AddRange (value);
                }
                else
                    m_users.Capacity = 8;
                m_dirty = true;
            }
        }
        /// <summary>
        /// The setter replaces the user with a matching id in place, or appends the value if none
        /// matches, and it does not check the value's own UserId.
        /// </summary>
        [XmlIgnore]
        public FusionUser this[string userId]
        {
            get { return m_users.FirstOrDefault(usr => string.Equals(usr.UserId, userId, StringComparison.OrdinalIgnoreCase)); }
            set
            {
                for (int i = 0; i < m_users.Count; i++)
                {
                    var u = m_users[i];
                    if (u.UserId.IsEqual(userId))
                    { m_users[i] = value; m_dirty = true; return; }
                }
                m_users.Add (value); m_dirty = true;
            }
        }
        [XmlIgnore]
        public bool IsDirty { get { return m_dirty; } set { m_dirty = value; } }
        [XmlIgnore]
        public int UserCount {
            get { return m_users.Count; }
        }
        /// <summary>
        /// Refuses a second user with the same id, compared case-insensitively, and leaves the list
        /// unchanged.
        /// </summary>
        internal UserError AddUser (FusionUser user)
        {
            if (this[user.UserId] != null)
                return UserError.Exists;
            m_users.Add (user);
            m_dirty = true;
            return UserError.None;
        }

        internal void DeleteUser (string userId)
        {
            for (int i = 0; i< m_users.Count; i++)
            {
                var u = m_users[i];
                if (u.UserId.IsEqual(userId))
                { m_users.RemoveAt (i); m_dirty = true; return; }
            }
        }

        /// <summary>
        /// Returns null both for an unknown id and for a wrong password, so callers cannot tell the
        /// two apart.
        /// </summary>
        internal FusionUser GetUser (string userId, string password)
        {
            return m_users.FirstOrDefault(usr => string.Equals(usr.UserId, userId, StringComparison.OrdinalIgnoreCase) && usr.ValidatePassword (password));
        }
        internal FusionUser GetUser (string userId)
        {
            return m_users.FirstOrDefault(usr => string.Equals(usr.UserId, userId, StringComparison.OrdinalIgnoreCase));
        }
        internal FusionUser GetUser (int i)
        {
            return i >= 0 && i < m_users.Count ? m_users[i] : null;
        }

        /// <summary>
        /// True if the list itself changed or any single user did, for example after SetPassword on
        /// one account.
        /// </summary>
        internal bool IsAllDirty ()
        {
            if (m_dirty) return true;
            return m_users.Any(t => t.IsDirty);
        }
        internal void SetDirtyOff ()
        {
            foreach (var u in m_users)
                u.IsDirty = false;
            m_dirty = false;
        }

        /// <summary>
        /// Dirty flags are cleared only when the save reports success, so a failed save is tried
        /// again next time; any error is logged either way.
        /// </summary>
        internal void SaveUsers(string usersFile)
        {
            if (string.IsNullOrEmpty(usersFile))
                usersFile = DefaultUsersFile;

            var cf = new ConfigFile<UserAdmin>(usersFile);
            if (cf.SaveConfiguration (this))
                SetDirtyOff ();
            if (cf.Error != null)
                Logging.LogError(Severity.Acute, cf.Error);
        }

        /// <summary>
        /// A missing, unreadable or empty file all fall back to the defaults, and the result starts
        /// clean.
        /// </summary>
        internal static UserAdmin LoadUsers(string usersFile)
        {
            if (string.IsNullOrEmpty(usersFile))
                usersFile = DefaultUsersFile;
            
            var cf = new ConfigFile<UserAdmin>(usersFile);
            var users = cf.LoadConfiguration();
            if (cf.Error != null)
                Logging.LogError(Severity.Acute, cf.Error);
            if (users == null) users = LoadDefaultUsers();
            users.SetDirtyOff();
                
            // Only a file that is absent gets written, so a file that exists but failed to load is
            // not overwritten. The directory is created first from the full path.
            if (!File.Exists (usersFile))
            {
                string fi = Path.GetFullPath(usersFile);
                Directory.CreateDirectory(Path.GetDirectoryName(fi));
                cf.SaveConfiguration (users);
            }

            return users;
        }

        /// <summary>
        /// Ids are set before SetPassword because the hash includes the id. Both accounts get an
        /// empty password, so they validate with an empty string.
        /// </summary>
        internal static UserAdmin LoadDefaultUsers ()
        {
            var users = new UserAdmin ();
                
            var adm = new FusionUser {Fullname = "Administrator", UserId = "Administrator"};
            adm.SetPassword ("");
            adm.Roles = "Administrator,User";
            users.AddUser (adm);

            var user = new FusionUser {Fullname = "User", UserId = "User"};
            user.SetPassword ("");
            user.Roles = "User";
            users.AddUser (user);

            return users;
        }

        #region IDisposable Members
        public void Dispose()
        {
            Dispose (true);
            GC.SuppressFinalize (this);
        }
        ~UserAdmin()
        {
            Dispose (false);
        }
        private void Dispose (bool disposing)
        {
            if (!m_disposed)
            {
                Utilities.DisposeObject (m_users);
                m_disposed = true;	
            }
        }
        #endregion

        /// <summary>
        /// Relative path, resolved against the process's current directory.
        /// </summary>
        const string DefaultUsersFile = @".\Config\FusionUsers.config";
        bool m_disposed, m_dirty;
        readonly List<FusionUser> m_users;
    }
}
