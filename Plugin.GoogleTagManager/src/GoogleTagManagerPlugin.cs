/*
 * Registers the module's settings when the plugin is installed, so the tag ID and the two switches
 * exist for the listener that reads them at render time. The builder opened from the installer
 * factory is changed in the callback and then committed.
 */
using System;
using System.Threading.Tasks;
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.eShop.Web.Base.Services;

namespace Plugin.GoogleTagManager
{
    public class GoogleTagManagerPlugin : EvvilixPlugin
    {

        private readonly Func<IPluginInstaller> installer;

        public const string ModuleName = "GOOGLE_TAG_MANAGER";

        public const string PropertyName = "GA_ID";

        public const string CookieConsent = "CookieConsent";

        public const string DataLayerOnly = "DataLayerOnly";

        public GoogleTagManagerPlugin(Func<IPluginInstaller> installer)
        {
            this.installer = installer;
        }
        public override Task Install()
        {
            installer().Module(ModuleName, module => 
            {
 
                // A missing or empty ID is stored as an empty string, which the listener treats as
                // switched off.
                if (string.IsNullOrEmpty(module.GetProperty<string>(PropertyName)))
                {
                    module.SetProperty(PropertyName, "");
                }

                // Each switch is written back with the value read for it, so a stored setting is
                // kept unchanged.
                module.SetProperty(CookieConsent, module.GetProperty<bool>(CookieConsent));
                module.SetProperty(DataLayerOnly, module.GetProperty<bool>(DataLayerOnly));

            }).Commit();
            return Task.CompletedTask;
        }
    }
}
