/*
 * Sets up the heading of the order attestation admin section. On each load it checks the logged-on
 * user, then sets the title, the description, a help icon and the URL prefix for the details page.
 * The help icon's popup argument is looked up from the admin menu configuration.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Lib.Configuration;
using Menu = Evvilix.eShop.Lib.Configuration.Menu;
using MenuItem = Evvilix.eShop.Lib.Configuration.MenuItem;

namespace Evvilix.eShop.Web.Admin.Pages
{
	/// <summary>
	///		Summary description for OrderAttestation.
	/// </summary>
	public partial class OrderAttestation : System.Web.UI.UserControl
	{
		/// <summary>
		/// The value ends in an empty itemguid= parameter, so an identifier can be appended
		/// directly after it.
		/// </summary>
		public string DetailsUrl { get { return m_DetailsUrl; } }

		protected void Page_Load(object sender, System.EventArgs e)
		{
			BuildHtmlElement.ValidateLoggedOnUser();
			RunLicensing();
		}

		private void RunLicensing()
		{
			lblTitle.Text = "Order attestation"; 
			litDesc.Text = "Configure parameters for order attestation";

			litHelpButton.Text  = _GetHelpMenuUrl("OrderAttestation");
			m_DetailsUrl  = "Pages/OrderAttestationDetails.aspx?itemguid=";
		}



		/// <summary>
		/// The lookup walks Configuration, then Modules["Admin_MainPage"], then Menus["AdminMenu"],
		/// then the named menu item. If any step is null, or the item has no HelpMenuUrl, the icon
		/// is still emitted, but ToggleInfoPopup receives an empty string.
		/// </summary>
		private string _GetHelpMenuUrl(string MenuItemName)
		{
			string helpText = "<img src=\"../Images/help24.gif\" class=\"PresInfo\" onclick=\"JavaScript:ToggleInfoPopup('";

			MenuItem item = null;

			if (Evvilix.eShop.Web.Base.Domain.Configuration != null && Evvilix.eShop.Web.Base.Domain.Configuration.Modules != null)
			{
				Module adminModule = Evvilix.eShop.Web.Base.Domain.Configuration.Modules["Admin_MainPage"] as Module;

				Menu menu = null;
				if (adminModule != null)
				{
					menu = adminModule.Menus["AdminMenu"] as Menu;

					if (menu != null)
					{
						item = menu.GetMenuItem( MenuItemName );
					}
				}
			}


			if (item != null && item.HelpMenuUrl != null)
			{
				helpText = helpText + item.HelpMenuUrl;
			}

			// Closes both the JavaScript string literal and the onclick attribute that were opened
			// in the first fragment.
			helpText = helpText + "');\" title=\"Click here for help\" />";

			return helpText;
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

        protected Literal litScript; 
        private string m_DetailsUrl;
        protected Label lblTitle;
        protected Literal litDesc;
        protected Literal litHelpButton;
    }
}
