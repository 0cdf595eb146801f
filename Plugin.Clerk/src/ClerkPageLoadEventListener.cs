/*
 * On every page load, adds to the page head a loader for the service's browser script and a
 * Clerk('config', …) call. The argument to that call is JSON holding the public key, the
 * email-collection flag, the language and the visitor id. Nothing is added when the module has no
 * public key.
 */
using System;

using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.eShop.Web.Base.Plugins.Events;
using Evvilix.eShop.Web.Base.Services;
using Evvilix.Sys.Lib.Collection;
using Plugin.Clerk.Models;
using static Evvilix.eShop.Web.Base.Domain;
using Newtonsoft.Json;

namespace Plugin.Clerk
{
    public class ClerkPageLoadEventListener : IEventListener<PageLoadEvent>
    {
        private readonly IPageBuilderService pageBuilder;
        private readonly eShopConfiguration eShopConfiguration;

        /// <summary>
        /// Null properties are left out of the config JSON, so a missing culture drops lang instead
        /// of sending null.
        /// </summary>
        private readonly JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore
        };

        public ClerkPageLoadEventListener(IPageBuilderService pageBuilder, eShopConfiguration eShopConfiguration)
        {
            this.pageBuilder = pageBuilder;
            this.eShopConfiguration = eShopConfiguration;
        }

        public int Priority => 0;

        public void Handle(PageLoadEvent _)
        {
            var module = this.eShopConfiguration.Modules[ClerkPlugin.ModuleName] as Evvilix.eShop.Lib.Configuration.Module;
            var key = module?.GetProperty<string>(ClerkPlugin.PublicKeyPropertyName, null);

            // A non-empty key implies that module was found, so the module accesses below do not
            // need null checks.
            if (string.IsNullOrEmpty(key)) return;

            var jsConfig = new JsConfig
            {
                key = key,
                collect_email = module.GetProperty<bool>(ClerkPlugin.CollectEmailsPropertyName, false),
                lang = MainClass?.Library?.CultureInfo?.EnglishName?.Split(' ')[0],
                visitor = ClerkHelper.VisitorId
            };

            // Doubled braces are literal braces in the interpolated string. Until the async script
            // loads, calls to Clerk are pushed onto w.__clerk_q.
            var jsCode = $@"<!-- Start of Clerk.io E-commerce Personalisation tool - www.clerk.io -->
  <script type='text/javascript'>
    (function(w,d){{
      var e=d.createElement('script');e.type='text/javascript';e.async=true;
      e.src=(d.location.protocol=='https:'?'https':'http')+'://cdn.clerk.io/clerk.js';
      var s=d.getElementsByTagName('script')[0];s.parentNode.insertBefore(e,s);
      w.__clerk_q=w.__clerk_q||[];w.Clerk=w.Clerk||function(){{w.__clerk_q.push(arguments)}};
    }})(window,document);

    Clerk('config',{JsonConvert.SerializeObject(jsConfig, jsonSerializerSettings)});
  </script>
  <!-- End of Clerk.io E-commerce Personalisation tool - www.clerk.io -->";

            this.pageBuilder.AppendHeadContent(jsCode);
        }
    }
}
