/*
 * Keeps pages in a SmartCollection keyed by Name and applies the Page operations across the set by
 * pairing pages that have the same name. Join merges matching pages and adds new ones, and Diff
 * builds a new collection holding only the pages that differ from a baseline collection. IsEqual
 * and GetObjectByGuid walk the pages in order, and GetEnabledPages filters without copying.
 */
namespace Evvilix.eShop.Lib.Configuration
{
    using System;
    using Evvilix.Sys.Lib;
    using Evvilix.Sys.Lib.Collection;

    [Serializable]
    public class PageCollection : SmartCollection, IGuidSupport
    {
        private string m_Guid = System.Guid.NewGuid().ToString();

        public PageCollection()
            : base(typeof(Page), "Name", true, true)
        {
        }

        public PageCollection(bool synchronized)
            : base(typeof(Page), "Name", true, synchronized)
        {
        }

        [System.Xml.Serialization.XmlIgnore]
        public string Guid
        {
            get { return m_Guid; }
            set { m_Guid = value; }
        }

        public PageCollection GetEnabledPages()
        {
            // The filtered collection gets a fresh Guid but holds the same Page objects as this
            // one, so a change made to a page through it also shows here.
            PageCollection coll = new PageCollection();
            foreach (Page page in this)
            {
                if (page.Enabled)
                    coll.Add(page);
            }
            return coll;
        }

        public void Join(PageCollection cc)
        {
            if (cc != null)
            {
                foreach (Page page in cc)
                {
                    // A null lookup result means no page of that name exists here yet.
                    Page p = (Page)this[page.Name];
                    if (p != null)
                    {
                        p.Join(page);
                    }
                    else
                    {
                        // The incoming page object is added as is and is then shared by both
                        // collections.
                        this.Add(page);
                    }
                }
            }
        }

        public PageCollection Diff(PageCollection syscoll)
        {
            if (syscoll != null)
            {
                // Example: this holds "Home" (changed) and "Cart" (unchanged), and syscoll holds
                // both plus "Help". The result holds only a partial "Home"; "Cart" yields null and
                // "Help" is never visited.
                PageCollection coll = new PageCollection();
                foreach (Page page in this)
                {
                    Page p = (Page)syscoll[page.Name];
                    if (p != null)
                    {
                        Page new_page = page.Diff(p);
                        if (new_page != null)
                            coll.Add(new_page);
                    }
                    else
                    {
                        // A page missing from the baseline is copied whole.
                        coll.Add(page.Clone());
                    }
                }
                // The result takes this collection's Guid, so GetObjectByGuid finds it under the
                // same identifier.
                coll.Guid = this.Guid;
                return coll;
            }
            return this.Clone();
        }

        public PageCollection Clone()
        {
            PageCollection coll = new PageCollection();
            foreach (Page page in this)
            {
                coll.Add(page.Clone());
            }
            coll.Guid = this.Guid;
            return coll;
        }

        public bool IsEqual(PageCollection coll)
        {
            if (coll != null && this.Count == coll.Count)
            {
                foreach (Page page in this)
                {
                    // A lookup that yields null makes Page.IsEqual return false, so every page
                    // needs an equal partner of the same name.
                    if (!page.IsEqual(coll[page.Name]))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        public object GetObjectByGuid(string guid)
        {
            if (this.Guid == guid)
                return this;

            // Pages are searched in collection order, and the first hit, whether the page or one
            // of its modules, is returned.
            foreach (Page obj in this)
            {
                object result = obj.GetObjectByGuid(guid);
                if (result != null)
                    return result;
            }
            return null;
        }
    }
}
