/*
 * Defines a named order status with a description, an optional Title and a collection of status
 * maps, plus a comparer that orders statuses by name. Statuses are layered as configuration. Join
 * overlays another status onto this one, and Diff produces only what differs from a baseline
 * status. Clone makes a deep copy, and IsEqual decides whether Diff has anything to emit.
 * GetObjectByGuid checks the status, then its Title, then its maps, so one Guid can locate any
 * nested object.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Xml.Serialization;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.eShop.Lib.Configuration;

public class OrderStatusComparer : IComparer
{
    #region IComparer Members

    public int Compare(object x, object y)
    {
        // Anything that is not an OrderStatus becomes null, so nulls and foreign objects sort
        // first and compare equal to each other. Two statuses compare by Name ignoring case, so
        // "open" and "Open" give 0.
        OrderStatus type1 = x as OrderStatus;
        OrderStatus type2 = y as OrderStatus;
        if (type1 == null && type2 == null)
            return 0;
        else if (type1 == null)
            return -1;
        else if (type2 == null)
            return 1;
        return String.Compare(type1.Name, type2.Name, true, CultureInfo.InvariantCulture);
    }

    #endregion
}

[Serializable]
public class OrderStatus : IGuidSupport
{
    /// <summary>
    /// Each instance gets a fresh Guid. Clone and Diff copy it over, so a copy or delta keeps the
    /// identity of its source.
    /// </summary>
    System.String m_Guid = System.Guid.NewGuid().ToString();
    int m_Tag;
    string m_strDescription;
    string m_strName;
    Text m_Title;
    OrderStatusMapCollection m_OrderStatusMaps = new OrderStatusMapCollection();

    public OrderStatus() { }

    public OrderStatus(string name, string description)
    {
        Name = name;
        Description = description;
    }

    [XmlAttribute]
    public string Name
    {
        get { return m_strName; }
        set { m_strName = Utilities.SetString(value); }
    }

    [XmlElement]
    public string Description
    {
        get { return m_strDescription; }
        set { m_strDescription = Utilities.SetString(value); }
    }

    public Text Title
    {
        get { return m_Title; }
        set { m_Title = value; }
    }

    /// <summary>
    /// Tag is excluded from XML, so it is not persisted and reads as 0 after deserialization until
    /// code sets it.
    /// </summary>
    [XmlIgnore]
    public int Tag
    {
        get { return m_Tag; }
        set { m_Tag = value; }
    }

    [XmlArray(ElementName = "OrderStatusMaps")]
    [XmlArrayItem(typeof(OrderStatusMap), ElementName = "OrderStatusMap")]
    public OrderStatusMapCollection OrderStatusMaps
    {
        get { return m_OrderStatusMaps; }
        set
        {
            // Assigning null empties the current collection instead of storing null.
            // OrderStatusMaps is therefore never null, and Join, Diff, Clone and IsEqual call into
            // it without checks.
            if (value == null)
            {
                m_OrderStatusMaps.Clear();
            }
            else
            {
                m_OrderStatusMaps = value;
            }
        }
    }

    [XmlIgnore]
    public string Guid
    {
        get { return m_Guid; }
        set { m_Guid = value; }
    }

    public void Join(OrderStatus os)
    {
        if (os != null)
        {
            // Name is left alone. A null incoming Description keeps the current one, and a
            // non-null one replaces it.
            m_strDescription = os.Description ?? m_strDescription;
            if (os.Title != null)
            {
                // With no Title of its own, this status adopts the incoming Title object by
                // reference, so later changes to it show through here.
                if (m_Title == null)
                {
                    m_Title = os.Title;
                }
                else
                {
                    m_Title.Join(os.Title);
                }
            }
            m_OrderStatusMaps.Join(os.OrderStatusMaps);
        }
    }

    public OrderStatus Diff(OrderStatus sysobj)
    {
        if (sysobj != null)
        {
            // A status equal to the baseline produces null, meaning no delta. A null baseline
            // yields a full Clone instead.
            if (!IsEqual(sysobj))
            {
                OrderStatus result = new OrderStatus();
                result.Name = Name;
                // Name is always written so the delta can be matched back. Description appears
                // only when it is set here and differs from the baseline; otherwise it stays null,
                // which Join treats as keeping the existing value.
                if (Description != null && Description != sysobj.Description)
                {
                    result.Description = Description;
                }
                if (Title != null)
                {
                    result.Title = Title.Diff(sysobj.Title);
                }

                result.OrderStatusMaps = OrderStatusMaps.Diff(sysobj.OrderStatusMaps);
                result.Guid = Guid;
                return result;
            }
            return null;
        }
        else
        {
            return Clone();
        }
    }

    public OrderStatus Clone()
    {
        OrderStatus result = new OrderStatus();
        result.Name = Name;
        result.Description = Description;
        if (Title != null)
        {
            result.Title = Title.Clone();
        }

        result.Guid = Guid;
        result.OrderStatusMaps = OrderStatusMaps.Clone();

        return result;
    }

    public bool IsEqual(object obj)
    {
        OrderStatus os = obj as OrderStatus;
        // Name and Description compare ignoring case. Title counts as equal only when both are
        // null or both are present and equal, so a Title on one side only makes the statuses
        // differ.
        if ((os != null) &&
          (String.Compare(Name, os.Name, true, CultureInfo.InvariantCulture) == 0) &&
          (String.Compare(Description, os.Description, true, CultureInfo.InvariantCulture) == 0) &&
          (OrderStatusMaps.IsEqual(os.OrderStatusMaps))
        )
        {
            if (Title != null && os.Title != null)
            {
                return Title.IsEqual(os.Title);
            }
            else if (Title == null && os.Title == null)
            {
                return true;
            }
        }
        return false;
    }

    public object GetObjectByGuid(string guid)
    {
        if (Guid == guid)
            return this;
        if (Title != null)
        {
            object obj = Title.GetObjectByGuid(guid);
            if (obj != null) return obj;
        }
        return OrderStatusMaps.GetObjectByGuid(guid);
    }
}
