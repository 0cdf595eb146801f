/*
 * Lists every property of the PropertyCollection selected in the admin tree as a Name, DataType
 * and Value table, and lets one row at a time be edited inline. Each name links back to the same
 * page with action=edit and field set to that name. The matching row then renders a small form
 * whose text box is named prop_ plus the property name and which posts action=save. On save, each
 * row looks up its own prop_ field and writes only those present, persisting the configuration.
 * One pass of the loop therefore both applies changes and redraws the table.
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
	/// Follows the same single-label output and Page_Load flow as PropertiesDetails, but expects a
	/// whole collection rather than one property.
	/// </summary>
	public class Property : UserControl
	{
		#region Properties
		protected System.Web.UI.WebControls.Label lblPropertiesList;
		#endregion

		#region Events
		/// <summary>
		/// Event that contains some validation on the current users profile
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// These checks run before the try, so their exceptions are not caught into the label.
			BuildHtmlElement.ValidateLoggedOnUser();			// The current user must meet specific conditions

			// Some input parameters must be not null!
			BuildHtmlElement.ValidateInputParamters();

			// Logic for this grid
			try
			{
				BuildProperties();
			}
			catch(Exception ex)
			{
				// A wrong node type surfaces here as an InvalidCastException message, because the
				// clicked object is cast to PropertyCollection without a check.
				lblPropertiesList.Text = "Cant load data, this occured: " + ex.Message;
			}
		}
		#endregion
		#region Methods
		/// <summary>
		/// This method will build a list of the available objects of the selected item from the treeview.
		/// </summary>
		
		protected void BuildProperties()
		{
			#region Get the selected tree item
			TreeControl control = (TreeControl)LoadControl("TreeControl.ascx");
			object clickedObj = control.GetClickedObject();
			#endregion

			



			#region Handle object
			// With no clicked node the label is left untouched.
			if (clickedObj != null)
			{
				// Access the tree object itsself									
				Evvilix.Sys.Lib.Xml.PropertyCollection Properties = (Evvilix.Sys.Lib.Xml.PropertyCollection) clickedObj;

				// Start drawing the object
				lblPropertiesList.Text = "</FORM><TABLE BORDER='0'>";
				// Table Headers ------------------------
				lblPropertiesList.Text += "<TR BGCOLOR='#DDDDDD'><TD><B>Name</B></TD>";
				lblPropertiesList.Text += "<TD height='20'><B>DataType</B></TD>";
				lblPropertiesList.Text += "<TD><B>Value</B></TD></TR>";

				string load		= Request["load"];
				string type		= Request["type"];
				string openTree	= Request["openTree"];
				
				
				string action			= Request["action"];				// EditSubItem subitem indicator
				// Name of the page
				string strPageURL		= Request.Path + "?" + 
					"load=" + Server.UrlEncode(load) + "&" + 
					"type=" + Server.UrlEncode(type) + "&" + 
					"openTree=" + Server.UrlEncode(openTree);

				// Names the single property to edit; it is matched against prop.Name by exact,
				// case-sensitive string equality.
				string strSubpropertyname    = Request["field"];
				
				// Iterate over the items
				foreach (Evvilix.Sys.Lib.Xml.Property prop in Properties)
				{
					// The edit link is the base URL plus action=edit and the URL-encoded property
					// name, and the full href is HTML-encoded; for a property Tax it ends in
					// &action=edit&field=Tax.
					lblPropertiesList.Text += "<TR><TD height='20'><A HREF='" + Server.HtmlEncode(strPageURL + "&action=edit&field=" + Server.UrlEncode(prop.Name))  + "'>";
					lblPropertiesList.Text += prop.Name + "</A></TD>";
					lblPropertiesList.Text += "<TD>" + prop.DataType + "</TD>";
					lblPropertiesList.Text += "<TD>";

					// A missing action means every value is simply displayed.
					if (action != null)
					{
						// Only the row whose name equals field becomes editable; every other row
						// under action=edit falls to the plain display branch.
						if ((action == "edit")
							&& (strSubpropertyname != null)
							&& (strSubpropertyname == prop.Name))
						{
							lblPropertiesList.Text += "<form method=post action='" + Server.HtmlEncode(strPageURL) + "'>";
							lblPropertiesList.Text += "<input type='hidden' name='action' value='save'>";
							// The prop_ prefix is what the save branch reads back: a property
							// named Tax posts its value as prop_Tax.
							lblPropertiesList.Text += "<input type='text' name='prop_" + prop.Name + "' value='" + Server.HtmlEncode(Convert.ToString(prop.Value)) + "' style='width:150;height:50'><BR><input type='submit' value=' Save '></form>";
						}
						else if (action == "save")
						{
							// Under save, each property checks for its own posted field, so
							// normally only the one edited row matches and rows without a value
							// stay unchanged.
							string id = "prop_" + prop.Name;
							string strValue			= Request[id];						// value to alter
							if (strValue != null)
							{
								prop.StringValue = strValue;
								// The configuration is saved once per changed property, inside the
								// loop, before that row's new value is printed.
								Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);
							}
							lblPropertiesList.Text += Server.HtmlEncode(Convert.ToString(prop.Value));
						} else {
							lblPropertiesList.Text += Server.HtmlEncode(Convert.ToString(prop.Value));
						}
					} else {
						lblPropertiesList.Text += Server.HtmlEncode(Convert.ToString(prop.Value));
					}
					lblPropertiesList.Text += "</TD></TR>";
				}
				lblPropertiesList.Text += "</TABLE>";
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
