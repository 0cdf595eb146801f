/*
 * Declares the CreditSafe plugin and, on install, registers its module settings. An existing value
 * for each setting is kept, and defaults are filled in for enabled, threshold, countries and
 * language.
 */
using System;
using System.Threading.Tasks;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.eShop.Web.Base.Plugins.Events;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Web.Base.Services;

namespace Plugin.CreditSafe
{
    public class CreditSafePlugin : EvvilixPlugin
    {
        /// <summary>
        /// The listener uses this key to find its settings in the configuration modules.
        /// </summary>
        public const string MODULE_NAME = "CREDITSAFE";
        /// <summary>Module properties with the services' base addresses (the public services when not set).</summary>
        public const string API_URL = "api_url", REGISTER_URL = "register_url";
        readonly Func<IPluginInstaller> installer;
        /// <summary>
        /// The factory is only called during Install, so a new installer is created each time.
        /// </summary>
        public CreditSafePlugin(Func<IPluginInstaller> installer)
        {
            this.installer = installer;
        }
        public override Task Install()
        {
            installer()
            .Module(MODULE_NAME, module =>
            {
                    // Writing back the current value ensures the key exists without overwriting
                    // admin input; username, password and creditEvalField have no default.
                    module.SetProperty("username", module.GetProperty<string>("username"));
                
                    module.SetProperty("password", module.GetProperty<string>("password"));
                    module.SetProperty("enabled", module.GetProperty("enabled", false)); // File and through admin can overwrite

                    // The listener compares this value with the report's providerValue parsed as
                    // an int.
                    module.SetProperty("treshold", module.GetProperty("treshold", 50));
                    // The value "no" also enables the register fallback in the listener.
                    module.SetProperty("countries", module.GetProperty("countries", "no"));
                    module.SetProperty("language", module.GetProperty("language", "no"));

                    module.SetProperty("creditEvalField", module.GetProperty<string>("creditEvalField"));
            })
            .Commit();

            return base.Install();
        }
    }
}
