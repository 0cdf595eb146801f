using System;
using System.Xml.Serialization;

namespace Evvilix.eShop.Lib.Configuration
{
    /// <summary>
    /// Some special configurationsettings for the eShop DesktopModuleWindow
    /// </summary>
    [Serializable()]
    public class ShowWindowConfiguration : Evvilix.Sys.Lib.IGuidSupport
    {
        /// <summary>
        /// Construktor
        /// </summary>
        public ShowWindowConfiguration()
        {
            // Each instance gets a fresh guid; the guid is not serialised.
            this.Guid = System.Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Determines if Window-Elements is enabled or disabled
        /// </summary>
        [XmlAttribute()]
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the number of columns to Show in a Show-Window (ShowType-Iten, Special)
        /// </summary>
        [XmlAttribute()]
        public int NumberOfColumns { get; set; }

        /// <summary>
        /// Gets or sets the number of rows to Show in a Show-Window (ShowType-Iten, Special)
        /// </summary>
        [XmlAttribute()]
        public int NumberOfRows { get; set; }

        /// <summary>
        /// Gets or sets the guid of the Object
        /// </summary>
        [XmlIgnore()]
        public string Guid { get; set; }

        /// <summary>
        /// Returns the Object specified by it's guid (if found)
        /// </summary>
        /// <param name="guid">guid</param>
        public object GetObjectByGuid(string guid)
        {
            // This object has no children, so only its own guid can match.
            if (Guid != guid)
            {
                return null;
            }

            return this;
        }
    }

}
