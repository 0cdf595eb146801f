/*
 * Style is a named, serializable style entry that can carry a StyleFormat and a selectable flag,
 * and it renders itself as a stylesheet rule through GetHtmlStyle. Join, IsEqual, Diff and Clone
 * let a configured style be layered over, compared with and reduced against a system style.
 * IsEqual compares the name without regard to case, then the flag, then the format. Diff returns
 * null for a style that matches, and otherwise returns a copy in which a format is kept only if it
 * differs. Clone and Diff carry the Guid over, so GetObjectByGuid still finds the copy under the
 * same identifier.
 */
using System;

namespace Evvilix.eShop.Lib.Configuration
{
    /// <exclude/> 
    [Serializable()]
    public class Style : IComparable, Sys.Lib.IGuidSupport
    {
        #region Private Members

        private bool m_selectable = false;
        private string m_name;
        private StyleFormat m_styleFormat;
        /// <summary>
        /// Each instance gets a fresh identifier from its field initializer. The Guid property is
        /// XmlIgnore, so a deserialized instance receives a new value unless code assigns one.
        /// </summary>
        private string m_guid = System.Guid.NewGuid().ToString();

        #endregion

        #region Constructor, Destructor, Finalizer

        public Style() { }

        public Style(string name)
        {
            Name = name;
        }

        public Style(string name, StyleFormat format)
        {
            Name = name;
            m_styleFormat = format;
        }

        public Style(string name, StyleFormat format, bool selectable)
        {
            Name = name;
            m_styleFormat = format;
            m_selectable = selectable;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the style name.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = Sys.Lib.Utils.Utilities.SetString(value);
            }
        }

        /// <summary>
        /// Gets or sets selectable.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public bool Selectable
        {
            get
            {
                return m_selectable;
            }
            set
            {
                m_selectable = value;
            }
        }

        public StyleFormat StyleFormat
        {
            get { return m_styleFormat; }
            set { m_styleFormat = value; }
        }

        #endregion

        #region IComparable Members

        public int CompareTo(object obj)
        {
            Style style = obj as Style;

            // A null argument, or one that is not a Style, makes this instance sort after it,
            // because the method returns 1.
            if (style == null) return 1;

            // The comparison ignores case under the invariant culture, so "Header" and "header"
            // return 0 and sort together.
            return string.Compare(Name, style.Name, true, System.Globalization.CultureInfo.InvariantCulture);
        }

        #endregion

        #region IGuidSupport Members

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

        #region Methods

        /// <summary>
        /// Gets the html style code.
        /// </summary>
        public string GetHtmlStyle()
        {
            // Without a format, only the bare name is emitted; for example, "Title" yields
            // "Title".
            if (m_styleFormat == null)
                return Name;

            // The doubled braces are escapes in the interpolated string. For example, name "Title"
            // with a format string "font-weight: bold; " yields "Title\t\t{ font-weight: bold;
            // }", with two spaces before the closing brace.
            return $"{Name}\t\t{{ {m_styleFormat.GetHtmlStyle()} }}";
        }

        /// <summary>
        /// Joins the specified style.
        /// </summary>
        /// <param name="style">The style.</param>
        public void Join(Style style)
        {
            // The name is never changed by Join. The incoming format object is taken by reference
            // rather than copied, so later edits to it show up in both styles. Selectable is
            // always overwritten, even with false.
            if (style == null)
                return;
            if (style.StyleFormat != null)
                m_styleFormat = style.StyleFormat;
            m_selectable = style.Selectable;
        }

        /// <summary>
        /// Diffs the specified system style.
        /// </summary>
        /// <param name="sysobj">The system style.</param>
        public Style Diff(Style sysobj)
        {
            // With no system style there is nothing to compare against, so the whole style comes
            // back as an independent clone.
            if (sysobj != null)
            {
                // A null return means this style matches the system one and needs no entry in a
                // diff.
                if (IsEqual(sysobj) == false)
                {

                    Style diffObj = new Style();
                    diffObj.Name = Name;
                    diffObj.Selectable = Selectable;
                    // The diff keeps this style's Guid so that the entry stays addressable under
                    // the same identifier.
                    diffObj.Guid = this.Guid;

                    // If this style has no format, the diff carries none, even when the system
                    // style has one. StyleFormat.Diff returns null for an equal format, so a diff
                    // that differs only in Selectable has a null format.
                    if (this.StyleFormat != null)
                    {
                        diffObj.StyleFormat = this.StyleFormat.Diff(sysobj.StyleFormat);
                    }
                    return diffObj;
                }
                return null;
            }
            return this.Clone();
        }

        /// <summary>
        /// Determines whether the specified style is equal.
        /// </summary>
        /// <param name="style">The style.</param>
        /// <returns>
        ///   <c>true</c> if the specified style is equal; otherwise, <c>false</c>.
        /// </returns>
        public bool IsEqual(Style style)
        {
            if (style != null && string.Equals(Name, style.Name, StringComparison.OrdinalIgnoreCase) &&
                Selectable == style.Selectable)
            {
                // When both formats are null the styles count as equal. When only one of them is
                // null they are unequal.
                if (this.StyleFormat != null && style.StyleFormat != null)
                {
                    return this.StyleFormat.IsEqual(style.StyleFormat);
                }
                return ((this.StyleFormat == null) && (style.StyleFormat == null));
            }
            return false;
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        public Style Clone()
        {
            // The format is deep-copied through StyleFormat.Clone, and the Guid is preserved, so
            // the clone is independent but keeps the same identity.
            Style objClone = new Style()
            {
                Name = this.Name,
                Selectable = this.Selectable,
                Guid = this.Guid
            };

            if (this.StyleFormat != null)
            {
                objClone.StyleFormat = this.StyleFormat.Clone();
            }
            return objClone;
        }

        /// <summary>
        /// Gets the object by unique identifier.
        /// </summary>
        /// <param name="guid">The unique identifier.</param>
        public object GetObjectByGuid(string guid)
        {
            // The string comparison is ordinal. The contained StyleFormat's own Guid is not
            // searched here.
            if (this.Guid == guid)
                return this;

            return null;
        }

        #endregion
    }
}
