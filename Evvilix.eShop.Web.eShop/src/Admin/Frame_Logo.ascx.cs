/*
 * Builds the logo step of the company info wizard. It loads the configuration, its text module and
 * the CompInfoWizardData from session, then fills the information panel. It creates an MF_Logo
 * control in code, labels it and feeds it the three logo image URLs from the data. The placeholder
 * is emptied before the control is added, so each load yields one logo editor.
 */
using System;
using System.Web.UI;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Admin.Controls;
using Evvilix.eShop.Web.Admin.DataClasses;
using Evvilix.eShop.Web.Base;

namespace Evvilix.eShop.Web.Admin
{
    /// <summary>
    ///		Summary description for Frame_Logo.
    /// </summary>
    public class Frame_Logo : UserControl
    {
        private eShopConfiguration m_ThisConfig;
        private Module m_ThisModule;
        private CompInfoWizardData m_ThisData;

        private const string c_AdminModule = "Admin_Frame_Logo";
        /// <summary>
        /// Session key of the company info wizard data. It is not shared with the frame or
        /// first-page layout keys.
        /// </summary>
        private const string c_AdminData = "Admin_CompInfoData";

        protected Evvilix.eShop.Web.Admin.Controls.Information Information;

        protected System.Web.UI.WebControls.PlaceHolder PageContent;

        /// <summary>
        /// Each lookup runs only if the previous one succeeded. If the configuration or module is
        /// missing, m_ThisData stays null until BuildPageContent loads it.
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
            m_ThisData = (CompInfoWizardData)Session[c_AdminData];
            // When the session holds nothing, an empty object is used and is not stored back.
            if (m_ThisData == null)
            {
                m_ThisData = new CompInfoWizardData();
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
            System.Collections.ArrayList info = new System.Collections.ArrayList();
            if (m_ThisModule != null)
            {
                // Null or empty texts are skipped before the list goes to the panel.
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
        /// Clearing the placeholder first keeps a repeated build from adding a second editor. The
        /// fixed ID Frame_Logo gives the created control the same ID on each request.
        /// </summary>
        private bool BuildPageContent()
        {
            // destroy existing content
            PageContent.Controls.Clear();

            // create logo control
            MF_Logo mfLogo = new MF_Logo();
            if (mfLogo != null)
            {
                mfLogo.ID = "Frame_Logo";
                // These labels are fixed English strings, not texts read from the module.
                mfLogo.BackgroundColorText = "Background Color";
                mfLogo.TextColor = "Text Color";
                mfLogo.LogoBrowseText = "Browse";
                mfLogo.LogoImageText = "Logo";
                mfLogo.MenuSampleText = "Menu Text";

                // m_ThisData is still null when InitializeData stopped at a missing configuration
                // or module. Calling InitCurrentData here loads the session data or an empty
                // object, so the three URL reads below have an object to read.
                if (m_ThisData == null)
                    InitCurrentData();

                // The stored image paths are handed to the editor: main logo, background image and
                // end image.
                mfLogo.LogoImageUrl   = m_ThisData.Logo;
                mfLogo.LogoBgImageUrl = m_ThisData.LogoBg;
                mfLogo.LogoEndImageUrl = m_ThisData.LogoEnd;

                // show logo
                PageContent.Controls.Add(mfLogo);
            }

            return true;
        }

        #region AutoEvents
        /// <summary>
        /// Initialization must come before building, since BuildPageContent reads m_ThisData.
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
