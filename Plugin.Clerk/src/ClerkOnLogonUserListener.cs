/*
 * When a user who is not a guest logs on, sends that user's email and the visitor id to the
 * service's log/email endpoint with a blocking GET. The key and base address come from the CLERK
 * module configuration.
 */
using System;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.eShop.Web.Base.Plugins.Events;
using Evvilix.eShop.Web.Base.Services;
using Evvilix.Sys.Lib.Collection;
using System.Net;
using static Evvilix.eShop.Web.Base.Domain;

namespace Plugin.Clerk
{
    public class ClerkOnLogonUserListener : IEventListener<LogonUserEvent>
    {
        private readonly eShopConfiguration eShopConfiguration;

        public ClerkOnLogonUserListener(eShopConfiguration eShopConfiguration)
        {
            this.eShopConfiguration = eShopConfiguration;
        }

        public int Priority => 0;

        public void Handle(LogonUserEvent evvilixEvent)
        {
            // Guests return before any configuration lookup or request.
            if (evvilixEvent.IsGuest) return;

            var msg = MainClass.Library.eShopSession.User.Email;

            
            var module = this.eShopConfiguration.Modules[ClerkPlugin.ModuleName] as Evvilix.eShop.Lib.Configuration.Module;
            var key = module?.GetProperty<string>(ClerkPlugin.PublicKeyPropertyName, null);

            // No request is made when the session user has no email.
            if (string.IsNullOrEmpty(msg)) return;
            
            var webClient = new WebClient();
            var result = webClient.DownloadString($"{module?.GetProperty(ClerkPlugin.ApiUrlPropertyName, "https://api.clerk.io/v2/")}log/email?key={key}&email={Uri.EscapeDataString(msg)}&visitor={ClerkHelper.VisitorId}");
        }
    }
}
