using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Web.Tests
{
    /// <summary>
    /// The shop front's browsing jobs, in the administrator's session (no licence exists, so other logons meet the licence
    /// check): main.aspx's page modules, the master, the compare page, the typeaheads, setlang, view.aspx, test.aspx and
    /// the maintenance redirect. The articles are the Business ERP stand-in's (stubs/BusinessErp).
    /// </summary>
    [Collection("shop")]
    public class ShopBrowseTests
    {
        private readonly ShopSiteFixture f;

        public ShopBrowseTests(ShopSiteFixture fixture) => f = fixture;

        [Fact]
        public void TheFrontListsArticlesByGroupAndBySearchAndShowsTheirDetails()
        {
            var admin = f.Admin();
            // The front page in the ZeroCool master: its templates, the group list and the bundles of the header and footer.
            var front = admin.Get("main.aspx").Body;
            Assert.Contains("id=\"front\"", front);
            Assert.Contains("<html lang=\"en\"", front);
            Assert.Contains("page=articlelist&amp;gid=10\">", front);
            Assert.Contains("/Themes/ZeroCool/style?v=", front);
            Assert.Contains("/Scripts/core?v=", front);
            Assert.Contains("jQuery v3.7.1", admin.Get("Scripts/core").Body);
            Assert.Contains("Bootstrap v4.6.2", admin.Get("Themes/ZeroCool/js").Body);

            // All articles sold on the web (not LAGER1, which is not), one group, a search, and /search (main.aspx's route).
            Assert.Equal(new[] { "HAM100", "SAG300", "SKR200" }, Articles(admin.Get("main.aspx?page=articlelist").Body));
            Assert.Equal(new[] { "SKR200" }, Articles(admin.Get("main.aspx?page=articlelist&gid=20").Body));
            Assert.Equal(new[] { "SAG300" }, Articles(admin.Get("main.aspx?page=articlelist&search=sag").Body));
            Assert.Equal(new[] { "HAM100" }, Articles(admin.Get("search?search=hammer").Body));

            var details = admin.Get("main.aspx?page=article&artno=SAG300").Body;
            Assert.Contains("<h1>Sag japansk</h1>", details);
            Assert.Contains("/ArticleCompare.aspx?add=SAG300", details);
        }

        private static string[] Articles(string page) =>
            page.Split(new[] { "page=article&amp;artno=" }, StringSplitOptions.None).Skip(1).Select(s => s.Substring(0, s.IndexOf('"'))).ToArray();

        [Fact]
        public void TheCompareListTakesArticlesFromItsPageAndItsPageMethods()
        {
            var admin = f.Admin();
            admin.Get("ArticleCompare.aspx?clear=1");
            // ~/ArticleCompare.aspx is served from ~/Pages/ (Application_BeginRequest).
            var page = admin.Get("ArticleCompare.aspx?add=HAM100");
            Assert.Contains("<title>Compare articles", page.Body);
            Assert.Contains("?remove=HAM100", page.Body);
            Assert.Equal("{\"d\":true}", admin.Post("Pages/ArticleCompare.aspx/Add", "{\"articleNumber\":\"SKR200\"}", "application/json; charset=utf-8").Body);
            Assert.Contains("?remove=SKR200", admin.Get("ArticleCompare.aspx").Body);
            Assert.Equal("{\"d\":true}", admin.Post("Pages/ArticleCompare.aspx/Remove", "{\"articleNumber\":\"HAM100\"}", "application/json; charset=utf-8").Body);
            Assert.Equal("{\"d\":false}", admin.Post("Pages/ArticleCompare.aspx/Remove", "{\"articleNumber\":\"HAM100\"}", "application/json; charset=utf-8").Body);
            page = admin.Get("ArticleCompare.aspx?clear=1");
            Assert.DoesNotContain("?remove=", page.Body);
        }

        [Fact]
        public void BothTypeaheadsFindArticlesAndGroups()
        {
            var admin = f.Admin();
            var articles = admin.Get("Pages/Action/SearchAutocomplete900.aspx?f=quicksearch&q=sag").Body;
            Assert.Contains("\"value\":\"SAG300 - Sag japansk\"", articles);
            Assert.Contains("artno=SAG300\"", articles);
            Assert.Contains("\"number\":\"20\"", admin.Get("Pages/Action/SearchAutocomplete900.aspx?f=findgroup&q=skru").Body);
            Assert.Equal(404, admin.Get("Pages/Action/SearchAutocomplete900.aspx?f=QuickSearch&q=sag").Status);

            // The MVC typeahead: articles and the groups whose title matches.
            var both = admin.Get("SearchAutocomplete?q=skrue").Body;
            Assert.Contains("\"number\":\"SKR200\"", both);
            Assert.Contains("\"type\":\"group\"", both);
        }

        [Fact]
        public void SetlangChangesTheCultureAndReturnsOnlyToThisSite()
        {
            var admin = f.Admin();
            // Back to the return page with its query, every time (under Mono a redirect ends the request by a thread abort).
            for (int i = 0; i < 5; i++)
                Assert.EndsWith("/main.aspx?page=articlelist&gid=20", admin.Get("setlang.aspx?id=no&return=main.aspx%3Fpage%3Darticlelist%26gid%3D20").Location);
            Assert.Equal("no", admin.Cookie("Evvilix.eShop.LastCulture"));
            Assert.Contains("<html lang=\"nb\"", admin.Get("main.aspx").Body);
            // A culture the site has not enabled gives its default culture; a return address elsewhere is not followed.
            Assert.EndsWith("/main.aspx", admin.Get("setlang.aspx?id=sv&return=http://example.com/").Location);
            Assert.Equal("en", admin.Cookie("Evvilix.eShop.LastCulture"));
        }

        [Fact]
        public void ViewServesImagesAndDocumentsOfTheFileAreas()
        {
            var admin = f.Admin();
            byte[] image = Encoding.ASCII.GetBytes("GIF89a-web-tests-" + Guid.NewGuid());
            admin.Send("admin/FileUpload.aspx?filearea=Images&filename=weblogo", Browser.File("UploadFile", "weblogo.gif", image));
            admin.Send("admin/FileUpload.aspx?filearea=Documents&filename=webterms", Browser.File("UploadFile", "webterms.txt", Encoding.UTF8.GetBytes("Terms")));

            var shown = admin.Get("view.aspx?img=weblogo");
            Assert.Equal(image, shown.Bytes);
            Assert.Equal("image/gif", shown.Header("Content-Type"));
            Assert.Equal("Terms", admin.Get("view.aspx?doc=webterms").Body);
            Assert.StartsWith("attachment; filename=\"webterms.txt\"", admin.Get("view.aspx?doc=webterms&method=download").Header("content-disposition"));

            // A missing image gives the empty image, a missing document nothing; the templates are not served.
            Assert.Equal(File.ReadAllBytes(Path.Combine(f.WebRoot, "Images", "empty.gif")), admin.Get("view.aspx?img=nothing").Bytes);
            Assert.Equal(204, admin.Get("view.aspx?doc=nothing").Status);
            Assert.Equal(204, admin.Get("view.aspx?doc=front&type=templates").Status);
            Assert.Equal(204, admin.Get("view.aspx?doc=front&type=Templates").Status);
            Assert.Equal(204, admin.Get("view.aspx?img=front&type=Templates").Status);
        }

        [Fact]
        public void TestPageShowsTheParsedTemplateAndThemedPagesTakeOver()
        {
            var admin = f.Admin();
            Assert.Matches(@"ENTITY z:text\s+TXT_EVVILIX_TITLE", admin.Get("test.aspx").Body);

            // A page of the same name in the user's design folder takes the request over (Server.Transfer).
            string themed = Path.Combine(f.WebRoot, "Themes", "ZeroCool", "test.aspx");
            File.WriteAllText(themed, "<%@ Page Language=\"C#\" Inherits=\"Evvilix.eShop.Web.eShop.Test\" %>\n<p id=\"themed\"></p>\n");
            try
            {
                var page = admin.Get("test.aspx").Body;
                Assert.Matches(@"ENTITY z:text\s+TXT_EVVILIX_TITLE", page);
                Assert.Contains("<p id=\"themed\"></p>", page);
            }
            finally
            {
                File.Delete(themed);
            }
        }

        [Fact]
        public void RequestsFromAnotherAddressGoToTheMaintenancePage()
        {
            // A second address on the loopback device: requests to it come from it, which is not a local address.
            const string address = "192.0.2.1";
            ShopSiteFixture.Run("ip", "addr add " + address + "/32 dev lo", false);
            var local = f.NewBrowser();
            try
            {
                local.Post("Pages/Maintenance.aspx", "title=Back+soon&description=x&contactEmail=a%40b.example&contactPhone=1&estimated=5&save=Save&enabled=on");
                var other = f.NewBrowser(address);
                var sent = other.Get("login.aspx");
                Assert.Equal(307, sent.Status);
                Assert.Equal("/Pages/Maintenance.aspx", sent.Location);
                Assert.Equal("1800", sent.Header("Retry-After"));
                Assert.Contains("Back soon", other.Get("Pages/Maintenance.aspx").Body);
                Assert.Equal(200, local.Get("login.aspx").Status);
                local.Post("Pages/Maintenance.aspx", "title=Back+soon&description=x&contactEmail=a%40b.example&contactPhone=1&estimated=5&save=Save");
                Assert.Equal(200, other.Get("login.aspx").Status);
            }
            finally
            {
                local.Post("Pages/Maintenance.aspx", "title=Back+soon&description=x&contactEmail=a%40b.example&contactPhone=1&estimated=5&save=Save");
                ShopSiteFixture.Run("ip", "addr del " + address + "/32 dev lo", false);
            }
        }
    }
}
