using System;

using System.Xml.Serialization;

using Evvilix.Sys.Lib.Collection;

namespace Evvilix.eShop.Lib.Configuration
{
    /// <summary>
    /// Defines the Categories in which the Element is visible
    /// </summary>
    [Serializable()]
    public class ShowCategoryCollection : StringCollection, Evvilix.Sys.Lib.IGuidSupport
    {
        private string m_guid = System.Guid.NewGuid().ToString();

        /// <summary>
        /// Constructor
        /// </summary>
        public ShowCategoryCollection()
            : base(true)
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
                return this.m_guid;
            }
            set
            {
                this.m_guid = value;
            }
        }

        /// <summary>
        /// Determines if the specified Category is a member of this collection
        /// </summary>
        /// <param name="category">The specified Category-Name</param>
        /// <returns></returns>
        public bool IsEqualCategory(string category)
        {
            if (category == null)
            {
                return false;
            }

            // An empty collection contains no category, so the result is false.
            if (this.Count == 0)
            {
                return false;
            }

            if (this.Contains(category))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Is this Object equal to the Collection
        /// </summary>
        /// <param name="obj">The Object</param>
        /// <returns></returns>
        public bool IsEqual(object obj)
        {
            // Equal means same count and every entry here found in the other, regardless of order.
            if (obj as ShowCategoryCollection != null)
            {
                ShowCategoryCollection s = (ShowCategoryCollection)obj;
                if (this.Count == s.Count)
                {
                    for (int i = 0; i < this.Count; i++)
                    {
                        if (!s.IsEqualCategory(this[i]))
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }
            else if (this.Count == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Join
        /// </summary>
        /// <param name="joinCategories">The ShowCategoryCollection</param>
        public void Join(ShowCategoryCollection joinCategories)
        {
            this.Merge(joinCategories);
        }

        /// <summary>
        /// Diff
        /// </summary>
        /// <param name="sysCategories">The ShowCategoryCollection</param>
        /// <returns></returns>
        public ShowCategoryCollection Diff(ShowCategoryCollection sysCategories)
        {
            if (sysCategories == null)
            {
                // Without system categories, all categories count as differences.
                return this.Clone();
            }
            ShowCategoryCollection scoll = new ShowCategoryCollection();
            // The base-class Diff supplies the entries; the result keeps this collection's guid.
            scoll.AddRange(base.Diff(sysCategories));
            scoll.Guid = this.Guid;
            return scoll;
        }

        /// <summary>
        /// Clone
        /// </summary>
        /// <returns></returns>
        public ShowCategoryCollection Clone()
        {
            ShowCategoryCollection scoll = new ShowCategoryCollection();
            foreach (string str in this)
            {
                scoll.Add(str);
            }

            scoll.Guid = this.Guid;
            return scoll;
        }

        /// <summary>
        /// GetObjectByGuid
        /// </summary>
        /// <param name="guid">The guid</param>
        /// <returns></returns>
        public object GetObjectByGuid(string guid)
        {
            // This collection has no children to search, so only its own guid can match.
            if (this.Guid != guid)
            {
                return null;
            }
            return this;
        }
    }
}
