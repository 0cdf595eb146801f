/*
 * Lets the catch-all redirect route match only when the normalized raw URL is a redirect-map key;
 * other requests fall through to later routes.
 */
using System.Web;
using System.Web.Routing;
using Evvilix.eShop.Web.Base.Plugins;

namespace Plugin.Redirect
{
    public class RedirectRouteConstraints : IRouteConstraint
    {
        public bool Match(HttpContextBase httpContext, Route route, string parameterName, RouteValueDictionary values, RouteDirection routeDirection)
        {
            return Redirect.Redirects.ContainsKey(Redirect.PrepareUrlForKey(httpContext.Request.RawUrl));
        }
    }
}
