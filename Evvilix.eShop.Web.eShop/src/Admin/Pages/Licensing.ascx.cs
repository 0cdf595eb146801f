/*
 * Admin user control that checks the logged-on user on load, then fills the licensing title,
 * description and help icon and sets DetailsUrl to the licensing details page.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI.HtmlControls;

using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;

namespace Evvilix.eShop.Web.Admin.Pages
{
	public class Licensing : System.Web.UI.UserControl
	{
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

		protected System.Web.UI.WebControls.Literal litScript;

		/// <summary>
		/// Null until Page_Load calls RunLicensing, so DetailsUrl only has a value after loading.
		/// </summary>
		private string m_DetailsUrl;

		public string DetailsUrl
		{
			get
			{
				return this.m_DetailsUrl;
			}
		}

		protected void Page_Load(object sender, System.EventArgs e)
		{
			BuildHtmlElement.ValidateLoggedOnUser();

			RunLicensing();
		}

		private void RunLicensing()
		{
			this.lblTitle.Text = "Licensing";
			this.litDesc.Text = "View license information and upload new license file";
			this.litHelpButton.Text = this._GetHelpMenuUrl("Licensing");
			// The URL ends with an empty itemguid parameter, so any text appended to it becomes
			// that parameter's value.
			this.m_DetailsUrl = "Pages/LicensingDetails.aspx?itemguid=";
		}

		/// <summary>
		/// Builds the help icon HTML from the "AdminMenu" entry of the "Admin_MainPage" module in
		/// the same way as the details control. If any lookup step finds nothing, the
		/// ToggleInfoPopup argument is left empty.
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

		protected System.Web.UI.WebControls.Label lblTitle;
		protected System.Web.UI.WebControls.Literal litDesc;
		protected System.Web.UI.WebControls.Literal litHelpButton;
	}
}
