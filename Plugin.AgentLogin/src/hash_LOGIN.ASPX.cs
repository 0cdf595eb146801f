/*
 * Page behind the login-hash route. It sets the culture from the ID parameter, then the cookie or
 * host, then the site default. It takes the identifier from cust, falling back to actorno, and
 * passes it to the one LoginFunctions method chosen by which parameter is present, checked in the
 * order hash, x, a, hmac. Exceptions are logged with the calling frame instead of being shown.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web;
using Evvilix.eShop.Web.eShop;
using Evvilix.eShop.Web.eShop.Pages;
using Evvilix.eShop.Web.Base;
using Evvilix.Sys.Lib.Log;
using System.Diagnostics;

namespace Plugin.AgentLogin
{
	public class hash_login : BasePage
	{
		protected void Page_Load(object sender, EventArgs e)
		{
            RenderAsScript = true;
			try {
				MainClass = Domain.MainClass ?? Main.Create();
                MainClass.SetCulture(Context.Request["ID"] ?? Utility.GetCultureFromCookieOrHost(Request) ?? Domain.Site.DefaultCulture);
				
				string customerNo = Request["cust"] ?? Request["actorno"];
				if (String.IsNullOrEmpty(customerNo))
				{
					Domain.Context.Response.Redirect(Domain.GetApplicationPath("logout.aspx?missing-customer-number"));
					return;
				}
				// Login if a hash of the customer number has been provided that matches
				if (!String.IsNullOrEmpty(Request["hash"])) // Login if provided hash matches system generated.
				{
					// The identifier counts as an actor number exactly when cust is empty. The x
					// and hmac branches always use customer lookups and the a branch uses actor
					// lookups, whichever parameter supplied the identifier.
					LoginFunctions.LoginWithHash(MainClass, customerNo, Request["hash"], null, String.IsNullOrEmpty(Request["cust"]));
				}
				else if (!String.IsNullOrEmpty(Request["x"])) {
					LoginFunctions.LoginWithPermanent(MainClass, customerNo, Request["x"], Request["returnurl"]);
				}
				else if (!string.IsNullOrEmpty(Request["a"])) {
					LoginFunctions.LoginWithPermanentActNo(MainClass, customerNo, Request["a"], Request["returnurl"]);
				}
                else if (!string.IsNullOrEmpty(Request["hmac"])) {
                    LoginFunctions.LoginWithHmac(MainClass, customerNo, Request["hmac"], Request["returnurl"]);
                }

			} catch (Exception x) {
				Logging.Log(LogContent.Application, "Login failed.", x, Severity.Error, new StackFrame(1));
			}
		}
	}
}
