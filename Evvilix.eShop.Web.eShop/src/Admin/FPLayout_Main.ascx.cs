/*
 * Builds the main-frame step of the first-page layout wizard. It loads the configuration, its text
 * module and the FirstpageLayoutData from session, then fills the information panel. It then
 * offers four previews of the info area, each paired with a radio select. Each lookup runs only
 * after the previous one succeeded, and the page builder reads what they set. The session data is
 * shared with the other first-page layout steps through c_AdminData, so the stored
 * SelectedInfoLayout decides which option starts checked.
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
    ///		Summary description for FPLayout_Main.
    /// </summary>
    public class FPLayout_Main : UserControl
    {
        private eShopConfiguration m_ThisConfig;
        private Module m_ThisModule;
        /// <summary>
        /// Null until InitCurrentData runs, which happens only when the configuration and the
        /// module were both found.
        /// </summary>
        private FirstpageLayoutData m_ThisData;

        /// <summary>
        /// Configuration module for this step's texts. It differs from the content step's key,
        /// while c_AdminData is the same.
        /// </summary>
        private const string c_AdminModule = "Admin_FPLayout_Main";
        private const string c_AdminData = "Admin_FPLayoutData";

        protected Evvilix.eShop.Web.Admin.Controls.Information Information;

        protected Evvilix.eShop.Web.Admin.Controls.RadioSelect SelectFPFrame0;
        protected Evvilix.eShop.Web.Admin.Controls.FirstPagePreview FPFrame0;
        protected Evvilix.eShop.Web.Admin.Controls.RadioSelect SelectFPFrame1;
        protected Evvilix.eShop.Web.Admin.Controls.FirstPagePreview FPFrame1;
        protected Evvilix.eShop.Web.Admin.Controls.RadioSelect SelectFPFrame2T;
        protected Evvilix.eShop.Web.Admin.Controls.FirstPagePreview FPFrame2T;
        protected Evvilix.eShop.Web.Admin.Controls.RadioSelect SelectFPFrame2B;
        protected Evvilix.eShop.Web.Admin.Controls.FirstPagePreview FPFrame2B;

        /// <summary>
        /// Each step is gated on the result of the one before. The result of the last step is not
        /// examined.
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
            // Reached only with a non-null configuration, which InitCurrentConfig has already
            // checked.
            m_ThisModule = (Module)m_ThisConfig.Modules[c_AdminModule];
            if (m_ThisModule != null)
                return true;

            return false;
        }

        private bool InitCurrentData()
        {
            // get current data from session
            m_ThisData = (FirstpageLayoutData)Session[c_AdminData];
            // Missing session data is replaced by a fresh object that is not stored back. The
            // switch in BuildPageContent then falls to its default.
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
                // Null or empty texts are skipped. If all three are missing, an empty list still
                // replaces the panel's texts.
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
        /// The previews differ only in their info area: blank, single cell, big top or big bottom.
        /// The content area is blank in all four, so the choice concerns the info frame alone.
        /// </summary>
        private bool BuildPageContent()
        {
            // build info
            FPFrame0.InfoAreaType  = Evvilix.eShop.Web.Admin.Controls.InfoAreaType.Blank;
            FPFrame1.InfoAreaType  = Evvilix.eShop.Web.Admin.Controls.InfoAreaType.Cells1;
            FPFrame2T.InfoAreaType = Evvilix.eShop.Web.Admin.Controls.InfoAreaType.Cells2BigTop;
            FPFrame2B.InfoAreaType = Evvilix.eShop.Web.Admin.Controls.InfoAreaType.Cells2BigBottom;
            FPFrame0.ContentAreaType  = Evvilix.eShop.Web.Admin.Controls.ContentAreaType.Blank;
            FPFrame1.ContentAreaType  = Evvilix.eShop.Web.Admin.Controls.ContentAreaType.Blank;
            FPFrame2T.ContentAreaType = Evvilix.eShop.Web.Admin.Controls.ContentAreaType.Blank;
            FPFrame2B.ContentAreaType = Evvilix.eShop.Web.Admin.Controls.ContentAreaType.Blank;
            // The four selects share the Name Layout_MainFrame. Their Values are the strings the
            // switch below compares with SelectedInfoLayout.
            SelectFPFrame0.Name  = "Layout_MainFrame";
            SelectFPFrame0.Value = "Info0";
            SelectFPFrame1.Name  = "Layout_MainFrame";
            SelectFPFrame1.Value = "Info1";
            SelectFPFrame2T.Name  = "Layout_MainFrame";
            SelectFPFrame2T.Value = "Info2T";
            SelectFPFrame2B.Name  = "Layout_MainFrame";
            SelectFPFrame2B.Value = "Info2B";

            // check selected info frame
            switch (m_ThisData.SelectedInfoLayout)
            {
                // For example, a stored SelectedInfoLayout of "Info2T" checks SelectFPFrame2T
                // only.
                case "Info1":
                    SelectFPFrame1.IsChecked = true;
                    break;
                case "Info2T":
                    SelectFPFrame2T.IsChecked = true;
                    break;
                case "Info2B":
                    SelectFPFrame2B.IsChecked = true;
                    break;
                // Info0 is also the fallback, so a null, empty or unknown stored value checks the
                // blank layout.
                case "Info0":
                default:
                    SelectFPFrame0.IsChecked = true;
                    break;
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
