using System;
using System.Xml.Serialization;

using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.eShop.Lib.Configuration
{
    /// <summary>
    /// Defines a single Culture
    /// </summary>
    [Serializable()]
    public class Culture : Evvilix.Sys.Lib.IGuidSupport
    {
        private bool m_bEnabled;
        private Image m_Image;
        private string m_strName;
        private Text m_Text;
        /// <summary>
        /// The parameterless constructor leaves Name null and Enabled false.
        /// </summary>
        private string m_Guid = System.Guid.NewGuid().ToString();

        public Culture()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">The Culturename</param>
        /// <param name="enabled">Determine if the Cultur is enabled</param>
        public Culture(string name, bool enabled)
        {
            this.Name = name;
            this.Enabled = enabled;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">The Culturename</param>
        public Culture(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">The Culturename</param>
        /// <param name="image">The Image (only join)</param>
        public Culture(string name, Image image)
        {
            this.Name = name;
            this.Image = image;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">The Culturename</param>
        /// <param name="text">The Text (only join)</param>
        public Culture(string name, Text text)
        {
            this.Name = name;
            this.Text = text;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">The Culturename</param>
        /// <param name="image">The Image (only join)</param>
        /// <param name="text">The Text (only join)</param>
        public Culture(string name, Image image, Text text)
        {
            this.Name = name;
            this.Text = text;
            this.Image = image;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">The Culturename</param>
        /// <param name="image">The Image (only join)</param>
        /// <param name="enabled">Determine if the Culture is enabled</param>
        public Culture(string name, Image image, bool enabled)
        {
            this.Name = name;
            this.Image = image;
            this.Enabled = enabled;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">The Culturename</param>
        /// <param name="text">The Text (only join)</param>
        /// <param name="enabled">Determine if the Culture is enabled</param>
        public Culture(string name, Text text, bool enabled)
        {
            this.Name = name;
            this.Text = text;
            this.Enabled = enabled;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">The Culturename</param>
        /// <param name="image">The Image (only join)</param>
        /// <param name="text">The Text (only join)</param>
        /// <param name="enabled">Determine if the Culture is enabled</param>
        public Culture(string name, Image image, Text text, bool enabled)
        {
            this.Name = name;
            this.Image = image;
            this.Text = text;
            this.Enabled = enabled;
        }


        /// <summary>
        /// Gets or sets the Culturename
        /// </summary>
        [XmlAttribute()]
        public string Name
        {
            get
            {
                return this.m_strName;
            }
            set
            {
                m_strName = Utilities.SetString(value);
            }
        }

        /// <summary>
        /// Gets or sets the Image (only join)
        /// </summary>
        public Image Image
        {
            get
            {
                return this.m_Image;
            }
            set
            {
                m_Image = value;
            }
        }

        /// <summary>
        /// Gets or sets the Text (only join)
        /// </summary>
        public Text Text
        {
            get
            {
                return this.m_Text;
            }
            set
            {
                m_Text = value;
            }
        }

        /// <summary>
        /// Determines if the culture is enabled or not
        /// </summary>
        [XmlAttribute()]
        public bool Enabled
        {
            get
            {
                return this.m_bEnabled;
            }
            set
            {
                m_bEnabled = value;
            }
        }

        /// <summary>
        /// Guid
        /// </summary>
        [XmlIgnore()]
        public string Guid
        {
            get
            {
                return this.m_Guid;
            }
            set
            {
                this.m_Guid = value;
            }
        }

        /// <summary>
        /// Are the Culture Objects equal
        /// </summary>
        /// <param name="obj">The Object</param>
        /// <returns></returns>
        public bool IsEqual(object obj)
        {
            Culture culture = obj as Culture;
            // Names compare ordinal and case-insensitive, unlike the invariant-culture comparison
            // used for Search and ShowElement.
            if (culture != null && string.Equals(Name, culture.Name, StringComparison.OrdinalIgnoreCase) && Enabled == culture.Enabled)
            {
                // Texts must both be null or be equal both ways through Text.IsEqual.
                if (this.Text != null && culture.Text != null)
                {
                    if (!this.Text.IsEqual(culture.Text))
                    {
                        return false;
                    }
                }
                else if (this.Text != null || culture.Text != null)
                {
                    return false;
                }

                if (this.Image != null && culture.Image != null)
                {
                    // Once both images are present, their equality decides the result.
                    return this.Image.IsEqual(culture.Image);
                }

                if (this.Image != null || culture.Image != null)
                {
                    return false;
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Join
        /// </summary>
        /// <param name="j">The Object</param>
        public void Join(Culture j)
        {
            if (j != null)
            {
                // Enabled is always taken from the customised copy; Image and Text are merged only
                // when the copy supplies them.
                Enabled = j.Enabled;
                if (j.Image != null)
                {
                    if (this.Image != null)
                    {
                        this.Image.Join(j.Image);
                    }
                    else
                    {
                        // The customised Image is adopted by reference, so both cultures share it.
                        this.Image = j.Image;
                    }
                }

                if (j.Text != null)
                {
                    if (this.Text != null)
                    {
                        this.Text.Join(j.Text);
                    }
                    else
                    {
                        this.Text = j.Text;
                    }
                }
            }
        }

        /// <summary>
        /// Diff
        /// </summary>
        /// <param name="sysobj">The Object</param>
        /// <returns></returns>
        public Culture Diff(Culture sysobj)
        {
            if (sysobj != null)
            {
                // Returns null when equal to the system culture, so CultureCollection.Diff leaves
                // it out.
                if (!this.IsEqual(sysobj))
                {
                    Culture culture = new Culture();
                    culture.Name = this.Name;
                    if (this.Text != null)
                    {
                        // Text and Image are each reduced to their own differences; Name, Enabled
                        // and Guid are carried over unchanged.
                        culture.Text = this.Text.Diff(sysobj.Text);
                    }

                    if (this.Image != null)
                    {
                        culture.Image = this.Image.Diff(sysobj.Image);
                    }

                    culture.Enabled = Enabled;
                    culture.Guid = Guid;
                    return culture;
                }
            }
            else
            {
                // Without a system culture, the whole culture counts as a difference.
                return this.Clone();
            }

            return null;
        }

        /// <summary>
        /// Clone
        /// </summary>
        /// <returns></returns>
        public Culture Clone()
        {
            Culture culture = new Culture();
            culture.Name = this.Name;
            if (this.Text != null)
            {
                culture.Text = this.Text.Clone();
            }

            if (this.Image != null)
            {
                culture.Image = this.Image.Clone();
            }

            culture.Enabled = Enabled;
            culture.Guid = Guid;
            return culture;
        }

        /// <summary>
        /// GetObjectByGuid
        /// </summary>
        /// <param name="guid">The guid</param>
        /// <returns></returns>
        public object GetObjectByGuid(string guid)
        {
            if (Guid == guid)
            {
                return this;
            }


            if (this.Text != null)
            {
                object val = this.Text.GetObjectByGuid(guid);
                if (val != null)
                {
                    return val;
                }
            }

            if (this.Image != null)
            {
                object val = this.Image.GetObjectByGuid(guid);
                if (val != null)
                {
                    return val;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Defines a Collection of Culture
    /// </summary>
    [Serializable()]
    public class CultureCollection : SmartCollection, Evvilix.Sys.Lib.IGuidSupport
    {
        private string m_Guid = System.Guid.NewGuid().ToString();

        /// <summary>
        /// Constructor
        /// </summary>
        public CultureCollection()
            : base(typeof(Culture), "Name", true, true)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="synchronized">Determines if the Collection should be synchronized</param>
        public CultureCollection(bool synchronized)
            : base(typeof(Culture), "Name", true, synchronized)
        {
        }

        /// <summary>
        /// Guid
        /// </summary>
        [XmlIgnore()]
        public string Guid
        {
            get
            {
                return this.m_Guid;
            }
            set
            {
                m_Guid = value;
            }
        }

        /// <summary>
        /// Join
        /// </summary>
        /// <param name="cc">The CultureCollection</param>
        public void Join(CultureCollection cc)
        {
            if (cc != null)
            {
                foreach (Culture c in cc)
                {
                    // Cultures are matched by Name; an unmatched culture is added as the same
                    // instance.
                    Culture cuc = (Culture)this[c.Name];
                    if (cuc != null)
                    {
                        cuc.Join(c);
                    }
                    else
                    {
                        this.Add(c);
                    }
                }
            }
        }

        /// <summary>
        /// Diff
        /// </summary>
        /// <param name="syscoll">The Object</param>
        /// <returns></returns>
        public CultureCollection Diff(CultureCollection syscoll)
        {
            // Without a system collection, every culture counts as a difference.
            if (syscoll == null)
            {
                return this.Clone();
            }

            CultureCollection cc = new CultureCollection();
            foreach (Culture culture in this)
            {
                Culture IC = (Culture)syscoll[culture.Name];
                if (IC != null)
                {
                    Culture rc = culture.Diff(IC);
                    if (rc != null)
                    {
                        cc.Add(rc);
                    }
                }
                else
                {
                    cc.Add(culture.Clone());
                }
            }
            cc.Guid = this.Guid;
            return cc;

        }

        /// <summary>
        /// Returns a collection with all enabled cultures
        /// </summary>
        /// <returns></returns>
        public CultureCollection GetEnabledCultures()
        {
            // The result is built unsynchronized and holds the same Culture instances, so changes
            // to them show in this collection too.
            CultureCollection cc = new CultureCollection(false);
            foreach (Culture c in this)
            {
                if (c.Enabled)
                {
                    cc.Add(c);
                }
            }
            return cc;
        }

        /// <summary>
        /// Clone
        /// </summary>
        /// <returns></returns>
        public CultureCollection Clone()
        {
            CultureCollection ccoll = new CultureCollection();

            foreach (Culture custom in this)
            {
                ccoll.Add(custom.Clone());
            }

            ccoll.Guid = this.Guid;
            return ccoll;
        }

        /// <summary>
        /// IsEqual
        /// </summary>
        /// <param name="coll">The collection</param>
        /// <returns></returns>
        public bool IsEqual(CultureCollection coll)
        {
            // Equal counts and every culture here equal to the one with the same name there; a
            // missing name gives null, which Culture.IsEqual treats as unequal.
            if (coll == null || this.Count != coll.Count)
            {
                return false;
            }

            foreach (Culture tc in this)
            {
                if (!tc.IsEqual(coll[tc.Name]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// GetObjectByGuid
        /// </summary>
        /// <param name="guid">The guid</param>
        /// <returns></returns>
        public object GetObjectByGuid(string guid)
        {
            if (Guid == guid)
            {
                return this;
            }

            foreach (Culture culture in this)
            {
                object val = culture.GetObjectByGuid(guid);
                if (val != null)
                {
                    return val;
                }
            }

            return null;
        }
    }
}
