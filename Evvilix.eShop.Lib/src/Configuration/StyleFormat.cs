/*
 * StyleFormat holds the visual settings of a style: font, size, weight, foreground and background
 * colour, border, and four enum settings. GetHtmlStyle turns these settings into a CSS declaration
 * list, which Style wraps in braces. Clone, Join, IsEqual and Diff provide the copy, overlay,
 * compare and difference operations used by the style classes, and Diff returns null when the
 * format equals the system format. GetHtmlStyle omits null strings, a border of zero or less, and
 * the None, Left and Normal enum values.
 */
using System;
using System.Text;

namespace Evvilix.eShop.Lib.Configuration
{
    /// <exclude/> 
    [Serializable()]
    public class StyleFormat : Sys.Lib.IGuidSupport
    {
        // Fields
        private int m_border;
        private string m_backgroundColor;
        private string m_color;
        private string m_font;
        private string m_fontSize;
        private string m_weight;
        private TextAlignment m_textAlignment;
        private TextDecorations m_textDecoration;
        private TextStyle m_textStyle;
        private VerticalAlignment m_verticalAlignment;

        [System.Xml.Serialization.XmlAttribute]
        public string Font
        {
            get
            {
                return m_font;
            }
            set
            {
                m_font = Sys.Lib.Utils.Utilities.SetString(value);
            }
        }

        [System.Xml.Serialization.XmlAttribute]
        public string FontSize
        {
            get
            {
                return m_fontSize;
            }
            set
            {
                m_fontSize = Sys.Lib.Utils.Utilities.SetString(value);
            }
        }

        [System.Xml.Serialization.XmlAttribute]
        public string Weight
        {
            get
            {
                return m_weight;
            }
            set
            {
                m_weight = Sys.Lib.Utils.Utilities.SetString(value);
            }
        }

        [System.Xml.Serialization.XmlAttribute]
        public int Border
        {
            get
            {
                return m_border;
            }
            set
            {
                m_border = value;
            }
        }

        [System.Xml.Serialization.XmlAttribute]
        public string Color
        {
            get
            {
                return m_color;
            }
            set
            {
                m_color = Sys.Lib.Utils.Utilities.SetString(value);
            }
        }

        [System.Xml.Serialization.XmlAttribute]
        public string BackgroundColor
        {
            get { return m_backgroundColor; }
            set { m_backgroundColor = Sys.Lib.Utils.Utilities.SetString(value); }
        }

        /// <summary>
        /// Gets or sets the text decorations.
        /// </summary>
        /// <value>The text decorations.</value>
        [System.Xml.Serialization.XmlAttribute]
        public TextDecorations TextDecorations
        {
            get
            {
                return m_textDecoration;
            }
            set
            {
                m_textDecoration = value;
            }
        }

        [System.Xml.Serialization.XmlAttribute]
        public TextStyle TextStyle
        {
            get
            {
                return m_textStyle;
            }
            set
            {
                m_textStyle = value;
            }
        }

        [System.Xml.Serialization.XmlAttribute]
        public TextAlignment TextAlignment
        {
            get
            {
                return m_textAlignment;
            }
            set
            {
                m_textAlignment = value;
            }
        }

        [System.Xml.Serialization.XmlAttribute]
        public VerticalAlignment VerticalAlignment
        {
            get
            {
                return m_verticalAlignment;
            }
            set
            {
                m_verticalAlignment = value;
            }
        }

        #region IGuidSupport Members
        /// <summary>
        /// Each instance gets a fresh identifier. Clone copies it, while IsEqual and Join ignore
        /// it.
        /// </summary>
        string m_guid = System.Guid.NewGuid().ToString();
        [System.Xml.Serialization.XmlIgnore]
        public string Guid
        {
            get
            {
                return m_guid;
            }
            set
            {
                m_guid = value;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the html style code.
        /// </summary>
        /// <exclude/> 
        internal string GetHtmlStyle()
        {
            // The capacity of 100 is only a starting size; the builder grows as needed.
            StringBuilder sb = new StringBuilder(100);
            // The font shorthand puts the size before the family. For example, FontSize "12px"
            // with Font "Arial" gives "font: 12px Arial; ", and Font alone gives "font: Arial; ".
            if (m_font != null || m_fontSize != null)
            {
                sb.Append("font: ");
                if (m_fontSize != null)
                {
                    sb.Append(m_fontSize + " ");
                }
                if (m_font != null)
                {
                    sb.Append(m_font);
                }
                sb.Append("; ");
            }
            if (m_weight != null)
            {
                sb.AppendFormat("font-weight: {0}; ", m_weight);
            }
            if (m_color != null)
            {
                // A bare six-digit hex value gets a "#" prefix; for example, "FF0000" becomes
                // "color: #FF0000; ". Named colours such as "red", and three-digit values such as
                // "F00", are written unchanged.
                if (!m_color.StartsWith("#") && IsHex(m_color))
                    sb.AppendFormat("color: #{0}; ", m_color);
                else
                    sb.AppendFormat("color: {0}; ", m_color);
            }

            if (m_backgroundColor != null)
            {
                // The background colour follows the same rule as the foreground colour, so a bare
                // six-digit hex value gains "#".
                if (!m_backgroundColor.StartsWith("#") && IsHex(m_backgroundColor))
                    sb.AppendFormat("background-color: #{0}; ", m_backgroundColor);
                else
                    sb.AppendFormat("background-color: {0}; ", m_backgroundColor);
            }
            // The decorations value is a flag set, and each flag that is present is appended in a
            // fixed order. For example, Underline combined with Overline gives "text-decoration:
            // underline overline; ".
            if (m_textDecoration != TextDecorations.None)
            {
                sb.Append("text-decoration:");
                if ((m_textDecoration & TextDecorations.Blink) == TextDecorations.Blink)
                {
                    sb.Append(" blink");
                }
                if ((m_textDecoration & TextDecorations.LineThrough) == TextDecorations.LineThrough)
                {
                    sb.Append(" line-through");
                }
                if ((m_textDecoration & TextDecorations.Underline) == TextDecorations.Underline)
                {
                    sb.Append(" underline");
                }
                if ((m_textDecoration & TextDecorations.Overline) == TextDecorations.Overline)
                {
                    sb.Append(" overline");
                }
                sb.Append("; ");
            }
            if (m_textAlignment != TextAlignment.Left)
            {
                // The enum member name is written exactly as declared, including its casing.
                sb.AppendFormat("text-align: {0}; ", Enum.GetName(typeof(TextAlignment), m_textAlignment));
            }
            if (m_border > 0)
            {
                // The border is written as a bare number with no unit; for example, 2 gives
                // "border: 2; ".
                sb.AppendFormat("border: {0}; ", m_border);
            }
            if (m_textStyle != TextStyle.Normal)
            {
                sb.AppendFormat("font-style: {0}; ", Enum.GetName(typeof(TextStyle), m_textStyle));
            }

            // A VerticalAlignment value not listed below adds no declaration.
            switch (m_verticalAlignment)
            {
                case VerticalAlignment.Auto:
                    sb.Append("vertical-align: auto; ");
                    break;
                case VerticalAlignment.Baseline:
                    sb.Append("vertical-align: baseline; ");
                    break;
                case VerticalAlignment.Bottom:
                    sb.Append("vertical-align: bottom; ");
                    break;
                case VerticalAlignment.Middle:
                    sb.Append("vertical-align: middle; ");
                    break;
                case VerticalAlignment.Sub:
                    sb.Append("vertical-align: sub; ");
                    break;
                case VerticalAlignment.Super:
                    sb.Append("vertical-align: super; ");
                    break;
                case VerticalAlignment.TextBottom:
                    sb.Append("vertical-align: text-bottom; ");
                    break;
                case VerticalAlignment.TextTop:
                    sb.Append("vertical-align: text-top; ");
                    break;
                case VerticalAlignment.Top:
                    sb.Append("vertical-align: top; ");
                    break;
            }
            return sb.ToString();
        }

        private static bool IsHex(string hexColor)
        {
            // The value must be exactly six hex digits, in either case. "ff00aa" matches, while
            // "#ff00aa", "fff" and "ff00aa0" do not.
            return System.Text.RegularExpressions.Regex.IsMatch(hexColor, @"^([A-F0-9]{6})$", System.Text.RegularExpressions.RegexOptions.CultureInvariant | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }

        public StyleFormat Clone()
        {
            // Every property is copied, including the Guid. The strings and enums are copied as
            // values, so the clone shares no mutable state with this instance.
            StyleFormat ff = new StyleFormat()
            {
                Font = this.Font,
                Border = this.Border,
                BackgroundColor = this.BackgroundColor,
                Color = this.Color,
                FontSize = this.FontSize,
                Guid = this.Guid,
                TextAlignment = TextAlignment,
                TextDecorations = this.TextDecorations,
                TextStyle = TextStyle,
                VerticalAlignment = VerticalAlignment,
                Weight = this.Weight
            };
            return ff;
        }

        /// <summary>
        /// Every property except the Guid is overwritten unconditionally, including with null
        /// strings and zero values. Unlike Text.Join or StyleSheet.Join, a null incoming value
        /// therefore does not keep the existing one.
        /// </summary>
        public void Join(StyleFormat sf)
        {
            if (sf != null)
            {
                this.Font = sf.Font;
                this.Border = sf.Border;
                this.BackgroundColor = sf.BackgroundColor;
                this.Color = sf.Color;
                this.FontSize = sf.FontSize;
                this.TextAlignment = sf.TextAlignment;
                this.TextDecorations = sf.TextDecorations;
                this.TextStyle = sf.TextStyle;
                this.VerticalAlignment = sf.VerticalAlignment;
                this.Weight = sf.Weight;
            }
        }

        public object GetObjectByGuid(string guid)
        {
            if (Guid == guid)
                return this;
            return null;
        }

        public bool IsEqual(StyleFormat styleFormat)
        {
            if (styleFormat == null) return false;

            // Strings are compared ordinally and ignore case, and two nulls count as equal. The
            // Guid is not part of the comparison.
            return (string.Equals(this.Font, styleFormat.Font, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(this.FontSize, styleFormat.FontSize, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(this.Weight, styleFormat.Weight, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(this.Color, styleFormat.Color, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(this.BackgroundColor, styleFormat.BackgroundColor, StringComparison.OrdinalIgnoreCase) &&
                    this.Border == styleFormat.Border &&
                    this.TextDecorations == styleFormat.TextDecorations &&
                    this.TextAlignment == styleFormat.TextAlignment &&
                    this.TextStyle == styleFormat.TextStyle &&
                    this.VerticalAlignment == styleFormat.VerticalAlignment
            );
        }

        public StyleFormat Diff(StyleFormat sysobj)
        {
            // With no system format the full clone is returned, because there is nothing to
            // compare against. An equal format yields null, meaning no override.
            if (sysobj != null && IsEqual(sysobj)) return null;

            return Clone();
        }
        #endregion
    }
}
