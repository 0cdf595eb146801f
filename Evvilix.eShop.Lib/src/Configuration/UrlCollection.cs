/*
 * Stores URLs in a SmartCollection keyed by UniqueId, which is each URL's Guid rather than its
 * address, and applies the Url operations to the whole set. Join, Diff and IsEqual look each URL
 * up in the other collection by that key, so only URLs that share a Guid are treated as the same
 * entry; the others are added, copied whole or counted as mismatches.
 */
namespace Evvilix.eShop.Lib.Configuration
{
    using System;
    using Evvilix.Sys.Lib;
    using Evvilix.Sys.Lib.Collection;

    [Serializable]
    public class UrlCollection : SmartCollection, IGuidSupport
    {
        private string m_Guid = System.Guid.NewGuid().ToString();

        public UrlCollection()
            : base(typeof(Url), "UniqueId", true, true)
        {
        }

        public UrlCollection(bool synchronized)
            : base(typeof(Url), "UniqueId", true, synchronized)
        {
        }

        [System.Xml.Serialization.XmlIgnore]
        public string Guid
        {
            get { return m_Guid; }
            set { m_Guid = value; }
        }

        public void Join(UrlCollection uc)
        {
            if (uc != null)
            {
                foreach (Url url in uc)
                {
                    // The lookup uses the Guid, not the address, so a URL with the same Value but
                    // a different Guid is added as a second entry.
                    Url u = (Url)this[url.UniqueId];
                    if (u != null)
                    {
                        u.Join(url);
                    }
                    else
                    {
                        // The incoming Url object itself is added and is then shared by both
                        // collections.
                        this.Add(url);
                    }
                }
            }
        }

        public UrlCollection Diff(UrlCollection uc)
        {
            if (uc != null)
            {
                UrlCollection coll = new UrlCollection();
                foreach (Url url in this)
                {
                    // URLs in uc whose Guid does not appear here are never visited.
                    Url u = (Url)uc[url.UniqueId];
                    if (u != null)
                    {
                        Url new_url = url.Diff(u);
                        // Null means the URL is unchanged; only changed or unmatched URLs are
                        // kept.
                        if (new_url != null)
                            coll.Add(new_url);
                    }
                    else
                    {
                        coll.Add(url.Clone());
                    }
                }
                // The result keeps this collection's Guid.
                coll.Guid = this.Guid;
                return coll;
            }
            return this.Clone();
        }

        public UrlCollection Clone()
        {
            UrlCollection coll = new UrlCollection();
            foreach (Url url in this)
            {
                coll.Add(url.Clone());
            }
            coll.Guid = this.Guid;
            return coll;
        }

        public bool IsEqual(object obj)
        {
            // Anything other than a UrlCollection, including null, compares unequal.
            UrlCollection urls = obj as UrlCollection;
            if (urls != null)
            {
                if (this.Count == urls.Count)
                {
                    foreach (Url url in this)
                    {
                        // A lookup that yields null is rejected by Url.IsEqual, so with equal
                        // counts every URL needs an equal partner that has the same Guid.
                        if (!url.IsEqual(urls[url.UniqueId]))
                            return false;
                    }
                    return true;
                }
                return false;
            }
            return false;
        }

        public object GetObjectByGuid(string guid)
        {
            if (this.Guid == guid)
                return this;

            // Returns the first URL whose Guid matches, in collection order.
            foreach (Url obj in this)
            {
                object result = obj.GetObjectByGuid(guid);
                if (result != null)
                    return result;
            }
            return null;
        }
    }
}
