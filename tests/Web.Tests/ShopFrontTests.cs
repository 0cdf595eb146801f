using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Web.Tests
{
    /// <summary>The shop front's jobs through the site as xsp4 serves it.</summary>
    [Collection("shop")]
    public class ShopFrontTests
    {
        private readonly ShopSiteFixture f;

        public ShopFrontTests(ShopSiteFixture fixture) => f = fixture;

        private static string Logon(string loginId, string password) =>
            "userid=" + WebUtility.UrlEncode(loginId) + "&pwd=" + WebUtility.UrlEncode(Shop.LogonHash(loginId, password));

        [Fact]
        public void TheAdministratorLogsOnAndOthersMeetTheLicenceCheck()
        {
            var browser = f.NewBrowser();
            // Without a session the front sends the visitor to the logon page, which renders the "login" template.
            Assert.EndsWith("/login.aspx", browser.Get("main.aspx").Location);
            var login = browser.Get("login.aspx");
            Assert.Contains("id=\"loginform\"", login.Body);
            Assert.Contains("scripts/shahash.js", login.Body);

            var admin = browser.Post("main.aspx", Logon("administrator", ShopSiteFixture.AdminPassword));
            Assert.Equal(302, admin.Status);
            Assert.EndsWith("/admin/admin.aspx", admin.Location);

            // A wrong password, and the guest (no licence), both end on the failed-logon page.
            var other = f.NewBrowser();
            other.Get("login.aspx");
            Assert.EndsWith("/logout.aspx?method=loginfailed", other.Post("main.aspx", Logon("administrator", "wrong")).Location);
            other.Get("login.aspx");
            Assert.EndsWith("/logout.aspx?method=loginfailed", other.Get("main.aspx?guest=1").Location);
            Assert.Contains("id=\"loginfailed\"", other.Get("logout.aspx?method=loginfailed").Body);
            Assert.Contains("id=\"loggedoff\"", other.Get("logout.aspx").Body);
        }

        [Fact]
        public void ForgottenPasswordMailsANewPasswordToAKnownAddressOnly()
        {
            var browser = f.NewBrowser();
            Assert.Contains("name=\"kuemail\"", browser.Get("forgottenpass.aspx").Body);
            // The server answers -9130 for an address no user has: WebErrorCodes.NoSuchEmail (23). The shop's own address
            // given to CreateEshop (admin@shop.example) is its GeneralConfiguration.AdminEmail, no user's.
            Assert.Contains("(23)", browser.Get("forgottenpass.aspx?kuemail=admin%40shop.example").Body);

            // A customer whose address is known (as registration stores it) gets a mail with a new password.
            ShopSiteFixture.Run("mariadb", "--protocol=socket -uroot -e \"DELETE FROM " + ShopSiteFixture.ShopName + ".WebUser WHERE WebUserNo = 30; " +
                "INSERT INTO " + ShopSiteFixture.ShopName + ".WebUser (WebUserNo, ParentWebUserNo, Name, LoginId, UserGroups, Address, " +
                "IsDisabledYesNo, IsLockedYesNo, ImportProfile) VALUES (30, 0, 'Kari Nordmann', 'kari', 'Customers', 'Email=\\\"kari@shop.example\\\"', 0, 0, 0)\"");
            Assert.Contains("id=\"sent\"", browser.Get("forgottenpass.aspx?kuemail=kari%40shop.example").Body);
            // The server sends the mail on its own after answering; the stand-in writes it as *.eml when it is complete.
            string mail = null;
            for (int i = 0; i < 60 && mail == null; i++, System.Threading.Thread.Sleep(500))
                mail = Directory.GetFiles(f.Mails, "*.eml").Select(File.ReadAllText).SingleOrDefault(m => m.Contains("kari@shop.example"));
            Assert.NotNull(mail);
            string text = Encoding.UTF8.GetString(Convert.FromBase64String(mail.Substring(mail.IndexOf("\r\n\r\n") + 4).Trim()));
            Assert.Contains("Logon id: kari", text);
            Assert.Matches("Password: \\S{6,}", text);
        }

        [Fact]
        public void LocalRequestsSeeTheErrorDebugAndMaintenancePages()
        {
            var browser = f.NewBrowser();
            var error = browser.Get("error.aspx").Body;
            Assert.Contains("Dump configuration", error);
            // Its log link opens the shop's log (Log/<application id>/debug.html).
            var log = browser.Get(Regex.Match(error, "id=\"hyperLog\" href=\"([^\"]*)\"").Groups[1].Value);
            Assert.Equal(200, log.Status);
            Assert.Contains("Application started successfully", log.Body);
            var debug = browser.Get("debug.aspx").Body;
            Assert.Contains("Clear cache", debug);
            // A cache or configuration action returns to the site's home page; the Refresh configuration link says how it went.
            Assert.EndsWith("/main.aspx", browser.Get("debug.aspx?debuglevel=8").Location);
            string form = string.Join("&", Regex.Matches(debug, "<input type=\"hidden\" name=\"(\\w+)\" id=\"\\w+\" value=\"([^\"]*)\"").Cast<Match>()
                .Select(m => m.Groups[1].Value + "=" + WebUtility.UrlEncode(m.Groups[1].Value == "__EVENTTARGET" ? "RefreshConfiguration" : WebUtility.HtmlDecode(m.Groups[2].Value))));
            Assert.Contains("<span id=\"Label\">The configuration has been refreshed.</span>", browser.Post("debug.aspx", form).Body);

            // The maintenance page saves its data for the site (App_Data/Maintenance.xml); a local request is never
            // sent to it, so the site still answers.
            var page = browser.Get("Pages/Maintenance.aspx");
            Assert.Contains("Down for Maintenance", page.Body);
            browser.Post("Pages/Maintenance.aspx", "title=Back+soon&description=x&contactEmail=a%40b.example&contactPhone=1&estimated=5&save=Save&enabled=on");
            Assert.Contains("Back soon", File.ReadAllText(Path.Combine(f.WebRoot, "App_Data", "Maintenance.xml")));
            Assert.Equal(200, browser.Get("login.aspx").Status);
            browser.Post("Pages/Maintenance.aspx", "title=Back+soon&description=x&contactEmail=a%40b.example&contactPhone=1&estimated=5&save=Save");
        }

        [Fact]
        public void BundlesAndRoutesAreServed()
        {
            var browser = f.NewBrowser();
            // The core script bundle (System.Web.Optimization stand-in) joins its files; shahash.js is one of them.
            var core = browser.Get("Scripts/core");
            Assert.Equal(200, core.Status);
            Assert.Contains("function shaHash", core.Body);
            // The /search route maps to main.aspx; without a session it goes to the logon page like main.aspx.
            Assert.EndsWith("/login.aspx", browser.Get("search?search=a").Location);
            // The MVC typeahead answers 404 without a shop session, Web API answers for its own routes.
            Assert.Equal(404, browser.Get("SearchAutocomplete?q=a").Status);
            Assert.Contains("No HTTP resource", browser.Get("api/nothing").Body);
        }
    }
}
