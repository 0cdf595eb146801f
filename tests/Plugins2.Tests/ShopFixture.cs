using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Evvilix.Stubs.AxiaFrakt;
using Evvilix.Stubs.Matinfo;
using Xunit;

namespace Plugins2.Tests
{
    /// <summary>
    /// The whole shop as start-shop.sh starts it, with the plug-ins 010, 013, 015, 016, 018, 020, 021 and 029 (013's
    /// IUrlProvider) in its Plugins/ folder, on ports of its own, and the stand-ins of the freight service, the product-data
    /// service and an outside picture server. The administrator installs the plug-ins from the admin's plug-in page (the
    /// shop is then started again to load them) and points their settings at the stand-ins with the admin's module
    /// property editor.
    /// </summary>
    public sealed class ShopFixture : IDisposable
    {
        public const int Port = 18483, SmtpPort = 2528, AxiaPort = 18484, MatinfoPort = 18485, PicturePort = 18486;
        public const string AdminPassword = "Admin.pw.1", Name = "Plugins2Tests";
        public static readonly string[] Plugins = { "AxiaFrakt", "GoogleMerchantFeed", "ImageUpload", "Matinfo", "OciPunchOut", "Plankjop", "ProductInfoEditor", "UrlRewrite" };
        readonly string repo;
        readonly AxiaFraktStub axia;

        public ShopFixture()
        {
            repo = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(repo, "Evvilix.slnx"))) repo = Path.GetDirectoryName(repo.TrimEnd('/'));
            Browser.Site = $"http://127.0.0.1:{Port}/";
            Work = Path.Combine(Path.GetTempPath(), "plugins2-shop-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            axia = new AxiaFraktStub(AxiaPort, Path.Combine(bin, "consignments.xml"));
            Matinfo = new MatinfoStub(MatinfoPort, "mat-key", Path.Combine(bin, "products.json"));
            Directory.CreateDirectory(Pictures);
            new Thread(() => Evvilix.Stubs.ImageSource.ImageSourceStub.Main(new[] { PicturePort.ToString(), Pictures })) { IsBackground = true }.Start();
            try
            {
                // start-shop.sh copies the plug-ins of one glob; the others are put into the web root's Plugins/ beforehand.
                Run("mkdir", $"-p '{WebRoot}/Plugins'");
                foreach (var plugin in Plugins)
                    Run("bash", $"-c \"cp -r '{repo}'/*/bin/Plugins/Plugin.{plugin} '{WebRoot}/Plugins/'\"");
                Start(true);
                var admin = Admin();
                foreach (var plugin in Plugins)
                    Assert.Equal(302, admin.Post($"z-admin/Plugins/Plugin-{plugin}/install", "").Status);
                Script("stop");
                Start(false);
                admin = Admin();
                Shop.Property(admin, "AXIAFRAKT", "ServiceUrl", $"http://127.0.0.1:{AxiaPort}/wsaxiafrakt/AxiafraktPublic.asmx");
                Shop.Property(admin, "AXIAFRAKT", "ApiKey", "axia-test-key");
                Shop.Property(admin, "MATINFO", "api_url", $"http://127.0.0.1:{MatinfoPort}/v2/");
                Shop.Property(admin, "MATINFO", "api_key", "mat-key");
                Commit(admin);
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public string Work { get; }

        public string WebRoot => Path.Combine(Work, "web");

        /// <summary>The folder the outside picture server (at http://localhost:PicturePort/) serves.</summary>
        public string Pictures => Path.Combine(Work, "pictures");

        public MatinfoStub Matinfo { get; }

        void Start(bool build)
        {
            string output = Script("", build);
            Assert.True(output.Contains("The shop runs"), output);
        }

        string Script(string argument, bool build = false) => Shop.Script(repo, argument, ("SHOP_DIR", Work), ("SHOP_PORT", Port.ToString()),
            ("SMTP_PORT", SmtpPort.ToString()), ("SHOP_NAME", Name), ("SHOP_ADMIN_PASSWORD", AdminPassword), ("SHOP_PLUGINS", "Plugin.UrlRewrite"),
            ("SHOP_BUILD", build ? "1" : "0"));

        public static void Run(string file, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false }))
                process.WaitForExit();
        }

        public Browser Admin() => Shop.Admin(AdminPassword);

        /// <summary>A module property's value as the admin's property form shows it.</summary>
        public string PropertyValue(Browser admin, string module, string property) =>
            Regex.Match(Shop.PropertyPage(admin, module, property), "name='valuetochange' value='([^']*)'").Groups[1].Value;

        /// <summary>Uploads a template file (its name begins with "z") into the Templates file area and makes it the template of the module of that name (a page).</summary>
        public void Template(Browser admin, string name, string content)
        {
            var upload = admin.Send($"admin/FileUpload.aspx?filearea=Templates&filename={name}&updatefilename=false", Browser.File("UploadFile", name + ".htx", Encoding.UTF8.GetBytes(content)));
            Assert.Contains("uploadcode=0", upload.Body);
            Assert.Contains("\"success\":true", admin.Post("z-admin/Templates/UpdateTemplateForModule", $"template={name}&module={name}&design=ZeroCool").Body);
            Commit(admin);
        }

        public void Commit(Browser admin) => Assert.Equal(200, admin.Get("admin/CommitConfig.aspx?action=commit").Status);

        public void Dispose()
        {
            Script("stop");
            axia?.Dispose();
            Matinfo?.Dispose();
            Run("mariadb", $"--protocol=socket -uroot -e \"DROP DATABASE IF EXISTS `{Name}`; DROP USER IF EXISTS 'z{Name}'@'%'\"");
            try { Directory.Delete(Work, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition("plugins2 shop")]
    public class ShopCollection : ICollectionFixture<ShopFixture> { }
}
