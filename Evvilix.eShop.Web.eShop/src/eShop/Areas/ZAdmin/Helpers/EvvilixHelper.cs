/*
 * Static helpers for admin views. They report whether the session user has preview features, read
 * version strings from the session's "support" data class, and give a build date taken from the
 * assembly file's write time. They also look up localized texts and add an autofocus attribute.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Humanizer;
using Evvilix.eShop.Web.Base;
using static Evvilix.eShop.Web.Base.Domain;
using Evvilix.eShop.Web.Base.Extensions;
using Configuration = Evvilix.eShop.Lib.Configuration;

namespace Evvilix.eShop.Web.eShop.Areas.ZAdmin.Helpers
{
    public static class EvvilixHelper
    {
        public static bool EnablePreviewFeatures
        {
            // Each ?. step yields null when something is missing, and == true turns that null into
            // false, so no session or user means no preview features.
            get { return MainClass?.Library?.eShopSession?.User?.IsMemberOfGroup("PreviewFeatures") == true; }
        }

        public static string WebVersion
        {
            get { return MainClass?.GetDataClass("session", "support")?.bdGetString(802); }
        }

        /// <summary>
        /// Computed once when the class is first used, so later changes to the site culture do not
        /// alter it.
        /// </summary>
        public static string WebDate = GetWebVersionDate();

        private static string GetWebVersionDate()
        {
            try
            {
                var compileTime = File.GetLastWriteTime(System.Reflection.Assembly.GetExecutingAssembly().Location);
                // Formats with the short date pattern "d" in the site's default culture, or the
                // invariant culture when none is set. Any exception, such as an unknown culture
                // name, yields an empty string.
                return compileTime.ToString("d",
                Domain.Site?.DefaultCulture != null
                ? new System.Globalization.CultureInfo(Domain.Site.DefaultCulture)
                : System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return "";
            }
        }

        public static string ServerVersion
        {
            get { return MainClass?.GetDataClass("session", "support")?.bdGetString(801); }
        }

        public static IHtmlString Text(this HtmlHelper helper, string name)
        {
            return new HtmlString((Domain.Configuration.Texts[name] as Configuration.Text).Localized());
        }

        public static RouteValueDictionary AutofocusIf(this object htmlAttributes, bool autofocus)
        {
            // Copies the object's properties into a dictionary. For example, new { size = 5 } with
            // true gives size = 5 and autofocus = "autofocus".
            var attributes = new RouteValueDictionary(htmlAttributes);
            if (autofocus)
                attributes["autofocus"] = "autofocus";
            return attributes;
        }
    }
}
