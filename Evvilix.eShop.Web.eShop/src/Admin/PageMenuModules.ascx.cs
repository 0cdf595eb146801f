/*
 * Shows a landing page that lists every configured module not prefixed with Admin_, grouped
 * alphabetically by first character. Page_Load runs, in this order, InitializeData, BuildHelpLink
 * and BuildPageContent, then binds the Modules list to GroupRepeater. Each ModuleData holds a
 * group key and the sorted module names in that group. The title and description come from the
 * master menu item named by the three Master properties.
 */
namespace Evvilix.eShop.Web.Admin
{
    using System.Collections.Generic;
    using System.Linq;

    using Evvilix.eShop.Lib.Configuration;
    using Evvilix.eShop.Web.Base;

    /// <summary>
    /// 	Summary description for PageMenuModules.
    /// </summary>
    public class PageMenuModules : System.Web.UI.UserControl
    {
        /// <summary>
        /// Name of the module that InitializeData loads into m_thisModule.
        /// </summary>
        private const string AdminModule = "Admin_MainPage_GettingStarted";

        protected System.Web.UI.WebControls.Literal cntDesc;
        protected System.Web.UI.WebControls.Label cntTitle;

        /// <summary>
        /// 	The collection containing the cildren
        /// </summary>
        protected List<ModuleData> Modules;

        private Module m_masterModule;
        private eShopConfiguration m_thisConfig;
        private Module m_thisModule;
        protected System.Web.UI.WebControls.Literal litHelpButton;
        protected System.Web.UI.WebControls.Repeater GroupRepeater;

        /// <summary>
        /// These default to empty strings in the constructor, so Length checks on them do not fail
        /// on null.
        /// </summary>
        public string MasterModuleName { get; set; }

        public string MasterMenuName { get; set; }

        public string MasterMenuRoot { get; set; }

        public PageMenuModules()
        {
            this.MasterMenuRoot = "";
            this.MasterMenuName = "";
            this.MasterModuleName = "";
            this.Modules = new List<ModuleData>();
        }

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
        /// 	Render the main help text from module configuration
        /// </summary>
        private void BuildHelpLink()
        {
            // The img tag is built in three parts, with the help URL placed inside the
            // ToggleInfoPopup call. If the Admin_MainPage module, the AdminMenu menu or the
            // Modules item is missing, the call gets an empty string.
            this.litHelpButton.Text = "<img src=\"../Images/help24.gif\" class=\"PresInfo\" onclick=\"JavaScript:ToggleInfoPopup('";
            MenuItem module = null;
            if (Domain.Configuration != null)
            {
                if (Domain.Configuration.Modules != null)
                {
                    var objModule = Domain.Configuration.Modules["Admin_MainPage"] as Module;
                    if (objModule != null)
                    {
                        var mnuCollection = objModule.Menus["AdminMenu"] as Menu;
                        if (mnuCollection != null)
                        {
                            module = mnuCollection.GetMenuItem("Modules");
                        }
                    }
                }
            }
            if (module != null)
            {
                if (module.HelpMenuUrl != null)
                {
                    litHelpButton.Text += module.HelpMenuUrl;
                }
            }
            litHelpButton.Text += "');\" title=\"Click here for help\" />";
        }

        /// <summary>
        /// 	Populate the text for the form
        /// </summary>
        /// <returns></returns>
        private bool BuildPageContent()
        {
            if (m_masterModule != null)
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
                            cntTitle.Text = menuItem.Name;
                        }
                        if (!string.IsNullOrEmpty(menuItem.Description))
                        {
                            this.cntDesc.Text = menuItem.Description;
                        }
                    }
                }
                // The module list needs only the master module and a configuration, not a valid
                // menu or menu item.
                if (m_thisConfig != null)
                {
                    var site = Domain.Configuration;
                    if (site != null)
                    {
                        // Names are sorted and then grouped by their first character. GroupBy
                        // keeps first-appearance order, so the groups come out sorted too.
                        // Example: Checkout, Basket, Banner gives B with Banner and Basket, then C
                        // with Checkout. The key is case-sensitive, so b and B form separate
                        // groups, and an empty module name makes Substring throw.
                        foreach (var item in site.Modules.Cast<Module>().Where(module => !module.Name.StartsWith("Admin_")).OrderBy(module => module.Name).Select(module => module.Name).GroupBy(p => p.Substring(0, 1)))
                        {
                            this.Modules.Add(new ModuleData(item.Key)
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
        /// BuildPageContent must run before the repeater is bound, because binding reads Modules as
        /// it stands at that moment.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            this.InitializeData();
            this.BuildHelpLink();
            this.BuildPageContent();
            this.GroupRepeater.DataSource = this.Modules;
            this.GroupRepeater.DataBind();
        }

        /// <summary>
        /// 	Represents a collection of modules for a certain letter
        /// </summary>
        public class ModuleData
        {
            /// <summary>
            /// 	Constructs the object with specified letter
            /// </summary>
            /// <param name="groupName">Letter represented</param>
            public ModuleData(string groupName)
            {
                // SubItems starts empty. BuildPageContent replaces it with the group's list.
                this.Group = groupName;
                this.SubItems = new List<string>();
            }

            /// <summary>
            /// 	The letter being represented
            /// </summary>
            public string Group { get; private set; }

            /// <summary>
            /// 	Collection of all modules beginning with the group's letter
            /// </summary>
            public List<string> SubItems { get; set; }
        }
    }
}
