/*
 * Sets up MVC routing: .axd handlers and anything under psp bypass MVC. Attribute routes are
 * mapped before the Default route, so they match first. The Default route has no controller
 * default, so every conventional URL needs a controller segment, and area is empty.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace Evvilix.eShop.Web.eShop
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            routes.IgnoreRoute("{resource}.axd");

            routes.IgnoreRoute("psp/{*pathInfo}");

            routes.MapMvcAttributeRoutes();          

            routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new { action = "Index", id = UrlParameter.Optional, area = string.Empty }
            );
        }
    }
}
