using System;
using System.Collections;

using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Collection;
using Evvilix.eShop.Web.Admin.Controls;
using Evvilix.eShop.Web.Admin.DataClasses;
using Evvilix.eShop.Web.Base;

namespace Evvilix.eShop.Web.Admin
{
	/// <summary>
	/// Purpose: Input of a title and description, or of a url.
	///				 Set the default variables for Admin_Module data before calling this widget.
	/// </summary>
	public class Input_TitleDesc : System.Web.UI.UserControl
	  {
		// Constant strings for widget
		protected System.Web.UI.WebControls.Literal cntScript;
		protected Evvilix.eShop.Web.Admin.Controls.Information Information;
		private eShopConfiguration m_ThisConfig;
		private Module m_ThisModule;
		protected System.Web.UI.WebControls.PlaceHolder PlaceholderModule;
		protected System.Web.UI.WebControls.PlaceHolder PlaceholderUrl;
		protected Evvilix.eShop.Web.Admin.Controls.PreviewImage PreviewImage;
		protected Evvilix.eShop.Web.Admin.Controls.RadioSelect SelectModule;
		protected Evvilix.eShop.Web.Admin.Controls.RadioSelect SelectUrl;

		/// <summary>
		/// The same name prefixes the radio group, the title/description input and the URL input,
		/// and is passed to the toggle script.
		/// </summary>
		private string m_ControlName = "";
		private string m_CurrentDesc = "";
		private string m_CurrentTitle = "";
		private string m_CurrentType = "";
		private string m_CurrentUrl = "";
		private string m_ThisModuleName = "";

		public Input_TitleDesc()
		{
		}

		/// <summary>
		/// This is the name of the module configuration entry under /Config/Modules/Module
		/// </summary>
		public string AdminModule
		{
			get { return m_ThisModuleName; }
			set { m_ThisModuleName = value; }
		}

		/// <summary>
		/// This is the exact value of the current type (module or url) 
		/// that will be placed in the HREF radio button for url/module
		/// </summary>
		public string CurrentType
		{
			get { return m_CurrentType; }
			set { m_CurrentType = value; }
		}

		/// <summary>
		/// This is the exact value of the current title text 
		/// that will be placed in the title text box
		/// </summary>
		public string CurrentTitle
		{
			get { return m_CurrentTitle; }
			set { m_CurrentTitle = value; }
		}

		/// <summary>
		/// This is the exact value of the current description text 
		/// that will be placed in the description text box
		/// </summary>
		public string CurrentDesc
		{
			get { return m_CurrentDesc; }
			set { m_CurrentDesc = value; }
		}

		/// <summary>
		/// This is the exact value of the current url text 
		/// that will be placed in the HREF text box
		/// </summary>
		public string CurrentUrl
		{
			get { return m_CurrentUrl; }
			set { m_CurrentUrl = value; }
		}

		/// <summary>
		/// This is the name of the input text control name
		/// </summary>
		public string ControlName
		{
			get { return m_ControlName; }
			set { m_ControlName = value; }
		}

		private void InitializeData()
		{
			if (InitCurrentConfig()) InitCurrentModule();
		}

		private bool InitCurrentConfig()
		{
			m_ThisConfig = Domain.Configuration;
			if (m_ThisConfig != null) return true;
			else return false;
		}

		private bool InitCurrentModule()
		{
			// Uses AdminModule as the key; a null module means BuildPageContent adds no inputs.
			m_ThisModule = (Module)m_ThisConfig.Modules[m_ThisModuleName];
			if (m_ThisModule != null) return true;
			else return false;
		}

		private void BuildPage()
		{
			if (BuildPageInfoArea())
			  {
				BuildPageContent();
			}
		}

		/// <summary>
		/// Normally not removed as this will handle the information text area at the right side
		/// </summary>
		/// <returns></returns>
		private bool BuildPageInfoArea()
		{
			ArrayList infoText = new  ArrayList();
			if (m_ThisModule != null)
			  {
				string data = ConfigClassHelper.GetTextValue(m_ThisModule, "Page_Information1");
				if (data != null && data.Length > 0) infoText.Add(data);
				data = ConfigClassHelper.GetTextValue(m_ThisModule, "Page_Information2");
				if (data != null && data.Length > 0) infoText.Add(data);
				data = ConfigClassHelper.GetTextValue(m_ThisModule, "Page_Information3");
				if (data != null && data.Length > 0) infoText.Add(data);
				Information.InformationTexts = infoText;
			}
			return true;
		}

		/// <summary>
		/// Normally removed as this will handle putting controls on the content area of the wizard.
		/// </summary>
		/// <returns></returns>
		private bool BuildPageContent()
		{
			if (m_ThisModule != null)
			  {
				// Set up Preview Picture
				string data = ConfigClassHelper.GetImageFileName(m_ThisModule, "PreviewPicture");
				if (data != null && data.Length > 0) PreviewImage.ImagePath = data;
				data = ConfigClassHelper.GetTextValue(m_ThisModule, "PreviewTooltip");
				if (data != null && data.Length > 0) PreviewImage.ImageTooltip = data;

				// Choose to use Module or Url
				SelectModule.Name = m_ControlName + "_Type";
				SelectModule.cssClass = "PrimaryRadioBtn";
				data = ConfigClassHelper.GetTextValue(m_ThisModule, "SelectModuleText");
				if (data != null && data.Length > 0) SelectModule.Text = data;
				SelectModule.Value = "Module";
				SelectModule.onClick = "JavaScript:ToggleTDUType('" + m_ControlName + "');";

				SelectUrl.Name = m_ControlName + "_Type";
				SelectUrl.cssClass = "PrimaryRadioBtn";
				data = ConfigClassHelper.GetTextValue(m_ThisModule, "SelectUrlText");
				if (data != null && data.Length > 0) SelectUrl.Text = data;
				SelectUrl.Value = "Url";
				SelectUrl.onClick = "JavaScript:ToggleTDUType('" + m_ControlName + "');";

				// Any type other than "url", in any case, including empty, selects Module.
				if (m_CurrentType.ToLower() == "url")
				  {
					SelectUrl.IsChecked = true;
				}
				else
				  {
					SelectModule.IsChecked = true;
				}

				// Prepare the Title and Desc Input area
				TitleDescInput ti = new TitleDescInput();
				data = ConfigClassHelper.GetTextValue(m_ThisModule, "TitleText");
				if (data != null && data.Length > 0) ti.TitleText = data;
				data = ConfigClassHelper.GetTextValue(m_ThisModule, "TitleDesc");
				if (data != null && data.Length > 0) ti.TitleDesc = data;
				data = ConfigClassHelper.GetTextValue(m_ThisModule, "DescText");
				if (data != null && data.Length > 0) ti.DescText = data;
				data = ConfigClassHelper.GetTextValue(m_ThisModule, "DescDesc");
				if (data != null && data.Length > 0) ti.DescDesc = data;

				// The title/description input and the URL input get the same ID; only one is shown
				// at a time through the toggle script.
				ti.ID = m_ControlName;
				ti.TitleValue = m_CurrentTitle;
				ti.DescValue = m_CurrentDesc;

				PlaceholderModule.Controls.Clear();
				PlaceholderModule.Controls.Add(ti);

				// Prepare the URL Input area
				UrlInput ui = new UrlInput();
				data = ConfigClassHelper.GetTextValue(m_ThisModule, "UrlText");
				if (data != null && data.Length > 0) ui.Title = data;
				data = ConfigClassHelper.GetTextValue(m_ThisModule, "UrlDesc");
				if (data != null && data.Length > 0) ui.Description = data;

				// Fixed label, not read from the module configuration like the other texts.
				ui.CheckButtonText = "View URL";
				ui.ID = m_ControlName;
				ui.Value = m_CurrentUrl;

				PlaceholderUrl.Controls.Clear();
				PlaceholderUrl.Controls.Add(ui);

				// Runs the toggle once on load so only the area for the checked radio button is
				// visible at first.
				cntScript.Text = "<script language=\"JavaScript\">ToggleTDUType('" + m_ControlName + "');</script>";
			}
			return true;
		}

		protected void Page_Load(object sender, System.EventArgs e)
		{
			InitializeData();
			BuildPage();
		}

		#region Web Form Designer generated code
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}

		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		}
		#endregion
	}
}
