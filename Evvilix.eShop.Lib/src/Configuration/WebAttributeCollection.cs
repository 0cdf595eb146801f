/*
 * Holds the WebAttribute entries of a configuration, looked up by Name, and answers which enabled
 * attributes apply to a name or to a set of user groups. Join, Diff, Clone and IsEqual lift the
 * per-attribute operations to the whole collection by matching entries on Name. GetObjectByGuid
 * checks the collection itself and then each attribute in order.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Collection;

namespace Evvilix.eShop.Lib.Configuration;

[Serializable]
public class WebAttributeCollection : SmartCollection, IGuidSupport
{
    #region Constructors

    public WebAttributeCollection() : base(typeof(WebAttribute), "Name", true, true) { }
    public WebAttributeCollection(bool synchronization) : base(typeof(WebAttribute), "Name", true, synchronization) { }

    #endregion

    string m_guid = System.Guid.NewGuid().ToString();

    [XmlIgnore]
    public string Guid
    {
        get { return m_guid; }
        set { m_guid = value; }
    }

    /// <summary>
    /// Returns the first enabled attribute in collection order whose name matches, ignoring case.
    /// Without user groups, the attribute must pass IsEqualGroup(null). With groups, it passes if
    /// any given group matches, or else if IsEqualGroup(null) holds. Because the scan stops at the
    /// first hit, an earlier entry that qualifies only through IsEqualGroup(null) wins over a later
    /// entry matching a listed group. Returns null when nothing qualifies.
    /// </summary>
    public WebAttribute GetAttribute(string name, params string[] userGroups)
    {
        if (userGroups == null || userGroups.Length == 0)
        {
            var count = Count;
            for (var i = 0; i < count; i++)
            {
                WebAttribute attr = (WebAttribute)this[i];
                if (attr != null && attr.Enabled)
                {
                    if (attr.IsEqualNameAndUserGroup(name, null))
                        return attr;
                }
            }
        }
        else
        {
            var count = Count;
            var countUserGrps = userGroups.Length;
            for (var i = 0; i < count; i++)
            {
                WebAttribute attr = (WebAttribute)this[i];
                if (attr != null && attr.Enabled)
                {
                    if (attr.IsEqualName(name))
                    {
                        for (var j = 0; j < countUserGrps; j++)
                        {
                            if (attr.IsEqualGroup(userGroups[j]))
                            {
                                return attr;
                            }
                        }
                        if (attr.IsEqualGroup(null))
                            return attr;
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// 指定の権限に属性リストを取ります
    /// </summary>
    public List<WebAttribute> GetAttributes(bool fetchEnabled, params string[] userGroups)
    {
        var result = new List<WebAttribute>();
        var count = Count;
        if (userGroups == null || userGroups.Length == 0)
        {
            for (var i = 0; i < count; i++)
            {
                WebAttribute attr = (WebAttribute)this[i];
                // fetchEnabled true keeps only enabled attributes; false returns disabled ones as
                // well.
                if (attr != null && (attr.Enabled || !fetchEnabled))
                {
                    if (attr.IsEqualGroup(null))
                    {
                        result.Add(attr);
                    }
                }
            }
        }
        else
        {
            var countUserGrps = userGroups.Length;
            for (var i = 0; i < count; i++)
            {
                WebAttribute attr = (WebAttribute)this[i];
                if (attr != null && (attr.Enabled || !fetchEnabled))
                {
                    bool isValidate = false;
                    // The group loop stops at the first matching group, and IsEqualGroup(null) is
                    // the fallback when none of the given groups match.
                    for (var j = 0; j < countUserGrps && !isValidate; j++)
                    {
                        isValidate = attr.IsEqualGroup(userGroups[j]);
                    }

                    if (!isValidate)
                    {
                        isValidate = attr.IsEqualGroup(null);
                    }
                    if (isValidate)
                    {
                        result.Add(attr);
                    }
                }
            }
        }
        // Results are ordered by SortOrder. List.Sort is not stable, so attributes with equal
        // SortOrder may come back in any order.
        result.Sort(delegate(WebAttribute a, WebAttribute b) { return a.SortOrder.CompareTo(b.SortOrder); });

        return result;
    }

    public void Join(WebAttributeCollection cc)
    {
        if (cc == null) return;

        foreach (WebAttribute attr in cc)
        {
            // Entries are matched by Name. An unmatched incoming attribute is added as the same
            // instance, not a copy, so it is shared with cc.
            var dattr = (WebAttribute)this[attr.Name];
            if (dattr != null)
            {
                dattr.Join(attr);
            }
            else
            {
                Add(attr);
            }
        }
    }

    public WebAttributeCollection Diff(WebAttributeCollection syscoll)
    {
        if (syscoll == null) return Clone();

        var result = new WebAttributeCollection();
        foreach (WebAttribute attr in this)
        {
            // Attributes present only here are cloned in full, and equal ones are dropped.
            // Baseline attributes with no counterpart here leave nothing in the delta.
            var sysattr = (WebAttribute)syscoll[attr.Name];
            if (sysattr != null)
            {
                var delta = attr.Diff(sysattr);
                if (delta != null)
                {
                    result.Add(delta);
                }
            }
            else
            {
                result.Add(attr.Clone());
            }
        }
        result.Guid = Guid;
        return result;
    }

    public WebAttributeCollection Clone()
    {
        var result = new WebAttributeCollection();
        foreach (WebAttribute attr in this)
        {
            result.Add(attr.Clone());
        }
        result.Guid = Guid;
        return result;
    }

    public object GetObjectByGuid(string guid)
    {
        if (Guid == guid) return this;
        foreach (WebAttribute obj in this)
        {
            var ret = obj.GetObjectByGuid(guid);
            if (ret != null) return ret;
        }
        return null;
    }

    public bool IsEqual(object obj)
    {
        var target = obj as WebAttributeCollection;
        if (target != null)
        {
            // Counts must match, and each attribute must equal the baseline entry of the same
            // name. A lookup that yields null makes IsEqual return false.
            if (Count != target.Count) return false;
            foreach (WebAttribute attr in this)
            {
                if (!attr.IsEqual(target[attr.Name])) return false;
            }
            return true;
        }
        return false;
    }

}
