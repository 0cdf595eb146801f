/*
 * Hooks URL rewriting into the plugin host. The constructor reads the URL_SETTINGS module from
 * configuration, Install writes its enableCultures setting through the installer and commits it,
 * and RegisterRoutes hands the route table to UrlRewriteHelper.
 */
using System;
using System.Threading.Tasks;
using System.Web.Routing;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.eShop.Web.Base.Services;

namespace Plugin.UrlRewrite
{
    public class UrlRewritePlugin : EvvilixPlugin
    {
        private readonly eShopConfiguration eShopConfiguration;
        private readonly Func<IPluginInstaller> installer;
        private readonly Module module;

        public UrlRewritePlugin(eShopConfiguration eShopConfiguration, Func<IPluginInstaller> installer)
        {
            this.eShopConfiguration = eShopConfiguration;
            module = eShopConfiguration.Modules["URL_SETTINGS"] as Module;
            this.installer = installer;
        }

        public override Task Install()
        {
            installer().Module("URL_SETTINGS", module =>
            {
                // Writes back the value just read, so the setting keeps its current value while
                // passing through the installer's commit.
                module.SetProperty("enableCultures", module.GetProperty<bool>("enableCultures"));
            }).Commit();
            return Task.CompletedTask;
        }

        public override void RegisterRoutes(RouteCollection routes)
        {
            UrlRewriteHelper.RegisterRoutes(routes, module, eShopConfiguration);
        }
    }
}
