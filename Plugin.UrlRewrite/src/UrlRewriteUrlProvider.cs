/*
 * Builds shop links from the route names that UrlRewriteHelper registers. Link objects and
 * attribute dictionaries both reduce to the five-argument GetUri, which picks a group route or an
 * article route. When cultures are enabled and the culture is not the site default, it first tries
 * the culture-suffixed route name and then the plain one. If route generation still throws, the
 * error is logged and a main.aspx query-string URL is returned instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Routing;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Plugins.Providers;
using Evvilix.Sys.Lib.Convert;
using Convert = Evvilix.Sys.Lib.Convert.ObjectExtension;
using Evvilix.Sys.Lib.Log;
using System.Web.Mvc;
using Evvilix.eShop.Web.Config;

namespace Plugin.UrlRewrite
{
    public class UrlRewriteUrlProvider : IUrlProvider
    {
        public readonly Module module;
        public readonly bool enableCultures;

        public UrlRewriteUrlProvider(eShopConfiguration configuration)
        {
            module = configuration.Modules["URL_SETTINGS"] as Module;
            // Read once at construction, so a later change to the setting is not seen by this
            // instance.
            enableCultures = module.GetProperty<bool>("enableCultures", false);
        }

        public string GetUri(Link link)
        {
            LinkType type = link.LinkType;
            string value = link.Url;

            switch (type)
            {
                case LinkType.Product:
                    // For product links, Url holds the article number, and the product name is
                    // looked up to fill the {name} segment.
                    string name = ErpServerCommon.GetArticleValue("name", value) as string;
                    return GetUri(name, value, 0, "product");
                case LinkType.ProductGroup:
                    // A group link whose Url is not an integer falls through to the link's own
                    // BuildUrl.
                    if (int.TryParse(value, out int gid))
                        return GetUri(null, null, gid, "group");
                    break;
            }
            return link.BuildUrl();
        }

        public string GetUri(IDictionary attributes)
        {
            // Attribute keys are accepted in lower-case or capitalized form.
            var name = attributes.Get<string>("name") ?? attributes.Get<string>("Name");
            var number = attributes.Get<string>("number") ?? attributes.Get<string>("Number");
            var culture = attributes.Get<string>("culture");
            int gid = attributes.Get<int>("gid");
            if (gid == 0)
            {
                gid = attributes.Get<int>("Gid");
            }
            string type = attributes.Get<string>("type") ?? attributes.Get<string>("Type");

            // Only logs. With neither value, the group branch asks for route "group-0"; both
            // attempts throw, and the outer catch returns the articlelist URL with gid=0.
            if (string.IsNullOrEmpty(number) && gid == 0)
            {
                Logging.LogError(Severity.Error, $"{nameof(UrlRewriteUrlProvider)}: missing both number and gid. Correct usage is: <z:url number=... gid=... name=...>.");
            }
            return GetUri(name, number, gid, type, culture);
        }


        /// <summary>
        /// Chooses the link form from type, gid and number, then builds it from the registered
        /// route names.
        /// </summary>
        public string GetUri(string name, string number, int gid, string type, string culture = null)
        {
            if ((type == "group" && gid == 0))
            {
                // For a group with no gid, number carries the group id, so "42" becomes gid 42 and
                // number is cleared.
                int.TryParse(number, out gid);
                number = null;
            }
            else if (type == "product" && gid == 0)
            {
                // A product with no gid takes it from the current request, first from the main
                // class's "gid" attribute, otherwise from the "gid" query value, and 0 when
                // absent.
                gid = Domain.MainClass?.GetAttribute<int>("request", "gid") ?? (HttpContext.Current.Request["gid"] == null ? 0 : Convert.Convert<int>(HttpContext.Current.Request["gid"], 0, null));
            }
            else if (gid > 0 && string.IsNullOrEmpty(number))
            {
                type = "group";
            }
            try
            {
                var culturePath = culture ?? Domain.MainClass?.Library?.CurrentCulture;
                // With cultures enabled, a current culture of "sv-SE" and a site default of
                // "en-US", this gives "-sv-SE", selecting names such as "group-7-sv-SE"; otherwise
                // it is empty.
                var cultureignorepath = enableCultures? culturePath != Domain.Site?.DefaultCulture ? $"-{culturePath}" : "" : "";

                if (string.IsNullOrEmpty(number) || type == "group")
                {
                    type = "group";

                    try
                    {
                        return UrlHelper.GenerateUrl(String.Format("group-{0}{1}", gid, cultureignorepath), null, null, new RouteValueDictionary { { "gid", gid } },
                           RouteTable.Routes, HttpContext.Current.Request.RequestContext, false);
                    }
                    catch (Exception)
                    {
                        // Reached when the culture-suffixed name is not registered, so the
                        // default-culture group route is used.
                        return UrlHelper.GenerateUrl(String.Format("group-{0}", gid), null, null, new RouteValueDictionary { { "gid", gid } },
                            RouteTable.Routes, HttpContext.Current.Request.RequestContext, false);
                    }
                }
                if (gid > 0)
                {
                    type = "product";

                    // Numbers containing '/' skip route generation and use the query-string
                    // article URL.
                    if (!String.IsNullOrEmpty(number) && number.Contains("/"))
                    {
                        return Domain.GetApplicationPath($"main.aspx?page=article&artno={number}");
                    }

                    if (string.IsNullOrEmpty(name))
                    {
                        try
                        {
                            return UrlHelper.GenerateUrl(String.Format("prod-{0}{1}", gid, cultureignorepath), null, null, new RouteValueDictionary { { "gid", gid }, { "artno", number }, { "name", "-" } },
                                RouteTable.Routes, HttpContext.Current.Request.RequestContext, false);
                        }
                        catch (Exception)
                        {
                            return UrlHelper.GenerateUrl(String.Format("prod-{0}", gid), null, null, new RouteValueDictionary { { "gid", gid }, { "artno", number }, { "name", "-" } },
                                RouteTable.Routes, HttpContext.Current.Request.RequestContext, false);
                        }
                    }

                    try
                    {
                        // The name is canonicalized to match the link format, so "Red Shoe"
                        // produces a "red-shoe" segment before the article number.
                        return UrlHelper.GenerateUrl(String.Format("prod-{0}-name{1}", gid, cultureignorepath), null, null, new RouteValueDictionary { { "gid", gid }, { "artno", number }, { "name", UrlRewriteLinkifyer.CanonicalizeString(name) } },
                            RouteTable.Routes, HttpContext.Current.Request.RequestContext, false);
                    }
                    catch (Exception)
                    {
                        return UrlHelper.GenerateUrl(String.Format("prod-{0}-name", gid), null, null, new RouteValueDictionary { { "gid", gid }, { "artno", number }, { "name", UrlRewriteLinkifyer.CanonicalizeString(name) } },
                           RouteTable.Routes, HttpContext.Current.Request.RequestContext, false);
                    }
                }

                try
                {
                    // Reached only with gid 0, giving the group-independent "p/{name}/{artno}"
                    // path.
                    return UrlHelper.GenerateUrl("prod-default"+ cultureignorepath, null, null, new RouteValueDictionary { { "artno", number }, { "name", UrlRewriteLinkifyer.CanonicalizeString(name) } },
                        RouteTable.Routes, HttpContext.Current.Request.RequestContext, false);
                }
                catch (Exception)
                {
                    return UrlHelper.GenerateUrl("prod-default", null, null, new RouteValueDictionary { { "artno", number }, { "name", UrlRewriteLinkifyer.CanonicalizeString(name) } },
                       RouteTable.Routes, HttpContext.Current.Request.RequestContext, false);
                }
            }
            catch (Exception e)
            {
                Logging.Log(LogContent.Exception, $"Could not generate URL for gid:{gid} number:{number}.", e.ToString());
            }
            // type was set to "group" in the branch above when a group link was attempted, so the
            // fallback URL matches the link that failed.
            if (type == "group")
            {
                return Domain.GetApplicationPath($"main.aspx?page=articlelist&gid={gid}");
            }
            return Domain.GetApplicationPath($"main.aspx?page=article&artno={number}");
        }
    }
}
