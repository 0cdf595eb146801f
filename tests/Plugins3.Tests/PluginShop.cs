using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace Plugins3.Tests
{
    /// <summary>
    /// The whole shop as start-shop.sh starts it, with the plug-ins 022-031 in its Plugins/ folder, on ports of its own,
    /// with the WordPress REST API stand-in (stubs/WordPress). The administrator installs the plug-ins from the admin's
    /// plug-in page; their settings (module properties, which no admin page edits) are written into the shop's
    /// configuration while the shop is stopped. Of the three plug-ins that each add a route named "search" (023, 029,
    /// 030) one is installed at a time (<see cref="Use"/>).
    /// </summary>
    public sealed class PluginShop : IDisposable
    {
        public const int Port = 18497, SmtpPort = 2527, WordPressPort = 18498;
        public const string AdminPassword = "Admin.pw.1", Name = "Plugins3Tests";
        readonly string repo, work;
        readonly Process wordPress;
        string routePlugin = "Search";

        public PluginShop()
        {
            repo = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(repo, "Evvilix.slnx"))) repo = Path.GetDirectoryName(repo.TrimEnd('/'));
            work = Path.Combine(Path.GetTempPath(), "plugins3-shop-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Write("web/Config/Redirect/urls.config", "# moved pages", "/old/page:http://example.test/new");
            Write("web/Config/Redirect/groups.config", "/old/screws:20");
            Write("wp/pages/about-us.html", "<h1>About us</h1>", "<p>We sell tools. Index ready: $z:plugin[search.ready];</p>");
            Write("wp/pages/frontpage.html", "<h1>Welcome</h1>", "<p>Front text</p>");
            Write("wp/drafts/about-us.html", "<h1>About us (draft)</h1>", "<p>Draft text</p>");
            wordPress = Process.Start(new ProcessStartInfo("mono", $"'{repo}/stubs/WordPress/bin/Debug/WordPressStub.exe' {WordPressPort} '{work}/wp' user:key")
            { UseShellExecute = false, RedirectStandardOutput = true });
            wordPress.StandardOutput.ReadLine();

            try
            {
                Start(true);
                var admin = Admin();
                foreach (var plugin in new[] { "Redirect", "Search", "Sleeknote", "Spellchecker", "SqlQuery", "Trustpilot", "UnitSupport", "WordPress" })
                    Assert.Equal(302, admin.Post($"z-admin/Plugins/Plugin-{plugin}/install", "").Status);
                Script("stop");
                SetProperties($"fusion/Users/eShop.{Name}.user/eShop/Config/eShop.custom.config", ("SLEEKNOTE", "ID", "4711"), ("TRUSTPILOT", "IntegrationKey", "tp-key-1"),
                    ("WORDPRESS", "api_url", $"http://127.0.0.1:{WordPressPort}/wp-json/"), ("WORDPRESS", "api_user", "user"), ("WORDPRESS", "api_key", "key"),
                    ("WORDPRESS", "frontpage", "frontpage"));
                Start(false);
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public string WebRoot => Path.Combine(work, "web");

        public void Write(string file, params string[] lines)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(work, file)));
            File.WriteAllLines(Path.Combine(work, file), lines);
        }

        /// <summary>Installs the given one of the plug-ins that add the route "search" (Search, UrlRewrite, UrlRewriteClassic) instead of the one installed, and restarts the shop.</summary>
        public void Use(string plugin)
        {
            if (plugin == routePlugin) return;
            var admin = Admin();
            Assert.Equal(302, admin.Post($"z-admin/Plugins/Plugin-{routePlugin}/uninstall", "").Status);
            Assert.Equal(302, admin.Post($"z-admin/Plugins/Plugin-{plugin}/install", "").Status);
            routePlugin = plugin;
            Script("stop");
            Start(false);
        }

        void Start(bool build)
        {
            string output = Script("", build);
            Assert.True(output.Contains("The shop runs"), output);
        }

        string Script(string argument, bool build = false)
        {
            var start = new ProcessStartInfo("bash", $"'{repo}/start-shop.sh' {argument}")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
            };
            start.EnvironmentVariables["SHOP_DIR"] = work;
            start.EnvironmentVariables["SHOP_PORT"] = Port.ToString();
            start.EnvironmentVariables["SMTP_PORT"] = SmtpPort.ToString();
            start.EnvironmentVariables["SHOP_NAME"] = Name;
            start.EnvironmentVariables["SHOP_ADMIN_PASSWORD"] = AdminPassword;
            start.EnvironmentVariables["SHOP_PLUGINS"] = "Plugin.[RSTUW]*";
            start.EnvironmentVariables["SHOP_BUILD"] = build ? "1" : "0";
            using (var process = Process.Start(start))
            {
                string text = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                return text;
            }
        }

        void SetProperties(string file, params (string Module, string Property, string Value)[] properties)
        {
            var path = Path.Combine(work, file);
            var document = XDocument.Load(path);
            foreach (var (module, property, value) in properties)
            {
                var props = document.Descendants("Module").Single(m => (string)m.Attribute("Name") == module).Element("Props");
                var prop = props.Elements("Prop").SingleOrDefault(p => (string)p.Attribute("Name") == property);
                if (prop == null) props.Add(prop = new XElement("Prop", new XAttribute("Name", property), new XAttribute("Type", "string")));
                prop.Value = value;
            }
            document.Save(path);
        }

        /// <summary>A browser session logged on as the administrator (the shop's own logon; the licence check lets only it through).</summary>
        public Browser Admin()
        {
            var browser = new Browser();
            Assert.Equal(302, browser.Post("z-admin/Login", "Username=administrator&Password=" + AdminPassword).Status);
            return browser;
        }

        /// <summary>Saves a template (its name must begin with "z") through the admin and makes it the template of the module.</summary>
        public void Template(Browser admin, string module, string template, string content)
        {
            Assert.Contains("\"success\":true", admin.Post("z-admin/Templates/SaveTemplate",
                Newtonsoft.Json.JsonConvert.SerializeObject(new { filename = template + ".htx", content }), "application/json").Body);
            Assert.Contains("\"success\":true", admin.Post("z-admin/Templates/UpdateTemplateForModule", $"template={template}&module={module}&design=ZeroCool").Body);
        }

        /// <summary>Waits until the Search plug-in's background index build is done ($z:plugin[search.status]).</summary>
        public void WaitForIndex(Browser admin)
        {
            Template(admin, "zstatus", "zstatus", "<p id=\"status\">$z:plugin[search.ready];|$z:plugin[search.status];</p>");
            for (int i = 0; i < 120 && !admin.Get("main.aspx?page=zstatus").Body.Contains("T|READY"); i++) Thread.Sleep(1000);
            Assert.Contains("<p id=\"status\">T|READY</p>", admin.Get("main.aspx?page=zstatus").Body);
        }

        public void Dispose()
        {
            Script("stop");
            try { wordPress.Kill(); } catch (InvalidOperationException) { }
        }
    }

    /// <summary>A browser session: its own cookies, redirects not followed.</summary>
    public sealed class Browser
    {
        readonly CookieContainer cookies = new CookieContainer();

        public (int Status, string Location, string Body) Get(string path) => Send(path, null);

        public (int Status, string Location, string Body) Post(string path, string form, string type = "application/x-www-form-urlencoded") => Send(path, form, type);

        (int, string, string) Send(string path, string form, string type = null)
        {
            var request = (HttpWebRequest)WebRequest.Create($"http://127.0.0.1:{PluginShop.Port}/{path}");
            request.AllowAutoRedirect = false;
            request.CookieContainer = cookies;
            request.Timeout = 180000;
            if (form != null)
            {
                request.Method = "POST";
                request.ContentType = type;
                byte[] data = Encoding.UTF8.GetBytes(form);
                using (var stream = request.GetRequestStream()) stream.Write(data, 0, data.Length);
            }
            HttpWebResponse response;
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException e) when (e.Response != null) { response = (HttpWebResponse)e.Response; }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
                return ((int)response.StatusCode, response.Headers["Location"], reader.ReadToEnd());
        }
    }

    [CollectionDefinition("plugin shop")]
    public class PluginShopCollection : ICollectionFixture<PluginShop> { }
}
