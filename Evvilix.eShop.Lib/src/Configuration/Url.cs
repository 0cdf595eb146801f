/*
 * Describes a site URL: the address itself as XML text, plus attributes for a guest web user, a
 * new-user template, a new-user import profile and a design. It follows the same pattern as the
 * other configuration types: Join merges another URL's address into this one, Diff reduces this
 * URL to a copy that records what differs from a baseline, IsEqual compares all five strings
 * exactly, and Clone copies them along with the Guid. UniqueId exposes the Guid as the key
 * UrlCollection uses to pair URLs.
 */
namespace Evvilix.eShop.Lib.Configuration
{
    using System;
    using System.Globalization;
    using System.Xml.Serialization;
    using Evvilix.Sys.Lib;
    using Evvilix.Sys.Lib.Utils;

    [Serializable]
    public class Url : IGuidSupport
    {
        private string m_strGuestWebUser;
        private string m_strNewUserImportProfile;
        private string m_strNewUserTemplate;
        private string m_strValue;
        /// <summary>
        /// The Guid is generated per instance and is not serialized, so a URL read from XML gets a
        /// new value unless one is set afterwards.
        /// </summary>
        private string m_Guid = System.Guid.NewGuid().ToString();
        private string design;

        public Url()
        {
        }

        public Url(string value)
        {
            this.Value = value;
        }

        [XmlIgnore]
        public string UniqueId
        {
            // Returns the same value as Guid. Because UrlCollection keys on this property, two Url
            // objects pair up in Join, Diff and IsEqual only when they share a Guid, as a clone
            // and its source do.
            get
            {
                return m_Guid;
            }
        }

        [XmlAttribute]
        public string GuestWebUser
        {
            get
            {
                return m_strGuestWebUser;
            }
            set
            {
                m_strGuestWebUser = Utilities.SetString(value);
            }
        }

        [XmlAttribute]
        public string NewUserTemplate
        {
            get
            {
                return m_strNewUserTemplate;
            }
            set
            {
                m_strNewUserTemplate = Utilities.SetString(value);
            }
        }

        [XmlAttribute]
        public string NewUserImportProfile
        {
            get
            {
                return m_strNewUserImportProfile;
            }
            set
            {
                m_strNewUserImportProfile = Utilities.SetString(value);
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

        [XmlText]
        public string Value
        {
            get
            {
                return m_strValue;
            }
            set
            {
                m_strValue = Utilities.SetString(value);
            }
        }

        [XmlIgnore]
        public string Guid
        {
            get { return m_Guid; }
            set { m_Guid = value; }
        }

        public bool IsEqualGuestWebUser(string guestWebUser)
        {
            // Matches ignoring case under the invariant culture, and two nulls count as equal.
            if (String.Compare(guestWebUser, this.m_strGuestWebUser, true, CultureInfo.InvariantCulture) == 0)
                return true;
            return false;
        }

        public bool IsEqualNewUserTemplate(string newUserTemplate)
        {
            // Uses an ordinal, case-insensitive match, so a null argument matches only an unset
            // template.
            return string.Equals(newUserTemplate, this.m_strNewUserTemplate, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsEqualNewUserImportProfile(string newUserImportProfile)
        {
            return string.Equals(newUserImportProfile, this.m_strNewUserImportProfile, StringComparison.OrdinalIgnoreCase);
        }

        public void Join(Url u)
        {
            if (u != null)
            {
                // Only the address is merged; a null Value in u keeps the current one, and the
                // four attributes stay as they are.
                this.m_strValue = u.Value ?? this.m_strValue;
            }
        }

        public Url Diff(Url u)
        {
            if (u != null)
            {
                // Equal URLs yield null so that UrlCollection.Diff can drop them.
                if (!this.IsEqual(u))
                {
                    Url url = new Url();
                    // The Guid and the four attributes are always copied, so the partial URL keeps
                    // its key and settings.
                    url.Guid = this.Guid;
                    url.GuestWebUser = this.GuestWebUser;
                    url.NewUserTemplate = this.NewUserTemplate;
                    url.NewUserImportProfile = this.NewUserImportProfile;
                    url.Design = this.Design;
                    // The address is carried only when it is set and differs. Example: if only
                    // GuestWebUser differs, the result has every attribute but a null Value.
                    if (this.Value != null && this.Value != u.Value)
                        url.Value = this.Value;
                    return url;

                }

                return null;
            }
            // With no baseline the full URL is returned as a copy.
            return this.Clone();
        }

        public bool IsEqual(object obj)
        {
            Url url = obj as Url;
            if (url != null)
            {
                // All five strings must match case-sensitively, and string.Compare counts two
                // nulls as equal.
                if ((string.Compare(this.Value, url.Value, false, CultureInfo.InvariantCulture) == 0) &&
                    (string.Compare(this.GuestWebUser, url.GuestWebUser, false, CultureInfo.InvariantCulture) == 0) &&
                    (string.Compare(this.NewUserTemplate, url.NewUserTemplate, false, CultureInfo.InvariantCulture) == 0) &&
                    (string.Compare(this.NewUserImportProfile, url.NewUserImportProfile, false, CultureInfo.InvariantCulture) == 0) &&
                    (string.Compare(this.Design, url.Design, false, CultureInfo.InvariantCulture) == 0))
                {
                    return true;
                }
            }
            return false;
        }

        public Url Clone()
        {
            Url url = new Url();
            // Keeping the Guid also keeps UniqueId, so the copy still pairs with its source in
            // UrlCollection lookups.
            url.Guid = Guid;
            url.Value = this.Value;
            url.GuestWebUser = this.GuestWebUser;
            url.NewUserTemplate = this.NewUserTemplate;
            url.NewUserImportProfile = this.NewUserImportProfile;
            url.Design = this.Design;
            return url;
        }

        public object GetObjectByGuid(string guid)
        {
            if (this.Guid == guid)
            {
                return this;
            }
            return null;
        }
    }
}
