/*
 * StyleSheet groups a StyleCollection under a name, an optional design and a file name.
 * IsEqualNameDesign selects sheets by name and design. Join, Diff, IsEqual and Clone recurse into
 * the styles, so whole sheets can be merged, compared, copied and reduced to their differences
 * from a system sheet. GetObjectByGuid searches the sheet itself and then its styles. Reading
 * Styles calls SortKey on the collection first, and reading Name stores a generated Guid string
 * when no name has been set.
 */
using System;

namespace Evvilix.eShop.Lib.Configuration
{
    /// <exclude /> 
    [Serializable()]
    public class StyleSheet : Sys.Lib.IGuidSupport
    {
        #region Private Members

        private string m_design;
        private string m_fileName;
        private string m_name;
        private StyleCollection m_styles = new StyleCollection();
        private string m_guid = System.Guid.NewGuid().ToString();

        #endregion

        #region Constructor, Destructor, Finalizer

        public StyleSheet() { }

        public StyleSheet(string name)
        {
            Name = name;
        }

        public StyleSheet(string name, string fileName)
        {
            Name = name;
            FileName = fileName;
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
                // The generated name is stored on first read and kept from then on. As a result,
                // an unnamed sheet still has a key in the name-keyed StyleSheetCollection, but the
                // key differs for every such sheet.
                return m_name ?? (m_name = System.Guid.NewGuid().ToString());
            }
            set
            {
                m_name = Sys.Lib.Utils.Utilities.SetString(value);
            }
        }

        /// <summary>
        /// Gets or sets the file.
        /// </summary>
        /// <value>The file.</value>
        [System.Xml.Serialization.XmlAttribute]
        public string FileName
        {
            get
            {
                return m_fileName;
            }
            set
            {
                m_fileName = Sys.Lib.Utils.Utilities.SetString(value);
            }
        }

        /// <summary>
        /// Gets or sets the design.
        /// </summary>
        /// <value>The design.</value>
        [System.Xml.Serialization.XmlAttribute]
        public string Design
        {
            get
            {
                return m_design;
            }
            set
            {
                m_design = Sys.Lib.Utils.Utilities.SetString(value);
            }
        }

        /// <summary>
        /// Gets or sets the styles.
        /// </summary>
        /// <value>The styles.</value>
        [System.Xml.Serialization.XmlArray("Styles")]
        [System.Xml.Serialization.XmlArrayItem(typeof(Style), ElementName = "Style")]
        public StyleCollection Styles
        {
            get
            {
                // SortKey is called on every read, before the same collection instance is
                // returned.
                m_styles.SortKey();
                return m_styles;
            }
            set
            {
                // Assigning null empties the current collection instead of storing null, so the
                // getter never returns null. That current instance may still be referenced by
                // whoever assigned it earlier.
                if (value == null)
                {
                    m_styles.Clear();
                    return;
                }
                m_styles = value;
            }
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

        #region Public Methods

        public bool IsEqualName(string name)
        {
            // The comparison reads the raw field, not Name, so it does not trigger name
            // generation. A sheet with no name set matches only a null name.
            return string.Equals(name, m_name, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsEqualNameDesign(string name, string design)
        {
            // A sheet without a design matches any requested design. For example, a null design
            // with the request "dark" returns true when the names match.
            return IsEqualName(name) && ((m_design == null) || string.Equals(m_design, design, StringComparison.OrdinalIgnoreCase));
        }

        public bool IsEqual(object obj)
        {
            StyleSheet ss = obj as StyleSheet;
            // This comparison uses the Name property, which can generate a name. Two sheets that
            // were never named therefore get different names and compare unequal.
            if (ss != null && String.Equals(Name, ss.Name, StringComparison.OrdinalIgnoreCase) && String.Equals(Design, ss.Design, StringComparison.OrdinalIgnoreCase) &&
                    String.Equals(FileName, ss.FileName, StringComparison.OrdinalIgnoreCase) &&
                    Styles.IsEqual(ss.Styles)
            )
            {
                return true;
            }
            return false;
        }

        public void Join(StyleSheet joinSs)
        {
            if (joinSs != null)
            {
                // An incoming null keeps the existing value, and the name is never changed. The
                // styles are merged entry by entry through StyleCollection.Join.
                m_design = joinSs.Design ?? m_design;
                m_fileName = joinSs.FileName ?? m_fileName;
                m_styles.Join(joinSs.Styles);
            }
        }

        public StyleSheet Diff(StyleSheet sysobj)
        {
            if (sysobj != null)
            {
                if (IsEqual(sysobj) == false)
                {
                    StyleSheet ss = new StyleSheet();
                    ss.Name = Name;
                    ss.Guid = Guid;
                    // Design and FileName go into the diff only when they are set here and differ,
                    // ignoring case, from the system sheet. Otherwise they stay null.
                    if (Design != null && !String.Equals(Design, sysobj.Design, StringComparison.OrdinalIgnoreCase))
                    {
                        ss.Design = Design;
                    }
                    if (FileName != null && !String.Equals(FileName, sysobj.FileName, StringComparison.OrdinalIgnoreCase))
                    {
                        ss.FileName = FileName;
                    }
                    // The diff's Styles holds only the styles that differ; StyleCollection.Diff
                    // returns a new collection.
                    ss.Styles = Styles.Diff(sysobj.Styles);

                    return ss;
                }
                return null;
            }
            // With no system sheet there is nothing to compare against, so the whole sheet comes
            // back as a deep clone.
            return Clone();
        }

        public StyleSheet Clone()
        {
            StyleSheet ss = new StyleSheet
            {
                Name = this.Name,
                Design = this.Design,
                FileName = this.FileName,
                Guid = this.Guid,
                Styles = Styles.Clone()
            };
            return ss;
        }

        public object GetObjectByGuid(string guid)
        {
            if (this.Guid == guid)
                return this;
            // The sheet's own Guid is checked first, then the search continues through its styles.
            return Styles.GetObjectByGuid(guid);
        }

        #endregion

    }
}
