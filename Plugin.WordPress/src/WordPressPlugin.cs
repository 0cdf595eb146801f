/*
 * Plugs WordPress content into the shop. It installs the WORDPRESS module settings, routes any
 * path whose slug passes WordPressSlugRouteConstraint to wp.aspx, and adds the block stylesheet.
 * It also serves WordPress pages as a script property: GetProperty fetches a page through
 * WordPressContentService, runs its rendered body through the shop's script parser and processor,
 * and returns the resulting HTML.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;
using System.Web.Routing;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Template;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.eShop.Web.Base.Services;

namespace Plugin.WordPress
{
    public class WordPressPlugin : EvvilixPlugin
    {
        public const string MODULE_NAME = "WORDPRESS";

        private readonly eShopConfiguration eShopConfiguration;
        private readonly Func<IPluginInstaller> installer;
        private readonly WordPressContentService contentService;
        private readonly IPageBuilderService pageBuilder;

        public WordPressPlugin(eShopConfiguration eShopConfiguration, Func<IPluginInstaller> installer,
                               WordPressContentService contentService, IPageBuilderService pageBuilder)
        {
            this.eShopConfiguration = eShopConfiguration;
            this.installer = installer;
            this.contentService = contentService;
            this.pageBuilder = pageBuilder;
        }

        /// <summary>
        /// The requested name is replaced by the current page's wp_slug attribute when one is set.
        /// A name of "frontpage" in any letter case then maps to the module's frontpage setting, or
        /// stays "frontpage" if that setting is unset. Unlike RenderWordpressContent, the body is
        /// parsed and executed as a script rather than output raw.
        /// </summary>
        public override T GetProperty<T>(string name)
        {
            var module = eShopConfiguration.Modules[MODULE_NAME] as Module;

            // for the "wp" page use page "wp_slug"
            name = Domain.MainClass.GetAttribute<string>("page", "wp_slug") ?? name;

            // handle frontpage
            if (string.Equals(name, "frontpage", StringComparison.OrdinalIgnoreCase))
                name = module.GetProperty<string>("frontpage", name);

            var page = contentService.GetPageForSlug(name);
            if (page == null)
                return EvvilixScriptProvider.CreateEvvilixHtmlWarning(name + " is not a valid WordPress slug at " + module.GetProperty<string>("api_url") + ".").Convert<T>();

            pageBuilder.SetTitle(page["title"].Value<string>("rendered"));

            var evvilixProperties = page.Value<JObject>("evvilix");
            if (evvilixProperties != null)
            {
                if (evvilixProperties.Value<string>("head") != null)
                    pageBuilder.AppendHeadContent(evvilixProperties.Value<string>("head"));

                if (evvilixProperties.Value<string>("footer") != null)
                    pageBuilder.AppendFootContent(evvilixProperties.Value<string>("footer"));
            }

            var parser = new ScriptParser(page["content"].Value<string>("rendered"));
            var parsedScript = parser.ParseScript();
            string html = "";

            // ExecuteScript fills html by reference; html starts empty, so only the script output
            // is returned.
            Domain.MainClass.ScriptProcessor.ExecuteScript(parsedScript, ref html);

            pageBuilder.IncludeCoreJsInHead();

            return html.Convert<T>();
        }

        public override Task Install()
        {
            // Each setting is written back with its current value, so reinstalling keeps existing
            // values and fills only absent ones with the defaults given here. Commit applies the
            // batch.
            installer()
                .Module(MODULE_NAME, module =>
                {
                    module.SetProperty("api_url", module.GetProperty<string>("api_url"));
                    module.SetProperty("api_user", module.GetProperty<string>("api_user"));
                    module.SetProperty("api_key", module.GetProperty<string>("api_key"));
                    module.SetProperty("frontpage", module.GetProperty<string>("frontpage"));
                    module.SetProperty("allow_yoast", module.GetProperty<bool>("allow_yoast", true));
                    module.SetProperty("enable_posts", module.GetProperty<string>("enable_posts", "false"));
                    module.SetProperty("use_slug_validation", module.GetProperty<bool>("use_slug_validation", false));
                })
                .Commit();

            return Task.CompletedTask;
        }

        public override void RegisterRoutes(RouteCollection routes)
        {
            // The catch-all {*slug} pattern matches any path, so the route constraint alone
            // decides which requests reach wp.aspx.
            routes.MapPageRoute("wordpress", "{*slug}", MapPath("~/wp.aspx"), true,
                null, new RouteValueDictionary { { "slug", new WordPressSlugRouteConstraint() } });
        }

        public override string[] GetStyleParts()
        {
            return new[] { MapPath("~/wp-blocks.css") };
        }
    }
}
