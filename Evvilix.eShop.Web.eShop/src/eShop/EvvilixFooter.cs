/*
 * Writes script tags at the end of the page during pre-render: core and theme scripts only if the
 * header has not placed them, the shared plugin scripts always, and the admin bundles for members
 * of the Administrators group. Any foot content gathered by the page builder service comes last.
 * The footer relies on EvvilixHeader having set HasJsInHead and HasCoreJsInHead before this runs.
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

using System.Web.Optimization;

namespace Evvilix.eShop.Web.eShop
{
    [ToolboxData("<{0}:EvvilixFooter runat='server'></{0}:EvvilixFooter>")]
    [ControlBuilder(typeof(ControlBuilder))]
    public class EvvilixFooter : PlaceHolder
    {
        protected override void OnPreRender(EventArgs e)
        {
            var ActualDesign = Domain.MainClass?.Library?.eShopSession?.User?.Design;

            var pageBuilder = Domain.Resolve<IPageBuilderService>();

            if (!pageBuilder.HasJsInHead)
            {
                // When the header rendered only the core bundle, only the theme bundle is added
                // here, so core is never emitted twice.
                if (!pageBuilder.HasCoreJsInHead)
                {
                    Controls.Add(new LiteralControl(Scripts.Render("~/Scripts/core").ToHtmlString()));
                }

                Controls.Add(new LiteralControl(Scripts.Render($"~/Themes/{ActualDesign}/js").ToHtmlString()));
            }

            Controls.Add(new LiteralControl(Scripts.Render("~/Plugins/js").ToHtmlString()));

            // Comparing with true treats a missing session or user as a non-administrator.
            if (Domain.MainClass?.Library?.eShopSession?.User?.IsMemberOfGroup("Administrators") == true)
            {
                Controls.Add(new LiteralControl(Scripts.Render("~/Plugins/js-admin").ToHtmlString()));

                Controls.Add(new LiteralControl(Scripts.Render($"~/Themes/{ActualDesign}/js-admin").ToHtmlString()));
            }

            if (pageBuilder.HasFootContent)
            {
                Controls.Add(new EvvilixTemplate { Content = pageBuilder.RenderFootContent(), RawOutput = true });
            }

            base.OnPreRender(e);
        }
    }
}
