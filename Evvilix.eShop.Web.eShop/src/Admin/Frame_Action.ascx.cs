/*
 * Builds the action step of the frame wizard, where the user picks whether to create a new frame,
 * copy one or edit one. It loads the configuration, its module and the FrameInfoData from session,
 * then fills the information panel. It then sets the action labels and the preselected action.
 * Finally it lists the frame names found among the front page's included modules as the choices
 * for both copy and edit. The session key is shared with Frame_Layout, so one FrameInfoData
 * carries the chosen action and module between steps.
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
    ///		Summary description for Frame_Action.
    /// </summary>
    public class Frame_Action : UserControl
    {
        private eShopConfiguration m_ThisConfig;
        private Module m_ThisModule;
        private FrameInfoData m_ThisData;

        private const string c_AdminModule = "Admin_Frame_Action";
        /// <summary>
        /// Same session key as Frame_Layout, so both steps see one FrameInfoData.
        /// </summary>
        private const string c_AdminData = "Admin_FrameInfoData";

        protected Evvilix.eShop.Web.Admin.Controls.Information Information;

        protected Evvilix.eShop.Web.Admin.Controls.NewCopyEditAction Layout;

        /// <summary>
        /// Each lookup runs only after the previous one returned true. If the configuration or
        /// module is missing, m_ThisData stays null.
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
            // Unlike the other steps, this returns false when the session holds nothing. It still
            // stores a fresh object in m_ThisData so BuildPageContent has data to read.
            if (m_ThisData == null)
            {
                m_ThisData = new FrameInfoData();
                return false;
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
                // Null or empty texts are skipped, so the panel gets between zero and three
                // entries.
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
        /// Everything in this method is skipped when the module was not found, including the
        /// labels.
        /// </summary>
        private bool BuildPageContent()
        {
            // build content area
            if (m_ThisModule != null)
            {
                // set action texts
                Layout.ActionNewText  = m_ThisModule.GetTextValue("Page_ActionNewText");
                Layout.ActionNewDesc  = m_ThisModule.GetTextValue("Page_ActionNewDesc");
                Layout.ActionCopyText = m_ThisModule.GetTextValue("Page_ActionCopyText");
                Layout.ActionCopyDesc = m_ThisModule.GetTextValue("Page_ActionCopyDesc");
                Layout.ActionEditText = m_ThisModule.GetTextValue("Page_ActionEditText");
                Layout.ActionEditDesc = m_ThisModule.GetTextValue("Page_ActionEditDesc");

                // set selected action
                if (m_ThisData.WizardAction.Length > 0)
                {
                    // A non-empty stored action, for example "copy", is passed through unchanged.
                    // An empty one preselects "new". WizardAction is expected to be non-null.
                    Layout.SelectedAction = m_ThisData.WizardAction;
                }
                else
                {
                    Layout.SelectedAction = "new";
                }

                // set copy and edit elements (if available)
                Site site = Domain.Site;
                // The copy and edit lists are filled only when Domain gives a site and that site
                // has a page keyed Front. Otherwise only the labels and the selected action are
                // set.
                if (site != null)
                {
                    // get frontpage config
                    Evvilix.eShop.Lib.Configuration.Page firstpage = site.Pages["Front"] as Evvilix.eShop.Lib.Configuration.Page;
                    if (firstpage != null)
                    {
                        // build temp array of all frame modules
                        System.Collections.ArrayList copyModules = new System.Collections.ArrayList();
                        // Each included module adds at most one entry: the value of its FrameName
                        // property wrapped in GenericData. Modules without that property are
                        // skipped.
                        foreach (IncludeModule module in firstpage.IncludeModules)
                        {
                            Evvilix.Sys.Lib.Xml.Property copyModule = module.Props["FrameName"] as Evvilix.Sys.Lib.Xml.Property;
                            if (copyModule != null)
                            {
                                copyModules.Add(new GenericData(copyModule.StringValue));
                            }
                        }

                        // When no module carries FrameName, neither list is assigned. Otherwise
                        // the same ArrayList instance becomes both CopyElements and EditElements.
                        if (copyModules.Count > 0)
                        {
                            // copy element array
                            Layout.CopyElements = copyModules;
                            // The stored ActionModule is preselected only in the list that matches
                            // the stored action, compared in lower case. For example, WizardAction
                            // "Edit" with ActionModule "Header" preselects Header in the edit list
                            // and leaves the copy list unselected.
                            if ((m_ThisData.ActionModule.Length > 0) && (m_ThisData.WizardAction.ToLower() == "copy"))
                            {
                                Layout.SelectedCopyElement = m_ThisData.ActionModule;
                            }

                            // edit element array
                            Layout.EditElements = copyModules;
                            if ((m_ThisData.ActionModule.Length > 0) && (m_ThisData.WizardAction.ToLower() == "edit"))
                            {
                                Layout.SelectedEditElement = m_ThisData.ActionModule;
                            }
                        }
                    }
                }
            }

            return true;
        }

        #region AutoEvents
        /// <summary>
        /// Initialization must come before building, since BuildPageContent reads both m_ThisModule
        /// and m_ThisData.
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
