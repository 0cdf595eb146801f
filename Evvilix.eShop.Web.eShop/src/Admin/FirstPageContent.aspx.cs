/*
 * Shows the page of the Config_FirstPageContent module with a title and close button, and forwards
 * on any posted action. The WebConfig configuration is cached in the session under
 * WebConfig_Config. InitializeData then finds the Default site and the module, each step only if
 * the one before succeeded. CollectData reads the module value and the posted Page_Action.
 * PageNavigate sends Close to FirstPage.aspx and any other non-empty action to FPLayoutWizard.aspx
 * with the module name.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Evvilix.eShop.Web.Admin.Controls;
using Evvilix.eShop.Lib.Configuration;

using Evvilix.eShop.Web.Admin.HtmlBuilder;

namespace Evvilix.eShop.Web.Admin
{
	public class FirstPageContent : System.Web.UI.Page
	{
        #region Constants
        /// <summary>
        /// Configuration name; its session key adds _Config, giving WebConfig_Config.
        /// </summary>
        private const string c_CurrentConfig   = "WebConfig";

        private const string c_CurrentModule   = "Config_FirstPageContent";
        private const string c_CurrentSite     = "Default";

        /// <summary>
        /// Name of the configuration that LoadModuleConfig loads.
        /// </summary>
        private const string c_ModuleConfig    = "SavedModules";
        #endregion

        #region Protected Controls
        protected PageNavClose PageClose;
        protected PlaceHolder PageContent;
        protected Evvilix.eShop.Web.Admin.Controls.PageTitle PageTitle;
		protected System.Web.UI.WebControls.PlaceHolder WizardPage;
        #endregion

        #region Fields

        private string m_PageAction = "";
        private string m_PageModule = "";

        eShopConfiguration m_CurrentConfig = null;
        Evvilix.eShop.Lib.Configuration.Module m_CurrentModule = null;
        Evvilix.eShop.Lib.Configuration.Site m_CurrentSite = null;


        eShopConfiguration m_moduleConfig = null;
        #endregion


        #region Private Operations

        /// <summary>
        /// If the configuration is not found, the site and module lookups are skipped and their
        /// fields stay null.
        /// </summary>
        private void InitializeData()
        {
            bool result = InitCurrentConfig();
			if (result)
			{
				result = InitCurrentSite();
			}
			if (result)
            {
                result = InitCurrentModule();

            }
        }


        private bool InitCurrentConfig()
        {
            m_CurrentConfig = (eShopConfiguration) Session[c_CurrentConfig + "_Config"];
            if (m_CurrentConfig == null)
            {
                m_CurrentConfig = ConfigObjectOperations.LoadConfiguration(c_CurrentConfig);
            }
            if (m_CurrentConfig != null)
            {
                Session[c_CurrentConfig + "_Config"] = m_CurrentConfig;
                return true;
            }
            return false;
        }

		private bool InitCurrentSite()
		{
			// The Default site must exist for the module lookup to run.
			m_CurrentSite = (Evvilix.eShop.Lib.Configuration.Site)(m_CurrentConfig.Sites)[c_CurrentSite];
			if (m_CurrentSite != null)
			{
				return true;
			}
			return false;
		}

        private bool InitCurrentModule()
        {
            m_CurrentModule = (Evvilix.eShop.Lib.Configuration.Module)(m_CurrentConfig.Modules)[c_CurrentModule];
            if (m_CurrentModule != null)
            {
                return true;
            }
            return false;
        }

        private void CollectData()
        {
            if (CollectQString())
                CollectNavigation();
        }

        private bool CollectQString()
        {
            // Reset to empty first. A present module value is kept even when empty.
            m_PageModule = "";
            String argument = Request.Params.Get("module");
            if (argument != null)
            {
                m_PageModule = argument;
            }
            return true;
        }

        private bool CollectNavigation()
        {
            String[] requestParams = null;

            // Get the action to perform on the page
            m_PageAction = "";
            // Only the posted form is read, not the query string, and only the first of repeated
            // Page_Action values is used.
            requestParams = Request.Form.GetValues("Page_Action");
            if (requestParams != null)
            {
                m_PageAction = requestParams[0];
            }

            return true;
        }

        private void ProcessData()
        {
            PageNavigate();
        }

        private bool PageNavigate()
        {
            // Close is matched case-sensitively. Any other non-empty action redirects to the
            // wizard; for example, 'Next' with module 'Shop' gives
            // FPLayoutWizard.aspx?Module=Shop. Redirect with true ends the response, so BuildPage
            // does not run.
            if (m_PageAction == "Close")
            {
                Response.Redirect("FirstPage.aspx", true);
            }
            else if (m_PageAction.Length > 0)
            {
                Response.Redirect("FPLayoutWizard.aspx?Module=" + m_PageModule, true);
            }
            return true;
        }

        private void BuildPage()
        {
            // Content is built only when the frame step returns true, which it always does.
            bool pageWell = BuildPageFrame();
            if (pageWell)
            {
                pageWell = BuildPageContent();
            }
        }

        private bool BuildPageFrame()
        {
            PageTitle.Title = ConfigClassHelper.GetTextValue(m_CurrentModule, "Page_Title");
            PageClose.CloseText = ConfigClassHelper.GetTextValue(m_CurrentModule, "Page_CloseButton");
            return true;
        }

        private bool BuildPageContent()
        {
            // Leaves the placeholder with no child controls.
            PageContent.Controls.Clear();
            return true;
        }

        /// <summary>
        /// Loads the SavedModules configuration at most once per page instance, keeping it in
        /// m_moduleConfig, and reports whether it is available.
        /// </summary>
        private bool LoadModuleConfig()
        {
            if (m_moduleConfig == null)
            {
                m_moduleConfig = ConfigObjectOperations.LoadConfiguration(c_ModuleConfig);
            }
            if (m_moduleConfig != null)
            {
                return true;
            }
            return false;
        }

        #endregion
	
        #region Event Handling

        #region Web Form Designer generated code
        override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		#endregion

		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
            this.ID = "ConfigPage";
            this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

        /// <summary>
        /// Private, and attached to Load in InitializeComponent, which OnInit calls. The user check
        /// runs first, then the four steps in order.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            BuildHtmlElement.ValidateLoggedOnUser();
            
            InitializeData();
            CollectData();
            ProcessData();
            BuildPage();
        }

	}
}
