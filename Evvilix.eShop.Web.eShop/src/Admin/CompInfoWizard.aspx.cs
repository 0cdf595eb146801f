/*
 * Runs a multi-step admin wizard that edits the shop's contact email and phone, company name, the
 * About, delivery, payment and returns links or texts, and the three banner logo images. Every
 * request goes through Page_Load in a fixed order. The configuration and the wizard module are
 * looked up, and the working entries are taken from session or, on a fresh session, read out of
 * the live configuration by InitFillData. Posted fields are then merged in and checked, and the
 * page action moves the page id or saves or cancels. Last, the frame and one input control for the
 * current step are built. The CompInfoWizardData object in session is the only state kept between
 * steps, and ProcessSave writes back the same menu items, modules and images that InitFillData
 * reads.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Admin.DataClasses;
using Evvilix.Sys.Lib.Collection;
using Menu = Evvilix.eShop.Lib.Configuration.Menu;
using MenuItem = Evvilix.eShop.Lib.Configuration.MenuItem;
using Image = Evvilix.eShop.Lib.Configuration.Image;

namespace Evvilix.eShop.Web.Admin
{
    #region CompInfoWizard

    /// <summary>
    /// Code-behind page whose protected control fields are filled by ASP.NET from the controls with
    /// matching IDs in its markup; the m_ fields below are rebuilt on every request, and only
    /// m_ThisData also lives on in session under c_AdminData.
    /// </summary>
    public class CompInfoWizard : System.Web.UI.Page
    {

        protected Controls.Information Information;
        /// <summary>
        /// Container that BuildPageContent empties and then fills with the single input user
        /// control for the current step.
        /// </summary>
        protected PlaceHolder PageContent;
        /// <summary>
        /// Navigation bar that BuildPageFrame gives its button captions, the current page id and
        /// the first/last flags.
        /// </summary>
        protected Controls.PageNavWizardClose PageNavWizard;
        /// <summary>
        /// Progress display that gets the same sibling position and item count as the step title.
        /// </summary>
        protected Controls.ProgressTable ProgressTable;
        /// <summary>
        /// Shows m_PageError only on requests whose action ended as Error; it is cleared on every
        /// other request.
        /// </summary>
        protected Label WizardError;
        protected Controls.WizardStepTitle WizardStepTitle;
        protected System.Web.UI.HtmlControls.HtmlForm PageNav;

        /// <summary>
        /// Session key for the wizard entries: set by InitCurrentData and written again by every
        /// CollectPageData, then dropped by Finish and Cancel.
        /// </summary>
        private const string c_AdminData = "Admin_CompInfoData";
        /// <summary>
        /// Key of the configuration module that supplies the page title, the button captions, the
        /// step label and the WizardPages menu, whose item ids are the page ids.
        /// </summary>
        private const string c_AdminModule = "Admin_CompInfoWizard";

        /// <summary>
        /// Messages shown through WizardError; ERR_URL is shared by all four link sections, so the
        /// text does not say which section lacks an address.
        /// </summary>
        private string ERR_EMAIL = "Error in email address, please correct the email address.";
        private string ERR_PHONE = "Error in phone number, please correct the phone number.";
        private string ERR_URL = "Error in URL, No URL Defined.";
        private string ERR_SAVE = "Error saving the configuration, please try again.";
        /// <summary>
        /// Key of the step module for the current page, taken from the Link.Url of the WizardPages
        /// item; BuildPageContent switches on it to bind the loaded control to the right entries.
        /// </summary>
        private string m_CurrentModule = "";
        /// <summary>
        /// Path of the user control to load for the current step; empty means no control is loaded.
        /// </summary>
        private string m_CurrentPage = "";
        /// <summary>
        /// Id of the WizardPages menu item for the page, read from page_actiondata and shifted by
        /// Back or Next; it is an item id, not the position shown to the user.
        /// </summary>
        private int m_PageID = 0;
        /// <summary>
        /// Action for this request: the posted page_action, or Clear on a fresh session, or Error
        /// after a failed check; PageNavigate dispatches on its lowercased form.
        /// </summary>
        private string m_PageAction = "";
        private string m_PageActionData = "";
        private string m_PageError = "";
        /// <summary>
        /// Shared configuration object from Domain; ProcessSave changes its menus, modules and
        /// images directly before saving.
        /// </summary>
        private eShopConfiguration m_ThisConfig = null;
        private CompInfoWizardData m_ThisData = null;
        private Module m_ThisModule = null;
        /// <summary>
        /// Title for the markup, read in InitCurrentModule from the wizard module's WebPage_Title
        /// text; it stays empty when that module is missing.
        /// </summary>
        private string m_WebPageTitle = "";

        public string WebPageTitle
        {
            get { return m_WebPageTitle; }
        }

        /// <summary>
        /// Chains the three lookups so each runs only when the one before returned true; a missing
        /// configuration or wizard module leaves the later fields, including the entries, null.
        /// </summary>
        private void InitializeData()
        {
            bool lRtn = InitCurrentConfig();
            if (lRtn == true)
            {
                lRtn = InitCurrentModule();
            }
            if (lRtn == true)
            {
                lRtn = InitCurrentData();
            }
        }

        /// <summary>
        /// Caches Domain.Configuration for the rest of the request and reports whether one is
        /// loaded.
        /// </summary>
        private bool InitCurrentConfig()
        {
            m_ThisConfig = Domain.Configuration;
            if (m_ThisConfig == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Finds the wizard's own module by its key; the direct cast keeps a missing entry as null
        /// but throws on an entry of another type.
        /// </summary>
        private bool InitCurrentModule()
        {
            m_ThisModule = (Module)m_ThisConfig.Modules[c_AdminModule];
            if (m_ThisModule == null)
            {
                return false;
            }

            m_WebPageTitle = ConfigClassHelper.GetTextValue(m_ThisModule, "WebPage_Title");

            return true;
        }

        private bool InitCurrentData()
        {
            // Wizard entries live in session between steps; only the first request, or the first
            // after Finish or Cancel cleared the entry, reads from configuration.
            m_ThisData = (CompInfoWizardData)Session[c_AdminData];
            if (m_ThisData == null)
            {
                // "Clear" makes CollectData ignore posted values on this request and sends
                // PageNavigate to page 1.
                m_PageAction = "Clear";
                // A new entries object is filled by InitFillData; fields it cannot find keep the
                // values the new object starts with.
                m_ThisData = new CompInfoWizardData();
                InitFillData();
                // Stored in session before any field is posted, so later steps reuse it even when
                // InitFillData stopped early.
                Session[c_AdminData] = m_ThisData;
            }
            return true;
        }


        /// <summary>
        /// Reads current settings back from the menus and modules that ProcessSave writes, so the
        /// wizard opens with what the shop shows now. A missing TOP or BANNERMENU menu ends the
        /// read early and leaves later fields at their defaults.
        /// </summary>
        private bool InitFillData()
        {
            // The email, phone and About items all sit in the TOP module's HorizontalTopRight
            // menu; without that menu the read stops before any field, so the BANNERMENU and
            // BANNER sections are not read either.
            Module lModule = m_ThisConfig.Modules["TOP"] as Module;
            Menu lMenu = null;

            if (lModule == null)
            {
                return false;
            }

            lMenu = lModule.Menus["HorizontalTopRight"] as Menu;
            if (lMenu == null)
            {
                return false;
            }

            Module lTextModule = null;

            // The address is what follows the first ": " in the item's first text value. Example:
            // "Email: abc" gives "abc". A text whose ": " is missing or at position 0 leaves eMail
            // unchanged, and an item with no text values throws on the index.
            MenuItem lItem = lMenu.GetMenuItem("EmailMe_110");
            if (lItem != null)
            {
                if (lItem.Enabled == true)
                {
                    string lText = ((TextValue)lItem.Text.TextValues[0]).Value;
                    int lPos = lText.IndexOf(": ");
                    if (lPos > 0)
                    {
                        m_ThisData.eMail = lText.Substring(lPos + 2).Trim();
                    }
                }
                else
                {
                    // A disabled item is read as an empty address, matching ProcessSave, which
                    // disables the item for an empty address.
                    m_ThisData.eMail = "";
                }
            }

            // Parsed the same way as the email item, taking the number after ": " from the first
            // text value.
            lItem = lMenu.GetMenuItem("Phone_110");
            if (lItem != null)
            {
                if (lItem.Enabled == true)
                {
                    string lText = ((TextValue)lItem.Text.TextValues[0]).Value;
                    int lPos = lText.IndexOf(": ");
                    if (lPos > 0)
                    {
                        m_ThisData.Phone = lText.Substring(lPos + 2).Trim();
                    }
                }
                else
                {
                    m_ThisData.Phone = "";
                }
            }

            // Enabled is not checked for this item, so the company name and link are read whether
            // or not the item is shown.
            lItem = lMenu.GetMenuItem("About_200");
            if (lItem != null)
            {
                string lText = ((TextValue)lItem.Text.TextValues[0]).Value;
                // The company name is everything after the first space, HTML-decoded because
                // ProcessSave stores it escaped. Example: "About My&amp;Co" gives "My&Co".
                int lPos = lText.IndexOf(" ");
                if (lPos > 0)
                {
                    m_ThisData.CompanyName = Server.HtmlDecode(lText.Substring(lPos + 1).Trim());
                }
                // "eShop" is the placeholder ProcessSave writes for an empty name, so it is shown
                // as empty rather than as a real name.
                if (m_ThisData.CompanyName == "eShop") m_ThisData.CompanyName = "";

                // An absolute link means the page points to an outside URL; any other link type is
                // read as the built-in text module whose title and description are edited instead.
                if (lItem.Link.LinkType == LinkType.Url)
                {
                    m_ThisData.AboutType = "Url";
                    m_ThisData.AboutUrl = lItem.Link.Url;
                }
                else
                {
                    m_ThisData.AboutType = "Module";
                    // Only one side of a section is loaded: a Url section leaves the title and
                    // description at their starting values, and a module section leaves the URL at
                    // its starting value.
                    lTextModule = m_ThisConfig.Modules["CompanyAbout"] as Module;
                    if (lTextModule != null)
                    {
                        Evvilix.eShop.Lib.Configuration.Text lText2 = lTextModule.Texts["TXT_TITLE"] as Evvilix.eShop.Lib.Configuration.Text;
                        // Reads the text module's default text; ProcessSave writes it back through
                        // TextSetEshopDefaultText with the same true argument, so both sides use
                        // the same text entry.
                        m_ThisData.AboutTitle = eShopConfig.TextGetEshopDefaultText(lText2, true);
                        lText2 = lTextModule.Texts["TXT_DESCRIPTION"] as Evvilix.eShop.Lib.Configuration.Text;
                        m_ThisData.AboutDesc = eShopConfig.TextGetEshopDefaultText(lText2, true);
                    }
                }
            }

            // Delivery, payment and returns items live in the BANNERMENU module's own
            // HorizontalTopRight menu, and each is read like About, from a text module whose key
            // equals the item's key.
            lModule = m_ThisConfig.Modules["BANNERMENU"] as Module;
            if (lModule == null)
            {
                return false;
            }

            lMenu = lModule.Menus["HorizontalTopRight"] as Menu;
            if (lMenu == null)
            {
                return false;
            }

            lItem = lMenu.GetMenuItem("CompanyDeliveryTerms");
            if (lItem != null)
            {
                if (lItem.Link.LinkType == LinkType.Url)
                {
                    m_ThisData.ShippingType = "Url";
                    m_ThisData.ShippingUrl = lItem.Link.Url;
                }
                else
                {
                    m_ThisData.ShippingType = "Module";
                    lTextModule = m_ThisConfig.Modules["CompanyDeliveryTerms"] as Module;
                    if (lTextModule != null)
                    {
                        Evvilix.eShop.Lib.Configuration.Text lText2 = lTextModule.Texts["TXT_TITLE"] as Evvilix.eShop.Lib.Configuration.Text;
                        m_ThisData.ShippingTitle = eShopConfig.TextGetEshopDefaultText(lText2, true);
                        lText2 = lTextModule.Texts["TXT_DESCRIPTION"] as Evvilix.eShop.Lib.Configuration.Text;
                        m_ThisData.ShippingDesc = eShopConfig.TextGetEshopDefaultText(lText2, true);
                    }
                }
            }

            lItem = lMenu.GetMenuItem("CompanyPaymentTerms");
            if (lItem != null)
            {
                if (lItem.Link.LinkType == LinkType.Url)
                {
                    m_ThisData.PaymentType = "Url";
                    m_ThisData.PaymentUrl = lItem.Link.Url;
                }
                else
                {
                    m_ThisData.PaymentType = "Module";
                    lTextModule = m_ThisConfig.Modules["CompanyPaymentTerms"] as Module;
                    if (lTextModule != null)
                    {
                        Evvilix.eShop.Lib.Configuration.Text lText2 = lTextModule.Texts["TXT_TITLE"] as Evvilix.eShop.Lib.Configuration.Text;
                        m_ThisData.PaymentTitle = eShopConfig.TextGetEshopDefaultText(lText2, true);
                        lText2 = lTextModule.Texts["TXT_DESCRIPTION"] as Evvilix.eShop.Lib.Configuration.Text;
                        m_ThisData.PaymentDesc = eShopConfig.TextGetEshopDefaultText(lText2, true);
                    }
                }
            }

            lItem = lMenu.GetMenuItem("CompanyReturnTerms");
            if (lItem != null)
            {
                if (lItem.Link.LinkType == LinkType.Url)
                {
                    m_ThisData.ReturnsType = "Url";
                    m_ThisData.ReturnsUrl = lItem.Link.Url;
                }
                else
                {
                    m_ThisData.ReturnsType = "Module";
                    lTextModule = m_ThisConfig.Modules["CompanyReturnTerms"] as Module;
                    if (lTextModule != null)
                    {
                        Evvilix.eShop.Lib.Configuration.Text lText2 = lTextModule.Texts["TXT_TITLE"] as Evvilix.eShop.Lib.Configuration.Text;
                        m_ThisData.ReturnsTitle = eShopConfig.TextGetEshopDefaultText(lText2, true);
                        lText2 = lTextModule.Texts["TXT_DESCRIPTION"] as Evvilix.eShop.Lib.Configuration.Text;
                        m_ThisData.ReturnsDesc = eShopConfig.TextGetEshopDefaultText(lText2, true);
                    }
                }
            }

            // Banner images are optional: a missing BANNER module, image or default file leaves
            // the matching logo field as it was.
            Module lBanner = m_ThisConfig.Modules["BANNER"] as Module;
            if (lBanner != null)
            {
                Image lImage = null;
                ImageFile lImageFile = null;

                lImage = lBanner.Images["banner_110.logo"] as Image;
                if (lImage != null)
                {
                    // Null arguments select the default image file; the same call is used on save
                    // so the same file is read and replaced.
                    lImageFile = lImage.ImageFiles.GetImageFile(null, null);
                    if (lImageFile != null)
                    {
                        m_ThisData.Logo = lImageFile.FileName;
                    }
                }

                lImage = lBanner.Images["banner_110.logoBG"] as Image;
                if (lImage != null)
                {
                    lImageFile = lImage.ImageFiles.GetImageFile(null, null);
                    if (lImageFile != null)
                    {
                        m_ThisData.LogoBg = lImageFile.FileName;
                    }
                }

                lImage = lBanner.Images["banner_110.logoEnd"] as Image;
                if (lImage != null)
                {
                    lImageFile = lImage.ImageFiles.GetImageFile(null, null);
                    if (lImageFile != null)
                    {
                        m_ThisData.LogoEnd = lImageFile.FileName;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Merges the request into the session entries; navigation is read first because
        /// CollectPageData uses the posted page id and action to decide whether a missing field
        /// means the value was cleared.
        /// </summary>
        private void CollectData()
        {
            bool lRtn = true;
            // On a fresh session posted values are skipped, so a stale form post cannot overwrite
            // the values just loaded from configuration.
            if (m_PageAction == "Clear")
            {
                lRtn = false;
            }

            if (lRtn == true)
            {
                lRtn = CollectNavigation();
            }
            if (lRtn == true)
            {
                lRtn = CollectPageData();
            }
        }

        /// <summary>
        /// Reads the posted action and page id; a missing or empty value leaves the field as it
        /// was, so the defaults set in the field declarations apply.
        /// </summary>
        private bool CollectNavigation()
        {
            string lString;

            lString = Request.Params.Get("page_action");
            if ((lString != null) && (lString.Length > 0))
            {
                m_PageAction = lString;
            }

            lString = Request.Params.Get("page_actiondata");
            if ((lString != null) && (lString.Length > 0))
            {
                m_PageActionData = lString;
            }
            // With no page id posted the wizard assumes page 1. A non-numeric value makes
            // Convert.ToInt32 throw.
            if (m_PageActionData.Length == 0) m_PageActionData = "1";

            // Example: page_actiondata "3" with page_action "Next" gives m_PageID 3 here, which
            // PageNavigate then moves to 4.
            m_PageID = Convert.ToInt32(m_PageActionData);

            return true;
        }

        /// <summary>
        /// Applies each posted field to the entries and checks email, phone and the Url sections. A
        /// failed check only sets Error and its message, so processing goes on and a later failing
        /// check replaces the message with its own.
        /// </summary>
        private bool CollectPageData()
        {
            string lString;

            // A field is only posted while its page is shown, so null means "not on this page" and
            // the stored value is kept.
            lString = Request.Params.Get("CompInfo_eMail_Value");
            if (lString != null)
            {
                // An empty address passes the check and later makes ProcessSave disable the email
                // menu item.
                if (lString.Length == 0 || DataValidation.IsEmail(lString) == true)
                {
                    m_ThisData.eMail = lString;
                }
                else
                {
                    // The invalid entry is still kept so it is redisplayed for correction; the
                    // Error action holds the wizard on this page.
                    m_ThisData.eMail = lString;
                    m_PageAction = "Error";
                    m_PageError = ERR_EMAIL;
                }
            }
            else if (m_PageID == 1 && m_PageAction.ToLower() == "next")
            {
                // Leaving page 1 with Next and no posted email field clears the email; unlike the
                // phone and name steps, Back from page 1 does not clear it.
                m_ThisData.eMail = "";
            }

            lString = Request.Params.Get("CompInfo_Phone_Value");
            if (lString != null)
            {
                if (lString.Length == 0 || DataValidation.IsPhoneGeneric(lString) == true)
                {
                    m_ThisData.Phone = lString;
                }
                else
                {
                    m_ThisData.Phone = lString;
                    m_PageAction = "Error";
                    m_PageError = ERR_PHONE;
                }
            }
            else if (m_PageID == 2)
            {
                // Leaving page 2 with Next or Back without the phone field clears the phone; the
                // action is compared lowercased here, so "next" and "Next" both count.
                if (m_PageAction.ToLower() == "next" || m_PageAction.ToLower() == "back")
                {
                    m_ThisData.Phone = "";
                }
            }

            lString = Request.Params.Get("CompInfo_Name_Value");
            if (lString != null)
            {
                m_ThisData.CompanyName = lString;
            }
            else if (m_PageID == 3)
            {
                // Same rule for the company name on page 3; the name is stored as posted and only
                // HTML-escaped when ProcessSave writes it.
                if (m_PageAction.ToLower() == "next" || m_PageAction.ToLower() == "back")
                {
                    m_ThisData.CompanyName = "";
                }
            }

            // Section fields are copied without checks except the Url test below, which matches
            // the exact string "Url", while ProcessSave compares the type case-insensitively.
            lString = Request.Params.Get("CompInfo_About_Type");
            if (lString != null)
            {
                m_ThisData.AboutType = lString;
            }
            lString = Request.Params.Get("CompInfo_About_Title");
            if (lString != null)
            {
                m_ThisData.AboutTitle = lString;
            }
            lString = Request.Params.Get("CompInfo_About_Desc");
            if (lString != null)
            {
                m_ThisData.AboutDesc = lString;
            }
            lString = Request.Params.Get("CompInfo_About_Url");
            if (lString != null)
            {
                m_ThisData.AboutUrl = lString;
            }
            // The URL check runs on every request, so any step fails while a section is set to Url
            // with no address; only the last failing section's message is shown, all share
            // ERR_URL.
            if (m_ThisData.AboutType == "Url")
            {
                if (m_ThisData.AboutUrl == null || m_ThisData.AboutUrl.Length == 0)
                {
                    m_PageAction = "Error";
                    m_PageError = ERR_URL;
                }
            }

            // The delivery section follows the same pattern as About: type, title, description and
            // URL are each copied only when posted, then the Url test runs.
            lString = Request.Params.Get("CompInfo_Shipping_Type");
            if (lString != null)
            {
                m_ThisData.ShippingType = lString;
            }
            lString = Request.Params.Get("CompInfo_Shipping_Title");
            if (lString != null)
            {
                m_ThisData.ShippingTitle = lString;
            }
            lString = Request.Params.Get("CompInfo_Shipping_Desc");
            if (lString != null)
            {
                m_ThisData.ShippingDesc = lString;
            }
            lString = Request.Params.Get("CompInfo_Shipping_Url");
            if (lString != null)
            {
                m_ThisData.ShippingUrl = lString;
            }
            if (m_ThisData.ShippingType == "Url")
            {
                if (m_ThisData.ShippingUrl == null || m_ThisData.ShippingUrl.Length == 0)
                {
                    m_PageAction = "Error";
                    m_PageError = ERR_URL;
                }
            }

            // The payment section uses the same four fields and the same Url test.
            lString = Request.Params.Get("CompInfo_Payment_Type");
            if (lString != null)
            {
                m_ThisData.PaymentType = lString;
            }
            lString = Request.Params.Get("CompInfo_Payment_Title");
            if (lString != null)
            {
                m_ThisData.PaymentTitle = lString;
            }
            lString = Request.Params.Get("CompInfo_Payment_Desc");
            if (lString != null)
            {
                m_ThisData.PaymentDesc = lString;
            }
            lString = Request.Params.Get("CompInfo_Payment_Url");
            if (lString != null)
            {
                m_ThisData.PaymentUrl = lString;
            }
            if (m_ThisData.PaymentType == "Url")
            {
                if (m_ThisData.PaymentUrl == null || m_ThisData.PaymentUrl.Length == 0)
                {
                    m_PageAction = "Error";
                    m_PageError = ERR_URL;
                }
            }

            // The returns section uses the same four fields and the same Url test.
            lString = Request.Params.Get("CompInfo_Returns_Type");
            if (lString != null)
            {
                m_ThisData.ReturnsType = lString;
            }
            lString = Request.Params.Get("CompInfo_Returns_Title");
            if (lString != null)
            {
                m_ThisData.ReturnsTitle = lString;
            }
            lString = Request.Params.Get("CompInfo_Returns_Desc");
            if (lString != null)
            {
                m_ThisData.ReturnsDesc = lString;
            }
            lString = Request.Params.Get("CompInfo_Returns_Url");
            if (lString != null)
            {
                m_ThisData.ReturnsUrl = lString;
            }
            if (m_ThisData.ReturnsType == "Url")
            {
                if (m_ThisData.ReturnsUrl == null || m_ThisData.ReturnsUrl.Length == 0)
                {
                    m_PageAction = "Error";
                    m_PageError = ERR_URL;
                }
            }

            // Logo file names use Frame_Logo_ field names rather than a CompInfo_ prefix; an empty
            // posted name is stored, but ProcessSave skips empty names and keeps the current
            // image.
            lString = Request.Params.Get("Frame_Logo_Logo");
            if (lString != null)
            {
                m_ThisData.Logo = lString;
            }
            lString = Request.Params.Get("Frame_Logo_LogoBg");
            if (lString != null)
            {
                m_ThisData.LogoBg = lString;
            }
            lString = Request.Params.Get("Frame_Logo_LogoEnd");
            if (lString != null)
            {
                m_ThisData.LogoEnd = lString;
            }

            // Written back on every request so entries, including invalid ones, survive until
            // Finish or Cancel.
            Session[c_AdminData] = m_ThisData;
            return true;
        }

        private void VerifyData()
        {
            VerifyFinalData();
        }

        private bool VerifyFinalData()
        {
            bool lRtn = true;

            return lRtn;
        }

        private void ProcessData()
        {
            if (UpdateConfigData() == true)
            {
                // PageNavigate carries out the step change, save or cancel for the action
                // collected and checked earlier in the request.
                PageNavigate();
            }
        }

        private bool UpdateConfigData()
        {
            bool lRtn = true;

            return lRtn;
        }

        /// <summary>
        /// Turns the page action into a new page id and control path, or finishes or cancels the
        /// wizard; it returns true whichever branch runs, and an action outside the listed cases
        /// leaves the control path empty.
        /// </summary>
        private bool PageNavigate()
        {
            // The outcome is lowercased for this switch, but the Clear/Back/Next checks below
            // compare case-sensitively, so "next" in lowercase reaches this case without moving
            // the page id.
            string lModuleWizard = m_PageAction.ToLower();
            switch (lModuleWizard)
            {
                case "":
                case "clear":
                case "back":
                case "next":
                case "error":
                    {
                        MenuItem lItem = null;
                        Module lModule = null;
                        Menu lMenu = null;

                        m_CurrentPage = "";

                        if (m_ThisModule != null)
                        {
                            // WizardPages items are looked up by numeric id, and each item's
                            // Link.Url names the configuration module of that step.
                            lMenu = (Menu)m_ThisModule.Menus["WizardPages"];
                        }

                        // Back and Next shift the page id from the one posted with the form; Error
                        // and the empty action keep it, so a failed check redisplays the same page
                        // with the entered values.
                        if (m_PageAction == "Clear")
                        {
                            m_PageID = 1;
                        }
                        if (m_PageAction == "Back")
                        {
                            m_PageID--;
                        }
                        if (m_PageAction == "Next")
                        {
                            m_PageID++;
                        }
                        if (lMenu != null)
                        {
                            // Example: posted id 2 with Next gives id 3; the WizardPages item with
                            // id 3 is fetched and its Link.Url becomes the step module key.
                            lItem = lMenu.GetMenuItem(m_PageID, null);
                        }
                        if (lItem != null)
                        {
                            m_CurrentModule = lItem.Link.Url;
                        }

                        if (m_CurrentModule != null && m_CurrentModule.Length > 0)
                        {
                            lModule = (Module)m_ThisConfig.Modules[m_CurrentModule];
                        }
                        if (lModule != null)
                        {
                            // The step module's implementation, fetched with null arguments,
                            // supplies the user control path that BuildPageContent loads.
                            m_CurrentPage = lModule.Implementations.GetImplementation(null, null).FileName;
                        }
                        // Stepping past either end of the WizardPages menu finds no item, so no
                        // control is loaded and the content area stays empty.
                        if (m_CurrentPage != null)
                        {
                            break;
                        }
                        // Reached only when the implementation's FileName is null, turning it into
                        // the empty string that BuildPageContent tests.
                        m_CurrentPage = "";
                    }
                    break;

                case "finish":
                    {
                        // Configuration is written before the session entry is dropped; on failure
                        // the entries stay in session and the current page is shown again with an
                        // error.
                        if (ProcessSave() == true)
                        {
                            Session[c_AdminData] = null;
                            HtmlBlock.CloseHtmlWindow();
                        }
                        else
                        {
                            m_PageAction = "Error";
                            // The call with Error rebuilds the current control path without moving
                            // the page id; the message is set after it, and PageNavigate never
                            // changes m_PageError, so BuildPageFrame later shows it.
                            PageNavigate();
                            m_PageError = ERR_SAVE;
                        }
                    }
                    break;

                case "cancel":
                    {
                        // Dropping the session entry makes the next visit reload values from the
                        // live configuration instead of the abandoned edits.
                        Session[c_AdminData] = null;
                        HtmlBlock.CloseHtmlWindow();
                    }
                    break;
            }

            return true;
        }

        /// <summary>
        /// Writes wizard entries into the same menu items and modules InitFillData reads, then
        /// saves the administrator configuration. Returns false if TOP or BANNERMENU menus are
        /// missing, leaving later sections unsaved, or if the save throws.
        /// </summary>
        private bool ProcessSave()
        {
            // The steps run in a fixed order: the TOP menu items, then the BANNERMENU items, then
            // the banner images, and only then the save call. An early return skips the save.
            Module lModule = m_ThisConfig.Modules["TOP"] as Module;
            Menu lMenu = null;

            if (lModule == null)
            {
                return false;
            }

            lMenu = lModule.Menus["HorizontalTopRight"] as Menu;
            if (lMenu == null)
            {
                return false;
            }

            // Every text value of the item keeps its label up to and including ": " and gets the
            // new address appended. Example: "Email: old" becomes "Email: new". A text without ":
            // " after position 0 is left as it is.
            MenuItem lItem = lMenu.GetMenuItem("EmailMe_110");
            if (lItem != null)
            {
                // An empty address hides the menu item instead of removing it, so its text and
                // link keep the old value for a later re-enable.
                if (m_ThisData.eMail == null || m_ThisData.eMail.Length == 0)
                {
                    lItem.Enabled = false;
                }
                else
                {
                    lItem.Enabled = true;
                    foreach (TextValue lText in lItem.Text.TextValues)
                    {
                        int lPos = lText.Value.IndexOf(": ");
                        if (lPos > 0)
                        {
                            string lNewText = lText.Value.Substring(0, lPos + 2);
                            lNewText = lNewText + m_ThisData.eMail;
                            lText.Value = lNewText;
                        }
                    }

                    // Only the part after "mailto:" is replaced, keeping any prefix; 7 is the
                    // length of "mailto:".
                    int lPos2 = lItem.Link.Url.IndexOf("mailto:");
                    // Example: Url "mailto:old" with eMail "new" gives lPos2 0; Substring(0, 7)
                    // keeps "mailto:", giving "mailto:new". A link without "mailto:" is left
                    // unchanged.
                    if (lPos2 >= 0 && m_ThisData.eMail.Length > 0)
                    {
                        string lNewEmail = lItem.Link.Url.Substring(0, lPos2 + 7);
                        lNewEmail = lNewEmail + m_ThisData.eMail;
                        lItem.Link.Url = lNewEmail;
                    }
                }
            }

            // Updated like the email item, by replacing the text after ": ", but the item's link
            // is left as it is.
            lItem = lMenu.GetMenuItem("Phone_110");
            if (lItem != null)
            {
                if (m_ThisData.Phone == null || m_ThisData.Phone.Length == 0)
                {
                    lItem.Enabled = false;
                }
                else
                {
                    lItem.Enabled = true;
                    foreach (TextValue lText in lItem.Text.TextValues)
                    {
                        int lPos = lText.Value.IndexOf(": ");
                        if (lPos > 0)
                        {
                            string lNewText = lText.Value.Substring(0, lPos + 2);
                            lNewText = lNewText + m_ThisData.Phone;
                            lText.Value = lNewText;
                        }
                    }
                }
            }

            lItem = lMenu.GetMenuItem("About_200");
            if (lItem != null)
            {
                // The placeholder is set on the first pass and also changes the entries object, so
                // after a failed save the name step shows "eShop". Each text value keeps
                // everything up to its first space and gets the escaped name appended.
                foreach (TextValue lText in lItem.Text.TextValues)
                {
                    // An empty name is stored as "eShop", the value InitFillData maps back to
                    // empty.
                    if (m_ThisData.CompanyName == null || m_ThisData.CompanyName.Length == 0)
                    {
                        m_ThisData.CompanyName = "eShop";
                    }
                    int lPos = lText.Value.IndexOf(" ");
                    if (lPos > 0)
                    {
                        string lNewText = lText.Value.Substring(0, lPos + 1);
                        // Escaped because the menu text is HTML; InitFillData decodes it again.
                        lNewText = lNewText + DataValidation.HtmlEscape(m_ThisData.CompanyName);
                        lText.Value = lNewText;
                    }
                }

                // Any AboutType other than "url", compared in any case, selects the built-in page;
                // a null AboutType throws.
                if (m_ThisData.AboutType.ToLower() == "url")
                {
                    lItem.Link.LinkType = LinkType.Url;
                    lItem.Link.Url = m_ThisData.AboutUrl;
                }
                else
                {
                    // A Page link whose URL is the module key is what InitFillData reads back as
                    // the Module type.
                    lItem.Link.LinkType = LinkType.Page;
                    // A module link stores the module key as its URL, pointing the item at the
                    // built-in text page edited below.
                    lItem.Link.Url = "CompanyAbout";
                    Module lTextModule = m_ThisConfig.Modules["CompanyAbout"] as Module;
                    if (lTextModule != null)
                    {
                        Evvilix.eShop.Lib.Configuration.Text lText = lTextModule.Texts["TXT_TITLE"] as Evvilix.eShop.Lib.Configuration.Text;
                        eShopConfig.TextSetEshopDefaultText(lText, m_ThisData.AboutTitle, true);
                        lText = lTextModule.Texts["TXT_DESCRIPTION"] as Evvilix.eShop.Lib.Configuration.Text;
                        eShopConfig.TextSetEshopDefaultText(lText, m_ThisData.AboutDesc, true);
                    }
                }
            }

            // Returning here leaves the TOP menu changes in the shared configuration object but
            // unsaved, because the save call is reached only at the end.
            lModule = m_ThisConfig.Modules["BANNERMENU"] as Module;
            if (lModule == null)
            {
                return false;
            }

            lMenu = lModule.Menus["HorizontalTopRight"] as Menu;
            if (lMenu == null)
            {
                return false;
            }

            // Delivery, payment and returns are written like About, except that an empty type
            // leaves the item and its text module untouched.
            lItem = lMenu.GetMenuItem("CompanyDeliveryTerms");
            if (lItem != null)
            {
                // An empty type leaves the menu item untouched. A null type throws here;
                // InitFillData or a post must have set it.
                if (m_ThisData.ShippingType.Length > 0)
                {
                    if (m_ThisData.ShippingType.ToLower() == "url")
                    {
                        lItem.Link.LinkType = LinkType.Url;
                        lItem.Link.Url = m_ThisData.ShippingUrl;
                    }
                    else
                    {
                        lItem.Link.LinkType = LinkType.Page;
                        lItem.Link.Url = "CompanyDeliveryTerms";
                        Module lTextModule = m_ThisConfig.Modules["CompanyDeliveryTerms"] as Module;
                        if (lTextModule != null)
                        {
                            Evvilix.eShop.Lib.Configuration.Text lText = lTextModule.Texts["TXT_TITLE"] as Evvilix.eShop.Lib.Configuration.Text;
                            eShopConfig.TextSetEshopDefaultText(lText, m_ThisData.ShippingTitle, true);
                            lText = lTextModule.Texts["TXT_DESCRIPTION"] as Evvilix.eShop.Lib.Configuration.Text;
                            eShopConfig.TextSetEshopDefaultText(lText, m_ThisData.ShippingDesc, true);
                        }
                    }
                }
            }

            lItem = lMenu.GetMenuItem("CompanyPaymentTerms");
            if (lItem != null)
            {
                if (m_ThisData.PaymentType.Length > 0)
                {
                    if (m_ThisData.PaymentType.ToLower() == "url")
                    {
                        lItem.Link.LinkType = LinkType.Url;
                        lItem.Link.Url = m_ThisData.PaymentUrl;
                    }
                    else
                    {
                        lItem.Link.LinkType = LinkType.Page;
                        lItem.Link.Url = "CompanyPaymentTerms";
                        Module lTextModule = m_ThisConfig.Modules["CompanyPaymentTerms"] as Module;
                        if (lTextModule != null)
                        {
                            Evvilix.eShop.Lib.Configuration.Text lText = lTextModule.Texts["TXT_TITLE"] as Evvilix.eShop.Lib.Configuration.Text;
                            eShopConfig.TextSetEshopDefaultText(lText, m_ThisData.PaymentTitle, true);
                            lText = lTextModule.Texts["TXT_DESCRIPTION"] as Evvilix.eShop.Lib.Configuration.Text;
                            eShopConfig.TextSetEshopDefaultText(lText, m_ThisData.PaymentDesc, true);
                        }
                    }
                }
            }
            lItem = lMenu.GetMenuItem("CompanyReturnTerms");
            if (lItem != null)
            {
                if (m_ThisData.ReturnsType.Length > 0)
                {
                    if (m_ThisData.ReturnsType.ToLower() == "url")
                    {
                        lItem.Link.LinkType = LinkType.Url;
                        lItem.Link.Url = m_ThisData.ReturnsUrl;
                    }
                    else
                    {
                        lItem.Link.LinkType = LinkType.Page;
                        lItem.Link.Url = "CompanyReturnTerms";
                        Module lTextModule = m_ThisConfig.Modules["CompanyReturnTerms"] as Module;
                        if (lTextModule != null)
                        {
                            Evvilix.eShop.Lib.Configuration.Text lText = lTextModule.Texts["TXT_TITLE"] as Evvilix.eShop.Lib.Configuration.Text;
                            eShopConfig.TextSetEshopDefaultText(lText, m_ThisData.ReturnsTitle, true);
                            lText = lTextModule.Texts["TXT_DESCRIPTION"] as Evvilix.eShop.Lib.Configuration.Text;
                            eShopConfig.TextSetEshopDefaultText(lText, m_ThisData.ReturnsDesc, true);
                        }
                    }
                }
            }

            // A missing BANNER module skips all images, but the menu changes above are still
            // saved.
            Module lBanner = m_ThisConfig.Modules["BANNER"] as Module;
            if (lBanner != null)
            {
                Image lImage = null;
                ImageFile lImageFile = null;

                lImage = lBanner.Images["banner_110.logo"] as Image;
                // An empty file name keeps the current image rather than clearing it.
                if (lImage != null && m_ThisData.Logo.Length > 0)
                {
                    // Only the file name of the default image file is replaced, the same file
                    // InitFillData read it from; other files of the image stay as they are.
                    lImageFile = lImage.ImageFiles.GetImageFile(null, null);
                    if (lImageFile != null)
                    {
                        lImageFile.FileName = m_ThisData.Logo;
                    }
                }

                lImage = lBanner.Images["banner_110.logoBG"] as Image;
                if (lImage != null && m_ThisData.LogoBg.Length > 0)
                {
                    lImageFile = lImage.ImageFiles.GetImageFile(null, null);
                    if (lImageFile != null)
                    {
                        lImageFile.FileName = m_ThisData.LogoBg;
                    }
                }

                lImage = lBanner.Images["banner_110.logoEnd"] as Image;
                if (lImage != null && m_ThisData.LogoEnd.Length > 0)
                {
                    lImageFile = lImage.ImageFiles.GetImageFile(null, null);
                    if (lImageFile != null)
                    {
                        lImageFile.FileName = m_ThisData.LogoEnd;
                    }
                }
            }

            // When Domain.MainClass is null the save call is skipped and the method still returns
            // true.
            Main lMain = Domain.MainClass;
            if (lMain != null)
            {
                try
                {
                    // Errors from saving are swallowed and reported only by the return value.
                    lMain.Library.eShopSession.SaveAdministratorConfiguration(false);
                }
                catch
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Content is built only after the frame; BuildPageFrame returns true whenever it does not
        /// throw.
        /// </summary>
        private void BuildPage()
        {
            if (BuildPageFrame() == true)
            {
                BuildPageContent();
            }
        }

        /// <summary>
        /// Fills the step title, progress table, navigation captions and error label from the
        /// WizardPages menu and the wizard module's texts.
        /// </summary>
        private bool BuildPageFrame()
        {
            Menu lMenu = null;
            MenuItem lItem = null;
            int lTotal = 0;
            int lPos = 0;
            string lText = "";

            // Assumes the wizard module was found in InitializeData; a missing module throws here.
            lMenu = (Menu)m_ThisModule.Menus["WizardPages"];
            if (lMenu != null)
            {
                lItem = lMenu.RootItem;
            }
            if (lItem != null)
            {
                // The page number shown is the item's sibling position, not the page id, so ids
                // need not run 1..n. An unknown id throws on the position read.
                MenuItem lItemPage = lMenu.GetMenuItem(m_PageID, null);

                // Example: a root with 5 children and the current item third among them gives
                // PageNumber 3 and PageTotal 5, so neither the first nor the last flag is set.
                lTotal = lItem.ChildCount;
                lPos = lItemPage.SiblingPosition;

                lText = lItemPage.Text.TextValues.GetText(null, null);
                // A missing step text shows an empty title instead of null.
                if (lText == null) lText = "";
            }

            WizardStepTitle.PageTotal = lTotal;
            WizardStepTitle.PageNumber = lPos;
            WizardStepTitle.StepText = ConfigClassHelper.GetTextValue(m_ThisModule, "Page_StepPosition");
            WizardStepTitle.StepTitle = lText;

            ProgressTable.PageNumber = lPos;
            ProgressTable.PageTotal = lTotal;

            PageNavWizard.BackText = ConfigClassHelper.GetTextValue(m_ThisModule, "Page_BackButton");
            PageNavWizard.NextText = ConfigClassHelper.GetTextValue(m_ThisModule, "Page_NextButton");
            PageNavWizard.FinishText = ConfigClassHelper.GetTextValue(m_ThisModule, "Page_FinishButton");
            PageNavWizard.CloseText = ConfigClassHelper.GetTextValue(m_ThisModule, "Page_CloseButton");
            // The menu item id, not the sibling position, is handed to the navigation control,
            // because PageNavigate shifts item ids.
            PageNavWizard.PageId = m_PageID.ToString();
            // First and last flags let the navigation control hide Back on page 1 and show Finish
            // on the last page.
            if (lPos == 1)
            {
                PageNavWizard.IsFirstPage = true;
            }
            else
            {
                PageNavWizard.IsFirstPage = false;
            }
            // With no WizardPages menu both lPos and lTotal stay 0, so the page counts as last but
            // not first.
            if (lPos == lTotal)
            {
                PageNavWizard.IsLastPage = true;
            }
            else
            {
                PageNavWizard.IsLastPage = false;
            }

            // The error text is shown only when the collected or validated input set the Error
            // action.
            if (m_PageAction == "Error")
            {
                WizardError.Text = m_PageError;
            }
            else
            {
                WizardError.Text = "";
            }

            return true;
        }

        /// <summary>
        /// Loads the step's user control and binds it to the matching entries by step module key; a
        /// control of another type, or a key not listed, is added without a field prefix or values.
        /// </summary>
        private bool BuildPageContent()
        {
            PageContent.Controls.Clear();

            // An empty page path, from an unknown page or module, leaves the content area blank.
            if (m_CurrentPage.Length > 0)
            {
                try
                {
                    // ControlName sets the posted field prefix, e.g. "CompInfo_eMail" posting as
                    // "CompInfo_eMail_Value", which CollectPageData reads; the two must match.
                    System.Web.UI.UserControl lAdminControl = (System.Web.UI.UserControl)LoadControl(m_CurrentPage);

                    // The switch key must equal the step module key from WizardPages, and
                    // ControlName must match the field names CollectPageData reads.
                    if (lAdminControl is Input_Text)
                    {
                        ((Input_Text)lAdminControl).AdminModule = m_CurrentModule;
                        switch (m_CurrentModule)
                        {
                            case "Admin_CompInfo_EMail":
                                ((Input_Text)lAdminControl).ControlName = "CompInfo_eMail";
                                ((Input_Text)lAdminControl).CurrentValue = m_ThisData.eMail;
                                break;

                            case "Admin_CompInfo_Phone":
                                ((Input_Text)lAdminControl).ControlName = "CompInfo_Phone";
                                ((Input_Text)lAdminControl).CurrentValue = m_ThisData.Phone;
                                break;

                            case "Admin_CompInfo_Name":
                                ((Input_Text)lAdminControl).ControlName = "CompInfo_Name";
                                ((Input_Text)lAdminControl).CurrentValue = m_ThisData.CompanyName;
                                break;
                        }
                    }
                    else if (lAdminControl is Input_TitleDesc)
                    {
                        ((Input_TitleDesc)lAdminControl).AdminModule = m_CurrentModule;
                        switch (m_CurrentModule)
                        {
                            // Title and description are HTML-encoded before they are handed to the
                            // control, while the type and URL are passed as stored.
                            case "Admin_CompInfo_About":
                                ((Input_TitleDesc)lAdminControl).ControlName = "CompInfo_About";
                                ((Input_TitleDesc)lAdminControl).CurrentType = m_ThisData.AboutType;
                                ((Input_TitleDesc)lAdminControl).CurrentDesc = System.Web.HttpUtility.HtmlEncode(m_ThisData.AboutDesc);
                                ((Input_TitleDesc)lAdminControl).CurrentTitle = System.Web.HttpUtility.HtmlEncode(m_ThisData.AboutTitle);
                                ((Input_TitleDesc)lAdminControl).CurrentUrl = m_ThisData.AboutUrl;
                                break;

                            case "Admin_CompInfo_ShippingTerms":
                                ((Input_TitleDesc)lAdminControl).ControlName = "CompInfo_Shipping";
                                ((Input_TitleDesc)lAdminControl).CurrentType = m_ThisData.ShippingType;
                                ((Input_TitleDesc)lAdminControl).CurrentDesc = System.Web.HttpUtility.HtmlEncode(m_ThisData.ShippingDesc);
                                ((Input_TitleDesc)lAdminControl).CurrentTitle = System.Web.HttpUtility.HtmlEncode(m_ThisData.ShippingTitle);
                                ((Input_TitleDesc)lAdminControl).CurrentUrl = m_ThisData.ShippingUrl;
                                break;

                            case "Admin_CompInfo_PaymentTerms":
                                ((Input_TitleDesc)lAdminControl).ControlName = "CompInfo_Payment";
                                ((Input_TitleDesc)lAdminControl).CurrentType = m_ThisData.PaymentType;
                                ((Input_TitleDesc)lAdminControl).CurrentDesc = System.Web.HttpUtility.HtmlEncode(m_ThisData.PaymentDesc);
                                ((Input_TitleDesc)lAdminControl).CurrentTitle = System.Web.HttpUtility.HtmlEncode(m_ThisData.PaymentTitle);
                                ((Input_TitleDesc)lAdminControl).CurrentUrl = m_ThisData.PaymentUrl;
                                break;

                            case "Admin_CompInfo_ReturnTerms":
                                ((Input_TitleDesc)lAdminControl).ControlName = "CompInfo_Returns";
                                ((Input_TitleDesc)lAdminControl).CurrentType = m_ThisData.ReturnsType;
                                ((Input_TitleDesc)lAdminControl).CurrentDesc = System.Web.HttpUtility.HtmlEncode(m_ThisData.ReturnsDesc);
                                ((Input_TitleDesc)lAdminControl).CurrentTitle = System.Web.HttpUtility.HtmlEncode(m_ThisData.ReturnsTitle);
                                ((Input_TitleDesc)lAdminControl).CurrentUrl = m_ThisData.ReturnsUrl;
                                break;
                        }
                    }

                    PageContent.Controls.Add(lAdminControl);
                }
                catch
                {
                    // A failed load or cast, such as a path that is not a user control, leaves the
                    // content area empty; the false result is not checked by BuildPage.
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Request pipeline order matters: session data must exist before form values are merged
        /// into it, and navigation must be resolved before the page frame and content are built
        /// from the resulting page id.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // The logon check runs before any session entry or configuration is read or changed.
            BuildHtmlElement.ValidateLoggedOnUser();
            InitializeData();
            CollectData();
            VerifyData();
            ProcessData();
            // Built last so it sees the page id, control path and message left by navigation or by
            // a failed save.
            BuildPage();
        }

        /// <summary>
        /// The designer hook runs before the base init, so any event wiring added there is in place
        /// before Load fires.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        //Required method for Designer support
        private void InitializeComponent()
        {
        }
    }
    #endregion
}
