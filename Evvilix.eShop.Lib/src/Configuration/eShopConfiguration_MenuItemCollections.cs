using System;
using System.Collections;
using System.Web;
using System.Xml.Schema;
using System.Xml.Serialization;

using Evvilix.Sys.Lib.Collection;

namespace Evvilix.eShop.Lib.Configuration
{
    /// <summary>
    /// This class holds a collection of <see cref="MenuItem"/>.
    /// </summary>
    [Serializable]
    public class MenuItemCollection : SmartCollection, Sys.Lib.IGuidSupport
    {
        private string m_Guid = System.Guid.NewGuid().ToString();
        /// <summary>
        /// Creates new instance of <see cref="MenuItemCollection"/> and initializes it as synchronized.
        /// </summary>
        public MenuItemCollection() : base(typeof(MenuItem), "Name", true, true)
        {
        }
        /// <summary>
        /// Creates new instance of <see cref="MenuItemCollection"/> and initializes it.
        /// </summary>
        /// <param name="synchronized">Determines whether the collection is synchronized or not.</param>
        public MenuItemCollection(bool synchronized ) : base(typeof(MenuItem), "Name", true, synchronized)
        {
        }

        #region IGuidSupport Members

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

        public object GetObjectByGuid(string guid)
        {
            if (Guid == guid)
                return this;
            foreach (MenuItem item in this)
            {
                object obj = item.GetObjectByGuid(guid);
                if (obj != null)
                    return obj;
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Left empty: merging two collections changes nothing.
        /// </summary>
        public void Join(MenuItemCollection cc)
        {
        }

        public MenuItemCollection Diff(MenuItemCollection cc)
        {
            // Always null, so a caller cannot tell "no difference" from any other result.
            return null;
        }
    }

    /// <summary>
    /// <see cref="MenuItem"/> comparer for <see cref="MenuItemCollection"/>.
    /// </summary>
    public class MenuItemComparer : IComparer
    {
        /// <summary>
        /// Compare two object and return a value indicating whether one is less than, equal to, or greater than the other.
        /// </summary>
        /// <param name="x"> first object to compare.</param>
        /// <param name="y"> secondt object to compare.</param>
        /// <returns>zero, if both objects are equal; less than zero, if x object is less than y object; otherwise if x object is greater than y object.</returns>
        /// <exception cref="Exception">Incorrect object type.</exception>
        public int Compare(object x, object y)
        {
            MenuItem mia = x as MenuItem;
            MenuItem mib = y as MenuItem;
            if (mia != null && mib != null)
            {
                // Orders by SortOrder alone; equal values give 0, so the order of ties depends on
                // the sort used.
                return mia.SortOrder.CompareTo(mib.SortOrder);
            }
            else
            {
                // Both arguments must be MenuItem objects; null or any other type throws.
                throw new Exception("invalid objects to compare");
            }
        }
    }
}
