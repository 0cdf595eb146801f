/*
 * On each page load, reads the configured SLEEKNOTE module and, if its ID property is positive,
 * builds a script block that loads a customer script named after that ID. The block is then
 * appended to the page foot through the page builder. Installation seeds ID as 0, so nothing is
 * injected until a positive ID is configured.
 */
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.eShop.Web.Base.Plugins.Events;
using Evvilix.eShop.Web.Base.Services;

namespace Plugin.Sleeknote
{
    public class SleeknotePageLoadEvent : IEventListener<PageLoadEvent>
    {
        private readonly IPageBuilderService pageBuilder;
        private readonly eShopConfiguration eShopConfiguration;

        public SleeknotePageLoadEvent(IPageBuilderService pageBuilder, eShopConfiguration eShopConfiguration)
        {
            this.pageBuilder = pageBuilder;
            this.eShopConfiguration = eShopConfiguration;
        }

        public int Priority => 0;

        public void Handle(PageLoadEvent evvilixEvent)
        {
            // The `as` cast yields null when the entry is not a Module, which the next check
            // guards against.
            var sleeknote = eShopConfiguration.Modules["SLEEKNOTE"] as Module;
            // GetProperty falls back to 0, so a missing ID counts as not configured; ID 12345
            // would load 12345.js.
            if (sleeknote is not null && sleeknote?.GetProperty("ID", 0) > 0)
            {
                // Doubled braces in this interpolated string emit literal JavaScript braces, and
                // the script inserts the loader tag just before itself, locating itself by its id.
                string content = @$"<!-- Start of Sleeknote signup and lead generation tool - www.sleeknote.com -->
<script id='sleeknoteScript' type='text/javascript'>
(function (){{
 	var sleeknoteScriptTag=document.createElement('script');
 	sleeknoteScriptTag.type='text/javascript';
 	sleeknoteScriptTag.charset='utf-8';
 	sleeknoteScriptTag.src=('//sleeknotecustomerscripts.sleeknote.com/{sleeknote.GetProperty("ID", 0)}.js');
 	var s=document.getElementById('sleeknoteScript');
	s.parentNode.insertBefore(sleeknoteScriptTag, s);
}})(); </script>
<!-- End of Sleeknote signup and lead generation tool - www.sleeknote.com -->";

                pageBuilder.AppendFootContent(content);
            }
        }
    }
}
