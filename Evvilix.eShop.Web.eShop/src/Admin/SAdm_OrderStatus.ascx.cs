/*
 * Builds the left-hand selection panel for order statuses. It filters the configured status names
 * by an optional case-insensitive search term, joins them with | and turns them into an array for
 * the shared select-list builder. It also finds a help link in the admin module's menu
 * configuration and emits a script block defining ActionDelete. Everything is written into the
 * selectContent literal. Afterwards, detailsUrl holds the address the details frame should open,
 * either the selected status or the new-status form. That value is only filled during Page_Load,
 * so it must be read after it.
 */
using System;
using System.Web.UI;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;
using System.Web.UI.WebControls;
using System.Text;
using System.IO;
using System.Security.Principal;
using Evvilix.Sys.Lib;


namespace Evvilix.eShop.Web.Admin
{
	public class SAdm_OrderStatus : UserControl
	{
		#region Properties
		protected System.Web.UI.WebControls.Literal cntDesc;
		protected System.Web.UI.WebControls.Label cntTitle;
		protected System.Web.UI.WebControls.Literal selectContent;
		protected System.Web.UI.WebControls.Literal litHelpButton;


		#endregion
	
		#region Fields
		// item field identifier left container
		private string m_detailsUrl = "";

		/// <summary>
		/// Captions handed to BuildSelectControl for the delete and new buttons.
		/// </summary>
		private string BUTTON_DELETE = "Delete Status";
		private string BUTTON_NEW = "New Status";
		#endregion

		#region Properties
		/// <summary>
		/// Returns the empty string until Page_Load has run.
		/// </summary>
		public string detailsUrl
		{
			get{return m_detailsUrl;}
		}
		#endregion 

		protected void Page_Load(object sender, System.EventArgs e)
		{
			string strPageUrl			= Request.Path;
			// This local hides the field and property of the same name and holds only the base
			// address; m_detailsUrl receives the full address at the end.
			string detailsUrl			= Domain.GetApplicationPath("/admin/Pages/SAdm_OrderStatusDetails.aspx");
			string strAction			= Request.Params.Get("action");
			string strSearchCriteria	= Request.Params.Get("searchcriteria");
			string strSelectedItem		= Request.Params.Get("selectitem");

			string[] saContent = null;
		
			// With no configuration or no statuses, saContent stays null and the select list is
			// built from null.
			if (Domain.Configuration != null && Domain.Configuration.OrderStatuses.Count > 0)
			{
				StringBuilder contentBuilder = new StringBuilder();
				foreach(OrderStatus status in Domain.Configuration.OrderStatuses)
				{
					if (strSearchCriteria != null && strSearchCriteria.Length > 0)
					{
						// Matching is a case-insensitive substring test: searching ship keeps both
						// Shipped and Not shipped.
						if (status.Name.ToLower().IndexOf(strSearchCriteria.ToLower()) >= 0)
						{
							contentBuilder.Append(status.Name);
							contentBuilder.Append("|");
						}
					}
					else
					{
						contentBuilder.Append(status.Name);
						contentBuilder.Append("|");
					}
				}
				
				// last character is a | construction split gives empty record -> remove the last |
				if (contentBuilder.Length > 0)
				{
					contentBuilder.Length -= 1; 
					// For the names Open and Closed the string passed is Open|Closed; if the
					// search matched nothing, the builder is empty and saContent stays null.
					saContent = SelectListArray.CreateArrayFromString(contentBuilder.ToString());
				}
			}
			
			// Check if there is selected item
			strSelectedItem = SelectListArray.GetSelectedItem(saContent, strSelectedItem);

			// Buildit
			StringBuilder sb = new StringBuilder();
			cntTitle.Text = "Order statuses";
			cntDesc.Text = "Administer the order statuses for the eShop.";	
		
			// add a help button if this is available
			string htmlHelpButton = "<img src=\"../Images/help24.gif\" class=\"PresInfo\" onclick=\"JavaScript:ToggleInfoPopup('";
			string htmlHelpButton2 = "');\" title=\"Click here for help\" />";
			string helpUrl = "";

			Evvilix.eShop.Lib.Configuration.MenuItem adminOrderstatuses = null;
			if (Domain.Configuration != null && Domain.Configuration.Modules!= null)
			{
				// Each lookup yields null through as when its key or type doesn't match, which
				// leaves adminOrderstatuses null and helpUrl empty.
				Evvilix.eShop.Lib.Configuration.Module adminModule = Domain.Configuration.Modules["Admin_MainPage"] as Evvilix.eShop.Lib.Configuration.Module;
				Evvilix.eShop.Lib.Configuration.Menu adminMenu = null;
				if(adminModule != null)
				{
					adminMenu = adminModule.Menus["AdminMenu"] as Evvilix.eShop.Lib.Configuration.Menu;
					if (adminMenu != null)
					{
						adminOrderstatuses = adminMenu.GetMenuItem("OrderStatus", null);
					}
				}
			}
			
			// must have administrator object with help urls
			if(adminOrderstatuses != null && adminOrderstatuses.HelpMenuUrl != null)
			{
				helpUrl = adminOrderstatuses.HelpMenuUrl;
			}
			// The help icon is always rendered; with no configured help URL, ToggleInfoPopup
			// receives an empty string.
			litHelpButton.Text = htmlHelpButton + helpUrl + htmlHelpButton2;
			string js_select;
			string js_new;
			string js_delete;
			// Runs in the browser: it sends the frame named details to the details page, with the
			// select's current value appended as itemselected.
			js_select = "frames['details'].location.href = '" + detailsUrl + "?action=itemclicked&itemselected=' + this.value;";
			js_new = "ActionLoadDetails ('" + detailsUrl + "?action=new');";
			sb.Append("<script language=\"javascript\">");
			sb.Append("function ActionDelete() {");
			sb.Append("ActionLoadDetails ('" + detailsUrl);
			// ActionDelete reads the element with id SCSelectList, so the select control built
			// below has to carry that id for deletion to pick up the chosen status.
			sb.Append("?action=delete&itemselected=' + document.getElementById('SCSelectList').value); }");
			sb.Append("</script>");
			js_delete = "ActionDelete();";
			

			sb.Append(BuildHtmlElement.BuildSelectControl(saContent,strSelectedItem,js_select,BUTTON_NEW,js_new,BUTTON_DELETE,js_delete,true));
			selectContent.Text = sb.ToString();
			

			// An empty selection sends the details frame to the new-status form instead of an
			// existing status.
			if(strSelectedItem.Length > 0)
			{
				m_detailsUrl = detailsUrl + "?action=itemclicked&itemselected=" + strSelectedItem;
			}
			else
			{
				m_detailsUrl = detailsUrl + "?action=new";
			}
		}

		#region Web Form Designer generated code
		/// <summary>
		/// Raises the <see cref="E:System.Web.UI.Control.Init"></see> event.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs"></see> that contains the event data.</param>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    

		}
		#endregion

	}
}
