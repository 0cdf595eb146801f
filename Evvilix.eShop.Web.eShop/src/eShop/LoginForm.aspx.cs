/*
 * Login page that discards any existing Main instance and creates a fresh one carrying the earlier
 * culture. It switches the security context as the login page requires, then writes the login
 * script's output straight to the response. The culture comes from the old session's library, the
 * site default, or a cookie/host lookup when no one was logged in. An ID query value overrides it.
 */
using System;

using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Utils;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.eShop.Pages;

namespace Evvilix.eShop.Web.eShop
{
	public class LoginForm : BasePage
	{
		protected void Page_Load(object sender, EventArgs e)
		{
			string currentCulture = String.Empty;
			// With no session, the culture comes from the cookie or host and falls back to the
			// site default.
			if(MainClass == null)
			{
				// Get the culture name from cookie (if any)
				string culture = Utility.GetCultureFromCookieOrHost(Request);
				if(culture == null) culture = Domain.Site?.DefaultCulture;
				currentCulture = culture;
				Logging.Assert(true, "The user is not logger on, cookie / host culture: "+currentCulture);
			}
			else
			{
				// Any failure while reading the old session's culture falls back to the site
				// default.
				try
				{
					if(MainClass != null && MainClass.Library != null && !String.IsNullOrEmpty(MainClass.Library.CurrentCulture))
						currentCulture = MainClass.Library.CurrentCulture;
					else if (Domain.Site != null && !string.IsNullOrEmpty(Domain.Site.DefaultCulture))
						currentCulture = Domain.Site.DefaultCulture;
				}
				catch(Exception)
				{
					currentCulture = Domain.Site.DefaultCulture;
				}

				// The old instance is disposed before a new one replaces it below.
				Utilities.DisposeObject(MainClass);
			}
			
			MainClass = Main.Create();
			MainClass.SetRequestAttributes();

			// SwitchSecurityContext receives null when no login page is configured.
			Page p = (Page) Domain.Site.Pages["login"];
			SwitchSecurityContext(p?.UseHttps);

			string culture_id = Context.Request["ID"];
			if(culture_id != null)
				MainClass.SetCulture(culture_id);
			else
				MainClass.SetCulture(currentCulture);

			// Passes the configured login mode to the login script as a session attribute.
			MainClass.SetAttribute("session", "loginmode", Domain.Configuration.GeneralConfiguration.LoginMode.ToString());

			// Generating the response, write the response directly in the output and complete the request
			String response = MainClass.ProcessScript("login");
			// On empty output a critical error is logged and nothing is written.
			if(String.IsNullOrEmpty(response))
			{
				Logging.LogError(Severity.Critical, "Cannot generate a response. For more information check the log file");
				return;
			}

			Response.Write(response);
		}

		#region Web Form Designer generated code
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
