using System;
using System.Collections;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.Hosting;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Collection;
using Evvilix.eShop.Web.Admin.Controls;
using Evvilix.eShop.Web.Admin.DataClasses;
using Evvilix.eShop.Web.Base;
using Module = Evvilix.eShop.Lib.Configuration.Module;

namespace Evvilix.eShop.Web.Admin
{
	/// <summary>
	/// Widget : Input_Text
	/// Description : Basic input of one text value.
	///				 Set the default variables for Admin_Module data before calling this widget.
	/// </summary>
	public class Input_Text : System.Web.UI.UserControl
	  {
		// Constant strings for widget
		private eShopConfiguration m_ThisConfig;
		/// <summary>
		/// Looked up by AdminModule, which must be set before Page_Load runs or the lookup uses an
		/// empty name.
		/// </summary>
		private Module m_ThisModule;
		protected Evvilix.eShop.Web.Admin.Controls.Information Information;
		protected Evvilix.eShop.Web.Admin.Controls.PreviewImage PreviewImage;
		protected System.Web.UI.WebControls.PlaceHolder PageContent;

		/// <summary>
		/// These default to empty strings, so the text box and its ID are empty unless the host
		/// sets them.
		/// </summary>
		private string m_ControlName = "";
		private string m_CurrentValue = "";
		private string m_ThisModuleName = "";

		public Input_Text()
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
		/// This is the exact value of the current text 
		/// that will be placed in the text box
		/// </summary>
		public string CurrentValue
		{
			get { return m_CurrentValue; }
			set { m_CurrentValue = value; }
		}

		/// <summary>
		/// This is the name of the input text control name
		/// </summary>
		public string ControlName
		{
			get { return m_ControlName; }
			set { m_ControlName = value; }
		}

		
		/// <summary>
		/// The module is looked up only when a configuration is present; without either, the page
		/// builds with no information texts and no input.
		/// </summary>
		private void InitializeData()
		{
			if (InitCurrentConfig()) InitCurrentModule();
		}

		/// <summary>
		///  Normally not removed as this will handle 
		///		the configuration and access of the ini file contents
		/// </summary>
		/// <returns></returns>
		private bool InitCurrentConfig()
		{
			m_ThisConfig = Domain.Configuration;
			if (m_ThisConfig != null) return true;
			else return false;
		}

		/// <summary>
		///  Normally not removed as this will handle 
		///		the configuration and access of the ini file contents
		///	 Retrieves the needed Module data information from /config ini file
		///	 Such as labels and files to include, etc.
		/// </summary>
		/// <returns></returns>
		private bool InitCurrentModule()
		{
			// The key comes from the AdminModule property; an unknown name leaves the module null
			// and the content area empty.
			m_ThisModule = (Module)m_ThisConfig.Modules[m_ThisModuleName];
			if (m_ThisModule != null) return true;
			else return false;
		}
		/// <summary>
		/// Normally not removed as this will handle the builing process 
		///		of this webpage.
		///	General design is to use the config ini data as your display value
		///	and/or label contents instead of hardcoded values. 
		///	Therefore the display for each customer will be different.
		///	Widgets were spearated for nice re-usability of the wizard to be displayed 
		///		differently depending on how the program is reused
		/// </summary>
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
			ArrayList infoText = new ArrayList();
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
		/// Normally removed as this will handle putting controls on 
		///		the content area of the wizard.
		/// Widgets were spearated for nice re-usability of the wizard to be displayed 
		///		differently depending on how the program is reused
		/// </summary>
		/// <returns></returns>
		private bool BuildPageContent()
		{
			// Without a module nothing is added to PageContent, not even an empty text input.
			if (m_ThisModule != null)
			{
				// Set up Preview Picture
				string data = ConfigClassHelper.GetImageFileName(m_ThisModule, "PreviewPicture");
				// Preview image and tooltip are set only for non-empty entries, so the control
				// keeps its own defaults otherwise.
				if (data != null && data.Length > 0) PreviewImage.ImagePath = data;
				data = ConfigClassHelper.GetTextValue(m_ThisModule, "PreviewTooltip");
				if (data != null && data.Length > 0) PreviewImage.ImageTooltip = data;

				// Set up Title and Desc Input area				
				TextInput ti = new TextInput();
				data = ConfigClassHelper.GetTextValue(m_ThisModule, "InputText");
				// Title and description labels come from the module configuration, so each setup
				// can word the field differently.
				if (data != null && data.Length > 0) ti.Title = data;
				data = ConfigClassHelper.GetTextValue(m_ThisModule, "InputDesc");
				if (data != null && data.Length > 0) ti.Description = data;
				ti.Value = m_CurrentValue;
				// The posted field is named after ControlName, so the reading side must use the
				// same name.
				ti.ID = m_ControlName;

				// Cleared first so a repeated build cannot leave two inputs with the same ID.
				PageContent.Controls.Clear();
				PageContent.Controls.Add(ti);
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
