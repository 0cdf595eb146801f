using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Evvilix.Lib.WizardGeneral;
using Evvilix.Lib.WizardGeneral.WizardPages;
using Evvilix.Lib.WizardGeneral.Wizards;
using Install.CustomActions;
using WebConfig;
using Xunit;

namespace Install.Tests
{
    public class SetupWizardTests
    {
        [Fact]
        public void MenuChoiceOpensTheSetupWizardAtItsFirstStep()
        {
            using (var menu = new frmWebConfig())
            {
                menu.Show();
                Desktop.Click(Desktop.Find<LinkLabel>(menu, "linkCreateEshop"));
                Assert.Equal(Wizards.new_eshop, menu.WizardSelected);
                // The link records the chosen wizard and closes the menu with OK.
                Assert.Equal(DialogResult.OK, menu.DialogResult);
            }
            using (var wizard = new frmGenericWizard(new SetupWizard()))
            {
                wizard.Show();
                Assert.Equal("eShop Setup Wizard - Create new eShop", wizard.Text);
                Assert.Equal("Connect To Evvilix Application Server- Step 1 of 8", Desktop.Find<Label>(wizard, "lblHeader").Text);
                // Next stays off until the connection to the application server has been tested.
                Assert.False(Desktop.Find<Button>(wizard, "btnNext").Enabled);
            }
        }

        [Fact]
        public void AdminPageGetsAGeneratedPasswordAndNeedsEveryField()
        {
            var wizard = new SetupWizard();
            var connect = (ConnectToFusion)wizard.Pages[0];
            var admin = wizard.Pages.OfType<AdminInformation>().Single();
            // A bare Button lets the test read the page's Next state without hosting the page in a
            // form.
            admin.Next = new Button();

            // Leaving the first page proposes a new administrator password.
            wizard.InterAct(connect, (IWizardPage)wizard.Pages[1]);
            string password = admin.AdminPassword;
            // The password is 12 letters or digits.
            Assert.Matches("^[A-Za-z0-9]{12}$", password);
            wizard.InterAct(connect, (IWizardPage)wizard.Pages[1]);
            // Every such transition generates a new password.
            Assert.NotEqual(password, admin.AdminPassword);

            admin.StoreName = "Acme";
            admin.StoreEmail = "shop@acme.example";
            admin.InitializeComponents();
            // AdminEmail is still empty, so Next stays off. InitializeComponents re-evaluates the
            // fields.
            Assert.False(admin.Next.Enabled);
            admin.AdminEmail = "admin@acme.example";
            admin.InitializeComponents();
            Assert.True(admin.Next.Enabled);
        }

        [Fact]
        public void PickUrlSplitsTheAddressAndChecksItAgainstTheSites()
        {
            Desktop.UseIisStandIn();
            // Next and Finish are supplied because the URL check switches them on and off.
            var page = new PickUrl { Next = new Button(), Finish = new Button() };

            // A folder on the default site (bound to *:80: with no host name).
            Assert.True((bool)Desktop.Call(page, "_TestIfUrlIsValid", "http://<this machine>/my shop!/x/y"));
            Assert.Equal("", page.Hostheader);
            Assert.Equal("myshop", page.VirtualDir);
            Assert.True(page.CreateVirtualDir);
            Assert.False(page.CreateHost);

            // A new host name with a port.
            Assert.True((bool)Desktop.Call(page, "_TestIfUrlIsValid", "https://webshop.acme.no:8080"));
            Assert.Equal("webshop.acme.no", page.Hostheader);
            // The port is kept as text.
            Assert.Equal("8080", page.PortNo);
            Assert.True(page.CreateHost);
            Assert.False(page.CreateVirtualDir);

            // The default site's own address is taken.
            Assert.False((bool)Desktop.Call(page, "_TestIfUrlIsValid", "http://<this machine>/"));
            // A rejected address leaves both create flags off.
            Assert.False(page.CreateHost || page.CreateVirtualDir);
        }

        [Fact]
        public void WebServerToolsCreateTheShopsSiteFolderAndPoolInIis()
        {
            string dir = Desktop.UseIisStandIn();
            var tools = new WebServerTools();
            // The default web site has id 1.
            Assert.Equal(1, tools.GetDefaultWebSite());

            WebServerTools.WebApplicationEntry site = tools.CreateWebSite("webshop.acme.no", dir, 80, new[] { "webshop.acme.no" });
            // The folder is created as "<siteId>_<name>", e.g. "1_acme".
            WebServerTools.WebApplicationEntry folder = tools.CreateVirtualDirectory("1", "acme", Path.Combine(dir, "DefaultWeb"));
            string pool = SetupWizardSummary.ApplicationPoolId + " acme 1";
            Assert.True(tools.CreateApplicationPool(pool));
            Assert.True(tools.AssignApplicationPoolToSite(pool, folder.SiteId, folder.Name));

            // The new site takes the next free id after the default site.
            Assert.Equal("2", site.SiteId);
            Assert.Equal(Path.Combine(dir, "webshop.acme.no"), tools.GetWebSitePath("webshop.acme.no"));
            Assert.Equal(Path.Combine(dir, "DefaultWeb", "1_acme"), tools.GetVirtualDirPath("1", "acme"));
            Assert.True(Directory.Exists(folder.PhysicalPath));
            // The pool assignment is read back from the configuration file written through
            // ServerManager.
            XDocument config = XDocument.Load(Microsoft.Web.Administration.ServerManager.ConfigPath);
            Assert.Equal(pool, config.Descendants("application").Single(a => (string)a.Attribute("path") == "/acme").Attribute("applicationPool").Value);
            // The same folder cannot be added twice.
            Assert.Throws<WebServerException>(() => tools.CreateVirtualDirectory("1", "acme", dir));
        }
    }
}
