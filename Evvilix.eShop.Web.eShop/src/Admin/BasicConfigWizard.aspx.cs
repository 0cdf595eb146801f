/*
 * Runs a multi-step wizard for the shop's general settings, site cultures and e-mail settings. A
 * working copy in a BasicWizardData object is kept in session. That copy is created from the live
 * configuration when the wizard opens without an action, and each later request merges in the
 * fields posted for the current step. Step 1 is validated on Next, the copy is written back to
 * session, and only Finish copies it into the configuration and saves. The step number then moves
 * by Back/Next/Clear and is resolved through the "WizardPages" menu to a module implementation
 * file, which is rendered with the step title, progress bar, navigation texts and any error.
 * Finish and Cancel drop the session copy and close the window.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Admin.DataClasses;
using Evvilix.Sys.Lib.Collection;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.Sys.Lib.Convert;
using Module = Evvilix.eShop.Lib.Configuration.Module;
using Menu = Evvilix.eShop.Lib.Configuration.Menu;
using MenuItem = Evvilix.eShop.Lib.Configuration.MenuItem;

namespace Evvilix.eShop.Web.Admin
{
	/// <summary>
	/// Summary description for BasicConfigWizard.
	/// </summary>
	public class BasicConfigWizard : System.Web.UI.Page
	{
		#region Consts
		/// <summary>
		/// Session key under which the working copy survives between wizard steps.
		/// </summary>
		private const string c_AdminData = "Admin_BasicConfigData";
		/// <summary>
		/// Key of the wizard's own module; its texts and "WizardPages" menu define the steps.
		/// </summary>
		private const string c_AdminModule = "Admin_BasicConfigWizard";
		#endregion

		// Member variables
		private string m_PageError;
		/// <summary>
		/// Step number parsed from page_actiondata. It is stepped by PageNavigate and used to look
		/// up the step's menu item.
		/// </summary>
		private int m_PageId;
		private eShopConfiguration m_ThisConfig;
		/// <summary>
		/// Shared by every step. Edits reach the configuration only through SaveConfig.
		/// </summary>
		private BasicWizardData m_ThisData;
		private Module m_ThisModule;

		// Data Variables
		private string m_CurrentPage = "";
		private string m_PageAction = "";
		private string m_PageActionData = "";
		private string m_PageTitle = "";
		public string PageTitle
		{
			get { return m_PageTitle; }
		}

		public string PageError
		{
			get { return m_PageError; }
		}

		protected Controls.WizardStepTitle WizardStepTitle;
		protected Controls.ProgressTable ProgressTable;
		protected PlaceHolder		PageContent;
		protected Controls.PageNavWizardClose PageNavWizard;

		#region Private Methods

		private void InitializeData()
		{
			// Runs short-circuit: the module is read only when a configuration exists, and the
			// data only when both exist.
			if (InitCurrentConfig() && InitCurrentModule())
				InitCurrentData();
		}

		private bool InitCurrentConfig()
		{
			m_ThisConfig = Domain.Configuration;
			return (m_ThisConfig != null);
		}

		private bool InitCurrentModule()
		{
			m_ThisModule = (Module) m_ThisConfig.Modules[c_AdminModule];
			return (m_ThisModule != null);
		}

		private bool InitCurrentData()
		{
			m_ThisData = (BasicWizardData) Session[c_AdminData];
			string paction = Request.Params.Get("page_action");
			// A request without page_action discards any earlier session copy and reloads it from
			// configuration. The forced "Clear" action then survives CollectNavigation, so no
			// posted fields are read and PageNavigate shows step 1.
			if (m_ThisData == null || string.IsNullOrEmpty(paction))
			{
				m_PageAction = "Clear";
				m_ThisData = new BasicWizardData();
				InitGetConfigData();
				Session[c_AdminData] = m_ThisData;
			}
			return true;
		}

		private bool InitGetConfigData()
		{
			// Verify
			if(m_ThisConfig == null)
				return false;

			// General Config
			if (m_ThisConfig.GeneralConfiguration != null)
			{
				m_ThisData.LoginMode = m_ThisConfig.GeneralConfiguration.LoginMode;
				m_ThisData.OpenWebShop = m_ThisConfig.GeneralConfiguration.OpenWebShop;
				m_ThisData.CreateCustomer = m_ThisConfig.GeneralConfiguration.CreateCustomerYesNo;
				m_ThisData.GuestWebUser = m_ThisConfig.GeneralConfiguration.GuestWebUser;
				m_ThisData.TemplateWebUser = m_ThisConfig.GeneralConfiguration.NewUserTemplate;
                m_ThisData.NewUserImportProfile = m_ThisConfig.GeneralConfiguration.NewUserImportProfile;

				// Culture
				Site site = Domain.Site;
				if (site != null)
				{
					m_ThisData.CultureDefault = site.DefaultCulture;
					// Enabled cultures are joined with ';'; enabled "de-DE" and "en-US" give
					// "de-DE;en-US". This is the format SaveConfig splits.
					string cultures = "";
					foreach (Culture culture in site.Cultures.GetEnabledCultures())
					{
						if (cultures.Length > 0)
							cultures += ";";
						cultures += culture.Name;
					}
					m_ThisData.Cultures = cultures;
				}
				
				// E-Mail
				m_ThisData.EmailAdminEMail = m_ThisConfig.GeneralConfiguration.AdminEmail;
				m_ThisData.EmailSenderEMail = m_ThisConfig.GeneralConfiguration.SenderEmail;
				m_ThisData.EmailSenderName = m_ThisConfig.GeneralConfiguration.SenderName;
				m_ThisData.EmailHtmlPart = m_ThisConfig.GeneralConfiguration.HtmlPart;
				m_ThisData.EmailOrderSubject = m_ThisConfig.GeneralConfiguration.OrderSubject;
				m_ThisData.EmailOrderCopy = m_ThisConfig.GeneralConfiguration.OrderCopy;
				m_ThisData.EmailOrderCopyEmail = m_ThisConfig.GeneralConfiguration.OrderCopyEmail;
				m_ThisData.EmailUserLoginTemplate = m_ThisConfig.GeneralConfiguration.MailUserPasswordTemplate;

                // Guest User
                m_ThisData.GuestUserPriceMethod = m_ThisConfig.GeneralConfiguration.GuestUserPriceMethod;
			}
			return true;
		}

		private void CollectData()
		{
			if (CollectNavigation())
				CollectPageData();
		}

		private bool CollectNavigation()
		{
			// Get PageAction as parameter
			string page_action = Request.Params.Get("page_action");
			if (!string.IsNullOrEmpty(page_action))
				m_PageAction = page_action;

			// Get PageActionData as parameter
			string page_actiondata = Request.Params.Get("page_actiondata");
			if (!string.IsNullOrEmpty(page_actiondata))
				m_PageActionData = page_actiondata;

			// View Startpage if not defined
			if (m_PageActionData.Length == 0)
				m_PageActionData = "1";
			// A missing value means step 1. A non-numeric value makes Convert.ToInt32 throw here.
			m_PageId = Convert.ToInt32(m_PageActionData);
			return true;
		}

		private bool CollectPageData()
		{
			string param;

			// 1) General Settings
			if (m_PageAction != "Clear" && m_PageId == 1)
			{
				// Each block reads only the fields of the step being posted, and none are read
				// after "Clear". Text fields overwrite only when non-empty, so a blank entry keeps
				// the earlier value.
				param = Request.Params.Get("BCLoginMode");
				if (!string.IsNullOrEmpty(param))
					m_ThisData.LoginMode = Convert.ToInt32(param);
                param = Request.Params.Get("BCOpenWebShop");
                // A checkbox posts "on" only when it is ticked. An absent parameter therefore
                // means false rather than "keep the old value".
                m_ThisData.OpenWebShop = String.Equals(param, "on", StringComparison.OrdinalIgnoreCase);
				param = Request.Params.Get("BCCreateCustomer");
                m_ThisData.CreateCustomer = String.Equals(param, "on", StringComparison.OrdinalIgnoreCase);
                
                // User Role
                param = Request.Params.Get("BCGuestUserPriceMethod");
                // Unlike the other fields this one is required: Enum.Parse throws on a missing or
                // unknown name.
                m_ThisData.GuestUserPriceMethod = (PriceCalculationMethod)Enum.Parse(typeof(PriceCalculationMethod), param);

                param = Request.Params.Get("BCGuestAccount");
				if (!string.IsNullOrEmpty(param))
					m_ThisData.GuestWebUser = param;
				param = Request.Params.Get("BCTemplateUser");
				if (!string.IsNullOrEmpty(param))
					m_ThisData.TemplateWebUser = param;
                param = Request.Params.Get("BCNewUserImportProfile");
                if (!string.IsNullOrEmpty(param))
                    m_ThisData.NewUserImportProfile = param.Convert<int>();

            }

			// 2) Culture Settings
			if (m_PageAction != "Clear" && m_PageId == 2)
			{
				// Loops over all site cultures, not only the enabled ones, and appends the posted
				// checkbox value. With cultures A, B and C where only A and C are ticked, the
				// result is "A;;C". The empty entry matches no culture in SaveConfig.
				string cultures = "";
				foreach (Culture culture in Domain.Site.Cultures)
				{
					param = Request.Params.Get("BCEnable_" + culture.Name);
					if (cultures.Length > 0)
						cultures += ";";
					if (!string.IsNullOrEmpty(param))
						cultures += param;
				}
				m_ThisData.Cultures = cultures;
				// The default culture is kept as it was when the field is not posted.
				param = Request.Params.Get("BCWizDefaultCulture");
				if (!string.IsNullOrEmpty(param))
					m_ThisData.CultureDefault = param;
			}

			// 3) E-Mail, SMTP and Templates
			if (m_PageAction != "Clear" && m_PageId == 3)
			{
				param = Request.Params.Get("BCEMailAdminEMail_Value");
				if (!string.IsNullOrEmpty(param))
					m_ThisData.EmailAdminEMail = param;
				param = Request.Params.Get("BCEMailSenderName_Value");
				if (!string.IsNullOrEmpty(param))
					m_ThisData.EmailSenderName = param;
				param = Request.Params.Get("BCEMailSenderEMail_Value");
				if (!string.IsNullOrEmpty(param))
					m_ThisData.EmailSenderEMail = param;
				param = Request.Params.Get("BCEMailOrderSubject_Value");
				if (!string.IsNullOrEmpty(param))
					m_ThisData.EmailOrderSubject = param;
				param = Request.Params.Get("BCEmailHtmlPart");
                // Checkbox semantics as in step 1: an unticked box turns the setting off.
                m_ThisData.EmailHtmlPart = String.Equals(param, "on", StringComparison.OrdinalIgnoreCase);
				param = Request.Params.Get("BCEmailOrderCopy");
                m_ThisData.EmailOrderCopy = String.Equals(param, "on", StringComparison.OrdinalIgnoreCase);
				param = Request.Params.Get("BCEmailOrderCopyEmail_Value");
				if (!string.IsNullOrEmpty(param))
					m_ThisData.EmailOrderCopyEmail = param;
				param = Request.Params.Get("BCEmailTemplate_Value");
				if (!string.IsNullOrEmpty(param))
					m_ThisData.EmailUserLoginTemplate = param;
			}
			return true;
		}

		private void VerifyData()
		{
            // Validation applies only to Next from step 1; any other request clears the error. In
            // login modes 1 and 2 both a guest user and a template user are needed. When both are
            // missing, only the template message remains, because it is assigned last.
            if ((m_PageId == 1) && m_PageAction == "Next")
            {
                if (((m_ThisData.LoginMode == 1)) || ((m_ThisData.LoginMode == 2)))
                {
                    if ((m_ThisData.GuestWebUser == null || m_ThisData.GuestWebUser.Trim().Length == 0))
                        m_PageError = "Guest Web User must be defined for this login mode. ";
                    if ((m_ThisData.TemplateWebUser == null || m_ThisData.TemplateWebUser.Trim().Length == 0))
                    {
                        m_PageError = "New User Template must be defined. ";
                        return;
                    }
                }
            }
		    else
			    m_PageError = null;
		}

		private void ProcessData()
		{
			// UpdateConfigData runs only after the session copy is stored, and PageNavigate only
			// after that. Both always return true, so navigation always happens.
			if (UpdatePageData())
				if (UpdateConfigData())
					PageNavigate();
		}

		private bool UpdatePageData()
		{
			// Keep the changed data in session
			Session[c_AdminData] = m_ThisData;
			return true;
		}

		private bool UpdateConfigData()
		{
			// Only Finish touches the live configuration; Back, Next and Clear change only the
			// session copy.
			if (m_PageAction == "Finish")
				return SaveConfig();
			return true;
		}

		private bool SaveConfig()
		{
			// Set the new current config
			if (m_ThisConfig.GeneralConfiguration != null)
			{
				m_ThisConfig.GeneralConfiguration.LoginMode = m_ThisData.LoginMode;
				m_ThisConfig.GeneralConfiguration.OpenWebShop = m_ThisData.OpenWebShop;
				m_ThisConfig.GeneralConfiguration.CreateCustomerYesNo = m_ThisData.CreateCustomer;
                m_ThisConfig.GeneralConfiguration.NewUserImportProfile = m_ThisData.NewUserImportProfile;
				// Guest and template users are overwritten only when non-empty. Every other field,
				// including empty e-mail strings, is copied as it is.
				if (!string.IsNullOrEmpty(m_ThisData.GuestWebUser))
					m_ThisConfig.GeneralConfiguration.GuestWebUser = m_ThisData.GuestWebUser;
				if (!string.IsNullOrEmpty(m_ThisData.TemplateWebUser))
					m_ThisConfig.GeneralConfiguration.NewUserTemplate = m_ThisData.TemplateWebUser;

				// Culture
				Site site = Domain.Site;
				if (site != null)
				{
					site.DefaultCulture = m_ThisData.CultureDefault;

					// Disable all cultures
					string[] cultures = m_ThisData.Cultures.Split(';');
					foreach (Culture culture in site.Cultures)
					{
						culture.Enabled = false;
						foreach (string cultstr in cultures)
						{
							if (cultstr == culture.Name)
							{
								culture.Enabled = true;
								break;
							}
						}
					}
				}
				
				// E-Mail
				m_ThisConfig.GeneralConfiguration.AdminEmail = m_ThisData.EmailAdminEMail;
				m_ThisConfig.GeneralConfiguration.SenderEmail = m_ThisData.EmailSenderEMail;
				m_ThisConfig.GeneralConfiguration.SenderName = m_ThisData.EmailSenderName;
				m_ThisConfig.GeneralConfiguration.HtmlPart = m_ThisData.EmailHtmlPart;
				m_ThisConfig.GeneralConfiguration.OrderSubject = m_ThisData.EmailOrderSubject;
				m_ThisConfig.GeneralConfiguration.OrderCopy = m_ThisData.EmailOrderCopy;
				m_ThisConfig.GeneralConfiguration.OrderCopyEmail = m_ThisData.EmailOrderCopyEmail;
				m_ThisConfig.GeneralConfiguration.MailUserPasswordTemplate = m_ThisData.EmailUserLoginTemplate;

                // Guest User
                m_ThisConfig.GeneralConfiguration.GuestUserPriceMethod = m_ThisData.GuestUserPriceMethod;

			}

			// Save administrator config
			Main main = Domain.MainClass;
			// Without a main class the in-memory configuration is changed but not saved, and
			// Finish still closes the window.
			if (main != null)
			{
				try
				{
					// A save error keeps the window open and shows the current step with an error message.
					main.Library.eShopSession.SaveAdministratorConfiguration(false);
				}
				catch
				{
					// Clearing the action stops PageNavigate from closing the window or changing
					// the step. Returning true lets it still resolve the file for the unchanged
					// step, so that step is shown again with the message.
					m_PageError = "The configuration could not be saved. ";
					m_PageAction = "";
					return true;
				}
			}
			return true;
		}

		private bool PageNavigate()
		{
			// Go to another wizard page
			if (m_PageAction == "Finish" || m_PageAction == "Cancel")
			{
				// Clear session data
				Session[c_AdminData] = null;
				// Returns before the page lookup, so m_CurrentPage stays empty and no step control
				// is loaded; the frame is still built.
				HtmlBlock.CloseHtmlWindow();
				return true;
			}
			else if (m_PageError == null)	// If no error
			{
				// Step up/down wizard pages
				if (m_PageAction == "Clear")
					m_PageId = 1;
				else if (m_PageAction == "Back")
					m_PageId--;
				else if (m_PageAction == "Next")
					m_PageId++;
			}

			//
			// Fetch Wizard implementation to load
			//
			MenuItem menuitem = null;
			// Lookup uses the step number after stepping, so Next from step 2 without an error
			// loads item 3. An error leaves the number unchanged and repeats the step. Back and
			// Next are not range-checked here.
			Module mod_defs = null;
			Menu admin_menu = null;
			string page_module = "";

			// Clear
			m_CurrentPage = "";

			//
			//	Get active menu item
			//
			admin_menu = (Menu) m_ThisModule.Menus["WizardPages"];
			if (admin_menu != null)
			{
				// The step number, not a name, selects the menu item.
				menuitem = (MenuItem) admin_menu.GetMenuItem(m_PageId);
			}

			//
			//	Get module implementation and filename
			//
			if (menuitem != null)
			{
				// As on the admin page, the link URL holds a module name used as a key into
				// Modules.
				page_module = menuitem.Link.Url;
			}
			if (!string.IsNullOrEmpty(page_module))
			{
				mod_defs = (Module) m_ThisConfig.Modules[page_module];
			}
			if (mod_defs != null)
			{
				// The implementation's file name is the path later given to LoadControl.
				m_CurrentPage = mod_defs.Implementations.GetImplementation(null, null).FileName;
			}
			if (m_CurrentPage == null)
			{
				m_CurrentPage = "";
			}
			
			// Ok
			return true;
		}

		private void BuildPage()
		{
			if(BuildPageFrame())
				BuildPageContent();
		}

		private bool BuildPageFrame()
		{
			// Get the details about the wizard page
			MenuItem rootmenu = null;
			int PageTotal = 0;
			int PageNumber = 0;
			string PageStepTitle = "";

			// Loaded on every request, including Finish and Cancel.
			m_PageTitle = ConfigClassHelper.GetTextValue(m_ThisModule, "Page_Title");
			Menu wizard_menu = (Menu) m_ThisModule.Menus["WizardPages"];
			if (wizard_menu != null)
				rootmenu = wizard_menu.RootItem;
			if (rootmenu != null)
			{
				// When the menu has a root, the item for the current step is expected to exist;
				// its sibling position is the displayed step number.
				MenuItem itemmenu = wizard_menu.GetMenuItem(m_PageId);
				PageTotal = rootmenu.ChildCount;
				// PageTotal counts all root children, so with 3 steps position 3 sets IsLastPage
				// below.
				PageNumber = itemmenu.SiblingPosition;
				PageStepTitle = itemmenu.Text.TextValues.GetText(null, null) ?? "";
			}

			// View Wizard Step
			WizardStepTitle.PageTotal = PageTotal;
			WizardStepTitle.PageNumber = PageNumber;
			WizardStepTitle.StepTitle = PageStepTitle;
			WizardStepTitle.StepText = ConfigClassHelper.GetTextValue(m_ThisModule, "Page_StepPosition");
			
			// View Wizard Progress bar
			ProgressTable.PageNumber = PageNumber;
			ProgressTable.PageTotal = PageTotal;

			// Set PageNav Text
			PageNavWizard.BackText = ConfigClassHelper.GetTextValue(m_ThisModule, "Page_BackButton");
			PageNavWizard.NextText = ConfigClassHelper.GetTextValue(m_ThisModule, "Page_NextButton");
			PageNavWizard.FinishText = ConfigClassHelper.GetTextValue(m_ThisModule, "Page_FinishButton");
			PageNavWizard.CloseText = ConfigClassHelper.GetTextValue(m_ThisModule, "Page_CloseButton");
			PageNavWizard.PageId = m_PageId.ToString();
			// Position 1 marks the first page and position equal to the total marks the last; both
			// flags are passed to the navigation control.
			PageNavWizard.IsFirstPage = (PageNumber == 1);
			PageNavWizard.IsLastPage = (PageNumber == PageTotal);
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
					// A load failure is swallowed and returns false, without logging, leaving the
					// content empty.
					UserControl control = (UserControl) LoadControl(m_CurrentPage);
					PageContent.Controls.Add(control);

					// Display error message
					if (m_PageError != null)
					{
						Literal msgerr = new Literal();
						// The error block is added after the step control, and only when that
						// control loaded.
						msgerr.Text = string.Format("<div id=\"wizarderror\"><span>* {0}</span></div>", m_PageError);
						PageContent.Controls.Add(msgerr);
					}
				}
				catch
				{
					return false;
				}
			}
			return true;
		}

		# endregion

		#region Event Methods
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// Used to validate login
			Evvilix.eShop.Web.Admin.BuildHtmlElement.ValidateLoggedOnUser();

			// Data Handling
			InitializeData();
			// Fields must be collected before VerifyData checks them. ProcessData must then set
			// the step and file before BuildPage renders them.
			CollectData();
			VerifyData();
			ProcessData();
			BuildPage();
		}

		#endregion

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
