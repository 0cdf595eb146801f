/*
 * Defines the install step, which builds an installer from the injected factory and declares a
 * SLEEKNOTE module with ID set to 0. It commits that before running the base install.
 */
using System;
using System.Threading.Tasks;
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.eShop.Web.Base.Services;

namespace Plugin.Sleeknote
{
    public class SleeknotePlugin : EvvilixPlugin
    {
        private readonly Func<IPluginInstaller> installer;

        public SleeknotePlugin(Func<IPluginInstaller> installer)
        {
            this.installer = installer;
        }

        public override Task Install()
        {
            installer.Invoke()
                .Module("SLEEKNOTE", module =>
                {
                    // With ID 0, the page-load listener injects nothing until a positive ID is
                    // set.
                    module.SetProperty("ID", 0);
                })
                .Commit();

            return base.Install();
        }
    }
}
