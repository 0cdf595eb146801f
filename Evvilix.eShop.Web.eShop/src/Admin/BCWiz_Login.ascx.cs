/*
 * Fills the login step of the basic-configuration wizard. On each load it resolves the shop
 * configuration, the Admin_BasicConfig_Login module and the wizard data in the session under
 * Admin_BasicConfigData, then sets labels and loads the current settings into dropdowns and
 * checkboxes. Guest and template user choices come from a GetUserList request to the eShop.WebUser
 * service, filtered on ImportProfile 99 and IsDisabledYesNo 0 and sorted by Name; one list feeds
 * both dropdowns. Import profiles come from the configuration, while login modes and guest price
 * methods are fixed lists. A null or erroring reply stops the build after the labels are set,
 * leaving the dropdowns and checkboxes unfilled.
 */
using System;
using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Admin.Controls;
using Evvilix.eShop.Web.Admin.DataClasses;
using Evvilix.eShop.Web.Admin.HtmlBuilder;
using Evvilix.eShop.Web.Base;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;


namespace Evvilix.eShop.Web.Admin
{
	// ------------------------------------------------------
	//	BCWiz_Login
	// ------------------------------------------------------
	public class BCWiz_Login : UserControl
	{
		// ------------------------------------------------------
		//	c_ - constants
		// ------------------------------------------------------
		private const string c_AdminData   = "Admin_BasicConfigData";
		/// <summary>
		/// Selects the configuration module that supplies this step's label and information texts.
		/// </summary>
		private const string c_AdminModule = "Admin_BasicConfig_Login";

		// ------------------------------------------------------
		//	m_ - this variable is an instance variable
		private Evvilix.eShop.Lib.Configuration.eShopConfiguration m_ThisConfig;
		/// <summary>
		/// Stays null when the session holds no BasicWizardData under c_AdminData.
		/// </summary>
		private BasicWizardData m_ThisData;
		private Evvilix.eShop.Lib.Configuration.Module m_ThisModule;


		/// <summary>
		/// Controls bound by name from the markup; BuildPageContent fills each label and input
		/// pair.
		/// </summary>
		protected CheckboxSelect BCCreateCustomer;
		protected Label BCCreateCustomerTxt;
		protected SelectDropdown BCGuestAccount;
		protected Label BCGuestAccountTxt;
		protected SelectDropdown BCLoginMode;
		protected Label BCLoginModeTxt;
		protected SelectDropdown BCNewUserImportProfile;
		protected Label BCNewUserImportProfileTxt;
		protected CheckboxSelect BCOpenWebShop;
		protected Label BCOpenWebShopTxt;
		protected SelectDropdown BCTemplateUser;
		protected Label BCTemplateUserTxt;
		protected Label BCUserTxt;
		protected Information Information;
		protected Label BCGuestUserPriceMethodTxt;
		protected SelectDropdown BCGuestUserPriceMethod;

        // ------------------------------------------------------
        //	InitializeData
        // ------------------------------------------------------
        private void InitializeData()
        {
            // The result is discarded, so BuildPage always runs; a failed config or module lookup
            // leaves m_ThisModule null, and the build methods then skip their content.
            var success = InitCurrentConfig(); // configuration

            if (success)
                success = InitCurrentModule(); // current module

            if (success)
                success = InitCurrentData(); // data
        }

        // ------------------------------------------------------
        //	InitCurrentConfig
        // ------------------------------------------------------
        private bool InitCurrentConfig()
        {
            m_ThisConfig = Domain.Configuration;

            return m_ThisConfig != null;
        }

        // ------------------------------------------------------
        //	InitCurrentModule
        // ------------------------------------------------------
        private bool InitCurrentModule()
        {
            m_ThisModule =
                m_ThisConfig.Modules[c_AdminModule] as Evvilix.eShop.Lib.Configuration.Module;

            // The as cast yields null when the entry is not a Module.
            return m_ThisModule != null;
        }

        // ------------------------------------------------------
        //	InitCurrentData
        // ------------------------------------------------------
        private bool InitCurrentData()
        {
            m_ThisData = Session[c_AdminData] as BasicWizardData;

            // The request value is used only in the return value below, so it has no effect on the
            // field this method sets.
            var s = Request.Params.Get("page_action");

            // False when either the session data or page_action is missing; InitializeData ignores
            // this result.
            return m_ThisData != null && !string.IsNullOrEmpty(s);
        }

        // ------------------------------------------------------
        //	BuildPage
        // ------------------------------------------------------
        private void BuildPage()
        {
            var succes = BuildPageInfoArea();

            // BuildPageInfoArea always returns true, so the content is built whenever BuildPage
            // runs.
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
            var arInformation = new ArrayList();

            if (m_ThisModule != null)
            {
                var s = ConfigClassHelper.GetTextValue(m_ThisModule, "Page_Information1");
                // Null or empty texts are skipped, so the list holds between zero and three
                // entries in configured order.
                if (!string.IsNullOrEmpty(s))
                    arInformation.Add(s);

                s = ConfigClassHelper.GetTextValue(m_ThisModule, "Page_Information2");
                if (!string.IsNullOrEmpty(s))
                    arInformation.Add(s);

                s = ConfigClassHelper.GetTextValue(m_ThisModule, "Page_Information3");
                if (!string.IsNullOrEmpty(s))
                    arInformation.Add(s);

                // Assigned only when the module was found.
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
            // Only m_ThisModule is checked here; m_ThisData is checked below before its first use.
            if (m_ThisModule != null)
            {
                // A null or empty configured text falls back to the English default;
                // OpenWebShopText uses the same pattern.
                var sTitle = ConfigClassHelper.GetTextValue(m_ThisModule, "LoginModeText");

                if (string.IsNullOrEmpty(sTitle))
                    sTitle = "Login Mode";

                BCLoginModeTxt.Text = sTitle;

                sTitle = ConfigClassHelper.GetTextValue(m_ThisModule, "OpenWebShopText");

                if (string.IsNullOrEmpty(sTitle))
                    sTitle = "Open WebShop";

                BCOpenWebShopTxt.Text = sTitle;

                // The remaining labels are fixed strings and are not read from the module.
                BCCreateCustomerTxt.Text = "Create User as Customer";

                BCGuestAccountTxt.Text = "Guest Web User";
                BCTemplateUserTxt.Text = "New User Template";
                // The hint text repeats the same import profile number that the filter below uses,
                // so the two must be changed together.
                BCUserTxt.Text =
                    "Only users with import profile #99 in the ERP system are selectable as Guest Web User and New User Template.";

                BCNewUserImportProfileTxt.Text = "New User Import Profile";

                BCGuestUserPriceMethodTxt.Text = "Guest User Price Algorithm";

                // webUsers

                string[,] arUsers = null;

                // The filter is sent to the service inside a message body under the key
                // Conditions.
                var fc = new FilterElements();

                fc.Add(new FilterCondition("ImportProfile", 99));
                fc.Add(new FilterCondition("IsDisabledYesNo", 0));
                fc.Add(new SortCondition("Name"));

                var fcTemplate = new MessageBody();
                fcTemplate["Conditions"] = fc;

                // Sent with 5000 as its last argument; a null reply ends the build before any
                // dropdown is filled.
                var m = Domain.eShopClient.SendRequestMessage(fcTemplate,
                    "eShop.WebUser", "GetUserList", 5000);

                if (m == null) return false;

                // A nonzero error code is logged with the server's message, and the build stops.
                if (m.Head.ErrorCode != 0)
                {
                    Logging.Log(LogContent.Error, "Error in response. ErrorCode: " + m.Head.ErrorCode,
                        m.Head.ErrorMessage);
                    return false;
                }

                if (m.Body != null)
                {
                    // If the body or its Data entry is missing, arUsers stays null and both user
                    // dropdowns receive null.
                    var userList = m.Body["Data"] as BrowseDataTable;

                    if (userList != null)
                    {
                        userList.Culture = Domain.MainClass.Library.CultureInfo;
                        userList.AcceptChanges();

                        // One extra row for the blank entry: three users give four rows, with
                        // users at indices 1 to 3.
                        arUsers = new string[userList.Rows.Count + 1, 2];

                        // set first item for no user !
                        arUsers[0, 0] = " ";
                        // Row 0 holds a single space as both value and text, giving the no-user
                        // choice.
                        arUsers[0, 1] = " ";

                        if (userList.FetchFirst())
                        {
                            string sNumber;
                            string sName;

                            var i = 1;

                            do
                            {
                                // Stops filling if the cursor returns more rows than Rows.Count,
                                // which keeps i inside the array.
                                if (i >= userList.Rows.Count + 1)
                                    break;

                                sNumber = userList.GetValue(WebUserFields.WebUserNo).ToString();
                                sName = userList.GetValue(WebUserFields.Name) as string;

                                arUsers[i, 0] = sNumber;
                                // Names are HTML-encoded before they go into the dropdown text;
                                // the user number is used as the value as is.
                                arUsers[i, 1] = Server.HtmlEncode(sName);

                                i++;
                            } while (userList.FetchNext());
                        }
                    }
                }

                m?.Dispose();
                fcTemplate?.Dispose();

                // The user list is fetched before this check, but every assignment below needs the
                // session data.
                if (m_ThisData == null) return false;

                // The same array backs both the guest and template dropdowns, so both offer the
                // same users and the same blank entry.
                BCGuestAccount.ValueNameItems = arUsers;

                // A null stored user leaves the dropdown's default selection in place.
                if (m_ThisData.GuestWebUser != null)
                    BCGuestAccount.SelectedItem = m_ThisData.GuestWebUser;

                BCTemplateUser.ValueNameItems = arUsers;

                if (m_ThisData.TemplateWebUser != null)
                    BCTemplateUser.SelectedItem = m_ThisData.TemplateWebUser;

                var arImports = new string[Domain.Configuration.ImportProfiles.Count, 2];

                for (var i = 0; i < Domain.Configuration.ImportProfiles.Count; i++)
                {
                    // Each entry becomes value = profile number and text = name plus number, for
                    // example "Web (12)".
                    var oImport = Domain.Configuration.ImportProfiles[i] as ImportProfile;
                    arImports[i, 0] = oImport.ImportProfileNo.ToString();
                    arImports[i, 1] = oImport.Name + " (" + oImport.ImportProfileNo + ")";
                }

                BCNewUserImportProfile.ValueNameItems = arImports;
                // Selection matches by value, so the stored profile number is converted to string
                // to compare with the first column.
                BCNewUserImportProfile.SelectedItem = m_ThisData.NewUserImportProfile.ToString();

                var arrModes = new string[3, 2];
                arrModes[0, 0] = "0";
                arrModes[0, 1] = "Business 2 Business";
                arrModes[1, 0] = "1";
                arrModes[1, 1] = "Business 2 Consumer";
                arrModes[2, 0] = "2";
                arrModes[2, 1] = "Both";

                BCLoginMode.ValueNameItems = arrModes;
                // The selection matches only if LoginMode's string form equals one of "0", "1" or
                // "2".
                BCLoginMode.SelectedItem = m_ThisData.LoginMode.ToString();

                BCOpenWebShop.IsChecked = m_ThisData.OpenWebShop;
                BCOpenWebShop.Value = "on"; // just dummy value!

                BCCreateCustomer.IsChecked = m_ThisData.CreateCustomer;
                BCCreateCustomer.Value = "on"; // just dummy value!

                var priceMethods = new string[2, 2];
                // Values are the enum's integer values as strings, and the selection below casts
                // to int as well, so both sides use the same numeric form.
                priceMethods[0, 0] = ((int)PriceCalculationMethod.Standard).ToString();
                priceMethods[0, 1] = "Standard - Erp Server";
                priceMethods[1, 0] = ((int)PriceCalculationMethod.Fast).ToString();
                priceMethods[1, 1] = "Fast - DBDirect Access";
                BCGuestUserPriceMethod.ValueNameItems = priceMethods;
                BCGuestUserPriceMethod.SelectedItem = ((int)m_ThisData.GuestUserPriceMethod).ToString();
            }

            // Also returned when the module is missing and nothing was built.
            return true;
        }

        // ------------------------------------------------------
        //	Page_Load
        // ------------------------------------------------------
        protected void Page_Load(object sender, EventArgs e)
        {
            // InitializeData must run first, because BuildPage reads the fields it sets.
            InitializeData();
            BuildPage();
        }

        // ------------------------------------------------------
        //	OnInit
        // ------------------------------------------------------
        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            // Base initialization runs after InitializeComponent, which has no body.
            base.OnInit(e);
        }

        /// <summary>
        ///     Required method for Designer support - do not modify
        ///     the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
        }
    }
}
