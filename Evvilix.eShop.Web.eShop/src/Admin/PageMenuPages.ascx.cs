/*
 * Shows a landing page that lists every page of the current site, grouped alphabetically by first
 * character of the page name. Page_Load runs InitializeData, BuildHelpLink and BuildPageContent in
 * turn, then binds the Pages list to GroupRepeater. The title and description come from the master
 * menu item named by the three Master properties, and the help icon points at the Pages entry of
 * the admin menu.
 */
namespace Evvilix.eShop.Web.Admin
{
    using System.Collections.Generic;
    using System.Linq;

    using Evvilix.eShop.Lib.Configuration;
    using Evvilix.eShop.Web.Base;

    /// <summary>
    /// 	Summary description for PageMenuPages.
    /// </summary>
    public class PageMenuPages : System.Web.UI.UserControl
    {
        /// <summary>
        /// Name of the module that InitializeData loads into m_thisModule.
        /// </summary>
        private const string AdminModule = "Admin_MainPage_GettingStarted";

        protected System.Web.UI.WebControls.Literal cntDesc;
        protected System.Web.UI.WebControls.Label cntTitle;
        /// <summary>
        /// Filled by BuildPageContent and used as the repeater's data source. It is only appended
        /// to.
        /// </summary>
        protected List<PageData> Pages;
        private Module m_masterModule;
        private eShopConfiguration m_thisConfig;
        private Module m_thisModule;
        protected System.Web.UI.WebControls.Literal litHelpButton;
        protected System.Web.UI.WebControls.Repeater GroupRepeater;


        /// <summary>
        /// 	Constructs the object
        /// </summary>
        public PageMenuPages()
        {
            this.MasterMenuRoot = "";
            this.MasterMenuName = "";
            this.MasterModuleName = "";
            this.Pages = new List<PageData>();
        }


        /// <summary>
        /// 	Name of master module for Page
        /// </summary>
        public string MasterModuleName { get; set; }

        /// <summary>
        /// 	Name of masterMenu for Page
        /// </summary>
        public string MasterMenuName { get; set; }

        /// <summary>
        /// 	Name of master menu for page
        /// </summary>
        public string MasterMenuRoot { get; set; }


        /// <summary>
        /// 	Loads configuration and modules from domain class
        /// </summary>
        private void InitializeData()
        {
            // The master module is looked up only when a name is set and the configuration exists.
            // The admin module is fetched only after the master is found.
            this.m_thisConfig = Domain.Configuration;
            if (this.m_thisConfig != null)
            {
                if (this.MasterModuleName.Length > 0)
                {
                    this.m_masterModule = m_thisConfig.Modules[MasterModuleName] as Module;
                }
                if (this.m_masterModule != null)
                {
                    this.m_thisModule = m_thisConfig.Modules[AdminModule] as Module;
                }
            }
        }

        /// <summary>
        /// 	Populates the text for the form
        /// </summary>
        /// <returns></returns>
        private bool BuildPageContent()
        {
            if (this.m_masterModule != null)
            {
                var masterMenu = this.m_masterModule.Menus[this.MasterMenuName] as Menu;
                if (masterMenu != null)
                {
                    var menuItem = masterMenu.GetMenuItem(this.MasterMenuRoot);
                    if (menuItem != null)
                    {
                        // When GetText returns no text, the title falls back to the menu item's
                        // Name.
                        this.cntTitle.Text = menuItem.Text.TextValues.GetText(null, null);
                        if (string.IsNullOrEmpty(cntTitle.Text))
                        {
                            this.cntTitle.Text = menuItem.Name;
                        }
                        if (!string.IsNullOrEmpty(menuItem.Description))
                        {
                            this.cntDesc.Text = menuItem.Description;
                        }
                    }
                }
                if (m_thisConfig != null)
                {
                    // Pages come from Domain.Site, not from the whole configuration, and no name
                    // prefix is filtered out.
                    var site = Domain.Site;
                    if (site != null)
                    {
                        // Page names are sorted, then grouped by their first character, and the
                        // groups keep the sorted order. Example: Home, Basket, Help gives B with
                        // Basket, then H with Help and Home. The key is case-sensitive, and an
                        // empty page name makes Substring throw.
                        foreach (var item in site.Pages.Cast<Lib.Configuration.Page>().OrderBy(page => page.Name).Select(page => page.Name).GroupBy(p => p.Substring(0, 1)))
                        {
                            this.Pages.Add(new PageData(item.Key)
                            {
                                SubItems = item.ToList()
                            });
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 	Render the main help text from module configuration
        /// </summary>
        private void BuildHelpLink()
        {
            // The help URL goes inside the ToggleInfoPopup call. If the Admin_MainPage module, the
            // AdminMenu menu or the Pages item is missing, the call gets an empty string.
            this.litHelpButton.Text = "<img src=\"../Images/help24.gif\" class=\"PresInfo\" onclick=\"JavaScript:ToggleInfoPopup('";
            MenuItem page = null;
            if (Domain.Configuration != null)
            {
                if (Domain.Configuration.Modules != null)
                {
                    Module objModule = Domain.Configuration.Modules["Admin_MainPage"] as Module;
                    if (objModule != null)
                    {
                        Menu mnuCollection = objModule.Menus["AdminMenu"] as Menu;
                        if (mnuCollection != null)
                        {
                            page = mnuCollection.GetMenuItem("Pages");
                        }
                    }
                }
            }
            if (page != null)
            {
                if (page.HelpMenuUrl != null)
                {
                    this.litHelpButton.Text += page.HelpMenuUrl;
                }
            }
            this.litHelpButton.Text += "');\" title=\"Click here for help\" />";
        }

        /// <summary>
        /// The content must be built before DataBind, because binding reads Pages at that point.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            this.InitializeData();
            this.BuildHelpLink();
            this.BuildPageContent();
            this.GroupRepeater.DataSource = this.Pages;
            this.GroupRepeater.DataBind();
        }

        /// <summary>
        /// 	Represents a collection of pages for a certain letter
        /// </summary>
        public class PageData
        {
            /// <summary>
            /// 	Creates with specified letter
            /// </summary>
            /// <param name="groupName">Letter to represent</param>
            public PageData(string groupName)
            {
                // SubItems starts empty. BuildPageContent replaces it with the group's list.
                this.Group = groupName;
                this.SubItems = new List<string>();
            }

            /// <summary>
            /// 	Letter representing
            /// </summary>
            public string Group { get; private set; }

            /// <summary>
            /// 	All pages with represented letter
            /// </summary>
            public List<string> SubItems { get; set; }
        }
    }
}
