/*
 * Renders a close control whose caption comes from CloseText, handing it to
 * PageNavigation.BuildNavClose during Render.
 */
using System.Web.UI;
using System.ComponentModel;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Evvilix.eShop.Web.Admin.HtmlBuilder;

namespace Evvilix.eShop.Web.Admin.Controls
{
	[DefaultProperty("ID"), ToolboxData("<{0}:PageNavClose runat=server></{0}:PageNavClose>")]
	public class PageNavClose : System.Web.UI.WebControls.WebControl
	{
		/// <summary>
		/// Starts empty, so an unset caption reaches the builder as an empty string.
		/// </summary>
		private string m_CloseText = "";

		[Bindable(true), Category("Appearance"), DefaultValue("")]
		public string CloseText
		{
			get
			{
				return m_CloseText;
			}
			set
			{
				m_CloseText = value;
			}
		}
		
		protected override void Render(HtmlTextWriter output)
		{
			output.Write(Evvilix.eShop.Web.Admin.HtmlBuilder.PageNavigation.BuildNavClose(m_CloseText));
		}
	}
}
