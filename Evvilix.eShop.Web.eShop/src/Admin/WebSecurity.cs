/*
 * Checks that the current session may use the admin pages, and scans incoming request values for
 * angle brackets. BuildHtmlElement calls both checks and ends the response when one fails.
 */
using System;
using System.Text.RegularExpressions;
using System.Web;
using System.Collections;

using Evvilix.Sys.Lib.Collection;
using Evvilix.eShop.Web.Base;

namespace Evvilix.eShop.Web.Admin
{
    public class WebSecurity
    {
        /// <summary>
        /// Access is granted whenever visual edit mode is on, because &amp;&amp; binds tighter than
        /// ||. Otherwise a session must exist and its user must belong to the "Administrators"
        /// group.
        /// </summary>
        public static bool ValidateLoggedOnUser()
        {
            return (Main.VisualEditMode || Domain.MainClass != null && Domain.MainClass.Library.eShopSession != null
                     && Domain.MainClass.Library.eShopSession.User.IsMemberOfGroup("Administrators"));
        }

        /// <summary>
        /// Returns true when a value contains a disallowed character, so true means rejected. Query
        /// string values are checked first, then form values, then cookies, and the method stops at
        /// the first hit. Keys are exempted by exact, case-sensitive name match.
        /// </summary>
        public static bool ValidateInParamters(HttpRequest Request, string[] exceptions)
        {
            // The pattern matches a single '<' or '>' anywhere in a value.
            const string cc_InvalidParamChars = "<|>";
            ArrayList exceptArr = new ArrayList(exceptions);
            foreach (string key in Request.QueryString.Keys)
            {
                // If not exception, check if this key-value is valid
                if (exceptArr.IndexOf(key) <= -1)
                {
                    if (Regex.IsMatch(Request.QueryString[key], cc_InvalidParamChars))
                    {
                        return true;
                    }
                }
            }

            foreach (string key in Request.Form.Keys)
            {
                // If not exception, check if this key-value is valid
                if (exceptArr.IndexOf(key) <= -1)
                {
                    if (Regex.IsMatch(Request.Form[key], cc_InvalidParamChars))
                    {
                        return true;
                    }
                }
            }

            foreach (string sKey in Request.Cookies.Keys)
            {
                // If not exception, check if this key-value is valid
                if (exceptArr.IndexOf(sKey) <= -1)
                {
                    var oCookie = Request.Cookies[sKey];

                    if (Regex.IsMatch(oCookie.Value, cc_InvalidParamChars))
                    {
                        return true;
                    }
                    // Cookies with sub-keys have each sub-value checked as well as the combined
                    // value.
                    if (oCookie.HasKeys)
                    {
                        foreach (Object sValue in oCookie.Values)
                        {
                            if (Regex.IsMatch((String)sValue, cc_InvalidParamChars))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
    }
}
