/*
 * Shows the table header and table row color settings of a frame wizard step in four color
 * pickers, with up to three help texts beside them. Page_Load resolves the domain configuration,
 * then this step's module entry, then the FrameInfoData held in session, and each lookup runs only
 * if the previous one succeeded. It then fills the information area and, when the module and the
 * data both exist, the pickers. The session key matches the one the main-color step uses, so both
 * steps read and show one shared FrameInfoData.
 */
using System;
using System.Collections;

using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Collection;
using Evvilix.eShop.Web.Admin.Controls;
using Evvilix.eShop.Web.Admin.DataClasses;
using Evvilix.eShop.Web.Base;

namespace Evvilix.eShop.Web.Admin
{
	/// <summary>
	///		Summary description for Frame_TableColors.
	/// </summary>
	public class Frame_TableColors : System.Web.UI.UserControl
	  {
		// Constant strings for widget
		private const string c_AdminData = "Admin_FrameInfoData";
		/// <summary>
		/// Selects this step's configuration entry, whose texts fill the information area; the
		/// session key above is shared with the main-color step.
		/// </summary>
		private const string c_AdminModule = "Admin_Frame_TableColors";
		private eShopConfiguration m_ThisConfig;
		private FrameInfoData m_ThisData;
		private Module m_ThisModule;
		protected Information Information;
		protected Controls.ColorPicker FrameWiz_THBgColor;
		protected Controls.ColorPicker FrameWiz_THColor;
		protected Controls.ColorPicker FrameWiz_TRBgColor;
		protected Controls.ColorPicker FrameWiz_TRColor;

		private void InitializeData()
		{
			// Each lookup runs only after the previous one succeeded, so a null configuration
			// never reaches Modules. The boolean is discarded, and BuildPageContent rechecks both
			// fields instead.
			bool bResult = InitCurrentConfig();
			if (bResult) bResult = InitCurrentModule();
			if (bResult) bResult = InitCurrentData();
		}

		private bool InitCurrentConfig()
		{
			m_ThisConfig = Domain.Configuration;
			if (m_ThisConfig != null) return true;
			else return false;
		}

		private bool InitCurrentModule()
		{
			m_ThisModule = (Module)m_ThisConfig.Modules[c_AdminModule];
			if (m_ThisModule != null) return true;
			else return false;
		}

		private bool InitCurrentData()
		{
			m_ThisData = (FrameInfoData)Session[c_AdminData];
			if (m_ThisData == null) return false;
			else return true;
		}


		private void BuildPage()
		{
			if (BuildPageInfoArea())
			  {
				BuildPageContent();
			}
		}

		/// <summary>
		/// Normally not removed as this will handle the information text area at the right side
		/// </summary>
		/// <returns></returns>
		private bool BuildPageInfoArea()
		{
			// Entries that are null or empty are left out; for example, only Page_Information2 set
			// gives a one-item list.
			ArrayList infoText = new  ArrayList();
			if (m_ThisModule != null)
			  {
				string data = ConfigClassHelper.GetTextValue(m_ThisModule, "Page_Information1");
				if (data != null && data.Length > 0) infoText.Add(data);
				data = ConfigClassHelper.GetTextValue(m_ThisModule, "Page_Information2");
				if (data != null && data.Length > 0) infoText.Add(data);
				data = ConfigClassHelper.GetTextValue(m_ThisModule, "Page_Information3");
				if (data != null && data.Length > 0) infoText.Add(data);
				Information.InformationTexts = infoText;
			}
			return true;
		}

		private bool BuildPageContent()
		{
			// Both checks are needed: the module can exist while the session holds no
			// FrameInfoData, and in that case the pickers are left as they are.
			if (m_ThisModule != null && m_ThisData != null)
			  {
				FrameWiz_THBgColor.ColorCode = m_ThisData.TableHeaderBgColor;
				FrameWiz_THColor.ColorCode = m_ThisData.TableHeaderColor;
				FrameWiz_TRBgColor.ColorCode = m_ThisData.TableRowBgColor;
				FrameWiz_TRColor.ColorCode = m_ThisData.TableRowColor;
			}
			return true;
		}

		protected void Page_Load(object sender, System.EventArgs e)
		{
			InitializeData();
			BuildPage();
		}

		#region Web Form Designer generated code
		protected override void OnInit(EventArgs e)
		{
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
