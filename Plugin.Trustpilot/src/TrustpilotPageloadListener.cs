/*
 * On every page load, reads the TRUSTPILOT module settings and adds Trustpilot scripts to the page
 * head. The TrustBox widget bootstrap is added only when the TrustBox flag is true. The invitation
 * loader, followed by a register call, is added only when an integration key is set. If neither
 * applies, nothing is added.
 */
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.eShop.Web.Base.Plugins.Events;
using Evvilix.eShop.Web.Base.Services;

namespace Plugin.Trustpilot
{
    public class TrustpilotPageloadListener : IEventListener<PageLoadEvent>
    {
        public int Priority { get; } = 0;

        public IPageBuilderService PageBuilderService { get; }
        public TrustpilotPageloadListener(IPageBuilderService pageBuilderService)
        {
            PageBuilderService = pageBuilderService;
        }

        public void Handle(PageLoadEvent evvilixEvent)
        {

            // If the entry is not a Module, plugin is null and both checks below fail.
            var plugin = Domain.Configuration.Modules["TRUSTPILOT"] as Evvilix.eShop.Lib.Configuration.Module;
            // The null-conditional yields bool?, so a missing module counts as false.
            if (plugin?.GetProperty<bool>("TrustBox") == true)
            {
                PageBuilderService.AppendHeadContent("<!-- TrustBox script --><script type='text/javascript' src='//widget.trustpilot.com/bootstrap/v5/tp.widget.bootstrap.min.js' async></script><!--End TrustBox script-->");
            }
            if (!string.IsNullOrEmpty(plugin?.GetProperty<string>(TrustpilotPlugin.IntegrationKey)))
            {

                // The script defines a tp stub that queues calls until the loader script, inserted
                // async before the first script element, arrives. It then queues register with the
                // configured key.
                PageBuilderService.AppendHeadContent("<script>\r\n        (function(w,d,s,r,n){w.TrustpilotObject = n;w[n]=w[n]||function(){(w[n].q=w[n].q||[]).push(arguments)};\r\n            a=d.createElement(s);a.async=1;a.src=r;a.type='text/java'+s;f=d.getElementsByTagName(s)[0];\r\n            f.parentNode.insertBefore(a,f)})(window,document,'script', 'https://invitejs.trustpilot.com/tp.min.js', 'tp');\r\n            tp('register', '" + plugin.GetProperty<string>(TrustpilotPlugin.IntegrationKey) + "');</script>");
            }
        }
    }
}
