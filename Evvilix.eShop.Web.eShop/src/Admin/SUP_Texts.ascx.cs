/*
 * Renders the admin view of the text collection that the tree control reports as clicked. It lists
 * each text's name, style, link name and default text. On action addnew it shows an inline name
 * form. On action save it adds a Text with the posted name, saves the administrator configuration
 * and has the parent frame reload its menu. The form posts back with load, type and openTree so
 * the tree selection is kept. Exceptions are shown in lblData.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Evvilix.Sys.Lib.Collection;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Admin.HtmlBuilder;

namespace Evvilix.eShop.Web.Admin
{
	public class SUP_Texts : System.Web.UI.UserControl
	{

		#region Controls
		protected System.Web.UI.WebControls.Label lblData;
		#endregion

		/// <summary>
		/// An exception during the build, such as a failed cast of the clicked object, becomes a
		/// message in lblData.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			try
			{
				_BuildTexts();
			}
			catch(Exception ex)
			{
				lblData.Text = "Error occured: " + ex.Message;
			}
		}

		private void _BuildTexts()
		{
			// The tree control is used only to resolve the object selected by the request. It is
			// not placed on the page.
			TreeControl tc = (TreeControl)LoadControl("TreeControl.ascx");
			object o = tc.GetClickedObject();
			
			if(o != null)
			{
				string load = Request["load"];
				string type = Request["type"];
				string openTree = Request["openTree"];
				string action = Request["action"];
				// The post-back URL carries only load, type and openTree, so the current action is
				// not repeated on the next post.
				string sUrl = Request.Path + "?load=" + HttpUtility.UrlEncode(load) + "&type=" + HttpUtility.UrlEncode(type) + "&openTree=" + HttpUtility.UrlEncode(openTree);

				string message = "";
				// The cast throws when the selected tree node is not a TextCollection.
				TextCollection tc1 = (TextCollection)o;

				StringBuilder strBuilder = new StringBuilder();

				// The add form posts its name together with a hidden action=save, which drives the
				// save branch on the next request.
				if(action != null && action == "addnew")
				{
					strBuilder.Append("<TABLE border='0'>");
					strBuilder.Append("<TR><TD>Name:</TD>");
					strBuilder.Append("<TD><input type='text' name='name'></TD>");
					strBuilder.Append("</TR>");
					strBuilder.Append("<TR>");
					strBuilder.Append("<TD colspan='2'>");
					strBuilder.Append("<input type='hidden' name='action' value='save'>");
					strBuilder.Append("<input type='submit' value=' Save '>");
					strBuilder.Append("</TD></TR>");
					strBuilder.Append("</TABLE>");
				}
				else if(action != null && action == "save")
				{
					//get data from url one more time (is there any other way to get the Request.Form["name"]...?)
					string name = Request["name"];
					// A missing name adds nothing. An empty name still creates a Text.
					if(name != null)
					{
						// The new Text joins the collection the tree returned, so it appears in
						// the list rendered below.
						tc1.Add(new Text(name));
						string adress = Domain.GetApplicationPath("/admin/TreeControlAspx.aspx?openTree="+HttpUtility.UrlEncode(openTree));
						// The script reloads the parent menu at the same openTree. The address is
						// JavaScript-string-encoded so it stays inside the quotes.
						strBuilder.Append("<script>parent.navigateMenu('"+HttpUtility.JavaScriptStringEncode(adress)+"');</script>");
						// The addition is persisted here. Without this call it would be lost once
						// the in-memory configuration is discarded.
						Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);
						message = "Data has been saved";
					}
				}

				StringBuilder sbList = new StringBuilder();

				sbList.Append("<FORM method='post' action='"+HttpUtility.HtmlAttributeEncode(sUrl)+"'>");
				sbList.Append(strBuilder.ToString());
				sbList.Append("<TABLE BORDER='0' width='100%' height='100%'>");
				sbList.Append("<TR><TD height='20' colspan='4'><table border='0' width='100%'><TR><TD width='100'><B>Texts</B></td>");
				sbList.Append("<TD>" + message + "</TD>");
				sbList.Append("</TR></table>");
				sbList.Append("</TD></TR>");
				sbList.Append("<TR bgcolor='#dddddd'>");
				sbList.Append("<TD height='20'>");
				sbList.Append("<B>Name</B>");
				sbList.Append("</TD>");
				sbList.Append("<TD>");
				sbList.Append("<B>Style</B>");
				sbList.Append("</TD>");
				sbList.Append("<TD>");
				sbList.Append("<B>Link</B>");
				sbList.Append("</TD>");
				sbList.Append("<TD>");
				sbList.Append("<B>Default text</B>");
				sbList.Append("</TD>");
				sbList.Append("</TR>");

				// Texts are listed in collection order, without sorting.
				foreach(Text t in tc1)
				{
					sbList.Append("<TR>");
					sbList.Append("<TD height='20'>");
					string texturl = Domain.GetApplicationPath("/admin/Details.aspx?load=textdetails&itemguid=") + t.Guid;
					// Convert.ToString turns a null name into an empty string before encoding, so
					// null names render as an empty link.
					sbList.Append("<A HREF='" +texturl + "'>"+HttpUtility.HtmlEncode(Convert.ToString(t.Name)) +"</A>");
					sbList.Append("</TD>");
					sbList.Append("<TD>");
					sbList.Append(HttpUtility.HtmlEncode(Convert.ToString(t.Style)));
					sbList.Append("</TD>");
					sbList.Append("<TD>");
					// A text without a link shows "no link" instead of throwing on Link.Name.
					if(t.Link != null)
					{
						sbList.Append(HttpUtility.HtmlEncode(Convert.ToString(t.Link.Name)));
					}
					else
					{
						sbList.Append("no link");
					}
					sbList.Append("</TD>");
					sbList.Append("<TD>");
					// When TextValues is null, a placeholder is shown instead of the default text.
					if(t.TextValues != null)
					{
						sbList.Append(HttpUtility.HtmlEncode(Convert.ToString(t.TextValues.DefaultText)));
					}
					else
					{
						sbList.Append("no default text");
					}
					sbList.Append("</TD>");
					sbList.Append("</TR>");
				}

				sbList.Append("<TR><TD>&nbsp;</TD><TD>&nbsp;</TD><TD>&nbsp;</TD><TD>&nbsp;</TD></TR>");
				sbList.Append("</table>");
				sbList.Append("</form>");

				lblData.Text += sbList.ToString();
				return;
			}
			
			// This is reached only when the tree reports no clicked object.
			lblData.Text = "No data recieved!!!";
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
