/*
 * Plugin entry that gives the host the spellchecker's script and stylesheet, each path resolved
 * through MapPath from the application root.
 */
using Evvilix.eShop.Web.Base.Plugins;

namespace Plugin.Spellchecker
{
    public class SpellcheckerPlugin : EvvilixPlugin
    {
        public override string[] GetScriptParts() =>
            new string[]
            {
                MapPath("~/spellcheck.js"),
            };

        public override string[] GetStyleParts() =>
            new string[]
            {
                MapPath("~/spellcheck.css"),
            };
    }
}
