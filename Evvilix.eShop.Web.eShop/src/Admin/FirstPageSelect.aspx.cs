/*
 * Lists the modules of the FirstPage module group as links and redirects to FirstPageContent.aspx
 * for the chosen one. It takes the shared domain configuration and the Admin_FirstPageSelect
 * module for the title, cancel text and up to three information texts. Page_Load runs the init,
 * collect, process and build steps in order. A redirect on GotoPage or cancel ends the response
 * before the build step.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Admin;

namespace Evvilix.eShop.Web.Admin
{
	public class FirstPageSelect : System.Web.UI.Page
	{
        #region Protected Fields
        protected HtmlForm PageNav;
        protected Evvilix.eShop.Web.Admin.Controls.Information Information;
        protected Evvilix.eShop.Web.Admin.Controls.DefinitionList DefinitionList;
        protected Evvilix.eShop.Web.Admin.Controls.PageNavCancel PageNavCancel;
        #endregion

        #region Constants
        /// <summary>
        /// Key of the module whose texts supply this page's title, information lines and cancel
        /// label.
        /// </summary>
        private const string c_AdminModule = "Admin_FirstPageSelect";
        #endregion

        #region Private Fields
        /// <summary>
        /// Empty unless the request gives non-empty values, so PageNavigate can call ToLower and
        /// Length safely.
        /// </summary>
        private string m_PageAction = "";      
        private string m_PageActionData = "";

        eShopConfiguration  m_ThisConfig = null;
        Evvilix.eShop.Lib.Configuration.Module m_ThisModule = null;
        string              m_WebPageTitle = "";
        #endregion

        #region Public Methods

        public string WebPageTitle
        {
            get {return m_WebPageTitle;}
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
            m_ThisConfig = Evvilix.eShop.Web.Base.Domain.Configuration;
            if (m_ThisConfig != null)
            {
                return true;
            }
            return false;
        }

        private bool InitCurrentModule()
        {
            m_ThisModule = (Evvilix.eShop.Lib.Configuration.Module)(m_ThisConfig.Modules)[c_AdminModule];
            if (m_ThisModule != null)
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

            // Set the action to perform on the page
            argument = Request.Params.Get("page_action");
            if (argument != null && argument.Length > 0)
            {
                m_PageAction = argument;
            }

            // Set the action data to be processed on the next page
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
        /// GotoPage, in any case, with non-empty data redirects to FirstPageContent.aspx with the
        /// data as Module; for example, 'Shop' gives FirstPageContent.aspx?Module=Shop.
        /// FirstPageContent reads it as module, since request parameter names match without regard
        /// to case. Cancel goes to FirstPage.aspx, and any other action builds the page.
        /// </summary>
        private bool PageNavigate()
        {
            switch (m_PageAction.ToLower())
            {
                case "gotopage":
                    if (m_PageActionData.Length > 0)
                    {
                        Response.Redirect("FirstPageContent.aspx?Module=" + m_PageActionData, true);
                    }
                    break;
                case "cancel":
                    Response.Redirect ("FirstPage.aspx", true);
                    break;
			}
			return true;
		}

		private void BuildPage()
		{
            // Each build step runs only if the previous one returned true. All return true, so all
            // three run.
            bool pageWell = BuildPageFrame();
            if (pageWell)
            {
                pageWell = this.BuildPageInfoArea();
            }
            if (pageWell)
            {
                pageWell = this.BuildPageContent();
            }
        }

        private bool BuildPageFrame()
		{
			m_WebPageTitle = ConfigClassHelper.GetTextValue(m_ThisModule, "Page_Title");

			PageNavCancel.CancelText = ConfigClassHelper.GetTextValue(m_ThisModule, "Page_CancelButton");

			return true;
		}


        /// <summary>
        /// Collects Page_Information1 to 3 in order and skips null or empty texts. Without a
        /// module, the Information control is left unchanged.
        /// </summary>
        private bool BuildPageInfoArea()
        {

            ArrayList infoArray = new ArrayList();

            if (m_ThisModule != null)
            {

                string info = ConfigClassHelper.GetTextValue(m_ThisModule, "Page_Information1");
                if ((info != null) && (info.Length > 0))
                {
                    infoArray.Add(info);
                }
                info = ConfigClassHelper.GetTextValue(m_ThisModule, "Page_Information2");
                if ((info != null) && (info.Length > 0))			
                {
                    infoArray.Add(info);
                }
                info = ConfigClassHelper.GetTextValue(m_ThisModule, "Page_Information3");
                if ((info != null) && (info.Length > 0))
                {
                    infoArray.Add(info);
                }
                Information.InformationTexts = infoArray;
            }
            return true;
        }

        /// <summary>
        /// Each module name in the FirstPage group becomes an item labelled with the name and
        /// linked to a PageNavigate call carrying GotoPage and that name. With no configuration or
        /// no names, the list is set to an empty array.
        /// </summary>
        private bool BuildPageContent()
		{
			//  Content Area

			ArrayList contentArray = new ArrayList();

            string[] contents = null;

            if (m_ThisConfig != null)
            {
                contents = m_ThisConfig.Modules.GetModulesForModuleGroup("FirstPage");
            }
            if (contents != null && contents.Length > 0)
            {
                foreach (string content in contents)
                {
                    // For example, the name 'Shop' gives the link
                    // javascript:PageNavigate('GotoPage', 'Shop');, which leads through
                    // PageNavigate to FirstPageContent.aspx?Module=Shop.
                    contentArray.Add(new Evvilix.eShop.Web.Admin.HtmlBuilder.GenericData(content, 
                                                                "javascript:PageNavigate('GotoPage', '" + content + "');"));
				}
			}

            DefinitionList.ListItems = contentArray;

			return true;

        }


        #endregion

        #region Event Handling
        protected void Page_Load(object sender, System.EventArgs e)
		{
            // Runs before the configuration or any request value is used.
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
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
            this.ID = "ConfigPage";
        }
		#endregion
		#endregion
	}
}
