/*
 * Text is a named, localizable text entry. Its values live in a TextValueCollection, and it can
 * also carry a style name, a description, a Link and an unserialized Tag. The constructors that
 * take a default text store it as a TextValue whose first two arguments are null. Join, Diff,
 * IsEqual and Clone layer a configured text over a system text, recursing into the link and the
 * values. The TextValues getter sorts the values lazily when they are marked dirty, and Values
 * offers a list view whose setter rebuilds the collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evvilix.eShop.Lib.Configuration
{
    /// <exclude /> 
    [Serializable()]
    public class Text : IComparable, Sys.Lib.IGuidSupport
    {
        #region Private Members

        private int m_iTag;
        private Link m_Link;
        private string m_strDescription;
        private string m_strName;
        private string m_strStyle;
        private string m_Guid = System.Guid.NewGuid().ToString();
        private TextValueCollection m_TextValues = new TextValueCollection();

        #endregion

        #region Constructor, Destructor, Finalizer

        public Text() { }

        public Text(string name)
        {
            // The field is assigned directly, so the value bypasses the SetString call in the Name
            // setter.
            m_strName = name;
        }

        public Text(string name, string defaultText)
        {
            m_strName = name;
            m_TextValues.Add(new TextValue(null, null, defaultText));
        }

        public Text(string name, string defaultText, string style)
        {
            Style = style;
            m_strName = name;
            m_TextValues.Add(new TextValue(null, null, defaultText));
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [System.Xml.Serialization.XmlAttribute]
        public string Name
        {
            get
            {
                return m_strName;
            }
            set
            {
                m_strName = Sys.Lib.Utils.Utilities.SetString(value);
            }
        }

        /// <summary>
        /// Gets or sets the style.
        /// </summary>
        /// <value>The style.</value>
        [System.Xml.Serialization.XmlAttribute]
        public string Style
        {
            get
            {
                return m_strStyle;
            }
            set
            {
                m_strStyle = Sys.Lib.Utils.Utilities.SetString(value);
            }
        }

        /// <summary>
        /// Gets or sets the link.
        /// </summary>
        /// <value>The link.</value>
        public Link Link
        {
            get
            {
                return m_Link;
            }
            set
            {
                m_Link = value;
            }
        }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        [System.Xml.Serialization.XmlElement]
        public string Description
        {
            get
            {
                return m_strDescription;
            }
            set
            {
                m_strDescription = Sys.Lib.Utils.Utilities.SetString(value);
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public int Tag
        {
            get
            {
                return m_iTag;
            }
            set
            {
                m_iTag = value;
            }
        }

        /// <summary>
        /// Gets or sets the text values.
        /// </summary>
        /// <value>The text values.</value>
        [System.Xml.Serialization.XmlArray("TextValues")]
        [System.Xml.Serialization.XmlArrayItem(typeof(TextValue), ElementName = "TextValue")]
        public TextValueCollection TextValues
        {
            get
            {
                // The values are sorted only when they are marked dirty, and the flag is then
                // cleared, so repeated reads do not sort again.
                if (m_TextValues.IsDirty)
                {
                    m_TextValues.Sort();
                    m_TextValues.IsDirty = false;
                }
                return m_TextValues;
            }
            set
            {
                // Assigning null empties the current collection instead of storing null, so
                // readers never see a null TextValues.
                if (value == null)
                {
                    m_TextValues.Clear();
                    return;
                }
                m_TextValues = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public List<TextValue> Values
        {
            get
            {
                var collSource = TextValues;
                // Each read builds a new list, so adding or removing items in it leaves the
                // collection unchanged.
                return collSource?.Cast<TextValue>().ToList();
            }
            set
            {
                // The setter replaces the collection, skips every entry flagged Delete, and marks
                // the result dirty, so the next TextValues read sorts it.
                m_TextValues = new TextValueCollection();
                foreach (var tv in value)
                {
                    if (!tv.Delete)
                        m_TextValues.Add(tv);
                }
                m_TextValues.IsDirty = true;
            }
        }

        #endregion

        #region IGuidSupport Members

        [System.Xml.Serialization.XmlIgnore]
        public string Guid
        {
            get
            {
                return m_Guid;
            }
            set
            {
                m_Guid = value;
            }
        }

        #endregion

        #region Public Methods

        public void Join(Text txt)
        {
            if (txt != null)
            {
                // An incoming null keeps the current description or style. A non-null link is
                // taken by reference, and the values are merged through TextValueCollection.Join.
                m_strDescription = txt.Description ?? m_strDescription;
                m_strStyle = txt.Style ?? m_strStyle;
                if (txt.Link != null)
                {
                    m_Link = txt.Link;
                }
                m_TextValues.Join(txt.TextValues);
            }
        }

        public Text Diff(Text sysobj)
        {
            if (sysobj != null)
            {
                if (IsEqual(sysobj) == false)
                {
                    Text txt = new Text();
                    txt.Name = Name;
                    txt.Guid = Guid;
                    // These checks are case-sensitive, unlike IsEqual. A description that differs
                    // only in case is therefore still copied into a diff that exists because
                    // something else differs.
                    if (Description != null && !Description.Equals(sysobj.Description))
                    {
                        txt.Description = Description;
                    }
                    if (Style != null && !Style.Equals(sysobj.Style))
                    {
                        txt.Style = Style;
                    }
                    // The diff holds only the values returned by TextValueCollection.Diff against
                    // the system values.
                    txt.TextValues = TextValues.Diff(sysobj.TextValues);
                    // The link is always copied into the diff by reference, even when it equals
                    // the system link.
                    txt.Link = Link;
                    return txt;
                }
                return null;
            }
            return Clone();
        }

        /// <summary>
        /// Determines whether the specified OBJ is equal.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns>
        /// 	<c>true</c> if the specified OBJ is equal; otherwise, <c>false</c>.
        /// </returns>
        public bool IsEqual(object obj)
        {
            Text txt = obj as Text;
            if (txt != null && String.Equals(Name, txt.Name, StringComparison.OrdinalIgnoreCase) &&
                    String.Equals(this.Style, txt.Style, StringComparison.OrdinalIgnoreCase) && String.Equals(Description, txt.Description, StringComparison.OrdinalIgnoreCase) &&
                    TextValues.IsEqual(txt.TextValues))
            {
                // When both links are null the texts count as equal. When only one of them is null
                // they are unequal.
                if (this.Link != null && txt.Link != null)
                {
                    return Link.IsEqual(txt.Link);
                }
                return ((this.Link == null) && (txt.Link == null));
            }
            return false;
        }

        public Text Clone()
        {
            Text objClone = new Text();
            // The clone keeps the Guid, deep-copies the link and the values, and does not copy
            // Tag.
            objClone.Guid = Guid;
            if (this.Link != null)
            {
                objClone.Link = this.Link.Clone();
            }
            objClone.Name = this.Name;
            objClone.Description = this.Description;
            objClone.Style = this.Style;
            objClone.TextValues = TextValues.Clone();
            return objClone;
        }

        /// <summary>
        /// The search order is the text itself, then its link, then its values, and the first match
        /// found wins.
        /// </summary>
        public object GetObjectByGuid(string guid)
        {
            if (Guid == guid)
                return this;
            if (Link != null)
            {
                var obj = Link.GetObjectByGuid(guid);
                if (obj != null)
                    return obj;
            }
            return TextValues.GetObjectByGuid(guid);
        }

        #endregion

        #region IComparable Members

        public int CompareTo(object obj)
        {
            Text text = obj as Text;

            if (text == null) return 1;

            // The names are compared ignoring case under the invariant culture, matching the
            // collection's name-based lookups.
            return string.Compare(Name, text.Name, true, System.Globalization.CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
