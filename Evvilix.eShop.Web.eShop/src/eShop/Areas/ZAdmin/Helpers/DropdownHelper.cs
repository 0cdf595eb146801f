/*
 * Builds admin dropdown lists of the enabled site cultures and the enabled user groups. Each list
 * has a blank "(All)" option merged in and is sorted by display text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Extensions;

namespace Evvilix.eShop.Web.eShop.Areas.ZAdmin.Helpers
{
    public static class DropdownHelper
    {
        public static IEnumerable<SelectListItem> Cultures(string selected = null)
        {
            return Domain.Site.Cultures.Cast<Lib.Configuration.Culture>().Where(x => x.Enabled).Select(c => new SelectListItem
            {
                Value = c.Name,
                Text = c.Text.Localized(),
                Selected = string.Equals(c.Name, selected) && selected != null
            }).WithEmptyOption("(All)").OrderBy(x => x.Text);
        }

        public static IEnumerable<SelectListItem> UserGroups(string selected = null)
        {
            return Domain.Configuration.UserGroups.Cast<Lib.Configuration.UserGroup>().Where(x => x.Enabled).Select(x => new SelectListItem
            {
                Text = x.Name,
                Value = x.Name,
                Selected = string.Equals(x.Name, selected) && selected != null
            }).WithEmptyOption("(All)").OrderBy(x => x.Text);
        }

        public static IEnumerable<SelectListItem> WithEmptyOption(this IEnumerable<SelectListItem> src, string text = null)
        {
            // Union adds the blank-valued entry after the source items. A caller that sorts
            // afterwards, as both lists here do, moves that entry to wherever its text falls.
            return src.Union(new[] { new SelectListItem { Value = "", Text = text ?? "" } });
        }
    }
}
