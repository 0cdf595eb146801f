/*
 * MVC authorization filter that admits a request only when the current eShop session's user
 * belongs to at least one of the attribute's roles. If no session exists yet, VerifyAuthentication
 * tries to build one from the login mode and request values, or redirects to login, logout or
 * admin pages. A session flagged as new is rebuilt with its saved credentials and logged on again.
 * A denied request gets a 403 for AJAX calls or when DisableRedirect is set; otherwise it is
 * redirected to the ZAdmin login action with the original URL.
 */
using System;
using System.Linq;
using System.Web.Mvc;

using Evvilix.eShop.Web.Base;
using Evvilix.Sys.Lib.Messaging;

namespace Evvilix.eShop.Web.eShop.Areas.ZAdmin.Controllers
{
    /// <summary>
    /// Inspired by:
    ///     - Official AuthorizeAttribute - https://github.com/aspnet/Mvc/blob/dev/src/Microsoft.AspNetCore.Mvc.Core/AuthorizeAttribute.cs
    ///     - Original MVC implementation - http://aspnetwebstack.codeplex.com/SourceControl/latest#src/System.Web.Mvc/AuthorizeAttribute.cs
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class EvvilixAuthorizeAttribute : FilterAttribute, IAuthorizationFilter
    {
        /// <summary>
        /// Group names checked with IsMemberOfGroup; membership in any one is enough, and an empty
        /// list denies every request.
        /// </summary>
        private readonly string[] roles;
        public bool DisableRedirect { get; set; }

        public EvvilixAuthorizeAttribute(params string[] roles)
        {
            this.roles = roles;
        }

        public void OnAuthorization(AuthorizationContext filterContext)
        {
            // Its return value is not used; the next check reads Base.Domain.MainClass again.
            if (Base.Domain.MainClass == null)
            {
                VerifyAuthentication(filterContext.HttpContext);
            }

            if (Base.Domain.MainClass == null)
            {
                filterContext.Result = GetAuthDeniedResult(filterContext);
            }

            // The null-conditional chain treats a missing session, library, eShop session or user
            // as not a member, so the result is set to denied again in that case.
            if (!roles.Any(x => Base.Domain.MainClass?.Library?.eShopSession?.User?.IsMemberOfGroup(x) == true))
            {
                filterContext.Result = GetAuthDeniedResult(filterContext);
            }
        }

        ActionResult GetAuthDeniedResult(AuthorizationContext context)
        {
            // These requests get a plain 403 status instead of a redirect.
            if (DisableRedirect || context.RequestContext.HttpContext.Request.IsAjaxRequest())
            {
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.Forbidden);
            }

            // The denied request's raw URL is passed as the redirect route value.
            return new RedirectToRouteResult(new System.Web.Routing.RouteValueDictionary(new
            {
                controller = "Account",
                action = "Login",
                area = "ZAdmin",
                redirect = context.HttpContext.Request.RawUrl
            }));
        }

        /// <summary>
        /// Verify that the user has been authenticated by the WebShop.
        /// </summary>
        /// <returns></returns>
        protected Main VerifyAuthentication(System.Web.HttpContextBase Context)
        {

            // createNewSession marks a session made here for guest logon. freeNewSession marks a
            // rebuilt session, whose transferable attributes are cleared in the finally block.
            var createNewSession = false;
            var freeNewSession = false;
            string userId = null;
            string pwd = null;
            var isChainCustomer = false;

            var Request = Context.Request;
            var Response = Context.Response;

            var session = Base.Domain.MainClass;
            if (session == null)
            {
                var culture = Evvilix.eShop.Web.Base.Utility.GetCultureFromCookieOrHost(Request);
                // Without a userid in the request, login modes 1 and 2 create a session in the
                // cookie or host culture, which logs on as guest below. Any other mode goes to
                // login.aspx, while a request with a userid, or no configuration, goes to
                // logout.aspx.
                if (string.IsNullOrEmpty(Context.Request["userid"]) && Base.Domain.Configuration != null)
                {
                    switch (Base.Domain.Configuration.GeneralConfiguration.LoginMode)
                    {
                        case 1:
                        case 2:
                            session = Main.Create();
                            session.Library.CurrentCulture = culture;
                            createNewSession = true;
                            break;

                        default:
                            Response.Redirect(Evvilix.eShop.Web.Base.Domain.GetApplicationPath("login.aspx"));
                            return null;
                    }
                }
                else
                {
                    Response.Redirect(Evvilix.eShop.Web.Base.Domain.GetApplicationPath("logout.aspx"));
                    return null;
                }
            }
            else if (session.GetAttribute("session", "newsession", false))
            {
                freeNewSession = true;
                userId = session.GetAttribute<string>("session", "userid", (string)null);
                pwd = session.GetAttribute<string>("session", "pwd", (string)null);
                isChainCustomer = session.GetAttribute<bool>("session", "ischaincustomer", false);
                var securityToken = session.SecurityToken;
                var transferableAttributes = session.Library.TransferableAttributes;
                var culture = session.Library.CurrentCulture;
                Evvilix.Sys.Lib.Utils.Utilities.DisposeObject(session);
                session = Main.Create();
                session.Library.TransferableAttributes = transferableAttributes;
                session.Library.CurrentCulture = culture;
                session.SetSecurityToken(securityToken);
            }

            ErrorCodes errorCode;
            try
            {
                // In mode 1 with a guest parameter, the server is asked whether the guest web user
                // is enabled. No reply redirects to login.aspx, and a server error also switches
                // the configuration to mode 0 first.
                if (Base.Domain.Configuration.GeneralConfiguration.LoginMode == 1 && !string.IsNullOrEmpty(Request["guest"]))
                {
                    var msg = new MessageBody();
                    msg["WebUserNo"] = Base.Domain.eShopClient.GuestWebUser;
                    var response = Base.Domain.eShopClient.SendRequestMessage(msg, "eShop.WebUser", "IsUserEnabled", 5000);
                    if (response == null || response.Head == null)
                    {
                        Evvilix.Sys.Lib.Log.Logging.Log(Evvilix.Sys.Lib.Log.LogContent.ShowOnConsole, "No response from server. Redirecting to login page...");
                        Response.Redirect("login.aspx");
                    }
                    else if (response.Head.ErrorCode != 0)
                    {
                        Evvilix.Sys.Lib.Log.Logging.Log(Evvilix.Sys.Lib.Log.LogContent.ShowOnConsole, "Server error " + response.Head.ErrorCode + ": " + response.Head.ErrorMessage);
                        Evvilix.Sys.Lib.Log.Logging.Log(Evvilix.Sys.Lib.Log.LogContent.ShowOnConsole, "Setting LoginMode to 0 (B2B). Redirecting to login page...");
                        Base.Domain.Configuration.GeneralConfiguration.LoginMode = 0;
                        Response.Redirect("login.aspx");
                    }
                }

                if (session.Library.eShopSession == null)
                {
                    // Sessions created above, or requests asking for guest, log on as guest.
                    // Otherwise the credentials saved from the replaced session are used, falling
                    // back to userid and pwd from the request.
                    if (createNewSession || !string.IsNullOrEmpty(Request["guest"]))
                    {
                        errorCode = session.LogonGuest();
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(userId))
                        {
                            userId = Request["userid"];
                            pwd = Request["pwd"];
                        }

                        errorCode = session.LogonUser(userId, pwd, isChainCustomer);
                    }
                    if (errorCode != ErrorCodes.Success)
                    {
                        Response.Redirect(Base.Domain.GetApplicationPath("logout.aspx?method=loginfailed"));
                        return null;
                    }

                    session.SetCulture(session.Library.CurrentCulture);

                    // After logon the redirects are tried in order: administrators go to the
                    // warning or admin page, then a return value is forwarded to main.aspx, then
                    // the TransferToUrlAfterAuthentication attribute is used.
                    var actionParameter = System.Web.HttpContext.Current.Request["return"];

                    if (session.Library.eShopSession.User.IsMemberOfGroup("Administrators"))
                    {
                        bool warning;
                        Main.GetAdminLogonInfo(out warning);
                        Response.Redirect(warning ? "admin/warning.aspx" : "admin/admin.aspx");
                        return null;
                    }
                    else if (actionParameter != null)
                    {
                        Response.Redirect(Base.Domain.GetApplicationPath("main.aspx?return=") + actionParameter);
                        return null;
                    }
                    else if (session.Library.TransferableAttributes.TryGetValue("TransferToUrlAfterAuthentication", out actionParameter))
                    {
                        Response.Redirect(actionParameter);
                        return null;
                    }
                }

                // A session that still has no eShop session at this point is sent to logout.aspx.
                if (session.Library.eShopSession == null)
                {
                    Response.Redirect("logout.aspx");
                    return null;
                }
            }
            finally
            {
                // Runs on every exit from the try, redirects included, so a rebuilt session does
                // not keep the transferred attributes.
                if (freeNewSession)
                {
                    session.Library.TransferableAttributes.Clear();
                }
            }

            return session;
        }
    }
}
