/*
 * Renders the WordPress page for a slug into a Web Forms placeholder. It fetches the page JSON
 * through WordPressContentService and pushes the title and any evvilix head and footer snippets
 * into the page builder. It then adds the rendered body as raw template output. A missing page
 * yields a plain "Not found" literal.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.eShop;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base.Services;
using Newtonsoft.Json.Linq;

namespace Plugin.WordPress
{
    public static class WPHelper
    {
        public static void RenderWordpressContent(this PlaceHolder placeHolder, string slug)
        {
            var contentService = Domain.Resolve<WordPressContentService>();
            var pageBuilder = Domain.Resolve<IPageBuilderService>();
            var module = Domain.Configuration.Modules[WordPressPlugin.MODULE_NAME] as Module;
            var page = contentService.GetPageForSlug(slug);

            // not found
            if (page == null)
            {
                // Returning here skips the title, head, footer and core script setup, so the
                // placeholder holds only this literal.
                placeHolder.Controls.Add(new LiteralControl() { Text = "Not found" });
                return;
            }

            pageBuilder.SetTitle(page["title"].Value<string>("rendered"));

            // The evvilix object is optional, because Value<JObject> returns null when the key is
            // absent. Each snippet is appended only when it is present.
            var evvilixProperties = page.Value<JObject>("evvilix");
            if (evvilixProperties != null)
            {
                if (evvilixProperties.Value<string>("head") != null)
                    pageBuilder.AppendHeadContent(evvilixProperties.Value<string>("head"));

                if (evvilixProperties.Value<string>("footer") != null)
                    pageBuilder.AppendFootContent(evvilixProperties.Value<string>("footer"));
            }

            var content = page["content"].Value<string>("rendered");

            placeHolder.Controls.Add(new EvvilixTemplate() { TemplateContent = content, RawOutput = true });

            pageBuilder.IncludeCoreJsInHead();
        }
    }
}
