// A stand-in for the WebApiThrottle package, because NuGet here does not serve it.
// Only the members the shop's JWT plug-in (009) calls are here: a Web API message handler that
// counts requests per client IP (and per endpoint) in fixed windows of a second, a minute and an
// hour, and answers 429 Too Many Requests once a window's limit is passed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace WebApiThrottle
{
    /// <summary>Limits for one endpoint; a zero limit means the policy's limit applies.</summary>
    public class RateLimits
    {
        public long PerSecond { get; set; }
    }

    /// <summary>Request limits a second, a minute and an hour (0: no limit) and how clients are told apart.</summary>
    public class ThrottlePolicy
    {
        public ThrottlePolicy(long? perSecond = null, long? perMinute = null, long? perHour = null)
        {
            PerSecond = perSecond ?? 0;
            PerMinute = perMinute ?? 0;
            PerHour = perHour ?? 0;
        }

        public long PerSecond { get; }
        public long PerMinute { get; }
        public long PerHour { get; }

        /// <summary>Counts each client IP address on its own.</summary>
        public bool IpThrottling { get; set; }

        /// <summary>Counts each endpoint (request path) on its own.</summary>
        public bool EndpointThrottling { get; set; }

        /// <summary>Stricter limits for endpoints whose path contains the key (case ignored).</summary>
        public Dictionary<string, RateLimits> EndpointRules { get; set; }
    }

    /// <summary>
    /// Keeps the request counters in memory, one per window; counters of past windows are dropped. (Not in the ASP.NET
    /// cache: Mono's cache ends the process when its expiry timer races with items of a second's life.)
    /// </summary>
    public class CacheRepository
    {
        readonly object sync = new object();
        readonly Dictionary<string, (DateTime End, long Count)> counters = new Dictionary<string, (DateTime, long)>();

        /// <summary>Adds one to the counter of the window that holds now and returns the new count.</summary>
        public long Increment(string id, TimeSpan window)
        {
            lock (sync)
            {
                var now = DateTime.UtcNow;
                var start = new DateTime(now.Ticks - now.Ticks % window.Ticks, DateTimeKind.Utc);
                foreach (var past in counters.Where(c => c.Value.End <= now).Select(c => c.Key).ToList())
                    counters.Remove(past);
                var key = id + "_" + start.Ticks;
                counters.TryGetValue(key, out var counter);
                counters[key] = (start + window, counter.Count + 1);
                return counter.Count + 1;
            }
        }
    }

    /// <summary>Web API message handler that refuses requests past the policy's limits with 429.</summary>
    public class ThrottlingHandler : DelegatingHandler
    {
        public ThrottlePolicy Policy { get; set; }

        public CacheRepository Repository { get; set; }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (Policy == null || Repository == null || (!Policy.IpThrottling && !Policy.EndpointThrottling))
                return base.SendAsync(request, cancellationToken);

            var path = request.RequestUri.AbsolutePath.ToLowerInvariant();
            var id = (Policy.IpThrottling ? ClientIp(request) : "*") + "|" + (Policy.EndpointThrottling ? path : "*");

            var rule = Policy.EndpointThrottling && Policy.EndpointRules != null
                ? Policy.EndpointRules.Where(r => path.Contains(r.Key.ToLowerInvariant())).Select(r => r.Value).FirstOrDefault()
                : null;

            var limits = new[]
            {
                ("second", TimeSpan.FromSeconds(1), rule?.PerSecond > 0 ? rule.PerSecond : Policy.PerSecond),
                ("minute", TimeSpan.FromMinutes(1), Policy.PerMinute),
                ("hour", TimeSpan.FromHours(1), Policy.PerHour),
            };

            foreach (var (name, window, limit) in limits)
            {
                if (limit <= 0) continue;
                if (Repository.Increment(id + "|" + name, window) > limit)
                {
                    var response = request.CreateResponse((HttpStatusCode)429, $"API calls quota exceeded! maximum admitted {limit} per {name}.");
                    response.Headers.Add("Retry-After", ((int)window.TotalSeconds).ToString());
                    return Task.FromResult(response);
                }
            }

            return base.SendAsync(request, cancellationToken);
        }

        static string ClientIp(HttpRequestMessage request)
        {
            if (request.Properties.TryGetValue("MS_HttpContext", out var context) && context is HttpContextBase http)
                return http.Request.UserHostAddress;
            return "unknown";
        }
    }
}
