/*
 * Shows the admin assignment page with a title, up to three information texts and a cancel button,
 * and returns to FirstPage.aspx on cancel. The admin configuration is cached in the session under
 * eShop.Admin, and is loaded through ConfigObjectOperations only when the session holds none.
 * Page_Load runs the init, collect, process and build steps in that order. The build steps read
 * the Admin_FirstPageAssign module found during init. The content area is only cleared.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Evvilix.eShop.Lib.Configuration;

namespace Evvilix.eShop.Web.Admin
{
	public class FirstPageAssign : System.Web.UI.Page
	{
        #region Constants
        /// <summary>
        /// Key of the module whose texts supply the title, information lines and cancel label.
        /// </summary>
        private const string c_AdminModule = "Admin_FirstPageAssign";
        #endregion

        #region Protected Fields
        protected HtmlForm PageNav;
        protected Evvilix.eShop.Web.Admin.Controls.Information Information;
        protected System.Web.UI.WebControls.PlaceHolder PageContent;
        protected Evvilix.eShop.Web.Admin.Controls.PageNavCancel PageNavCancel;
        #endregion

        #region Private Fields
        eShopConfiguration m_AdminConfig = null;
        Evvilix.eShop.Lib.Configuration.Module m_AdminModule = null;

        /// <summary>
        /// Empty unless the request gives non-empty values, so ToLower in PageNavigate never sees
        /// null.
        /// </summary>
        private string      m_PageAction = "";
        private string      m_PageActionData = "";
        private string      m_PageTitle = "";
        #endregion

        #region Public Properties
        public string PageTitle
        {
            get { return m_PageTitle; }
        }
        #endregion

        #region Private Processing

        private void InitializeData()
        {
            if (InitCurrentConfig())
            {
                InitCurrentModule();

            }
        }


        private bool InitCurrentConfig()
        {
            // A session copy is reused if present. A freshly loaded one is stored back, so later
            // requests in the same session skip loading.
            m_AdminConfig =  (eShopConfiguration) Session["eShop.Admin"];
            if (m_AdminConfig == null)
            {
                m_AdminConfig = ConfigObjectOperations.LoadConfiguration("eShop.Admin");
            }
            if (m_AdminConfig != null)
            {
                Session["eShop.Admin"] = m_AdminConfig;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Only a module with this page's key is accepted; on a miss the field stays null.
        /// </summary>
        private bool InitCurrentModule()
        {
            m_AdminModule = (Evvilix.eShop.Lib.Configuration.Module) (m_AdminConfig.Modules)[c_AdminModule];
            if (m_AdminModule != null)
            {
                return true;
            }
            return false;
        }

        private void CollectData()
        {
            CollectNavigation();
        }

        private bool CollectNavigation()
        {
            string argument;

            // Get the action to perform on the page
            argument = Request.Params.Get("page_action");
            if (argument != null && argument.Length > 0)
            {
                m_PageAction = argument;
            }

            // Get the action data to be processed on a later page
            argument = Request.Params.Get("page_actiondata");
            if (argument != null && argument.Length > 0)
            {
                m_PageActionData = argument;
            }
            return true;
        }

        private void ProcessData()
        {
            PageNavigate();
        }

        /// <summary>
        /// Only cancel, in any case, acts. Redirect with true ends the response, so the build steps
        /// never run. Any other action, including an empty one, falls through and the page is
        /// built.
        /// </summary>
        private bool PageNavigate() 
        {
            switch (m_PageAction.ToLower())
            {
                case "cancel":
                    Response.Redirect ("FirstPage.aspx", true);
                    break;

                default:
                    break;
            }
            return true;
        }

        /// <summary>
        /// Each build step runs only if the previous one returned true. All three return true, so
        /// all three run.
        /// </summary>
        private void BuildPage()
        {
            bool result = this.BuildPageFrame();
            if (result)
            {
                result = this.BuildPageInfoArea();
            }
            if (result)
            {
                result = this.BuildPageContent();
            }
        }
        private bool BuildPageFrame()
        {
            // The title is read by markup through the PageTitle property.
            m_PageTitle = ConfigClassHelper.GetTextValue(m_AdminModule, "Page_Title");

            PageNavCancel.CancelText = ConfigClassHelper.GetTextValue(m_AdminModule, "Page_CancelButton");

            return true;
        }

        /// <summary>
        /// Collects Page_Information1 to 3 in order and skips null or empty texts; for example,
        /// only 1 and 3 set gives a two-item list. Without a module, the Information control is
        /// left unchanged.
        /// </summary>
        private bool BuildPageInfoArea()
        {
            ArrayList infoArray = new ArrayList();

            if (m_AdminModule != null)
            {
                string info = ConfigClassHelper.GetTextValue(m_AdminModule, "Page_Information1");
                if ((info != null) && (info.Length > 0))
                {
                    infoArray.Add(info);
                }

                info = ConfigClassHelper.GetTextValue(m_AdminModule, "Page_Information2");
                if ((info != null) && (info.Length > 0))
                {
                    infoArray.Add(info);
                }

                info = ConfigClassHelper.GetTextValue(m_AdminModule, "Page_Information3");
                if ((info != null) && (info.Length > 0))
                {
                    infoArray.Add(info);
                }

                Information.InformationTexts = infoArray;
            }
            return true;
        }

        private bool BuildPageContent()
        {
            // Leaves the placeholder with no child controls.
            PageContent.Controls.Clear();
            return true;
        }


        #endregion
			
        #region Event Handling
        protected void Page_Load(object sender, System.EventArgs e)
		{
            // Runs before any configuration or request data is used.
            BuildHtmlElement.ValidateLoggedOnUser();
            
            InitializeData();
            CollectData();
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
		#endregion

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
