/*
 * A variant of the wizard navigation control that adds a CloseText caption and renders through
 * BuildNavWizardClose.
 */
using System.Web.UI;
using System.ComponentModel;
using System.Web.UI.WebControls;

namespace Evvilix.eShop.Web.Admin.Controls
{
	[DefaultProperty("ID"), ToolboxData("<{0}:PageNavWizardClose runat=server></{0}:PageNavWizardClose>")]
	public class PageNavWizardClose : PageNavWizard
	{
		private string m_CloseText = "";

		[Bindable(true), Category("Appearance"), DefaultValue("")]
		public string CloseText
		{
			get { return m_CloseText; }
			set { m_CloseText = value; }
		}

		/// <summary>
		/// Writes the wizard's back, next/finish and close buttons for the current page.
		/// </summary>
		protected override void Render(HtmlTextWriter output)
		{
			// CloseText goes where the base passes CancelText, and the inherited CancelText is not
			// sent.
			output.Write(Evvilix.eShop.Web.Admin.HtmlBuilder.PageNavigation.BuildNavWizardClose(PageId, BackText, NextText, FinishText, m_CloseText, IsFirstPage, IsLastPage));
		}
	}
}
