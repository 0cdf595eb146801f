/*
 * Decides which order status an ERP status number belongs to, by testing it either as a bit mask
 * or as an exact value. OrderStatusMapCollection holds the maps and compares them only by value
 * through IsEqual, because the maps carry no name. Join and Diff use that comparison to merge and
 * subtract collections. Clones keep their Guids, so GetObjectByGuid finds a copy under the same id
 * as its source.
 */
using System;
using System.Xml.Serialization;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Collection;

namespace Evvilix.eShop.Lib.Configuration;

/// <summary>
/// Maps an ERP order status number to an <see cref="OrderStatus"/>. BitOrValue 1 tests the number
/// as a bit mask, 0 compares it as a value.
/// </summary>
[Serializable]
public class OrderStatusMap : IGuidSupport
{
    string m_Guid = System.Guid.NewGuid().ToString();

    public OrderStatusMap() { }

    public OrderStatusMap(ErpClientType clientType, int bitOrValue, int orderStatusRef, int priority)
    {
        ClientType = clientType;
        BitOrValue = bitOrValue;
        OrderStatusRef = orderStatusRef;
        Priority = priority;
    }

    [XmlAttribute]
    public ErpClientType ClientType { get; set; }

    [XmlAttribute]
    public int BitOrValue { get; set; }

    [XmlAttribute]
    public int OrderStatusRef { get; set; }

    [XmlAttribute]
    public int Priority { get; set; }

    [XmlAttribute]
    public bool Disabled { get; set; }

    [XmlIgnore]
    public string Guid
    {
        get { return m_Guid; }
        set { m_Guid = value; }
    }

    /// <summary>
    /// True when this enabled map of the given ERP type covers the status number.
    /// </summary>
    public bool IsMatch(ErpClientType clientType, int statusNo)
    {
        // A disabled map or a map of another ERP type never matches, whatever the number.
        if (Disabled || ClientType != clientType)
            return false;
        // Any nonzero BitOrValue means mask mode. Example: OrderStatusRef 4 and statusNo 6 give 6
        // & 4 = 4, a match in mask mode but not in value mode (6 != 4). With OrderStatusRef 0,
        // mask mode never matches.
        return BitOrValue != 0 ? (statusNo & OrderStatusRef) != 0 : statusNo == OrderStatusRef;
    }

    public OrderStatusMap Clone()
    {
        OrderStatusMap result = new OrderStatusMap(ClientType, BitOrValue, OrderStatusRef, Priority);
        result.Disabled = Disabled;
        // The Guid is carried over so the copy answers to the same id as the original.
        result.Guid = Guid;
        return result;
    }

    public bool IsEqual(object obj)
    {
        OrderStatusMap map = obj as OrderStatusMap;
        // Guid is left out, so two maps made separately with the same values count as equal.
        return map != null && map.ClientType == ClientType && map.BitOrValue == BitOrValue &&
            map.OrderStatusRef == OrderStatusRef && map.Priority == Priority && map.Disabled == Disabled;
    }

    public object GetObjectByGuid(string guid)
    {
        return Guid == guid ? this : null;
    }
}

/// <summary>
/// The maps of one <see cref="OrderStatus"/>. The maps have no name, so they are matched by value.
/// </summary>
[Serializable]
public class OrderStatusMapCollection : SmartCollection, IGuidSupport
{
    string m_Guid = System.Guid.NewGuid().ToString();

    public OrderStatusMapCollection() : base(typeof(OrderStatusMap), null, true, true)
    {
    }

    [XmlIgnore]
    public string Guid
    {
        get { return m_Guid; }
        set { m_Guid = value; }
    }

    /// <summary>
    /// Adds the maps of cc that no map here equals.
    /// </summary>
    public void Join(OrderStatusMapCollection cc)
    {
        if (cc != null)
        {
            foreach (OrderStatusMap map in cc)
            {
                // Compared by value, so a map in cc that equals one already here, or an earlier
                // one from cc, is skipped.
                if (Find(map) == null)
                {
                    Add(map);
                }
            }
        }
    }

    /// <summary>
    /// Copies of the maps that the system collection lacks.
    /// </summary>
    public OrderStatusMapCollection Diff(OrderStatusMapCollection syscoll)
    {
        // Without a system collection, every map counts as missing and all are copied.
        if (syscoll == null)
            return Clone();
        OrderStatusMapCollection result = new OrderStatusMapCollection();
        foreach (OrderStatusMap map in this)
        {
            if (syscoll.Find(map) == null)
            {
                result.Add(map.Clone());
            }
        }
        // The result keeps this collection's Guid, as Clone does.
        result.Guid = Guid;
        return result;
    }

    public OrderStatusMapCollection Clone()
    {
        OrderStatusMapCollection result = new OrderStatusMapCollection();
        foreach (OrderStatusMap map in this)
        {
            result.Add(map.Clone());
        }
        result.Guid = Guid;
        return result;
    }

    public bool IsEqual(object obj)
    {
        OrderStatusMapCollection coll = obj as OrderStatusMapCollection;
        // Equal counts plus a by-value match for each map here decide equality, whatever the
        // order.
        if (coll == null || coll.Count != Count)
            return false;
        foreach (OrderStatusMap map in this)
        {
            if (coll.Find(map) == null)
                return false;
        }
        return true;
    }

    public object GetObjectByGuid(string guid)
    {
        // The collection's own Guid is checked before those of its maps.
        if (Guid == guid)
            return this;
        foreach (OrderStatusMap map in this)
        {
            object obj = map.GetObjectByGuid(guid);
            if (obj != null)
                return obj;
        }
        return null;
    }

    /// <summary>
    /// Linear search that returns the first map equal by value, or null.
    /// </summary>
    OrderStatusMap Find(OrderStatusMap map)
    {
        foreach (OrderStatusMap m in this)
        {
            if (m.IsEqual(map))
                return m;
        }
        return null;
    }
}
