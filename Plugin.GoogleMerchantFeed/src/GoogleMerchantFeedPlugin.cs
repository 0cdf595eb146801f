/*
 * Registers the feed route and, on install, creates or updates the module settings that the feed
 * handler reads. Each setting is written back with its current value, or a default when none is
 * stored, so installing again keeps the existing configuration.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using System.Web.Hosting;
using System.Web.Routing;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.eShop.Web.Base.Plugins.Providers;
using Evvilix.eShop.Web.Base.Services;
using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib.Cryptography;
using Evvilix.Sys.Lib.Messaging;

namespace Plugin.GoogleMerchantFeed
{
    public class GoogleMerchantFeedPlugin : EvvilixPlugin
    {
        /// <summary>
        /// Configuration module name
        /// </summary>
        public const string MODULE_NAME = "GOOGLE_MERCHANT_FEED";
        /// <summary>
        /// A factory for the installer, called only during Install.
        /// </summary>
        private readonly Func<IPluginInstaller> installer;

        public override void RegisterRoutes(RouteCollection routes)
        {
            // Requests to exec-google-merchant-feed go to the route handler, which builds a new
            // feed handler for each request.
            routes.Add(new Route("exec-google-merchant-feed", new GoogleMerchantFeedRouteHandler()));
        }

        public GoogleMerchantFeedPlugin(Func<IPluginInstaller> installer)
        {
            this.installer = installer;
        }

        public override Task Install()
        {
            installer
                .Invoke()
                // Create configuration for plugin in CONF_MODULE if not exists
                .Module(MODULE_NAME, module =>
                {
                    // Optionally set default configuration values
                    module.SetProperty("CustomerNo", module.GetProperty("CustomerNo", 0));
                    module.SetProperty("StockField", module.GetProperty<string>("StockField"));
                    // The default GTIN column depends on the ERP client type, and a stored value
                    // always takes precedence.
                    module.SetProperty("GtinField", module.GetProperty<string>("GtinField",
                        Domain.Configuration.GeneralConfiguration.ClientType == ErpClientType.GalbemexGlobal ? "EANNo" : "EanItmNo"));
                    module.SetProperty("BrandField", module.GetProperty<string>("BrandField"));
                    module.SetProperty("MpnField", module.GetProperty<string>("MpnField"));
                    module.SetProperty("IncludeShipping", module.GetProperty<bool>("IncludeShipping"));
                    module.SetProperty("FreeFreightLimit", module.GetProperty<double>("FreeFreightLimit"));
                    // A stored key is kept; the random 20-length value is used only when none
                    // exists.
                    module.SetProperty("ApiKey", module.GetProperty("ApiKey", RandomPassword.Generate(20)));
                    // The URL text contains the literal word ApiKey, which stands for the stored
                    // key value.
                    module.Description = "Access " + Domain.GetApplicationPath("exec-google-merchant-feed?apiKey=ApiKey") +" to initiate";
                })
                .Commit();

            return base.Install();
        }
    }
}
