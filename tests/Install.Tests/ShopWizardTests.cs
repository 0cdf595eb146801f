using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using Evvilix.Lib.WizardGeneral;
using Evvilix.Lib.WizardGeneral.Wizards;
using Xunit;

namespace Install.Tests
{
    /// <summary>
    /// Creates an eShop for the Global stand-in's company "Demo AS" with the setup wizard, then
    /// upgrades it with the upgrade wizard, against a Fusion server with the eShop and Global
    /// adapters, the SQL Server stand-in (stubs/SqlServer) and its GlobalDemo database
    /// (stubs/GlobalErp).
    /// </summary>
    public class ShopWizardTests : IDisposable
    {
        private static readonly string Sql = Desktop.Sql;
        private static readonly string SaPassword = Desktop.SaPassword;
        private const string AdminPassword = "Demo.admin.1";
        /// <summary>
        /// The trailing "/" is required because the folder is later joined by plain concatenation
        /// ("DefaultWeb" is appended directly). The eight hex digits give each test instance its
        /// own folder.
        /// </summary>
        private readonly string m_Webs = Path.Combine(Path.GetTempPath(), "install-webs-" + Guid.NewGuid().ToString("N").Substring(0, 8)) + "/";

        /// <summary>
        /// xUnit builds a new instance for every test, so a database or login left by a crashed run
        /// is dropped before the wizard starts.
        /// </summary>
        public ShopWizardTests()
        {
            Desktop.UseSqlStandIn("GlobalErp", "GlobalDemo");
            DropShopDatabase();
        }

        public void Dispose()
        {
            DropShopDatabase();
            if (Directory.Exists(m_Webs))
            {
                Directory.Delete(m_Webs, true);
            }
        }

        private static void DropShopDatabase()
        {
            // This connects to master because a database cannot be dropped while it is the
            // connection's current one.
            using (var connection = new SqlConnection("Server=" + Sql + "; Database=master; User ID=sa; Password=" + SaPassword))
            {
                connection.Open();
                // IF EXISTS keeps the first run, with no shop database yet, from failing.
                new SqlCommand("DROP DATABASE IF EXISTS ZDemo_AS", connection).ExecuteNonQuery();
                // The login too: one left from an earlier run keeps its password, which the new shop's owner no longer has.
                try { new SqlCommand("DROP LOGIN ZDemo_AS", connection).ExecuteNonQuery(); } catch (SqlException) { }
            }
        }

        /// <summary>
        /// Setting Text raises no key events, so the protected OnKeyUp is called through reflection
        /// for pages that react on key-up. Find(...)[0] throws if no control has that name.
        /// </summary>
        private static void Type(Form wizard, string name, string text)
        {
            Control box = wizard.Controls.Find(name, true)[0];
            box.Text = text;
            typeof(Control).GetMethod("OnKeyUp", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(box, new object[] { new KeyEventArgs(Keys.End) });
        }

        /// <summary>Clicks a page's Test button and waits for the page to allow Next.</summary>
        private static void Test(Form wizard, string button)
        {
            // Next is fetched before the click so the wait can watch its Enabled state.
            Button next = Desktop.Find<Button>(wizard, "btnNext");
            Desktop.Find<Button>(wizard, button).PerformClick();
            // The wait lasts up to 60 s. On failure the page's lblInfo text becomes the assertion
            // message, which shows why the page refused.
            Assert.True(Desktop.Pump(() => next.Enabled, 60000), Desktop.Find<Label>(wizard, "lblInfo").Text);
            next.PerformClick();
        }

        private static void Connect(Form wizard)
        {
            Type(wizard, "txtStepPreFusionServerLocation", "localhost");
            Desktop.Find<Button>(wizard, "btnTestFusionConnection").PerformClick();
            Button next = Desktop.Find<Button>(wizard, "btnNext");
            // The first page reports into lblStepPreInfo, not lblInfo.
            Assert.True(Desktop.Pump(() => next.Enabled, 30000), Desktop.Find<Label>(wizard, "lblStepPreInfo").Text);
            next.PerformClick();
        }

        private static void Finish(Form wizard)
        {
            Button finish = Desktop.Find<Button>(wizard, "btnFinish");
            finish.PerformClick();
            Label info = Desktop.Find<Label>(wizard, "lblInfo");
            // The wait's result is not asserted on its own: after a 5-minute timeout the button
            // still reads "Finish", so the next check fails anyway. A red lblInfo means the wizard
            // ended with an error.
            Desktop.Pump(() => finish.Text != "Finish", 300000);
            Assert.True(finish.Text == "Close" && info.ForeColor != System.Drawing.Color.Red, info.Text);
            // Close ends the wizard.
            finish.PerformClick();
            Assert.False(wizard.Visible);
        }

        [Fact]
        public void SetupCreatesTheShopAndUpgradeUpgradesIt()
        {
            string iis = Desktop.UseIisStandIn();
            using (TestServer.Start(listed: true))
            {
                var wizard = new frmGenericWizard(new SetupWizard());
                Desktop.Run(wizard, () =>
                {
                    Connect(wizard);
                    Desktop.Find<RadioButton>(wizard, "rdGlobal").Checked = true;
                    Desktop.Find<Button>(wizard, "btnNext").PerformClick();
                    Type(wizard, "cboGlobalServerName", "127.0.0.1");
                    Type(wizard, "txtGlobalLogin", "sa");
                    Type(wizard, "txtGlobalPassword", SaPassword);
                    Type(wizard, "cboCompanyName", "Demo AS");
                    Test(wizard, "m_btnClientTest");
                    Type(wizard, "cboDbServerName", Sql);
                    Type(wizard, "txtDBLogin", "sa");
                    Type(wizard, "txtDBPassword", SaPassword);
                    Test(wizard, "btnDbTest");
                    var url = Desktop.Find<ComboBox>(wizard, "cboStep3ToManyUrls");
                    // The list must be filled before the selection is cleared. Clearing
                    // SelectedIndex after typing would wipe the typed URL.
                    Desktop.Pump(() => url.Items.Count > 0);
                    url.SelectedIndex = -1;
                    url.Text = "http://<this machine>/demo/";
                    // IIS roles are Windows features (DISM).
                    Desktop.Find<CheckBox>(wizard, "c_verifyIisRoles").Checked = false;
                    Test(wizard, "btnTestUrl");
                    // The path keeps m_Webs's trailing "/".
                    Type(wizard, "txtPath", m_Webs);
                    Desktop.Find<Button>(wizard, "btnNext").PerformClick();
                    Type(wizard, "cboStep4DbServerName", Sql);
                    Type(wizard, "txtStep4DBLogin", "sa");
                    Type(wizard, "txtStep4DBPassword", SaPassword);
                    Test(wizard, "btnTestAdminRights");
                    Type(wizard, "txtStoreEmail", "shop@demo.example");
                    Type(wizard, "txtAdminEmail", "admin@demo.example");
                    Type(wizard, "txtAdminPassword", AdminPassword);
                    Desktop.Find<Button>(wizard, "btnNext").PerformClick();
                    Finish(wizard);
                });
                // The shop's folder is the new IIS application's. Served as it is (xsp4, the application /demo), the shop's
                // client connects through the Config/eShopConnection.config the wizard wrote and its administrator logs on.
                string web = new Install.CustomActions.WebServerTools().GetVirtualDirPath("1", "demo");
                // GetVirtualDirPath may answer with backslashes, so both sides are compared with
                // "/".
                Assert.Equal(Path.Combine(m_Webs + "DefaultWeb", "1_demo"), web.Replace('\\', '/'));
                int port = FusionServer.FreePort(0);
                var start = new ProcessStartInfo(Path.Combine(FusionServer.Repo(), "stubs", "Xsp4", "xsp4"),
                    $"--address 127.0.0.1 --port {port} --applications /demo:{web.Replace('\\', '/')} --nonstop") { UseShellExecute = false };
                // MONO_IOMAP=all lets Mono map backslashes and letter case in the shop's file
                // paths.
                start.EnvironmentVariables["MONO_IOMAP"] = "all";
                using (var xsp = Process.Start(start))
                {
                    try
                    {
                        var browser = new Browser($"http://127.0.0.1:{port}/demo/");
                        // xsp4 needs time to start. A WebException while it comes up counts as
                        // "not yet" until the 2-minute limit.
                        Assert.True(Desktop.Pump(() => { try { return browser.Get("login.aspx").Body.Contains("id=\"loginform\""); } catch (WebException) { return false; } }, 120000));
                        // The password is posted as its logon hash, as the front's form posts it.
                        // A successful logon redirects to the admin page.
                        Assert.EndsWith("/demo/admin/admin.aspx", browser.Post("main.aspx", "userid=administrator&pwd=" + WebUtility.UrlEncode(Shop.LogonHash("administrator", AdminPassword))).Location);
                        Assert.Contains("<title>Evvilix eShop administration</title>", browser.Get("admin/admin.aspx").Body);
                        // The payment terminal page shows the providers of the App_Data/TerminalConfiguration.xml the creation copied.
                        Assert.Contains("Nets Netaxept", browser.Get("admin/Pages/TerminalConfig.aspx").Body);
                    }
                    finally
                    {
                        // Process.Kill throws once the process has exited, hence the check.
                        if (!xsp.HasExited) xsp.Kill();
                    }
                }

                wizard = new frmGenericWizard(new UpgradeWizard());
                Desktop.Run(wizard, () =>
                {
                    Connect(wizard);
                    var shops = Desktop.Find<ComboBox>(wizard, "cboEshopClients");
                    // The check expects exactly one shop, the one the setup just created.
                    Assert.True(Desktop.Pump(() => shops.Items.Count == 1));
                    Test(wizard, "btnTest");
                    // The shop's stored connections fill the Global pages; the database page tests itself.
                    Test(wizard, "m_btnClientTest");
                    // Next is enabled only after the Global page's own test finishes.
                    Assert.True(Desktop.Pump(() => Desktop.Find<Button>(wizard, "btnNext").Enabled, 60000));
                    Desktop.Find<Button>(wizard, "btnNext").PerformClick();
                    Type(wizard, "cboServerName", Sql);
                    Type(wizard, "txtLogin", "sa");
                    Type(wizard, "txtPassword", SaPassword);
                    Test(wizard, "btnTestAdminRights");
                    Finish(wizard);
                });
                // The upgrade writes its report into the shop folder's log directory.
                Assert.Contains("Upgrade Client and Server completed successfully", File.ReadAllText(Path.Combine(m_Webs, "DefaultWeb", "1_demo", "log", "UpgradeReport.txt")));
            }
        }
    }
}
