/*
 * Handles the OCI entry request. It discards any existing Main session object and creates a new
 * one with a chosen culture. It stores the caller's HOOK_URL in session, which the other punch-out
 * pages require, then logs the user on from the request's credentials. A successful logon marks
 * the session as punch-out and redirects to the shop; any other outcome redirects to the login
 * profile page.
 */
using System;
using System.Web;
using System.Web.UI;
using Evvilix.eShop.Web.Base;
using static Evvilix.eShop.Web.Base.Domain;
using Evvilix.eShop.Web.eShop.Pages;
using Evvilix.Sys.Lib.Cryptography;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Utils;

namespace Plugin.OciPunchOut;

public class login_oci : BasePage
{
    protected void Page_Load(object sender, EventArgs e)
    {
        string cultureBeforeOciLogin = string.Empty;

        // With no Main object, the culture comes from the cookie or host, falling back to the site
        // default.
        if (MainClass == null)
        {
            // The user is not currently logged in, use the culture setting from cookie
            cultureBeforeOciLogin = Utility.GetCultureFromCookieOrHost(Request) ?? Domain.Site.DefaultCulture;
            Logging.Assert(true, "The user is not logger on, cookie / host culture: " + cultureBeforeOciLogin);
        }
        else
        {
            try
            {
                // If the user is logged in a culture setting will be maintained on the Main object or Library object
                if (MainClass != null
                    && MainClass.Library != null
                    && !string.IsNullOrEmpty(MainClass.Library.CurrentCulture))
                {
                    cultureBeforeOciLogin = MainClass.Library.CurrentCulture;
                }
                else if (Domain.Site != null
                         && !string.IsNullOrEmpty(Domain.Site.DefaultCulture))
                {
                    cultureBeforeOciLogin = Domain.Site.DefaultCulture;
                }
            }
            catch (Exception)
            {
                // Any exception while reading the culture falls back to the site default.
                cultureBeforeOciLogin = Domain.Site.DefaultCulture;
            }

            // The previous Main object is disposed before being replaced, so no state from an
            // earlier session carries over.
            Utilities.DisposeObject(MainClass);
        }

        // Prepare a new Main object
        MainClass = Main.Create();
        MainClass.SetRequestAttributes();

        // If culture is specified in calling URL, use it
        string cultureInQueryString = Context.Request["ID"];
        // An "ID" request value overrides the culture worked out above.
        if (cultureInQueryString != null)
        {
            MainClass.SetCulture(cultureInQueryString);
        }
        else
        {
            MainClass.SetCulture(cultureBeforeOciLogin);
        }

        // Both the "Username"/"Password" and the "userid"/"pwd" parameter names are accepted, the
        // first found winning, and each is URL-decoded.
        var username = HttpUtility.UrlDecode(Request["Username"] ?? Request["userid"] ?? string.Empty);
        var pwd = HttpUtility.UrlDecode(Request["Password"] ?? Request["pwd"] ?? string.Empty);
        var callback = Request["HOOK_URL"] ?? string.Empty;

        // The response is marked not cacheable and already expired, so credentials in the request
        // never yield a cached page.
        Response.Cache.SetCacheability(HttpCacheability.NoCache);
        Response.Cache.SetExpires(DateTime.Now);
        if (!string.IsNullOrEmpty(callback))
        {
            Logging.LogInfo("OCI: PunchOut URL: {0}", callback);
            var decodedUrl = HttpUtility.UrlDecode(callback);
            if (decodedUrl != null)
            {
                // This session value is what gates every other punch-out page and control.
                Session["HOOK_URL"] = decodedUrl;
            }
        }
        else
        {
            Logging.LogError(Severity.Severe, "OCI: PunchOut URL is empty");
        }

        if (!string.IsNullOrEmpty(username))
        {
            Logging.LogInfo("OCI: Redirecting user with username {0}", username);
            // The hash input is the lower-cased username followed by the password, so "Anna" and
            // "Secret" hash "annaSecret".
            string encodedPwd = Crypto.GetShaHash(username.ToLowerInvariant() + pwd);
            if (MainClass.LogonUser(username, encodedPwd, false) == ErrorCodes.NoError)
            {
                // The session is flagged as punch-out and the library treats the user as a guest.
                MainClass.SetAttribute("session", "isPunchOut", "T");
                MainClass.Library.IsGuest = true;
                Response.Redirect(Domain.GetApplicationPath("main.aspx"));
                return;
            }
        }

        // Reached both when the username is empty and when logon fails.
        Logging.LogError(Severity.Severe, "OCI: Username or password empty ({0})", Request.Path);
        Response.Redirect(Domain.GetApplicationPath("main.aspx?page=loginprofile"));
        return;
    }
}
