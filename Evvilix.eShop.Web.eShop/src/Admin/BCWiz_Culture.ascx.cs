using System;
using System.Collections;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Admin.Controls;
using Evvilix.eShop.Web.Admin.DataClasses;
using Evvilix.eShop.Web.Admin.HtmlBuilder;
using Evvilix.eShop.Web.Base;
using Evvilix.Sys.Lib.Collection;

namespace Evvilix.eShop.Web.Admin
{
	// ------------------------------------------------------
	//	BCWiz_Culture
	// ------------------------------------------------------
	public class BCWiz_Culture : UserControl
	{
		// ------------------------------------------------------
		//	c_ - constants
		// ------------------------------------------------------
		private const string c_AdminData = "Admin_BasicConfigData";
		/// <summary>
		/// Selects which configuration module supplies this page's texts; the session key is shared
		/// with the other basic-configuration wizard pages.
		/// </summary>
		private const string c_AdminModule = "Admin_BasicConfig_Languages";

		// ------------------------------------------------------
		//	m_ - this variable is an instance variable

		Evvilix.eShop.Lib.Configuration.eShopConfiguration m_ThisConfig;
		BasicWizardData m_ThisData;
		Evvilix.eShop.Lib.Configuration.Module m_ThisModule;

		protected Information Information;
		protected Label CultureTitle;
		protected Label CultureCheckboxes;
		protected Label DefaultCultureTitle;
		protected Label BCWizDefaultCultureTxt;
		protected SelectDropdown BCWizDefaultCulture;

		//******************************************************
		//*
		//*		Page_Load, Page_Init
		//*
		//******************************************************

		#region Page_Load
		// ------------------------------------------------------
		//	Page_Load
		// ------------------------------------------------------
		protected void Page_Load(object sender, EventArgs e)
		{
			// Data must be initialized before building, since BuildPage reads m_ThisModule and
			// BuildPageContent reads m_ThisData.
			InitializeData();
			BuildPage();
		}
		#endregion

		#region OnInit
		// ------------------------------------------------------
		//	OnInit
		// ------------------------------------------------------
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

		//******************************************************
		//*
		//*		Methods
		//*
		//******************************************************

		// ------------------------------------------------------
		//	InitializeData
		// ------------------------------------------------------
		private void InitializeData()
		{
			// Each step runs only if the previous one succeeded, so a missing configuration leaves
			// the module and the wizard data null.
			bool success = InitCurrentConfig();	// configuration

			if (success)
				success = InitCurrentModule();	// current module

			if (success)
				success = InitCurrentData();	// data
		}

		// ------------------------------------------------------
		//	InitCurrentConfig
		// ------------------------------------------------------
		private bool InitCurrentConfig()
		{
			m_ThisConfig = Domain.Configuration;

			if (m_ThisConfig != null)
				return true;

			return false;
		}

		// ------------------------------------------------------
		//	InitCurrentModule
		// ------------------------------------------------------
		private bool InitCurrentModule()
		{
			m_ThisModule =
				m_ThisConfig.Modules[c_AdminModule] as Evvilix.eShop.Lib.Configuration.Module;

			if (m_ThisModule != null)
				return true;

			return false;
		}

		// ------------------------------------------------------
		//	InitCurrentData
		// ------------------------------------------------------
		private bool InitCurrentData()
		{
			// The wizard data lives in the session; when it is missing this returns false and
			// m_ThisData stays null.
			m_ThisData = Session[c_AdminData] as BasicWizardData;

			if (m_ThisData == null)
			{
				return false;
			}

			return true;
		}

		// ------------------------------------------------------
		//	BuildPage
		// ------------------------------------------------------
		private void BuildPage()
		{
			// build the information text.

			bool succes = BuildPageInfoArea();

			if (succes)
				BuildPageContent();
		}

		// ------------------------------------------------------
		//	BuildPageInfoArea
		//	
		//	Create the layout of the info area:
		// 
		//	Heading with title text
		//	Information text
		// ------------------------------------------------------
		private bool BuildPageInfoArea()
		{
			ArrayList arInformation = new ArrayList();

			if (m_ThisModule != null)
			{
				string s = ConfigClassHelper.GetTextValue(m_ThisModule, "Page_Information1");
				if (s != null && s.Length > 0)
					arInformation.Add(s);

				s = ConfigClassHelper.GetTextValue(m_ThisModule, "Page_Information2");
				if (s != null && s.Length > 0)
					arInformation.Add(s);

				s = ConfigClassHelper.GetTextValue(m_ThisModule, "Page_Information3");
				if (s != null && s.Length > 0)
					arInformation.Add(s);

				Information.InformationTexts = arInformation;
			}

			return true;
		}

		// ------------------------------------------------------
		//	BuildPageContent
		//	
		//	Fill the page elements with the configured text 
		//	properties
		// ------------------------------------------------------
		private bool BuildPageContent()
		{
			// Only m_ThisModule is checked here; m_ThisData is dereferenced below without a check,
			// so this page needs the wizard data in the session.
			if (m_ThisModule != null)
			{
				string sTitle;

				sTitle = ConfigClassHelper.GetTextValue(m_ThisModule, "SelectCultureTitle");

				// A configured text that is null or empty falls back to the built-in English
				// title.
				if (sTitle == null || sTitle.Length == 0)
					sTitle = "Enable languages";

				CultureTitle.Text = sTitle;

				sTitle = ConfigClassHelper.GetTextValue(m_ThisModule, "DefaultCultureTitle");

				if (sTitle == null || sTitle.Length == 0)
					sTitle = "Select default language";

				DefaultCultureTitle.Text = sTitle;


                sTitle = ConfigClassHelper.GetTextValue(m_ThisModule, "DefaultCultureText");

                if (sTitle == null || sTitle.Length == 0)
                    sTitle = "Default language";

                BCWizDefaultCultureTxt.Text = HtmlContent.BuildParam(sTitle);


                StringBuilder sbCultureCheckbox = new StringBuilder();

                // One row per site culture, enabled or not, so the dropdown array and the checkbox
                // table always have the same number of rows.
                string[,] arrCultures = new string[Domain.Site.Cultures.Count, 2];

                int i = 0; // index for arrCultures

                // get list of enabled cultures
                string[] enabledCultures = m_ThisData.Cultures.Split(';');

                // iterate over the all cultures
                foreach (Culture oCulture in Domain.Site.Cultures)
                {
                    // for more detailed explanation look at the Cart.ascx LanguageSelectForm-
                    // method
                    string sText = "";
                    // The display text is looked up in the current admin culture; without a
                    // current culture, or when no text exists, the culture name is shown.
                    if (Domain.MainClass.Library.CurrentCulture.Length > 0 &&
                        oCulture.Text != null)
                    {
                        sText = oCulture.Text.TextValues.GetText(Domain.MainClass.Library.CurrentCulture);
                    }
                    if (sText.Length == 0)
                    {
                        sText = oCulture.Name;
                    }

                    // Disabled cultures still take a row in the dropdown array, with an empty
                    // value and name, so the index keeps in step with the culture list.
                    if (oCulture.Enabled)
                    {
                        arrCultures[i, 0] = oCulture.Name;
                        arrCultures[i, 1] = sText;
                    }
                    else
                    {
                        // arrCultures[0] is displayed in the dropdown menu
                        // if not here '-' will be shown here instead of the default value
                        arrCultures[i, 0] = ""; 
                        arrCultures[i, 1] = "";
                    }

                    i++;

                    string sName = HtmlContent.BuildParam(sText);

                    string sCheckbox;

                    bool isEnabled = false;

                    // check every supported culture
                    foreach (string enabledCulture in enabledCultures)
                    {
                        // Matching is exact and case-sensitive against the culture name.
                        if (enabledCulture == oCulture.Name)
                        {
                            isEnabled = true;
                            break;
                        }
                    }

                    /*
                     * in Script if box is enabled the culture dropdown list is updated (it is 
                     * possible there the selection has changed). If yes it is checking if 
                     * checkbox enabled cultures is empty. If this is the case then it disables
                     * the checkbox culture and the default culture list.
                     * at least one culture needs to enabled for the shop to work on.
                     * Since every culture is automatically disabled except the selected default
                     * culture of the dropdown menu.
                     */
                    string sscript = "JavaScript:LanguageToggleCheck ('BCEnable_"
                        + oCulture.Name + "', 'BCWizDefaultCulture');";
                        
                    // The checkbox id is "BCEnable_" plus the culture name; the client script
                    // relies on that id and on the dropdown id "BCWizDefaultCulture".
                    if (isEnabled)
                    {
                        sCheckbox = HtmlInput.BuildCheckbox
                            (
                            "BCEnable_" + oCulture.Name,		// id
								null,							// label
								oCulture.Name,					// value
								null,							// postback_value
								true,							// ischecked
								sscript							// onclick
							);
                    }
                    else 
                    {
                        // if culture is not enabled
                        sCheckbox = HtmlInput.BuildCheckbox
                            (
                            "BCEnable_" + oCulture.Name,		// id
                            null,							// label
                            oCulture.Name,					// value
                            null,							// postback_value
                            false,						    // ischecked
                            sscript							// onclick
                            );
                    }

					string sTR;

					sTR  = HtmlTable.BuildTD(sName);
					sTR += HtmlTable.BuildTD(sCheckbox);

					sbCultureCheckbox.Append(HtmlTable.BuildTR(sTR));
                }

				CultureCheckboxes.Text = sbCultureCheckbox.ToString();

				BCWizDefaultCulture.ValueNameItems = arrCultures;
				// The default is selected by culture name, so it must match a value placed in
				// arrCultures.
				BCWizDefaultCulture.SelectedItem   = m_ThisData.CultureDefault;
			}

			return true;
		}
	}
}
