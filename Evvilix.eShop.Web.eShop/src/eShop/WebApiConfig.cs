/*
 * Maps Web API attribute routes first, then the conventional route, where for example
 * api/products/5 reaches the products controller with id 5 and id may be left out.
 */
using System.Web.Http;

namespace Evvilix.eShop.Web.eShop
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            config.MapHttpAttributeRoutes();

            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
        }
    }
}
