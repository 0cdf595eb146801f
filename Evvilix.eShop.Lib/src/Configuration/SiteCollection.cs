/*
 * Keeps sites in a SmartCollection keyed by Name and applies the Site operations to the whole set
 * by pairing sites that have the same name. Join overlays another collection, Diff keeps only the
 * sites that are new or changed relative to a baseline, and IsEqual, Clone and GetObjectByGuid
 * visit every site in order.
 */
namespace Evvilix.eShop.Lib.Configuration
{
    using System;
    using Evvilix.Sys.Lib;
    using Evvilix.Sys.Lib.Collection;

    [Serializable]
    public class SiteCollection : SmartCollection, IGuidSupport
    {
        private string m_Guid = System.Guid.NewGuid().ToString();

        public SiteCollection()
            : base(typeof(Site), "Name", true, true)
        {
        }

        public SiteCollection(bool synchronized)
            : base(typeof(Site), "Name", true, synchronized)
        {
        }

        [System.Xml.Serialization.XmlIgnore]
        public string Guid
        {
            get { return m_Guid; }
            set { m_Guid = value; }
        }

        public void Join(SiteCollection cc)
        {
            if (cc != null)
            {
                foreach (Site site in cc)
                {
                    // The lookup uses Site.Name, which is never null because the getter generates
                    // a name when none is set.
                    Site s = (Site)this[site.Name];
                    if (s != null)
                    {
                        s.Join(site);
                    }
                    else
                    {
                        // The incoming site object is added as is, so both collections then hold
                        // the same instance.
                        this.Add(site);
                    }
                }
            }
        }

        public SiteCollection Diff(SiteCollection syscoll)
        {
            if (syscoll != null)
            {
                SiteCollection coll = new SiteCollection();
                foreach (Site site in this)
                {
                    // Sites present only in syscoll are not visited and never appear in the
                    // result.
                    Site s = (Site)syscoll[site.Name];
                    if (s != null)
                    {
                        Site new_site = site.Diff(s);
                        // Null marks a site that equals its baseline, and that site is left out.
                        if (new_site != null)
                            coll.Add(new_site);
                    }
                    else
                    {
                        // A site with no counterpart in syscoll is copied whole.
                        coll.Add(site.Clone());
                    }
                }
                // The result carries this collection's Guid.
                coll.Guid = this.Guid;
                return coll;
            }
            return this.Clone();
        }

        public SiteCollection Clone()
        {
            // Each site is deep-copied through Site.Clone, and the new collection then takes this
            // collection's Guid.
            SiteCollection coll = new SiteCollection();
            foreach (Site site in this)
            {
                coll.Add(site.Clone());
            }
            coll.Guid = this.Guid;
            return coll;
        }

        public object GetObjectByGuid(string guid)
        {
            if (this.Guid == guid)
                return this;

            // Sites are searched in order, and the first match found anywhere in a site's tree is
            // returned.
            foreach (Site obj in this)
            {
                object result = obj.GetObjectByGuid(guid);
                if (result != null)
                    return result;
            }
            return null;
        }

        public bool IsEqual(object obj)
        {
            // Anything other than a SiteCollection, including null, compares unequal.
            SiteCollection sys = obj as SiteCollection;
            if (sys != null)
            {
                if (this.Count == sys.Count)
                {
                    foreach (Site site in this)
                    {
                        // This requires equal counts and, for each site, an equal site of the same
                        // name in sys; a lookup that yields null is rejected by Site.IsEqual.
                        if (!site.IsEqual(sys[site.Name]))
                        {
                            return false;
                        }
                    }
                    return true;
                }
                return false;
            }
            return false;
        }
    }
}
