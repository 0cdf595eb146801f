/*
 * Defines a named user group with a description and an enabled flag, and a collection of groups
 * keyed by Name. Join merges incoming settings, Diff keeps only what differs from a reference
 * copy, Clone copies while preserving Guid, and GetObjectByGuid finds a group or the collection by
 * its GUID. There are two notions of equality: Equals and GetHashCode consider only the name
 * ignoring case, while IsEqual also compares the description case-sensitively and the enabled
 * flag.
 */
using System;
using System.Xml.Serialization;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.eShop.Lib.Configuration
{
    /// <summary>
    /// User Group
    /// </summary>
    [Serializable]
    public class UserGroup : IGuidSupport
    {

        /// <summary>
        /// The same text appears as a literal in UserGroupNameCollection.SeparatedString, which
        /// ignores any input containing it.
        /// </summary>
        public const string TXT_ALL = "(All Users)";

        public const string TXT_NONE = "(No Users)";
    
        private string m_strDescription;
        private string m_strName;
        private bool m_bEnabled = true;
        private string m_Guid = System.Guid.NewGuid().ToString();

        /// <summary>
        /// Unnamed groups take the GUID as their name, so each one still has a distinct key in a
        /// UserGroupCollection.
        /// </summary>
        public UserGroup()
        {
            this.m_strName = this.m_Guid;
        }

        public UserGroup(string name)
        {
            this.Name = name;
        }

        public UserGroup(string name, string description)
        {
            this.Name = name;
            this.Description = description;
        }

        [XmlAttribute()]
        public string Name
        {
            get { return m_strName; }
            set { m_strName = Utilities.SetString(value); }
        }

        [XmlText()]
        public string Description
        {
            get { return m_strDescription; }
            set { m_strDescription = Utilities.SetString(value); }
        }

        [XmlAttribute()]
        public bool Enabled
        {
            get { return m_bEnabled; }
            set
            {
                if (value != m_bEnabled)
                {
                    m_bEnabled = value;
                }
            }
        }

        [XmlIgnore()]
        public string Guid
        {
            get
            {
                return m_Guid;
            }
            set
            {
                m_Guid = value;
            }
        }

        /// <summary>
        /// Enabled is always taken from newGroup, while Description is taken only when it is
        /// non-null; Name and Guid stay unchanged. A null newGroup throws NullReferenceException.
        /// </summary>
        public void Join(UserGroup newGroup)
        {
            m_bEnabled = newGroup.Enabled;
            m_strDescription = newGroup.Description ?? m_strDescription;
        }

        /// <summary>
        /// Returns null when equal by IsEqual, and a clone when sysobj is null. Otherwise it
        /// returns a group with the same Name and Guid and Enabled copied. Description is included
        /// only when it is set and differs by ordinal, case-sensitive comparison.
        /// </summary>
        public UserGroup Diff(UserGroup sysobj)
        {
            if (sysobj != null)
            {
                if (!IsEqual(sysobj))
                {
                    // This constructor assigns a new GUID and uses it as the name; both are
                    // overwritten below.
                    UserGroup obj = new UserGroup();
                    obj.Name = this.Name;
                    if ((this.Description != null) && (this.Description != sysobj.Description))
                    {
                        obj.Description = this.Description;
                    }
                    obj.Enabled = m_bEnabled;
                    obj.Guid = this.Guid;
                    return obj;
                }
                return null;
            }
            return Clone();
        }
        public UserGroup Clone()
        {
            UserGroup obj = new UserGroup();

            obj.Name = this.Name;
            obj.Description = this.Description;
            obj.Enabled = this.Enabled;
            obj.Guid = this.Guid;

            return obj;
        }

        public object GetObjectByGuid(string guid)
        {
            if (this.Guid != guid)
            {
                return null;
            }
            return this;
        }
        /// <summary>
        /// Name is compared ignoring case, Description case-sensitively, and Enabled exactly; Guid
        /// is ignored. For example, "Admin"/"x" equals "admin"/"x", but "Admin"/"x" does not equal
        /// "Admin"/"X".
        /// </summary>
        public bool IsEqual(object obj)
        {
            UserGroup ug = obj as UserGroup;
            if (ug != null 
                && string.Compare(this.Name, ug.Name, true, System.Globalization.CultureInfo.InvariantCulture) == 0 
                && string.Compare(this.Description, ug.Description, false, System.Globalization.CultureInfo.InvariantCulture) == 0 
                && this.Enabled == ug.Enabled)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Hashes the name ignoring case, as Equals compares it, so "Admin" and "admin" are
        /// equal and hash alike.
        /// </summary>
        public override int  GetHashCode()
        {
            if (Name == null)
                return 0;
            return StringComparer.InvariantCultureIgnoreCase.GetHashCode(Name);
        }

        /// <summary>
        /// Equality by name only, ignoring case; for objects that are not UserGroup, base.Equals
        /// decides.
        /// </summary>
        public override bool Equals(object obj)
        {
            UserGroup ug = obj as UserGroup;
            if (ug != null)
                return string.Compare(Name, ug.Name, true, System.Globalization.CultureInfo.InvariantCulture) == 0;
            return base.Equals(obj);
        }


        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Built with the key property "Name"; Join, Diff and IsEqual pair groups across collections by
    /// that name.
    /// </summary>
    [Serializable]
    public class UserGroupCollection : SmartCollection, IGuidSupport
    {
        private string m_Guid = System.Guid.NewGuid().ToString();

        public UserGroupCollection()
            : base(typeof(UserGroup), "Name", true, true)
        {
        }

        public UserGroupCollection(bool synchronization)
            : base(typeof(UserGroup), "Name", true, synchronization)
        {
        }

        public new UserGroup this[string name]
        {
            get { return (UserGroup)base[name]; }
            set { base[name] = value; }
        }

        [XmlIgnore()]
        public string Guid
        {
            get
            {
                return m_Guid;
            }
            set
            {
                m_Guid = value;
            }
        }

        /// <summary>
        /// A same-named group is updated via UserGroup.Join. Otherwise the incoming instance itself
        /// is added, so both collections share it.
        /// </summary>
        public void Join(UserGroupCollection cc)
        {
            if (cc != null)
            {
                foreach (UserGroup ug in cc)
                {
                    UserGroup elem = this[ug.Name];
                    if (elem != null)
                    {
                        elem.Join(ug);
                    }
                    else
                    {
                        this.Add(ug);
                    }
                }
            }
        }

        /// <summary>
        /// The result holds groups that differ from syscoll or are absent from it (as clones), and
        /// keeps this collection's Guid. A null syscoll yields a full clone.
        /// </summary>
        public UserGroupCollection Diff(UserGroupCollection syscoll)
        {
            if (syscoll != null)
            {
                UserGroupCollection diffColl = new UserGroupCollection();

                foreach (UserGroup ug in this)
                {
                    UserGroup syselem = syscoll[ug.Name];
                    if (syselem != null)
                    {

                        UserGroup diff = ug.Diff(syselem);
                        if (diff != null)
                        {
                            diffColl.Add(diff);
                        }
                    }
                    else
                    {
                        diffColl.Add(ug.Clone());
                    }

                }
                diffColl.Guid = this.Guid;
                return diffColl;
            }
            return this.Clone();
        }
        public UserGroupCollection Clone()
        {
            UserGroupCollection collection = new UserGroupCollection();
            foreach (UserGroup ug in this)
            {
                collection.Add(ug.Clone());
            }
            collection.Guid = this.Guid;
            return collection;
        }

        public object GetObjectByGuid(string guid)
        {
            if (this.Guid == guid)
            {
                return this;
            }
            foreach (UserGroup ug in this)
            {
                object obj = ug.GetObjectByGuid(guid);
                if (obj != null)
                {
                    return obj;
                }
            }
            return null;
        }
        /// <summary>
        /// Counts must match, and each group must be IsEqual to the same-named group in obj. A
        /// missing name passes null, which yields false.
        /// </summary>
        public bool IsEqual(object obj)
        {
            UserGroupCollection collection = obj as UserGroupCollection;
            if ((collection == null) || (base.Count != collection.Count))
            {
                return false;
            }
            foreach (UserGroup ug in this)
            {
                if (!ug.IsEqual(collection[ug.Name]))
                {
                    return false;
                }
            }
            return true;
        }

    }
}
