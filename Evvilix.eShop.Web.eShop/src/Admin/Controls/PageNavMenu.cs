/*
 * Renders a menu by passing a two-dimensional item table, the selected item and a CSS class to
 * PageNavigation.BuildMenuControl. All three are stored as set and are read only at render time.
 */
using System.Web.UI;
using System.ComponentModel;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Evvilix.eShop.Web.Admin.HtmlBuilder;

namespace Evvilix.eShop.Web.Admin.Controls
{
	[DefaultProperty("ID"), ToolboxData("<{0}:PageNavMenu runat=server></{0}:PageNavMenu>")]
	public class PageNavMenu : System.Web.UI.WebControls.WebControl
	{
		private string m_CssClass = "";
		private string m_SelectedItem = "";
		/// <summary>
		/// Unlike the string fields, this starts as null and is passed through as null until Items
		/// is assigned.
		/// </summary>
		private string[,] m_Items;

		[Bindable(true), Category("Data"), DefaultValue("")]
		public string[,] Items
		{
			get
			{
				return m_Items;
			}
			set
			{
				m_Items = value;
			}
		}

		[Bindable(true), Category("Data"), DefaultValue("")]
		public string SelectedItem
		{
			get
			{
				return m_SelectedItem;
			}
			set
			{
				m_SelectedItem = value;
			}
		}

		[Bindable(true), Category("Appearance"), DefaultValue("")]
		public string cssClass
		{
			get
			{
				return m_CssClass;
			}
			set
			{
				m_CssClass = value;
			}
		}


		protected override void Render(HtmlTextWriter output)
		{
			output.Write(Evvilix.eShop.Web.Admin.HtmlBuilder.PageNavigation.BuildMenuControl(m_Items, m_SelectedItem, m_CssClass));
		}
	}
}
