/*
 * Renders a wizard step heading by filling page placeholders into the step text, putting the step
 * title in front, and passing the result to HtmlContent.BuildHeader1.
 */
using System;
using System.Web.UI;
using System.ComponentModel;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Evvilix.eShop.Web.Admin.HtmlBuilder;

namespace Evvilix.eShop.Web.Admin.Controls
{
	[DefaultProperty("ID"), ToolboxData("<{0}:WizardStepTitle runat=server></{0}:WizardStepTitle>")]
	public class WizardStepTitle : System.Web.UI.WebControls.WebControl
	{
		private string m_Text = "";
		private string m_Title = "";

		[Bindable(true), Category("Appearance"), DefaultValue("")]
		public string StepText
		{
			get
			{
				return m_Text;
			}
			set
			{
				m_Text = value;
			}
		}
		
		[Bindable(true), Category("Appearance"), DefaultValue("")]
		public string StepTitle
		{
			get
			{
				return m_Title;
			}
			set
			{
				m_Title = value;
			}
		}

		/// <summary>
		/// Both counters default to 0 and are written as plain numbers, with no check of one
		/// against the other.
		/// </summary>
		private int m_PageNumber;
		private int m_PageTotal;
		[Bindable(true), Category("Data"), DefaultValue("")]
		public int PageNumber
		{
			get
			{
				return m_PageNumber;
			}
			set
			{
				m_PageNumber = value;
			}
		}

		[Bindable(true), Category("Data"), DefaultValue("")]
		public int PageTotal
		{
			get
			{
				return m_PageTotal;
			}
			set
			{
				m_PageTotal = value;
			}
		}

		protected override void Render(HtmlTextWriter output)
		{
			// Build step title and page name info
			string sHtml = m_Text.Replace("@PageNumber", m_PageNumber.ToString());
			sHtml = sHtml.Replace("@PageTotal", m_PageTotal.ToString());
			// The title is added only after both replacements, so any placeholders inside
			// StepTitle stay as written. With StepText "Step @PageNumber of @PageTotal",
			// PageNumber 2, PageTotal 5 and StepTitle "Address", the heading is "Address - Step 2
			// of 5".
			sHtml = m_Title + " - " + sHtml;

			output.Write(HtmlContent.BuildHeader1(null, null, sHtml, null));
		}
	}
}
