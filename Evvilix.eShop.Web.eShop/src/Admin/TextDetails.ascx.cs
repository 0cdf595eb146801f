/*
 * Shows the details of the object clicked in the admin tree. The page first checks the logged-on
 * user and the input parameters. It then loads a TreeControl, asks it for the clicked object,
 * casts that object to Text and writes the HTML built from it into lblData. The return URL carries
 * the load, type and openTree parameters.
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
using Evvilix.eShop.Web.Admin.HtmlBuilder;


namespace Evvilix.eShop.Web.Admin
{
	public class TextDetails : System.Web.UI.UserControl
	{

		#region Control declarations
		protected System.Web.UI.WebControls.Label lblData;
		#endregion


		protected void Page_Load(object sender, System.EventArgs e)
		{
			BuildHtmlElement.ValidateLoggedOnUser();
			BuildHtmlElement.ValidateInputParamters();

			TreeControl tc = (TreeControl)LoadControl("TreeControl.ascx");
			string openTree = Request["openTree"];
			if(openTree != null)
			{
				try
				{
					// The tree is opened only when openTree fails to parse as a long, because it
					// is non-numeric or overflows; a numeric value skips the opening.
					long.Parse(openTree);
				}
				catch
				{
					tc.ResponseWrite = false;
					tc._OpenTree();
				}
			}
			object o = tc.GetClickedObject();

			if(o != null)
			{
				// This throws InvalidCastException if the clicked object is not a Text.
				Text tx = (Text) o;

				string load = Request["load"];
				string type = Request["type"];
				// Each value is URL-encoded, so a missing parameter becomes empty, as in
				// "&openTree=".
				string sUrl = Request.Path + "?load=" + HttpUtility.UrlEncode(load) + "&type=" + HttpUtility.UrlEncode(type) + "&openTree=" + HttpUtility.UrlEncode(openTree);
				
				lblData.Text = BuildHtmlElement.BuildTextDetailsHtml(tx, sUrl);
			}
			else
			{
				lblData.Text = "No object to display!!";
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
