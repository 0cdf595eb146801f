/*
 * Shows the main and box-frame color settings of a frame wizard step in six color pickers, with up
 * to three help texts beside them. On each load, Page_Load first resolves the domain
 * configuration, then this step's module entry, then the FrameInfoData object kept in session, and
 * each lookup runs only if the previous one succeeded. It then fills the information area and,
 * when both the module and the session data exist, copies the stored color codes into the pickers.
 * The session key is the same one the table-color step uses, so both steps show one shared
 * FrameInfoData.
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
	///		Summary description for Frame_MainColors.
	/// </summary>
	public class Frame_MainColors : System.Web.UI.UserControl
	  {
		// Constant strings for widget
		private const string c_AdminData = "Admin_FrameInfoData";
		/// <summary>
		/// Selects this step's entry in the configuration Modules collection; that entry supplies
		/// the Page_Information texts shown beside the pickers.
		/// </summary>
		private const string c_AdminModule = "Admin_Frame_MainColors";
		private eShopConfiguration m_ThisConfig;
		private FrameInfoData m_ThisData;
		private Module m_ThisModule;
		protected Information Information;
		protected Controls.ColorPicker FrameWiz_MainBgColor;
		protected Controls.ColorPicker FrameWiz_MainColor;
		protected Controls.ColorPicker FrameWiz_BoxFrame1BgColor;
		protected Controls.ColorPicker FrameWiz_BoxFrame1Color;
		protected Controls.ColorPicker FrameWiz_BoxFrame2BgColor;
		protected Controls.ColorPicker FrameWiz_BoxFrame2Color;

		private void InitializeData()
		{
			// The chain stops at the first failure. A missing configuration skips the module
			// lookup, which would otherwise dereference a null m_ThisConfig, and a missing module
			// leaves m_ThisData null. The boolean is discarded, so later steps recheck the fields
			// instead.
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
			// A missing session entry gives null here, and BuildPageContent then leaves the
			// pickers untouched instead of failing.
			m_ThisData = (FrameInfoData)Session[c_AdminData];
			if (m_ThisData == null) return false;
			else return true;
		}


		private void BuildPage()
		{
			// BuildPageInfoArea returns true in every path, so the content step runs on each load.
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
			// Null or empty texts are skipped, so the list keeps the order of the entries that are
			// present. With only Page_Information1 and 3 set, it holds two items in that order. An
			// empty list is still assigned whenever a module exists.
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
			if (m_ThisModule != null && m_ThisData != null)
			  {
				FrameWiz_MainBgColor.ColorCode = m_ThisData.MainBgColor;
				FrameWiz_MainColor.ColorCode = m_ThisData.MainColor;
				FrameWiz_BoxFrame1BgColor.ColorCode = m_ThisData.Box1BgColor;
				FrameWiz_BoxFrame1Color.ColorCode = m_ThisData.Box1Color;
				FrameWiz_BoxFrame2BgColor.ColorCode = m_ThisData.Box2BgColor;
				FrameWiz_BoxFrame2Color.ColorCode = m_ThisData.Box2Color;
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
