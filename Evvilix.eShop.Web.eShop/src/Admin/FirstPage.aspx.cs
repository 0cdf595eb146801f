/*
 * Shows the admin first-page menu and redirects to a chosen module's page. Page_Load runs four
 * steps in order. InitializeData takes the shared domain configuration, the Admin_FirstPageMain
 * module and its title. CollectData reads page_action and page_actiondata. ProcessData redirects
 * on GotoPage. BuildPage sets the close text and fills the definition list from the module's
 * MainContent menu. The configuration and module fields set in the first step are read by the
 * redirect and build steps.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Evvilix.Sys.Lib.Collection;

using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Admin;

namespace Evvilix.eShop.Web.Admin
{
	public class FirstPage : System.Web.UI.Page
	{
        #region Protected Fields
        protected HtmlForm PageNav;
        protected Evvilix.eShop.Web.Admin.Controls.Information Information;
        protected Evvilix.eShop.Web.Admin.Controls.DefinitionList DefinitionList;
        protected Evvilix.eShop.Web.Admin.Controls.PageNavClose PageNavClose;
        #endregion

        #region Constants
        /// <summary>
        /// Key of the module, in the shared configuration, that supplies this page's texts and
        /// menu.
        /// </summary>
        private const string c_AdminModule = "Admin_FirstPageMain";
        #endregion

        #region Private Fields
        /// <summary>
        /// Both stay empty unless the request supplies non-empty values, so PageNavigate can call
        /// ToLower and Length on them without null checks.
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
        /// <summary>
        /// The module is looked up only when a configuration exists.
        /// </summary>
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
                // The Page_Title text of the module is exposed through WebPageTitle.
                m_WebPageTitle = ConfigClassHelper.GetTextValue(m_ThisModule, "Page_Title");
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
        /// On GotoPage, in any letter case, with non-empty action data, the data is used as a
        /// module key. The browser goes to the file name of that module's implementation from
        /// GetImplementation(null, null). For an unknown module targetPage stays empty, and the
        /// page renders normally.
        /// </summary>
        private bool PageNavigate()
        {
            string pageAction = m_PageAction.ToLower();

            if ((m_PageAction.ToLower() == "gotopage") && (m_PageActionData.Length > 0))
            {
                Evvilix.eShop.Lib.Configuration.Module webModule;
                string targetPage = "";

                webModule = (Evvilix.eShop.Lib.Configuration.Module)(m_ThisConfig.Modules)[m_PageActionData];
                if (webModule != null)
                {
                    targetPage = webModule.Implementations.GetImplementation(null, null).FileName;
                }

                if (targetPage.Length > 0)
                {
                    // Passing true ends the response, so BuildPage does not run after a redirect.
                    Response.Redirect(targetPage, true);
                }
            }
            return true;
        }

        private void BuildPage()
        {
            // Content is built only after the frame step; BuildPageFrame returns true, so content
            // is always built.
            if (BuildPageFrame())
            {
                BuildPageContent();
            }
        }

        private bool BuildPageFrame()
        {
            PageNavClose.CloseText = ConfigClassHelper.GetTextValue(m_ThisModule, "Page_CloseButton");

            return true;
        }


        private bool BuildPageContent()
        {
            // If the module has no MainContent menu, the list control is left untouched. If the
            // menu has no root or no children, the list is set to an empty array.
            Evvilix.eShop.Lib.Configuration.Menu webMenu = (Evvilix.eShop.Lib.Configuration.Menu)(m_ThisModule.Menus)["MainContent"];
            if (webMenu != null)
            {
                string        intText;
                ArrayList contentArray = new ArrayList();

                Evvilix.eShop.Lib.Configuration.MenuItem    rootMenuItem   = webMenu.RootItem;
                if (rootMenuItem != null)
                {
                    if (rootMenuItem.ChildCount > 0)
                    {
                        foreach (Evvilix.eShop.Lib.Configuration.MenuItem child in rootMenuItem.Children)
                        {
                            // The label falls back to the item name when its text is null or
                            // empty.
                            intText = child.Text.TextValues.GetText(null, null);
                            if (intText == null)
                            {
                                intText = child.Name;
                            }
                            else if (intText.Length == 0)
                            {
                                intText = child.Name;
                            }

                            string actionAttr = child.Link.Url;

                            if (actionAttr == null) 
                            {
                                actionAttr = "";
                            }
                            // A non-empty URL becomes a script call carrying GotoPage and that
                            // URL. For example, 'Admin_X' gives
                            // javascript:PageNavigate('GotoPage', 'Admin_X');. An empty or null
                            // URL stays an empty string.
                            if (actionAttr.Length > 0)
                            {
                                actionAttr = "javascript:PageNavigate('GotoPage', '" + actionAttr + "');";
                            }
                            contentArray.Add(new Evvilix.eShop.Web.Admin.HtmlBuilder.GenericData(intText, actionAttr));
                        }
                    }
                }
                DefinitionList.ListItems = contentArray;
            }

            return true;
        }

        #endregion
	
        #region Event Handling
        /// <summary>
        /// Later steps read the fields that earlier steps set, so the four calls must stay in this
        /// order after the user check.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
		{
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
