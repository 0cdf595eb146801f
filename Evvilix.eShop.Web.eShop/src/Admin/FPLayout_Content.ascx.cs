/*
 * Builds the content-layout step of the first-page layout admin wizard. Page_Load first resolves
 * the shop configuration, then this control's text module, then the wizard data kept in session.
 * It then fills the information panel and sets up nine preview and radio-select pairs, one for
 * each content arrangement. The data object lives in session under a key shared with the other
 * first-page layout steps, so a layout stored earlier in the session shows up checked here. Setup
 * runs in a fixed order because each step reads the field the step before it set, and page
 * building reads all three.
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
    ///		Summary description for FPLayout_Content.
    /// </summary>
    public class FPLayout_Content : UserControl
    {
        /// <summary>
        /// Shop-wide configuration from Domain. InitCurrentModule looks this control's module up in
        /// it, so it must be set first.
        /// </summary>
        private eShopConfiguration m_ThisConfig;
        /// <summary>
        /// Module that holds this page's display texts, found under c_AdminModule. When it is null
        /// the information panel is left as it was.
        /// </summary>
        private Module m_ThisModule;
        /// <summary>
        /// Wizard state read from session. It stays null if the configuration or module lookup
        /// fails, because InitCurrentData is then never reached.
        /// </summary>
        private FirstpageLayoutData m_ThisData;

        /// <summary>
        /// Key of this control's entry in the configuration's Modules collection.
        /// </summary>
        private const string c_AdminModule = "Admin_FPLayout_Content";
        /// <summary>
        /// Session key of the wizard data. FPLayout_Main and FPLayout_Name_Name read the same key,
        /// so all three steps work on one FirstpageLayoutData object.
        /// </summary>
        private const string c_AdminData = "Admin_FPLayoutData";

        protected Evvilix.eShop.Web.Admin.Controls.Information Information;

        protected Evvilix.eShop.Web.Admin.Controls.RadioSelect SelectFPContent1;
        protected Evvilix.eShop.Web.Admin.Controls.FirstPagePreview FPContent1;
        protected Evvilix.eShop.Web.Admin.Controls.RadioSelect SelectFPContent2;
        protected Evvilix.eShop.Web.Admin.Controls.FirstPagePreview FPContent2;
        protected Evvilix.eShop.Web.Admin.Controls.RadioSelect SelectFPContent3L;
        protected Evvilix.eShop.Web.Admin.Controls.FirstPagePreview FPContent3L;
        protected Evvilix.eShop.Web.Admin.Controls.RadioSelect SelectFPContent3R;
        protected Evvilix.eShop.Web.Admin.Controls.FirstPagePreview FPContent3R;
        protected Evvilix.eShop.Web.Admin.Controls.RadioSelect SelectFPContent3T;
        protected Evvilix.eShop.Web.Admin.Controls.FirstPagePreview FPContent3T;
        protected Evvilix.eShop.Web.Admin.Controls.RadioSelect SelectFPContent3B;
        protected Evvilix.eShop.Web.Admin.Controls.FirstPagePreview FPContent3B;
        protected Evvilix.eShop.Web.Admin.Controls.RadioSelect SelectFPContent4;
        protected Evvilix.eShop.Web.Admin.Controls.FirstPagePreview FPContent4;
        protected Evvilix.eShop.Web.Admin.Controls.RadioSelect SelectFPContent6H;
        protected Evvilix.eShop.Web.Admin.Controls.FirstPagePreview FPContent6H;
        protected Evvilix.eShop.Web.Admin.Controls.RadioSelect SelectFPContent6V;
        protected Evvilix.eShop.Web.Admin.Controls.FirstPagePreview FPContent6V;

        /// <summary>
        /// Runs the three lookups as a chain: each step runs only if the one before returned true.
        /// A missing configuration or module therefore leaves every later field unset.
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
            // Returns false when Domain gives no configuration. That stops InitializeData before
            // the module lookup would dereference a null configuration.
            m_ThisConfig = Domain.Configuration;
            if (m_ThisConfig != null)
                return true;

            return false;
        }

        private bool InitCurrentModule()
        {
            // The entry is cast to Module. A null result makes this return false, which skips the
            // session lookup.
            m_ThisModule = (Module)m_ThisConfig.Modules[c_AdminModule];
            if (m_ThisModule != null)
                return true;

            return false;
        }

        private bool InitCurrentData()
        {
            // get current data from session
            m_ThisData = (FirstpageLayoutData)Session[c_AdminData];
            // When the session holds nothing under the key, an empty object is used so the switch
            // in BuildPageContent falls to its default. It is not written back into session here.
            if (m_ThisData == null)
            {
                m_ThisData = new FirstpageLayoutData();
            }

            return true;
        }

        /// <summary>
        /// The content area is built only if BuildPageInfoArea reports success. As written, that
        /// method returns true on every path.
        /// </summary>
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
            // Without a module no texts can be read, and Information.InformationTexts is not
            // assigned at all.
            if (m_ThisModule != null)
            {
                // Up to three texts are collected in order, and null or empty ones are dropped.
                // For example, an empty Page_Information2 gives a two-entry list holding the first
                // and third texts.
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
        /// Every preview shows a single-cell info area, so only the content arrangement differs
        /// between the nine choices. Each preview's content type corresponds to the Value of its
        /// radio select.
        /// </summary>
        private bool BuildPageContent()
        {
            // build info
            FPContent1.InfoAreaType     = Evvilix.eShop.Web.Admin.Controls.InfoAreaType.Cells1;
            FPContent2.InfoAreaType     = Evvilix.eShop.Web.Admin.Controls.InfoAreaType.Cells1;
            FPContent3L.InfoAreaType    = Evvilix.eShop.Web.Admin.Controls.InfoAreaType.Cells1;
            FPContent3R.InfoAreaType    = Evvilix.eShop.Web.Admin.Controls.InfoAreaType.Cells1;
            FPContent3T.InfoAreaType    = Evvilix.eShop.Web.Admin.Controls.InfoAreaType.Cells1;
            FPContent3B.InfoAreaType    = Evvilix.eShop.Web.Admin.Controls.InfoAreaType.Cells1;
            FPContent4.InfoAreaType     = Evvilix.eShop.Web.Admin.Controls.InfoAreaType.Cells1;
            FPContent6H.InfoAreaType    = Evvilix.eShop.Web.Admin.Controls.InfoAreaType.Cells1;
            FPContent6V.InfoAreaType    = Evvilix.eShop.Web.Admin.Controls.InfoAreaType.Cells1;
            FPContent1.ContentAreaType  = Evvilix.eShop.Web.Admin.Controls.ContentAreaType.Cells1;
            FPContent2.ContentAreaType  = Evvilix.eShop.Web.Admin.Controls.ContentAreaType.Cells2Horizontal;
            FPContent3L.ContentAreaType = Evvilix.eShop.Web.Admin.Controls.ContentAreaType.Cells3Left;
            FPContent3R.ContentAreaType = Evvilix.eShop.Web.Admin.Controls.ContentAreaType.Cells3Right;
            FPContent3T.ContentAreaType = Evvilix.eShop.Web.Admin.Controls.ContentAreaType.Cells3Top;
            FPContent3B.ContentAreaType = Evvilix.eShop.Web.Admin.Controls.ContentAreaType.Cells3Bottom;
            FPContent4.ContentAreaType  = Evvilix.eShop.Web.Admin.Controls.ContentAreaType.Cells4;
            FPContent6H.ContentAreaType = Evvilix.eShop.Web.Admin.Controls.ContentAreaType.Cells6Horizontal;
            FPContent6V.ContentAreaType = Evvilix.eShop.Web.Admin.Controls.ContentAreaType.Cells6Vertical;
            // All nine radio selects share the Name Layout_ContentFrame and differ only in Value.
            // Each Value is the string the switch below compares with SelectedContentLayout, so
            // both must be spelled the same.
            SelectFPContent1.Name  = "Layout_ContentFrame";
            SelectFPContent1.Value = "Content1";
            SelectFPContent2.Name  = "Layout_ContentFrame";
            SelectFPContent2.Value = "Content2";
            SelectFPContent3L.Name  = "Layout_ContentFrame";
            SelectFPContent3L.Value = "Content3L";
            SelectFPContent3R.Name  = "Layout_ContentFrame";
            SelectFPContent3R.Value = "Content3R";
            SelectFPContent3T.Name  = "Layout_ContentFrame";
            SelectFPContent3T.Value = "Content3T";
            SelectFPContent3B.Name  = "Layout_ContentFrame";
            SelectFPContent3B.Value = "Content3B";
            SelectFPContent4.Name  = "Layout_ContentFrame";
            SelectFPContent4.Value = "Content4";
            SelectFPContent6H.Name  = "Layout_ContentFrame";
            SelectFPContent6H.Value = "Content6H";
            SelectFPContent6V.Name  = "Layout_ContentFrame";
            SelectFPContent6V.Value = "Content6V";

            // check selected content frame
            switch (m_ThisData.SelectedContentLayout)
            {
                // Exactly one option ends up checked. For example, a stored SelectedContentLayout
                // of "Content3R" checks SelectFPContent3R and no other select.
                case "Content2":
                    SelectFPContent2.IsChecked = true;
                    break;
                case "Content3L":
                    SelectFPContent3L.IsChecked = true;
                    break;
                case "Content3R":
                    SelectFPContent3R.IsChecked = true;
                    break;
                case "Content3T":
                    SelectFPContent3T.IsChecked = true;
                    break;
                case "Content3B":
                    SelectFPContent3B.IsChecked = true;
                    break;
                case "Content4":
                    SelectFPContent4.IsChecked = true;
                    break;
                case "Content6H":
                    SelectFPContent6H.IsChecked = true;
                    break;
                case "Content6V":
                    SelectFPContent6V.IsChecked = true;
                    break;
                // Content1 is also the fallback. A null, empty or unrecognised stored value checks
                // the single-cell layout, because a null string in a C# switch matches no case
                // label.
                case "Content1":
                default:
                    SelectFPContent1.IsChecked = true;
                    break;
            }

            // Returns true on every path, and BuildPage does not look at the result.
            return true;
        }

        #region AutoEvents
        /// <summary>
        /// Initialization must come before building, since BuildPageContent reads m_ThisData. Both
        /// run on every load.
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
        /// <summary>
        /// The designer hook runs before base.OnInit raises the Init event.
        /// </summary>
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
