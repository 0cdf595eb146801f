/*
 * Serves the admin start page: it checks the logged-on user, reads the admin module from
 * configuration, decides from the request which admin sub-page to show, and then fills the main
 * menu, the tab strip and the content area. CollectNavigation turns the "load", "page_action" and
 * "page_actiondata" parameters into an action and its data, falling back to the configured start
 * tab. PageNavigate resolves that action through an item of the "AdminMenu" menu to a module name,
 * and then to the file name of that module's implementation. BuildPage reads the fields those
 * steps set, so Page_Load has to call them in that order.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Admin.Controls;
using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Messaging;
using System.Web.UI.WebControls;
using System.Diagnostics;
using System.Reflection;
using Evvilix.Sys.Lib.Log;
using Module = Evvilix.eShop.Lib.Configuration.Module;
using Menu = Evvilix.eShop.Lib.Configuration.Menu;
using MenuItem = Evvilix.eShop.Lib.Configuration.MenuItem;

namespace Evvilix.eShop.Web.Admin
{
	/// <summary>
	/// Summary description for Admin.
	/// </summary>
	public class Admin : System.Web.UI.Page
	{
		#region Consts
		/// <summary>
		/// Menu whose top-level items are the tabs. It is used to resolve actions, to build the tab
		/// strip, and is passed to loaded controls as their master menu.
		/// </summary>
		private const string c_AdminMenuName = "AdminMenu";
		/// <summary>
		/// Key of this page's own module in the configuration's module collection; its texts and
		/// menus drive the whole page.
		/// </summary>
		private const string c_AdminModule = "Admin_MainPage";
		#endregion

		// Member Variables
		private eShopConfiguration m_ThisConfig;
		/// <summary>
		/// Set by InitializeData. When it is null, no menu item is resolved and the menu and tabs
		/// are not built.
		/// </summary>
		private Module m_ThisModule;

		// Data Variables
		private string m_CurrentPage = "";
		/// <summary>
		/// Module name taken from the selected menu item's link. It is looked up again in Modules
		/// to find the page file, and is handed to PageMenuLinks controls.
		/// </summary>
		private string m_CurrentPageModule = "";
		
		/// <summary>
		/// Compared in lowercase by PageNavigate, which acts on "tabnavigate", "load" and
		/// "gotopage" and ignores any other value.
		/// </summary>
		private string m_PageAction = "";
		/// <summary>
		/// For "tabnavigate" and "load" this is a menu item name; for "gotopage" it is a module
		/// name.
		/// </summary>
		private string m_PageActionData = "";
		/// <summary>
		/// Name of the tab to highlight, compared case-sensitively with item names in
		/// BuildPageTabs.
		/// </summary>
		private string m_PageMainTab = "";

		/// <summary>
		/// Stays empty unless the module defines a non-empty "WebPage_Title" text.
		/// </summary>
		private string m_WebPageTitle = "";
		public string WebPageTitle
		{
			get { return m_WebPageTitle; }
		}

		protected HtmlForm PageNav;
		protected PageNavBase PageNavBase;
		protected PageNavMenu PageNavMenu;
		protected PageNavTab PageNavTab;
		protected PlaceHolder PageContent;

		public string LicensedCustomer
		{
			get {
				// Every read of this property sends a fresh request with a 3000 timeout. A null
				// reply is logged as a timeout, and a non-zero error code is logged with its
				// message. The customer name is returned only for error code 0; every other path
				// returns null.
				IMessage responsemessage = ((FusionClient) Domain.eShopClient).SendRequestMessage(null, "eShop.License", "GetShortLicenseData", 3000, null);
				if (responsemessage == null)
					Sys.Lib.Log.Logging.Log(LogContent.Warning, "No license information available (timeout)");
				else if (responsemessage.Head.ErrorCode == 0)
					return ((string)(responsemessage.Body["CustomerName"]));
				else
					Sys.Lib.Log.Logging.Log(LogContent.Error, "No license data obtained from server.", "Code: " + responsemessage.Head.ErrorCode + "\nMessage: " + responsemessage.Head.ErrorMessage);
				return null;
			}
		}

		public string EvvilixVersion
		{
			get
			{
				try
				{
					FileVersionInfo file_version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
					return String.Format("v.{0}.{1}.{2}", 
						file_version.FileMajorPart, file_version.FileMinorPart, file_version.FileBuildPart);
				}
				catch
				{
					return "";
				}
			}
		}

		/*=================================================],
		|	Private Methods										|
		|===================================================*/
		#region Private Methods
		private void InitializeData()
		{
			m_ThisConfig = Domain.Configuration;
			if (m_ThisConfig != null)
			{
				m_ThisModule = (Module) m_ThisConfig.Modules[c_AdminModule];
				if (m_ThisModule != null)
				{
					// Get resources
					string wpage_title = ConfigClassHelper.GetTextValue(m_ThisModule, "WebPage_Title");
					if (wpage_title != null && wpage_title.Length > 0)
						m_WebPageTitle = wpage_title;
				}
			}
			// Runs even when no configuration or module was found, so admin mode is always set on
			// the current payment terminal context.
			Galbemex.Payment.Terminal.TerminalContext.Current.AdminMode = true;
		}

		private void CollectData()
		{
			CollectNavigation();
		}

		private bool CollectNavigation()
		{
			// Get from querystring
			string load = Request.Params.Get("load");
			// "load" is a shorthand that sets both the action and the data. The explicit
			// parameters read afterwards override it, so "load=Users&page_action=tabnavigate"
			// gives action "tabnavigate" with data "Users".
			if (load != null && load.Length > 0)
			{
				m_PageAction = "load";
				m_PageActionData = load;
			}
			
			// Get PageAction as parameter
			string page_action = Request.Params.Get("page_action");
			if (page_action != null && page_action.Length > 0)
			{
				m_PageAction = page_action;
			}

			// Get PageActionData as parameter
			string page_actiondata = Request.Params.Get("page_actiondata");
			if (page_actiondata != null && page_actiondata.Length > 0)
			{
				m_PageActionData = page_actiondata;
			}

			// View Startpage if not defined
			if (m_PageAction.Length == 0 && m_PageActionData.Length == 0)
			{
				// Applies only when both action and data are empty. If data is given without an
				// action, the action stays empty, PageNavigate matches no case and no content is
				// loaded.
				m_PageAction = "tabnavigate";
				m_PageActionData = ConfigClassHelper.GetTextValue(m_ThisModule, "Tab_StartNode");
			}
			return true;
		}

		private void ProcessData()
		{
			PageNavigate();
		}

		private bool PageNavigate()
		{
			// First check if we have a menu item
			switch (m_PageAction.ToLower())
			{
				// The data names a top-level tab. That tab is highlighted directly, and the module
				// behind its link decides the content.
				case "tabnavigate":
					//
					// Select a tab and find the first implementation
					//
					if (m_PageActionData != null)
					{
						m_PageMainTab = m_PageActionData;
						MenuItem item1 = null;
						Module mod_defs = null;
						Menu admin_menu = null;

						// Clear
						m_CurrentPage = "";

						//
						//	Get active menu item
						//
						if (m_ThisModule != null)
						{
							if (m_ThisModule.Menus.Count > 0) 
								admin_menu = m_ThisModule.Menus[c_AdminMenuName] as Menu;
						}
						if (admin_menu != null)
						{
							item1 = (MenuItem) admin_menu.GetMenuItem(m_PageMainTab);
						}

						//
						//	Get module implementation and filename
						//
						if (item1 != null)
						{
							// The link URL holds a module name, not a web address; it is used as a
							// key into Modules.
							m_CurrentPageModule = item1.Link.Url;
						}
						// When no menu item matched, this is still empty from initialisation, so
						// no module is looked up and no content is loaded.
						if (m_CurrentPageModule != null && m_CurrentPageModule.Length > 0)
						{
							mod_defs = m_ThisConfig.Modules[m_CurrentPageModule] as Module;
						}
						if (mod_defs != null)
						{
							// The implementation's file name becomes the path given to LoadControl
							// in BuildPageContent.
							m_CurrentPage = mod_defs.Implementations.GetImplementation(null, null).FileName;
						}
						// Normalised to empty so that the Length check in BuildPageContent can be
						// applied.
						if (m_CurrentPage == null)
						{
							m_CurrentPage = "";
						}
					}
					break;
				// The data names any menu item, top-level or nested.
				case "load":
					//
					//	Load the page of a menu item
					//
					if (m_PageActionData != null)
					{
						MenuItem item2 = null;
						Module mod_defs = null;
						Menu admin_menu = null;

						// Clear
						m_CurrentPage = "";

						//
						//	Get active menu item
						//
						if (m_ThisModule != null)
						{
							if (m_ThisModule.Menus.Count > 0) 
								admin_menu = m_ThisModule.Menus[c_AdminMenuName] as Menu;
						}
						if (admin_menu != null)
						{
							item2 = (MenuItem) admin_menu.GetMenuItem(m_PageActionData);
						}

						//
						//	Get module implementation and filename
						//
						if (item2 != null)
						{
							m_CurrentPageModule = item2.Link.Url;
							// A top-level item (parent "Root") highlights itself; a nested item
							// highlights its parent. So item "Taxes" under tab "Settings"
							// highlights "Settings". Only one level up is considered.
							if (item2.Parent.Name == "Root")
								m_PageMainTab = m_PageActionData;
							else
								m_PageMainTab = item2.Parent.Name;
						}
						if (m_CurrentPageModule != null && m_CurrentPageModule.Length > 0)
						{
							mod_defs = m_ThisConfig.Modules[m_CurrentPageModule] as Module;
						}
						if (mod_defs != null)
						{
							m_CurrentPage = mod_defs.Implementations.GetImplementation(null, null).FileName;
						}
						if (m_CurrentPage == null)
						{
							m_CurrentPage = "";
						}
					}
					break;
				// Sends the browser to the module's implementation file and ends the response. If
				// the module or file cannot be resolved, nothing happens and the page renders with
				// no content, because m_CurrentPage is still empty.
				case "gotopage":
					//
					//	Redirect to new page
					//
					if (m_PageActionData.Length > 0)
					{
						Module mod_defs = null;
						string page = "";
						if (m_ThisModule != null)
							mod_defs = m_ThisConfig.Modules[m_PageActionData] as Module;
						if (mod_defs != null)
							page = mod_defs.Implementations.GetImplementation(null, null).FileName;
						if (page.Length > 0)
							Response.Redirect(page, true);
					}
					break;
			}

			return true;
		}

		private void BuildPage()
		{
			// Each step runs only if the previous one returned true; all three always return true,
			// so all of them run.
			bool build_ok = BuildPageMenu();
			if (build_ok)
				build_ok = BuildPageTabs();
			if (build_ok)
				build_ok = BuildPageContent();
		}

		private bool BuildPageMenu()
		{
			Menu admin_menu = null;
			if (m_ThisModule != null)
				admin_menu = m_ThisModule.Menus["MainMenu"] as Menu;
			if (admin_menu != null)
			{
				MenuItem root = null;

				//	Get menu root element
				root = admin_menu.RootItem;
				if (root != null && root.ChildCount > 0)
				{
					//	Build table entries in memory
					string[,] table_entries = new string[root.ChildCount, 2];
					int array_pos = 0;
					foreach (MenuItem item in root.Children)
					{
						if (item.Enabled)
						{
							// Get Text
							string text_text = item.Text.TextValues.GetText(null, null);
							// Falls back to the item name when no text is configured.
							if (text_text.Length == 0)
								text_text = item.Name;
							table_entries[array_pos, 0] = text_text;

							// Get Link
							if (item.Link != null)
								table_entries[array_pos, 1] = item.Link.Url;
							else
								table_entries[array_pos, 1] = "";
							array_pos++;
						}
					}
					PageNavMenu.Items = table_entries;
					PageNavMenu.cssClass = "AdminMainMenu";
				}
			}
			return true;
		}

		private bool BuildPageTabs()
		{
			Menu admin_menu = null;
			if (m_ThisModule != null)
				admin_menu = m_ThisModule.Menus[c_AdminMenuName] as Menu;
			if (admin_menu != null)
			{
				System.Collections.ArrayList tabs = new System.Collections.ArrayList();
				MenuItem root = null;

				//	Get tab root element
				root = admin_menu.RootItem;
				if (root != null && root.ChildCount > 0)
				{
					//	Add all tab items
					foreach (MenuItem item in root.Children)
					{
						if (item.Enabled)
						{
							// Get mark
							bool mark = false;
							if (m_PageMainTab == item.Name)
								mark = true;

							// Get Text
							string text_text = item.Text.TextValues.GetText(null, null);
							if (text_text.Length == 0)
								text_text = item.Name;
							// Carries the item name, display text, sort order and the highlight
							// flag; Text2 repeats the name.
							Evvilix.eShop.Web.Admin.HtmlBuilder.GenericData data = new 
								Evvilix.eShop.Web.Admin.HtmlBuilder.GenericData(item.Name, text_text, item.SortOrder, mark);
							data.Text2 = item.Name;
							tabs.Add(data);
						}
					}
				}
				// Set to an empty list when the root has no children, but left untouched when the
				// tab menu is missing.
				PageNavTab.Tabs = tabs;
			}
			return true;
		}

		private bool BuildPageContent()
		{
			// Clean up controls collection
			PageContent.Controls.Clear();

			// Create one user control for this view
			if (m_CurrentPage.Length > 0)
			{
				try
				{
					// The file path resolved by PageNavigate is loaded as a user control. Any
					// exception, such as a missing file or a failed cast, is logged and the page
					// renders without content.
					UserControl control = (UserControl) LoadControl(m_CurrentPage);
					PageContent.Controls.Add(control);

					// Send parameters
					if ((control as PageMenuLinks) != null)
					{
						// PageMenuLinks gets the current module name and uses the highlighted tab
						// as its menu root.
						PageMenuLinks control2 = (PageMenuLinks) control;
						control2.AdminModuleName = m_CurrentPageModule;
						control2.MasterModuleName = c_AdminModule;
						control2.MasterMenuName = c_AdminMenuName;
						control2.MasterMenuRoot = m_PageMainTab;
					}
					else if ((control as PageMenuPages) != null)
					{
						PageMenuPages control2 = (PageMenuPages) control;
						control2.MasterModuleName = c_AdminModule;
						control2.MasterMenuName = c_AdminMenuName;
						// PageMenuPages and PageMenuModules use the raw action data as their root
						// instead. After "load" this is the item name rather than its tab.
						control2.MasterMenuRoot = m_PageActionData;
					}
					else if ((control as PageMenuModules) != null)
					{
						PageMenuModules control2 = (PageMenuModules) control;
						control2.MasterModuleName = c_AdminModule;
						control2.MasterMenuName = c_AdminMenuName;
						control2.MasterMenuRoot = m_PageActionData;
					}
				}
				catch (Exception exc)
				{
					Sys.Lib.Log.Logging.Log(LogContent.Error, "Error in BuildPageContent (Admin)", exc);
				}
			}
			return true;
		}

		#endregion


		/*=================================================],
		|	Event Methods										|
		|===================================================*/
		#region Event Methods
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// The login check runs before any configuration is read.
			BuildHtmlElement.ValidateLoggedOnUser();

			// Data Handling
			InitializeData();
			// Must follow InitializeData, because the start-tab fallback reads m_ThisModule.
			CollectData();
			ProcessData();
			BuildPage();
		}

		protected override void OnInit(EventArgs e)
		{
			// Sets the page ID before the base initialisation runs.
			InitializeComponent();
			base.OnInit(e);
		}
		#endregion


		#region Web Form Designer generated code
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.ID = "ConfigPage";
		}
		#endregion


	}
}
