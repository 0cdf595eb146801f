using LightInject;
using LightInject.Mvc;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Evvilix.Fusion.Lib.Services;

using Evvilix.eShop.Lib.Edit;
using Evvilix.eShop.Lib.EMailer;
using Evvilix.eShop.Lib.Export;
using Evvilix.eShop.Lib.Import;
using Evvilix.eShop.Lib.Eventing;
using Evvilix.eShop.Lib.Messaging;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Lib.HtmlParsing;
using Evvilix.eShop.Lib.Security.SAML;
using Evvilix.eShop.Lib.UserTracking;
using Evvilix.eShop.Lib.Specialized.Payment;
using Evvilix.eShop.Lib.Specialized.Shipment;

using Evvilix.eShop.Web.Business.Edit;
using Evvilix.eShop.Web.Business.Export;
using Evvilix.eShop.Web.Business.Configuration;

using Evvilix.eShop.Web.Config;
using Evvilix.eShop.Web.Base.Data;
using Evvilix.eShop.Web.Base.Core;
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.eShop.Web.Base.Services;
using Evvilix.eShop.Web.Base.Security;
using Evvilix.eShop.Web.Base.MTA.Context;
using Evvilix.eShop.Web.Erp.Data.Documents;

using Evvilix.eShop.Web.Business.Content;
using Evvilix.eShop.Web.Business.Specialized;

namespace Evvilix.eShop.Web.eShop
{
    //https://github.com/seesharper/LightInject/blob/master/src/LightInject.Mvc/
    public class eShopCompositionRoot : ICompositionRoot
    {
        /// <summary>
        /// The scopes below each group one kind of registration. They don't change behaviour.
        /// </summary>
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
