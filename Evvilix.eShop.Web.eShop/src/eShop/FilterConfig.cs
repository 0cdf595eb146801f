/*
 * Registers HandleErrorAttribute globally, so unhandled controller exceptions render the error
 * view when custom errors are enabled.
 */
using System.Web;
using System.Web.Mvc;

namespace Evvilix.eShop.Web.eShop
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }
    }
}
