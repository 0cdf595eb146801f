/*
 * Runs a multi-step wizard that builds a new first page from module templates. On each request
 * Page_Load checks the logged-on user and loads the web configuration, the "Default" site, the
 * wizard module and the wizard's layout data. It then reads the posted step number, action and
 * that step's fields, verifies step 5, stores the layout data back in session, and either moves
 * between steps or redirects. Choices survive between steps only through the
 * "WebConfig_FPLayoutData" session entry. On Finish at step 5 it clones content, info and frame
 * modules from the "FirstPageModules" template configuration into the "SavedModules" configuration
 * and saves it.
 */
namespace Evvilix.eShop.Web.Admin
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Data.SqlClient;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;

	using Evvilix.eShop.Lib;
	using Evvilix.eShop.Lib.Configuration;
	using Evvilix.Sys.Lib;
	using Evvilix.Sys.Lib.Collection;
	using Evvilix.eShop.Web.Admin.HtmlBuilder;
	using Evvilix.eShop.Web.Admin.DataClasses;
	using Evvilix.eShop.Web.Base;

	/// <summary>
	/// Summary description for FPContentWizard.
	/// </summary>
	public class FPContentWizard : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.PlaceHolder PageContent;
		protected Evvilix.eShop.Web.Admin.Controls.PageTitle PageTitle;
		protected Evvilix.eShop.Web.Admin.Controls.Information StepDescription;
		protected Evvilix.eShop.Web.Admin.Controls.PageNavWizard WizardNavigate;

		/// <summary>
		/// Key passed to ConfigObjectOperations.LoadConfiguration when no configuration is cached
		/// yet in the "WebConfig_Config" session entry.
		/// </summary>
		const string c_CurrentConfig = "WebConfig";
		const string c_CurrentModule = "Config_FPContentWizard";
		const string c_CurrentSite = "Default";

		/// <summary>
		/// "SavedModules" receives the generated modules and is saved on Finish; "FirstPageModules"
		/// supplies the templates they are cloned from.
		/// </summary>
		const string c_ModuleConfig = "SavedModules";
		const string c_TemplateConfig = "FirstPageModules";

		string m_PageAction = "";		
		string m_PageModule = "";		

		/// <summary>
		/// Picks the builder used for step 2; nothing in this class changes it, so
		/// BuildPageContent_2 always takes the text branch.
		/// </summary>
		string m_WizardContentType = "cnt_text";

		/// <summary>
		/// Current wizard step, read from the posted "Page_Number" field and defaulting to 1; Back
		/// and Next change it by one only after that step's data has been collected.
		/// </summary>
		int m_PageNumber;

		eShopConfiguration m_CurrentConfig;
		FirstpageLayoutData m_CurrentData;

		Module m_CurrentModule;
		Site m_CurrentSite;

		/// <summary>
		/// Both configurations are loaded lazily by LoadTemplateConfig and then reused for the rest
		/// of the request.
		/// </summary>
		eShopConfiguration m_templateConfig;
		eShopConfiguration m_moduleConfig;

		private void InitializeData()
		{
			// Each init step runs only if the previous one returned true, so a missing
			// configuration leaves the site, module and data unset.
			bool okSoFar = true;

			if (okSoFar == true) {okSoFar = InitCurrentConfig();}
			if (okSoFar == true) {okSoFar = InitCurrentSite();}
			if (okSoFar == true) {okSoFar = InitCurrentModule();}
			if (okSoFar == true) {okSoFar = InitCurrentData();}
		}

		private bool InitCurrentConfig()
		{
			// The session cache is tried first; storage is read only when nothing is cached, and a
			// successful load is cached for later requests.
			m_CurrentConfig = (eShopConfiguration)Session["WebConfig_Config"];

			if (m_CurrentConfig == null)
			{
				m_CurrentConfig = (eShopConfiguration) ConfigObjectOperations.LoadConfiguration(c_CurrentConfig);
			}

			if (m_CurrentConfig != null)
			{
				Session["WebConfig_Config"] = m_CurrentConfig;
				return true;
			}

			return false;
		}

		private bool InitCurrentSite()
		{
			m_CurrentSite = (Site)(m_CurrentConfig.Sites)[c_CurrentSite];

			if (m_CurrentSite != null)
			{
				return true;
			}

			return false;
		}

		private bool InitCurrentModule()
		{
			m_CurrentModule = (Module)(m_CurrentConfig.Modules)[c_CurrentModule];

			if (m_CurrentModule != null)
			{
				return true;
			}

			return false;
		}

		private bool InitCurrentData()
		{
			// A fresh FirstpageLayoutData starts the wizard when the session has none;
			// UpdatePageData writes it back to session.
			m_CurrentData = (FirstpageLayoutData)Session["WebConfig_FPLayoutData"];

			if (m_CurrentData == null)
			{
				m_CurrentData = new FirstpageLayoutData();
			}
			return true;
		}

		private void CollectData()
		{
			bool okSoFar = true;

			if (okSoFar == true) {okSoFar = CollectQString();}
			if (okSoFar == true) {okSoFar = CollectNavigation();}
			if (okSoFar == true) {okSoFar = CollectPageData();}
		}

		private bool CollectQString()
		{
			m_PageModule = "";

			// Request.Params also covers form, cookie and server variables, not just the query
			// string; the value is passed on in the Finish redirect.
			string value = Request.Params.Get("module");
			if (value != null)
			{
				m_PageModule = value;
			}

			return true;
		}

		private bool CollectNavigation()
		{
			m_PageNumber = 1;

			// When a field is posted more than once, only its first value is used; Convert.ToInt32
			// throws a FormatException on non-numeric text.
			string[] values = Request.Form.GetValues("Page_Number");
			if (values != null)
			{
				m_PageNumber = Convert.ToInt32(values[0]);
			}

			m_PageAction = "";

			values = Request.Form.GetValues("Page_Action");
			if (values != null)
			{
				m_PageAction = values[0];
			}

			return true;
		}

		/// <summary>
		/// Reads the fields of the step that was just submitted; step 1 has none and returns false,
		/// which is the last step of CollectData anyway.
		/// </summary>
		private bool CollectPageData()
		{
			switch (m_PageNumber)
			{
				case 2:
					return CollectPageData_2();

				case 3:
					return CollectPageData_3();

				case 4:
					return CollectPageData_4();

				case 5:
					return CollectPageData_5();

				default:
					return false;
			}

		}

		private bool CollectPageData_2()
		{
			// Only "new" or "copy" (in any case) change WizardAction, and any other value keeps
			// the earlier choice; a copy source is stored only when it is non-empty.
			string[] values = Request.Form.GetValues("Pg2_SelectedAction");

			if (values != null)
			{
				if (values[0].ToLower() == "new")
				{
					m_CurrentData.WizardAction = "new";
				}
				else if (values[0].ToLower() == "copy")
				{
					m_CurrentData.WizardAction = "copy";

					values = Request.Form.GetValues("Pg2_CopyElement");
					if (values != null && values[0].Length > 0)
					{
						m_CurrentData.CopyActionModule = values[0];
					}
				}
			}

			return true;
		}

		private bool CollectPageData_3()
		{
			// A missing or empty field keeps the value chosen on an earlier visit, as on steps 4
			// and 5.
			string[] values = Request.Form.GetValues("Pg3_ContentLayout" );
			if (values != null && values[0].Length > 0)
			{
				m_CurrentData.SelectedContentLayout = values[0];
			}

			return true;
		}

		private bool CollectPageData_4()
		{
			string[] values = Request.Form.GetValues("Pg4_InfoLayout" );
			if (values != null && values[0].Length > 0)
			{
				m_CurrentData.SelectedInfoLayout = values[0];
			}

			return true;
		}

		private bool CollectPageData_5()
		{
			string[] values = Request.Form.GetValues("Pg5_Name" );
			if (values != null && values[0].Length > 0)
			{
				m_CurrentData.FirstPageName = values[0];
			}

			return true;
		}

		private void VerifyData()
		{
			if (VerifyPageData() == true)
			{
				VerifyFinalData();
			}
		}

		private bool VerifyPageData()
		{
			// Only step 5 has checks; every other step passes.
			if (m_PageNumber == 5)
			{
				return VerifyPageData_5();
			}

			return true;
		}

		private bool VerifyFinalData()
		{
			return true;
		}

		private bool VerifyPageData_5()
		{
			// A failed check clears m_PageAction, so ProcessData neither saves modules nor
			// navigates and the user stays on step 5.
			bool okSoFar = true;

			if (okSoFar == true) {okSoFar = VerifyPageData_5NameLength();}
			if (okSoFar == true) {okSoFar = VerifyPageData_5NameExist();}

			if (okSoFar == false)
			{
				m_PageAction = "";
			}

			return okSoFar;
		}

		private bool VerifyPageData_5NameLength()
		{
			if (m_CurrentData.FirstPageName.Length > 0)
			{
				return true;
			}
			return false;
		}

		private bool VerifyPageData_5NameExist()
		{
			// Loads both configurations, then rejects the name if the saved modules already
			// contain a module with that name; it also returns false when either configuration
			// cannot be loaded.
			Module module = null;

			if (LoadTemplateConfig() == true)
			{
				if (m_moduleConfig != null)
				{
					module = (Module)m_moduleConfig.Modules[m_CurrentData.FirstPageName];
				}
				else
				{
					return false;
				}

				if (module != null)
				{
					return false;
				}

				return true;
			}

			return false;
		}

		private void ProcessData()
		{
			// Data goes to session first so that Back and Next keep the entries; a false result
			// from UpdateConfigData skips navigation, so the user stays on step 5 instead of being
			// redirected.
			bool okSoFar = true;

			if (okSoFar == true) {okSoFar = UpdatePageData();}
			if (okSoFar == true) {okSoFar = UpdateConfigData();}
			if (okSoFar == true) {okSoFar = PageNavigate();}
		}

		private bool UpdatePageData()
		{
			Session["WebConfig_FPLayoutData"] = m_CurrentData;
			return true;
		}

		private bool UpdateConfigData()
		{
			bool okSoFar = true;

			// Order matters: AddFirstPageModule reads the Module_Content and Module_Information
			// values that the two earlier calls set, and nothing is saved unless all three modules
			// were added.
			if (m_PageNumber == 5 && m_PageAction == "Finish")
			{
				if (okSoFar == true) {okSoFar = AddContentModule();}
				if (okSoFar == true) {okSoFar = AddInfoModule();}
				if (okSoFar == true) {okSoFar = AddFirstPageModule();}
				if (okSoFar == true) {okSoFar = UpdateConfiguration();}
			}
			return okSoFar;
		}

		private bool AddContentModule()
		{
			if (LoadTemplateConfig() == false)
			{
				return false;
			}

			Module templateModule = null;
			Module newModule = null;
			Text moduleData;

			// The template key is "FP" plus the chosen layout. For layout "X" and name "Home",
			// clone "FPX" becomes "Home_Content" in group "FirstPageContent"; if no such template
			// exists the method returns false.
			templateModule = (Module)m_templateConfig.Modules["FP"+m_CurrentData.SelectedContentLayout];
			if (templateModule != null)
			{
				newModule = templateModule.Clone();
			}

			if (newModule != null)
			{
				if (newModule != null)
				{
					newModule.Name = m_CurrentData.FirstPageName + "_Content";
					newModule.ModuleGroup = "FirstPageContent";
				}

				// Records the chosen layout in the clone's "ContentAreaType" text when the
				// template has that text.
				moduleData = (Text)newModule.Texts["ContentAreaType"];
				if (moduleData != null)
				{
					moduleData.TextValues.DefaultText = m_CurrentData.SelectedContentLayout;
				}

				m_moduleConfig.Modules.Add(newModule);
				m_CurrentData.Module_Content = newModule.Name;

				return true;
			}

			return false;
		}

		private bool AddInfoModule()
		{
			if (LoadTemplateConfig() == false)
			{
				return false;
			}

			Module templateModule = null;
			Module newModule = null;
			Text moduleData;

			// "Info0" means no info area: no module is added, Module_Information keeps its
			// previous value, and AddFirstPageModule then picks the main-only frame.
			if (m_CurrentData.SelectedInfoLayout == "Info0")
			{
				return true;
			}

			templateModule = (Module)m_templateConfig.Modules["FP"+m_CurrentData.SelectedInfoLayout];
			if (templateModule != null)
			{
				newModule = templateModule.Clone();
			}

			if (newModule != null)
			{
				if (newModule != null)
				{
					newModule.Name = m_CurrentData.FirstPageName + "_Info";
					newModule.ModuleGroup = "FirstPageContent";
				}

				moduleData = (Text)newModule.Texts["InfoAreaType"];
				if (moduleData != null)
				{
					moduleData.TextValues.DefaultText = m_CurrentData.SelectedInfoLayout;
				}

				m_moduleConfig.Modules.Add(newModule);
				m_CurrentData.Module_Information = newModule.Name;

				return true;
			}

			return false;
		}

		private bool AddFirstPageModule()
		{
			if (LoadTemplateConfig() == false)
			{
				return false;
			}

			Module templateModule = null;
			Module newModule = null;
			Text moduleData;

			// The frame template depends on whether an info area was chosen; the clone takes the
			// page name itself, e.g. "Home".
			if (m_CurrentData.SelectedInfoLayout == "Info0")
			{
				templateModule = (Module)m_templateConfig.Modules["FPFrameMainOnly"];
			}
			else
			{
				templateModule = (Module)m_templateConfig.Modules["FPFrameMainInfo"];
			}

			if (templateModule != null)
			{
				newModule = templateModule.Clone();
			}

			if (newModule != null)
			{
				if (newModule != null)
				{
					newModule.Name = m_CurrentData.FirstPageName;
					newModule.ModuleGroup = "FirstPage";
				}

				// Links the frame to the generated modules by name through its "Content_Module"
				// and "Info_Module" texts.
				moduleData = (Text)newModule.Texts["Content_Module"];
				if (moduleData != null)
				{
					moduleData.TextValues.DefaultText = m_CurrentData.Module_Content;
				}

				moduleData = (Text)newModule.Texts["Info_Module"];
				if (moduleData != null)
				{
					moduleData.TextValues.DefaultText = m_CurrentData.Module_Information;
				}

				m_moduleConfig.Modules.Add(newModule);

				return true;
			}

			return false;
		}

		private bool UpdateConfiguration()
		{
			try
			{
				// Any exception from saving becomes false, which stops ProcessData before the
				// Finish redirect.
				ConfigObjectOperations.SaveConfiguration(c_ModuleConfig, m_moduleConfig);
			}
			catch
			{
				return false;
			}
			return true;
		}

		private bool PageNavigate()
		{
			// Back and Next only change the step number used to build this response. Finish and
			// Cancel drop the session data and end the response through the redirect (the true
			// argument), so nothing after them runs. An empty action leaves the step unchanged.
			switch (m_PageAction)
			{
				case "Back":
					m_PageNumber--;
					break;

				case "Next":
					m_PageNumber++;
					break;

				case "Finish":
					Session["WebConfig_FPLayoutData"] = null ;
					Response.Redirect("FirstPageContent.aspx?Module=" + m_PageModule, true);
					break;

				case "Cancel":
					Session["WebConfig_FPLayoutData"] = null ;
					Response.Redirect("FirstPage.aspx", true);
					break;
			}

			return true;
		}

		private void BuildPage()
		{
			bool okSoFar = true;

			if (okSoFar == true) {okSoFar = BuildPageFrame();}
			if (okSoFar == true) {okSoFar = BuildPageContent();}
		}

		private bool BuildPageFrame()
		{
			PageTitle.Title = ConfigClassHelper.GetTextValue(m_CurrentModule, "Wiz_Title");

			ArrayList itemList = new ArrayList();
			itemList.Add(new GenericData(ConfigClassHelper.GetTextValue(m_CurrentModule, "Pg1_Title"),1));
			itemList.Add(new GenericData(ConfigClassHelper.GetTextValue(m_CurrentModule, "Pg2_Title"),2));

			return true;
		}

		private bool BuildPageContent()
		{
			// Only steps 1 and 2 have builders; any other step produces no content and returns
			// false.
			switch (m_PageNumber)
			{
				case 1:
					return BuildPageContent_1();

				case 2:
					return BuildPageContent_2();
			}
			return false;
		}

		private bool BuildPageContent_1()
		{
			return true;
		}

		private bool BuildPageContent_2()
		{
			PageContent.Controls.Clear();

			string contentType = m_WizardContentType;

			switch (contentType)
			{
				case "cnt_text":
					return BuildPageContent_2Text();
			}

			return false;
		}

		private bool BuildPageContent_2Text()
		{
			return true;
		}

		private bool BuildPageContent_2Image()
		{
			return true;
		}

		private bool BuildPageContent_2ImageDesc()
		{
			return true;
		}

		private bool LoadTemplateConfig()
		{
			// Each configuration is loaded at most once per request even though the name check and
			// all three Add methods call this; returns true only when both are available.
			if (m_templateConfig == null)
			{
				m_templateConfig = (eShopConfiguration) ConfigObjectOperations.LoadConfiguration(c_TemplateConfig);
			}

			if (m_moduleConfig == null)
			{
				m_moduleConfig = (eShopConfiguration) ConfigObjectOperations.LoadConfiguration(c_ModuleConfig);
			}

			if (m_templateConfig != null && m_moduleConfig != null)
			{
				return true;
			}

			return false;
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			BuildHtmlElement.ValidateLoggedOnUser();

			// Order matters: collection needs the session data from initialisation, verification
			// may cancel the action before ProcessData acts on it, and BuildPage uses the step
			// number after navigation.
			InitializeData();
			CollectData();
			VerifyData();
			ProcessData();
			BuildPage();
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
