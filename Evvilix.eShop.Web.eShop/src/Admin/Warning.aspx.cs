using System;
using System.Text;
using Evvilix.eShop.Web.Base;

namespace Evvilix.eShop.Web.Admin
{
	/// <summary>
	/// Page that warns about uncommitted configuration changes before sending the user on to the
	/// admin start page.
	/// </summary>
	public class Warning : System.Web.UI.Page
	{
		protected void Page_Load(object sender, System.EventArgs e)
		{
			//
			// Cache Policy set to stop reload of main page when
			// going back and forward in history.
			//
			Response.Cache.SetExpires(new DateTime(0));
			Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);
			Response.Cache.SetValidUntilExpires(false);

			// Runs before anything is built, so nothing is written for a user who fails the check.
			BuildHtmlElement.ValidateLoggedOnUser();

			StringBuilder sb = new StringBuilder();

			bool configOpened;
			Main.GetAdminLogonInfo(out configOpened);

			// With pending changes the alert is shown by script and the script does the redirect;
			// otherwise the server redirects at once and the literal is never rendered.
			if (configOpened)
			{
				sb.Append("<script>\n");
				sb.Append("alert('An administrator has previously made configuration changes that has not yet been committed. If you commit any changes now the previous configuration changes will also be committed.');\n");
				string locLink = Evvilix.eShop.Web.Base.Domain.GetApplicationPath("/admin/admin.aspx");
				sb.Append(" document.location='" + locLink + "';");
				sb.Append("</script>\n");
				// Fallback link for browsers that do not run the script.
				sb.Append("Redirecting.. please wait.<br /><br />If not redirected, <a href='admin/admin.aspx'>click here</a>");
			}
			else
				Response.Redirect("admin.aspx");

			this.litData.Text = sb.ToString();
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

		protected System.Web.UI.WebControls.Literal litData;
	}
}
