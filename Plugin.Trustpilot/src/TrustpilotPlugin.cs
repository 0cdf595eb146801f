using System;
using System.Threading.Tasks;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.eShop.Web.Base.Services;

namespace Plugin.Trustpilot
{
    public class TrustpilotPlugin : EvvilixPlugin
    {
        /// <summary>
        /// Whell inject WebStore Installer, in order to install any database changes
        /// </summary>
        private readonly Func<IPluginInstaller> installer;

        /// <summary>
        /// Property names under the TRUSTPILOT module, read by both listeners.
        /// </summary>
        public const string IntegrationKey = "IntegrationKey";
        public const string TrustBox = "TrustBox";

        public TrustpilotPlugin(Func<IPluginInstaller> installer)
        {
            this.installer = installer;
        }

        public override Task Install()
        {
            installer().Module("TRUSTPILOT", module =>
                {
                    // Install always resets the key to empty, so reinstalling clears a configured
                    // key and stops the invitation script.
                    module.SetProperty(IntegrationKey, ""); //aqui va la llave de tu trust pilot

                    // Reads the current value before writing it, so an existing TrustBox setting
                    // survives reinstall and defaults to true only when unset.
                    module.SetProperty(TrustBox, module.GetProperty<bool>(TrustBox, true));
                }
            ).Commit();

            return base.Install();
        }
    }
}
