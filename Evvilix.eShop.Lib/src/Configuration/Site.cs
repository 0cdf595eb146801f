/*
 * Models a site configuration: name, description, home and logon pages, default culture, design
 * and a credit-card flag, plus collections of cultures, URLs, style sheets and pages, and an
 * ActiveUrl that is not serialized. Join overlays another site onto this one field by field and
 * collection by collection, Diff builds a site holding only what differs from a baseline, and
 * IsEqual, Clone and GetObjectByGuid descend into all four collections. The Pages property keeps
 * its collection sorted by key and sorts again lazily whenever the collection reports itself
 * dirty.
 */
namespace Evvilix.eShop.Lib.Configuration
{
    using System;
    using System.Globalization;
    using System.Xml.Serialization;
    using Evvilix.Sys.Lib;
    using Evvilix.Sys.Lib.Utils;

    [Serializable]
    public class Site : IGuidSupport
    {
        /// <summary>
        /// ActiveUrl is not serialized and is not touched by Clone, Join, Diff or IsEqual, so it
        /// stays only on the instance it was set on.
        /// </summary>
        private Url m_activeUrl;
        private CultureCollection m_Cultures = new CultureCollection();
        private StyleSheetCollection m_DefaultStyleSheets = new StyleSheetCollection();
        private string m_Guid = System.Guid.NewGuid().ToString();
        private bool m_bIsCreditCardEnabled;
        private PageCollection m_Pages = new PageCollection();
        private string m_strDefaultCulture;
        private string m_strDescription;
        private string m_strHomePage;
        private string m_strLogonPage;
        private string m_strName;
        private UrlCollection m_Urls = new UrlCollection();
        private string design;

        public Site()
        {
        }

        public Site(string name)
        {
            this.Name = name;
        }

        public Site(string name, string description)
        {
            this.Name = name;
            this.Description = description;
        }

        [XmlAttribute(AttributeName = "Name")]
        public string Name
        {
            get
            {
                // A site always has a name: when none was set, the first read assigns a new GUID
                // string and keeps it, so later reads return the same value.
                if (m_strName == null)
                    m_strName = System.Guid.NewGuid().ToString();
                return m_strName;
            }
            set
            {
                m_strName = Utilities.SetString(value);
            }
        }

        [XmlAttribute]
        public string DefaultCulture
        {
            get
            {
                return m_strDefaultCulture;
            }
            set
            {
                m_strDefaultCulture = Utilities.SetString(value);
            }
        }

        [XmlAttribute]
        public string HomePage
        {
            get
            {
                return m_strHomePage;
            }
            set
            {
                m_strHomePage = Utilities.SetString(value);
            }
        }

        [XmlAttribute]
        public string LogonPage
        {
            get
            {
                return m_strLogonPage;
            }
            set
            {
                m_strLogonPage = Utilities.SetString(value);
            }
        }

        [XmlAttribute]
        public bool CreditCardEnabled
        {
            get
            {
                return m_bIsCreditCardEnabled;
            }
            set
            {
                m_bIsCreditCardEnabled = value;
            }
        }

        [XmlAttribute]
        public string Design
        {
            get
            {
                return this.design;
            }
            set
            {
                this.design = Utilities.SetString(value);
            }
        }

        [XmlElement(ElementName = "Description")]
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

        [XmlArray(ElementName = "Urls"), XmlArrayItem(ElementName = "Url", Type = typeof(Url))]
        public UrlCollection Urls
        {
            get
            {
                return m_Urls;
            }
            set
            {
                // As with the other collection properties, null clears the current collection in
                // place instead of storing null.
                if (value == null)
                {
                    m_Urls.Clear();
                }
                else
                {
                    m_Urls = value;
                }
            }
        }

        [XmlArray(ElementName = "StyleSheets"), XmlArrayItem(typeof(StyleSheet), ElementName = "StyleSheet")]
        public StyleSheetCollection StyleSheets
        {
            get
            {
                return m_DefaultStyleSheets;
            }
            set
            {
                if (value == null)
                {
                    m_DefaultStyleSheets.Clear();
                }
                else
                {
                    m_DefaultStyleSheets = value;
                }
            }
        }

        [XmlArray(ElementName = "Cultures"), XmlArrayItem(typeof(Culture), ElementName = "Culture")]
        public CultureCollection Cultures
        {
            get
            {
                return m_Cultures;
            }
            set
            {
                if (value == null)
                {
                    m_Cultures.Clear();
                }
                else
                {
                    m_Cultures = value;
                }
            }
        }

        [XmlArray(ElementName = "Pages"), XmlArrayItem(typeof(Page), ElementName = "Page")]
        public PageCollection Pages
        {
            get
            {
                // SortKey runs only when the collection is flagged as changed; clearing IsDirty
                // afterwards stops it from sorting on every read.
                if (m_Pages.IsDirty)
                {
                    m_Pages.SortKey();
                    m_Pages.IsDirty = false;
                }
                return m_Pages;
            }
            set
            {
                if (value == null)
                {
                    // An emptied collection has nothing to sort, so the dirty flag is just reset.
                    m_Pages.Clear();
                    m_Pages.IsDirty = false;
                }
                else
                {
                    // A newly assigned collection is sorted at once, so the getter does not have
                    // to sort it.
                    m_Pages = value;
                    m_Pages.SortKey();
                    m_Pages.IsDirty = false;
                }
            }
        }

        [XmlIgnore]
        public Url ActiveUrl
        {
            get
            {
                return m_activeUrl;
            }
            set
            {
                m_activeUrl = value;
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
            // Both sides must be non-null, and the match ignores case under the invariant culture.
            if ((name != null) && (Name != null))
                if (string.Compare(name, this.Name, true, CultureInfo.InvariantCulture) == 0)
                    return true;
            return false;
        }

        public Site Clone()
        {
            // Every serialized field is copied; ActiveUrl is not.
            Site site = new Site();
            site.CreditCardEnabled = this.CreditCardEnabled;
            site.Cultures = this.Cultures.Clone();
            site.DefaultCulture = this.DefaultCulture;
            site.Description = this.Description;
            site.Guid = this.Guid;
            site.HomePage = this.HomePage;
            site.LogonPage = this.LogonPage;
            site.Name = this.Name;
            // Reading Pages here first sorts the source if it is dirty, and assigning the clone
            // sorts it again through the setter.
            site.Pages = this.Pages.Clone();
            site.StyleSheets = this.StyleSheets.Clone();
            site.Urls = this.Urls.Clone();
            // design is written to the field directly, while the other strings go through their
            // property setters.
            site.design = this.Design;
            return site;
        }

        public void Join(Site s)
        {
            if (s != null)
            {
                // Each string is replaced only when s has a value, so a null in the overlay keeps
                // this site's setting. Join never changes Name.
                this.m_strDescription = s.Description ?? this.m_strDescription;
                this.m_strLogonPage = s.LogonPage ?? this.m_strLogonPage;
                this.m_strHomePage = s.HomePage ?? this.m_strHomePage;
                this.m_strDefaultCulture = s.DefaultCulture ?? this.m_strDefaultCulture;
                this.design = s.Design ?? this.design;
                // The flag is a bool and cannot be absent, so s's value always wins.
                this.m_bIsCreditCardEnabled = s.CreditCardEnabled;
                // Collections are merged member by member through their own Join methods, and
                // items found only in s are added.
                this.m_Cultures.Join(s.Cultures);
                this.m_Urls.Join(s.Urls);
                this.m_DefaultStyleSheets.Join(s.StyleSheets);
                // Join works on the field, not through the Pages getter, so no sort happens here;
                // the next read of Pages sorts only if the collection reports itself dirty.
                this.m_Pages.Join(s.Pages);
            }
        }

        public Site Diff(Site sysobj)
        {
            if (sysobj != null)
            {
                // Equal sites yield null so that SiteCollection.Diff can drop them.
                if (!this.IsEqual(sysobj))
                {
                    Site site = new Site();
                    // Name is always copied so the partial site can be matched to its baseline by
                    // name.
                    site.Name = this.Name;
                    // Each string is carried only when it is set here and differs from sysobj's,
                    // using an exact, case-sensitive comparison.
                    if (this.Description != null && this.Description != sysobj.Description)
                        site.Description = this.Description;
                    if (this.LogonPage != null && this.LogonPage != sysobj.LogonPage)
                        site.LogonPage = this.LogonPage;
                    if (this.HomePage != null && this.HomePage != sysobj.HomePage)
                        site.HomePage = this.HomePage;
                    if (this.DefaultCulture != null && this.DefaultCulture != sysobj.DefaultCulture)
                        site.DefaultCulture = this.DefaultCulture;
                    if (this.Design != null && this.Design != sysobj.Design)
                        site.Design = this.Design;
                    // The flag and the four collection differences are always set, even when a
                    // collection has no differences.
                    site.CreditCardEnabled = this.CreditCardEnabled;
                    site.Cultures = this.Cultures.Diff(sysobj.Cultures);
                    site.Urls = this.Urls.Diff(sysobj.Urls);
                    site.StyleSheets = this.StyleSheets.Diff(sysobj.StyleSheets);
                    site.Pages = this.Pages.Diff(sysobj.Pages);
                    // Keeping the Guid lets GetObjectByGuid find the partial site under the
                    // original's identifier.
                    site.Guid = Guid;
                    return site;
                }
                return null;
            }
            // With no baseline the whole site is returned as a copy.
            return this.Clone();
        }

        public bool IsEqual(object obj)
        {
            Site site = obj as Site;
            if (site != null)
            {
                // Name, LogonPage, HomePage, DefaultCulture and Design are compared ignoring case,
                // but Description must match case-sensitively. Example: LogonPage "Login" against
                // "login" compares equal, so if nothing else differs, Diff returns null;
                // Description "Shop" against "shop" makes the sites unequal. ActiveUrl and Guid
                // take no part.
                if ((string.Compare(this.Name, site.Name, true, CultureInfo.InvariantCulture) == 0) &&
                    (string.Compare(this.Description, site.Description, false, CultureInfo.InvariantCulture) == 0) &&
                    (string.Compare(this.LogonPage, site.LogonPage, true, CultureInfo.InvariantCulture) == 0) &&
                    (string.Compare(this.HomePage, site.HomePage, true, CultureInfo.InvariantCulture) == 0) &&
                    (string.Compare(this.DefaultCulture, site.DefaultCulture, true, CultureInfo.InvariantCulture) == 0) &&
                    (string.Compare(this.Design, site.Design, true, CultureInfo.InvariantCulture) == 0) &&
                    (this.CreditCardEnabled == site.CreditCardEnabled) &&
                    (this.Cultures.IsEqual(site.Cultures)) &&
                    (this.Urls.IsEqual(site.Urls)) &&
                    (this.StyleSheets.IsEqual(site.StyleSheets)) &&
                    (this.Pages.IsEqual(site.Pages)))
                {
                    return true;
                }
            }
            return false;

        }

        public object GetObjectByGuid(string guid)
        {
            if (this.Guid == guid)
                return this;

            // The search order is cultures, pages, style sheets, then URLs; the first non-null
            // result is returned, and the URL lookup's result, possibly null, ends the search.
            object obj = this.Cultures.GetObjectByGuid(guid);
            if (obj != null)
                return obj;
            obj = this.Pages.GetObjectByGuid(guid);
            if (obj != null)
                return obj;
            obj = this.StyleSheets.GetObjectByGuid(guid);
            if (obj != null)
                return obj;
            return this.Urls.GetObjectByGuid(guid);
        }
    }
}
