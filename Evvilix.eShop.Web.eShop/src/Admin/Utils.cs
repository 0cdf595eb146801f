/*
 * Small helpers for the admin pages. One checks a file name for the ".htx" template extension. The
 * other turns the current site's cultures into a JSON list for client-side language pickers, with
 * the default culture first.
 */
using System;
using System.Linq;
using System.Web;

using Newtonsoft.Json;

using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Extensions;
using Culture = Evvilix.eShop.Lib.Configuration.Culture;
using Module = Evvilix.eShop.Lib.Configuration.Module;

namespace Evvilix.eShop.Web.Admin
{
    public sealed class Utils
    {
        /// <summary>
        /// Case-insensitive check that a name longer than four characters ends in ".htx". For
        /// example, "page.HTX" gives true, while ".htx" on its own and null give false.
        /// </summary>
        public static bool IsTemplate(string file)
        {
            if (file != null && file.Length > 4
                    && (string.Compare(file,
                            file.Length - 4, ".htx", 0, 4, true,
                            System.Globalization.CultureInfo.InvariantCulture) == 0)) {
                return true;
            }
            return false;
        }

        public static string CreateAvailableLanguagesJson()
        {
            // Descending order on a true/false key puts the default culture first, and the sort is
            // stable, so the others keep their order. Names are lowercased.
            return JsonConvert.SerializeObject(Domain.Site.Cultures.Cast<Culture>().OrderByDescending(x => x.Name == Domain.Site.DefaultCulture).Select(x => new {Name = x.Name.ToLower(), Value = x.Text.Localized(), Enabled = x.Enabled}));
        }
    }
}
