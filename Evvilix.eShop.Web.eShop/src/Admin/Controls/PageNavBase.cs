/*
 * Writes the fixed HTML from PageNavigation.BuildNavBase at render time; the control has no
 * properties of its own, so every instance renders the same markup.
 */
using System.Web.UI;
using System.ComponentModel;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Evvilix.eShop.Web.Admin.HtmlBuilder;

namespace Evvilix.eShop.Web.Admin.Controls
{
	[DefaultProperty("ID"), ToolboxData("<{0}:PageNavBase runat=server></{0}:PageNavBase>")]
	public class PageNavBase : System.Web.UI.WebControls.WebControl
	{
		protected override void Render(HtmlTextWriter output)
		{
			output.Write(Evvilix.eShop.Web.Admin.HtmlBuilder.PageNavigation.BuildNavBase());
		}
	}
}
