/*
 * Maps search, product listing and article detail URLs to main.aspx, with a "page" default that
 * picks the view to render. Listing and detail routes are built in loops for zero to three parent
 * segments, so each nesting depth gets its own named route.
 */
using System.Linq;
using System.Web.Routing;
using Evvilix.eShop.Web.Base.Plugins;

namespace Plugin.UrlRewrite
{
    public class UrlRewriteClassicPlugin : EvvilixPlugin
    {
        public override void RegisterRoutes(RouteCollection routes)
        {

            routes.MapPageRoute("search", "search", "~/main.aspx", true, new RouteValueDictionary { ["page"] = "articlelist" });


            for (int i = 0; i <= 3; i++)
            {
                string url = "products/{gid}/{name}";
                if (i > 0)
                {
                    // With i = 2, this gives "products/{parent1}/{parent2}/{gid}/{name}".
                    url = ("products/" + string.Join("/", Enumerable.Range(1, i).Select(x => string.Format("{{parent{0}}}", x))).Trim('/') + "/{gid}/{name}");
                }
                // gid must be digits and name a single segment, so a URL without a numeric gid in
                // that position does not match.
                routes.MapPageRoute(string.Format("products{0}", i), url, "~/main.aspx", true, new RouteValueDictionary { ["page"] = "articlelist" }, new RouteValueDictionary { ["name"] = "[^/]+", ["gid"] = @"\d+" });
            }

            for (int i = 0; i <= 3; i++)
            {
                string url = "details/{artno}/{name}";
                if (i > 0)
                {
                    string parents = string.Join("/", Enumerable.Range(1, i).Select(x => string.Format("{{group{0}}}", x))).Trim('/');
                    url = "details/" + parents + "/{artno}/{name}";
                }
                // Only artno is constrained here, so group and name segments accept any text.
                routes.MapPageRoute(string.Format("details{0}", i), url, "~/main.aspx", true, new RouteValueDictionary { ["page"] = "article" }, new RouteValueDictionary { ["artno"] = "[^/]+" });
            }
            // Matches a detail URL that gives only the article number, with no name segment.
            routes.MapPageRoute("details-artno", "details/{artno}", "~/main.aspx", true, new RouteValueDictionary { ["page"] = "article" }, new RouteValueDictionary { ["artno"] = "[^/]+" });

        }

    }
}
