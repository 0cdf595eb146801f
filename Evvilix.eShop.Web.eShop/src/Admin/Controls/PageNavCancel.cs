/*
 * Renders a cancel control whose caption comes from CancelText, handing it to
 * PageNavigation.BuildNavCancel during Render.
 */
using System.Web.UI;
using System.ComponentModel;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Evvilix.eShop.Web.Admin.HtmlBuilder;

namespace Evvilix.eShop.Web.Admin.Controls
{
	[DefaultProperty("ID"), ToolboxData("<{0}:PageNavCancel runat=server></{0}:PageNavCancel>")]
	public class PageNavCancel : System.Web.UI.WebControls.WebControl
	{
		/// <summary>
		/// Starts empty, so an unset caption reaches the builder as an empty string.
		/// </summary>
		private string m_CancelText = "";

		[Bindable(true), Category("Appearance"), DefaultValue("")]
		public string CancelText
		{
			get
			{
				return m_CancelText;
			}
			set
			{
				m_CancelText = value;
			}
		}
		
		protected override void Render(HtmlTextWriter output)
		{
			output.Write(Evvilix.eShop.Web.Admin.HtmlBuilder.PageNavigation.BuildNavCancel(m_CancelText));
		}
	}
}
