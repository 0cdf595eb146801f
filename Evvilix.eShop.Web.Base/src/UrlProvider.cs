/*
 * Builds storefront links for products and groups, either as main.aspx query-string URLs or, when
 * the URL_SETTINGS module's "enabled" flag is set, as path-style URLs made of prefix, number and
 * canonicalized name. Both render methods pick the base form first, then hand it to
 * ProcessAttributes, which appends extra query pairs with a separator matching that form.
 */
using System;
using System.Linq;
using System.Web;

namespace Evvilix.eShop.Web.Base
{
    public static class UrlProvider
    {
        private static Lib.Configuration.Module Settings
        {
            get
            {
                return Domain.Configuration.Modules["URL_SETTINGS"] as Lib.Configuration.Module;
            }
        }

        private static bool IsEnabled
        {
            get
            {
                return Settings.GetProperty<bool>("enabled");
            }
        }

        private static string ToQueryString(System.Collections.Specialized.NameValueCollection nvc, string prefix = "?")
        {
            // A key with several values yields one pair per value, so color={red,blue} becomes
            // "?color=red&color=blue"; keys go through HttpUtility.UrlEncode and values through
            // Uri.EscapeDataString.
            var array = (from key in nvc.AllKeys
                         from value in nvc.GetValues(key)
                         select string.Format("{0}={1}", HttpUtility.UrlEncode(key), Uri.EscapeDataString(value)))
                .ToArray();
            return prefix + string.Join("&", array);
        }

        public static string RenderProduct(string number, string name, System.Collections.Specialized.NameValueCollection attributes = null)
        {
            var url = Domain.GetApplicationPath(string.Format("main.aspx?page=article&artno={0}", Uri.EscapeDataString(number)));
            if (IsEnabled)
            {
                var prefix = Settings.GetProperty<string>("detailsPrefix") ?? "details";
                // Here the number goes through Uri.EscapeUriString, which leaves characters such
                // as '/' and '?' as they are, unlike the EscapeDataString used in the query form
                // above.
                url = Domain.GetApplicationPath(string.Format("{0}/{1}/{2}", prefix, Uri.EscapeUriString(number), Linkifyer.CanonicalizeString(name)));
            }

            url = ProcessAttributes(attributes, url);
            return url;
        }

        private static string ProcessAttributes(System.Collections.Specialized.NameValueCollection attributes, string url)
        {
            // A null or empty collection leaves the url unchanged.
            if (attributes != null && attributes.Count > 0)
            {
                // Path-style URLs carry no query yet, so attributes start with '?'; the main.aspx
                // form already has one, so '&' is used instead.
                if (IsEnabled)
                {
                    url = string.Format("{0}{1}", url, ToQueryString(attributes, "?"));
                }
                else
                {
                    url = string.Format("{0}{1}", url, ToQueryString(attributes, "&"));
                }
            }
            return url;
        }

        public static string RenderGroup(int number, string name, System.Collections.Specialized.NameValueCollection attributes = null)
        {
            var url = Domain.GetApplicationPath(string.Format("main.aspx?page=articlelist&gid={0}", number));
            if (IsEnabled)
            {
                var prefix = Settings.GetProperty<string>("groupsPrefix") ?? "products";
                // The group number is an int, so it is formatted without escaping.
                url = Domain.GetApplicationPath(string.Format("{0}/{1}/{2}", prefix, number, Linkifyer.CanonicalizeString(name)));
            }
            url = ProcessAttributes(attributes, url);
            return url;
        }
    }
}
