/*
 * Shows the naming step of the first-page layout wizard. It loads the configuration, its text
 * module and the session-held FirstpageLayoutData, and fills the information panel. It then sets
 * up one text input with a title and description taken from the module and the name stored so far.
 * The data object sits under the same session key as the other first-page layout steps, so the
 * input shows whatever name that shared object holds.
 */
using System;
using System.Collections;
using System.Web.UI;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Admin.DataClasses;
using Evvilix.eShop.Web.Admin.HtmlBuilder;
using Evvilix.eShop.Web.Base;

namespace Evvilix.eShop.Web.Admin
{
    /// <summary>
    ///		Summary description for FPLayout_Name_Name.
    /// </summary>
    public class FPLayout_Name_Name : UserControl
    {
        private eShopConfiguration m_ThisConfig;
        private Module m_ThisModule;
        private FirstpageLayoutData m_ThisData;

        /// <summary>
        /// Differs from the class name, so the configuration entry read is Admin_FPLayout_Name.
        /// </summary>
        private const string c_AdminModule = "Admin_FPLayout_Name";
        private const string c_AdminData = "Admin_FPLayoutData";

        protected Evvilix.eShop.Web.Admin.Controls.Information Information;

        protected Evvilix.eShop.Web.Admin.Controls.TextInput Layout_Name;

        /// <summary>
        /// Chained lookups: configuration, then module, then session data, each run only if the
        /// previous one succeeded.
        /// </summary>
        private void InitializeData()
        {
            // Key: Admin Configuration
            bool result = InitCurrentConfig();

            // Key: Admin Module
            if (result == true)
                result = InitCurrentModule();

            // Key: Admin Data
            if (result == true)
                result = InitCurrentData();
        }

        private bool InitCurrentConfig()
        {
            m_ThisConfig = Domain.Configuration;
            if (m_ThisConfig != null)
                return true;

            return false;
        }

        private bool InitCurrentModule()
        {
            m_ThisModule = (Module)m_ThisConfig.Modules[c_AdminModule];
            if (m_ThisModule != null)
                return true;

            return false;
        }

        private bool InitCurrentData()
        {
            // get current data from session
            m_ThisData = (FirstpageLayoutData)Session[c_AdminData];
            // Without session data an empty object is used. BuildPageContent then reads its
            // FirstPageName, which it expects to be non-null.
            if (m_ThisData == null)
            {
                m_ThisData = new FirstpageLayoutData();
            }

            return true;
        }

        private void BuildPage()
        {
            // build info area
            bool result = BuildPageInfoArea();

            // build content area
            if (result == true)
                BuildPageContent();
        }

        private bool BuildPageInfoArea()
        {
            // build info area
            ArrayList info = new ArrayList();
            if (m_ThisModule != null)
            {
                // Null or empty texts are dropped before the list is handed to the panel.
                string txt = m_ThisModule.GetTextValue("Page_Information1");
                if ((txt != null) && (txt.Length > 0))
                    info.Add(txt);

                txt = m_ThisModule.GetTextValue("Page_Information2");
                if ((txt != null) && (txt.Length > 0))
                    info.Add(txt);

                txt = m_ThisModule.GetTextValue("Page_Information3");
                if ((txt != null) && (txt.Length > 0))
                    info.Add(txt);

                Information.InformationTexts = info;
            }

            return true;
        }

        /// <summary>
        /// Expects m_ThisModule and m_ThisData to be set, which holds only when all three lookups
        /// in InitializeData succeeded.
        /// </summary>
        private bool BuildPageContent()
        {
            // Title and description come from the module entries Name_Title and Name_Desc.
            Layout_Name.Title       = m_ThisModule.GetTextValue("Name_Title");
            Layout_Name.Description = m_ThisModule.GetTextValue("Name_Desc");
            // A stored name is shown as it is. An empty one gives an empty input value.
            if (m_ThisData.FirstPageName.Length > 0)
            {
                Layout_Name.Value = m_ThisData.FirstPageName;
            }
            else
            {
                Layout_Name.Value = "";
            }

            return true;
        }

        #region AutoEvents
        /// <summary>
        /// Builds from scratch on every load, so the input shows the session value as it stands at
        /// load time.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // init data
            InitializeData();

            // build the page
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
        ///		Required method for Designer support - do not modify
        ///		the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
        }
        #endregion
    }
}
