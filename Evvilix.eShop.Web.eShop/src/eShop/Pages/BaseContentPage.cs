/*
 * Prepares every content page before its controls exist. OnPreInit gets an authenticated Main,
 * applies request attributes, forces HTTPS when the page configuration or the site asks for it,
 * resets data filters and selects the theme's site.master. VerifyAuthentication starts from one of
 * three cases: there is no Main yet, which means guest access or a redirect to login; the Main is
 * flagged as a new session, so credentials and transferable attributes move into a fresh Main; or
 * an existing Main is used as it is. It then logs on if there is no eShop session, and may
 * redirect after logon. Response.Redirect without an endResponse argument ends the request, so
 * code after it does not run.
 */
using System;
using System.Web;
using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Sys.Lib.Utils;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Web.Base;
using System.IO;
using Evvilix.eShop.Web.Base.Extensions;
using Evvilix.Sys.Lib.Log;
using ConfigurationPage = Evvilix.eShop.Lib.Configuration.Page;

namespace Evvilix.eShop.Web.eShop.Pages;

public class BaseContentPage : BasePage
{
    protected override void OnPreInit(EventArgs e)
    {
        // Called first so BasePage has set CurrentPageName before the page configuration lookup
        // below uses it.
        base.OnPreInit(e);

        MainClass = VerifyAuthentication();

        MainClass.SetRequestAttributes();

        // If page is null, SwitchSecurityContext gets null and only the site-wide HTTPS setting
        // decides.
        var page = (ConfigurationPage)((SmartCollection)Domain.Site.Pages)[CurrentPageName];

        SwitchSecurityContext(page?.UseHttps);

        MainClass.InvalidateDataFilters();

        // ASP.NET only accepts a MasterPageFile change up to PreInit, which is why it is set here.
        MasterPageFile = "~/" + Domain.ThemeFolderPath + "site.master";
    }

    /// <summary>
    /// Verify that the user has been authenticated.
    /// </summary>
    /// <returns>Returns the main class, or null if the request has been redirected.</returns>
    protected Main VerifyAuthentication()
    {
        bool hasGuestAccess = false,
            transferSession = false;
        string userId = null,
            password = null,
            renewToken = null;
        bool isChainCustomer = false;

        if (MainClass == null)
        {
            string currentCulture = Utility.GetCultureFromCookieOrHost(new HttpRequestWrapper(Request));
            // Only a request without a userid parameter and with a loaded configuration can start
            // a guest Main. Login modes 1 and 2 allow this; every other mode, and any request that
            // carries userid, is sent to the login page.
            if (String.IsNullOrEmpty(Context.Request["userid"]) && (Domain.Configuration != null))
            {
                switch (Domain.Configuration.GeneralConfiguration.LoginMode)
                {
                    case 1:
                    case 2:
                        {
                            MainClass = Main.Create();
                            MainClass.Library.CurrentCulture = currentCulture;
                            hasGuestAccess = true;
                            break;
                        }
                    default:
                        {
                            Response.Redirect(Domain.GetApplicationPath("login.aspx"));
                            return null;
                        }
                }
            }
            else
            {
                Response.Redirect(Domain.GetApplicationPath("login.aspx"));
                return null;
            }
        }
        else if (MainClass.GetAttribute<bool>("session", "newsession"))
        {
            // Transfer environment, but only for this session. It is then cleared.
            transferSession = true;

            // Transfer login credentials.
            userId = MainClass.GetAttribute<string>("session", "userid");
            password = MainClass.GetAttribute<string>("session", "pwd");
            isChainCustomer = MainClass.GetAttribute<bool>("session", "ischaincustomer");
            // The old token is reapplied to the replacement Main so the session keeps the same
            // security token.
            renewToken = MainClass.SecurityToken;

            // Recreate the main class in case the eShop client object has been invalidated.
            var transferableAttributes = MainClass.Library.TransferableAttributes;
            var culture = MainClass.Library.CurrentCulture;
            // The old Main is disposed only after its attributes and culture have been read into
            // locals.
            Utilities.DisposeObject(MainClass);
            MainClass = Main.Create();
            MainClass.Library.TransferableAttributes = transferableAttributes;
            MainClass.Library.CurrentCulture = culture;
            MainClass.SetSecurityToken(renewToken);
        }

        try
        {
            // Verify guest user is valid - even when logged in.
            if (Domain.Configuration.GeneralConfiguration.LoginMode == 1)
            {
                // In login mode 1, a guest request first asks the server whether the guest web
                // user is enabled, waiting at most 5000 ms. No reply sends the visitor to login. A
                // server error sets LoginMode to 0, which the switch above treats as a mode
                // without guest access, and then redirects.
                if (!String.IsNullOrEmpty(Request["guest"]))
                {
                    var requestBody = new MessageBody();
                    requestBody["WebUserNo"] = Domain.eShopClient.GuestWebUser;
                    IMessage message = ((FusionClient)Domain.eShopClient).SendRequestMessage(requestBody, "eShop.WebUser", "IsUserEnabled", 5000); // Wait max 5 seconds.

                    if (message == null || message.Head == null)
                    {
                        Logging.Log(LogContent.eShopAndFusion, "No response from server. Redirecting to login page...");
                        Response.Redirect("login.aspx");
                    }
                    else if (message.Head.ErrorCode != 0)
                    {
                        // Most likely a malfunction on the guest web user in Fusion eShop.
                        Logging.Log(LogContent.eShopAndFusion, $"Server error {message.Head.ErrorCode}: {message.Head.ErrorMessage}");
                        Logging.Log(LogContent.eShopAndFusion, "Setting LoginMode to 0 (B2B). Redirecting to login page...");
                        Domain.Configuration.GeneralConfiguration.LoginMode = 0;
                        Response.Redirect(Domain.GetApplicationPath("login.aspx"));
                    }
                }
            }

            // Logon happens only when there is no eShop session. Guest logon is used when guest
            // access was granted above or the request asks for it. Otherwise the transferred
            // credentials are used, falling back to the userid and pwd request values.
            if (MainClass.Library.eShopSession == null)
            {
                ErrorCodes logonResult;
                if (hasGuestAccess || !String.IsNullOrEmpty(Request["guest"]))
                {
                    logonResult = MainClass.LogonGuest();
                }
                else
                {
                    if (String.IsNullOrEmpty(userId))
                    {
                        userId = Request["userid"];
                        password = Request["pwd"];
                    }
                    logonResult = MainClass.LogonUser(userId, password, isChainCustomer);
                }

                // Any result other than the default ErrorCodes value counts as failure.
                if (logonResult != default(ErrorCodes))
                {
                    Response.Redirect(Domain.GetApplicationPath("logout.aspx?method=loginfailed"));
                    return null;
                }

                MainClass.SetCulture(MainClass.Library.CurrentCulture);

                // After a fresh logon, redirects are checked in this order. Administrators always
                // go to the admin area: the warning page when skipWarning is true, otherwise
                // admin.aspx. Next, a return parameter is passed on URL-encoded to main.aspx.
                // Last, a TransferToUrlAfterAuthentication attribute causes a server transfer,
                // with returnTarget reused as the out variable.
                string returnTarget = Context.Request["return"];
                if (MainClass.Library.eShopSession.User.IsMemberOfGroup("Administrators"))
                {
                    bool skipWarning;
                    Main.GetAdminLogonInfo(out skipWarning);
                    Response.Redirect(Domain.GetApplicationPath(skipWarning ? "admin/warning.aspx" : @"admin/admin.aspx"));
                    return null;
                }
                else if (returnTarget != null)
                {
                    Response.Redirect(Domain.GetApplicationPath("main.aspx?return=") + HttpUtility.UrlEncode(returnTarget));
                    return null;
                }
                else if (MainClass.Library.TransferableAttributes.TryGetValue("TransferToUrlAfterAuthentication", out returnTarget))
                {
                    // Redirect to a url.
                    Server.Transfer(returnTarget);
                    return null;
                }
            }

            // Catches a logon that reported success but still left no eShop session.
            if (MainClass.Library.eShopSession == null)
            {
                Response.Redirect(Domain.GetApplicationPath("logout.aspx"));
                return null;
            }
        }
        finally
        {
            // Finally also runs when a redirect or transfer ends the request, so transferred
            // attributes are always cleared once a session was transferred.
            if (transferSession)
            {
                // All transfered settings are cleared.
                MainClass.Library.TransferableAttributes.Clear();
            }
        }

        return MainClass;
    }
}
