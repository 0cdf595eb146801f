/*
 * Drives the running shop over HTTP the way a browser would, through browser objects from the
 * shared "admin shop" fixture. It checks the WebForms admin pages and the z-admin MVC area by the
 * markup, status codes and redirect locations they return. Most tests start from the browser the
 * fixture's Administrator method gives, while the z-admin tests log in through the z-admin Login
 * form on a new browser. Several tests post wizard steps in order and then commit the working
 * configuration through CommitConfig.aspx before reading main.aspx or the saved files. Tests of
 * one xUnit collection run one at a time against the same fixture instance.
 */
using System;
using System.Text;
using Xunit;

namespace Admin.Tests
{
    /// <summary>
    /// The admin's jobs as a browser does them against the running shop: the WebForms admin (admin/*.aspx with the
    /// controls and modules the configuration names) and the ZAdmin MVC area (/z-admin).
    /// </summary>
    [Collection("admin shop")]
    public class AdminJobTests
    {
        /// <summary>
        /// The fixture instance xUnit hands to the constructor; every test of the "admin shop"
        /// collection gets this same instance.
        /// </summary>
        private readonly AdminShopFixture f;

        public AdminJobTests(AdminShopFixture fixture) => f = fixture;

        [Fact]
        public void AdminShowsTheConfiguredTabsListsTreeAndTerminal()
        {
            var a = f.Administrator();
            // The admin shell must name every configured tab and group, from the getting-started
            // tab through to the commit button.
            string shell = a.Get("admin/admin.aspx").Body;
            foreach (string text in new[] { "Getting started", "Content", "Shop", "System", "Basic setup", "Commit changes" })
                Assert.Contains(text, shell);
            // The global text list must show the key and link each text to its details page
            // through Details.aspx with load=textdetails.
            string texts = a.Get("admin/admin.aspx?load=GlobalTexts").Body;
            Assert.Contains("TXT_EVVILIX_TITLE", texts);
            Assert.Contains("Details.aspx?load=textdetails", texts);
            Assert.Contains("Administrator", a.Get("admin/admin.aspx?load=Users").Body);
            Assert.Contains("Nets Netaxept", a.Get("admin/Pages/TerminalConfig.aspx").Body);
            // The reply is not checked; this load of PageDetails for module front is made before
            // the tree is read, and the tree is then expected to hold moduledetails links.
            a.Get("admin/admin.aspx?page_action=load&page_actiondata=PageDetails&module=front");
            string tree = a.Get("admin/TreeControlAspx.aspx").Body;
            // The tree is written as script calls to zm.add.
            Assert.Contains("zm.add(", tree);
            Assert.Contains("load=moduledetails", tree);
            // The module's template list links each template by name ("Template:front-()"), which the tree resolves.
            string templates = a.Get(System.Text.RegularExpressions.Regex.Match(tree, "'Templates',\"JavaScript:parent.navigateDetails\\('/([^']*)'").Groups[1].Value).Body;
            // Takes the href of the link whose text is exactly front, without its leading slash;
            // it is HTML-decoded before the request because the href sits in markup, where & is
            // written &amp;.
            string edit = System.Text.RegularExpressions.Regex.Match(templates, "<A HREF='/([^']*)'>front</A>").Groups[1].Value;
            Assert.Contains("<b>Template - front-()</b>", a.Get(System.Net.WebUtility.HtmlDecode(edit)).Body);
        }

        [Fact]
        public void EditsStayInTheWorkingConfigurationUntilCommittedOrDiscarded()
        {
            var a = f.Administrator();
            // Saving a text makes the details page reply with a script that calls
            // parent.ReloadList, which is what this and later saves check for.
            Assert.Contains("parent.ReloadList", a.Post("admin/Details.aspx", "load=textdetails&action=save&name=TXT_ADMIN_COMMIT").Body);
            // Another administrator logging on is warned of the uncommitted changes.
            var other = f.NewBrowser();
            // The logon page is loaded first, then main.aspx gets the user id and a hash from
            // Shop.LogonHash of name and password; with the save above still uncommitted, the
            // reply redirects to admin/warning.aspx.
            other.Get("login.aspx");
            Assert.EndsWith("admin/warning.aspx", other.Post("main.aspx", "userid=administrator&pwd=" + Uri.EscapeDataString(Shop.LogonHash("administrator", AdminShopFixture.AdminPassword))).Location);
            // A successful commit replies with a page that calls ActionCancel ('commitconfig');
            // the committed text is then read back through a browser taken from the fixture again.
            Assert.Contains("ActionCancel ('commitconfig')", a.Get("admin/CommitConfig.aspx?action=commit").Body);
            Assert.Contains("TXT_ADMIN_COMMIT", f.Administrator().Get("admin/admin.aspx?load=GlobalTexts").Body);

            // A second text is saved and then discarded, so the check below can tell the two
            // actions apart.
            a.Post("admin/Details.aspx", "load=textdetails&action=save&name=TXT_ADMIN_DISCARD");
            Assert.Contains("ActionCancel ('commitconfig')", a.Get("admin/CommitConfig.aspx?action=discard").Body);
            string texts = f.Administrator().Get("admin/admin.aspx?load=GlobalTexts").Body;
            // After the discard only the uncommitted text is gone; the text committed earlier in
            // this test stays.
            Assert.DoesNotContain("TXT_ADMIN_DISCARD", texts);
            Assert.Contains("TXT_ADMIN_COMMIT", texts);
        }

        [Fact]
        public void BasicSetupWizardStepsThroughItsPagesAndSaves()
        {
            var a = f.Administrator();
            Assert.Contains("Logon and customers", a.Get("admin/BasicConfigWizard.aspx").Body);
            // Each post names the step it leaves in Page_ActionData together with that step's
            // fields, and the reply must show the next step: step 1 leads to Languages, step 2 to
            // E-mail, step 3 finishes and closes the window.
            Assert.Contains("Languages", a.Post("admin/BasicConfigWizard.aspx", "Page_Action=Next&Page_ActionData=1&BCLoginMode=0&BCGuestUserPriceMethod=Standard&BCOpenWebShop=on").Body);
            Assert.Contains("E-mail", a.Post("admin/BasicConfigWizard.aspx", "Page_Action=Next&Page_ActionData=2&BCEnable_en=en&BCWizDefaultCulture=en").Body);
            Assert.Contains("window.close()", a.Post("admin/BasicConfigWizard.aspx", "Page_Action=Finish&Page_ActionData=3&BCEMailSenderName_Value=Wizard+Sender").Body);
            // The sender name given in step 3 must show on the z-admin General page.
            Assert.Contains("Wizard Sender", a.Get("z-admin/Configuration/General").Body);
        }

        [Fact]
        public void CompanyInformationWizardSavesWhatTheShopsMenusShow()
        {
            const string wizard = "admin/CompInfoWizard.aspx";
            var a = f.Administrator();
            Assert.Contains("CompInfo_eMail_Value", a.Get(wizard).Body);
            // Steps 1 to 6 are posted in order with one group of company fields each; step 6
            // carries no fields and Finish is step 7.
            a.Post(wizard, "Page_Action=Next&Page_ActionData=1&CompInfo_eMail_Value=post%40kaffebua.example");
            a.Post(wizard, "Page_Action=Next&Page_ActionData=2&CompInfo_Phone_Value=22334455");
            a.Post(wizard, "Page_Action=Next&Page_ActionData=3&CompInfo_Name_Value=Kaffebua");
            a.Post(wizard, "Page_Action=Next&Page_ActionData=4&CompInfo_About_Type=Module&CompInfo_About_Title=Om+Kaffebua&CompInfo_About_Desc=Vi+brenner+kaffe");
            a.Post(wizard, "Page_Action=Next&Page_ActionData=5&CompInfo_Shipping_Type=Url&CompInfo_Shipping_Url=https%3A%2F%2Fkaffebua.example%2Flevering");
            a.Post(wizard, "Page_Action=Next&Page_ActionData=6");
            Assert.Contains("window.close", a.Post(wizard, "Page_Action=Finish&Page_ActionData=7&CompInfo_Returns_Type=Module&CompInfo_Returns_Title=Retur").Body);
            string page = a.Get("main.aspx").Body;
            // The menu shows the e-mail as a mailto link and the phone number as link text, each
            // with its label.
            Assert.Contains("<a href=\"mailto:post@kaffebua.example\">E-mail: post@kaffebua.example</a>", page);
            Assert.Contains(">Phone: 22334455</a>", page);
            // A Url-type entry links straight to the address given in step 5, while a Module-type
            // entry links to main.aspx?page=CompanyAbout and is named from the company name of
            // step 3.
            Assert.Contains("<a href=\"https://kaffebua.example/levering\">Delivery terms</a>", page);
            Assert.Contains("<a href=\"/main.aspx?page=CompanyAbout\">About Kaffebua</a>", page);
            // The module page uses the title and description from step 4, with exactly one newline
            // between heading and div.
            Assert.Contains("<h1>Om Kaffebua</h1>\n<div class=\"company\">Vi brenner kaffe</div>", a.Get("main.aspx?page=CompanyAbout").Body);
            Assert.Contains("<h1>Retur</h1>", a.Get("main.aspx?page=CompanyReturnTerms").Body);
        }

        [Fact]
        public void FrameWizardSavesTheColoursTheFrontShows()
        {
            const string wizard = "admin/FrameWizard.aspx";
            var a = f.Administrator();
            Assert.Contains("Layout_SelectedAction", a.Get(wizard).Body);
            // Choosing a new layout in step 1 must offer the StandardInfoBottom frame.
            Assert.Contains("StandardInfoBottom", a.Post(wizard, "Page_Action=Next&Page_ActionData=1&Layout_SelectedAction=new").Body);
            a.Post(wizard, "Page_Action=Next&Page_ActionData=2&Layout_MainFrame=StandardInfoBottom");
            Assert.Contains("FrameWiz_MainBgColor_ColorCode", a.Post(wizard, "Page_Action=Next&Page_ActionData=3").Body);
            // %23 is #, so the colours posted are #123456 for the main background and #654321 for
            // box frame 1.
            a.Post(wizard, "Page_Action=Next&Page_ActionData=4&FrameWiz_MainBgColor_ColorCode=%23123456&FrameWiz_BoxFrame1BgColor_ColorCode=%23654321");
            // Finish answers with a redirect to PopUpClose.aspx, so the Location header is checked
            // rather than the body.
            Assert.EndsWith("PopUpClose.aspx", a.Post(wizard, "Page_Action=Finish&Page_ActionData=5").Location);
            a.Get("admin/CommitConfig.aspx?action=commit");
            string page = f.Administrator().Get("main.aspx").Body;
            // The expected style lines contain tabs; the box frame 1 colour is expected on the
            // .boxbackground_dark class.
            Assert.Contains("BODY\t\t{ background-color: #123456;", page);
            Assert.Contains(".boxbackground_dark\t\t{ background-color: #654321;", page);
        }

        [Fact]
        public void HomePageWizardSavesThePromotionsTheFrontPageShows()
        {
            const string wizard = "admin/WizardHomePage.aspx";
            var a = f.Administrator();
            // The footer's buttons submit the page's own form wizardinput, so no other form may hold it.
            string step1 = a.Get(wizard).Body;
            Assert.StartsWith("<form id=\"wizardinput\"", step1.Substring(step1.IndexOf("<form")));
            // promo.gif is uploaded to the Images area before the wizard so that step 2 can name
            // it as imagebottom.
            a.Send("admin/FileUpload.aspx?filearea=Images&filename=promo.gif", Browser.File("UploadFile", "promo.gif", Encoding.ASCII.GetBytes("GIF89a promo")));
            // The TxtImg layout leads to a step whose form has a texttop field.
            Assert.Contains("name=\"texttop\"", a.Post(wizard, "wizardstep=1&wizardaction=next&hplayout=TxtImg").Body);
            Assert.Contains("window.close()", a.Post(wizard, "wizardstep=2&wizardaction=finish&texttop=Kaffe+i+dag&imagebottom=promo.gif").Body);
            a.Get("admin/CommitConfig.aspx?action=commit");
            // The front page must show the promotion text on top and the uploaded image below,
            // served from /Cache/fusion/images/.
            Assert.Contains("<div id=\"promo\"><div class=\"promotop\"><span>Kaffe i dag</span></div><div class=\"promobottom\"><img src=\"/Cache/fusion/images/promo.gif\" /></div></div>",
                            f.Administrator().Get("main.aspx").Body);
        }

        [Fact]
        public void ErpIntegrationSettingsAreSavedOnlyWithANumericOrderType()
        {
            const string details = "admin/Details.aspx?load=vbusinessconfigdetails";
            var a = f.Administrator();
            // A non-numeric order type x is refused with a conversion message.
            Assert.Contains("Cannot convert OrderType", a.Post(details, "action=save&shoppingchartid=CartRef&ordertype=x").Body);
            // After the refusal the cart id field is still empty, so none of the posted settings
            // were kept.
            Assert.Matches("name=\"shoppingchartid\"[^>]* value=\"\"", a.Get(details).Body);
            // With the numeric order type 2 the same post is saved, and the cart id CartRef is
            // shown afterwards.
            Assert.Contains("The changes are saved.", a.Post(details, "action=save&shoppingchartid=CartRef&ordertype=2").Body);
            Assert.Matches("name=\"shoppingchartid\"[^>]* value=\"CartRef\"", a.Get(details).Body);
        }

        [Fact]
        public void OrderStatusListDeletesTheSelectedStatus()
        {
            const string details = "admin/Pages/SAdm_OrderStatusDetails.aspx";
            var a = f.Administrator();
            // An empty itemselected makes the save create a new status named Shipped.
            Assert.Contains("OrderStatus is saved!", a.Post(details, "action=save&itemselected=&name=Shipped").Body);
            Assert.Contains(">Shipped</option>", a.Get("admin/admin.aspx?load=OrderStatus").Body);
            // The list's Delete button loads the details page with the selected status.
            a.Get(details + "?action=delete&itemselected=Shipped");
            // After the delete, the status list no longer offers Shipped.
            Assert.DoesNotContain(">Shipped</option>", a.Get("admin/admin.aspx?load=OrderStatus").Body);
        }

        [Fact]
        public void FirstPageContentOpensTheLayoutWizardWhosePreviewsAreStyledAndWhichSavesOnCommit()
        {
            const string wizard = "admin/FPLayoutWizard.aspx";
            var a = f.Administrator();
            // The link's quotes appear HTML-encoded as &#39;, so the expected text is written in
            // that form.
            Assert.Contains("GotoPage&#39;, &#39;Admin_FirstPageAssign&#39;", a.Get("admin/FirstPage.aspx").Body);
            Assert.Contains("<p>Assign the layout to a site.</p>", a.Get("admin/FirstPageAssign.aspx").Body);
            Assert.Contains("<p>First page content</p>", a.Get("admin/FirstPageContent.aspx?module=Start").Body);
            // Next on the content page redirects into the layout wizard for module Start, which
            // the GET below opens before any step is posted.
            Assert.EndsWith(wizard + "?Module=Start", a.Post("admin/FirstPageContent.aspx?module=Start", "Page_Action=Next").Location);
            a.Get(wizard + "?Module=Start");
            string frames = a.Post(wizard, "Page_Action=Next&Page_ActionData=1&Layout_SelectedAction=new").Body;
            Assert.Contains("<table class=\"PreviewFirstpage\">", frames);
            // The page links the stylesheet that draws the previews' cells (without it the choices are bare radio buttons).
            string css = System.Text.RegularExpressions.Regex.Match(frames, "<link href=\"([^\"]+)\" type=\"text/css\"").Groups[1].Value;
            // The stylesheet href is relative to admin/, and it must give the preview table's
            // cells a border.
            Assert.Matches("\\.PreviewFirstpage td \\{[^}]*border", a.Get("admin/" + css).Body);
            a.Post(wizard, "Page_Action=Next&Page_ActionData=2&Layout_MainFrame=Info1");
            a.Post(wizard, "Page_Action=Next&Page_ActionData=3&Layout_ContentFrame=Content3L");
            // Finishing redirects back to the first page content page for module Start.
            Assert.EndsWith("admin/FirstPageContent.aspx?Module=Start", a.Post(wizard, "Page_Action=Finish&Page_ActionData=4&Layout_Name_Value=Start").Location);
            Assert.Contains("ActionCancel ('commitconfig')", a.Get("admin/CommitConfig.aspx?action=commit").Body);
            // The commit writes eShop.custom.config somewhere below fusion/Users beside the web
            // root; the first file found in any subfolder is read.
            string saved = System.IO.File.ReadAllText(System.IO.Directory.GetFiles(System.IO.Path.Combine(f.WebRoot, "..", "fusion", "Users"),
                "eShop.custom.config", System.IO.SearchOption.AllDirectories)[0]);
            // The saved configuration must hold the content name Start_Content and the chosen
            // content frame Content3L.
            Assert.Contains("<TextValue>Start_Content</TextValue>", saved);
            Assert.Contains("<TextValue>Content3L</TextValue>", saved);

            // Copy: the new first page starts from the chosen one (here its description), not from the frame template.
            string ModuleDetails(string module)
            {
                // Loads the module into the admin, then reads the tree for the moduledetails link
                // and returns that details page with the itemguid found there.
                a.Get("admin/admin.aspx?page_action=load&page_actiondata=PageDetails&module=" + module);
                return "admin/Details.aspx?load=moduledetails&itemguid=" + System.Text.RegularExpressions.Regex.Match(a.Get("admin/TreeControlAspx.aspx").Body, "load=moduledetails&itemguid=([^']+)'").Groups[1].Value;
            }
            // The description set on Start is what the copy below must carry over.
            Assert.Contains("The changes are saved.", a.Post(ModuleDetails("Start"), "action=save&description=Kaffe+layout").Body);
            Assert.Contains("Layout_CopyFirstPage", a.Get(wizard).Body);
            // This time step 1 copies the existing first page Start instead of starting a new
            // layout.
            a.Post(wizard, "Page_Action=Next&Page_ActionData=1&Layout_SelectedAction=copy&Layout_CopyFirstPage=Start");
            a.Post(wizard, "Page_Action=Next&Page_ActionData=2&Layout_MainFrame=Info1");
            a.Post(wizard, "Page_Action=Next&Page_ActionData=3&Layout_ContentFrame=Content3L");
            Assert.EndsWith("Module=Start2", a.Post(wizard, "Page_Action=Finish&Page_ActionData=4&Layout_Name_Value=Start2").Location);
            // The new module Start2 must have the description of Start.
            Assert.Contains("Kaffe layout", a.Get(ModuleDetails("Start2")).Body);
        }

        [Fact]
        public void PluginPageInstallsAndUninstallsAPlugin()
        {
            var z = f.NewBrowser();
            // A correct z-admin logon answers with a 302 redirect.
            Assert.Equal(302, z.Post("z-admin/Login", "Username=administrator&Password=" + AdminShopFixture.AdminPassword).Status);
            Assert.Contains("/z-admin/Plugins/Plugin-Sleeknote/install", z.Get("z-admin/Plugins").Body);
            // Installing redirects back to the plug-in list, which then offers uninstall instead
            // of install.
            Assert.EndsWith("/z-admin/Plugins", z.Post("z-admin/Plugins/Plugin-Sleeknote/install", "").Location);
            Assert.Contains("/z-admin/Plugins/Plugin-Sleeknote/uninstall", z.Get("z-admin/Plugins").Body);
            // The plug-in's details page names its assembly.
            Assert.Contains("Plugin.Sleeknote.dll", z.Get("z-admin/Plugins/Plugin-Sleeknote").Body);
            z.Post("z-admin/Plugins/Plugin-Sleeknote/uninstall", "");
            // After the uninstall the list offers install again.
            Assert.Contains("/z-admin/Plugins/Plugin-Sleeknote/install", z.Get("z-admin/Plugins").Body);
        }

        [Fact]
        public void ZAdminShowsStatusSavesGeneralAndTemplatesAndCommits()
        {
            var z = f.NewBrowser();
            z.Post("z-admin/Login", "Username=administrator&Password=" + AdminShopFixture.AdminPassword);
            Assert.Contains("System status", z.Get("z-admin").Body);
            // The form sets every General field; %25Password%25 is %Password%.
            string general = "UseHttps=false&LoginMode=0&CreateCustomerYesNo=false&DirectOrder=false&UseGuestWebUserCache=false&SupportUnitAmount=false"
                             + "&DefaultDeliveryDays=2&SkipDeliveryOnWeekends=true&AdminEmail=admin%40shop.example&SenderEmail=shop%40shop.example"
                             + "&SenderName=ZAdmin+Sender&HtmlPart=false&OrderCopy=false&OrderCopyEmail=&MailUserPasswordTemplate=%25Password%25";
            Assert.Contains("ZAdmin Sender", z.Post("z-admin/Configuration/General", general).Body);
            // Commit answers with a 302 redirect, and the saved sender name is then read through a
            // browser taken from the fixture again.
            Assert.Equal(302, z.Get("z-admin/Configuration/Commit").Status);
            Assert.Contains("ZAdmin Sender", f.Administrator().Get("z-admin/Configuration/General").Body);
            Assert.Contains("\"success\":true", z.Post("z-admin/Templates/SaveTemplate", "filename=zadmintest.htx&content=" + Uri.EscapeDataString("<p>$z:text[TXT_EVVILIX_TITLE];</p>")).Body);
            // LoadTemplate must return the saved template exactly, not just contain it.
            Assert.Equal("<p>$z:text[TXT_EVVILIX_TITLE];</p>", z.Post("z-admin/Templates/LoadTemplate", "filename=zadmintest.htx").Body);
            Assert.Contains("\"front\"", z.Post("z-admin/Templates/ListAvailableTemplates", "").Body);
        }

        [Fact]
        public void ProductGroupsOfTheNewAdminOpenToThePreviewFeaturesGroup()
        {
            var z = f.NewBrowser();
            z.Post("z-admin/Login", "Username=administrator&Password=" + AdminShopFixture.AdminPassword);
            // Before the administrator belongs to PreviewFeatures, the product group page
            // redirects.
            Assert.Equal(302, z.Get("z-admin/Configuration/ProductGroups").Status);
            // The WebForms admin makes the group and puts the administrator in it (user group and web user editors).
            var a = f.Administrator();
            Assert.Contains("parent.ReloadList", a.Post("admin/Details.aspx", "load=usergroupdetails&action=save&name=PreviewFeatures").Body);
            // The user is saved with the password field left as asterisks and the groups
            // Administrators and PreviewFeatures (%3B is ;).
            Assert.Contains("User saved.", a.Post("admin/Details.aspx", "load=userdetails&itemselected=administrator&action=save&enabled=on"
                + "&username=Administrator&logonid=administrator&password=********&email=&usergroups=Administrators%3BPreviewFeatures").Body);
            // The logon is repeated after the group change, and the page then has to show its
            // content instead of redirecting.
            z.Post("z-admin/Login", "Username=administrator&Password=" + AdminShopFixture.AdminPassword);
            string groups = z.Get("z-admin/Configuration/ProductGroups").Body;
            Assert.Contains("Import from the ERP", groups);
            // Takes the number of the first group's sort__ field; the edit below runs only when
            // the list has a group.
            var id = System.Text.RegularExpressions.Regex.Match(groups, "name=\"sort__(\\d+)\"").Groups[1].Value;
            if (id.Length > 0)
                Assert.Contains("Admin memo", z.Post("z-admin/Configuration/ProductGroups/" + id, "Enabled=true&Memo=Admin+memo&Title.Values%5B0%5D.Value=Group").Body);
        }

        [Fact]
        public void UserDetailsAndListShowACompanyNameAsItWasWritten()
        {
            // Users 40 and 41 are deleted before being inserted again, so the test can run more
            // than once; 41 is a child of 40, whose name holds an ampersand.
            string sql = "DELETE FROM " + f.Name + ".WebUser WHERE WebUserNo IN (40, 41); INSERT INTO " + f.Name + ".WebUser (WebUserNo, ParentWebUserNo, "
                + "Name, LoginId, UserGroups, IsDisabledYesNo, IsLockedYesNo, ImportProfile) VALUES (40, 0, 'Berg & Sons AS', 'berg', 'Customers', 0, 0, 0), "
                + "(41, 40, 'Ola Berg', 'olaberg', 'Customers', 0, 0, 0)";
            // Runs the mariadb client as root over its socket and waits for it to end before the
            // pages are read.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("mariadb", "--protocol=socket -uroot -e \"" + sql + "\"") { UseShellExecute = false }).WaitForExit();
            var a = f.Administrator();
            // The parent's company name must appear on the child user's details page with &
            // escaped once, as &amp;.
            Assert.Contains(">Berg &amp; Sons AS</a>", a.Get("admin/Details.aspx?load=userdetails&itemselected=olaberg").Body);
            Assert.Contains(">Berg &amp; Sons AS</option>", a.Get("admin/admin.aspx?load=Users").Body);
        }

        [Fact]
        public void FileAreaUploadAndDownloadAndLicensingAsTheCodeDoesThem()
        {
            var a = f.Administrator();
            byte[] image = Encoding.ASCII.GetBytes("GIF89a admin test");
            // The upload's reply must contain itemselected, and the file must then be listed among
            // the image files.
            Assert.Contains("itemselected", a.Send("admin/FileUpload.aspx?filearea=Images&filename=admintest.gif", Browser.File("UploadFile", "admintest.gif", image)).Body);
            Assert.Contains("admintest.gif", a.Get("admin/admin.aspx?load=ImageFiles").Body);
            // The download must return the uploaded bytes exactly.
            Assert.Equal("GIF89a admin test", a.Get("admin/FileDownload.aspx?filearea=Images&filename=admintest.gif").Body);
            // The licence server's stand-in refuses the online update; no licence exists, so none is shown.
            Assert.Contains("License update failed.", a.Get("admin/Pages/LicensingDetails.aspx?UpdateLicense=true").Body);
            // With no licence, the licence download still answers 200.
            Assert.Equal(200, a.Get("admin/FileDownload.aspx?license=true&filename=evvilix.zlic").Status);
        }

        [Fact]
        public void AdminIsForAdministratorsOnlyAndRefusesMarkupInParameters()
        {
            var visitor = f.NewBrowser();
            // A visitor who is not logged in is sent toward ../login.aspx and never gets the admin
            // shell.
            string refused = visitor.Get("admin/admin.aspx").Body;
            Assert.Contains("../login.aspx", refused);
            Assert.DoesNotContain("Getting started", refused);
            Assert.Equal(302, visitor.Get("z-admin/Plugins").Status);
            // A wrong password answers 200 instead of redirecting, and z-admin keeps redirecting.
            Assert.Equal(200, visitor.Post("z-admin/Login", "Username=administrator&Password=wrong").Status);
            Assert.Equal(302, visitor.Get("z-admin/Plugins").Status);
            // %3Cb%3E is <b>; markup in a query parameter gets this refusal text, spelled as the
            // shop writes it.
            Assert.Contains("Invalid paramters", f.Administrator().Get("admin/TreeControlAspx.aspx?x=%3Cb%3E").Body);
        }
    }
}
