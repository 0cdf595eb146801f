using System;
using Evvilix.Sys.Lib.Utils;
using Evvilix.Sys.Lib;

namespace Evvilix.eShop.Lib.Configuration
{
    /// <summary>
    /// A class representing a Design. Designs are used by the eShop Web component to present items in the shop.
    /// </summary>
    [Serializable()]
    public class Design : IComparable, IGuidSupport
    {
        #region Member Variables

        private string m_strDescription;
        private string m_strName;
        /// <summary>
        /// Every design gets a new id at construction. Clone is the only place here that copies an
        /// id across.
        /// </summary>
        private string m_Guid = System.Guid.NewGuid().ToString();

        #endregion

        #region Constructor

        /// <summary>
        /// Creates an instance of a <see cref="Design"/>.
        /// </summary>
        public Design()
        {
            // Without a name, the generated id serves as the name, so unnamed designs still get
            // distinct keys in a DesignCollection.
            m_strName = m_Guid;
        }

        /// <summary>
        /// Creates an instance of a <see cref="Design"/>.
        /// </summary>
        /// <param name="name"></param>
        public Design(string name)
        {
            // The constructors set the fields directly, without the Utilities.SetString step that
            // the property setters apply.
            m_strName = name;
        }

        /// <summary>
        /// Creates an instance of a <see cref="Design"/>.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="description"></param>
        public Design(string name, string description)
        {
            m_strName = name;
            m_strDescription = description;
        }

        #endregion

        #region Properties

        [System.Xml.Serialization.XmlAttribute()]
        public string Name
        {
            get { return m_strName; }
            set { m_strName = Utilities.SetString(value); }
        }

        [System.Xml.Serialization.XmlText()]
        public string Description
        {
            get { return m_strDescription; }
            set { m_strDescription = Utilities.SetString(value); }
        }

        #endregion

        #region IComparable Members

        public int CompareTo(object obj)
        {
            var design = obj as Design;
            if (design != null)
            {
                // Names are compared case-insensitively with the invariant culture. Null, or an
                // object that is not a Design, returns 1.
                return string.Compare(Name, design.Name, true, System.Globalization.CultureInfo.InvariantCulture);
            }
            return 1;
        }

        #endregion

        #region IGuidSupport Members

        [System.Xml.Serialization.XmlIgnore()]
        public string Guid
        {
            get { return m_Guid; }
            set { m_Guid = value; }
        }

        #endregion

        /// <summary>
        /// Compares the current instance with an other.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public bool IsEqual(object obj)
        {
            var design = obj as Design;
            // The name is compared case-insensitively, the description exactly. Two null
            // descriptions are equal.
            bool eq = design != null &&
                      string.Compare(Name, design.Name, true, System.Globalization.CultureInfo.InvariantCulture) == 0
                      && Description == design.Description;
            return eq;
        }

        /// <summary>
        /// Joins the current instance with an other.
        /// </summary>
        /// <param name="design"></param>
        public void Join(Design design)
        {
            // A null incoming description keeps the current one. Name and id never change here.
            // design must not be null.
            m_strDescription = design.Description ?? m_strDescription;
        }

        public Design Diff(Design sysobj)
        {
            // A null counterpart counts as different, so a full clone is returned.
            if (sysobj != null && IsEqual(sysobj))
            {
                return null;
            }
            return Clone();
        }

        public override int GetHashCode()
        {
            // The hash depends only on Name. A null name hashes to 0.
            return Name == null ? 0 : Name.GetHashCode();
        }

        public override string ToString()
        {
            return m_strDescription != null ? m_strName + " : " + m_strDescription : m_strName;
        }

        public Design Clone()
        {
            // The clone keeps the same id, so GetObjectByGuid finds the copy under the original's
            // id.
            return new Design { Name = Name, Description = Description, Guid = Guid };
        }

        public object GetObjectByGuid(string guid)
        {
            return Guid == guid ? this : null;
        }
    }
}
