/*
 * Registers ASP.NET page routes for the search page, every enabled product group, the articles
 * inside each group and a group-independent article path, plus redirect routes from translated or
 * older paths. Each group path is built recursively from its ancestors, with every segment passed
 * through UrlRewriteLinkifyer.CanonicalizeString. When the URL_SETTINGS module's enableCultures
 * flag is on, each enabled culture gets its own prefixed route whose name carries a culture
 * suffix; otherwise translated paths redirect to the default-culture route. Route names are the
 * keys UrlRewriteUrlProvider uses to generate links, and routes match in registration order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Routing;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.Sys.Lib.Log;
using RouteMagic;
using System.Web;

namespace Plugin.UrlRewrite
{
	public static class UrlRewriteHelper
	{
		/// <summary>
		/// All three target pages default to main.aspx, so the "page" route value ("articlelist" or
		/// "article") is what tells that page which view to render.
		/// </summary>
		public static void RegisterRoutes(RouteCollection routes, Module module, eShopConfiguration eShopConfiguration, string searchPage = "~/main.aspx", string articleListPage = "~/main.aspx", string articlePage = "~/main.aspx")
        {
            // search has to be defined before groups or there is a conflict with URLs named "/search"
			routes.MapPageRoute("search", "search", searchPage, true, new RouteValueDictionary { { "page", "articlelist" } });

            // Falls back to false when the configuration has no URL_SETTINGS entry or it is not a
            // Module.
            bool enableCultures = (eShopConfiguration.Modules["URL_SETTINGS"] as Module)?.GetProperty<bool>("enableCultures") ?? false;
			// A lazy query, so each of the two loops below enumerates it again.
			IEnumerable<ProductGroupItem> groups = eShopConfiguration.ProductGroup.GetAllProductGroupItems().Where(x => x.Enabled);
			// The first site not named "System.Site" supplies the default culture and the enabled
			// cultures for every translated route below.
			Site site = eShopConfiguration.Sites.Cast<Site>().FirstOrDefault(x => x.Name != "System.Site");
            string defaultCulture = site.DefaultCulture;
            List<Culture> cultures = site.Cultures.Cast<Culture>().Where(x => x.Enabled).ToList();

			foreach (var group in groups)
            {
                string url = null;
                // A group whose path canonicalizes to empty gets no routes; a name of "???" loses
                // every character to the alphanumeric filter and ends up as "".
                url = GetGroupUrl(group, defaultCulture);
                if (!String.IsNullOrEmpty(url))
                {
                    // Kept so translated paths can be redirected to this default-culture route.
                    var group_route =
                    routes.MapPageRoute(
                        String.Format("group-{0}", group.Id),
                        url,
                        articleListPage, true,
                        new RouteValueDictionary { { "page", "articlelist" }, { "gid", group.Id } });
                    foreach (var culture in cultures)
                    {
                        string culture_url = GetGroupUrl(group, culture.Name);
                        if (enableCultures)
                        {
                            // With a group title "Skor" for culture "sv-SE", this maps
                            // "sv-se/skor" under the route name "group-{id}-sv-SE", which the
                            // provider builds from the same culture name.
                            routes.MapPageRoute(
                                String.Format("group-{0}-{1}", group.Id, culture.Name),
                                culture.Name.ToLower() + "/" + culture_url,
                                articleListPage, true,
                                new RouteValueDictionary { { "page", "articlelist" }, { "gid", group.Id }, { "culture", culture.Name } });
                        }
                        else
                        {
                            // Only adds a redirect when the translated path differs, so a path
                            // never redirects to itself, and only when no segment of it is empty
                            // (a title the canonicalizer drops whole).
                            if (culture_url != url && !culture_url.Split('/').Contains(""))
                            {
                                // Maps the translated path, for example "skor", as a redirect to
                                // the default-culture path, for example "shoes".
                                routes.Redirect(map => map.MapRoute(
                                            string.Format("group-{0}-old", group.Id),
                                            culture_url)).To(group_route);
                            }
                        }
                    }
                }
            }

			// Article routes are registered after every group route, so a subgroup path such as
			// "shoes/boots" matches its group route before the "shoes/{artno}" article route can
			// claim it.
			foreach (ProductGroupItem group in groups)
			{
                var url = GetGroupUrl(group, defaultCulture);
                if (!String.IsNullOrEmpty(url))
                {
                    var article_id =
                    routes.MapPageRoute(
                        String.Format("prod-{0}", group.Id),
                        url + "/{artno}",
                        articlePage, true,
                        new RouteValueDictionary { { "page", "article" }, { "gid", group.Id } });
                    // Same group path with a product-name segment before the article number; the
                    // provider fills {name} with the canonicalized product name.
                    var article_name_id =
                    routes.MapPageRoute(
                        String.Format("prod-{0}-name", group.Id),
                        url + "/{name}/{artno}",
                        articlePage, true,
                        new RouteValueDictionary { { "page", "article" }, { "gid", group.Id } });

                    foreach (var culture in cultures)
                    {
                        var culture_url = GetGroupUrl(group, culture.Name);
                        if (enableCultures)
                        {
                            // Culture-prefixed article routes; their names end with the culture
                            // name so the provider can choose them by appending "-" plus the
                            // culture.
                            routes.MapPageRoute(
                                String.Format("prod-{0}-{1}", group.Id, culture.Name),
                                culture.Name.ToLower() + "/" + culture_url + "/{artno}",
                                articlePage, true,
                                new RouteValueDictionary { { "page", "article" }, { "gid", group.Id }, { "culture", culture.Name } });
                            routes.MapPageRoute(
                                String.Format("prod-{0}-name-{1}", group.Id, culture.Name),
                                culture.Name.ToLower() + "/" + culture_url + "/{name}/{artno}",
                                articlePage, true,
                                new RouteValueDictionary { { "page", "article" }, { "gid", group.Id }, { "culture", culture.Name } });
                        }
                        else
                        {
                            if (culture_url != url && !culture_url.Split('/').Contains(""))
                            {
                                // Redirects the translated article paths, with and without a name
                                // segment, to the matching default-culture article routes.
                                routes.Redirect(map => map.MapRoute(
                                            string.Format("prod-{0}-old", group.Id),
                                            culture_url + "/{artno}")).To(article_id);
                                routes.Redirect(map => map.MapRoute(
                                            string.Format("prod-{0}-old", group.Id),
                                            culture_url + "/{name}/{artno}")).To(article_name_id);
                            }
                        }
                    }
                }
			}

			// Article routes that need no group, under the fixed "p/" prefix; the provider falls
			// back to these when it has no group id.
			var default_article_id =
			routes.MapPageRoute(
				"prod-default",
				"p/{name}/{artno}",
				articlePage, true,
				new RouteValueDictionary { { "page", "article" } });
			var default_article_noname =
			routes.MapPageRoute(
				"prod-default-artno",
				"p/{artno}",
				articlePage, true,
				new RouteValueDictionary { { "page", "article" } });
			// Older "details/..." paths redirect to the matching "p/..." routes.
			routes.Redirect(map => map.MapRoute(
								"prod-artnoname-old",
								"details/{name}/{artno}")).To(default_article_id);
			routes.Redirect(map => map.MapRoute(
								"prod-default-old",
								"details/{artno}")).To(default_article_noname);

            if (enableCultures)
            {
                foreach (var culture in cultures)
                {
                    routes.MapPageRoute(
                        "prod-default-" + culture.Name,
                        culture.Name + "/p/{name}/{artno}",
                        articlePage, true,
                        new RouteValueDictionary { { "page", "article" }, { "culture", culture.Name } });
                }
            }
        }

        /// <summary>
        /// Builds a group's path segment from the localized title for the culture, falling back to
        /// the title's default text, then Name, then the ERP id. With an empty culture it uses Name
        /// directly. It recurses into the parent while Pid is positive, the group is not named
        /// "Root" and the parent is not the group itself, which stops a self-parented group from
        /// recursing forever. A title "Boots &amp; Laces" is HTML-decoded and lower-cased, '&amp;'
        /// becomes a space, and the whitespace run becomes one dash: "boots-laces".
        /// </summary>
        private static string GetGroupUrl(ProductGroupItem groupItem, string culture)
        {
            string name = string.IsNullOrEmpty(culture) ? groupItem.Name : groupItem.Title?.TextValues?.GetText(culture) ?? groupItem.Title?.TextValues?.DefaultText;
            if (string.IsNullOrEmpty(name))
            {
                name = groupItem.Name;
            }

            if (string.IsNullOrEmpty(name))
            {
                name = groupItem.ErpId.ToString();
            }
            if (groupItem.Pid > 0 && groupItem.Name != "Root" && groupItem.Parent.Id != groupItem.Id)
            {
                return GetGroupUrl(groupItem.Parent, culture) + "/" + UrlRewriteLinkifyer.CanonicalizeString(name);
            }
            return UrlRewriteLinkifyer.CanonicalizeString(name);
        }

        /// <summary>
        /// Produces the path the same recursive way, but it stops at a parent whose Id is not
        /// positive and uses Name when the title has no text for the culture.
        /// </summary>
        public static IEnumerable<string> GetUrlsForGroup(ProductGroupItem group, string culture=null)
        {
            if (group.Pid > 0 && group.Parent.Id > 0)
            {
                foreach (var culturePath in GetUrlsForGroup(group.Parent, culture))
                {
                    yield return culturePath + "/" +
                        UrlRewriteLinkifyer.CanonicalizeString(group.Title?.TextValues?.GetText(culture) ?? group.Name);
                }
                yield break;
            }
            yield return UrlRewriteLinkifyer.CanonicalizeString(group.Title?.TextValues?.GetText(culture) ?? group.Name);
        }
    }
}
