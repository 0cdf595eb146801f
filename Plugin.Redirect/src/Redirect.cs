/*
 * Loads redirect rules from three config files into a shared static map keyed by normalized path.
 * It then registers a catch-all route whose constraint accepts only paths found in that map.
 * Rebuild runs at route registration and again when caches are cleared. It empties the map, then
 * loads products, groups and URLs in that order. Because entries go in with TryAdd, the first rule
 * for a key wins, so a product rule outranks a group or URL rule with the same source path. All
 * three loaders skip blank and '#' lines and split each line at its first colon.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Web;
using System.Web.Hosting;
using System.Web.Routing;
using Evvilix.eShop.Web.Base.Plugins;

namespace Plugin.Redirect
{
    public class Redirect : EvvilixPlugin
    { 
        public override void RegisterRoutes(RouteCollection routes)
        {
            // The map must be filled before the route is added, or the constraint would reject
            // every request.
            Rebuild();

            // "{*slug}" matches any path; RedirectRouteConstraints decides whether this route
            // applies, and RedirectRouteHandler issues the redirect.
            routes.Add(new Route(
                "{*slug}",
                null,
                new RouteValueDictionary
                {
                    {"slug", new RedirectRouteConstraints()}
                },
                null,
                new RedirectRouteHandler()));
        }

        /// <summary>
        /// Read by the route constraint and the HTTP handler while Rebuild may be clearing and
        /// refilling it, hence the concurrent dictionary.
        /// </summary>
        internal static ConcurrentDictionary<string, RedirectDefinition> Redirects { get; } = new ConcurrentDictionary<string, RedirectDefinition>();

        internal static void Rebuild()
        {
            // Because Clear runs first, an exception in a loader leaves the map holding only the
            // rules added before it.
            try
            {
                Redirects.Clear();

                MapProductRedirects();

                MapGroupRedirects();

                MapUrlRedirects();
            }
            catch (Exception)
            {
                // may not even have a config file so dont care
            }
        }

        internal static void MapUrlRedirects()
        {
            var path = GetRedirectConfigPath("urls");

            if (File.Exists(path))
            {
                var lines = File.ReadAllLines(path);
                foreach (var line in lines)
                {
                    if (IsCommentLine(line)) continue;
                    var values = ParseLine(line);
                    if (values.Length >= 2)
                    {
                        var fromValue = values[0];
                        var toValue = values[1];
                        // The target is stored as written and only resolved to a URL by
                        // RedirectDefinition.ToUri at request time.
                        Redirects.TryAdd(PrepareUrlForKey(fromValue), new RedirectDefinition {Uri = toValue});
                    }
                }
            }
        }

        internal static void MapGroupRedirects()
        {
            var path = GetRedirectConfigPath("groups");

            if (File.Exists(path))
            {
                var lines = File.ReadAllLines(path);
                foreach (var line in lines)
                {
                    if (IsCommentLine(line)) continue;
                    var values = ParseLine(line);
                    if (values.Length >= 2)
                    {
                        var fromValue = values[0];
                        var toValue = values[1];
                        int groupNumber;
                        // Lines whose target is not an integer are skipped.
                        if (int.TryParse(toValue, out groupNumber))
                        {
                            Redirects.TryAdd(PrepareUrlForKey(fromValue), new RedirectDefinition { GroupNumber = groupNumber });
                        }
                    }
                }
            }
        }

        internal static void MapProductRedirects()
        {
            var path = GetRedirectConfigPath("products");

            if (File.Exists(path))
            {
                var lines = File.ReadAllLines(path);
                foreach (var line in lines)
                {
                    if (IsCommentLine(line)) continue;
                    var values = ParseLine(line);
                    if (values.Length >= 2)
                    {
                        var fromValue = values[0];
                        var toValue = values[1];
                        Redirects.TryAdd(PrepareUrlForKey(fromValue), new RedirectDefinition { ArticleNo = toValue });
                    }
                }
            }
        }

        /// <summary>
        /// Drops the query string, lowercases, and strips leading and trailing slashes:
        /// "/Shop/Old-Page/?x=1" gives "shop/old-page". Spaces are not trimmed.
        /// </summary>
        public static string PrepareUrlForKey(string url)
        {
            return url.Split('?')[0].ToLower().Trim('/');
        }

        private static bool IsCommentLine(string line)
        {
            var trimmed = line.Trim();
            // Empty and whitespace-only lines count as comments.
            return trimmed.Length == 0 || trimmed[0] == '#';
        }

        private static string[] ParseLine(string line)
        {
            // Only the first colon splits, so a target containing "://" stays whole. The target is
            // trimmed but the source is not. A line with no colon yields an empty array and is
            // skipped.
            var splitIndex = line.IndexOf(':');
            if (splitIndex == -1) return Array.Empty<string>();
            return new[] { line.Substring(0, splitIndex), line.Substring(splitIndex + 1).Trim() };
        }

        /// <summary>
        /// For example, "products" maps to the physical path of the app's
        /// Config/Redirect/products.config.
        /// </summary>
        private static string GetRedirectConfigPath(string type) => HostingEnvironment.MapPath($"~/Config/Redirect/{type}.config");
    }
}
