/*
 * Keeps Property objects in a SmartCollection looked up by name, and adds merge, deep copy,
 * comparison and diff built on the matching Property methods. A name lookup that gives null counts
 * as a missing entry. Clone and Diff pass the collection's Guid on to their results.
 */
using System;
using System.Xml.Serialization;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Convert;

namespace Evvilix.Sys.Lib.Xml
{
    [Serializable]
    public class PropertyCollection : SmartCollection, IGuidSupport
    {
        public PropertyCollection() : base(typeof(Property), "Name", true, false) { Guid = System.Guid.NewGuid().ToString(); }
        public PropertyCollection(bool synchronized) : base(typeof(Property), "Name", true, synchronized) { Guid = System.Guid.NewGuid().ToString(); }

        [XmlIgnore]
        public string Guid { get; set; }

        public bool Join(PropertyCollection joinProperties)
        {
            if (joinProperties != null)
            {
                // A property with the same name takes the new value; otherwise the incoming
                // instance itself is added. The method always returns true.
                foreach (Property newProp in joinProperties)
                {
                    Property prop = (Property)this[newProp.Name];
                    if (prop != null)
                    {
                        prop.Join(newProp);
                    }
                    else
                    {
                        Add(newProp);
                    }
                }
            }
            return true;
        }

        public PropertyCollection Clone()
        {
            PropertyCollection collection = new PropertyCollection();
            foreach (Property prop in this)
            {
                collection.Add(prop.Clone());
            }
            collection.Guid = Guid;
            return collection;
        }

        public bool IsEqual(object obj)
        {
            PropertyCollection coll = obj as PropertyCollection;
            // The counts must match, and each property of the other collection must be found here
            // by name and agree under IsEquals.
            if (coll != null && Count == coll.Count)
            {
                foreach (Property prop in coll)
                {
                    Property p = (Property)this[prop.Name];
                    if (p == null || prop.IsEquals(p) == false)
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        public PropertyCollection Diff(PropertyCollection syscoll)
        {
            if (syscoll != null)
            {
                PropertyCollection collection = new PropertyCollection();
                // Only this collection's properties are visited, so ones found only in syscoll
                // never appear in the result. Ones missing from syscoll are copied whole, and ones
                // with no difference are left out.
                foreach (Property prop in this)
                {
                    Property sysprop = (Property)syscoll[prop.Name];
                    if (sysprop != null)
                    {
                        Property p = prop.Diff(sysprop);
                        if (p != null)
                        {
                            collection.Add(p);
                        }
                    }
                    else
                    {
                        collection.Add(prop.Clone());
                    }
                }
                collection.Guid = Guid;
                return collection;
            }
            return Clone();
        }

        public object GetObjectByGuid(string guid)
        {
            // Checks this collection's Guid first, then each property's.
            if (Guid == guid) return this;
            foreach (Property item in this)
            {
                var obj = item.GetObjectByGuid(guid);
                if (obj != null) return obj;
            }
            return null;
        }
    }
}
