/*
 * StyleCollection stores Style objects in a SmartCollection built with the Style type and the
 * "Name" property, and its methods look styles up by name through the indexer. Join merges another
 * collection into this one. Diff builds a new collection holding only the styles that are missing
 * from, or differ from, a system collection. IsEqual, Clone and GetObjectByGuid work by delegating
 * to each Style. Clone and Diff give their result this collection's Guid.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using Evvilix.Sys.Lib.Collection;

namespace Evvilix.eShop.Lib.Configuration
{
    /// <exclude/>
    [Serializable()]
    public class StyleCollection : SmartCollection, Sys.Lib.IGuidSupport
    {
        #region Private Members

        private string m_guid = System.Guid.NewGuid().ToString();

        #endregion

        #region Constructor, Destructor, Finalizer

        public StyleCollection() : base(typeof(Style), "Name", true, true)
        { }

        public StyleCollection(bool synchronization) : base(typeof(Style), "Name", true, synchronization)
        { }

        #endregion

        #region IGuidSupport Members

        [XmlIgnore]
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
        /// The result shares the same Style instances rather than copies, and it takes over this
        /// collection's IsSynchronized setting.
        /// </summary>
        public StyleCollection GetSelectableStyles()
        {
            var coll = new StyleCollection(IsSynchronized);
            foreach (Style style in this.Cast<Style>().Where(style => style.Selectable))
            {
                coll.Add(style);
            }
            return coll;
        }

        /// <summary>
        /// Joins the specified CC.
        /// </summary>
        /// <param name="cc">The CC.</param>
        public void Join(StyleCollection cc)
        {
            if (cc != null)
            {
                foreach (Style s in cc)
                {
                    // The name is the lookup key; the null check covers a name that this
                    // collection does not contain.
                    Style style = (Style)this[s.Name];
                    if (style != null)
                    {
                        style.Join(s);
                    }
                    else
                    {
                        // A style that is not yet present is added by reference, so both
                        // collections then hold that same instance.
                        Add(s);
                    }
                }
            }
        }

        public StyleCollection Diff(StyleCollection syscoll)
        {
            if (syscoll != null)
            {
                StyleCollection diffColl = new StyleCollection();

                // Only this collection's entries drive the diff; styles that exist only in the
                // system collection never appear in the result.
                foreach (Style style in this)
                {
                    Style datastyle = (Style)syscoll[style.Name];
                    if (datastyle != null)
                    {
                        Style diffstyle = style.Diff(datastyle);
                        if (diffstyle != null)
                        {
                            diffColl.Add(diffstyle);
                        }
                    }
                    else
                    {
                        // A style that the system collection lacks is included whole, as a clone.
                        diffColl.Add(style.Clone());
                    }
                }
                diffColl.Guid = this.Guid;
                return diffColl;
            }
            return this.Clone();
        }

        public StyleCollection Clone()
        {
            StyleCollection styleCollection = new StyleCollection();
            foreach (Style s in this)
            {
                // Each style is deep-cloned, so editing the copy leaves this collection untouched.
                styleCollection.Add(s.Clone());
            }
            styleCollection.Guid = this.Guid;

            return styleCollection;
        }

        public object GetObjectByGuid(string guid)
        {
            if (this.Guid == guid)
                return this;
            // The collection's own Guid is checked first, then each style in order, and the first
            // non-null match wins.
            return this.Cast<Style>().Select((style) => style.GetObjectByGuid(guid)).FirstOrDefault((obj) => obj != null);
        }

        public bool IsEqual(StyleCollection coll)
        {
            // The counts must match, and every style must equal the system entry with the same
            // name. A name the indexer does not return as a Style becomes null through "as", and
            // Style.IsEqual(null) is false.
            return ((coll != null) && (this.Count == coll.Count) &&
                 (this.Cast<Style>().All((style) => style.IsEqual(coll[style.Name] as Style))));
        }

        #endregion
    }
}
