/*
 * Registers ASP.NET page routes that give product groups and products readable, path-style URLs,
 * plus redirects from older URL forms. Each group's path comes from GetGroupUrl, which walks up
 * the parent chain and turns each title into a slug. Route names follow fixed patterns such as
 * "group-{id}" and "prod-{id}-name", with culture-suffixed variants. UrlRewriteUrlProvider
 * rebuilds these names to generate links, so renaming a route here breaks link generation there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using System.Web.Routing;
using RouteMagic;
using Evvilix.eShop.Lib.Configuration;

namespace Plugin.UrlRewrite
{
  public static class UrlRewriteHelper
  {
    /// <summary>
    /// All three pages default to main.aspx. The "page" default in each route picks the view, and
    /// the "gid" and "culture" defaults identify the group and the language.
    /// </summary>
    public static void RegisterRoutes(RouteCollection routes, Module module, eShopConfiguration eShopConfiguration, string searchPage = "~/main.aspx", string articleListPage = "~/main.aspx", string articlePage = "~/main.aspx")
    {
      routes.MapPageRoute("search", "search", searchPage,
                          true, new RouteValueDictionary { { "page", "articlelist" } });

      Module urlModule = eShopConfiguration.Modules["URL_SETTINGS"] as Module;
      // A missing URL_SETTINGS module or property leaves culture routes off.
      var enableCultures = urlModule?.GetProperty<bool>("enableCultures", false) ?? false;

      // get all actual product groups
      var groups = eShopConfiguration.ProductGroup.GetAllProductGroupItems().Where(x => x.Enabled);
      // The site named "System.Site" is skipped, and the first other site supplies the default
      // culture and the culture list.
      var site = eShopConfiguration.Sites.Cast<Site>().FirstOrDefault(x => x.Name != "System.Site"); // current (the only) site
      var defaultCulture = site.DefaultCulture; // current default culture

      // all cultures
      var cultures = site.Cultures.Cast<Culture>().Where(x => x.Enabled).ToList();

      // set up routes for groups
      foreach (var group in groups)
      {
        // clean absolute url
        var default_url = GetGroupUrl(group, defaultCulture);
        if (!string.IsNullOrEmpty(default_url))
        {
          // Maps the exact default-culture path, for example "clothing/mens-shoes", to this
          // group's article list.
          var groupRoute = routes.MapPageRoute(string.Format("group-{0}", group.Id),
           default_url, articleListPage,
           true, new RouteValueDictionary { { "page", "articlelist" }, { "gid", group.Id } });
          foreach (var culture in cultures)
          {
            var culture_url = GetGroupUrl(group, culture.Name);
            if (enableCultures)
            {
              // Culture routes put the lower-cased culture name in front of the path, so culture
              // "en-US" gives "en-us/clothing/mens-shoes" under the route name "group-{id}-en-US".
              routes.MapPageRoute(string.Format("group-{0}-{1}", group.Id, culture.Name),
                culture.Name.ToLower() + "/" + culture_url, articleListPage,
                true, new RouteValueDictionary { { "page", "articlelist" }, { "gid", group.Id }, { "culture", culture.Name } });
            }
            else if (culture_url != default_url)
            {
              // Without culture routes, a path built from another culture's title redirects to the
              // default-culture route instead of being served.
              routes.Redirect(map => map.MapRoute(string.Format("group-{0}-old", group.Id), culture_url)).To(groupRoute);
            }
          }
        }
      }

      // set up routes for group products
      foreach (var group in groups)
      {
        // clean absolute url
        var default_url = GetGroupUrl(group, defaultCulture);
        if (!string.IsNullOrEmpty(default_url))
        {
          // Product routes hang off the same group path, so "clothing/mens-shoes/1234" resolves to
          // article 1234 in this group.
          var prodRoute = routes.MapPageRoute(string.Format("prod-{0}", group.Id),
            default_url + "/{artno}", articlePage,
            true, new RouteValueDictionary { { "page", "article" }, { "gid", group.Id } });

          var prodNameRoute = routes.MapPageRoute(string.Format("prod-{0}-name", group.Id),
            default_url + "/{name}/{artno}", articlePage,
            true, new RouteValueDictionary { { "page", "article" }, { "gid", group.Id } });

          foreach (var culture in cultures)
          {
            var culture_url = GetGroupUrl(group, culture.Name);
            if (enableCultures)
            {
              // clean absolute url
              routes.MapPageRoute(string.Format("prod-{0}-{1}", group.Id, culture.Name),
                culture.Name.ToLower() + "/" + culture_url + "/{artno}", articlePage,
                true, new RouteValueDictionary { { "page", "article" }, { "gid", group.Id }, { "culture", culture.Name } });

              routes.MapPageRoute(string.Format("prod-{0}-name-{1}", group.Id, culture.Name),
                culture.Name.ToLower() + "/" + culture_url + "/{name}/{artno}", articlePage,
                true, new RouteValueDictionary { { "page", "article" }, { "gid", group.Id }, { "culture", culture.Name } });
            }
            else if (culture_url != default_url)
            {
              routes.Redirect(map => map.MapRoute(string.Format("prod-{0}-old", group.Id), culture_url + "/{artno}")).To(prodRoute);
              routes.Redirect(map => map.MapRoute(string.Format("prod-{0}-old", group.Id), culture_url + "/{name}/{artno}")).To(prodNameRoute);
            }
          }
        }
      }

      // clean absolute url
      var defaultRoute = routes.MapPageRoute("prod-default", "p/{name}/{artno}",
        articlePage,
        true, new RouteValueDictionary {{ "page", "article" }});

      // clean absolute url
      var defaultRouteWithArtno = routes.MapPageRoute("prod-default-artno", "p/{artno}",
        articlePage,
        true, new RouteValueDictionary {{ "page", "article" }});

      // Old "details/..." URLs redirect to the matching "p/..." routes.
      routes.Redirect(map => map.MapRoute("prod-artnoname-old", "details/{name}/{artno}")).To(defaultRoute);
      routes.Redirect(map => map.MapRoute("prod-default-old", "details/{artno}")).To(defaultRouteWithArtno);


      if (enableCultures)
      {
        foreach (var culture in cultures)
        {
          // Only the named form gets a culture variant; there is no culture-prefixed "p/{artno}"
          // route.
          routes.MapPageRoute("prod-default-" + culture.Name, culture.Name + "/p/{name}/{artno}", articlePage,
                              true, new RouteValueDictionary { { "page", "article" }, {"culture", culture.Name } });
        }
      }
    }

    /// <summary>
    /// Builds a slash-separated path by putting the parent's path in front of this group's slug.
    /// The name is the title in the given culture, else its default text; with no culture, or an
    /// empty result, it falls back to Name, then ErpId. Recursion stops at Pid 0 or less, at the
    /// group named "Root", or at a group that is its own parent. Example: "Men's Shoes" under
    /// "clothing" gives "clothing/mens-shoes".
    /// </summary>
    private static string GetGroupUrl(ProductGroupItem groupItem, string culture)
    {
      string name;
      if (string.IsNullOrEmpty(culture))
      {
        name = groupItem.Name;
      }
      else
      {
        name = groupItem.Title?.TextValues?.GetText(culture) ?? groupItem.Title?.TextValues?.DefaultText;
      }

      if (string.IsNullOrEmpty(name)) name = groupItem.Name;
      if (string.IsNullOrEmpty(name)) name = groupItem.ErpId.ToString();

      if (groupItem.Pid > 0 && groupItem.Name != "Root" && groupItem.Parent.Id != groupItem.Id)
      {
        return GetGroupUrl(groupItem.Parent, culture) + "/" + UrlRewriteLinkifyer.CanonicalizeString(name);
      }

      return UrlRewriteLinkifyer.CanonicalizeString(name);
    }


    /// <summary>
    /// Always yields exactly one path. It stops at a parent whose Id is 0 or less and falls back
    /// only to Name.
    /// </summary>
    public static IEnumerable<string> GetUrlsForGroup(ProductGroupItem group, string culture = null)
    {
      if (group.Pid > 0 && group.Parent.Id > 0)
      {
        foreach (var url in GetUrlsForGroup(group.Parent, culture))
        {
          yield return url + "/" + UrlRewriteLinkifyer.CanonicalizeString(group.Title?.TextValues?.GetText(culture) ?? group.Name);
        }
      }
      else
      {
        yield return UrlRewriteLinkifyer.CanonicalizeString(group.Title?.TextValues?.GetText(culture) ?? group.Name);
      }
    }
  }
}
