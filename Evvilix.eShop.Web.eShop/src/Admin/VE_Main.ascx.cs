/*
 * Renders the admin visual-edit page as raw markup in one label: either a form for choosing user
 * groups, culture and design, or, while visual edit mode is on, a status bar with a Stop link
 * above an iframe of main.aspx. Page_Load branches on Main.VisualEditMode. Starting saves the
 * choices and the current user's groups, design and culture in session, then swaps the chosen
 * values onto Domain.MainClass. Stopping restores the saved values. Both views post back to the
 * same path with an action field, and the two builders call each other so one request can switch
 * views.
 */
using System;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.Sys.Lib.Collection;
using System.Text;
using Evvilix.eShop.Web.Base;
using Evvilix.Sys.Lib.Utils;
using Evvilix.eShop.Web.Admin.HtmlBuilder;

namespace Evvilix.eShop.Web.Admin
{
	public class VE_Main : System.Web.UI.UserControl
	{
		/// <summary>
		/// The culture and design selects post these exact strings as their first option, and
		/// starting maps them to null instead of a named culture or design.
		/// </summary>
		const String ALL_CULTURES = "All cultures";
		const String ALL_DESIGNS = "All designs";

		/// <summary>
		/// Each builder assigns the whole page here at its end, so output from one request never
		/// mixes with another.
		/// </summary>
		protected System.Web.UI.WebControls.Label lblData;

		protected void Page_Load(object sender, EventArgs e)
		{
			try
			{
				_BuildVisualEdit();
			}
			catch (Exception er)
			{
				// Text is only assigned after a builder finishes, so on failure the label holds
				// just this message and no partial markup.
				this.lblData.Text = "Error occured: " + er.Message;
			}
		}

		private void _BuildVisualEdit()
		{
			if (Main.VisualEditMode)
			{
				_DisplayWebInVisualEditMode();
			}
			else
			{
				_DisplayVisualEditParameters();
			}
		}

		private void _DisplayWebInVisualEditMode()
		{
			// Keeping load=VisualEdit in the post target routes the postback to this control
			// again.
			String path = Request.Path + "?load=VisualEdit";
			String action = Request["action"];

			//Get from Session 
			Object oDesign = Session["design"];
			Object oUserGroups = Session["usergroups"];
			Object oCulture = Session["culture"];

			String Design, UserGroups, Culture;

			// All three keys must be present. If any is missing, the parameter form is shown and
			// the VisualEditMode flag is left as it was. A posted design or culture of null would
			// also land here.
			if (oDesign != null && oUserGroups != null && oCulture != null)
			{
				Design = (string)oDesign;
				UserGroups = (string)oUserGroups;
				Culture = (string)oCulture;
			}
			else
			{
				_DisplayVisualEditParameters();
				return;
			}

			// Clears the flag and the session choices, then puts back what start saved. The
			// as-casts give null if the saved keys are missing. The parameter form then runs with
			// action StopVE rather than startVE, so it does not restart.
			if (action == "StopVE")
			{
				Main.VisualEditMode = false;
				Session["usergroups"] = null;
				Session["design"] = null;
				Session["culture"] = null;

				Main m = Domain.MainClass;
				m.Library.eShopSession.User.UserGroups = Session["VE_Old_UserGroups"] as String[];
				m.Library.eShopSession.User.Design = Session["VE_Old_Design"] as String;
				m.Library.CurrentCulture = Session["VE_Old_Culture"] as String;

				_DisplayVisualEditParameters();
				return;
			}

			StringBuilder html = new StringBuilder();

			//We are ending the current form, also when the stop action would not have been executed when user went to a different page.
			html.Append("</form>");
			// This form posts StopVE. The Stop link below submits it through JavaScript.
			html.Append("<form name='form' method='post' action='" + Server.HtmlEncode(path) + "'>");
			html.Append("<input type='hidden' name='action' value='StopVE'>");

			html.Append("<table border='0' width='100%' height='100%'>");
			html.Append("<tr><TD height='20'>");
			// Shows the raw session strings, so a design of "All designs" is displayed by that
			// name even though the user's design was set to null.
			html.Append("<B>Design: </B>" + Server.HtmlEncode(Design) + "<B> | Culture:</B> " + Server.HtmlEncode(Culture) + " <B>| User groups:</B> " + Server.HtmlEncode(UserGroups));
			html.Append("| <a href='JavaScript:document.form.submit();' alt='Stop Visual Editing' title='Stop Visual Editing' class='StopButton'>Stop</A>");
			html.Append("</TD>");
			html.Append("<TD align='right'>");
			html.Append("<img src='..\\Images\\help24.gif' class='PresInfo' onclick='JavaScript:ToggleHelpSidebar(\"");

			//Get Helpurl from Menu that triggered the Visual editing. And if it can't find it, just take the help of the Visual menu item.
			String sHelpURL = "";

			// Walks module Admin_MainPage, then menu AdminMenu, then item VisualEdit. A missing
			// link anywhere leaves sHelpURL empty, and that empty string becomes the
			// ToggleHelpSidebar argument.
			MenuItem mi = null;
			if (Domain.Configuration != null && Domain.Configuration.Modules != null)
			{
				Module md = Domain.Configuration.Modules["Admin_MainPage"] as Module;
				Menu m = null;

				if (md != null)
				{
					m = md.Menus["AdminMenu"] as Menu;
					if (m != null)
					{
						mi = m.GetMenuItem("VisualEdit", null);
					}
				}
			}

			if (mi != null && mi.HelpMenuUrl != null)
			{
				sHelpURL = mi.HelpMenuUrl;
			}

			html.Append(sHelpURL);
			html.Append("\");' title='Click here for help' >");

			html.Append("</TD>");
			html.Append("</TR>");

			html.Append("<TR><TD>");
			html.Append("</TD></TR>");

			html.Append("<TR><TD colspan='2'>");
			html.Append("<iframe width='100%' height='750' align='top' style='vertical-align:top;' frameborder=0 marginheight=0 marginwidth=0 hspace=0 vspace=0 width='100%' height='100%' src='");
			// The iframe loads the application's main.aspx with debuglevel=5 through
			// Domain.GetApplicationPath.
			html.Append(Domain.GetApplicationPath("/main.aspx?debuglevel=5"));
			html.Append("'></iframe>");
			html.Append("</TD></TR>");

			html.Append("</TABLE>");
			html.Append("</FORM>");

			lblData.Text = html.ToString();
		}

		private void _DisplayVisualEditParameters()
		{
			String action = Request["action"];
			String RightValues = Request["usergroups_RightValues"];
			String LeftValues = Request["usergroups_LeftValues"];
			String Design = Request["design"];
			String Culture = Request["culture"];
			String path = Request.Path + "?load=VisualEdit";

			String sMessage = "";
			// Starting needs a non-empty right-hand group list. Otherwise only the message is set
			// and the form is redrawn with the posted selections.
			if (action != null && action == "startVE")
			{
				if (RightValues != null && RightValues.Length > 0)
				{
					Main.VisualEditMode = true;
					Session["usergroups"] = RightValues;
					Session["design"] = Design;
					Session["culture"] = Culture;

					//Save the old design, culture and user groups, in case the administrator only wants to check how the web will be displayed to his end users.
					Main m = Domain.MainClass;
					// These values are saved before anything is overwritten. Reversing the order
					// would store the visual-edit values, and Stop could not restore the
					// originals.
					Session["VE_Old_UserGroups"] = m.Library.eShopSession.User.UserGroups;
					Session["VE_Old_Design"] = m.Library.eShopSession.User.Design;
					Session["VE_Old_Culture"] = m.Library.CurrentCulture;

					// Session keeps the raw posted string for the status bar, while the user gets
					// the array from Utilities.GetArray.
					m.Library.eShopSession.User.UserGroups = Utilities.GetArray(RightValues);
					if (Design == ALL_DESIGNS)
					{
						m.Library.eShopSession.User.Design = null;
					}
					else
					{
						m.Library.eShopSession.User.Design = Design;
					}
					if (Culture == ALL_CULTURES)
					{
						m.Library.CurrentCulture = null;
					}
					else
					{
						m.Library.CurrentCulture = Culture;
					}

					// The session keys were just set, so the check in the visual-edit view passes
					// and it renders in this same request.
					_DisplayWebInVisualEditMode();
					return;
				}
				else
				{
					sMessage = "No user group is selected. Please select one or more user groups before starting Visual Editing.";
				}
			}

			StringBuilder html = new StringBuilder();

			//We are ending the current form, also when the stop action would not have been executed when user went to a different page.
			html.Append("</form>");
			html.Append("<FORM name='form' METHOD='post' ACTION='" + Server.HtmlEncode(path) + "'>");
			html.Append("<INPUT TYPE='hidden' NAME='action' VALUE='startVE'><center>");
			html.Append("<TABLE BORDER='0' align='left' width='100%'>");
			html.Append("<TR>");
			html.Append("<td colspan=\"2\">");
			html.Append("<table border=0 align='left' width='100%'><tr>");
			html.Append("<TD height='50'>");
			html.Append("<span class=\"SCTitle\">Visual editing</span><br />");
			html.Append("Configure the visual editing options, and start the visual edit mode.");
			html.Append("</TD>");
			html.Append("<TD align='right' width='100'>");
			html.Append("<img src='..\\Images\\help24.gif' class='PresInfo' onclick='JavaScript:ToggleHelpSidebar(\"Pages/help/VisualEditing_Front.htm\");' title='Click here for help' >");
			html.Append("</TD>");
			html.Append("</TR>");
			html.Append("</table></td></tr>");

			//UserGroups Fields 
			html.Append("<TR><TD height='20' width='100'>User groups:</TD>");
			html.Append("<TD>");

			// The array is sized from Count, and the index guard keeps the loop from writing past
			// it if enumeration yields more items than Count reported.
			string[] AllUserGroups = new string[Domain.Configuration.UserGroups.Count];
			int i = 0;
			foreach (UserGroup ug in Domain.Configuration.UserGroups)
			{
				if (i < Domain.Configuration.UserGroups.Count)
				{
					AllUserGroups[i] = ug.Name;
					i++;
				}
			}

			string[] selUserGroups = null;
			if (LeftValues != null)
			{
				selUserGroups = LeftValues.Split(';');
			}
			// On a repost, such as a failed start, the posted left and right lists replace the
			// defaults, so the admin's arrangement is kept.
			if (RightValues != null)
			{
				AllUserGroups = RightValues.Split(';');
			}
			html.Append("<style type='text/css'>");
			html.Append(".DualSelectFrame  {height: 50;}");
			html.Append(".DualSelectList {width:125;height:100%;}");
			html.Append("</style>");

			html.Append(DualListBoxControl.BuildDualListBox("usergroups", selUserGroups, AllUserGroups, false, false, true, true ));
			html.Append("</TD>");
			html.Append("</TR>");

			//Culture Field 
			html.Append("<TR>");
			html.Append("<TD height='20' width='100'>Culture:</TD>");
			html.Append("<TD height='20'>");
			html.Append("<select name='culture' style='width:180'>");
			html.Append("<option value='All cultures'>(All cultures)</option>");

			// Preselects the site default culture unless one was posted. A posted "All cultures"
			// matches no enabled culture, so nothing is marked selected and the browser shows the
			// first option, "(All cultures)".
			String currentCulture = Domain.Site.DefaultCulture;
			if (Culture != null && Culture.Length > 0)
			{
				currentCulture = Culture;
			}
					
            // The culture options depend on both Domain.Configuration and Domain.Site. If either
            // is null, only the "All cultures" option is rendered.
            eShopConfiguration configuration = Domain.Configuration;
            if (configuration != null)
            {
                Site _site = Domain.Site;
                if (_site != null)
                {
                    foreach (Culture cc in _site.Cultures)
                    {
                        // Disabled cultures are left out of the list.
                        if (cc.Enabled)
                        {
                            html.Append("<option value='" + cc.Name + "'");
                            if (currentCulture != null && currentCulture == cc.Name)
                            {
                                html.Append(" selected");
                            }
                            html.Append(">" + cc.Name + "</option>");
                        }
                    }
                }
            }

			html.Append("</select></TD>");
			html.Append("</TR>");

			//Design Field 
			html.Append("<TR>");
			html.Append("<TD height='20' width='100'>Design:</TD>");
			html.Append("<TD height='20'><SELECT NAME='design' style='width:180'>");
			html.Append("<option value='All designs'>(All designs)</OPTION>");
            if (configuration != null)
            {
                // Every configured design is listed, with no enabled filter. The posted design, if
                // any, is preselected.
                foreach (Design d in configuration.Designs)
                {
                    html.Append("<option value='" + d.Name + "'");
                    if (Design != null && Design == d.Name)
                    {
                        html.Append(" selected");
                    }

                    html.Append(">" + d.Name + "</option>");
                }
            }
			html.Append("</SELECT></TD>");
			html.Append("</TR>");

			//Submit (Start) Field
			html.Append("<TR>");
			html.Append("<TD height'20'></TD><TD height='20'><a href='JavaScript:document.form.submit();' alt='Start Visual Editing' title='Start Visual Editing' class='StartButton'>Start</A></TD>");
			html.Append("</TR>");

			html.Append("<TR><TD height='60'></TD><TD>");
			// sMessage is only non-empty after a start attempt with no user groups selected.
			html.Append("<P><BR><BR>" + sMessage + "</P>");
			html.Append("</TD></TR>");

			html.Append("</TABLE>");
			html.Append("<center></FORM>");

			lblData.Text = html.ToString();
			
		}

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent runs before base.OnInit. It is empty, so this adds no event wiring;
		/// Page_Load is bound by name.
		/// </summary>
		override protected void OnInit(EventArgs e)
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
