/*
 * Renders a labelled URL field as an HTML definition list. An optional title and description come
 * first, then a text input holding Value and a button that calls the script function CheckUrl with
 * the input's id.
 */
using System.Web.UI;
using System.ComponentModel;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Evvilix.eShop.Web.Admin.HtmlBuilder;

namespace Evvilix.eShop.Web.Admin.Controls
{
	[DefaultProperty("ID"), ToolboxData("<{0}:TextInput runat=server></{0}:TextInput>")]
	public class UrlInput : System.Web.UI.WebControls.WebControl
	{
		private string m_CheckText = "Check Url";
		private string m_Desc = "";
		private string m_Title = "";
		private string m_Value = "";

		[Bindable(true), Category("WizardPage"), DefaultValue("")]
		public string CheckButtonText
		{
			get
			{
				return m_CheckText;
			}
			set
			{
				m_CheckText = value;
			}
		}

		[Bindable(true), Category("WizardPage"), DefaultValue("")]
		public string Title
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

		[Bindable(true), Category("WizardPage"), DefaultValue("")]
		public string Description
		{
			get
			{
				return m_Desc;
			}
			set
			{
				m_Desc = value;
			}
		}

		[Bindable(true), Category("WizardPage"), DefaultValue("")]
		public string Value
		{
			get
			{
				return m_Value;
			}
			set
			{
				m_Value = value;
			}
		}

		protected override void Render(HtmlTextWriter output)
		{
			string sHtml = "";
			// The title and description block appears when either string is non-empty; both must
			// be non-null here because their lengths are read.
			if ((m_Title.Length > 0) || (m_Desc.Length > 0))
			{
				// Build the title info
				sHtml = HtmlList.BuildDefTitle(m_Title);
				sHtml += HtmlList.BuildDefData(m_Desc);
			}

			// Build the url item
			string sInput = HtmlInput.BuildText (ID + "_Url", "TInputLrg", m_Value); 

			// Build the check url form element
			sInput += HtmlInput.BuildButton(ID + "_Check", "ButtonInput", m_CheckText, "javascript:CheckUrl ('" + ID + "_Url');");
			

			// Build the form item
			sHtml += HtmlList.BuildDefData(sInput);
			// Wrapping happens last, after all items are joined, so title, description and input
			// end up in one list. For ID "Home" the input is named "Home_Url" and the button runs
			// CheckUrl ('Home_Url').
			sHtml = HtmlList.BuildDefList(sHtml);
			output.Write(sHtml);
		}
	}
}
