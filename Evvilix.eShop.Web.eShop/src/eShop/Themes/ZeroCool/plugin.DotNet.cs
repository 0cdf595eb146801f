/*
 * Registers the ZeroCool theme. It reports the theme name and the app-relative stylesheet and
 * script paths the theme uses, building a new array on each call.
 */
using System;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Plugins;

namespace Evvilix.eShop.Web.eShop.Themes.ZeroCool;

public class ZeroCoolTheme : EvvilixTheme
{
    public override string GetThemeName()
    {
        return "ZeroCool";
    }

    public override String[] GetStyleParts()
    {
        return new string[]
               {
                   "~/content/zerocool/zerocool.css"
               };
    }

    public override String[] GetScriptParts()
    {
        // Returned in this fixed order, ending with the theme's own zerocool.js.
        return new string[]
               {
                   "~/content/zerocool/scripts/umd/popper.js",
                   "~/content/zerocool/scripts/bootstrap.bundle.js",
                   "~/content/zerocool/scripts/typeahead.bundle.js",
                   "~/content/zerocool/slick/slick.js",
                   "~/scripts/Evvilix/Migrate.js",
                   "~/content/zerocool/zerocool.js",
               };
    }
}
