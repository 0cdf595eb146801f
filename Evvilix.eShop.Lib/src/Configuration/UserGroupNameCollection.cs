/*
 * Holds a list of user group names with membership checks. An empty list makes IsAvailableForGroup
 * true for any input. IsEqualGroup tests a single group, and IsAvailableForGroup tests whether any
 * of several groups matches. Join, Diff and Clone follow the same merge-and-difference scheme as
 * the other configuration classes and keep the Guid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Collection;
using System.Xml.Serialization;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.eShop.Lib.Configuration
{
    [Serializable]
    public class UserGroupNameCollection : StringCollection, IGuidSupport
    {
        private string m_guid = System.Guid.NewGuid().ToString();

        public UserGroupNameCollection()
            : base(true)
        {
        }

        [XmlIgnore()]
        public string Guid
        {
            get
            {
                return m_guid;
            }
            set
            {
                m_guid = value;
            }
        }

        public override string SeparatedString
        {
            get
            {
                return base.SeparatedString;
            }
            // Input that is null or contains "(All Users)", the text of UserGroup.TXT_ALL, is
            // ignored and leaves the current names unchanged.
            set
            {
                if ((value != null) && (value.IndexOf("(All Users)") < 0))
                {
                    base.SeparatedString = value;
                }
            }
        }

        /// <summary>
        /// A null group matches only an empty collection, and a non-null group matches only a
        /// non-empty collection that contains it. For example, an empty collection with "Admin"
        /// gives false.
        /// </summary>
        public bool IsEqualGroup(string userGroup)
        {
            if ((userGroup == null) && (base.Count == 0))
            {
                return true;
            }
            if ((userGroup != null) && (base.Count > 0))
            {
                return this.Contains(userGroup);
            }
            return false;
        }

        /// <summary>
        /// An empty collection returns true for any argument. Otherwise the result is true if any
        /// given group is contained; a null or empty array gives false.
        /// </summary>
        public bool IsAvailableForGroup(params string[] userGroups)
        {
            if (this.IsEqualGroup(null))
            {
                return true;
            }
            return ((userGroups != null) && ((userGroups.Length != 0) && userGroups.Any<string>(s => this.IsEqualGroup(s))));
        }

        /// <summary>
        /// Equal when the counts match and each name here is available in the other collection; two
        /// empty collections are equal.
        /// </summary>
        public bool IsEqual(UserGroupNameCollection userGroupNames)
        {
            if ((userGroupNames != null) && (base.Count == userGroupNames.Count))
            {
                for (int i = 0; i < base.Count; i++)
                {
                    if (!userGroupNames.IsAvailableForGroup(new string[] { this[i] }))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        public void Join(UserGroupNameCollection joinNames)
        {

            this.Merge(joinNames);
        }

        /// <summary>
        /// A null or empty system collection returns a clone. Otherwise the result holds the names
        /// returned by base.Diff and keeps this collection's Guid.
        /// </summary>
        public UserGroupNameCollection Diff(UserGroupNameCollection systemCollection)
        {
            if ((systemCollection != null) && (systemCollection.Count > 0))
            {
                UserGroupNameCollection tmpColl = new UserGroupNameCollection();
                tmpColl.Guid = this.Guid;
                tmpColl.AddRange(base.Diff(systemCollection));
                return tmpColl;
            }
            return this.Clone();
        }

        public UserGroupNameCollection Clone()
        {
            UserGroupNameCollection names = new UserGroupNameCollection();
            names.Guid = this.Guid;
            foreach (string name in this)
            {
                names.Add(name);
            }
            return names;
        }

        public object GetObjectByGuid(string guid)
        {
            if (this.Guid != guid)
            {
                return null;
            }
            return this;
        }
    }
}
