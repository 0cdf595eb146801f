/*
 * Master page for the terminal pages. It turns off caching of every response, with an expiry at
 * DateTime.MinValue, no-cache and no reliance on expiry, so each visit is served fresh. It also
 * sets AdminMode on the current TerminalContext for every page that uses it.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Galbemex.Payment.Terminal
{
	public class Sitemaster : System.Web.UI.MasterPage
	{
		protected HtmlForm aspnetForm;
		protected ScriptManager AjaxScriptManager;
		protected LoginName LoginName1;
		protected HyperLink home;
		protected HyperLink followupParent;
		protected HyperLink followupConfiguration;
		protected HyperLink followupTest;
		protected HyperLink terminalParent;
		protected HyperLink HyperLink1;
		protected HyperLink HyperLink2;
		protected ContentPlaceHolder MainPlaceHolder;

		protected void Page_Load(object sender, EventArgs e)
		{
			Response.Cache.SetExpires(DateTime.MinValue);
			Response.Cache.SetCacheability(HttpCacheability.NoCache);
			Response.Cache.SetValidUntilExpires(false);

			TerminalContext.Current.AdminMode = true;
		}
	}
}
