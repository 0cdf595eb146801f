/*
 * Routes each request to a newly created GoogleMerchantFeedHandler.
 */
using System.Web;
using System.Web.Routing;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Services;

namespace Plugin.GoogleMerchantFeed
{
    public class GoogleMerchantFeedRouteHandler : IRouteHandler
    {
        public IHttpHandler GetHttpHandler(RequestContext requestContext)
        {
            return new GoogleMerchantFeedHandler();
        }
    }
}
