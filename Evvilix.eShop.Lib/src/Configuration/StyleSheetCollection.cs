/*
 * StyleSheetCollection keeps StyleSheet objects in a SmartCollection built with the StyleSheet
 * type and the "Name" property, and it finds sheets by name through the indexer. Join merges
 * another collection entry by entry, and Diff keeps only the sheets that are missing from, or
 * differ from, a system collection. GetStyleSheetsForDesign filters the sheets by design.
 * GetObjectByGuid searches the collection and then each sheet in order.
 */
using System;
using System.Collections;
using System.Linq;
using Evvilix.Sys.Lib.Collection;

namespace Evvilix.eShop.Lib.Configuration
{
    /// <exclude /> 
    [Serializable()]
    public class StyleSheetCollection : SmartCollection, Sys.Lib.IGuidSupport
    {
        #region Private Members

        private string m_guid = System.Guid.NewGuid().ToString();

        #endregion

        #region Constructor, Destructor, Finalizer

        public StyleSheetCollection() : base(typeof(StyleSheet), "Name", true, true)
        { }

        public StyleSheetCollection(bool synchronization) : base(typeof(StyleSheet), "Name", true, synchronization)
        { }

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

        public void Join(StyleSheetCollection cc)
        {
            if (cc != null)
            {
                foreach (StyleSheet s in cc)
                {
                    // When the indexer gives null, the sheet is added by reference, so both
                    // collections share that instance from then on.
                    StyleSheet ss = (StyleSheet)this[s.Name];
                    if (ss != null)
                    {
                        ss.Join(s);
                    }
                    else
                    {
                        Add(s);
                    }
                }
            }
        }

        public StyleSheetCollection Diff(StyleSheetCollection syscoll)
        {
            if (syscoll != null)
            {
                StyleSheetCollection diffColl = new StyleSheetCollection();
                // The diff keeps this collection's Guid so that it can be found under the same
                // identifier.
                diffColl.Guid = this.Guid;

                // Only this collection's sheets drive the diff; sheets that exist only in the
                // system collection are left out.
                foreach (StyleSheet ss in this)
                {
                    StyleSheet datass = (StyleSheet)syscoll[ss.Name];
                    if (datass != null)
                    {
                        StyleSheet diffss = ss.Diff(datass);
                        if (diffss != null)
                        {
                            diffColl.Add(diffss);
                        }
                    }
                    else
                    {
                        // A sheet that the system collection lacks is included whole, as a clone.
                        diffColl.Add(ss.Clone());
                    }
                }
                return diffColl;
            }
            else
                return Clone();
        }

        public StyleSheetCollection Clone()
        {
            StyleSheetCollection styleSheetCollection = new StyleSheetCollection();
            styleSheetCollection.Guid = Guid;
            foreach (StyleSheet ss in this)
            {
                // The same StyleSheet instances are added, not clones, so changes made through the
                // copy reach this collection's sheets too.
                styleSheetCollection.Add(ss);
            }
            return styleSheetCollection;
        }

        public bool IsEqual(StyleSheetCollection coll)
        {
            // There is no count check here, so extra sheets in coll do not make the result false.
            // A name that coll lacks gives StyleSheet.IsEqual an argument that is not a
            // StyleSheet, and that returns false.
            return (coll != null) && this.Cast<StyleSheet>().All(x => x.IsEqual(coll[x.Name]));
        }

        public ICollection GetStyleSheetsForDesign(string design)
        {
            ArrayList arr = null;
            for (int i = 0; i < Count; i++)
            {
                StyleSheet ss = ((StyleSheet)this[i]);
                // The sheet's own name is passed, so the name test always holds, and the filter
                // reduces to the design. A sheet matches when it has no design, or when its design
                // equals the request ignoring case.
                if (ss.IsEqualNameDesign(ss.Name, design) == true)
                {
                    if (arr == null)
                        arr = new ArrayList();
                    arr.Add(ss);
                }
            }
            // When no sheet matches, the method returns null rather than an empty collection.
            return arr;
        }

        public object GetObjectByGuid(string guid)
        {
            if (this.Guid == guid)
                return this;
            return this.Cast<StyleSheet>().Select((s) => s.GetObjectByGuid(guid)).FirstOrDefault((obj) => obj != null);
        }

        #endregion
    }
}
