using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Collection;
using System;

namespace Evvilix.eShop.Lib.Configuration
{
    /// <summary>
    /// Represents a collection of <see cref="Design"/> objects.
    /// Implements the <see cref="IGuidSupport"/> interface
    /// </summary>
    [Serializable()]
    public class DesignCollection : SmartCollection, IComparable, IGuidSupport
    {
        /// <summary>
        /// Each collection gets its own id when created. Clone and Diff copy it over, so a copy
        /// carries the same id as its source.
        /// </summary>
        string m_Guid = System.Guid.NewGuid().ToString();

        /// <summary>
        /// Create an instance of a <see cref="DesignCollection"/>.
        /// </summary>
        public DesignCollection()
            : base(typeof(Design), "Name", true, true)
        {
        }

        /// <summary>
        /// Create an instance of a <see cref="DesignCollection"/>.
        /// </summary>
        /// <param name="synchronized"></param>
        public DesignCollection(bool synchronized)
            : base(typeof(Design), "Name", true, synchronized)
        {
        }

        #region IComparable Members

        /// <summary>
        /// Compares the current object with another.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int CompareTo(object obj)
        {
            // Collections are ordered by item count only. Null, or any object that is not a
            // DesignCollection, makes this collection sort after it.
            DesignCollection coll = obj as DesignCollection;
            if (coll != null)
            {
                if (Count < coll.Count)
                {
                    return -1;
                }
                if (Count == coll.Count)
                {
                    return 0;
                }
            }
            return 1;
        }

        #endregion IComparable Members

        #region IGuidSupport Members

        /// <summary>
        /// The id is not written to XML, so a collection read back from XML gets a newly generated
        /// id.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public string Guid
        {
            get { return m_Guid; }
            set { m_Guid = value; }
        }

        #endregion IGuidSupport Members

        /// <summary>
        /// Add designs.
        /// </summary>
        /// <param name="dc"></param>
        public void Join(DesignCollection dc)
        {
            if (dc != null)
            {
                foreach (Design design in dc)
                {
                    // Designs are matched by Name, the key given to the base constructor. A match
                    // only merges the description. Without a match the incoming instance itself is
                    // added, not a copy, so both collections then hold the same object.
                    var od = (Design)this[design.Name];
                    if (od != null)
                    {
                        od.Join(design);
                    }
                    else
                    {
                        Add(design);
                    }
                }
            }
        }

        /// <summary>
        /// Compares two collections.
        /// </summary>
        /// <param name="syscoll"></param>
        /// <returns></returns>
        public DesignCollection Diff(DesignCollection syscoll)
        {
            // A null argument yields null, not an empty collection.
            if (syscoll != null)
            {
                var diff = new DesignCollection();
                foreach (Design cl in this)
                {
                    // Designs found only in this collection are copied whole into the result.
                    // Designs found only in syscoll are not reported at all.
                    var cc = (Design)syscoll[cl.Name];
                    if (cc != null)
                    {
                        Design d = cl.Diff(cc);
                        if (d != null)
                        {
                            diff.Add(d);
                        }
                    }
                    else
                    {
                        diff.Add(cl.Clone());
                    }
                }
                // The result carries this collection's id, so the diff can be matched back to its
                // source.
                diff.Guid = Guid;
                return diff;
            }
            return null;
        }

        /// <summary>
        /// Compares the collection with another.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public bool IsEqual(object obj)
        {
            DesignCollection col = obj as DesignCollection;
            // The collections are equal when the counts match and every name here finds an equal
            // design in the other by the same key.
            if (col != null && Count == col.Count)
            {
                foreach (Design cl in this)
                {
                    if (cl.IsEqual(col[cl.Name]) == false)
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns a string that represents the SmartCollection.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("DesignCollection [{0}] containing {1} items", Guid, Count);
        }

        /// <summary>
        /// Returns a copy of the collection.
        /// </summary>
        /// <returns></returns>
        public DesignCollection Clone()
        {
            var col = new DesignCollection();
            foreach (Design cl in this)
            {
                col.Add(cl.Clone());
            }
            col.Guid = Guid;
            return col;
        }

        /// <summary>
        /// Get an object is by it's Guid.
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public object GetObjectByGuid(string guid)
        {
            // The search checks the collection itself first, then each design in order, and
            // returns the first hit.
            if (Guid == guid)
            {
                return this;
            }
            foreach (Design cl in this)
            {
                object o = cl.GetObjectByGuid(guid);
                if (o != null)
                {
                    return o;
                }
            }
            return null;
        }
    }
}
