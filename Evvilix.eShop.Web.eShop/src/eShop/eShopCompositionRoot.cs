/*
 * Configures the LightInject container: controllers in this assembly are registered by scanning,
 * and the ZeroCool theme is registered as an IPlugin named theme-zerocool. Its per-scope lifetime
 * gives each scope one shared instance. Another theme is added by registering it the same way
 * under a distinct name.
 */
using LightInject;
using LightInject.Mvc;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

using Evvilix.eShop.Lib.Configuration;


using Evvilix.eShop.Web.Config;
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.eShop.Web.Base.Services;


namespace Evvilix.eShop.Web.eShop
{
    //https://github.com/seesharper/LightInject/blob/master/src/LightInject.Mvc/
    public class eShopCompositionRoot : ICompositionRoot
    {
        public void Compose(IServiceRegistry serviceRegistry)
        {
            //MvcCompositionRoot
            {
                serviceRegistry.RegisterControllers(); // Lets LightInject scan for implementations of IController in the current assembly
            }

            //PluginInjection
            {
                //Register theme plugins

                serviceRegistry.Register<IPlugin, Themes.ZeroCool.ZeroCoolTheme>("theme-zerocool", new PerScopeLifetime());
            }
        }
    }
}
