/*
 * An admin page control that renders wizard navigation buttons for a page. Its text and
 * page-position properties are passed unchanged to PageNavigation.BuildNavWizard, and Render
 * writes the returned markup as it is.
 */
using System.Web.UI;
using System.ComponentModel;
using System.Web.UI.WebControls;

namespace Evvilix.eShop.Web.Admin.Controls
{
	[DefaultProperty("ID"), ToolboxData("<{0}:PageNavWizard runat=server></{0}:PageNavWizard>")]
	public class PageNavWizard : System.Web.UI.WebControls.WebControl
	{
		/// <summary>
		/// The text fields start as empty strings, not null, so an unset caption reaches
		/// BuildNavWizard as an empty string.
		/// </summary>
		private string m_PageId = "";
		private string m_BackText = "";
		private string m_NextText = "";
		private string m_FinishText = "";
		private string m_CancelText = "";
		/// <summary>
		/// Both flags default to false until the page sets them.
		/// </summary>
		private bool m_IsFirstPage;
		private bool m_IsLastPage;

		public string PageId
		{
			get { return m_PageId; }
			set { m_PageId = value; }
		}

		[Bindable(true), Category("Appearance"), DefaultValue("")]
		public string BackText
		{
			get { return m_BackText; }
			set { m_BackText = value; }
		}

		[Bindable(true), Category("Appearance"), DefaultValue("")]
		public string NextText
		{
			get { return m_NextText; }
			set { m_NextText = value; }
		}

		[Bindable(true), Category("Appearance"), DefaultValue("")]
		public string FinishText
		{
			get { return m_FinishText; }
			set { m_FinishText = value; }
		}

		[Bindable(true), Category("Appearance"), DefaultValue("")]
		public string CancelText
		{
			get { return m_CancelText; }
			set { m_CancelText = value; }
		}

		public bool IsFirstPage
		{
			get { return m_IsFirstPage; }
			set { m_IsFirstPage = value; }
		}

		public bool IsLastPage
		{
			get { return m_IsLastPage; }
			set { m_IsLastPage = value; }
		}

		/// <summary>
		/// Writes the wizard's back, next/finish and cancel buttons for the current page.
		/// </summary>
		protected override void Render(HtmlTextWriter output)
		{
			// Overriding Render without calling the base skips WebControl's own begin and end
			// tags, so no wrapping element, ID or style attributes are written, only the built
			// string.
			output.Write(Evvilix.eShop.Web.Admin.HtmlBuilder.PageNavigation.BuildNavWizard(m_PageId, m_BackText, m_NextText, m_FinishText, m_CancelText, m_IsFirstPage, m_IsLastPage));
		}
	}
}
