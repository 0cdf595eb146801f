/*
 * Builds the layout step of the frame wizard. It loads the configuration, its module and the
 * FrameInfoData shared with Frame_Action through the session, then fills the information panel. It
 * offers two main-frame previews, one with the info area on top and one with it at the bottom,
 * each with a radio select. The stored FrameLayout decides which one starts checked, and the top
 * arrangement is checked when nothing matching is stored.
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
    ///		Summary description for Frame_Layout.
    /// </summary>
    public class Frame_Layout : UserControl
    {
        private eShopConfiguration m_ThisConfig;
        private Module m_ThisModule;
        private FrameInfoData m_ThisData;

        private const string c_AdminModule = "Admin_Frame_Layout";
        /// <summary>
        /// Shared with Frame_Action, so both steps read and show one FrameInfoData.
        /// </summary>
        private const string c_AdminData = "Admin_FrameInfoData";

        protected Evvilix.eShop.Web.Admin.Controls.Information Information;

        protected Evvilix.eShop.Web.Admin.Controls.RadioSelect SelectFrameTop;
        protected Evvilix.eShop.Web.Admin.Controls.MainFramePreview MainFrameTop;
        protected Evvilix.eShop.Web.Admin.Controls.RadioSelect SelectFrameBottom;
        protected Evvilix.eShop.Web.Admin.Controls.MainFramePreview MainFrameBottom;

        /// <summary>
        /// Each lookup runs only if the previous one succeeded. The module lookup therefore never
        /// sees a null configuration.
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
            m_ThisData = (FrameInfoData)Session[c_AdminData];
            // Unlike Frame_Action, missing session data still counts as success here. A fresh
            // object then makes the switch fall to its default.
            if (m_ThisData == null)
            {
                m_ThisData = new FrameInfoData();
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
                // Null or empty texts are left out of the panel's list.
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
        /// Both selects use the Name Layout_MainFrame, which FPLayout_Main also uses, but with
        /// their own Values. Each Value matches the MainFrameType name of its preview, and the
        /// switch compares those strings with FrameLayout.
        /// </summary>
        private bool BuildPageContent()
        {
            // build info
            MainFrameTop.MainFrameType    = Evvilix.eShop.Web.Admin.Controls.MainFrameType.StandardInfoTop;
            MainFrameBottom.MainFrameType = Evvilix.eShop.Web.Admin.Controls.MainFrameType.StandardInfoBottom;
            SelectFrameTop.Name     = "Layout_MainFrame";
            SelectFrameTop.Value    = "StandardInfoTop";
            SelectFrameBottom.Name  = "Layout_MainFrame";
            SelectFrameBottom.Value = "StandardInfoBottom";

            // check selected frame
            switch (m_ThisData.FrameLayout)
            {
                // For example, a stored FrameLayout of "StandardInfoBottom" checks only the bottom
                // option.
                case "StandardInfoBottom":
                    SelectFrameBottom.IsChecked = true;
                    break;
                // StandardInfoTop is also the fallback for a null, empty or unknown FrameLayout.
                case "StandardInfoTop":
                default:
                    SelectFrameTop.IsChecked = true;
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
