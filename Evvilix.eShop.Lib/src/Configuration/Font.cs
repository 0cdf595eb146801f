/*
 * Represents a named font setting used in layered configuration. Join overlays another font's
 * value onto this one, Diff reduces this font to what differs from a baseline font, and IsEqual
 * decides when two fonts match. Clone and Diff copy the Guid to their results, so GetObjectByGuid
 * still finds a derived copy under the source's identifier.
 */
namespace Evvilix.eShop.Lib.Configuration
{
    using System;
    using Evvilix.Sys.Lib;
    using Evvilix.Sys.Lib.Utils;

    [Serializable]
    public class Font : IGuidSupport
    {
        private string m_fontValue;
        private string m_name;
        private string m_guid;

        public Font()
        {
            // Each font gets its own identifier at construction; Clone and Diff overwrite it
            // afterwards with the source's Guid.
            this.m_guid = System.Guid.NewGuid().ToString();
        }

        public Font(string name, string fontvalue)
        {
            this.m_name = name;
            this.m_fontValue = fontvalue;
            this.m_guid = System.Guid.NewGuid().ToString();
        }

        [System.Xml.Serialization.XmlAttribute]
        public string Name
        {
            get { return m_name; }
            set { m_name = Utilities.SetString(value); }
        }

        [System.Xml.Serialization.XmlAttribute]
        public string FontValue
        {
            get { return m_fontValue; }
            set { m_fontValue = Utilities.SetString(value); }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string Guid
        {
            get { return m_guid; }
            set { m_guid = value; }
        }

        public bool IsEqualName(string fontName)
        {
            return string.Equals(fontName, this.m_name, StringComparison.OrdinalIgnoreCase);
        }

        public void Join(Font f)
        {
            // A null argument leaves this font unchanged.
            if (f != null)
            {
                // Only the value is merged and the name stays; a null value in f keeps the current
                // one.
                this.m_fontValue = f.FontValue ?? this.m_fontValue;
            }
        }

        public Font Diff(Font sysobj)
        {
            if (sysobj != null)
            {
                // Example: the same name with values "12px" and "14px" makes the fonts unequal, so
                // a partial font is built; equal fonts yield null, meaning there is nothing to
                // record.
                if (!this.IsEqual(sysobj))
                {
                    Font fonttemp = new Font();
                    fonttemp.Guid = this.Guid;
                    // The value is carried only when it is set here and differs from sysobj's; the
                    // result gets no Name.
                    if (this.FontValue != null && this.FontValue != sysobj.FontValue)
                        fonttemp.FontValue = this.FontValue;
                    return fonttemp;

                }
                return null;
            }
            // With no baseline the whole font counts as different, so a full copy is returned.
            return this.Clone();
        }

        public bool IsEqual(Font font)
        {
            if (font == null)
                return false;
            // Names match ignoring case ("Arial" equals "ARIAL"), but values must match exactly,
            // case included.
            return string.Equals(this.Name, font.Name, StringComparison.OrdinalIgnoreCase) &&
                   string.Equals(this.FontValue, font.FontValue, StringComparison.Ordinal);
        }

        public Font Clone()
        {
            return new Font
            {
                Name = this.Name,
                FontValue = this.FontValue,
                Guid = this.Guid
            };
        }

        public object GetObjectByGuid(string guid)
        {
            if (this.Guid == guid)
                return this;

            return null;
        }
    }
}
