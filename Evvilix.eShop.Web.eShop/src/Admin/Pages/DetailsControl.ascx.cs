/*
 * Admin user control that first checks the logged-on user, then reads a section key from the
 * request. The key comes from "load", or from "Page_ActionData" when "Page_Action" is "load", and
 * is read together with an item guid and selection. Page_Load lowercases the key and dispatches to
 * one Run* method, which fills the title, description and help icon and sets the details key; an
 * unknown or missing key only gets an explanatory description. The last step of Page_Load combines
 * the details key with the URL-encoded item values into detailsUrl, so that property is only
 * meaningful after Page_Load has run.
 */
using System;
using System.Drawing;
using System.Web;

using System.Web.UI;
using System.Web.UI.HtmlControls;

using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;

namespace Evvilix.eShop.Web.Admin.Pages
{
	public class DetailsControl : System.Web.UI.UserControl
	{

		#region Private fields

		/// <summary>
		/// Request values default to empty strings rather than null, so the Length checks and
		/// string concatenation in Page_Load work when a parameter is absent.
		/// </summary>
		private string m_action = "";
		private string m_detailsUrl = "";
		private string m_infoPopup = "";
		private string m_itemGuid = "";
		private string m_itemSelected = "";
		/// <summary>
		/// Key written into the details URL; it stays empty when no Run* method matches, which
		/// gives "load=" with no value.
		/// </summary>
		private string m_loadDetails = "";
		/// <summary>
		/// Raw section key from the request, matched case-insensitively in Page_Load; it differs
		/// from m_loadDetails, e.g. "colorconfig" leads to "colordetails".
		/// </summary>
		private string m_loadSelectList = "";
		private string m_searchCrieria = "";
		#endregion

		#region Public properties
		/// <summary>
		/// Built at the end of Page_Load and empty before it.
		/// </summary>
		public string detailsUrl
		{
			get {return m_detailsUrl;}
		}
		public string infoPopup
		{
			get {return m_infoPopup;}
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Leaves the title, help icon and details key unset, so the control shows only this
		/// message.
		/// </summary>
		private void RunNoSelectList()
		{
			cntDesc.Text = "The specified select list does not exist, or no select list is specified";
		}


		private void RunColorConfig()
		{
			// The details key differs from the section key "colorconfig" that selected this
			// method.
			m_loadDetails = "colordetails";
			cntTitle.Text = "Color configuration";
			cntDesc.Text = "Configure the colors for the eShop.";
			this.litHelpButton.Text = this._GetHelpMenuUrl("ColorConfig");
		}

		private void RunERPFilePath()
		{
			m_loadDetails = "erpfilepath";
			cntTitle.Text = "ERP file path";
			cntDesc.Text = "Configure the ERP file paths, the paths are relative to the Evvilix Application Server.";
			this.litHelpButton.Text = this._GetHelpMenuUrl("ErpFilepath");
		}

		private void RunPaymentConfig()
		{
			m_loadDetails = "paymentconfig";
			cntTitle.Text = "Payment";
			cntDesc.Text = "Configure the connection to the payment server.";
			this.litHelpButton.Text = this._GetHelpMenuUrl("PaymentConfig");
		}

		private void RunSiteLanguages()
		{
			m_loadDetails = "sitelanguages";
			cntTitle.Text = "Languages";
			cntDesc.Text = "Configure the languages for the eShop.";
			this.litHelpButton.Text = this._GetHelpMenuUrl("Language");
		}

		private void RunVBusinessConfig()
		{
			m_loadDetails = "vbusinessconfigdetails";
			cntTitle.Text = "Galbemex Business integration";
			cntDesc.Text = "Configure the Galbemex Business integration.";
			this.litHelpButton.Text = this._GetHelpMenuUrl("VBusinessConfig");
		}

		private void RunCreditControlConfig()
		{
			m_loadDetails = "creditcontrolconfigdetails";
			cntTitle.Text = "Credit Control";
			cntDesc.Text = "Configure the parameters for Credit Control";
			this.litHelpButton.Text = this._GetHelpMenuUrl("CreditControl");
		}

		/// <summary>
		/// Returns HTML for a help icon whose click calls ToggleInfoPopup with the help URL of the
		/// named item in the "AdminMenu" menu of the "Admin_MainPage" module. Each lookup step is
		/// null-checked, so a missing configuration, module, menu, item or URL yields the same icon
		/// with an empty argument, ToggleInfoPopup('').
		/// </summary>
		private string _GetHelpMenuUrl(string MenuItemName)
		{
			string txt = "<img src=\"../Images/help24.gif\" class=\"PresInfo\" onclick=\"JavaScript:ToggleInfoPopup('";

			MenuItem oMI = null;
			if (Domain.Configuration != null && Domain.Configuration.Modules != null)
			{
				Module admin = Domain.Configuration.Modules["Admin_MainPage"] as Module;
				Menu oT = null;
				if (admin != null)
				{
					oT = admin.Menus["AdminMenu"] as Menu;
					if (oT != null)
					{
						oMI = oT.GetMenuItem(MenuItemName, null);
					}
				}
			}
			if (oMI!=null && oMI.HelpMenuUrl != null)
				txt += oMI.HelpMenuUrl; 
			txt += "');\" title=\"Click here for help\" />"; 

			return txt;
		}
		#endregion

		protected void Page_Load(object sender, EventArgs e)
		{
			BuildHtmlElement.ValidateLoggedOnUser();

			string s;

			//
			// Check Form first
			//
			s = this.Request.Params.Get("Page_Action");
			// Form post route: the section key travels in Page_ActionData only when Page_Action is
			// "load", in any letter case.
			if (s != null && s.ToLower() == "load")
			{
				s = this.Request.Params.Get("Page_ActionData");
				if (s != null && s.Length>0)
					m_loadSelectList = s;
			}

			//
			// Check QueryString as last
			//
			s = this.Request.Params.Get("load");
			// A non-empty "load" parameter is read after the form route and so overrides
			// Page_ActionData when both are present.
			if (s != null && s.Length>0)
				m_loadSelectList = s;
			s = this.Request.Params.Get("scaction");
			if (s != null && s.Length>0)
				m_action = s;
			s = this.Request.Params.Get("itemguid");
			if (s != null && s.Length>0)
				m_itemGuid = s;
			s = this.Request.Params.Get("itemselected");
			if (s != null && s.Length>0)
				m_itemSelected = s;
			s = this.Request.Params.Get("searchcriteria");
			if (s != null && s.Length>0)
				m_searchCrieria = s;

			// Sanity check
			if (m_loadSelectList.Length > 0)
			{
				// Lowercasing makes "ColorConfig" and "colorconfig" select the same section; the
				// language and credit control sections are reached with the keys "language" and
				// "creditcontrol".
				switch (m_loadSelectList.ToLower())
				{
					case "colorconfig":
						RunColorConfig();
						break;
					case "erpfilepath":
						RunERPFilePath();
						break;
					case "language":
						RunSiteLanguages();
						break;
					case "paymentconfig":
						RunPaymentConfig();
						break;
					case "vbusinessconfig":
						RunVBusinessConfig();
						break;
					case "creditcontrol":
						RunCreditControlConfig();
						break;
					default:
						RunNoSelectList();
						break;
				}
			}
			else
			{
				RunNoSelectList();
			}
				
			// Example: load=ColorConfig with itemguid "a b" gives
			// Details.aspx?load=colordetails&itemguid=a+b&itemselected=, since UrlEncode turns a
			// space into '+' and an empty selection into an empty value.
			m_detailsUrl = "Details.aspx?load=" + m_loadDetails + "&itemguid=" + HttpUtility.UrlEncode(m_itemGuid) + "&itemselected=" + HttpUtility.UrlEncode(m_itemSelected); 
		}

		#region Web Form Designer generated code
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

		/// <summary>
		/// Controls filled by the Run* methods; ASP.NET assigns these protected fields from the
		/// markup controls with matching IDs.
		/// </summary>
		protected System.Web.UI.WebControls.Literal cntDesc;
		protected System.Web.UI.WebControls.Literal cntScript;
		protected System.Web.UI.WebControls.Literal cntSelect;
		protected System.Web.UI.WebControls.Label cntTitle;
		protected System.Web.UI.WebControls.Literal litHelpButton;
	}
}
