/*
 * Sets up the heading of the payment terminal configuration admin section. On each load it checks
 * the logged-on user and switches the current payment terminal context into admin mode. It then
 * adds a help icon, built from the admin menu entry "PaymentConfig", and sets the title and
 * description.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using Menu = Evvilix.eShop.Lib.Configuration.Menu;
using MenuItem = Evvilix.eShop.Lib.Configuration.MenuItem;

namespace Evvilix.eShop.Web.Admin.Pages
{
	/// <summary>
	///		Summary description for PaymentConfig.
	/// </summary>
	public partial class PaymentConfig : System.Web.UI.UserControl
	{

		protected void Page_Load(object sender, System.EventArgs e)
		{
			BuildHtmlElement.ValidateLoggedOnUser();

			// This is set on every load, before the control renders, on the context returned by
			// TerminalContext.Current.
			Galbemex.Payment.Terminal.TerminalContext.Current.AdminMode = true;

			string helpButton = _GetHelpMenuUrl( "PaymentConfig" );
			// The icon is appended only if the literal does not already contain it, so markup
			// already in the literal, e.g. kept from an earlier postback, is not duplicated.
			if (!litHelpButton.Text.Contains( helpButton ))
			{
				litHelpButton.Text += helpButton;
			}

			lblTitle.Text = "Payment Terminal Configuration";
			litDesc.Text  = "Configure the payment terminal for this eShop.";
		}

		/// <summary>
		/// The lookup goes from the "Admin_MainPage" module to the "AdminMenu" menu to the named
		/// item. Any missing link leaves an empty popup argument, but the icon markup is still
		/// returned.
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
        protected Literal litSelect;
        protected Label lblTitle;
        protected Literal litDesc;
        protected Literal litHelpButton;
    }
}
