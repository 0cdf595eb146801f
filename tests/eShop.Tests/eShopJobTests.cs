using System;
using System.Data;
using System.IO;
using System.Linq;
using BindingFlags = System.Reflection.BindingFlags;
using System.Text.RegularExpressions;
using Evvilix.eShop.Adapter;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Cryptography;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Sys.Lib.Xml;
using Xunit;
using static eShop.Tests.ShopFixture;
using static Tests.Shared.FusionServer;

namespace eShop.Tests
{
    /// <summary>
    /// The adapter's jobs through a FusionClient, on the eShop the fixture creates. Each test logs on
    /// as the user it needs.
    /// </summary>
    public class eShopJobTests : IClassFixture<ShopFixture>
    {
        private readonly ShopFixture f;

        public eShopJobTests(ShopFixture fixture)
        {
            f = fixture;
            // All tests in the class share the one shop from the fixture. If its creation failed,
            // each test stops here with the error code, the message and the server output.
            Assert.True(f.Created.Head.ErrorCode == 0, f.Created.Head.ErrorCode + ": " + f.Created.Head.ErrorMessage + f.Output);
        }

        /// <summary>The web shop sends SHA1(lower(logon id) + password); the database holds its BCrypt hash.</summary>
        private static string Hash(string loginId, string password) => Crypto.GetShaHash(loginId.ToLower() + password);

        [Fact]
        public void CreateEshopMakesTheUserFilesAndDatabaseAndListsTheShop()
        {
            Assert.Equal("true", f.Created.Body["installsuccess"]);
            var custom = eShopConfiguration.ReadFromFile(Path.Combine(f.Home, "Config", "eShop.custom.config"));
            // The site named after the client carries the URL given when the shop was created.
            Assert.Equal("http://localhost:8080/", ((Url)((Site)custom.Sites[f.ClientName]).Urls[0]).Value);
            Assert.True(custom.ProductGroup.GetAllProductGroupItems().Count > 1);
            // The system jobs run under the administrator's logon; the shop's jobs need f.Shop().
            f.Admin();
            var list = (DataTable)Ok(f.Send("eShop.System", "GetEshopList")).Body["eshoplist"];
            Assert.Contains(list.Rows.Cast<DataRow>(), r => r.ItemArray.Contains(f.UserId));
            Assert.NotNull(Ok(f.Send("eShop.System", "SystemStatus")).Body["Status"]);
        }

        [Fact]
        public void AuthenticateLogsOnTheAdministratorAndRefusesOthersWithoutALicence()
        {
            f.Shop();
            // Web user 1 is the administrator. The password is sent in the same hashed form the
            // web shop uses.
            var user = (eShopUser)Ok(f.Send("eShop.WebUser", "Authenticate", "UserName", "administrator", "Password", Hash("administrator", AdminPassword))).Body["User"];
            Assert.True(user.IsMemberOfGroup("Administrators"));
            Assert.Equal(1, user.WebUserNo);
            Assert.Equal((int)eShopErrorCode.InvalidPassword, f.Send("eShop.WebUser", "Authenticate", "UserName", "administrator", "Password", Hash("administrator", "wrong")).Head.ErrorCode);
            // An unknown name is reported as such, even with an unhashed password.
            Assert.Equal((int)eShopErrorCode.InvalidUserName, f.Send("eShop.WebUser", "Authenticate", "UserName", "nobody", "Password", "x").Head.ErrorCode);
            // The guest is no administrator: the licence check runs, and the foreign licence file closes the shop.
            Assert.Equal(-9150, f.Send("eShop.WebUser", "Authenticate", "GuestWebUser", "2").Head.ErrorCode);
            // CanAuthenticate with the administrator's right password answers 0.
            Assert.Equal(0, f.Send("eShop.WebUser", "CanAuthenticate", "UserName", "administrator", "Password", Hash("administrator", AdminPassword)).Head.ErrorCode);
        }

        [Fact]
        public void LicenceChecksRefuseATamperedOrMissingLicence()
        {
            f.Shop();
            // The licence file belongs to the shared shop. Its text is kept and written back in
            // the finally block, so other tests still find it.
            string file = Path.Combine(f.Home, "License", "evvilix.zlic");
            string original = File.ReadAllText(file);
            try
            {
                // A licence wrapped as the adapter expects whose signature is not the licensor's.
                string key = (string)typeof(LicenseServices).GetField("LicensePublicParameters", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                var payload = new byte[] { 1, 0, 4, 9, 9, 9, 9, 0, 0, 0, 2, 60, 62 };
                using (var rijndael = new RijndaelEnhanced(key, -1, -1, -1, DigestAlgorithm.SHA256, null, 3))
                    File.WriteAllText(file, Convert.ToBase64String(rijndael.EncryptToBytes(payload)));
                // These methods report the bad format directly, while VerifyLicense folds it into
                // GeneralLicenseError.
                foreach (string method in new[] { "GetLicenseData", "GetShortLicenseData", "AuthorizeTransaction" })
                    Assert.Equal((int)eShopErrorCode.LicenseFormatError, f.Send("eShop.License", method).Head.ErrorCode);
                Assert.Equal((int)eShopErrorCode.GeneralLicenseError, f.Send("eShop.License", "VerifyLicense").Head.ErrorCode);
                // Saving a file that is no licence is refused and leaves the stored one.
                var attachments = new MessageAttachments();
                // The upload is the text that was in the file before this test replaced it.
                attachments.AddAttachment(new ByteAttachment("evvilix.zlic", System.Text.Encoding.UTF8.GetBytes(original)));
                Assert.Equal((int)eShopErrorCode.LicenseFormatError, f.Client.SendRequestMessage(new MessageBody(), "eShop.License", "SaveLicenseFile", 60000, attachments).Head.ErrorCode);
                // The file still holds the replaced content, not the upload.
                Assert.NotEqual(original, File.ReadAllText(file));

                // With no file at all, each method answers LicenseFileNotFound.
                File.Delete(file);
                foreach (string method in new[] { "GetLicenseData", "GetLicenseFile", "AuthorizeTransaction" })
                    Assert.Equal((int)eShopErrorCode.LicenseFileNotFound, f.Send("eShop.License", method).Head.ErrorCode);
                Assert.Equal((int)eShopErrorCode.GeneralLicenseError, f.Send("eShop.License", "VerifyLicense").Head.ErrorCode);
                // The failed check is mailed to the shop's administrator.
                Assert.NotNull(f.Mail("admin@shop.example", "is missing or invalid"));
            }
            finally
            {
                File.WriteAllText(file, original);
            }
        }

        [Fact]
        public void ConfigurationIsJoinedFromSystemAndCustomAndSavedAsAWorkingCopy()
        {
            f.Shop();
            var config = (eShopConfiguration)Ok(f.Send("eShop.Configuration", "GetConfiguration", "reload", true)).Body["config"];
            var site = (Site)config.Sites[f.ClientName];
            // The shop's site inherits from System.Site of the system configuration.
            Assert.Equal("en", site.DefaultCulture);
            Assert.Equal("Your password", config.Texts.GetText("TXT_FORGOTTEN_EMAIL_SUBJECT", "en"));

            // There is no working copy before the first save with working set.
            Assert.Null(Ok(f.Send("eShop.WebUser", "GetAdminLogonInfo")).Body["workingconfig"]);
            config.GeneralConfiguration.OrderSubject = "Order from the test";
            // Saving with working set writes a working copy. GetAdminLogonInfo then reports it,
            // while the customer configuration stays as it was.
            Ok(f.Send("eShop.Configuration", "SaveConfiguration", "config", config, "working", true));
            Assert.Equal("true", Ok(f.Send("eShop.WebUser", "GetAdminLogonInfo")).Body["workingconfig"]);
            var working = (eShopConfiguration)Ok(f.Send("eShop.Configuration", "GetConfiguration", "working", true)).Body["config"];
            Assert.Equal("Order from the test", working.GeneralConfiguration.OrderSubject);
            var custom = (eShopConfiguration)Ok(f.Send("eShop.Configuration", "GetCustomerConfiguration")).Body["config"];
            Assert.NotEqual("Order from the test", custom.GeneralConfiguration.OrderSubject);
        }

        [Fact]
        public void SystemConfigurationIsReadSavedAndJoinedUnderTheShopsOwn()
        {
            f.Shop();
            // Two separate fetches, so the copy kept for restoring is untouched by the change
            // below. The finally block writes it back for the other tests.
            var original = (eShopConfiguration)Ok(f.Send("eShop.Configuration", "GetSystemConfiguration")).Body["config"];
            var system = (eShopConfiguration)Ok(f.Send("eShop.Configuration", "GetSystemConfiguration")).Body["config"];
            Assert.NotNull(system.Sites["System.Site"]);
            system.UserGroups.Add(new UserGroup("Dealers", "Dealers of the shop"));
            Ok(f.Send("eShop.Configuration", "SaveSystemConfiguration", "config", system));
            try
            {
                // The system configuration is saved as eShop.system.config in the shop's Config
                // folder.
                Assert.Contains("Dealers", File.ReadAllText(Path.Combine(f.Home, "Config", "eShop.system.config")));
                var joined = (eShopConfiguration)Ok(f.Send("eShop.Configuration", "GetConfiguration")).Body["config"];
                // The joined configuration picks up the new system user group and still holds the
                // shop's own site.
                Assert.NotNull(joined.UserGroups["Dealers"]);
                Assert.NotNull(joined.Sites[f.ClientName]);
            }
            finally
            {
                Ok(f.Send("eShop.Configuration", "SaveSystemConfiguration", "config", original));
            }
        }

        [Fact]
        public void AChangedTemplateAddsTheModulesItIncludesToItsModule()
        {
            f.Shop();
            var config = (eShopConfiguration)Ok(f.Send("eShop.Configuration", "GetConfiguration", "working", true)).Body["config"];
            var notice = new Module("TestNotice", "A notice on the pages");
            // The implementation's name is the name of the template uploaded below.
            notice.Implementations.Add(new ModuleImplementation(ImplementationType.HtmlModule, "testnotice", "The notice template"));
            config.Modules.Add(notice);
            Ok(f.Send("eShop.Configuration", "SaveConfiguration", "config", config, "working", true));

            // The admin uploads testnotice.htx to the shop's Templates; the file area's channel tells eShop.Configuration.
            var attachments = new MessageAttachments();
            // The template includes the Footer module, and that include is what the configuration
            // should gain.
            attachments.AddAttachment(new ByteAttachment("testnotice.htx", System.Text.Encoding.UTF8.GetBytes("<div>Notice</div><z:include module=\"Footer\">")));
            Ok(f.Client.SendRequestMessage(Body("repository", "eShop." + f.ClientName, "filearea", "Templates"), "Fusion.Files", "PutFiles", 60000, attachments));
            Module Notice(eShopConfiguration c) => (Module)c.Modules["TestNotice"];
            // The change arrives through the file area's channel, after the upload returns. The
            // check is repeated for up to 15 seconds.
            Assert.True(Within(15, () => Notice((eShopConfiguration)Ok(f.Send("eShop.Configuration", "GetConfiguration", "working", true)).Body["config"])
                .IncludeModules.Cast<IncludeModule>().Any(m => m.Module == "Footer")));
            // The working copy the change was written to is committed as the shop's configuration.
            var working = (eShopConfiguration)Ok(f.Send("eShop.Configuration", "GetConfiguration", "working", true)).Body["config"];
            // Saving without working set commits the working copy as the shop's configuration.
            Ok(f.Send("eShop.Configuration", "SaveConfiguration", "config", working));
            var custom = (eShopConfiguration)Ok(f.Send("eShop.Configuration", "GetCustomerConfiguration")).Body["config"];
            Assert.Contains(Notice(custom).IncludeModules.Cast<IncludeModule>(), m => m.Module == "Footer");
        }

        [Fact]
        public void FilesOfTheServerAreSentAsAttachments()
        {
            f.Shop();
            string path = Path.Combine(f.Home, "Config", "eShop.custom.config");
            // Paths are separated by ";". The missing file is skipped without an error, so only
            // one attachment comes back.
            var reply = Ok(f.Send("eShop.Files", "GetFiles", "Files", path + ";" + path + ".missing"));
            Assert.Equal(1, reply.Attachments.AttachmentCount);
            Assert.Equal("eShop.custom.config", reply.Attachments[0].Name);
            // The attachment's content is a path to a received copy of the file.
            Assert.Equal(File.ReadAllText(path), File.ReadAllText((string)reply.Attachments[0].Content));
        }

        [Fact]
        public void TheShopsClientLogsOnGetsTheConfigurationFindsTheSiteAndSavesTheAdministratorsChanges()
        {
            // A web root with its own Config folder holds the logging configuration and a
            // connection for the shop's Fusion user with its plain password.
            string root = Path.Combine(f.WorkDir, "web"), config = Path.Combine(root, "Config");
            Directory.CreateDirectory(config);
            File.Copy(Path.Combine(f.WorkDir, "Config", "Logging.config"), Path.Combine(config, "Logging.config"));
            new ConfigFile<FusionConnectionConfig>(Path.Combine(config, "eShopConnection.config"))
                .SaveConfiguration(new FusionConnectionConfig { FusionServer = "localhost", User = f.UserId, PlainTextPassword = f.UserPassword });
            // CreateApplicationHost loads ShopClientHost from the bin folder of the web root.
            // Linking bin to the test's directory gives it the test assemblies.
            System.Diagnostics.Process.Start("ln", "-s '" + AppDomain.CurrentDomain.BaseDirectory + "' '" + Path.Combine(root, "bin") + "'").WaitForExit();
            var host = (ShopClientHost)System.Web.Hosting.ApplicationHost.CreateApplicationHost(typeof(ShopClientHost), "/", root);
            // The guest meets the licence check; the administrator logs on and works on a copy of the configuration, then commits it.
            try
            {
                Assert.Equal(new[] { "True", "eShop." + f.ClientName, f.ClientName, "False", "True", "Administrator", "True", "From the admin", "True" },
                    host.Run(f.Port, "http://localhost:8080/", Hash("administrator", AdminPassword)));
            }
            finally
            {
                // Unloading in finally keeps a failed run from leaving the application domain
                // loaded.
                AppDomain.Unload(host.Domain);
            }
            f.Shop();
            var custom = (eShopConfiguration)Ok(f.Send("eShop.Configuration", "GetCustomerConfiguration")).Body["config"];
            // The administrator's change reached the customer configuration.
            Assert.Equal("From the admin", custom.GeneralConfiguration.OrderSubject);
        }

        /// <summary>Saves a new web user through SaveUser and reads it back.</summary>
        private BrowseDataTable SaveUser(string loginId, string email, params (WebUserFields, object)[] fields)
        {
            // A new row is appended and made current with FetchLast before any value is set.
            var table = Users("");
            table.AddNewRow();
            table.FetchLast();
            // The defaults are set first and the caller's fields after them, so a caller's field
            // overrides a default. The password is the hash of the login id plus ".pw".
            foreach (var (field, value) in new (WebUserFields, object)[] { (WebUserFields.WebUserNo, 0), (WebUserFields.Name, loginId + " Nordmann"),
                (WebUserFields.LoginId, loginId), (WebUserFields.Password, Hash(loginId, loginId + ".pw")), (WebUserFields.EmailAddress, email),
                (WebUserFields.UserGroups, "Customers"), (WebUserFields.IsDisabledYesNo, 0), (WebUserFields.IsLockedYesNo, 0) }.Concat(fields))
                table.SetValue(field, value);
            Ok(f.Send("eShop.WebUser", "SaveUser", "Data", table));
            // The user is read back to get the numbers the server assigned on save.
            table = Users(loginId);
            Assert.True(table.FetchFirst());
            return table;
        }

        private BrowseDataTable Users(string loginId) =>
            (BrowseDataTable)Ok(f.Send("eShop.WebUser", "GetUserList", "Conditions", new FilterElements(new FilterCondition("LoginId", loginId)))).Body["Data"];

        private IMessage Authenticate(string loginId, string password) =>
            f.Send("eShop.WebUser", "Authenticate", "UserName", loginId, "Password", Hash(loginId, password));

        [Fact]
        public void WebUsersAreSavedListedVerifiedAndGetANewPasswordByMail()
        {
            f.Shop();
            var kari = SaveUser("kari", "kari@shop.example");
            // A new user becomes a customer in the ERP; a user under it becomes a contact of that customer.
            int customerNo = (int)kari.GetValue(WebUserFields.CustomerNo);
            Assert.True(customerNo > 0);
            Assert.Equal(1, kari.GetValue(WebUserFields.InErpYesNo));
            // With the parent web user and actor set, the new user gets a contact number under the
            // same customer.
            var contact = SaveUser("kari.contact", "kc@shop.example", (WebUserFields.ParentWebUserNo, kari.GetValue(WebUserFields.WebUserNo)),
                (WebUserFields.ParentActorNo, kari.GetValue(WebUserFields.ActorNo)));
            Assert.True((int)contact.GetValue(WebUserFields.ContactNo) > 0);
            Assert.Equal(customerNo, contact.GetValue(WebUserFields.CustomerNo));

            Assert.Equal(0, f.Send("eShop.WebUser", "VerifyLoginId", "LoginId", "kari").Head.ErrorCode);
            Assert.Equal(-9130, f.Send("eShop.WebUser", "VerifyLoginId", "LoginId", "ola").Head.ErrorCode);
            Assert.Equal(0, f.Send("eShop.WebUser", "VerifyEmailAddress", "EmailAddress", "kari@shop.example").Head.ErrorCode);

            // With GeneratePassword set, a new password is created and mailed together with the
            // logon id.
            Ok(f.Send("eShop.WebUser", "ForgottenPassword", "Email", "kari@shop.example", "GeneratePassword", "true"));
            string mail = f.Mail("kari@shop.example", "Logon id: kari");
            Assert.NotNull(mail);
            Assert.StartsWith("Subject: Your password", mail);
            // The mailed password replaced the old one: it passes the password check and meets the licence check.
            Assert.Equal((int)eShopErrorCode.InvalidPassword, Authenticate("kari", "kari.pw").Head.ErrorCode);
            // The password is taken from the "Password:" line of the mail.
            Assert.Equal(-9150, Authenticate("kari", Regex.Match(mail, "Password: (\\S+)").Groups[1].Value).Head.ErrorCode);
        }

        [Fact]
        public void LegacyPasswordsAreRehashedAtLogonAndPlainOnesHashedByHashAllUsersPasswords()
        {
            f.Shop();
            SaveUser("olav", "olav@shop.example");
            using (var db = f.Db())
            {
                // A password stored in the older salted SHA-1 form still verifies, and is stored again as BCrypt.
                db.ExecuteNonQuery("UPDATE WebUser SET Password = @Pwd WHERE LoginId = 'olav'", "@Pwd", Crypto.GenerateHashForPassword(Hash("olav", "olav.pw"), 3, null, 3));
                Assert.Equal(-9150, Authenticate("olav", "olav.pw").Head.ErrorCode);
                string stored = (string)db.ExecuteScalar("SELECT Password FROM WebUser WHERE LoginId = 'olav'");
                // The stored password is now a BCrypt hash, and the same client hash verifies
                // against it.
                Assert.True(Crypto.IsBCryptHash(stored) && Crypto.VerifyHash(Hash("olav", "olav.pw"), stored));

                // A plain-text password (from before version 2.6.5.6) is hashed by the upgrade's HashAllUsersPasswords.
                // The Database it works on only passes in process, as UpgradeEshop hands it on.
                db.ExecuteNonQuery("UPDATE WebUser SET Password = @Pwd WHERE WebUserNo = 1", "@Pwd", AdminPassword);
                // While the password is stored in plain text, the administrator's logon fails.
                Assert.Equal((int)eShopErrorCode.InvalidPassword, Authenticate("administrator", AdminPassword).Head.ErrorCode);
                // The handler gets the Database in the request body and a null session.
                using (var services = new WebUserServices(null, null))
                {
                    var request = new Message(MessageType.Request, Body("database", db), null, null);
                    var response = new Message(MessageType.Response, new MessageBody(), null, null);
                    typeof(WebUserServices).GetMethod("HashAllUsersPasswords", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(services, new object[] { request, response, services, null });
                    Assert.Equal(0, response.Head.ErrorCode);
                }
                // The administrator gets past the password check, and Ok asserts the logon
                // succeeds.
                Ok(Authenticate("administrator", AdminPassword));
            }
        }

        [Fact]
        public void OrderAttesterIsFoundAndAttestingAnOrderMailsTheAttester()
        {
            f.Shop();
            var per = SaveUser("per", "per@shop.example", (WebUserFields.AttestConfirmationYesNo, 1));
            int perNo = (int)per.GetValue(WebUserFields.WebUserNo);
            // Lise needs attestation, with Per as her attester.
            int liseNo = (int)SaveUser("lise", "lise@shop.example", (WebUserFields.RequireAttestation, 1), (WebUserFields.AttesterNo, perNo)).GetValue(WebUserFields.WebUserNo);
            var attester = Ok(f.Send("eShop.WebUser", "GetOrderAttester", "WebUserNo", liseNo)).Body;
            Assert.Equal(perNo, attester["AttesterNo"]);
            Assert.Equal(true, attester["RequireAttestation"]);
            Assert.Equal("per@shop.example", attester["Email"]);
            // A user with no attester needs no attestation.
            Assert.Equal(false, Ok(f.Send("eShop.WebUser", "GetOrderAttester", "WebUserNo", perNo)).Body["RequireAttestation"]);

            var table = (BrowseDataTable)Ok(f.Send("eShop.Order", "GetOrderTable")).Body["Data"];
            table.AddNewRow();
            table.FetchLast();
            table.SetValue(EvvilixOrderFields.WebUserNo, liseNo);
            table.SetValue(EvvilixOrderFields.OrderState, (int)EvvilixOrderState.ShoppingCart);
            table.SetValue(EvvilixOrderFields.BuyerName, "lise Nordmann");
            table.SetValue(EvvilixOrderFields.BuyerEmail, "lise@shop.example");
            int orderNo = (int)Ok(f.Send("eShop.Order", "SaveOrder", "Data", table)).Body["EvvilixOrderNo"];

            // Only the buyer and the buyer's attester may attest the order.
            Assert.Equal((int)eShopErrorCode.CanOnlyUpdateOwnRows, f.Send("eShop.Order", "AttestOrder", "EvvilixOrderNo", orderNo, "AttesterNo", 1, "OrderState", EvvilixOrderState.PendingAttest).Head.ErrorCode);
            // Per, Lise's attester, may attest. He is mailed with the order number and the buyer's
            // name, and the order moves to PendingAttest.
            Ok(f.Send("eShop.Order", "AttestOrder", "EvvilixOrderNo", orderNo, "AttesterNo", perNo, "OrderState", EvvilixOrderState.PendingAttest));
            string mail = f.Mail("per@shop.example", "Please attest order " + orderNo + " (lise Nordmann)");
            Assert.NotNull(mail);
            Assert.StartsWith("Subject: An order waits for your attestation", mail);
            var order = (BrowseDataTable)Ok(f.Send("eShop.Order", "GetOrder", "Conditions", new FilterElements(new FilterCondition("EvvilixOrderNo", orderNo)))).Body["Data"];
            Assert.True(order.FetchFirst());
            Assert.Equal((int)EvvilixOrderState.PendingAttest, order.GetValue(EvvilixOrderFields.OrderState));
        }

        /// <summary>Runs one of the adapter's scheduled tasks for the shop's user through the server's scheduler, now.</summary>
        private void RunTask(string task)
        {
            // Scheduling needs the administrator's logon, and the task is saved for the shop's
            // user. The task runs in the background after this returns, so callers poll for its
            // effect.
            f.Admin();
            Ok(f.Send("Fusion.User", "SaveScheduledTask", "userid", f.UserId, "tasks", new ScheduledTask(task, "eShop", "d", 1, DateTime.Now.AddSeconds(1))));
            Ok(f.Send("Fusion.System", "StartScheduler"));
            f.Shop();
        }

        private static bool Within(int seconds, Func<bool> condition)
        {
            // The condition is checked every 500 ms until it holds or the time runs out.
            for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; System.Threading.Thread.Sleep(500))
                if (condition()) return true;
            // A timeout returns false, so the assert fails and shows the server output.
            return false;
        }

        [Fact]
        public void ErpUsersAreImportedAndThoseGoneFromTheErpRemovedByTheScheduledTasks()
        {
            f.Shop();
            // Import profile 1: the customer number is the logon id, the password is mailed.
            var config = (eShopConfiguration)Ok(f.Send("eShop.Configuration", "GetConfiguration")).Body["config"];
            config.ImportProfiles.Add(new ImportProfile { ImportProfileNo = 1, Name = "Dealers", LogonIdType = LogonIdType.UseCustomerNo,
                PasswordType = PasswordType.GeneratePassword, SendLogonInfo = true, UserGroupsAsString = "Customers" });
            Ok(f.Send("eShop.Configuration", "SaveConfiguration", "config", config));
            // The ERP's customer 10001 got the profile today.
            Run("mariadb --protocol=socket -uroot -e 'UPDATE F0001.Actor SET ExtExpGr = 1, ChDt = " + DateTime.Now.ToString("yyyyMMdd") + " WHERE ActNo = 1001'");
            RunTask("Import_Users_From_Erp");
            // The import runs in the background, so this waits up to 30 seconds for the user to
            // appear.
            Assert.True(Within(30, () => Users("10001").FetchFirst()), f.Output);
            var imported = Users("10001");
            imported.FetchFirst();
            Assert.Equal(1001, imported.GetValue(WebUserFields.ActorNo));
            Assert.Equal("post@byggnord.no", imported.GetValue(WebUserFields.EmailAddress));
            Assert.NotNull(f.Mail("post@byggnord.no", "Logon id: 10001"));

            // A customer no longer in the ERP takes its web user with it.
            using (var db = f.Db()) db.ExecuteNonQuery("UPDATE WebUser SET CustomerNo = 99999 WHERE LoginId = '10001'");
            RunTask("Sync_Deleted_Erp_Users");
            // This waits up to 30 seconds for the web user to disappear.
            Assert.True(Within(30, () => !Users("10001").FetchFirst()), f.Output);
        }

        [Fact]
        public void ImportProfilesAreWrittenToTheErpsTexts()
        {
            f.Shop();
            string name = "Web dealers " + f.ClientName;
            // The profile's number, 77, is used as the text number when reading back the ERP text.
            var profiles = new ImportProfileCollection { new ImportProfile { ImportProfileNo = 77, Name = name } };
            Ok(f.Send("eShop.WebUser", "SyncErpImportProfile", "Profiles", profiles, "RestrictImportProfiles", true));
            // Single requires that exactly one text row holds the profile's name.
            var texts = (DataTable)Ok(f.Send("Business.Texts", "GetTexts", "params", new object[] { "TxtTp", "181", "TxtNo", "77" })).Body["Data"];
            Assert.Equal(name, texts.Rows.Cast<DataRow>().Single()["Txt"]);
        }

        [Fact]
        public void OrdersAreSavedReadCountedAndDeleted()
        {
            f.Shop();
            var table = (BrowseDataTable)Ok(f.Send("eShop.Order", "GetOrderTable")).Body["Data"];
            table.AddNewRow();
            table.FetchLast();
            table.SetValue(EvvilixOrderFields.WebUserNo, 1);
            table.SetValue(EvvilixOrderFields.OrderState, (int)EvvilixOrderState.ShoppingCart);
            table.SetValue(EvvilixOrderFields.Label, "Test order");
            table.SetValue(EvvilixOrderFields.BuyerName, "Ola Nordmann");
            table.SetValue(EvvilixOrderFields.DeliveryCity, "Oslo");
            // SaveOrder answers with the number the new order got.
            int orderNo = (int)Ok(f.Send("eShop.Order", "SaveOrder", "Data", table)).Body["EvvilixOrderNo"];
            Assert.True(orderNo > 0);

            // FetchLastOrder for web user 1 finds the order just saved, because tests in one class
            // run one after the other.
            var order = (BrowseDataTable)Ok(f.Send("eShop.Order", "GetOrder", "FetchLastOrder", true, "WebUserNo", 1)).Body["Data"];
            Assert.True(order.FetchFirst());
            Assert.Equal(orderNo, order.GetValue(EvvilixOrderFields.EvvilixOrderNo));
            // The addresses travel as XML in one column and come back split into their fields.
            Assert.Equal("Ola Nordmann", order.GetValue(EvvilixOrderFields.BuyerName));
            Assert.Equal("Oslo", order.GetValue(EvvilixOrderFields.DeliveryCity));
            Assert.Equal(true, Ok(f.Send("eShop.Order", "OrderExists", "Label", "Test order")).Body["OrderFound"]);

            // DeleteOrder takes the rows as GetOrder returns them, looked up by the order number.
            var rows = (BrowseDataTable)Ok(f.Send("eShop.Order", "GetOrder", "Conditions", new FilterElements(new FilterCondition("EvvilixOrderNo", orderNo)))).Body["Data"];
            Ok(f.Send("eShop.Order", "DeleteOrder", "Data", rows));
            Assert.Equal(false, Ok(f.Send("eShop.Order", "OrderExists", "OrderNo", orderNo)).Body["OrderFound"]);
        }

        [Fact]
        public void ProductGroupsComeFromTheErpAndKeepTheShopsSettings()
        {
            f.Shop();
            var groups = (ProductGroup)Ok(f.Send("eShop.Product", "GetProductGroups", "ErpSystem", ErpClientType.GalbemexBusiness)).Body["ProductGroup"];
            // Groups from the ERP keep the ERP's id as their own id. The root is item 0.
            var first = groups.GetAllProductGroupItems().First(g => g.Id > 0);
            Assert.Same(groups.RootItem, groups[0]);
            Assert.Equal(first.Id, first.ErpId);
            first.Enabled = false;
            first.SortOrder = 7;
            // Passing the shop's groups back merges them: the shop's SortOrder and Enabled are
            // kept over the ERP's data.
            var merged = (ProductGroup)Ok(f.Send("eShop.Product", "GetProductGroups", "ErpSystem", ErpClientType.GalbemexBusiness, "ProductGroup", groups)).Body["ProductGroup"];
            var again = merged[first.Id];
            Assert.Equal(7, again.SortOrder);
            // Groups below the main level (all of Business's) take the shop's visibility.
            Assert.False(again.Enabled);
            Assert.Equal((int)eShopErrorCode.IllegalParameter, f.Send("eShop.Product", "GetProductGroups", "ErpSystem", (ErpClientType)9).Head.ErrorCode);
        }

        [Fact]
        public void UpgradeEshopUpgradesTheDatabaseAndKeepsTheShop()
        {
            f.Admin();
            var reply = f.Send("eShop.System", "UpgradeEshop", "erp", "Business", "name", f.ClientName, "url", "http://localhost:8080/",
                "dbconnectionserver", SqlServer, "dbconnectionlogin", "sa", "dbconnectionpassword", SaPassword, "dbconnectionname", "F0001",
                "zpiderdbpassword", SaPassword);
            // The upgrade gives the shop's Fusion user a new password, which is stored in the
            // fixture. Without it, the logon below and those of later tests in the class would
            // fail.
            Assert.True(reply.Head.ErrorCode == 0, reply.Head.ErrorCode + ": " + reply.Head.ErrorMessage);
            // The upgrade gives the shop's Fusion user a new password.
            f.UserPassword = (string)reply.Body["password"];
            f.Shop();
            var user = (eShopUser)Ok(f.Send("eShop.WebUser", "Authenticate", "UserName", "administrator", "Password", Hash("administrator", AdminPassword))).Body["User"];
            Assert.Equal(1, user.WebUserNo);
        }

        [Fact]
        public void CreditControlLetsTheOrderThroughWhenTheShopHasItOffAndDocumentsAnswer()
        {
            f.Shop();
            Assert.Equal(CreditControlCodes.Ok, Ok(f.Send("eShop.Order", "OrderCreditControl", "CustomerNo", 10001, "OrderTotal", 100m, "CreditCardEnabled", false)).Body["CreditControl"]);
            Assert.IsType<BrowseDataTable>(Ok(f.Send("eShop.Document", "GetDocuments")).Body["Data"]);
        }
    }
}
