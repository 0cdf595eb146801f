using System;
using System.Web;
using System.Xml.Serialization;

using Evvilix.Sys.Lib.Utils;

namespace Evvilix.eShop.Lib.Configuration
{
    /// <summary>
    /// Defines the ShowElements
    /// </summary>
    [Serializable()]
    public class ShowElement : IComparable, Evvilix.Sys.Lib.IGuidSupport
    {
        /// <summary>
        /// Elements are enabled by default; both category and user-group collections start empty,
        /// never null.
        /// </summary>
        private bool m_bEnabled = true;
        private bool m_bUseErpImage;
        private bool m_bUseErpDescription;
        private string m_Guid = System.Guid.NewGuid().ToString();
        private Text m_Description;
        private DateTime m_dtFromDate;
        private DateTime m_dtToDate;
        private ShowElementType m_ElementType;
        private Text m_Heading;
        private Image m_Image;
        private int m_iShowInArea;
        private Link m_Link;
        private string m_strName;
        private Text m_Title;
        private UserGroupNameCollection m_UserGroups = new UserGroupNameCollection();
        private ShowCategoryCollection m_ShowInCategory = new ShowCategoryCollection();

        /// <summary>
        /// Constructor
        /// </summary>
        public ShowElement()
        {
            // Only the parameterless constructor names the element after its guid; the named
            // constructor keeps whatever Name SetString returns.
            this.m_strName = m_Guid;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">The name of the ShowElement.</param>
        public ShowElement(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// Gets or sets the Name of this Element.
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
        /// Gets or sets the Status of the Element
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
        ///  Gets or sets the UseErpImage of the ShowElement.
        /// </summary>
        [XmlAttribute()]
        public bool UseErpImage
        {
            get
            {
                return this.m_bUseErpImage;
            }
            set
            {
                this.m_bUseErpImage = value;
            }
        }

        /// <summary>
        ///  Gets or sets the UseErpDescription of the ShowElement.
        /// </summary>
        [XmlAttribute()]
        public bool UseErpDescription
        {
            get
            {
                return this.m_bUseErpDescription;
            }
            set
            {
                this.m_bUseErpDescription = value;
            }
        }

        /// <summary>
        /// Gets or sets the ShowElementType of the Element
        /// </summary>
        [XmlAttribute()]
        public ShowElementType ElementType
        {
            get
            {
                return this.m_ElementType;
            }
            set
            {
                m_ElementType = value;
            }
        }

        /// <summary>
        /// Gets or sets the Title of the Element
        /// </summary>
        [XmlElement()]
        public Text Title
        {
            get
            {
                return this.m_Title;
            }
            set
            {
                m_Title = value;
            }
        }

        /// <summary>
        /// Gets or sets the Heading of the Element
        /// </summary>
        [XmlElement()]
        public Text Heading
        {
            get
            {
                return this.m_Heading;
            }
            set
            {
                m_Heading = value;
            }
        }

        /// <summary>
        /// Gets or sets the Description of the Element
        /// </summary>
        [XmlElement()]
        public Text Description
        {
            get
            {
                return this.m_Description;
            }
            set
            {
                m_Description = value;
            }
        }

        /// <summary>
        /// Gets or sets the Link of the Element
        /// </summary>
        [XmlElement()]
        public Link Link
        {
            get
            {
                return this.m_Link;
            }
            set
            {
                m_Link = value;
            }
        }

        /// <summary>
        /// Gets or sets the Image of the Element
        /// </summary>
        [XmlElement()]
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
        /// Gets or sets the UserGroups of the Element
        /// </summary>
        [XmlAttribute(AttributeName = "UserGroups")]
        public String UserGroupsAsString
        {
            get
            {
                return this.m_UserGroups.SeparatedString;
            }
            set
            {
                this.m_UserGroups.SeparatedString = value;
            }
        }

        /// <summary>
        /// Gets or sets the UserGroups of the Element
        /// </summary>
        [XmlIgnore()]
        public UserGroupNameCollection UserGroups
        {
            get
            {
                return this.m_UserGroups;
            }
            set
            {
                this.m_UserGroups = value;
            }
        }

        /// <summary>
        /// Gets or sets the ShowInCategory of the Element
        /// </summary>
        [XmlAttribute(AttributeName = "ShowInCategory")]
        public String ShowInCategoryAsString
        {
            get
            {
                return this.m_ShowInCategory.SeparatedString;
            }
            set
            {
                this.m_ShowInCategory.SeparatedString = value;
            }
        }

        /// <summary>
        /// Gets or sets the ShowInCategory of the Element
        /// </summary>
        [XmlIgnore()]
        public ShowCategoryCollection ShowInCategory
        {
            get
            {
                return this.m_ShowInCategory;
            }
            set
            {
                this.m_ShowInCategory = value;
            }
        }

        /// <summary>
        /// Gets or sets the ShowInArea of the Element
        /// </summary>
        [XmlAttribute()]
        public int ShowInArea
        {
            get
            {
                return this.m_iShowInArea;
            }
            set
            {
                m_iShowInArea = value;
            }
        }

        /// <summary>
        /// Gets or sets the FromDate of the Element
        /// </summary>
        [XmlAttribute()]
        public DateTime FromDate
        {
            get
            {
                return this.m_dtFromDate;
            }
            set
            {
                this.m_dtFromDate = value;
            }
        }

        /// <summary>
        /// Gets or sets the ToDate of the Element
        /// </summary>
        [XmlAttribute()]
        public DateTime ToDate
        {
            get
            {
                return this.m_dtToDate;
            }
            set
            {
                this.m_dtToDate = value;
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
        /// Determines if the specified UserGroup is a member of this ElementGroup
        /// </summary>
        /// <param name="userGroup">The specified UserGroup-Name</param>
        /// <returns></returns>
        public bool IsEqualGroup(String userGroup)
        {
            return this.m_UserGroups.IsEqualGroup(userGroup);
        }

        /// <summary>
        /// Determines if the specified UserNames is equal to the Element-group
        /// If no Groups are specified, the result will always be true
        /// </summary>
        /// <param name="userGroups">The specified UserGroupNames</param>
        /// <returns></returns>
        public bool IsAvailableForGroup(params string[] userGroups)
        {
            return this.m_UserGroups.IsAvailableForGroup(userGroups);
        }

        /// <summary>
        /// Determines if the specified Category is a member of this ElementCategory
        /// </summary>
        /// <param name="category">The specified ShowCategory-Name</param>
        /// <returns></returns>
        public bool IsEqualCategory(string category)
        {
            return this.m_ShowInCategory.IsEqualCategory(category);
        }

        /// <summary>
        /// Diff
        /// </summary>
        /// <param name="sysobj">The Object</param>
        /// <returns></returns>
        public ShowElement Diff(ShowElement sysobj)
        {
            return this.Clone();
        }

        /// <summary>
        /// Joins another ShowElement into this ShowElement
        /// </summary>
        /// <param name="custom">The ShowElement</param>
        public void Join(ShowElement custom)
        {
            if (custom != null)
            {
                // Scalar fields, including the dates, are always overwritten by the customised
                // copy, even when those values are defaults.
                m_bEnabled = custom.Enabled;
                m_dtFromDate = custom.FromDate;
                m_dtToDate = custom.ToDate;
                m_iShowInArea = custom.ShowInArea;
                m_ElementType = custom.ElementType;
                m_bUseErpImage = custom.UseErpImage;
                m_bUseErpDescription = custom.UseErpDescription;
                // Unlike Search.Join, a null Title here still reaches Join on an existing Title,
                // so the Text type must handle a null argument. With no existing Title, the
                // customised one is adopted, possibly as null.
                if (this.m_Title != null)
                {
                    m_Title.Join(custom.Title);
                }
                else
                {
                    m_Title = custom.Title;
                }

                if (this.m_Description != null)
                {
                    m_Description.Join(custom.Description);
                }
                else
                {
                    m_Description = custom.Description;
                }

                if (this.m_Heading != null)
                {
                    m_Heading.Join(custom.Heading);
                }
                else
                {
                    m_Heading = custom.Heading;
                }

                if (this.m_Image != null)
                {
                    m_Image.Join(custom.Image);
                }
                else
                {
                    m_Image = custom.Image;
                }

                if (this.m_Link != null)
                {
                    m_Link.Join(custom.Link);
                }
                else
                {
                    m_Link = custom.Link;
                }

                // User groups and categories are merged, not replaced, so entries from both sides
                // remain.
                this.m_UserGroups.Join(custom.UserGroups);
                this.m_ShowInCategory.Join(custom.ShowInCategory);
            }
        }

        /// <summary>
        /// Are the ShowElement Objects equal
        /// </summary>
        /// <param name="obj">The Object</param>
        /// <returns></returns>
        public bool IsEqual(object obj)
        {
            ShowElement val = obj as ShowElement;
            // Every scalar field, Name, each nested object and both collections must match; Guid
            // is not compared.
            if (val == null || this.Enabled != val.Enabled || this.ElementType != val.ElementType || this.UseErpImage != val.UseErpImage)
            {
                return false;
            }


            if (this.ShowInArea != val.ShowInArea || this.FromDate != val.FromDate || this.ToDate != val.ToDate || this.UseErpDescription != val.UseErpDescription)
            {
                return false;
            }


            if (string.Compare(Name, val.Name, true, System.Globalization.CultureInfo.InvariantCulture) != 0)
            {
                return false;
            }


            // As in Search, nested null checks are one-sided and rely on each type's IsEqual to
            // treat a null argument.
            if ((this.Title == null && val.Title != null) || (this.Title != null && !this.Title.IsEqual(val.Title)))
            {
                return false;
            }

            if ((this.Heading == null && val.Heading != null) || (this.Heading != null && !this.Heading.IsEqual(val.Heading)))
            {
                return false;
            }

            if ((this.Description == null && val.Description != null) || (this.Description != null && !this.Description.IsEqual(val.Description)))
            {
                return false;
            }

            if ((this.Image == null && val.Image != null) || (this.Image != null && !this.Image.IsEqual(val.Image)))
            {
                return false;
            }

            if ((this.Link == null && val.Link != null) || (this.Link != null && !this.Link.IsEqual(val.Link)))
            {
                return false;
            }

            // Each collection's IsEqual applies its own rule; a category collection treats a null
            // argument as equal only when it is empty.
            if (!this.UserGroups.IsEqual(val.UserGroups) || !this.ShowInCategory.IsEqual(val.ShowInCategory))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Clone the Element (Deep Copy) 
        /// </summary>
        /// <returns></returns>
        public ShowElement Clone()
        {
            // The copy keeps the Guid so guid lookups resolve the same way in the clone and the
            // original.
            ShowElement be = new ShowElement();
            be.Guid = this.Guid;
            be.Name = this.m_strName;
            be.Enabled = this.m_bEnabled;
            be.ElementType = this.m_ElementType;
            be.ShowInArea = this.m_iShowInArea;
            be.FromDate = this.m_dtFromDate;
            be.ToDate = this.m_dtToDate;
            be.UseErpImage = this.m_bUseErpImage;
            be.UseErpDescription = this.m_bUseErpDescription;

            if (this.m_Title != null)
            {
                be.Title = this.m_Title.Clone();
            }

            if (this.m_Heading != null)
            {
                be.Heading = this.m_Heading.Clone();
            }

            if (this.m_Description != null)
            {
                be.Description = this.m_Description.Clone();
            }

            if (this.m_Image != null)
            {
                be.Image = this.m_Image.Clone();
            }

            if (this.m_Link != null)
            {
                be.Link = this.m_Link.Clone();
            }

            // The null checks matter because the collection setters accept null.
            if (this.m_UserGroups != null)
            {
                be.UserGroups = this.m_UserGroups.Clone();
            }

            if (this.m_ShowInCategory != null)
            {
                be.ShowInCategory = this.m_ShowInCategory.Clone();
            }

            return be;
        }

        /// <summary>
        /// Gets the HashCode of this Element
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            if (this.m_strName == null)
            {
                return 0;
            }
            return this.m_strName.GetHashCode();
        }

        /// <summary>
        /// ToString
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return m_strName;
        }

        /// <summary>
        /// CompareTo
        /// </summary>
        /// <param name="obj">The Object</param>
        /// <returns></returns>
        public int CompareTo(object obj)
        {
            ShowElement be = obj as ShowElement;
            if (be == null)
            {
                return 1;
            }
            return string.Compare(Name, be.Name, true, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns the specified Object from it's guid
        /// </summary>
        /// <param name="guid">The guid</param>
        /// <returns></returns>
        public object GetObjectByGuid(string guid)
        {
            if (this.Guid == guid)
            {
                return this;
            }

            // Search order: this element, Title, Heading, Description, Link, Image, categories,
            // user groups; the first match wins.
            object val;
            if (this.Title != null)
            {
                val = this.Title.GetObjectByGuid(guid);
                if (val != null)
                {
                    return val;
                }
            }

            if (this.Heading != null)
            {
                val = this.Heading.GetObjectByGuid(guid);
                if (val != null)
                {
                    return val;
                }
            }

            if (this.Description != null)
            {
                val = this.Description.GetObjectByGuid(guid);
                if (val != null)
                {
                    return val;
                }
            }

            if (this.Link != null)
            {
                val = this.Link.GetObjectByGuid(guid);
                if (val != null)
                {
                    return val;
                }
            }

            if (this.Image != null)
            {
                val = this.Image.GetObjectByGuid(guid);
                if (val != null)
                {
                    return val;
                }
            }

            if (this.ShowInCategory != null)
            {
                val = this.ShowInCategory.GetObjectByGuid(guid);
                if (val != null)
                {
                    return val;
                }
            }

            if (this.UserGroups != null)
            {
                val = this.UserGroups.GetObjectByGuid(guid);
                if (val != null)
                {
                    return val;
                }
            }
            return null;
        }
    }
}
