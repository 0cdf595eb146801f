/*
 * Defines two orderings for product group items. The first puts items with a Pid of 0 before those
 * with a positive Pid, then orders by SortOrder, and breaks ties with the title text in the
 * current culture, or the Name when that text is missing or empty. The second orders by the title
 * in the site's default culture followed by the Id, case-insensitively. Both return 0 when either
 * item is null.
 */
using System;
using System.Collections.Generic;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;

namespace Evvilix.eShop.Web.Admin
{
    public class ProductGroupItemComparer : IComparer<ProductGroupItem>
    {
        public int Compare(ProductGroupItem x, ProductGroupItem y)
        {
            if (x != null && y != null)
            {
                // This rule only separates zero from positive values. When both Pids are zero or
                // both positive, SortOrder decides.
                if (x.Pid == 0 && y.Pid > 0) return -1;
                if (x.Pid > 0 && y.Pid == 0) return 1;

                var cmp = x.SortOrder.CompareTo(y.SortOrder);
                if (cmp == 0)
                {
                    var xx = "";
                    if (x.Title != null)
                        xx = x.Title.TextValues.GetText(Domain.MainClass.Library.CurrentCulture, null);
                    if (String.IsNullOrEmpty(xx))
                        xx = x.Name;

                    var yy = "";
                    if (y.Title != null)
                        yy = y.Title.TextValues.GetText(Domain.MainClass.Library.CurrentCulture, null);
                    if (String.IsNullOrEmpty(yy))
                        yy = y.Name;

                    // Ties are broken case-sensitively with the invariant culture, so with equal
                    // SortOrder "Bags" comes before "Belts" whatever the server culture.
                    return String.Compare(xx, yy, false, System.Globalization.CultureInfo.InvariantCulture);
                }
                return cmp;
            }

            return 0;
        }
    }

    public class ProductGroupTitleComparer : IComparer<ProductGroupItem>
    {
        public int Compare(ProductGroupItem x, ProductGroupItem y)
        {
            if (x != null && y != null)
            {
                var xx = "";
                if (x.Title != null)
                    xx = x.Title.TextValues.GetText(Domain.Site.DefaultCulture, null) + x.Id;
                if (String.IsNullOrEmpty(xx))
                    xx = x.Name;
                var yy = "";
                if (y.Title != null)
                    yy = y.Title.TextValues.GetText(Domain.Site.DefaultCulture, null) + y.Id;
                if (String.IsNullOrEmpty(yy))
                    yy = y.Name;

                return String.Compare(xx, yy, StringComparison.OrdinalIgnoreCase);
            }

            return 0;
        }
    }
}
