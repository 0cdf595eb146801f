/*
 * A template control that always renders the grouplist template. When PartialRendering is set, it
 * first sets the page attribute partialRendering to true on the main class. TemplateName is
 * assigned before base.OnLoad, so the base load already sees it, and any TemplateName set in
 * markup is overwritten.
 */
using System;

using System.ComponentModel.Design;

using System.Web;
using System.Web.UI;
using System.Web.Hosting;

using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using Evvilix.eShop.Lib.Common;
using Evvilix.eShop.Lib.Configuration;


using Evvilix.eShop.Web.Base;

namespace Evvilix.eShop.Web.eShop
{
    [ToolboxData("<{0}:ProductCategoryTemplate runat=server></{0}:ProductCategoryTemplate>")]
    public class ProductCategoryTemplate : EvvilixTemplate
    {
        public bool PartialRendering { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            if(PartialRendering)
            {
                Domain.MainClass?.SetAttribute("page", "partialRendering", "true");
            }

            TemplateName = "grouplist";

            base.OnLoad(e);
        }
    }
}
