/*
 * Represents one client session: an id, a culture, the signed-in user, per-session properties
 * keyed by adapter and property name, and a list of role names. The roles control who may change
 * roles: a session already holding Administrator may add or remove any role, and any other session
 * may only add or remove a role that appears in the adapterRoles string passed in. Role strings
 * are split on comma, semicolon, slash and space and compared case-insensitively. Session
 * properties live here, while user properties are stored on the FusionUser.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;

using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Xml;
using Evvilix.Sys.Lib.Utils;
using Evvilix.Sys.Lib.Log;

namespace Evvilix.Fusion.Server
{
    public class Session : IDisposable
    {
        /// <summary>
        /// An anonymous session gets an empty user and only the Guest role, allowed because the
        /// same string is passed as adapterRoles.
        /// </summary>
        public Session ()
        {
            m_user = new FusionUser();
            m_props = new Dictionary<string,object>(StringComparer.OrdinalIgnoreCase);
            AddRoles("Guest", "Guest");
        }
        /// <summary>
        /// Passing the user's roles as their own permission list admits them all. For example,
        /// "Administrator,User" adds Administrator, and User is then added directly because the
        /// session is already Administrator. The later "User" call adds User only if it is not
        /// already there.
        /// </summary>
        public Session(FusionUser user)
        {
            m_user = user;
            m_props = new Dictionary<string,object>(StringComparer.OrdinalIgnoreCase);
            AddRoles(user.Roles, user.Roles);
            AddRoles("User", "User");
        }

        public string SessionId { get { return m_sessionId; } set { m_sessionId = value; } }
        public FusionUser User { get { return m_user; } set { m_user = value; } }
        public string Culture { get { return m_culture; } set { m_culture = value; } }

        /// <summary>
        /// Both parts must be non-empty. The key joins them with a hyphen, so "Sql" and "Timeout"
        /// become "Sql-Timeout"; a null value removes the key.
        /// </summary>
        public void SetProperty (string adapterKey, string propertyName, object propertyValue)
        {
            if (string.IsNullOrEmpty(adapterKey) || string.IsNullOrEmpty(propertyName))
                return;
            string key = adapterKey + "-" + propertyName;

            if (propertyValue != null) m_props[key] = propertyValue;
            else if (m_props.ContainsKey (key)) m_props.Remove (key);
        }
        /// <summary>
        /// Stored on the user object, so every session sharing that same FusionUser sees the value.
        /// </summary>
        public void SetUserProperty(string adapterKey, string propertyName, object propertyValue)
        {
            m_user[adapterKey + "-" + propertyName] = propertyValue;
        }
        public object GetProperty (string adapterKey, string propertyName)
        {
            object value;
            m_props.TryGetValue(adapterKey + "-" + propertyName, out value);
            return value;
        }
        public object GetUserProperty (string adapterKey, string propertyName)
        {
            object value = null;
            if (m_user != null)
                value = m_user[adapterKey + "-" + propertyName];
            return value;
        }

        #region Roles
        /// <summary>
        /// Empty pieces produced by adjacent delimiters never match, because RoleIndex rejects
        /// empty names.
        /// </summary>
        public bool IsInRole (string roles)
        {
            if (!string.IsNullOrEmpty(roles)) 
            {
                const string roleDelimiter = ",;/ ";
                char[] roleDel = roleDelimiter.ToCharArray();
                string[] r = roles.Split(roleDel, 1000);
                if (r.Length > 0)
                    return IsInRole(r);
            }
            return false;
        }

        public bool IsInRole (string[] roles)
        {
            return roles != null && m_roles != null && roles.Any(t => RoleIndex(t) >= 0);
        }

        /// <summary>
        /// Duplicates and empty names are ignored. Without Administrator, the role is added only if
        /// it is found among the adapterRoles pieces; a null adapterRoles adds nothing.
        /// </summary>
        public void AddRole (string role, string adapterRoles)
        {
            if (!String.IsNullOrEmpty(role) && RoleIndex (role) < 0)
            {
                if (IsInRole("Administrator"))
                { m_roles.Add(role); return; }

                if (adapterRoles != null)
                {
                    const string roleDelimiter = ",;/ ";
                    char[] roleDel = roleDelimiter.ToCharArray();
                    string[] ri = adapterRoles.Trim().Split (roleDel);
                    foreach (string r in ri)
                    {
                        if (String.Equals (r, role, StringComparison.OrdinalIgnoreCase))
                        {
                            // Creates the list on first use, or grows the capacity a little ahead
                            // when it is full.
                            if (m_roles == null) 
                                m_roles = new List<string> (); 
                            else if (m_roles.Capacity < m_roles.Count + 1)
                                m_roles.Capacity = m_roles.Count + 3;
                            m_roles.Add (role);
                            return;
                        }
                    }
                }
            }
        }
        public void AddRoles (string roles, string adapterRoles)
        {
            if (roles != null) 
            {
                const string roleDelimiter = ",;/ ";
                char[] roleDel = roleDelimiter.ToCharArray();
                string[] r = roles.Trim ().Split (roleDel, 1000);
                if (r.Length > 0)
                    AddRoles (r, adapterRoles);
            }
        }
        /// <summary>
        /// Makes sure the list exists before the per-role checks, since an Administrator check
        /// needs an existing list, then adds each role through AddRole in order.
        /// </summary>
        public void AddRoles (string[] roles, string adapterRoles)
        {
            if (roles != null && roles.Length > 0)
            {
                if (m_roles == null) 
                    m_roles = new List<string> (roles.Length); 
                else if (m_roles.Capacity < m_roles.Count + roles.Length)
                    m_roles.Capacity = m_roles.Count + roles.Length + 2;
                
                foreach (string r in roles)
                    AddRole (r, adapterRoles);
            }
        }
        /// <summary>
        /// Mirrors AddRole: an Administrator session removes any held role, including Administrator
        /// itself. Otherwise the role must appear in adapterRoles.
        /// </summary>
        public void RemoveRole(string role, string adapterRoles)
        {
            if (!String.IsNullOrEmpty (role) && m_roles != null && m_roles.Count > 0)
            {
                int i = RoleIndex(role);
                if (i >= 0)
                {
                    if (IsInRole ("Administrator"))
                    { m_roles.RemoveAt (i); return; }
                    if (adapterRoles != null)
                    {
                        const string roleDelimiter = ",;/ ";
                        char[] roleDel = roleDelimiter.ToCharArray();
                        string[] ri = adapterRoles.Trim().Split(roleDel, 1000);

                        if (ri.Any(t => string.Equals(t, role, StringComparison.OrdinalIgnoreCase)))
                        { m_roles.RemoveAt (i); return; }
                    }
                }
            }
        }
        public void RemoveRoles (string roles, string adapterRoles)
        {
            if (!String.IsNullOrEmpty (roles) && m_roles != null && m_roles.Count > 0)
            {
                const string roleDelimiter = ",;/ ";
                char[] roleDel = roleDelimiter.ToCharArray();
                var r = roles.Trim().Split(roleDel);
                if (r.Length > 0)
                {
                    foreach (var role in r)
                        RemoveRole(role, adapterRoles);
                }
            }
        }
        public void RemoveRoles (string[] roles, string adapterRoles)
        {
            if (roles != null && m_roles != null && m_roles.Count > 0)
            {
                foreach (string r in roles)
                    RemoveRole (r, adapterRoles);
            }
        }
        #endregion

        #region IDisposable Members
        public void Dispose()
        {
            Dispose (true);
            GC.SuppressFinalize (this);
        }
        ~Session()
        {
            Dispose (false);
        }
        /// <summary>
        /// Only an explicit Dispose releases the properties and drops the user reference. After
        /// that GetUserProperty returns null, while the role list stays intact.
        /// </summary>
        private void Dispose (bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    Utilities.DisposeObject (m_props);
                    m_user = null;
                    m_props = null;
                }
                m_disposed = true;
            }
        }
        #endregion

        #region Private region
        /// <summary>
        /// Linear, case-insensitive search; returns -1 for a missing list, an empty name or no
        /// match.
        /// </summary>
        private int RoleIndex (string role)
        {
            if (m_roles != null && !string.IsNullOrEmpty(role)) 
            {
                for (int i = 0; i < m_roles.Count; i++)
                {
                    string r = m_roles[i];
                    if (string.Equals(role, r, StringComparison.OrdinalIgnoreCase))
                        return i;
                }
            }
            return -1;
        }
        #endregion

        #region Data Members
        bool m_disposed;
        Dictionary<string,object> m_props;
        List<string> m_roles;
        string m_culture;
        FusionUser m_user;
        /// <summary>
        /// Each session gets a fresh GUID string, which callers may overwrite through SessionId.
        /// </summary>
        string m_sessionId = Guid.NewGuid ().ToString();
        #endregion
    }
}
