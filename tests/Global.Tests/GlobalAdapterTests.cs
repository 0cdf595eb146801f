/*
 * Runs the Global adapter's services end to end against a demo ERP database, with each request
 * sent through the Fusion server the way the shop sends it. The tests share one GlobalFixture. It
 * supplies Send, the work folder, the Admin/Shop logon switches and the SQL helper that reads rows
 * back as tab-separated text. Each test calls a service, checks the reply body, and often checks
 * the database directly. Any test that changes shared data (SubSystemInfo rows, extra databases,
 * users, the logon) undoes it in a finally block, so later tests still see the 7.50 demo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Messaging;
using Xunit;
using static Global.Tests.GlobalFixture;
using static Tests.Shared.FusionServer;

namespace Global.Tests
{
    /// <summary>The Global adapter's jobs, each sent through the Fusion server as the shop sends it.</summary>
    public class GlobalAdapterTests : IClassFixture<GlobalFixture>
    {
        /// <summary>
        /// One fixture instance is shared by every test in the class, so a change a test leaves
        /// behind is seen by every test after it.
        /// </summary>
        private readonly GlobalFixture f;

        public GlobalAdapterTests(GlobalFixture fixture)
        {
            f = fixture;
        }

        /// <summary>
        /// Fails the test unless a reply came back with ErrorCode 0. The failure message carries
        /// the code and the server's message, and is blank when the reply is null.
        /// </summary>
        private IMessage Ok(string service, string method, IMessageBody body = null)
        {
            var reply = f.Send(service, method, body);
            Assert.True(reply != null && reply.Head.ErrorCode == 0, reply?.Head.ErrorCode + " " + reply?.Head.ErrorMessage);
            return reply;
        }

        /// <summary>
        /// Reads the DataTable the service put under key (by default "Data") and returns its rows
        /// as an array, so callers can use Single, Length and Select on them.
        /// </summary>
        private static DataRow[] Rows(IMessage reply, string key = "Data") => ((DataTable)reply.Body[key]).Rows.Cast<DataRow>().ToArray();

        // What the setup wizard (032) sends: no model folder (.\global.adapter), no provider.
        private static MessageBody Database() => Body("Server", "127.0.0.1", "Source", "GlobalDemo", "Owner", "dbo", "LoginId", "sa", "Password", SaPassword);

        [Fact]
        public void TheNewestBuildPicksTheModelAndOldBuildsAreRefused()
        {
            // With only the demo's own build present, the adapter picks the 7.50 model.
            var reply = Ok("Global.System", "CheckConnection", Database());
            Assert.Equal(7, reply.Body["MajorVersion"]);
            Assert.Equal(50, reply.Body["MinorVersion"]);
            try
            {
                // A row with a later SystemDate becomes the newest build, so the next
                // CheckConnection has to choose a model from it.
                Sql("INSERT INTO SubSystemInfo VALUES (1, '722.1', '2030-01-01')");
                Assert.Equal(2, f.Send("Global.System", "CheckConnection", Database()).Head.ErrorCode); // no 7.20 model shipped
                // The build is moved to an older number; this one is refused, and the error
                // message begins with "Database version".
                Sql("UPDATE SubSystemInfo SET Build = '318.9' WHERE Build = '722.1'");
                reply = f.Send("Global.System", "CheckConnection", Database());
                Assert.Equal(2, reply.Head.ErrorCode);
                Assert.StartsWith("Database version", reply.Head.ErrorMessage);
            }
            finally
            {
                // The inserted rows are removed by their SystemDate, so the other tests see the
                // 7.50 build again.
                Sql("DELETE FROM SubSystemInfo WHERE SystemDate = '2030-01-01'");
            }
        }

        [Fact]
        public void SetupConnectionCopiedTheConfigAndMadeTheImportProfileTable()
        {
            // The fixture's SetupConnection for shop.user copied the 7.50 model config into that
            // user's folder and created the import profile table in the demo schema.
            Assert.True(File.Exists(Path.Combine(f.WorkDir, "Users", "shop.user", "Global", "Config", "global.7.50.database.model.config")));
            Assert.Equal("1", Sql("SELECT COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA = 'globaldemo' AND TABLE_NAME = 'evvilixImportProfile'"));
            // An upgrade that fails (a login that may read a new company's database but not add the adapter's tables) is reported.
            Sql("CREATE DATABASE GlobalNew; CREATE TABLE GlobalNew.SubSystemInfo AS SELECT * FROM SubSystemInfo; CREATE USER reader IDENTIFIED BY 'Reader.1'; GRANT SELECT ON GlobalNew.* TO reader");
            try
            {
                // Takes the shop connection's database subconnection and points it at the new
                // database with the SELECT-only login. SetupConnection cannot add its table there,
                // and the reply carries error code 2.
                var database = Connections().GetSubconnection(0);
                database.Source = "GlobalNew";
                database.LogonId = "reader";
                database.Password = "Reader.1";
                Assert.Equal(2, f.Send("Global.System", "SetupConnection", Body("Connection", database)).Head.ErrorCode);
            }
            finally
            {
                // Drops the extra database and login even when the assertion fails, since the
                // fixture's server is reused.
                Sql("DROP DATABASE GlobalNew; DROP USER reader");
            }
        }

        [Fact]
        public void CountryAndCreditControl()
        {
            // The two-letter ISO code SE comes back as the country number 752.
            Assert.Equal(752, Ok("Global.System", "GetCountryInfo", Body("CountryTwoLetterISO", "SE")).Body["CountryNo"]);
            var credit = Ok("Global.System", "GetCreditControl", Body("CustomerNo", 10001)).Body;
            Assert.Equal(50000m, credit["CustomerCreditLimit"]);
            Assert.Equal(12000m, credit["CustomerReceivable"]);
            Assert.Equal(427.5m, credit["CustomerOrderBalance"]);
            Assert.Equal(false, credit["CustomerCreditBlock"]);
            // The second demo customer is credit-blocked, unlike 10001 above.
            Assert.Equal(true, Ok("Global.System", "GetCreditControl", Body("CustomerNo", 10002)).Body["CustomerCreditBlock"]);
        }

        [Fact]
        public void PricesComeFromThePriceLookupOrTheQuickPath()
        {
            // 7.50: the Global server's price lookup, discounts (10 %, 5 %) compounded on price list 1.
            var price = (ArticlePrice)Ok("Global.Article", "GetPrice", Body("Price", new ArticlePrice("H-100", 10001, 1))).Body["Price"];
            // At 7.50 the discounts compound: 200 × 0.90 × 0.95 = 171. With 25 % VAT the gross
            // price is 171 × 1.25 = 213.75.
            Assert.Equal(171m, Math.Round(price.CustomerPrice, 2));
            Assert.Equal(213.75m, Math.Round(price.CustomerGrossPrice, 2));
            Assert.Equal(200m, Math.Round(price.Price, 2));
            Assert.Equal(25m, price.VatPercent);
            Assert.Equal("NOK", price.Currency);

            // A customer in EUR without VAT, price list 2 and 20 %: in euro, no VAT.
            var list = new Hashtable { { "S-300", new ArticlePrice("S-300", 10002, 1) } };
            // A Hashtable of ArticlePrice keyed by article number is priced in one call, and the
            // same keys come back under "PriceList".
            price = (ArticlePrice)((IDictionary)Ok("Global.Article", "GetPrice", Body("PriceList", list, "Method", PriceCalculationMethod.Price750)).Body["PriceList"])["S-300"];
            Assert.Equal("EUR", price.Currency);
            Assert.Equal(0m, price.VatPercent);
            // The expected net price is 75 / 11.5 = 6.5217…, then × 0.8 = 5.2174, which rounds to
            // 5.22.
            Assert.Equal(Math.Round(75m / 11.5m * 0.8m, 2), Math.Round(price.CustomerPrice, 2));

            // Any other method: the list price from the database, without the Global server.
            price = (ArticlePrice)Ok("Global.Article", "GetPrice", Body("Price", new ArticlePrice("H-100", 10001, 1), "Method", PriceCalculationMethod.Gross)).Body["Price"];
            // Gross skips the discounts, so the result is the list price 200, and 250 once 25 %
            // VAT is added.
            Assert.Equal(200m, price.CustomerPrice);
            Assert.Equal(250m, price.CustomerGrossPrice);
        }

        [Fact]
        public void BeforeBuild750PricesComeFromTheArticleComponent()
        {
            // Switches to the admin logon so a second user can be created. The finally block calls
            // f.Shop(), which restores the shop logon even when an assertion fails.
            f.Admin();
            try
            {
                Ok("Fusion.User", "SaveUser", Body("userid", "shop729", "password", "shop-secret1", "roles", "User,GlobalReader,GlobalWriter"));
                Ok("Fusion.User", "SaveConnections", Body("userid", "shop729", "connections", Connections()));
                // Saving and setting up the connections gives shop729 its own Config folder,
                // holding only the 7.50 model config.
                Ok("Fusion.User", "SetupConnections", Body("userid", "shop729"));
                string config = Path.Combine(f.WorkDir, "Users", "shop729.user", "Global", "Config");
                // The 7.50 config is copied under the 7.20 name, so the 729.9 build inserted next
                // has a model to load for this user only.
                File.Copy(Path.Combine(config, "global.7.50.database.model.config"), Path.Combine(config, "global.7.20.database.model.config"), true);
                Sql("INSERT INTO SubSystemInfo VALUES (1, '729.9', '2030-01-01')");
                // The logon comes after the build row is inserted, so shop729's session is set up
                // against the older build.
                Assert.True(f.Client.Logon("shop729", "shop-secret1"), f.Client.Errors.LatestErrorString);
                var price = (ArticlePrice)Ok("Global.Article", "GetPrice", Body("Price", new ArticlePrice("H-100", 10001, 1), "Method", PriceCalculationMethod.Price)).Body["Price"];
                Assert.Equal(171m, Math.Round(price.CustomerPrice, 2));
                Assert.Equal(213.75m, Math.Round(price.CustomerGrossPrice, 2));
                Assert.Equal(200m, price.Price);
                Assert.Equal(10m, price.Discount1);
                Assert.Equal("NOK", price.Currency);
            }
            finally
            {
                Sql("DELETE FROM SubSystemInfo WHERE SystemDate = '2030-01-01'");
                f.Shop();
            }
        }

        [Fact]
        public void StockIsTheAvailableQuantityOfTheCustomersWarehouse()
        {
            // A null warehouse lets the adapter use the customer's own warehouse, which is
            // warehouse "1" with 35 available.
            var stock = (ArticleStock)Ok("Global.Article", "GetStock", Body("Stock", new ArticleStock("H-100", 10001, null))).Body["Stock"];
            Assert.Equal(35m, stock.AvailableStock);
            Assert.Equal("1", stock.WarehouseNo);
            // For D-200 the Stock entry comes back null instead of a zero quantity.
            Assert.Null(Ok("Global.Article", "GetStock", Body("Stock", new ArticleStock("D-200", 10001, null))).Body["Stock"]);
        }

        [Fact]
        public void ArticlesAreSearchedInTheCustomersLanguageAndFilteredByGroup()
        {
            // The search value matches only H-100, and its name comes back in the en-GB text.
            var found = Rows(Ok("Global.Article", "GetArticles", Body("SearchValue", "hammer", "LanguageId", "en-GB", "MaxRecords", 10)));
            Assert.Equal("H-100", Assert.Single(found)["ArticleNo"]);
            Assert.Equal("Claw hammer 500 g", found[0]["Name"]);
            // Each body key filters on its own: main group 2, freight articles only, and the
            // add-on article list of D-200.
            Assert.Equal(new[] { "S-300" }, Rows(Ok("Global.Article", "GetArticles", Body("AllowMainGroups", new List<int> { 2 }))).Select(r => r["ArticleNo"]));
            Assert.Equal(new[] { "F-900" }, Rows(Ok("Global.Article", "GetArticles", Body("FreightArticles", true))).Select(r => r["ArticleNo"]));
            Assert.Equal(new[] { "S-300" }, Rows(Ok("Global.Article", "GetArticles", Body("AddonArticle", "D-200"))).Select(r => r["ArticleNo"]));

            var groups = Ok("Global.Article", "GetProductGroups").Body;
            Assert.Equal(3, ((DataTable)groups["MainGroup"]).Rows.Count);
            Assert.Equal(3, ((DataTable)groups["SubGroup"]).Rows.Count);
        }

        [Fact]
        public void CurrencyAndArticleValues()
        {
            // CurrencyInfo for NOK carries its ERP currency number and the rounding amount 0.05.
            var currency = (CurrencyInfo)Ok("Global.Article", "GetCurrencyInfo", Body("Currency", "NOK")).Body["CurrencyInfo"];
            Assert.Equal(1, currency.CurrencyNumber);
            Assert.Equal(0.05m, currency.TruncateAmount1);
            // With a Culture, the column is read in that language. Without one, as for
            // PictureFile, the stored value comes back as it is.
            Assert.Equal("Snickarhammare 500 g", Ok("Global.Article", "GetArticleValue", Body("ArticleNo", "H-100", "ColumnName", "ArticleName", "Culture", "sv-SE")).Body["DataValue"]);
            Assert.Equal("H-100.jpg", Ok("Global.Article", "GetArticleValue", Body("ArticleNo", "H-100", "ColumnName", "PictureFile")).Body["DataValue"]);
            // Asking with ShowOnWeb 1 gives a null value for S-301.
            Assert.Null(Ok("Global.Article", "GetArticleValue", Body("ArticleNo", "S-301", "ColumnName", "Name", "ShowOnWeb", 1)).Body["DataValue"]);
        }

        [Fact]
        public void CustomersContactsAndAddressesAreReadAndVerified()
        {
            Assert.Equal(true, Ok("Global.Customer", "VerifyCustomer", Body("CustomerNo", 10002)).Body["Exists"]);
            // Customer 10002 exists, but once WithImportProfile is set it no longer counts,
            // because it has no import profile.
            Assert.Equal(false, Ok("Global.Customer", "VerifyCustomer", Body("CustomerNo", 10002, "WithImportProfile", true)).Body["Exists"]);
            Assert.Equal(false, Ok("Global.Customer", "VerifyContact", Body("ContactNo", 99)).Body["Exists"]);
            // Only one customer has an import profile number above zero.
            var customers = Rows(Ok("Global.Customer", "GetCustomer", Body("Conditions", new FilterElements { new FilterCondition("ImportProfile", ">", 0) })));
            Assert.Equal("NO", Assert.Single(customers)["CountryCode"]);
            Assert.Equal(2, Rows(Ok("Global.Customer", "GetContact", Body("Conditions", new FilterElements { new FilterCondition("CustomerNo", 10001) }))).Length);
            Assert.Equal(2, Rows(Ok("Global.Customer", "GetDeliveryAddress", Body("CustomerNo", 10001))).Length);
            Assert.Equal("Svensk Bygg AB", Ok("Global.Customer", "GetActorValue", Body("CustomerNo", 10002, "ColumnName", "Name")).Body["DataValue"]);
            Assert.Equal("sven@svenskbygg.se", Ok("Global.Customer", "GetActorValue", Body("ContactNo", 3, "ColumnName", "EmailAddress")).Body["DataValue"]);
            // Sent without Ok so that only the error code is checked; this body carries nothing to
            // assert.
            Assert.Equal(0, f.Send("Global.Customer", "SupportImportProfile").Head.ErrorCode);
        }

        [Fact]
        public void CustomersAndContactsAreSavedThroughTheGlobalServerByColumnId()
        {
            var table = new DataTable("WebUser");
            // The columns are untyped strings. CustomerNo 0 asks for a new customer, and the next
            // number is 10003.
            foreach (var column in new[] { "CustomerNo", "Name", "CompanyNo", "Password", "CountryNo" }) table.Columns.Add(column);
            table.Rows.Add(0, "Ny Kunde AS", "999888777", "secret", "SE");
            int customerNo = (int)Ok("Global.Customer", "SaveCustomer", Body("Data", table)).Body["CustomerNo"];
            Assert.Equal(10003, customerNo);
            // The country's ISO code is written as the ERP's country number; the password is not written.
            Assert.Equal("Ny Kunde AS\t999888777\t752\tNULL\t1", Sql("SELECT Name, OrgNo, CountryNo, Password, CurrencyNo FROM Customer WHERE CustomerNo = 10003"));
            // Sending the returned number back updates the same row instead of adding one.
            table.Rows[0]["CustomerNo"] = customerNo;
            table.Rows[0]["Name"] = "Ny Kunde AB";
            Assert.Equal(customerNo, Ok("Global.Customer", "SaveCustomer", Body("Data", table)).Body["CustomerNo"]);
            Assert.Equal("Ny Kunde AB", Sql("SELECT Name FROM Customer WHERE CustomerNo = 10003"));

            var contact = new DataTable("WebUser");
            foreach (var column in new[] { "ContactNo", "CustomerNo", "Name", "Title" }) contact.Columns.Add(column);
            // ContactNo 0 adds a contact to the new customer, and it is given number 4.
            contact.Rows.Add(0, customerNo, "Nina Ny", "Innkjøper");
            Assert.Equal(4, Ok("Global.Customer", "SaveContact", Body("Data", contact)).Body["ContactNo"]);
            Assert.Equal("10003\tNina Ny", Sql("SELECT CustomerNo, Name FROM Contact WHERE ContactNo = 4"));
            // A table with no columns or rows is refused with error 288.
            Assert.Equal(288, f.Send("Global.Customer", "SaveContact", Body("Data", new DataTable())).Head.ErrorCode);
        }

        [Fact]
        public void ImportProfilesAreKeptAndMoved()
        {
            var profiles = (DataTable)Ok("Global.ImportProfile", "GetImportProfiles").Body["Data"];
            var row = profiles.NewRow();
            row["EvvilixImportProfileNo"] = 7;
            row["Name"] = "Dealers";
            profiles.Rows.Add(row);
            // An empty RowError marks the row as saved.
            Assert.Equal(string.Empty, Rows(Ok("Global.ImportProfile", "SaveImportProfiles", Body("Data", profiles))).Single().RowError);
            Assert.Equal("Dealers", Rows(Ok("Global.ImportProfile", "GetImportProfiles")).Single()["Name"]);
            var stored = (DataTable)Ok("Global.ImportProfile", "GetImportProfiles").Body["Data"];
            // A copy is sent, so stored still holds the same rows for the second delete below.
            Ok("Global.ImportProfile", "DeleteImportProfiles", Body("Data", stored.Copy()));
            Assert.Empty(Rows(Ok("Global.ImportProfile", "GetImportProfiles")));
            // A row the database does not delete (here one deleted already) comes back marked.
            Assert.Equal("DELETE failed", Rows(Ok("Global.ImportProfile", "DeleteImportProfiles", Body("Data", stored))).Single().RowError);

            // Profile 1 is moved to 5, and both the customer and the contact in it now read 5.
            Ok("Global.Customer", "ProfileUpdate", Body("Profiles", new[] { 1 }, "Value", 5));
            Assert.Equal("5\t5", Sql("SELECT C.EvvilixImportProfileNo, K.EvvilixImportProfileNo FROM Customer C, Contact K WHERE C.CustomerNo = 10001 AND K.ContactNo = 1"));
        }

        [Fact]
        public void OrdersAreReadWithTheirTotals()
        {
            var order = Rows(Ok("Global.Order", "GetOrder", Body("Conditions", new FilterElements { new FilterCondition("OrderNo", 5001) }))).Single();
            // The third argument is a precision of 6 decimal places, which absorbs float rounding
            // in the SQL totals.
            Assert.Equal(342d, (double)order["TotalPrice"], 6);
            Assert.Equal("NOK", order["CurrencyISO"]);
            var line = Rows(Ok("Global.Order", "GetOrderLine", Body("Conditions", new FilterElements { new FilterCondition("OrderNo", 5001) }))).Single();
            Assert.Equal(342d, Convert.ToDouble(line["TotalLinePrice"]), 6);
            Assert.Equal(500d, (double)line["TotalLineGrossPrice"], 6);
            // Discount II (5 %) is taken from what is left after discount I (10 % of 400): 360 * 5 % = 18.
            Assert.Equal(18d, (double)line["TotalDiscountII"], 6);
            // With OrderCopy, customer 10001 has one order, and its remaining invoice amount is 0.
            var copy = Rows(Ok("Global.Order", "GetOrder", Body("OrderCopy", true, "Conditions", new FilterElements { new FilterCondition("CustomerNo", 10001) }))).Single();
            Assert.Equal(0d, (double)copy["InvoAmountRemain"], 6);
        }

        [Fact]
        public void AnOrderIsSavedThroughTheGlobalServerWithItsNotes()
        {
            var head = new DataTable("Order");
            foreach (var column in new[] { "CustomerNo", "DeliveryName", "DeliveryCountry", "BuyerNote" }) head.Columns.Add(column);
            // Column values are strings. DeliveryCountry "SE" is stored as country number 752, and
            // the customer name comes from the customer record, not from the head.
            head.Rows.Add(10001, "Nordic Tools lager", "SE", "Ring first");
            var lines = new DataTable("OrderLine");
            lines.Columns.Add("ArticleNo");
            lines.Columns.Add("Amount", typeof(double));
            lines.Columns.Add("BuyerNote");
            lines.Rows.Add("H-100", 2d, "Gift wrap");
            string orderNo = (string)Ok("Global.Order", "SaveOrder", Body("Order", head, "OrderLines", lines)).Body["OrderNo"];
            // The new order follows the demo's existing order 5001.
            Assert.Equal("5002", orderNo);
            Assert.Equal("Nordic Tools AS\tNordic Tools lager\t752\t342.00\t427.50", Sql("SELECT CustomerName, DeliveryCustomerName, DeliveryCountryNo, TotalAmount, TotalGross FROM CustomerOrder WHERE OrderNo = 5002"));
            // Each buyer note becomes its own text line with no article, zero quantity and zero
            // price. The head note goes before the articles and the line note after its article.
            // Two units at 171 give 342.00, and 342 × 1.25 = 427.50 gross.
            Assert.Equal("NULL\tRing first\t0.000\t0.00\nH-100\tSnekkerhammer 500 g\t2.000\t171.00\nNULL\tGift wrap\t0.000\t0.00",
                Sql("SELECT ArticleNo, Name, Quantity, Price FROM CustomerOrderLine WHERE OrderNo = 5002 ORDER BY LineNo"));

            head.Rows[0]["CustomerNo"] = 424242;
            var refused = f.Send("Global.Order", "SaveOrder", Body("Order", head, "OrderLines", lines));
            // An unknown customer is refused with 4012, and the count below shows that no order
            // row was written.
            Assert.Equal(4012, refused.Head.ErrorCode);
            Assert.Equal("0", Sql("SELECT COUNT(*) FROM CustomerOrder WHERE OrderNo > 5002"));
        }

        [Fact]
        public void DocumentsAndQueries()
        {
            Assert.Equal(2, Rows(Ok("Global.Document", "GetLinkedDocuments", Body("DocumentPrefix", "DS-"))).Length);
            Directory.CreateDirectory("/tmp/globaldemo-docs");
            File.WriteAllText("/tmp/globaldemo-docs/ds-h-100.pdf", "pdf");
            // With CheckExistFiles, only the documents whose file exists in the demo's document
            // folder are kept, so one of the two remains.
            Assert.Equal("DS-H-100 datablad", Rows(Ok("Global.Document", "GetLinkedDocuments", Body("DocumentPrefix", "DS-", "CheckExistFiles", true))).Single()["Name"]);
            // ExecuteQuery puts its table under "Result". Convert.ToInt32 takes the COUNT value
            // whatever numeric type the driver returns.
            Assert.Equal(5, Convert.ToInt32(Rows(Ok("Global.Database", "ExecuteQuery", Body("Query", "SELECT COUNT(*) AS N FROM Article")), "Result").Single()["N"]));
        }

        [Fact]
        public void TheFusionServerTestsGlobalLogonsAndListsCompanies()
        {
            f.Admin();
            try
            {
                // These Fusion.System calls need the admin logon. The finally block calls f.Shop()
                // to restore the shop logon.
                var companies = Ok("Fusion.System", "FindGlobalCompanies", Body("GlobalServer", "localhost", "Login", "sa", "Password", SaPassword)).Body;
                Assert.Equal(new[] { "Demo AS" }, (string[])companies["Companies"]);
                var test = Ok("Fusion.System", "TestGlobalConnection", Body("globalserver", "localhost", "globalcompany", "Demo AS", "globallogin", "sa", "globalpassword", SaPassword)).Body;
                Assert.Equal(true, test["success"]);
                // Database and owner are given as one "name.owner" string.
                Assert.Equal("GlobalDemo.dbo", test["dbnameandowner"]);
                // A wrong password still gets a reply with ErrorCode 0. The failure shows only as
                // success false and a LogonFailure text in error.
                test = Ok("Fusion.System", "TestGlobalConnection", Body("globalserver", "localhost", "globalcompany", "Demo AS", "globallogin", "sa", "globalpassword", "wrong")).Body;
                Assert.Equal(false, test["success"]);
                Assert.Contains("LogonFailure", (string)test["error"]);
            }
            finally
            {
                f.Shop();
            }
        }
    }
}
