/*
 * Holds WebAttributeType entries looked up by Name. It lifts their Join, Diff, Clone, IsEqual and
 * Guid lookup to the whole collection by matching entries on Name. GetWebAttributeTypeByTag adds a
 * lookup by the in-memory Tag value.
 */
using System;
using System.Xml.Serialization;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Collection;

namespace Evvilix.eShop.Lib.Configuration;

[Serializable]
public class WebAttributeTypeCollection : SmartCollection, IGuidSupport
{
    string m_Guid = System.Guid.NewGuid().ToString();
    #region Constructors

    public WebAttributeTypeCollection() : base(typeof(WebAttributeType), "Name", true, true) { }

    public WebAttributeTypeCollection(bool synchronization) : base(typeof(WebAttributeType), "Name", true, synchronization) { }

    #endregion

    [XmlIgnore]
    public string Guid
    {
        get { return m_Guid; }
        set { this.m_Guid = value; }
    }

    /// <summary>
    /// IDからタグを検索、ない場合はnullを戻る
    /// </summary>
    public WebAttributeType GetWebAttributeTypeByTag(int tag)
    {
        // A linear scan returns the first type whose Tag equals the argument. Tag is not
        // serialized, so a lookup for 0 can hit any type whose Tag was never set.
        foreach (WebAttributeType webtype in this)
        {
            if (webtype.Tag == tag)
                return webtype;
        }
        return null;

    }

    public void Join(WebAttributeTypeCollection cc)
    {
        if (cc == null) return;

        foreach (WebAttributeType newtype in cc)
        {
            WebAttributeType type = (WebAttributeType)this[newtype.Name];
            if (type != null)
            {
                type.Join(newtype);
            }
            else
            {
                // An unmatched incoming type is added as the same instance, so both collections
                // share it.
                Add(newtype);
            }
        }
    }

    public WebAttributeTypeCollection Diff(WebAttributeTypeCollection syscoll)
    {
        if (syscoll == null) return Clone();

        WebAttributeTypeCollection result = new WebAttributeTypeCollection();
        foreach (WebAttributeType type in this)
        {
            // Types present only here are cloned, and equal ones are dropped. Baseline types
            // missing here leave no trace in the delta.
            WebAttributeType systype = (WebAttributeType)syscoll[type.Name];
            if (systype != null)
            {
                WebAttributeType delta = type.Diff(systype);
                if (delta != null)
                {
                    result.Add(delta);
                }
            }
            else
            {
                result.Add(type.Clone());
            }
        }
        // The delta takes this collection's Guid, so GetObjectByGuid finds it under the same
        // identity.
        result.Guid = Guid;
        return result;
    }

    public WebAttributeTypeCollection Clone()
    {
        WebAttributeTypeCollection result = new WebAttributeTypeCollection();
        foreach (WebAttributeType type in this)
        {
            result.Add(type.Clone());
        }
        result.Guid = Guid;
        return result;
    }

    public object GetObjectByGuid(string guid)
    {
        if (Guid == guid)
            return this;
        foreach (WebAttributeType type in this)
        {
            object obj = type.GetObjectByGuid(guid);
            if (obj != null)
                return obj;
        }
        return null;
    }

    public bool IsEqual(object obj)
    {
        WebAttributeTypeCollection coll = obj as WebAttributeTypeCollection;
        // Counts must match, and each type must equal the baseline entry of the same name, so a
        // renamed type makes the collections differ.
        if (coll != null && Count == coll.Count)
        {
            foreach (WebAttributeType atr in this)
            {
                if (!atr.IsEqual(coll[atr.Name]))
                    return false;
            }
            return true;
        }
        return false;
    }

}
