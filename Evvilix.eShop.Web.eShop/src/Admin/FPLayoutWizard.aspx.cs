/*
 * Runs the admin wizard that creates a first page layout, showing each step as a user control.
 * Every request checks the logged-on user, takes the configuration from Domain.Configuration and
 * the "Admin_FPLayoutWizard" module, and keeps the collected choices in the "Admin_FPLayoutData"
 * session entry. The step is identified by an ID posted as "page_actiondata". PageNavigate moves
 * that ID for Back, Next or Clear and resolves it through the module's "WizardPages" menu to
 * another module, whose implementation file is loaded as the step's control. On Finish with a
 * unique name it clones content, info and frame modules into the configuration and redirects to
 * the new page.
 */
namespace Evvilix.eShop.Web.Admin
{
	using System;
	using System.ComponentModel;
	using System.Configuration;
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

	using Menu = Evvilix.eShop.Lib.Configuration.Menu;
	using MenuItem = Evvilix.eShop.Lib.Configuration.MenuItem;

	/// <summary>
	/// Summary description for FPLayoutWizard.
	/// </summary>
	public class FPLayoutWizard : System.Web.UI.Page
	{
		const string c_AdminData = "Admin_FPLayoutData";
		const string c_AdminModule = "Admin_FPLayoutWizard";

		
		/// <summary>
		/// Path of the user control for the step being shown; it stays empty when no step could be
		/// resolved, and then BuildPageContent adds nothing.
		/// </summary>
		string m_CurrentPage = "";
		/// <summary>
		/// Menu item ID of the current step, taken from "page_actiondata" and defaulting to 1.
		/// </summary>
		int m_PageID;
		string m_PageAction = "";		
		string m_PageActionData = "";		

		string m_WebPageTitle = "";

		eShopConfiguration m_ThisConfig;
		FirstpageLayoutData m_ThisData;

		Module m_ThisModule;

		protected System.Web.UI.HtmlControls.HtmlForm PageNav;
		protected Evvilix.eShop.Web.Admin.Controls.WizardStepTitle WizardStepTitle;
		protected Evvilix.eShop.Web.Admin.Controls.ProgressTable ProgressTable;
		protected System.Web.UI.WebControls.PlaceHolder PageContent;
		protected Evvilix.eShop.Web.Admin.Controls.PageNavWizard PageNavWizard;

		/// <summary>
		/// Empty unless the wizard module has a non-empty "WebPage_Title" text.
		/// </summary>
		public string WebPageTitle
		{
			get {return m_WebPageTitle;}
		}

		private void InitializeData()
		{
			bool okSoFar = true;

			if (okSoFar == true) {okSoFar = InitCurrentConfig();}
			if (okSoFar == true) {okSoFar = InitCurrentModule();}
			if (okSoFar == true) {okSoFar = InitCurrentData();}
		}

		private bool InitCurrentConfig()
		{
			m_ThisConfig = Domain.Configuration;

			if (m_ThisConfig != null)
			{
				return true;
			}
			return false;
		}

		private bool InitCurrentModule()
		{
			m_ThisModule = (Module)m_ThisConfig.Modules[c_AdminModule];

			if (m_ThisModule != null)
			{
				string text = ConfigClassHelper.GetTextValue(m_ThisModule, "WebPage_Title");
				if (text != null && text.Length > 0)
				{
					m_WebPageTitle = text;
				}

				return true;
			}
			return false;
		}

		private bool InitCurrentData()
		{
			m_ThisData = (FirstpageLayoutData)Session[c_AdminData];

			// Starting without session data forces the "Clear" action, which resets the wizard to
			// step 1 unless the request carries its own non-empty page_action.
			if (m_ThisData == null)
			{
				m_PageAction = "Clear";
				m_ThisData = new FirstpageLayoutData();
				Session[c_AdminData] = m_ThisData;
			}
			return true;
		}

		private void CollectData()
		{
			if (CollectNavigation() == true) {CollectPageData();}
		}

		private bool CollectNavigation()
		{
			// Empty values are ignored so that the defaults set earlier survive. Example: with no
			// page_actiondata the ID becomes "1" and m_PageID is 1; Convert.ToInt32 throws a
			// FormatException on non-numeric text.
			string value = Request.Params.Get("page_action");
			if (value != null && value.Length > 0)
			{
				m_PageAction = value;
			}

			value = Request.Params.Get("page_actiondata");
			if (value != null && value.Length > 0)
			{
				m_PageActionData = value;
			}

			if (m_PageActionData.Length == 0)
			{
				m_PageActionData = "1";
			}

			m_PageID = Convert.ToInt32(m_PageActionData);

			return true;
		}

		private bool CollectPageData()
		{
			// Every step's fields are read on every request, because only the fields actually
			// present change the data; the session entry is then rewritten.
			string value = Request.Params.Get("Layout_SelectedAction");

			if (value != null && value.Length > 0)
			{
				if (value.ToLower() == "new")
				{
					m_ThisData.WizardAction = "new";
				}
				else if (value.ToLower() == "copy")
				{
					m_ThisData.WizardAction = "copy";

					value = Request.Params.Get("Layout_CopyFirstPage");
					if (value != null && value.Length > 0)
					{
						m_ThisData.CopyActionModule = value;
					}
				}
			}

			value = Request.Params.Get("Layout_MainFrame");
			if (value != null && value.Length > 0)
			{
				m_ThisData.SelectedInfoLayout = value;
			}

			value = Request.Params.Get("Layout_ContentFrame");
			if (value != null && value.Length > 0)
			{
				m_ThisData.SelectedContentLayout = value;
			}

			value = Request.Params.Get("Layout_Name_Value");
			if (value != null && value.Length > 0)
			{
				m_ThisData.FirstPageName = value;
			}

			Session[c_AdminData] = m_ThisData;

			return true;
		}

		private void VerifyData()
		{
			// A failed final check clears the action, so ProcessData neither adds modules nor
			// redirects, and the same step is shown again.
			if (m_PageAction == "Finish")
			{
				if (VerifyFinalData() == false)
				{
					m_PageAction = "";
				}
			}
		}

		private bool VerifyFinalData()
		{
			/* Make sure Name is unique */

			if (m_ThisData.FirstPageName.Length == 0)
			{
				return false;
			}

			Module module=null;

			if (m_ThisConfig != null)
			{
				module = (Module)m_ThisConfig.Modules[m_ThisData.FirstPageName];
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

		private void ProcessData()
		{
			bool okSoFar = true;


			// Modules are added only on Finish, and navigation runs only if that succeeded or no
			// Finish was requested.
			if (m_PageAction == "Finish")
			{
				if (okSoFar == true) {okSoFar = UpdateConfigData();}
			}

			if (okSoFar == true) {okSoFar = PageNavigate();}
		}

		private bool UpdateConfigData()
		{
			bool okSoFar = true;

			// The content and info modules must be added before the frame, because the frame reads
			// their generated names.
			if (okSoFar == true) {okSoFar = AddContentModule();}
			if (okSoFar == true) {okSoFar = AddInfoModule();}
			if (okSoFar == true) {okSoFar = AddFirstPageModule();}
			if (okSoFar == true) {okSoFar = UpdateConfiguration();}

			return okSoFar;
		}

		private bool AddContentModule()
		{
			Module templateModule = null;
			Module newModule = null;
			Text moduleData;

			// For layout "X" and name "Home", template "FPX" is cloned as "Home_Content" in group
			// "FirstPageContent" and added to m_ThisConfig; a missing template returns false and
			// stops the Finish.
			templateModule = (Module)m_ThisConfig.Modules["FP"+m_ThisData.SelectedContentLayout];
			if (templateModule != null)
			{
				newModule = templateModule.Clone();
			}

			if (newModule != null)
			{
				if (newModule != null)
				{
					newModule.Name = m_ThisData.FirstPageName + "_Content";
					newModule.ModuleGroup = "FirstPageContent";
				}

				moduleData = (Text)newModule.Texts["ContentAreaType"];
				if (moduleData != null)
				{
					moduleData.TextValues.DefaultText = m_ThisData.SelectedContentLayout;
				}

				m_ThisConfig.Modules.Add(newModule);
				m_ThisData.Module_Content = newModule.Name;

				return true;
			}

			return false;
		}

		private bool AddInfoModule()
		{
			Module templateModule = null;
			Module newModule = null;
			Text moduleData;

			// "Info0" means no info area: nothing is added, and Module_Information keeps whatever
			// it held.
			if (m_ThisData.SelectedInfoLayout == "Info0")
			{
				return true;
			}

			templateModule = (Module)m_ThisConfig.Modules["FP"+m_ThisData.SelectedInfoLayout];
			if (templateModule != null)
			{
				newModule = templateModule.Clone();
			}

			if (newModule != null)
			{
				if (newModule != null)
				{
					newModule.Name = m_ThisData.FirstPageName + "_Info";
					newModule.ModuleGroup = "FirstPageContent";
				}

				moduleData = (Text)newModule.Texts["InfoAreaType"];
				if (moduleData != null)
				{
					moduleData.TextValues.DefaultText = m_ThisData.SelectedInfoLayout;
				}

				m_ThisConfig.Modules.Add(newModule);
				m_ThisData.Module_Information = newModule.Name;

				return true;
			}

			return false;
		}

		private bool AddFirstPageModule()
		{
			Module templateModule = null;
			Module newModule = null;
			Text moduleData;

			if (m_ThisData.SelectedInfoLayout == "Info0")
			{
				templateModule = (Module)m_ThisConfig.Modules["FPFrameMainOnly"];
			}
			else
			{
				templateModule = (Module)m_ThisConfig.Modules["FPFrameMainInfo"];
			}

			// A copy starts from the first page chosen on the action step instead of the frame template.
			if (m_ThisData.WizardAction == "copy")
			{
				templateModule = (Module)m_ThisConfig.Modules[m_ThisData.CopyActionModule];
			}

			// If the copy source named on the action step does not exist, nothing is cloned and
			// the method returns false.
			if (templateModule != null)
			{
				newModule = templateModule.Clone();
			}

			if (newModule != null)
			{
				if (newModule != null)
				{
					newModule.Name = m_ThisData.FirstPageName;
					newModule.ModuleGroup = "FirstPage";
				}

				moduleData = (Text)newModule.Texts["Content_Module"];
				if (moduleData != null)
				{
					moduleData.TextValues.DefaultText = m_ThisData.Module_Content;
				}

				moduleData = (Text)newModule.Texts["Info_Module"];
				if (moduleData != null)
				{
					moduleData.TextValues.DefaultText = m_ThisData.Module_Information;
				}

				m_ThisConfig.Modules.Add(newModule);

				return true;
			}

			return false;
		}

		private bool UpdateConfiguration()
		{
			// Writes nothing and always reports success.
			return true;
		}

		private bool PageNavigate()
		{
			Menu menu = null;
			MenuItem item = null;
			Module module = null;

			string modName = "";
			m_CurrentPage = "";

			// Unknown actions return before the step is resolved, leaving m_CurrentPage empty.
			// Finish and Cancel drop the session data and end the response through the redirect;
			// Finish passes the new page's name.
			switch (m_PageAction)
			{
				case "":
					break;
				case "Clear":
					break;
				case "Back":
					break;
				case "Next":
					break;
				case "Finish":
					Session[c_AdminData] = null;
					Response.Redirect("FirstPageContent.aspx?Module=" + m_ThisData.FirstPageName, true);
					return true;
				case "Cancel":
					Session[c_AdminData] = null;
					Response.Redirect("FirstPage.aspx", true);
					return true;
				default:
					return true;
			}

			// Example: on step 2, "Next" gives ID 3; the "WizardPages" item with ID 3 names a
			// module in its link URL, and that module's implementation file becomes the control
			// path. If any link in this chain is missing, m_CurrentPage stays empty.
			menu = (Menu)m_ThisModule.Menus["WizardPages"];

			if (m_PageAction == "Clear")
			{
				m_PageID = 1;
			}
			if (m_PageAction == "Back")
			{
				m_PageID--;
			}
			if (m_PageAction == "Next")
			{
				m_PageID++;
			}

			if (menu != null)
			{
				item = menu.GetMenuItem(m_PageID);
			}

			if (item != null)
			{
				modName = item.Link.Url;
			}

			if (modName != null && modName.Length > 0)
			{
				module = (Module)m_ThisConfig.Modules[modName];
			}

			if (module != null)
			{
				m_CurrentPage = module.Implementations.GetImplementation(null, null).FileName;
			}

			if (m_CurrentPage == null)
			{
				m_CurrentPage = "";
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
			Menu menu = null;
			MenuItem rootItem = null;

			int pageTotal = 0;
			int pageNumber = 0;
			string pageTitle="";

			menu = (Menu)m_ThisModule.Menus["WizardPages"];

			if (menu != null)
			{
				rootItem = menu.RootItem;
			}

			if (rootItem != null)
			{
				MenuItem item;
				item = menu.GetMenuItem(m_PageID);

				// The step count is the number of children under the menu root, and the step
				// number is the item's place among its siblings; both feed the title and the
				// progress display.
				pageTotal = rootItem.ChildCount;
				pageNumber = item.SiblingPosition;
				pageTitle = item.Text.TextValues.GetText(null, null);
				if (pageTitle == null) {pageTitle = "";}
			}

			WizardStepTitle.PageTotal = pageTotal;
			WizardStepTitle.PageNumber = pageNumber;
			WizardStepTitle.StepText = ConfigClassHelper.GetTextValue(m_ThisModule, "Page_StepPosition");
			WizardStepTitle.StepTitle = pageTitle;

			ProgressTable.PageNumber = pageNumber;
			ProgressTable.PageTotal = pageTotal;

			PageNavWizard.BackText = ConfigClassHelper.GetTextValue(m_ThisModule, "Page_BackButton");
			PageNavWizard.NextText = ConfigClassHelper.GetTextValue(m_ThisModule, "Page_NextButton");
			PageNavWizard.FinishText = ConfigClassHelper.GetTextValue(m_ThisModule, "Page_FinishButton");
			PageNavWizard.CancelText = ConfigClassHelper.GetTextValue(m_ThisModule, "Page_CancelButton");

			PageNavWizard.PageId = Convert.ToString(m_PageID);

			// The first and last flags tell the navigation control which buttons apply. With no
			// menu both numbers stay 0, so the step counts as last and not first; with 4 children
			// and the item at position 4, only IsLastPage is true.
			if (pageNumber == 1)
			{
				PageNavWizard.IsFirstPage = true;
			}
			else
			{
				PageNavWizard.IsFirstPage = false;
			}

			if (pageNumber == pageTotal)
			{
				PageNavWizard.IsLastPage = true;
			}
			else
			{
				PageNavWizard.IsLastPage = false;
			}

			return true;
		}

		private bool BuildPageContent()
		{
			PageContent.Controls.Clear();

			if (m_CurrentPage.Length > 0)
			{
				// Any failure to load or cast the control returns false instead of raising an
				// exception.
				try
				{
					UserControl control = (UserControl)LoadControl(m_CurrentPage);
					PageContent.Controls.Add(control);
				}
				catch
				{
					return false;
				}
			}

			return true;
		}

		private bool BuildPageContent_1()
		{
			PageContent.Controls.Clear();
			return true;
		}

		private bool BuildPageContent_2()
		{
			PageContent.Controls.Clear();
			return true;
		}

		private bool BuildPageContent_3()
		{
			PageContent.Controls.Clear();
			return true;
		}
		
		private bool BuildPageContent_4()
		{
			PageContent.Controls.Clear();
			return true;
		}

		private bool BuildPageContent_5()
		{
			PageContent.Controls.Clear();
			return true;
		}

		protected void Page_Load(object sender, System.EventArgs e)
		{
			BuildHtmlElement.ValidateLoggedOnUser();

			// Order matters: collection needs the session data, verification may cancel Finish
			// before ProcessData acts, and BuildPage uses the control path and page ID set by
			// navigation.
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

		}
		#endregion

	}
}
