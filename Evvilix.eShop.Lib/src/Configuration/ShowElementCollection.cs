/*
 * Holds ShowElement objects keyed by Name and gives merge, difference, copy and Guid lookup over
 * them. Join merges each incoming element into the one with the same name or adds it; Diff builds
 * a new collection from this one against a reference; Clone copies every element; GetObjectByGuid
 * searches the collection first and then each element and its parts.
 */
using System;
using System.Xml.Serialization;

using Evvilix.Sys.Lib.Collection;

namespace Evvilix.eShop.Lib.Configuration
{
    /// <summary>
    /// Defines a Collection of ShowElements
    /// </summary>
    [Serializable()]
    public class ShowElementCollection : SmartCollection, Evvilix.Sys.Lib.IGuidSupport
    {
        /// <summary>
        /// Guid of the collection itself, checked before any element in GetObjectByGuid and carried
        /// over by Clone and Diff.
        /// </summary>
        private string m_Guid = System.Guid.NewGuid().ToString();
        /// <summary>
        /// Constructor
        /// </summary>
        public ShowElementCollection()
            : base(typeof(ShowElement), "Name", true, true)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="synchronized"></param>
        public ShowElementCollection(bool synchronized)
            : base(typeof(ShowElement), "Name", true, synchronized)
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
        /// Clone
        /// </summary>
        /// <returns></returns>
        public ShowElementCollection Clone()
        {
            ShowElementCollection becoll = new ShowElementCollection();
            foreach (ShowElement be in this)
            {
                // Each element goes through ShowElement.Clone, so the copy holds new element
                // objects that keep the source Guids.
                becoll.Add(be.Clone());
            }

            becoll.Guid = this.Guid;
            return becoll;
        }

        /// <summary>
        /// Return the specifiued Object from it's guid
        /// </summary>
        /// <param name="guid">The guid</param>
        /// <returns></returns>
        public object GetObjectByGuid(string guid)
        {
            if (Guid == guid)
            {
                return this;
            }

            foreach (ShowElement custom in this)
            {
                ShowElement c = custom;
                object val = c.GetObjectByGuid(guid);
                if (val != null)
                {
                    return val;
                }
            }
            return null;
        }

        /// <summary>
        /// Joins another ShowElementCollection into this ShowElementCollection
        /// </summary>
        /// <param name="joinCollection">The ShowElementCollection</param>
        public void Join(ShowElementCollection joinCollection)
        {
            if (joinCollection != null)
            {
                foreach (ShowElement f in joinCollection)
                {
                    // Elements are matched by Name; a match takes on the incoming element's values
                    // through ShowElement.Join.
                    ShowElement fc = (ShowElement)this[f.Name];
                    if (fc != null)
                    {
                        fc.Join(f);
                    }
                    else
                    {
                        // Unmatched elements are added by reference, not cloned, so both
                        // collections then hold the same object.
                        this.Add(f);
                    }
                }
            }
        }

        /// <summary>
        /// Diff
        /// </summary>
        /// <param name="sysCollection">The Object</param>
        /// <returns></returns>
        public ShowElementCollection Diff(ShowElementCollection sysCollection)
        {
            // A null reference collection makes every element count as new, so a full clone is
            // returned.
            if (sysCollection == null)
            {
                return this.Clone();
            }

            ShowElementCollection becoll = new ShowElementCollection();
            foreach (ShowElement be in this)
            {
                ShowElement bef = (ShowElement)sysCollection[be.Name];
                if (bef != null)
                {
                    // ShowElement.Diff returns a clone of the element in every case, so rbe is
                    // never null; together with the else branch the result holds a clone of every
                    // element in this collection.
                    ShowElement rbe = be.Diff(bef);
                    if (rbe != null)
                    {
                        becoll.Add(rbe);
                    }
                }
                else
                {
                    becoll.Add(be.Clone());
                }

            }
            // The result keeps this collection's Guid, so it is found under the same identity as
            // its source.
            becoll.Guid = this.Guid;
            return becoll;
        }
    }
}
