/*
 * Renders a save control from a caption and a target element name, forwarding both to
 * PageNavigation.BuildNavSave when the page renders.
 */
using System.Web.UI;
using System.ComponentModel;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Evvilix.eShop.Web.Admin.HtmlBuilder;

namespace Evvilix.eShop.Web.Admin.Controls
{
	[DefaultProperty("ID"), ToolboxData("<{0}:PageNavSave runat=server></{0}:PageNavSave>")]
	public class PageNavSave : System.Web.UI.WebControls.WebControl
	{
		private string m_SaveElement = "";
		private string m_SaveText = "";

		/// <summary>
		/// ButtonText is the public name for the caption stored in m_SaveText.
		/// </summary>
		[Bindable(true), Category("Appearance"), DefaultValue("")]
		public string ButtonText
		{
			get
			{
				return m_SaveText;
			}
			set
			{
				m_SaveText = value;
			}
		}

		[Bindable(true), Category("Appearance"), DefaultValue("")]
		public string SaveElement
		{
			get
			{
				return m_SaveElement;
			}
			set
			{
				m_SaveElement = value;
			}
		}

		protected override void Render(HtmlTextWriter output)
		{
            // The caption is passed before the element name; both are empty unless set.
            output.Write(Evvilix.eShop.Web.Admin.HtmlBuilder.PageNavigation.BuildNavSave(m_SaveText, m_SaveElement));
		}
	}
}
