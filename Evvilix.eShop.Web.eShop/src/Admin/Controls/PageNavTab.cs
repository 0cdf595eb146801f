/*
 * Renders a tab strip by handing the Tabs list, unchanged, to PageNavigation.BuildTabControl; this
 * control does not check the list's contents.
 */
using System.Web.UI;
using System.ComponentModel;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections;

using Evvilix.eShop.Web.Admin.HtmlBuilder;

namespace Evvilix.eShop.Web.Admin.Controls
{
	[DefaultProperty("ID"), ToolboxData("<{0}:PageNavTab runat=server></{0}:PageNavTab>")]
	public class PageNavTab : System.Web.UI.WebControls.WebControl
	{
		/// <summary>
		/// Null until Tabs is assigned, and passed to the builder as null in that case.
		/// </summary>
		private ArrayList m_Tabs;

		[Bindable(true), Category("Appearance"), DefaultValue("")]
		public ArrayList Tabs
		{
			get
			{
				return m_Tabs;
			}
			set
			{
				m_Tabs = value;
			}
		}

		protected override void Render(HtmlTextWriter output)
		{
            output.Write(Evvilix.eShop.Web.Admin.HtmlBuilder.PageNavigation.BuildTabControl(m_Tabs));
		}
	}
}
