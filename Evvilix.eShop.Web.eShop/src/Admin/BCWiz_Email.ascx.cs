/*
 * Fills the mail step of the basic-configuration wizard. On each load it resolves the shop
 * configuration, the Admin_BasicConfig_Mail module and the wizard data kept in the session under
 * Admin_BasicConfigData, then writes labels and the current mail settings into the page's
 * controls. Initialization is a chain in which each step runs only if the previous one succeeded,
 * and the build steps read the fields that chain sets. Three labels come from module text values
 * with English fallbacks, and five are fixed strings.
 */
using System;
using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Admin.Controls;
using Evvilix.eShop.Web.Admin.DataClasses;
using Evvilix.eShop.Web.Base;
using Evvilix.Sys.Lib.Collection;


namespace Evvilix.eShop.Web.Admin
{
	#region BCWiz_Email class
	// ------------------------------------------------------
	//	BCWiz_Email
	// ------------------------------------------------------
	public class BCWiz_Email : UserControl
	{
		// ------------------------------------------------------
		//	c_ - constants
		// ------------------------------------------------------
		private const string c_AdminData = "Admin_BasicConfigData";
		/// <summary>
		/// Selects which configuration module supplies this step's texts; the session key above is
		/// the same one the culture and login steps use, so all of them read one shared wizard data
		/// object.
		/// </summary>
		private const string c_AdminModule = "Admin_BasicConfig_Mail";

		// ------------------------------------------------------
		//	m_ - this variable is an instance variable

		Evvilix.eShop.Lib.Configuration.eShopConfiguration m_ThisConfig;
		/// <summary>
		/// Stays null when the session holds no BasicWizardData under c_AdminData.
		/// </summary>
		BasicWizardData m_ThisData;
		Evvilix.eShop.Lib.Configuration.Module m_ThisModule;


		/// <summary>
		/// Receives the up to three information paragraphs collected in BuildPageInfoArea.
		/// </summary>
		protected Information Information;
		protected Label BCEMailAdminEMailTxt;
		protected Evvilix.eShop.Web.Admin.Controls.TextInput BCEMailAdminEMail;
		protected Label BCEMailSenderNameTxt;
		protected Evvilix.eShop.Web.Admin.Controls.TextInput BCEMailSenderName;
		protected Label BCEMailSenderEMailTxt;
		protected Evvilix.eShop.Web.Admin.Controls.TextInput BCEMailSenderEMail;
		protected Label BCEMailOrderSubjectTxt;
		protected Evvilix.eShop.Web.Admin.Controls.TextInput BCEMailOrderSubject;
		protected Label BCEmailHtmlPartTxt;
		protected Evvilix.eShop.Web.Admin.Controls.CheckboxSelect BCEmailHtmlPart;
		protected Label BCEmailOrderCopyTxt;
		protected Evvilix.eShop.Web.Admin.Controls.CheckboxSelect BCEmailOrderCopy;
		protected Label BCEmailOrderCopyEmailTxt;
		protected Evvilix.eShop.Web.Admin.Controls.TextInput BCEmailOrderCopyEmail;
		protected Label BCEmailTemplateTxt;
		protected Evvilix.eShop.Web.Admin.Controls.TextareaInput BCEmailTemplate;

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
			// Must run before BuildPage, because the build methods read m_ThisModule and
			// m_ThisData, which are set here.
			InitializeData();
			BuildPage();
		}
		#endregion

		#region Page_Init (OnInit)
		// ------------------------------------------------------
		//	Page_Init - OnInit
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

		#region InitializeData
		// ------------------------------------------------------
		//	InitializeData
		// ------------------------------------------------------
		private void InitializeData()
		{
			// The final success value is discarded, so BuildPage runs even when a step fails; a
			// failed config or module lookup leaves m_ThisModule null, and both build steps then
			// skip their work.
			bool success = InitCurrentConfig();	// configuration

			if (success)
				success = InitCurrentModule();	// current module

			if (success)
				success = InitCurrentData();	// data
		}
		#endregion

		#region InitCurrentConfig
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
		#endregion

		#region InitCurrentModule
		// ------------------------------------------------------
		//	InitCurrentModule
		// ------------------------------------------------------
		private bool InitCurrentModule()
		{
			// The as cast yields null when the entry is not a Module, which makes this step report
			// failure.
			m_ThisModule =
				m_ThisConfig.Modules[c_AdminModule] as Evvilix.eShop.Lib.Configuration.Module;

			if (m_ThisModule != null)
				return true;

			return false;
		}
		#endregion

		#region InitCurrentData
		// ------------------------------------------------------
		//	InitCurrentData
		// ------------------------------------------------------
		private bool InitCurrentData()
		{
			// A missing session entry makes this return false, but InitializeData ignores the
			// result, so content building still proceeds.
			m_ThisData = Session[c_AdminData] as BasicWizardData;

			if (m_ThisData == null)
			{
				return false;
			}

			return true;
		}
		#endregion

		#region BuildPage
		// ------------------------------------------------------
		//	BuildPage
		// ------------------------------------------------------
		private void BuildPage()
		{
			// build the information text.

			bool succes = BuildPageInfoArea();

			// BuildPageInfoArea always returns true, so BuildPageContent is always called.
			if (succes)
				BuildPageContent();
		}
		#endregion

		#region BuildPageInfoArea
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
			// A new list is built on every load, so texts from an earlier request are not kept.
			ArrayList arInformation = new ArrayList();

			if (m_ThisModule != null)
			{
				// Null or empty texts are skipped, so if only Page_Information1 and
				// Page_Information3 are set, the list holds two entries in that order.
				string s = ConfigClassHelper.GetTextValue(m_ThisModule, "Page_Information1");
				if (s != null && s.Length > 0)
					arInformation.Add(s);

				s = ConfigClassHelper.GetTextValue(m_ThisModule, "Page_Information2");
				if (s != null && s.Length > 0)
					arInformation.Add(s);

				s = ConfigClassHelper.GetTextValue(m_ThisModule, "Page_Information3");
				if (s != null && s.Length > 0)
					arInformation.Add(s);

				// Assigned only when the module was found; otherwise the Information control keeps
				// whatever texts it already had.
				Information.InformationTexts = arInformation;
			}

			return true;
		}
		#endregion

		#region BuildPageContent
		// ------------------------------------------------------
		//	BuildPageContent
		//	
		//	Fill the page elements with the configured text 
		//	properties
		// ------------------------------------------------------
		private bool BuildPageContent()
		{
			// Only the module is checked here; the value assignments further down dereference
			// m_ThisData, so they depend on the session entry being present.
			if (m_ThisModule != null)
			{
				string sTitle;

				// A null or empty configured text falls back to the English default on the next
				// line; the next two labels use the same pattern.
				sTitle = ConfigClassHelper.GetTextValue(m_ThisModule, "MailAdminEMailText");

				if (sTitle == null || sTitle.Length == 0)
					sTitle = "Admin eMail address";

				BCEMailAdminEMailTxt.Text = sTitle;

				sTitle = ConfigClassHelper.GetTextValue(m_ThisModule, "EMailSenderNameText");

				if (sTitle == null || sTitle.Length == 0)
					sTitle = "Sender Name";

				BCEMailSenderNameTxt.Text = sTitle;

				sTitle = ConfigClassHelper.GetTextValue(m_ThisModule, "EMailSenderEMailText");

				if (sTitle == null || sTitle.Length == 0)
					sTitle = "Sender eMail address";

				BCEMailSenderEMailTxt.Text = sTitle;

				// These five labels are not read from the module and cannot be changed through
				// configuration.
				BCEMailOrderSubjectTxt.Text = "Order Subject";
				BCEmailHtmlPartTxt.Text     = "Html Part";
				BCEmailOrderCopyTxt.Text    = "Send order copy to processor";
				BCEmailOrderCopyEmailTxt.Text = "Order processor eMail";
				BCEmailTemplateTxt.Text     = "Username / password template";

				// Copies the session values into the inputs so that the step shows the wizard's
				// current state.
				BCEMailAdminEMail.Value = m_ThisData.EmailAdminEMail;
				BCEMailSenderName.Value = m_ThisData.EmailSenderName;
				BCEMailSenderEMail.Value= m_ThisData.EmailSenderEMail;
				BCEMailOrderSubject.Value = m_ThisData.EmailOrderSubject;
				// The checkboxes take their checked state from the session booleans.
				BCEmailHtmlPart.IsChecked = m_ThisData.EmailHtmlPart;
				BCEmailHtmlPart.Value = "on";		// just dummy value!
				BCEmailOrderCopy.IsChecked= m_ThisData.EmailOrderCopy;
				BCEmailOrderCopy.Value = "on";		// just dummy value!
				BCEmailOrderCopyEmail.Value = m_ThisData.EmailOrderCopyEmail;
				BCEmailTemplate.Value = m_ThisData.EmailUserLoginTemplate;
			}

			return true;
		}
        #endregion
    }
    #endregion
}
