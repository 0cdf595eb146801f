using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Plugins3.Tests
{
    /// <summary>
    /// The whole shop as start-shop.sh starts it, with the plug-ins 022-031 in its Plugins/ folder, on ports of its own,
    /// with the WordPress REST API and Klarna stand-ins (stubs/WordPress, stubs/Klarna), and 019's Klarna checkout beside
    /// (a page that places an order past no licence check). The administrator installs the plug-ins from the admin's
    /// plug-in page and sets their settings (module properties) in the old admin's module tree. Of the three plug-ins
    /// that each add a route named "search" (023, 029, 030) one is installed at a time (<see cref="Use"/>).
    /// </summary>
    public sealed class PluginShop : IDisposable
    {
        public const int Port = 18497, SmtpPort = 2527, WordPressPort = 18498, KlarnaPort = 18499;
        public const string AdminPassword = "Admin.pw.1", Name = "Plugins3Tests";
        readonly string repo, work;
        readonly Process wordPress, klarna;
        string routePlugin = "Search";

        public PluginShop()
        {
            repo = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(repo, "Evvilix.slnx"))) repo = Path.GetDirectoryName(repo.TrimEnd('/'));
            Browser.Site = $"http://127.0.0.1:{Port}/";
            work = Path.Combine(Path.GetTempPath(), "plugins3-shop-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Write("web/Config/Redirect/urls.config", "# moved pages", "/old/page:http://example.test/new");
            Write("web/Config/Redirect/groups.config", "/old/screws:20");
            Write("web/Config/Redirect/products.config", "/old/hammer:HAM100");
            Write("wp/pages/about-us.html", "<h1>About us</h1>", "<p>We sell tools. Index ready: $z:plugin[search.ready];</p>");
            Write("wp/pages/frontpage.html", "<h1>Welcome</h1>", "<p>Front text</p>");
            Write("wp/drafts/about-us.html", "<h1>About us (draft)</h1>", "<p>Draft text</p>");
            wordPress = Process.Start(new ProcessStartInfo("mono", $"'{repo}/stubs/WordPress/bin/Debug/WordPressStub.exe' {WordPressPort} '{work}/wp' user:key")
            { UseShellExecute = false, RedirectStandardOutput = true });
            wordPress.StandardOutput.ReadLine();
            klarna = Process.Start(new ProcessStartInfo("mono", $"'{repo}/stubs/Klarna/bin/Debug/KlarnaStub.exe' {KlarnaPort} kuser kpass")
            { UseShellExecute = false, RedirectStandardOutput = true });
            klarna.StandardOutput.ReadLine();
            string checkout = Path.Combine(work, "web/Plugins/Plugin.Payment.KlarnaCheckout");
            Directory.CreateDirectory(checkout);
            foreach (var file in Directory.GetFiles(Path.Combine(repo, "Plugin.Payment.KlarnaCheckout/bin/Plugins/Plugin.Payment.KlarnaCheckout")))
                File.Copy(file, Path.Combine(checkout, Path.GetFileName(file)));

            try
            {
                Start(true);
                var admin = Admin();
                foreach (var plugin in new[] { "Redirect", "Search", "Sleeknote", "Spellchecker", "SqlQuery", "Trustpilot", "UnitSupport", "WordPress", "Payment-KlarnaCheckout" })
                    Assert.Equal(302, admin.Post($"z-admin/Plugins/Plugin-{plugin}/install", "").Status);
                Script("stop");
                Start(false);
                admin = Admin();
                Shop.Property(admin, "SLEEKNOTE", "ID", "4711");
                Shop.Property(admin, "TRUSTPILOT", "IntegrationKey", "tp-key-1");
                Shop.Property(admin, "WORDPRESS", "api_url", $"http://127.0.0.1:{WordPressPort}/wp-json/");
                Shop.Property(admin, "WORDPRESS", "api_user", "user");
                Shop.Property(admin, "WORDPRESS", "api_key", "key");
                Shop.Property(admin, "WORDPRESS", "frontpage", "frontpage");
                Shop.Property(admin, "KLARNA", "Username", "kuser");
                Shop.Property(admin, "KLARNA", "Password", "kpass");
                Shop.Property(admin, "KLARNA", "ErpCustomerNo", "10001");
                Assert.Equal(200, admin.Get("admin/CommitConfig.aspx?action=commit").Status);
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

        /// <summary>Starts the shop again (the Fusion server reads the saved configuration anew).</summary>
        public void Restart()
        {
            Script("stop");
            Start(false);
        }

        void Start(bool build)
        {
            string output = Script("", build);
            Assert.True(output.Contains("The shop runs"), output);
        }

        string Script(string argument, bool build = false) => Shop.Script(repo, argument, ("SHOP_DIR", work), ("SHOP_PORT", Port.ToString()),
            ("SMTP_PORT", SmtpPort.ToString()), ("SHOP_NAME", Name), ("SHOP_ADMIN_PASSWORD", AdminPassword), ("SHOP_PLUGINS", "Plugin.[RSTUW]*"),
            ("SHOP_BUILD", build ? "1" : "0"), ("KLARNA_BASE_URL", $"http://127.0.0.1:{KlarnaPort}/"));

        public Browser Admin() => Shop.Admin(AdminPassword);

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
            foreach (var stub in new[] { wordPress, klarna })
                try { stub.Kill(); } catch (InvalidOperationException) { }
        }
    }

    [CollectionDefinition("plugin shop")]
    public class PluginShopCollection : ICollectionFixture<PluginShop> { }
}
