/*
 * Fills the page head during pre-render with the plugin and theme stylesheets, the title and meta
 * tags from the page builder service, optional script bundles and gathered head content. On load
 * it publishes PageLoadEvent and marks the page with HasEvvilixHeader. On pre-render it publishes
 * PagePreRenderEvent before reading the page builder, so anything set there by event handlers is
 * included. Where scripts go is agreed with EvvilixFooter through HasJsInHead and HasCoreJsInHead.
 */
using System;

using System.Web.UI;
using System.ComponentModel.Design;

using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using Evvilix.Sys.Lib;

using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Services;
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.eShop.Web.Base.Plugins.Events;

using System.Web.Optimization;

namespace Evvilix.eShop.Web.eShop
{
    [ToolboxData("<{0}:EvvilixHeader runat='server'></{0}:EvvilixHeader>")]
    [ControlBuilder(typeof(ControlBuilder))]
    public class EvvilixHeader : PlaceHolder
    {
        protected override void OnLoad(EventArgs e)
        {
            Domain.Resolve<IEventPublisher>().Publish<PageLoadEvent>();

            // Items.Add throws on a key that already exists, so a second EvvilixHeader loading on
            // the same page raises an exception.
            Page.Items.Add("HasEvvilixHeader", true);
        }

        /// <summary>
        /// When true, the core and theme scripts render in the head instead of the footer.
        /// </summary>
        public bool IncludeScripts { get; set; }

        protected override void OnPreRender(EventArgs e)
        {
            Domain.Resolve<IEventPublisher>().Publish<PagePreRenderEvent>();

            var pageBuilder = Domain.Resolve<IPageBuilderService>();

            var ActualDesign = Domain.MainClass?.Library?.eShopSession?.User?.Design;

            // Plugin styles come before theme styles, so theme rules of equal specificity take
            // precedence.
            Controls.Add(new LiteralControl(Styles.Render("~/Plugins/style").ToHtmlString()));

            Controls.Add(new LiteralControl(Styles.Render($"~/Themes/{ActualDesign}/style").ToHtmlString()));

            // The title tag is always emitted, while description, keywords, custom meta and Open
            // Graph tags appear only when the page builder has them.
            Controls.Add(new EvvilixTemplate { TemplateContent = pageBuilder.RenderTitleTag(), RawOutput = true });

            if (pageBuilder.HasDescription)
            {
                Controls.Add(new EvvilixTemplate { TemplateContent = pageBuilder.RenderDescriptionTag(), RawOutput = true });
            }

            if (pageBuilder.HasKeywords)
            {
                Controls.Add(new EvvilixTemplate { TemplateContent = pageBuilder.RenderKeywordsTag(), RawOutput = true });
            }

            if (pageBuilder.HasCustomMeta)
            {
                Controls.Add(new EvvilixTemplate { TemplateContent = pageBuilder.RenderCustomMetaTags(), RawOutput = true });
            }

            //Open Graphs Tags
            if (pageBuilder.HasMetaProperties)
            {
                Controls.Add(new EvvilixTemplate { TemplateContent = pageBuilder.RenderMetaPropertiesTags(), RawOutput = true });
            }

            // Example: IncludeScripts false and HasCoreJsInHead true put only core here, and the
            // footer then adds just the theme bundle.
            if (IncludeScripts)
            {
                Controls.Add(new LiteralControl(Scripts.Render("~/Scripts/core").ToHtmlString()));

                Controls.Add(new LiteralControl(Scripts.Render($"~/Themes/{ActualDesign}/js").ToHtmlString()));

                // This tells EvvilixFooter not to render core and theme scripts again.
                pageBuilder.HasJsInHead = true;
            }
            else if (pageBuilder.HasCoreJsInHead)
            {
                Controls.Add(new LiteralControl(Scripts.Render("~/Scripts/core").ToHtmlString()));
            }

            if (pageBuilder.HasHeadContent)
            {
                Controls.Add(new EvvilixTemplate { TemplateContent = pageBuilder.RenderHeadContent(), RawOutput = true });
            }

            base.OnPreRender(e);
        }
    }
}
