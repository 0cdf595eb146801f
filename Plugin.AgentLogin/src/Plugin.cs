/*
 * Registers the login-hash route to the login-hash.aspx page, and finishes an agent login on every
 * page load. A seller web user number left in the ASP.NET session by LoginFunctions is read once
 * and loaded into the session-scoped "seller" data class, and its login ID is written into the
 * customer cookie.
 */
using System.Web.Routing;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.eShop.Web.Base.Plugins.Events;
using Evvilix.eShop.Lib;
using System.Web;
using Evvilix.eShop.Web.eShop.Pages;

namespace Plugin.AgentLogin
{
    public class AgentLoginPlugin : EvvilixPlugin
    {
        public override T GetProperty<T>(string name)
        {
            return base.GetProperty<T>(name);
        }

        public override void RegisterRoutes(RouteCollection routes)
        {
            routes.MapPageRoute("login-hash", "login-hash", MapPath("~/login-hash.aspx"), true);
        }
    }

    public class AgentLoginEventListener : IEventListener<PageLoadEvent>
    {
        public int Priority { get { return 0; } }

        public void Handle(PageLoadEvent evvilixEvent) {
            // An absent value interpolates to an empty string, so TryParse fails and the handler
            // does nothing. Removing the key limits the reload to the first page after login.
            if (int.TryParse($"{HttpContext.Current.Session["SellerWebuserNo"]}", out var webuserNo)) {
                HttpContext.Current.Session.Remove("SellerWebuserNo");
                BaseDataClass seller = Domain.MainClass.GetOrCreateSetDataClass("webuser", "session", "seller");
                seller.bdSetFilterCondition(WebUserFields.WebUserNo, webuserNo);
                seller.bdRequeryFilterCondition();
                seller.bdFetchFirst();
                if (HttpContext.Current.Response.Cookies["Evvilix.eShop.Customer"] != null) {
                    HttpContext.Current.Response.Cookies["Evvilix.eShop.Customer"].Value = seller.bdGetString((long)WebUserFields.LoginID);
                }
            }
        }
    }
}
