/*
 * Orders WebAttribute instances by SortOrder and throws for any other argument, null included.
 */
using System;
using System.Collections;

namespace Evvilix.eShop.Lib.Configuration;

public class WebAttributeComparer : IComparer
{
    #region IComparer Members

    public int Compare(object x, object y)
    {
        if (x is WebAttribute && y is WebAttribute)
            return ((WebAttribute)x).SortOrder.CompareTo(((WebAttribute)y).SortOrder);

        throw new Exception("invalid objects to compare");
    }

    #endregion
}
