/*
 * Renders an edit form for one configuration property chosen in the admin tree. When the form is
 * posted back with action=save, it writes the submitted value into that property and persists the
 * administrator configuration. Page_Load runs the user and parameter checks first.
 * BuildPropertiesDetails then gets the clicked object through a freshly loaded TreeControl, casts
 * it to a Property, applies any save, and writes the whole form as raw HTML into
 * lblPropertiesList. Because the save happens before the form is drawn, the value box already
 * shows the new value after posting.
 */
using System;
using System.Web.UI;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Lib;
using System.Web.UI.WebControls;
using System.IO;
using System.Security.Principal;
using Evvilix.Sys.Lib;

namespace Evvilix.eShop.Web.Admin
{
	/// <summary>
	/// The whole output of this user control is the HTML string placed in lblPropertiesList.
	/// </summary>
	public class PropertiesDetails : UserControl
	{
		#region Properties
		/// <summary>
		/// Receives either the generated form or, if building throws, the error message; both paths
		/// start by replacing the text rather than appending.
		/// </summary>
		protected System.Web.UI.WebControls.Label lblPropertiesList;
		#endregion

		#region Events
		/// <summary>
		/// Event that contains some validation on the current users profile
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// Both checks run outside the try block, so anything they throw is not turned into the
			// label message below.
			BuildHtmlElement.ValidateLoggedOnUser();			// The current user must meet specific conditions

			// Some input parameters must be not null!
			BuildHtmlElement.ValidateInputParamters();

			// Logic for this grid
			try
			{
				BuildPropertiesDetails();
			}
			catch(Exception ex)
			{
				// Any exception from building, including a failed cast of the clicked object,
				// shows only its message in the label and the page still renders.
				lblPropertiesList.Text = "Cant load object, this occured: " + ex.Message;
			}
		}
		#endregion
		#region Methods
		/// <summary>
		/// This method will build a selected object
		/// </summary>
		protected void BuildPropertiesDetails()
		{
			#region Get the selected tree item
			// The control is loaded only to ask which tree node was clicked; this code never adds
			// it to the page's control tree.
			TreeControl control = (TreeControl) LoadControl("TreeControl.ascx");
			object clickedObj = control.GetClickedObject();
			#endregion

			#region Handle object
		
			// With no clicked node nothing is rendered and the label keeps whatever text it
			// already had.
			if (clickedObj != null)
			{
				string pageURL					= "";
				
				// Action the page gots
				string load						= Request["load"];					// types object we are viewing now!
				string type						= Request["type"];					// eShop or Cms or Administrator section
				string openTree					= Request["openTree"];				// Expanding of the objects list
				string action					= Request["action"];				// EditSubItem subitem indicator

				// Name of the page
				string strPageURL		= Request.Path + "?" + 
												"load=" + Server.UrlEncode(load) + "&" + 
												"type=" + Server.UrlEncode(type) + "&" + 
												"openTree=" + Server.UrlEncode(openTree);

				// Any clicked node that is not a Property throws InvalidCastException here, which
				// Page_Load catches.
				Evvilix.Sys.Lib.Xml.Property prop = (Evvilix.Sys.Lib.Xml.Property) clickedObj;

				if (action != null)
				{
					// Only action=save changes data; any other action value falls through to just
					// drawing the form.
					if (action == "save")
					{
						string strValueToChange			= Request["valuetochange"];			// action to perform on the property
						// The posted text is stored through StringValue; a missing valuetochange
						// field yields null, which is assigned as is.
						prop.StringValue = strValueToChange;
						// Saving right after the assignment means the change is stored before the
						// form below is drawn from the same Property object.
						Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);
					}
				}
				
				// Start drawing selected item
				lblPropertiesList.Text = "</FORM>";
				// The form posts back to the same path with load, type and openTree URL-encoded in
				// the query string, so the tree keeps its selection and expansion after saving;
				// the whole URL is HTML-encoded for the attribute.
				lblPropertiesList.Text += "<form method=post action='" + Server.HtmlEncode(strPageURL) + "'>";
				// This hidden field makes every submit of this form arrive as action=save, so the
				// save branch above runs on the next request.
				lblPropertiesList.Text += "<Input type='hidden' name='action' value='save'>";


				lblPropertiesList.Text += "<TABLE BORDER='0' width='100%' height='100%'>";
				lblPropertiesList.Text += "<TR ><TD height='20'>Name:</TD>";
				lblPropertiesList.Text += "<TD>" + prop.Name + "</TD>";
				lblPropertiesList.Text += "<TD rowspan='4' width='5' bgcolor='#dddddd'>&nbsp;</TD>";
				lblPropertiesList.Text += "<TD rowspan='4' width='200'>" + pageURL + "&nbsp;</TD>";
				lblPropertiesList.Text += "</TR>";
				lblPropertiesList.Text += "<TR ><TD height='20'>DataType:</TD>";
				lblPropertiesList.Text += "<TD>" + prop.DataType + "</TD></TR>";
				
				lblPropertiesList.Text += "<TR><TD height='20'>Value:</TD>";
				lblPropertiesList.Text += "<TD height='20' >";
				// Convert.ToString turns a null value into an empty string, and the result is
				// HTML-encoded before going into the value attribute.
				lblPropertiesList.Text += "<input type='text' name='valuetochange' value='" + Server.HtmlEncode(Convert.ToString(prop.Value)) + "' style='width:150;height:50'>";
				lblPropertiesList.Text += "</TD></TR>";

				lblPropertiesList.Text += "<TR><TD colspan='3'>&nbsp;</TD></TR>";

				lblPropertiesList.Text += "<TR><TD colspan='4' align='right' height='33'>";
				lblPropertiesList.Text += "<input type='submit' value=' Save ' style='width:84;height:33'>";
				// Cancel is a reset button: it restores the field to the value drawn with the form
				// and sends nothing to the server.
				lblPropertiesList.Text += "<input type='reset' value=' Cancel ' style='width:84;height:33'>";
				lblPropertiesList.Text += "</TD></TR>";
				lblPropertiesList.Text += "</TABLE></FORM>";
				
			}
			
			#endregion
		}
		#endregion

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
