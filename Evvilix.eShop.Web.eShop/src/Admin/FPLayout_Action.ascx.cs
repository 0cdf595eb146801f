using System;
using System.Collections;
using System.Web.UI;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Admin.DataClasses;
using Evvilix.eShop.Web.Admin.HtmlBuilder;
using Evvilix.eShop.Web.Base;


namespace Evvilix.eShop.Web.Admin
{
	// ------------------------------------------------------
	//	FPLayout_Action 
	// ------------------------------------------------------
	public class FPLayout_Action : UserControl
	{
		// ------------------------------------------------------
		//	c_ - constants
		// ------------------------------------------------------
		private const string c_AdminData   = "Admin_FPLayoutData";
		/// <summary>
		/// Uses its own session key, separate from the basic-configuration wizard.
		/// </summary>
		private const string c_AdminModule = "Admin_FPLayout_Action";

		// ------------------------------------------------------
		//	m_ - this variable is an instance variable
		private Evvilix.eShop.Lib.Configuration.eShopConfiguration m_ThisConfig;
		private FirstpageLayoutData        m_ThisData;
		private Evvilix.eShop.Lib.Configuration.Module                m_ThisModule;

		// ------------------------------------------------------
		//	Remember: You shouldn't declare any controls yourself in the code ! 
		//	This would break to create them in the dynamic Controls. 
		//	You have to name the type and id the control EXACLY (case sensitive 
		//	:-())
		// ------------------------------------------------------
		protected Controls.Information		Information;
		/// <summary>
		/// The field type and name must match the control declared in the markup exactly, including
		/// case, or the field is not bound.
		/// </summary>
		protected Controls.NewCopyAction	Layout;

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
			// Unlike the basic wizard pages, missing session data is replaced by a new empty
			// object, so later code always has m_ThisData.
			m_ThisData = Session[c_AdminData] as FirstpageLayoutData;

			if (m_ThisData == null)
			{
				m_ThisData = new FirstpageLayoutData();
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
			if (m_ThisModule != null)
			{
				Layout.ActionNewText	= ConfigClassHelper.GetTextValue(m_ThisModule, "Page_ActionNewText");
				Layout.ActionNewDesc	= ConfigClassHelper.GetTextValue(m_ThisModule, "Page_ActionNewDesc");

				Layout.ActionCopyText	= ConfigClassHelper.GetTextValue(m_ThisModule, "Page_ActionCopyText");
 				// The copy action description is read from Page_ActionCopyDesc.
 				Layout.ActionCopyDesc	= ConfigClassHelper.GetTextValue(m_ThisModule, "Page_ActionCopyDesc");

				// selected actions
				// ========================================================
				Layout.OnClickScript = @"UpdateFLActionState('@ID','@Action');";

				// ========================================================
				if (m_ThisData.WizardAction.Length > 0)
				{
					// An empty stored action falls back to "new".
					Layout.SelectedAction = m_ThisData.WizardAction;
				}
				else
				{
					// no old action - take the first one
					Layout.SelectedAction = "new";
				}

				// ========================================================
				// copy elements
				ArrayList arItems = new ArrayList();

				// Each module of the "FirstPage" group becomes a copy source; when the group
				// returns null, no copy elements are set.
				string[] arModules
					= m_ThisConfig.Modules.GetModulesForModuleGroup("FirstPage");

				if (arModules != null)
				{
					for (int i = 0; i < arModules.Length; i++)
					{
						arItems.Add
							(
								new GenericData(arModules[i])
							);
					}

					Layout.CopyElements = arItems;

					// set selected copy action module
					if (m_ThisData.CopyActionModule.Length > 0)
					{
						// The stored copy module is reselected only when it is non-empty.
						Layout.SelectedCopyElement = m_ThisData.CopyActionModule;
					}
				}
			}
			
			return true;
		}
	}
}
