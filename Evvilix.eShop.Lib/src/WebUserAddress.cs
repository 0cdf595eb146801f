/*
 * Holds one user address whose settable text fields all normalise input the same way: trim it,
 * turn empty text into null and cut it to a fixed maximum length. Each setter compares the
 * normalised value with the stored one and ORs the result into a shared change flag, which stays
 * set until Validate clears it. GetXml and CreateWebUserAddress move the address to and from an
 * attribute-only XML fragment without a declaration, and both return null on any failure. Copy
 * duplicates the fields without going through the setters.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Evvilix.Sys.Lib;
using System.Text;
using System;
using System.Globalization;
namespace Evvilix.eShop.Lib
{
    [Serializable]
    public class WebUserAddress
    {
        /// <summary>
        /// Set by any setter that stores a different normalised value; only Validate resets it, so
        /// it covers all edits since that call.
        /// </summary>
        private bool m_bChanged;
        private string m_strAddress1;
        private string m_strAddress2;
        private string m_strAddress3;
        private string m_strAddress4;
        private string m_strCountry;
        private string m_strCulture;
        private string m_strEmail;
        private string m_strFax;
        private string m_strHomepage;
        private string m_strId;
        private string m_strMobilePhone;
        private string m_strName;
        private string m_strPhone;
        private string m_strPlace;
        private string m_strStateOrRegion;
        private string m_strZipCode;

        /// <summary>
        /// Starts with all fields null and Changed false.
        /// </summary>
        public WebUserAddress()
        {
        }

        /// <summary>
        /// ID on the address. This ID is unique for each address (on a user level). It is set from eShop.
        /// </summary>
        [XmlAttribute()]
        public string Id
        {
            // Returns null when the field was never set or when the last assignment was empty or
            // whitespace.
            get { return m_strId; }
            // Trimmed and cut to 16 characters; because the comparison uses the normalised value,
            // setting " A1 " over a stored "A1" leaves Changed untouched.
            set
            {
                if (value != null)
                {
                    value = value.Trim();
                    if (value.Length == 0) value = null;
                    else if (value.Length > 16) value = value.Substring(0, 16);
                }
                // Computed before the assignment so the old and new normalised values can be
                // compared; the |= keeps an earlier true.
                m_bChanged |= m_strId != value;
                m_strId = value;
            }
        }

        /// <summary>
        /// Name 1 in the address
        /// </summary>
        [XmlAttribute()]
        public string Name
        {
            get { return m_strName; }
            // Limited to 80 characters; whitespace-only input clears the field to null, which
            // counts as a change if a value was stored.
            set
            {
                if (value != null)
                {
                    value = value.Trim();
                    if (value.Length == 0) value = null;
                    else if (value.Length > 80) value = value.Substring(0, 80);
                }
                m_bChanged |= m_strName != value;
                m_strName = value;
            }
        }

        /// <summary>
        /// Address 1 
        /// </summary>
        [XmlAttribute()]
        public string Address1
        {
            get { return m_strAddress1; }
            // Same rule as Name: trimmed, empty becomes null, and longer text is cut to its first
            // 80 characters.
            set
            {
                if (value != null)
                {
                    value = value.Trim();
                    if (value.Length == 0) value = null;
                    else if (value.Length > 80) value = value.Substring(0, 80);
                }
                m_bChanged |= m_strAddress1 != value;
                m_strAddress1 = value;
            }
        }

        /// <summary>
        /// Address 2 
        /// </summary>
        [XmlAttribute()]
        public string Address2
        {
            get { return m_strAddress2; }
            // Same 80-character limit as the other address lines.
            set
            {
                if (value != null)
                {
                    value = value.Trim();
                    if (value.Length == 0) value = null;
                    else if (value.Length > 80) value = value.Substring(0, 80);
                }
                m_bChanged |= m_strAddress2 != value;
                m_strAddress2 = value;
            }
        }

        /// <summary>
        /// Address 3 
        /// </summary>
        [XmlAttribute()]
        public string Address3
        {
            get { return m_strAddress3; }
            // Text is trimmed before it is measured, so leading and trailing spaces do not count
            // toward the 80 characters.
            set
            {
                if (value != null)
                {
                    value = value.Trim();
                    if (value.Length == 0) value = null;
                    else if (value.Length > 80) value = value.Substring(0, 80);
                }
                m_bChanged |= m_strAddress3 != value;
                m_strAddress3 = value;
            }
        }

        /// <summary>
        /// Address 4 
        /// </summary>
        [XmlAttribute()]
        public string Address4
        {
            get { return m_strAddress4; }
            // The last address line follows the same 80-character rule.
            set
            {
                if (value != null)
                {
                    value = value.Trim();
                    if (value.Length == 0) value = null;
                    else if (value.Length > 80) value = value.Substring(0, 80);
                }
                m_bChanged |= m_strAddress4 != value;
                m_strAddress4 = value;
            }
        }

        /// <summary>
        /// StateOrRegion in the address - up to 25 characters
        /// </summary>
        [XmlAttribute()]
        public string StateRegion
        {
            get { return m_strStateOrRegion; }
            // Truncation is silent: a 30-character input keeps its first 25 characters and raises
            // no error.
            set
            {
                if (value != null)
                {
                    value = value.Trim();
                    if (value.Length == 0) value = null;
                    else if (value.Length > 25) value = value.Substring(0, 25);
                }
                m_bChanged |= m_strStateOrRegion != value;
                m_strStateOrRegion = value;
            }
        }

        /// <summary>
        /// ZipCode in the address - up to 25 characters
        /// </summary>
        [XmlAttribute()]
        public string ZipCode
        {
            get { return m_strZipCode; }
            // Same silent 25-character cut as StateRegion; spaces inside the code stay, and only
            // the ends are trimmed.
            set
            {
                if (value != null)
                {
                    value = value.Trim();
                    if (value.Length == 0) value = null;
                    else if (value.Length > 25) value = value.Substring(0, 25);
                }
                m_bChanged |= m_strZipCode != value;
                m_strZipCode = value;
            }
        }

        /// <summary>
        /// Place in the address
        /// </summary>
        [XmlAttribute()]
        public string Place
        {
            get { return m_strPlace; }
            // Place has the shortest free-text limit, 20 characters.
            set
            {
                if (value != null)
                {
                    value = value.Trim();
                    if (value.Length == 0) value = null;
                    else if (value.Length > 20) value = value.Substring(0, 20);
                }
                m_bChanged |= m_strPlace != value;
                m_strPlace = value;
            }
        }

        /// <summary>
        /// Country in the address. The value is stored in uppercase due to requirements from webMethods.
        /// </summary>
        [XmlAttribute()]
        public string Country
        {
            get { return m_strCountry; }
            // Unlike the other setters, input shorter than two characters becomes null, and longer
            // input keeps only its first two characters, upper-cased with invariant rules: " se "
            // gives "SE" and "Sweden" gives "SW".
            set
            {
                if (value != null)
                {
                    value = value.Trim();
                    if (value.Length > 1) value = value.Substring(0, 2).ToUpper(CultureInfo.InvariantCulture);
                    else value = null;
                }
                m_bChanged |= m_strCountry != value;
                m_strCountry = value;
            }
        }

        /// <summary>
        /// The prefered culture.
        /// </summary>
        [XmlAttribute()]
        public string Culture
        {
            get { return m_strCulture; }
            // Cut to 7 characters, so "en-US" is kept whole while "zh-Hans-CN" becomes "zh-Hans";
            // no check is made that the text is a valid culture name.
            set
            {
                if (value != null)
                {
                    value = value.Trim();
                    if (value.Length == 0) value = null;
                    else if (value.Length > 7) value = value.Substring(0, 7);
                }
                m_bChanged |= m_strCulture != value;
                m_strCulture = value;
            }
        }

        /// <summary>
        /// The phone number
        /// </summary>
        [XmlAttribute()]
        public string Phone
        {
            get { return m_strPhone; }
            // Phone, Fax and MobilePhone share a 30-character limit, and the text is not checked
            // for digits or format.
            set
            {
                if (value != null)
                {
                    value = value.Trim();
                    if (value.Length == 0) value = null;
                    else if (value.Length > 30) value = value.Substring(0, 30);
                }
                m_bChanged |= m_strPhone != value;
                m_strPhone = value;
            }
        }

        /// <summary>
        /// The fax number
        /// </summary>
        [XmlAttribute()]
        public string Fax
        {
            get { return m_strFax; }
            // Same 30-character rule as Phone.
            set
            {
                if (value != null)
                {
                    value = value.Trim();
                    if (value.Length == 0) value = null;
                    else if (value.Length > 30) value = value.Substring(0, 30);
                }
                m_bChanged |= m_strFax != value;
                m_strFax = value;
            }
        }

        /// <summary>
        /// The mobile number
        /// </summary>
        [XmlAttribute()]
        public string MobilePhone
        {
            get { return m_strMobilePhone; }
            // Same 30-character limit as Phone and Fax.
            set
            {
                if (value != null)
                {
                    value = value.Trim();
                    if (value.Length == 0) value = null;
                    else if (value.Length > 30) value = value.Substring(0, 30);
                }
                m_bChanged |= m_strMobilePhone != value;
                m_strMobilePhone = value;
            }
        }

        /// <summary>
        /// The e-mail address - up to 64 characters
        /// </summary>
        [XmlAttribute()]
        public string Email
        {
            get { return m_strEmail; }
            // Only length is enforced, at 64 characters after trimming; the content is not checked
            // for a valid address form.
            set
            {
                if (value != null)
                {
                    value = value.Trim();
                    if (value.Length == 0) value = null;
                    else if (value.Length > 64) value = value.Substring(0, 64);
                }
                m_bChanged |= m_strEmail != value;
                m_strEmail = value;
            }
        }

        /// <summary>
        /// The home page for the entered person - up to 256 characters.
        /// </summary>
        [XmlAttribute()]
        public string HomePage
        {
            get { return m_strHomepage; }
            // The longest limit in the class, 256 characters after trimming.
            set
            {
                if (value != null)
                {
                    value = value.Trim();
                    if (value.Length == 0) value = null;
                    else if (value.Length > 256) value = value.Substring(0, 256);
                }
                m_bChanged |= m_strHomepage != value;
                m_strHomepage = value;
            }
        }

        /// <summary>
        /// Returns true if something has been changed since the last time this remote object was validated.
        /// </summary>
        [XmlIgnore()]
        public bool Changed
        {
            // Excluded from XML; because XmlSerializer fills a new instance through these setters,
            // an address just read by CreateWebUserAddress reports true if any attribute had a
            // value.
            get { return m_bChanged; }
        }

        /// <summary>
        /// Resets the Changed flag so that Changed will return false the next time it's called.
        /// </summary>
        public void Validate()
        {
            // Only clears the flag; the stored values stay as they are.
            m_bChanged = false;
        }

        /// <summary>
        /// Gets the Xml string for this WebUserAddress.
        /// </summary>
        public string GetXml()
        {
            // Serialises into memory, decodes the bytes as UTF-8 and strips the XML declaration
            // through the first "?>", so the result begins at the element.
            using (MemoryStream m = new MemoryStream(500))
            {
                try
                {
                    XmlSerializer x = new XmlSerializer(typeof (WebUserAddress));
                    // A single empty qualified name suppresses the default xsi and xsd namespace
                    // attributes on the root element.
                    XmlQualifiedName[] nss = new XmlQualifiedName[1] {XmlQualifiedName.Empty};
                    XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces(nss);
                    x.Serialize(m, this, namespaces);
                    string s = Encoding.UTF8.GetString(m.ToArray());
                    int i = s.IndexOf("?>");
                    return i>0?s.Substring(i+2):s;
                }
                catch {}
            }
            // Reached only when serialisation threw, so null means the address could not be
            // written.
            return null;
        }

        /// <summary>
        /// Creates a new instance of the WebUserAddress class.
        /// </summary>
        /// <param name="xml">The XML for the WebUserAddress.</param>
        public static WebUserAddress CreateWebUserAddress(string xml)
        {
            // Null input returns null without parsing.
            if (xml != null)
            {
                try
                {
                    // The fragment from GetXml has no declaration, so one is put before it before
                    // the text is encoded as UTF-8 bytes for the serializer.
                    byte[] bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?>" + xml);
                    using (MemoryStream m = new MemoryStream(bytes))
                    {
                        var x = new XmlSerializer(typeof (WebUserAddress));
                        return (WebUserAddress) x.Deserialize(m);
                    }
                }
                catch {}
            }
            // Null also results from any exception during parsing, so malformed XML and a null
            // argument look the same to the caller.
            return null;
        }

        /// <summary>
        /// Make a copy of this address with all properties set to the same value.
        /// </summary>
        public WebUserAddress Copy()
        {
            // Copies the backing fields directly instead of using the setters, so the values are
            // taken as already normalised and the copy starts with Changed false, whatever the
            // flag on this instance is.
            WebUserAddress newAddress = new WebUserAddress();
            newAddress.m_strName = m_strName;
            newAddress.m_strAddress1 = m_strAddress1;
            newAddress.m_strAddress2 = m_strAddress2;
            newAddress.m_strAddress3 = m_strAddress3;
            newAddress.m_strAddress4 = m_strAddress4;
            newAddress.m_strStateOrRegion = m_strStateOrRegion;
            newAddress.m_strZipCode = m_strZipCode;
            newAddress.m_strPlace = m_strPlace;
            newAddress.m_strCountry = m_strCountry;
            newAddress.m_strCulture = m_strCulture;
            newAddress.m_strPhone = m_strPhone;
            newAddress.m_strFax = m_strFax;
            newAddress.m_strMobilePhone = m_strMobilePhone;
            newAddress.m_strEmail = m_strEmail;
            newAddress.m_strHomepage = m_strHomepage;
            // All sixteen text fields are copied, Id included, so the copy serialises to the same
            // XML.
            newAddress.m_strId = m_strId;
            return newAddress;
        }
    }
}
