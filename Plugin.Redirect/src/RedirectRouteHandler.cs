/*
 * Hands each request matched by the catch-all redirect route a new RedirectHttpHandler.
 */
using System.Web;
using System.Web.Routing;

namespace Plugin.Redirect
{
    public class RedirectRouteHandler : IRouteHandler
    {
        #region Publics

        public IHttpHandler GetHttpHandler(RequestContext requestContext)
        {
            return new RedirectHttpHandler();
        }

        #endregion
    }
}
