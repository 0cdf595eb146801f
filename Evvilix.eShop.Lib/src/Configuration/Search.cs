/*
 * Models named search entries and a Name-keyed collection of them, with merge, difference, copy
 * and lookup by Guid. Join folds a second configuration into this one: entries are matched by Name
 * and merged field by field, and unmatched ones are added. Diff works the other way, keeping only
 * entries that are missing from or differ from a reference collection, as clones. GetObjectByGuid
 * walks the collection, then each entry, then its Title, and returns the first object whose Guid
 * matches.
 */
using System;
using System.Xml.Serialization;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.eShop.Lib.Configuration
{
    /// <summary>
    /// Defines a search element
    /// </summary>
    [Serializable()]
    public class Search : IComparable, Evvilix.Sys.Lib.IGuidSupport
    {
        /// <summary>
        /// Set to true in the parameterless constructor, so a new entry starts enabled.
        /// </summary>
        private bool m_enabled;
        private bool m_readOnly;
        /// <summary>
        /// Identity used by GetObjectByGuid; Clone and Diff copy it, so a copy is found under the
        /// same Guid as its source.
        /// </summary>
        private string m_guid;
        /// <summary>
        /// Key by which SearchCollection finds entries; read through Name, which replaces a null
        /// value with a fresh GUID string.
        /// </summary>
        private string m_name;
        private string m_searchField;
        private Text m_title;

        /// <summary>
        /// Con
        /// </summary>
        public Search()
        {
            // Name and Guid start as the same new GUID string, so an unnamed entry still has a
            // unique key; setting Name later leaves Guid unchanged.
            this.m_name = this.m_guid = System.Guid.NewGuid().ToString();
            this.m_enabled = true;
        }

        /// <summary>
        /// Con
        /// </summary>
        public Search(string name)
                : this()
        {
            // Chains to the parameterless constructor first, so Guid and Enabled are set before
            // the given name replaces the generated one.
            this.Name = name;
        }

        /// <summary>
        /// Name
        /// </summary>
        [XmlAttribute()]
        public string Name
        {
            get
            {
                // If the field is null, a new GUID string is stored and returned, so Name never
                // yields null and repeated reads give the same value.
                if (m_name == null)
                {
                    m_name = System.Guid.NewGuid().ToString();
                }
                return m_name;
            }
            set
            {
                m_name = Utilities.SetString(value);
            }
        }

        /// <summary>
        /// SearchField
        /// </summary>
        [XmlAttribute()]
        public string SearchField
        {
            get
            {
                return m_searchField;
            }
            set
            {
                m_searchField = Utilities.SetString(value);
            }
        }

        /// <summary>
        /// Enabled
        /// </summary>
        [XmlAttribute()]
        public bool Enabled
        {
            get
            {
                return m_enabled;
            }
            set
            {
                m_enabled = value;
            }
        }

        /// <summary>
        /// ReadOnly
        /// </summary>
        [XmlAttribute()]
        public bool ReadOnly
        {
            get
            {
                return m_readOnly;
            }
            set
            {
                m_readOnly = value;
            }
        }

        /// <summary>
        /// Gets or sets the Title of the Element
        /// </summary>
        [XmlElement()]
        public Text Title
        {
            get
            {
                return this.m_title;
            }
            set
            {
                m_title = value;
            }
        }

        /// <summary>
        /// CompareTo
        /// </summary>
        /// <param name="obj">The Object</param>
        /// <returns></returns>
        public int CompareTo(object obj)
        {
            Search val = obj as Search;
            if (val == null)
            {
                // A null or non-Search argument returns 1, so this entry sorts after it.
                return 1;
            }

            // Ordering is by Name only, ignoring case under the invariant culture; for example
            // "Price" and "price" compare as 0.
            return string.Compare(Name, val.Name, true, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Guid
        /// </summary>
        [XmlIgnore()]
        public string Guid
        {
            get
            {
                return this.m_guid;
            }
            set
            {
                this.m_guid = value;
            }
        }

        /// <summary>
        /// Join
        /// </summary>
        /// <param name="f">The Object</param>
        public void Join(Search f)
        {
            if (f != null)
            {
                // Enabled is always taken from the other entry, even when it is false; Name, Guid
                // and ReadOnly are left as they are.
                this.m_enabled = f.Enabled;
                // A null SearchField in the other entry keeps the current value rather than
                // clearing it.
                m_searchField = f.SearchField == null ? m_searchField : f.SearchField;
                // A null Title in the other entry leaves this Title untouched.
                if (f.Title != null)
                {
                    if (m_title != null)
                    {
                        m_title.Join(f.Title);
                    }
                    else
                    {
                        // The other entry's Title object is taken over by reference, not cloned,
                        // so later changes through either entry show in both.
                        m_title = f.Title;
                    }
                }
            }
        }

        /// <summary>
        /// Diff
        /// </summary>
        /// <param name="sysobj">The Object</param>
        /// <returns></returns>
        public Search Diff(Search sysobj)
        {
            // With no reference entry the whole entry counts as new, so a full clone is returned.
            if (sysobj == null)
            {
                return this.Clone();
            }

            // Only a differing entry yields a result; an equal one returns null, which
            // SearchCollection.Diff uses to leave it out.
            if (!IsEqual(sysobj))
            {
                Search search = this.Clone();
                if (this.Title != null)
                {
                    // The cloned Title is replaced by only the differing part of this Title
                    // against the reference Title, which may be null.
                    search.Title = this.Title.Diff(sysobj.Title);
                }

                search.Guid = this.Guid;
                return search;
            }

            return null;
        }

        /// <summary>
        /// Are the Search Objects equal
        /// </summary>
        /// <param name="obj">The Object</param>
        /// <returns></returns>
        public bool IsEqual(object obj)
        {
            Search val = obj as Search;
            // A null or non-Search argument is never equal; a differing Enabled flag ends the
            // check early.
            if (val == null || this.Enabled != val.Enabled)
            {
                return false;
            }

            // Name and SearchField are compared ignoring case; string.Compare treats two nulls as
            // equal and null as less than any string, so null against "a" is unequal.
            if (string.Compare(Name, val.Name, true, System.Globalization.CultureInfo.InvariantCulture) != 0)
            {
                return false;
            }

            if (string.Compare(SearchField, val.SearchField, true, System.Globalization.CultureInfo.InvariantCulture) != 0)
            {
                return false;
            }

            // Two null Titles are equal and a null Title here against a set one is not; otherwise
            // Text.IsEqual decides and may be passed null. Guid and ReadOnly take no part in
            // equality.
            if ((this.Title == null && val.Title != null) || (this.Title != null && !this.Title.IsEqual(val.Title)))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets the HashCode of this Element
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Reads the field, not Name, so a null name hashes to 0 without generating a GUID.
            if (this.m_name == null)
            {
                return 0;
            }
            return this.m_name.GetHashCode();
        }

        /// <summary>
        /// ToString
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return this.m_name;
        }

        /// <summary>
        /// Clone
        /// </summary>
        /// <returns></returns>
        public Search Clone()
        {
            // The Guid and name generated by the constructor are overwritten at once by the
            // source's values.
            Search search = new Search();
            search.Guid = this.Guid;
            search.Name = this.m_name;
            search.SearchField = this.m_searchField;
            search.Enabled = this.m_enabled;
            if (this.m_title != null)
            {
                // Title is copied through its own Clone rather than shared by reference.
                search.Title = this.m_title.Clone();
            }

            return search;
        }

        /// <summary>
        /// GetObjectByGuid
        /// </summary>
        /// <param name="guid">The guid</param>
        /// <returns></returns>
        public object GetObjectByGuid(string guid)
        {
            // Search order is this entry, then its Title; the first match wins, and null means the
            // Guid was not found in this entry.
            if (this.Guid == guid)
            {
                return this;
            }

            if (this.Title != null)
            {
                object val = this.Title.GetObjectByGuid(guid);
                if (val != null)
                {
                    return val;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Collection of Search entries keyed by Name; Join and Diff treat a null result from the Name
    /// indexer as a missing entry.
    /// </summary>
    [Serializable()]
    public class SearchCollection : SmartCollection, Evvilix.Sys.Lib.IGuidSupport
    {
        /// <summary>
        /// The collection's own Guid, separate from the entries' Guids, so GetObjectByGuid can
        /// return the collection itself.
        /// </summary>
        private string m_Guid = System.Guid.NewGuid().ToString();

        /// <summary>
        /// Constructor
        /// </summary>
        public SearchCollection()
            : base(typeof(Search), "Name", true, true)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="synchronized"></param>
        public SearchCollection(bool synchronized)
            : base(typeof(Search), "Name", true, synchronized)
        {
        }

        /// <summary>
        /// Guid
        /// </summary>
        [XmlIgnore()]
        public string Guid
        {
            get
            {
                return this.m_Guid;
            }
            set
            {
                m_Guid = value;
            }
        }

        /// <summary>
        /// Join
        /// </summary>
        /// <param name="cc">The SearchCollection</param>
        public void Join(SearchCollection cc)
        {
            foreach (Search c in cc)
            {
                // Entries are matched by Name; a match is merged in place through Search.Join.
                Search cuc = (Search)this[c.Name];
                if (cuc != null)
                {
                    cuc.Join(c);
                }
                else
                {
                    // An unmatched entry is added by reference, so both collections then hold the
                    // same object.
                    this.Add(c);
                }
            }
        }

        /// <summary>
        /// Diff
        /// </summary>
        /// <param name="syscoll">The Object</param>
        /// <returns></returns>
        public SearchCollection Diff(SearchCollection syscoll)
        {
            // A null reference collection returns null rather than a copy.
            if (syscoll == null)
            {
                return null;
            }

            SearchCollection searchs = new SearchCollection();
            foreach (Search search in this)
            {
                // Entries present only in the reference collection are ignored. Example: this
                // holds A and B, the reference holds an equal A and a C, so the result holds a
                // clone of B only.
                Search IS = (Search)syscoll[search.Name];
                if (IS != null)
                {
                    Search rs = search.Diff(IS);
                    if (rs != null)
                    {
                        searchs.Add(rs);
                    }
                }
                else
                {
                    // An entry with no counterpart is new, so it is copied whole.
                    searchs.Add(search.Clone());
                }
            }
            // The result takes this collection's Guid, so it is found under the same identity as
            // its source.
            searchs.Guid = this.Guid;
            return searchs;
        }

        /// <summary>
        /// Clone
        /// </summary>
        /// <returns></returns>
        public SearchCollection Clone()
        {
            SearchCollection searchs = new SearchCollection();

            foreach (Search custom in this)
            {
                // Each entry is cloned, so the copy shares no Search objects with the source.
                searchs.Add(custom.Clone());
            }

            searchs.Guid = this.Guid;
            return searchs;
        }

        /// <summary>
        /// GetObjectByGuid
        /// </summary>
        /// <param name="guid">The guid</param>
        /// <returns></returns>
        public object GetObjectByGuid(string guid)
        {
            if (Guid == guid)
            {
                return this;
            }

            // Entries are searched in enumeration order, and the first nested match is returned.
            foreach (Search custom in this)
            {
                Search c = custom;
                object val = c.GetObjectByGuid(guid);
                if (val != null)
                {
                    return val;
                }
            }

            return null;
        }
    }
}
