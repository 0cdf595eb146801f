/*
 * Builds shop links for products and product groups, choosing between path-style URLs and
 * main.aspx query-string URLs by the URL_SETTINGS module's enabled flag. The module and its
 * properties are looked up on each call, and both branches pass the result through
 * Domain.GetApplicationPath.
 */
using System.Configuration;
using System.Web.UI;
using System.Web;

using Evvilix.eShop.Lib.Configuration;

using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Collection;

namespace Evvilix.eShop.Web.Base
{
    public static class UrlProvider
    {
        private static Module Settings => Domain.Configuration.Modules["URL_SETTINGS"] as Module;

        private static bool IsEnabled => Settings.GetProperty<bool>("enabled", false);

        public static string RenderProduct(string number, string name)
        {
            if (IsEnabled)
            {
                var prefix = Settings.GetProperty<string>("detailsPrefix", null) ?? "details";

                // Example: prefix unset, number A/1 gives details/A%2f1/ followed by the
                // canonicalized name, because UrlEncode escapes the slash in the number.
                return Domain.GetApplicationPath($"{prefix}/{HttpUtility.UrlEncode(number)}/{Linkifyer.CanonicalizeString(name)}");
            }
            
            return Domain.GetApplicationPath($"main.aspx?page=article&artno={HttpUtility.UrlEncode(number)}");
        }

        public static string RenderGroup(int number, string name)
        {
            if (IsEnabled)
            {
                var prefix = Settings.GetProperty<string>("groupsPrefix", null) ?? "products";

                return Domain.GetApplicationPath($"{prefix}/{number}/{Linkifyer.CanonicalizeString(name)}");
            }

            return Domain.GetApplicationPath($"main.aspx?page=articlelist&gid={number}");
        }
    }
}
