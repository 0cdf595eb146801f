/*
 * Builds a menu landing page in the admin area from the configuration: a title, a description, a
 * list of child links and a help icon. The host sets MasterModuleName, MasterMenuName and
 * MasterMenuRoot. InitializeData uses them to look up modules in Domain.Configuration, and
 * BuildPageContent reads the named menu item and turns its enabled children into GenericData
 * entries for the DefinitionList. Both steps run in OnInit and again in Page_Load, and each run
 * reassigns the outputs.
 */
namespace Evvilix.eShop.Web.Admin
{
    using System;
    using System.Collections;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

    using Evvilix.eShop.Lib.Configuration;
    using Evvilix.eShop.Web.Admin.Controls;
    using Evvilix.eShop.Web.Admin.HtmlBuilder;
    using Evvilix.eShop.Web.Base;

    using Menu = Evvilix.eShop.Lib.Configuration.Menu;
    using MenuItem = Evvilix.eShop.Lib.Configuration.MenuItem;


    /// <summary>
    ///		Summary description for PageMenuLinks.
    /// </summary>
    public class PageMenuLinks : UserControl
    {
      /// <summary>
      /// Fields bound to controls declared in the markup.
      /// </summary>
      protected Literal cntDesc;
      protected Label cntTitle;
      protected DefinitionList DefinitionList;
      protected Literal litMenuLink;

      private const string c_AdminModule = "Admin_MainPage_GettingStarted";
      /// <summary>
      /// The names start empty, so lookups are skipped until the host assigns them.
      /// </summary>
      private string m_MasterMenuName = "";
      private string m_MasterMenuRoot = "";
      private string m_MasterModuleName = "";
      private string m_ThisModuleName = "";
      /// <summary>
      /// Module and configuration looked up by InitializeData and kept between the OnInit and
      /// Page_Load passes.
      /// </summary>
      private Module m_MasterModule;
      private eShopConfiguration m_ThisConfig;
      private Module m_ThisModule;

      public string AdminModuleName
      {
         get { return m_ThisModuleName;}
         set { m_ThisModuleName = value;}
      }

      public string MasterModuleName
      {
         get { return m_MasterModuleName;}
         set { m_MasterModuleName = value;}
      }

      public string MasterMenuName
      {
         get { return m_MasterMenuName;}
         set { m_MasterMenuName = value;}
      }

      public string MasterMenuRoot
      {
         get { return m_MasterMenuRoot;}
         set { m_MasterMenuRoot = value;}
      }

      /// <summary>
      /// The module lookup runs only when a configuration is available, so later code can rely on
      /// m_ThisConfig whenever a module was found.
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
         m_ThisConfig = Domain.Configuration;
         if (m_ThisConfig != null)
         {
            return true;
         }
         else
         {
            return false;
         }
      }

      /// <summary>
      /// Returns false when either module is missing. An empty name skips its lookup but keeps any
      /// module found on an earlier pass.
      /// </summary>
      private bool InitCurrentModule()
      {
         if (m_MasterModuleName.Length > 0)
         {
            // The as cast leaves the field null when the entry is absent or is not a Module.
            m_MasterModule = m_ThisConfig.Modules[m_MasterModuleName] as Module;
         }
         if (m_MasterModule == null)
         {
            return false;
         }
         if (m_ThisModuleName.Length > 0)
         {
            m_ThisModule = m_ThisConfig.Modules[m_ThisModuleName] as Module;
         }
         if (m_ThisModule == null)
         {
            return false;
         }
         else
         {
            return true;
         }
      }

      /// <summary>
      /// Only the content step is built. Its result is ignored.
      /// </summary>
      private void BuildPage()
      {
         BuildPageContent();
      }

      /// <summary>
      /// Always returns true. When the master module, menu or root item is missing, the title,
      /// description and list are left as they were, and only the help icon is written.
      /// </summary>
      private bool BuildPageContent()
      {
         string sHelpLink = "";
         if (m_MasterModule != null)
         {
            Evvilix.eShop.Lib.Configuration.Menu masterMenu = m_MasterModule.Menus[m_MasterMenuName] as Menu;
            if (masterMenu != null)
            {
               ArrayList gdc = new ArrayList();
               // Select the right MenuItem - the one defined as PageEntry
               MenuItem menuItem = masterMenu.GetMenuItem(m_MasterMenuRoot);
               if (menuItem != null)
               {
                  // GetText is called with null arguments. When it returns no text, the menu
                  // item's Name is shown instead.
                  string sValue = menuItem.Text.TextValues.GetText(null, null);
                  if (string.IsNullOrEmpty(sValue))
                  {
                     sValue = menuItem.Name;
                  }
                  // The help URL stays empty when the root item has none, and the help icon is
                  // then written with an empty argument.
                  if (menuItem.HelpMenuUrl != null)
                  {
                     sHelpLink = menuItem.HelpMenuUrl;
                  }
                  cntTitle.Text = sValue;
                  if (!string.IsNullOrEmpty(menuItem.Description))
                  {
                     cntDesc.Text = menuItem.Description;
                  }
                  // Get child MenuItems
                  if (menuItem.ChildCount > 0)
                  {
                     foreach (MenuItem item in menuItem.Children )
                     {
                        // Disabled children are skipped, with one exception: the item
                        // VBusinessConfig is shown while the ERP client type is Other.
                        if (item.Enabled ||
                            (item.Name == "VBusinessConfig" && Domain.Configuration.GeneralConfiguration.ClientType == ErpClientType.Other))
                        {
                           sValue = item.Text.TextValues.GetText(null, null);
                           if (string.IsNullOrEmpty(sValue))
                           {
                              sValue = item.Name;
                           }
                           Module link = null;
                           string sLink;
                           string sFile = "";
                           // How the link is built depends on LinkType. Url uses the configured
                           // URL as is. Wizard and Page need the linked module to have a default
                           // implementation file, and otherwise the link is empty.
                           if (item.Link != null)
                           {
                              sLink = item.Link.Url;
                              if (sLink.Length > 0)
                              {
                                 // Direct cast: a configured entry that is not a Module throws
                                 // here.
                                 link = (Module) m_ThisConfig.Modules[sLink];
                              }

                              if (link != null)
                              {
                                 // The implementation found with null culture and design gives the
                                 // file name used by the Wizard and Page links.
                                 sFile = link.Implementations.GetImplementation(null, null).FileName;
                              }

                              if (item.Link.LinkType == LinkType.Url && item.Link.Url.Length > 0)
                              {
                                 sLink = item.Link.Url;
                              }
                              else if (item.Link.LinkType == LinkType.Wizard && sFile.Length > 0)
                              {
                                 // Example: a Wizard item whose linked module's default file is
                                 // w.ascx gets javascript:OpenNewWizard('w.ascx');.
                                 sLink = "javascript:OpenNewWizard('" + sFile + "');";
                              }
                              else if (item.Link.LinkType == LinkType.Page && sFile.Length > 0)
                              {
                                 // Page links pass the menu item's Name, not the file, to
                                 // PageNavigate. The file only has to exist.
                                 sLink = "javascript:PageNavigate('Load', '" + item.Name + "');";
                              }
                              else
                              {
                                 sLink = "";
                              }
                           }
                           else
                           {
                              sLink = "";
                           }
                           // Only the text and link are filled in; the last two GenericData
                           // arguments are empty strings.
                           gdc.Add(new GenericData(sValue, sLink, "", ""));
                        }
                     }
                     // Replaces the list on each pass, so building twice does not duplicate
                     // entries.
                     DefinitionList.ListItems = gdc;
                  }
               }
            }
         }
         // Add InfoText-layer :temporary html: 
         litMenuLink.Text = "<img src=\"..\\Images\\help24.gif\" class=\"PresInfo\" onclick=\"JavaScript:ToggleInfoPopup('" + sHelpLink + "');\" title=\"Click here for help\" />";
         // The help image is written on every call, even when no menu item was found.
         return true;
      }

      /// <summary>
      /// Repeats the OnInit work, so properties set after Init take effect on this pass.
      /// </summary>
      protected void Page_Load(object sender, EventArgs e)
      {
         InitializeData();
         BuildPage();
      }

      #region Web Form Designer generated code

      /// <summary>
      /// Data is built here, before the base Init, and built again in Page_Load.
      /// </summary>
      protected override void OnInit(EventArgs e)
      {
         //
         // CODEGEN: This call is required by the ASP.NET Web Form Designer.
         //
         InitializeComponent();
         InitializeData();
         BuildPage();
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
