/*
 * Plugin for the payment callback: Install registers and commits a NETSCALLBACK module with its
 * template, and RegisterRoutes maps nets/callback to the callback page.
 */
using System;
using System.Threading.Tasks;
using System.Web.Routing;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.eShop.Web.Base.Services;

namespace NetsReponsePage
{
    public class NetsResponsePlugin : EvvilixPlugin
    {
        /// <summary>
        /// The factory is invoked on each Install to get a fresh installer.
        /// </summary>
        private readonly Func<IPluginInstaller> installer;
        public NetsResponsePlugin(Func<IPluginInstaller> installer)
        {
            this.installer = installer;
        }

        public override Task Install()
        {
            installer().Module("NETSCALLBACK", module => module.SetTemplate(MapPath("~/orderstep3_netscallback.htx"))).Commit();

            return base.Install();
        }

        public override void RegisterRoutes(RouteCollection routes)
        {
            routes.MapPageRoute("netscallback", "nets/callback", MapPath("~/NetsResponsePage.aspx"));
        }
    }
}
