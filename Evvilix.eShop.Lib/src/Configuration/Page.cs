/*
 * Describes a page entry: its name, its description, enabled and HTTPS flags, and a nested
 * collection of included modules. Like the other configuration types, it supports Join to overlay
 * another page onto this one, Diff to keep only what differs from a baseline page, IsEqual for
 * comparison and Clone for a copy. Diff, IsEqual, Clone and GetObjectByGuid all descend into
 * IncludeModules, so the module collection's own methods shape each of their results.
 */
namespace Evvilix.eShop.Lib.Configuration
{
    using System;
    using System.Globalization;
    using System.Xml.Serialization;
    using Evvilix.Sys.Lib;
    using Evvilix.Sys.Lib.Utils;

    [Serializable]
    public class Page : IGuidSupport
    {
        private bool m_bUseHttps;
        /// <summary>
        /// Pages start enabled unless the configuration says otherwise.
        /// </summary>
        private bool m_bEnabled = true;
        private string m_Guid = System.Guid.NewGuid().ToString();
        /// <summary>
        /// Tag is not serialized, compared, cloned, diffed or merged.
        /// </summary>
        private int m_iTag;
        private IncludeModuleCollection m_IncludeModules = new IncludeModuleCollection();
        private string m_strDescription;
        private string m_strName;

        public Page()
        {
        }

        public Page(string name)
        {
            this.Name = name;
        }

        public Page(string name, string description)
        {
            this.Name = name;
            this.Description = description;
        }

        [XmlAttribute]
        public string Name
        {
            get
            {
                return m_strName;
            }
            set
            {
                m_strName = Utilities.SetString(value);
            }
        }

        [XmlAttribute]
        public bool UseHttps
        {
            get
            {
                return m_bUseHttps;
            }
            set
            {
                m_bUseHttps = value;
            }
        }

        [XmlAttribute]
        public bool Enabled
        {
            get
            {
                return m_bEnabled;
            }
            set
            {
                m_bEnabled = value;
            }
        }

        [XmlElement]
        public string Description
        {
            get
            {
                return m_strDescription;
            }
            set
            {
                m_strDescription = Utilities.SetString(value);
            }
        }

        [XmlArray(ElementName = "IncludeModules"), XmlArrayItem(typeof(IncludeModule), ElementName = "IncludeModule")]
        public IncludeModuleCollection IncludeModules
        {
            get
            {
                return m_IncludeModules;
            }
            set
            {
                // A null assignment empties the existing collection in place instead of storing
                // null, so this setter never leaves the property null.
                if (value == null)
                {
                    m_IncludeModules.Clear();
                }
                else
                {
                    m_IncludeModules = value;
                }
            }
        }

        [XmlIgnore]
        public int Tag
        {
            get
            {
                return m_iTag;
            }
            set
            {
                m_iTag = value;
            }
        }

        [XmlIgnore]
        public string Guid
        {
            get { return m_Guid; }
            set { m_Guid = value; }
        }

        public bool IsEqualName(string name)
        {
            return string.Equals(name, this.m_strName, StringComparison.OrdinalIgnoreCase);
        }

        public void Join(Page p)
        {
            if (p != null)
            {
                // Description is replaced only when p has one. The two flags are value types and
                // are always overwritten with p's, and Name is left as it is.
                this.m_strDescription = p.Description ?? this.m_strDescription;
                this.m_bEnabled = p.Enabled;
                this.m_bUseHttps = p.UseHttps;
                // Modules are merged through IncludeModuleCollection.Join rather than replaced.
                this.m_IncludeModules.Join(p.IncludeModules);
            }
        }

        public Page Diff(Page sysobj)
        {
            if (sysobj != null)
            {
                // Equal pages yield null so that PageCollection.Diff can drop them.
                if (!this.IsEqual(sysobj))
                {
                    Page pnew = new Page();
                    // Description is kept only when it is set and differs. Name, the flags and the
                    // Guid are always copied, so the partial page can still be matched by name and
                    // found by Guid.
                    if (this.Description != null && this.Description != sysobj.Description)
                        pnew.Description = this.Description;
                    pnew.Name = this.Name;
                    pnew.Enabled = this.Enabled;
                    pnew.UseHttps = this.UseHttps;
                    // Only the module differences from the baseline are stored.
                    pnew.IncludeModules = this.IncludeModules.Diff(sysobj.IncludeModules);
                    pnew.Guid = this.Guid;
                    return pnew;
                }
                return null;
            }
            // With no baseline the full page counts as the difference.
            return this.Clone();
        }

        public bool IsEqual(object obj)
        {
            Page sysobj = obj as Page;
            if (sysobj != null)
            {
                // Name is compared ignoring case, while Description must match case-sensitively;
                // string.Compare counts two nulls as equal. Tag and Guid take no part.
                if ((string.Compare(this.Name, sysobj.Name, true, CultureInfo.InvariantCulture) == 0) &&
                    (string.Compare(this.Description, sysobj.Description, false, CultureInfo.InvariantCulture) == 0) &&
                    (this.Enabled == sysobj.Enabled) &&
                    (this.UseHttps == sysobj.UseHttps) &&
                    (this.IncludeModules.IsEqual(sysobj.IncludeModules)))
                {
                    return true;
                }
            }
            return false;
        }

        public Page Clone()
        {
            Page page = new Page();
            page.Description = this.Description;
            page.Enabled = this.Enabled;
            page.Guid = this.Guid;
            // The module collection is taken through its own Clone, not assigned directly.
            page.IncludeModules = this.IncludeModules.Clone();
            page.Name = this.Name;
            page.UseHttps = this.UseHttps;
            return page;
        }

        public object GetObjectByGuid(string guid)
        {
            if (this.Guid == guid)
                return this;

            // When the page itself does not match, the search continues into its modules, and that
            // result is returned as is, possibly null.
            object obj = this.IncludeModules.GetObjectByGuid(guid);
            return obj;
        }
    }
}
