/*
 * Shows one StyleSheet selected in the tree, with its name, file name and a checkbox per style
 * that edits Selectable. On action save, each style's flag is set inside the render loop from
 * whether its checkbox was posted. The configuration is saved once after the loop. Each style name
 * links to this page with openTree pointing at that style.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Evvilix.Sys.Lib.Collection;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Admin.HtmlBuilder;
using Style = Evvilix.eShop.Lib.Configuration.Style;

namespace Evvilix.eShop.Web.Admin
{
	public class StyleSheetDetails : System.Web.UI.UserControl
	{

		#region Control declarations
		protected System.Web.UI.WebControls.Label lblData;
		#endregion


		protected void Page_Load(object sender, System.EventArgs e)
		{
			// These checks run outside the try block, so their exceptions are not caught here.
			BuildHtmlElement.ValidateLoggedOnUser();
			BuildHtmlElement.ValidateInputParamters();
            
			try
			{
				BuildStyleSheetDetails();
			}
			catch (Exception ex)
			{
				lblData.Text = "cannot load object, this occured: " + ex.Message;
			}
		}

		protected void BuildStyleSheetDetails()
		{
			TreeControl tc = (TreeControl)LoadControl("TreeControl.ascx");
			object o = tc.GetClickedObject();
			if(o != null)
			{
				// The cast throws when the selected node is not a StyleSheet, and Page_Load shows
				// the message.
				StyleSheet ss = (StyleSheet)o;
				string message = "";

				string qs = Request.QueryString.ToString();
				qs = Request.Path + "?" + qs;
				string openTree = Request["openTree"];
				string action = Request["action"];

				//check and execute actions
				if(action != null && action == "save")
				{
					// Only the message is set here. The Selectable flags are updated style by
					// style in the loop below.
					message = "The changes are saved.";
				}
				
				lblData.Text = "</form>";

				//get url-query-string and remove old action from it and add new action
				string load = Request["load"];
				string type = Request["type"];
				string sopenTree = Request["openTree"];
				string sUrl = Request.Path + "?load=" + HttpUtility.UrlEncode(load) + "&type=" + HttpUtility.UrlEncode(type) + "&openTree=" + HttpUtility.UrlEncode(sopenTree);

				lblData.Text += "<FORM METHOD='post' ACTION='" + HttpUtility.HtmlAttributeEncode(sUrl) + "'>";
				lblData.Text += "<input type='hidden' name='action' value='save'>";
				lblData.Text += "<TABLE BORDER='0' width='100%' height='100%'>";
				lblData.Text += "<TR><TD height='20' width='100'>Name:</TD>";
				lblData.Text += "<TD><b>" + ss.Name + "</b></TD>";
				lblData.Text += "<TD rowspan='3' width='5' bgcolor='#dddddd'>&nbsp;</TD>";
				lblData.Text += "<TD rowspan='3' width='200' valign='top'>"+ message + "</TD>";
				lblData.Text += "</TR>";
				
				lblData.Text += "<TR><TD height='20'>FileName:</TD>";
				lblData.Text += "<TD>"+ ss.FileName + "<BR></TD></TR>";
				
				
				lblData.Text += "<TR><TD COLSPAN='2' valign='top'><BR><TABLE BORDER='0' Cellpadding='0' Cellspacing='0'>";
				lblData.Text += "  <TR BGCOLOR='#EEEEEE'><TD>&nbsp;<B>StyleName</B>&nbsp;</TD><TD>&nbsp;<B>Selectable</B>&nbsp;</TD></TR>";

				// Checkboxes are named after the style name. An unticked box posts nothing and
				// becomes false. Two styles sharing a name would share one field.
				foreach(Style s in ss.Styles)
				{
					//handle save-job
					if(action != null && action == "save")
					{
						string newvalue = Request[s.Name];
						if(newvalue != null && newvalue == "on")
						{
							s.Selectable = true;
						}
						else
						{
							s.Selectable = false;
						}
					}

					// This replaces the openTree value in the full query string with
					// "sheet:style", then every case-sensitive "Stylesheet" with "Style". For
					// example, type=Stylesheet&openTree=5 for sheet Main and style h1 gives
					// type=Style&openTree=Main:h1. A null or empty openTree makes Replace throw.
					string adress = qs.Replace(openTree, ss.Name  + ":" + s.Name);
					adress = adress.Replace("Stylesheet","Style");
					lblData.Text += "  <TR><TD align='center'><A HREF='"+ HttpUtility.HtmlAttributeEncode(adress) +"'>"+s.Name+"</A></TD>";
					lblData.Text += "    <TD align='center'><INPUT TYPE='checkbox' NAME='"+s.Name+"' ";
					if(s.Selectable)
						lblData.Text +=  "CHECKED='checked'";
					lblData.Text +=  "></TD></TR>";
				}

				//if action = save then save data to "database"
				if(action != null && action == "save")
				{
					Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);
				}

				lblData.Text += "</TABLE></TD></TR>";

				lblData.Text += "<TR><TD colspan='4' align='right' height='33'>";
				lblData.Text += "<input type='submit' value=' Save ' style='width:84;height:33'>";
				lblData.Text += "<input type='reset' value=' Cancel ' style='width:84;height:33'>";
				lblData.Text += "</TD></TR>";

				lblData.Text += "</TABLE>";
				lblData.Text += "</form>";
			}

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
	}
}
