/*
 * Renders a navigation button by passing its ID, caption, click script and CSS class to
 * PageNavigation.BuildNavButton when the page renders.
 */
using System.Web.UI;
using System.ComponentModel;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Evvilix.eShop.Web.Admin.HtmlBuilder;

namespace Evvilix.eShop.Web.Admin.Controls
{
	[DefaultProperty("ID"), ToolboxData("<{0}:PageNavButton runat=server></{0}:PageNavButton>")]
	public class PageNavButton : System.Web.UI.WebControls.WebControl
	{
		private string m_ButtonText = "";
		/// <summary>
		/// Used as the class whenever cssClass is never assigned.
		/// </summary>
		private string m_CssClass = "ButtonControl";
		private string m_OnClickScript = "";
		private bool m_IsSubmit;

		public bool IsSubmit
		{
			get { return m_IsSubmit; }
			set { m_IsSubmit = value; }
		}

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

		[Bindable(true), Category("Appearance"), DefaultValue("")]
		public string ButtonText
		{
			get
			{
				return m_ButtonText;
			}
			set
			{
				m_ButtonText = value;
			}
		}

		[Bindable(true), Category("Appearance"), DefaultValue("")]
		public string OnClickScript
		{
			get
			{
				return m_OnClickScript;
			}
			set
			{
				m_OnClickScript = value;
			}
		}

		protected override void Render(HtmlTextWriter output)
		{
			// When IsSubmit is set, the overload with a trailing true is used; otherwise the
			// four-argument form is called, so a plain button and a submit button differ only in
			// that flag.
			if (m_IsSubmit == true)
			{
				output.Write(Evvilix.eShop.Web.Admin.HtmlBuilder.PageNavigation.BuildNavButton(this.ID, m_ButtonText, m_OnClickScript, m_CssClass, true));
			}
			else
			{
				output.Write(Evvilix.eShop.Web.Admin.HtmlBuilder.PageNavigation.BuildNavButton(this.ID, m_ButtonText, 
					m_OnClickScript, m_CssClass));
			}
		}
	}
}
