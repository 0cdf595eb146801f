/*
 * Turns product and group links into the readable URLs registered by UrlRewriteHelper. The Link
 * and dictionary overloads pull out a name, article number, group id, type and culture, then pass
 * them to the main GetUri. That method first fills in missing values, then asks ASP.NET routing
 * for a URL from a route named by the patterns RegisterRoutes uses. A culture-specific route name
 * is tried first and, if generation throws, tried again without the culture suffix. If that also
 * fails, the error is logged and a plain main.aspx query URL is returned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Plugins.Providers;
using Evvilix.eShop.Web.Config;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Convert;

namespace Plugin.UrlRewrite
{

    public class UrlRewriteUrlProvider : IUrlProvider
    {

        public readonly Module module;

        /// <summary>
        /// Read once in the constructor from the URL_SETTINGS module; it decides whether
        /// culture-suffixed route names are tried.
        /// </summary>
        public readonly bool enableCultures = false;

        public UrlRewriteUrlProvider(eShopConfiguration configuration)
        {
            module = configuration.Modules["URL_SETTINGS"] as Module;

            enableCultures = module.GetProperty<bool>("enableCultures", false);

        }

        public string GetUri(Link link)
        {
            LinkType type = link.LinkType;
            string linkValue = link.Url;

            // Product links carry the article number in Url. The name is looked up so the named
            // route can be used, and gid 0 lets the main overload take the group from the current
            // request.
            if (type == LinkType.Product)
            {
                string name = ErpServerCommon.GetArticleValue("name", linkValue) as string;
                return GetUri(name, linkValue, 0, "product");
            }

            if (type == LinkType.Group)
            {
                int gid;
                // A group link whose Url is not a number falls through to the link's own URL.
                if (Int32.TryParse(linkValue, out gid))
                {
                    return GetUri(null, null, gid, "group");
                }
            }

            return link.BuildUrl();
        }

        public string GetUri(IDictionary attributes)
        {
            // Each key is tried in lower case first, then capitalised.
            string name = attributes.Get<string>("name") ?? attributes.Get<string>("Name");
            string number = attributes.Get<string>("number") ?? attributes.Get<string>("Number");
            string culture = attributes.Get<string>("culture");
            int gid = attributes.Get<int>("gid");
            if(gid == 0)
            {
                gid = attributes.Get<int>("Gid");
            }
            string type = attributes.Get<string>("type") ?? attributes.Get<string>("Type");

            if (string.IsNullOrEmpty(number) && gid == 0)
            {
                // This is only logged. Generation still runs and, with neither value, takes the
                // group branch with gid 0.
                Evvilix.Sys.Lib.Log.Logging.LogError(Evvilix.Sys.Lib.Log.Severity.Error, "UrlRewriteUrlProvider: missing both number and gid. Correct usage is: <z:url number=... gid=... name=...>.");
            }
            return GetUri(name, number, gid, type, culture);
        }

        public string GetUri(string name, string number, int gid, string type, string culture = null)
        {
            // The inputs are normalised first. A group link may pass its id in number, and a
            // product with no gid takes "gid" from the current request, or 0. A gid given without
            // a number is treated as a group.
            if (type == "group" && gid == 0)
            {
                int.TryParse(number, out gid);
                number = null;
            }
            else if (type == "product" && gid == 0)
            {
                gid = Domain.MainClass?.GetAttribute<int>("request", "gid")
                  ?? System.Web.HttpContext.Current.Request["gid"]?.Convert<int>() ?? 0;
            }
            else if (gid > 0 && string.IsNullOrEmpty(number))
            {
                type = "group";
            }

            try
            {
                culture = culture ?? Domain.MainClass?.Library?.CurrentCulture;

                // The suffix matches the culture route names from RegisterRoutes. With cultures
                // enabled, culture "en-US" and default "sv-SE", group 12 looks up
                // "group-12-en-US". For the default culture the suffix is empty.
                var currentCultureRouteSuffix = (enableCultures && culture != Domain.Site?.DefaultCulture) ? "-" + culture : "";

                // only group was specified
                if (string.IsNullOrEmpty(number) || type == "group")
                {
                    type = "group";
                    // Looking up a route name that was never registered throws, so the catch tries
                    // again with the name that has no culture suffix.
                    try
                    {
                        return UrlHelper.GenerateUrl(
                          string.Format("group-{0}{1}", gid, currentCultureRouteSuffix), null, null,
                          new RouteValueDictionary { { "gid", gid } }, RouteTable.Routes,
                          HttpContext.Current.Request.RequestContext, false);
                    }
                    catch(Exception)
                    {
                        // could it be that the GetUri method has been called from PageBase.RenderPartial where the RequestContext is not complete? <- the link.Attributes is null
                        return UrlHelper.GenerateUrl(
                            string.Format("group-{0}", gid), null, null,
                            new RouteValueDictionary { { "gid", gid } }, RouteTable.Routes,
                            HttpContext.Current.Request.RequestContext, false);
                    }
                }

                if (gid > 0)
                {
                    type = "product";
                    // Article numbers that contain '/' skip routing and go straight to the
                    // query-string page.
                    if (!string.IsNullOrEmpty(number) && number.Contains("/"))
                        return Domain.GetApplicationPath("main.aspx?page=article&artno=" + number);

                    if (string.IsNullOrEmpty(name))
                    {
                        try
                        {
                            // Without a name, this uses the route that has only {artno} after the
                            // group path.
                            return UrlHelper.GenerateUrl(string.Format("prod-{0}{1}", gid, currentCultureRouteSuffix), null, null,
                                                         new RouteValueDictionary { { "gid", gid }, { "artno", number }, { "name", "-" } }, RouteTable.Routes,
                                                         HttpContext.Current.Request.RequestContext, false);
                        }
                        catch (Exception)
                        {
                            // could it be that the GetUri method has been called from PageBase.RenderPartial where the RequestContext is not complete? <- the link.Attributes is null
                            return UrlHelper.GenerateUrl(
                                string.Format("prod-{0}", gid), null, null,
                                new RouteValueDictionary { { "gid", gid }, { "artno", number }, { "name", "-" } }, RouteTable.Routes,
                                HttpContext.Current.Request.RequestContext, false);
                        }
                    }
                    else
                    {
                        try
                        {
                            // The name is turned into a slug the same way as group titles, so "Red
                            // Shirt" becomes "red-shirt" in the URL.
                            return UrlHelper.GenerateUrl(string.Format("prod-{0}-name{1}", gid, currentCultureRouteSuffix), null, null,
                                                         new RouteValueDictionary {{"gid", gid}, {"artno", number}, { "name", UrlRewriteLinkifyer.CanonicalizeString(name)}}, RouteTable.Routes,
                                                         HttpContext.Current.Request.RequestContext, false);

                        }
                        catch (Exception)
                        {
                            // could it be that the GetUri method has been called from PageBase.RenderPartial where the RequestContext is not complete? <- the link.Attributes is null
                            return UrlHelper.GenerateUrl(
                                string.Format("prod-{0}-name", gid), null, null,
                                new RouteValueDictionary { { "gid", gid }, { "artno", number }, { "name", UrlRewriteLinkifyer.CanonicalizeString(name) } }, RouteTable.Routes,
                                HttpContext.Current.Request.RequestContext, false);
                        }
                    }
                }
                else
                {
                    try
                    {
                        // With no group known, the product uses the "p/{name}/{artno}" route or
                        // its culture variant.
                        return UrlHelper.GenerateUrl(string.Format("prod-default{0}", currentCultureRouteSuffix), null, null,
                                                     new RouteValueDictionary { { "artno", number }, { "name", UrlRewriteLinkifyer.CanonicalizeString(name) } }, RouteTable.Routes,
                                                     HttpContext.Current.Request.RequestContext, false);

                    }
                    catch (Exception)
                    {
                        // could not generate URL for gid use the default
                        return UrlHelper.GenerateUrl("prod-default", null, null,
                                                     new RouteValueDictionary { { "artno", number }, { "name", UrlRewriteLinkifyer.CanonicalizeString(name) } }, RouteTable.Routes,
                                                     HttpContext.Current.Request.RequestContext, false);
                    }

                }

            }
            catch (Exception e)
            {
                // Any failure, including one inside a catch block above, is logged here and then
                // handled by the query-string fallback below.
                Evvilix.Sys.Lib.Log.Logging.Log(Evvilix.Sys.Lib.Log.LogContent.DBError, string.Format("Could not generate URL for gid:{0} number:{1}.", gid, number), e.ToString());
            }

            // The branch that failed set type, so the fallback points at the list page for groups
            // and at the article page otherwise.
            if (type == "group")
            {
                return Domain.GetApplicationPath(string.Format("main.aspx?page=articlelist&gid={0}", gid));
            }
            return Domain.GetApplicationPath("main.aspx?page=article&artno=" + number);
        }
    }


}
