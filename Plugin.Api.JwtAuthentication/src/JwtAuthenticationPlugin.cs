/*
 * Registers a rate-limiting message handler at application start, so every Web API request, logins
 * included, is counted per client IP before reaching a controller.
 */
using Evvilix.eShop.Web.Base.Plugins;

namespace Plugin.Api.JwtAuthentication
{
    public class JwtAuthenticationPlugin : EvvilixPlugin
    {
        public override void OnApplicationStart()
        {
            // The general limits are 10 per second, 200 per minute and 2000 per hour. The
            // api/authenticate rule lowers that endpoint to 2 per second, and counters are kept in
            // the cache repository.
            System.Web.Http.GlobalConfiguration.Configuration.MessageHandlers.Add(new WebApiThrottle.ThrottlingHandler()
            {
                Policy = new WebApiThrottle.ThrottlePolicy(10, 200, 2000)
                {
                    IpThrottling = true, //enable IP address throtling for each endpoint (limit connections by endpoint)
                    EndpointThrottling = true, //enable endpoint definitions for rate limiting
                    EndpointRules = new System.Collections.Generic.Dictionary<string, WebApiThrottle.RateLimits>()
                    {
                        { "api/authenticate", new WebApiThrottle.RateLimits(){ PerSecond = 2  } }
                    }
                },
                Repository = new WebApiThrottle.CacheRepository()
            });
        }
    }
}
