/*
 * Holds the configured order statuses, finds the status an ERP status number maps to, and merges,
 * diffs and clones whole sets by status name. Each collection and status carries a guid that Diff
 * and Clone pass on and GetObjectByGuid searches, so an object can be found again in a derived
 * copy.
 */
using System;
using System.Xml.Serialization;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Collection;

namespace Evvilix.eShop.Lib.Configuration;

[Serializable]
public class OrderStatusCollection : SmartCollection, IGuidSupport
{
    /// <summary>
    /// A new guid per instance; XmlIgnore keeps it out of XML, so a collection read back from XML
    /// gets a fresh one.
    /// </summary>
    string m_Guid = System.Guid.NewGuid().ToString();

    public OrderStatusCollection() : base(typeof(OrderStatus), "Name", true, true)
    {
    }

    [XmlIgnore]
    public string Guid
    {
        get { return m_Guid; }
        set { m_Guid = value; }
    }

    /// <summary>
    /// The status whose enabled map of the ERP type covers the number; of several, the map with
    /// the lowest Priority wins.
    /// </summary>
    public OrderStatus GetOrderStatus(ErpClientType clientType, int statusNo)
    {
        OrderStatus result = null;
        int priority = int.MaxValue;
        foreach (OrderStatus os in this)
        {
            foreach (OrderStatusMap map in os.OrderStatusMaps)
            {
                // Strict less-than keeps the first match on a tie: maps with Priority 5, 3 and 3
                // give the status that owns the first 3.
                if (map.IsMatch(clientType, statusNo) && (result == null || map.Priority < priority))
                {
                    result = os;
                    priority = map.Priority;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Statuses with a matching name are merged; the rest are added as the same instances.
    /// </summary>
    public void Join(OrderStatusCollection cc)
    {
        if (cc != null)
        {
            foreach (OrderStatus os in cc)
            {
                OrderStatus existing = (OrderStatus)this[os.Name];
                if (existing != null)
                {
                    existing.Join(os);
                }
                else
                {
                    // The same instance is added, so it is then shared by both collections.
                    Add(os);
                }
            }
        }
    }

    public OrderStatusCollection Diff(OrderStatusCollection syscoll)
    {
        if (syscoll == null)
            return Clone();
        OrderStatusCollection result = new OrderStatusCollection();
        foreach (OrderStatus os in this)
        {
            OrderStatus sysos = (OrderStatus)syscoll[os.Name];
            // A null result from OrderStatus.Diff is left out of the result; a status absent from
            // syscoll is copied whole.
            OrderStatus diff = sysos != null ? os.Diff(sysos) : os.Clone();
            if (diff != null)
            {
                result.Add(diff);
            }
        }
        result.Guid = Guid;
        return result;
    }

    public OrderStatusCollection Clone()
    {
        OrderStatusCollection result = new OrderStatusCollection();
        foreach (OrderStatus os in this)
        {
            result.Add(os.Clone());
        }
        result.Guid = Guid;
        return result;
    }

    public object GetObjectByGuid(string guid)
    {
        if (Guid == guid)
            return this;
        // Searched depth-first in collection order; the first status that returns a non-null
        // object wins.
        foreach (OrderStatus os in this)
        {
            object obj = os.GetObjectByGuid(guid);
            if (obj != null)
                return obj;
        }
        return null;
    }
}
