// A stand-in for the RouteMagic package, which NuGet here does not serve: the redirect routes that the
// UrlRewrite plug-ins (023, 029) add with routes.Redirect(map => map.MapRoute(name, url)).To(targetRoute).
using System;
using System.Web;
using System.Web.Routing;

namespace RouteMagic
{
    public static class RouteCollectionExtensions
    {
        /// <summary>
        /// Adds a route that matches what routeMapping maps (on a collection of its own, so its name
        /// clashes with nothing) and redirects to the route given with To.
        /// </summary>
        public static RedirectRoute Redirect(this RouteCollection routes, Func<RouteCollection, RouteBase> routeMapping, bool permanent = false)
        {
            var source = routeMapping(new RouteCollection());
            var redirect = new RedirectRoute(source, null, permanent);
            routes.Add(redirect);
            return redirect;
        }

        /// <summary>Maps a named route that only matches (used as the source of a redirect).</summary>
        public static Route MapRoute(this RouteCollection routes, string name, string url)
        {
            var route = new Route(url, new StopRoutingHandler());
            routes.Add(name, route);
            return route;
        }
    }

    public class RedirectRoute : RouteBase, IRouteHandler
    {
        public RedirectRoute(RouteBase sourceRoute, RouteBase targetRoute, bool permanent)
        {
            SourceRoute = sourceRoute;
            TargetRoute = targetRoute;
            Permanent = permanent;
        }

        public RouteBase SourceRoute { get; }
        public RouteBase TargetRoute { get; private set; }
        public bool Permanent { get; }

        public RedirectRoute To(RouteBase targetRoute)
        {
            TargetRoute = targetRoute ?? throw new ArgumentNullException(nameof(targetRoute));
            return this;
        }

        public override RouteData GetRouteData(HttpContextBase httpContext)
        {
            var sourceData = SourceRoute.GetRouteData(httpContext);
            if (sourceData == null || TargetRoute == null) return null;
            var data = new RouteData(this, this);
            foreach (var value in sourceData.Values) data.Values[value.Key] = value.Value;
            return data;
        }

        // A redirect route never produces outgoing links.
        public override VirtualPathData GetVirtualPath(RequestContext requestContext, RouteValueDictionary values) => null;

        public IHttpHandler GetHttpHandler(RequestContext requestContext) => new RedirectHandler(this, requestContext);

        /// <summary>The target route's address for the values the source route matched, or null.</summary>
        public string GetTargetUrl(RequestContext requestContext)
        {
            var values = new RouteValueDictionary(requestContext.RouteData.Values);
            var path = TargetRoute.GetVirtualPath(new RequestContext(requestContext.HttpContext, new RouteData()), values);
            if (path == null) return null;
            return (requestContext.HttpContext.Request.ApplicationPath ?? "/").TrimEnd('/') + "/" + path.VirtualPath;
        }

        class RedirectHandler : IHttpHandler
        {
            readonly RedirectRoute route;
            readonly RequestContext requestContext;

            public RedirectHandler(RedirectRoute route, RequestContext requestContext)
            {
                this.route = route;
                this.requestContext = requestContext;
            }

            public bool IsReusable => false;

            public void ProcessRequest(HttpContext context)
            {
                var url = route.GetTargetUrl(requestContext);
                if (url == null)
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                if (route.Permanent) context.Response.RedirectPermanent(url, false);
                else context.Response.Redirect(url, false);
            }
        }
    }
}
