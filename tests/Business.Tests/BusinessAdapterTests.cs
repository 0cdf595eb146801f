/*
 * Exercises the Business adapter end to end: each test sends a request to a service under
 * "Business." with its body given as alternating name/value pairs, then checks the reply's body or
 * the error code in its head. All tests share one BusinessFixture, so rows one test writes stay
 * visible to the others. For that reason CheckConnection restores the version date in a finally
 * block, the setup test drops its extra login in a finally block, and the import-profile test
 * turns ExtExpGr 7 back into 1. The helpers Query, Articles, Column and WebUser build requests or
 * flatten DataTable replies into arrays that can be compared directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Messaging;
using Xunit;
using static Business.Tests.BusinessFixture;
using static Tests.Shared.FusionServer;

namespace Business.Tests
{
    /// <summary>The Business adapter's jobs, each asked through a FusionClient of the Fusion server.</summary>
    public class BusinessAdapterTests : IClassFixture<BusinessFixture>
    {
        /// <summary>
        /// The class fixture: xUnit creates it once and hands that same instance to every test in
        /// this class.
        /// </summary>
        private readonly BusinessFixture f;

        public BusinessAdapterTests(BusinessFixture fixture) => f = fixture;

        /// <summary>
        /// Only adds the "Business." prefix; the pairs pass through unchanged, so Send("Article",
        /// "GetStock", "Stock", s) asks Business.Article for GetStock with a body of Stock = s.
        /// </summary>
        private IMessage Send(string service, string method, params object[] pairs) => f.Send("Business." + service, method, pairs);

        private DataTable Query(string sql, params object[] parameters) =>
            (DataTable)Ok(Send("Database", "ExecuteQuery", "Query", sql, "Parameters", parameters.ToList())).Body["Result"];

        /// <summary>
        /// Writes the date into MDt of Mst row 1 before asking, because that date decides which
        /// version CheckConnection reports.
        /// </summary>
        private IMessage CheckConnection(int versionDate)
        {
            f.Exec("UPDATE Mst SET MDt = " + versionDate + " WHERE PK = 1");
            try
            {
                return Send("System", "CheckConnection", "Server", SqlServer, "Source", "F0001", "Owner", "dbo", "LoginId", "sa", "Password", SaPassword);
            }
            finally
            {
                // Runs even if the send throws, so the shared database goes back to 20120615, the
                // date for which the first test expects version 5.30.
                f.Exec("UPDATE Mst SET MDt = 20120615 WHERE PK = 1");
            }
        }

        [Fact]
        public void SetupAndConnectGiveTheUserTheModelAndTheCompany()
        {
            // The connection setup is expected to have placed the 4.60 database model config under
            // the fixture's Home.
            Assert.True(File.Exists(Path.Combine(f.Home, "Business", "Config", "business.4.60.database.model.config")));
            IMessage reply = Ok(CheckConnection(20120615));
            Assert.Equal("Nordvik Engros AS", reply.Body["CompanyName"]);
            Assert.Equal(new object[] { 5, 30 }, new[] { reply.Body["MajorVersion"], reply.Body["MinorVersion"] });
            // An upgrade that fails (a login that may read the company's database but not replace the adapter's views) is reported.
            Run("mariadb --protocol=socket -uroot -e \"CREATE USER reader IDENTIFIED BY 'Reader.1'; GRANT SELECT ON F0001.* TO reader\"");
            try
            {
                // The connection uses the reader login, which was granted only SELECT on F0001.
                var database = new Evvilix.Fusion.Lib.ConnectionConfiguration("BusinessDatabase", "Database", "Business", "reader")
                {
                    Server = SqlServer, Source = "F0001", Owner = "dbo", Password = "Reader.1", Provider = "MSSQL"
                };
                // The failure comes back as error code 2 in the reply head, not as an exception.
                Assert.Equal(2, Send("System", "SetupConnection", "Connection", database).Head.ErrorCode);
            }
            finally
            {
                // Dropped in finally so that a failed assertion does not leave the login behind;
                // otherwise the CREATE USER above would fail on the next run.
                Run("mariadb --protocol=socket -uroot -e \"DROP USER reader\"");
            }
        }

        /// <summary>
        /// Neighbouring rows pin the cutover dates: 20190312 gives 14.1 while one day earlier gives
        /// 11.10. 20030404 gives 4.40, and the next test refuses the day before it.
        /// </summary>
        [Theory]
        [InlineData(20190312, 14, 1)]
        [InlineData(20190311, 11, 10)]
        [InlineData(20080521, 5, 21)]
        [InlineData(20030404, 4, 40)]
        public void TheVersionDatePicksTheVersion(int date, int major, int minor)
        {
            IMessage reply = Ok(CheckConnection(date));
            Assert.Equal(new object[] { major, minor }, new[] { reply.Body["MajorVersion"], reply.Body["MinorVersion"] });
        }

        [Fact]
        public void AVersionDateBeforeTheOldestVersionIsRefused()
        {
            // 20030403 is one day before the oldest date the theory accepts, so this fixes the
            // lower bound.
            Assert.Equal(2, CheckConnection(20030403).Head.ErrorCode);
        }

        [Fact]
        public void CreditControlDecodesTheCompanyFlagsAndReadsTheCustomer()
        {
            IMessage reply = Ok(Send("System", "GetCreditControl", "CustomerNo", 10001));
            // The company's credit settings are expected to come back as the flag values 1, 2 and
            // 1, with customer 10001's limit and receivable alongside.
            Assert.Equal(new object[] { 1, 2, 1 }, new[] { reply.Body["CreditDeniedFlag"], reply.Body["CreditLimitFlag"], reply.Body["OverdueInvoicesFlag"] });
            Assert.Equal(50000m, reply.Body["CustomerCreditLimit"]);
            Assert.Equal(3400m, reply.Body["CustomerReceivable"]);
            // Customer 10002 is the one with a credit block.
            Assert.Equal(true, Ok(Send("System", "GetCreditControl", "CustomerNo", 10002)).Body["CustomerCreditBlock"]);
        }

        [Fact]
        public void PricesComeFromThePriceProcedureWithAgreementsDiscountAndBonus()
        {
            // For 12 HAM100 for customer 10001: list price 200, gross 250 at 25 % VAT (200 ×
            // 1.25), customer price 153 after discount 10, and customer gross 191.25 (153 × 1.25).
            var price = (ArticlePrice)Ok(Send("Article", "GetPrice", "Price", new ArticlePrice("HAM100", 10001, 12))).Body["Price"];
            Assert.Equal(new object[] { "NOK", 200m, 250m, 153m, 191.25m, 10m, 25m },
                new object[] { price.Currency, price.Price, price.GrossPrice, price.CustomerPrice, price.CustomerGrossPrice, price.Discount1, price.VatPercent });

            var bonus = new ArticlePrice("SKR200", 10004, 1) { IsBonus = true };
            // The list sends an unknown article next to the bonus one under its own key, and only
            // the bonus entry is checked. Its customer price is 70, and 70 × 1.25 = 87.5 gross.
            var list = new Hashtable { ["b"] = bonus, ["x"] = new ArticlePrice("NOSUCH", 10004, 1) };
            var prices = (IDictionary)Ok(Send("Article", "GetPrice", "PriceList", list)).Body["PriceList"];
            Assert.Equal(70m, ((ArticlePrice)prices["b"]).CustomerPrice);
            Assert.Equal(87.5m, ((ArticlePrice)prices["b"]).CustomerGrossPrice);
        }

        [Fact]
        public void WithAServiceUrlTheErpsUtilityServicePrices()
        {
            // The call count is taken first, so the +1 check holds however often earlier tests
            // used the shared utility service.
            int calls = f.Utility.Calls;
            var price = (ArticlePrice)Ok(Send("Article", "GetPrice", "Price", new ArticlePrice("HAM100", 10001, 12), "ServiceUrl", f.Utility.Url,
                "Method", PriceCalculationMethod.Internal)).Body["Price"];
            Assert.Equal(calls + 1, f.Utility.Calls);
            // Through the service the customer price is 180 (gross 225 = 180 × 1.25), not the 153
            // the price procedure gives for the same request.
            Assert.Equal(new object[] { "NOK", 200m, 180m, 225m, 25m }, new object[] { price.Currency, price.Price, price.CustomerPrice, price.CustomerGrossPrice, price.VatPercent });
            // An unknown article priced through the service gives a nonzero error code.
            Assert.NotEqual(0, Send("Article", "GetPrice", "Price", new ArticlePrice("NOSUCH", 10001, 1), "ServiceUrl", f.Utility.Url).Head.ErrorCode);
        }

        [Fact]
        public void StockLeavesOutTheExcludedWarehousesAndRefusesAnythingButNumbers()
        {
            // Warehouse filter "2" gives available 43, physical 30 and in-changes 55. The empty
            // filter on the next line gives 143 available.
            var stock = (ArticleStock)Ok(Send("Article", "GetStock", "Stock", new ArticleStock("HAM100", 10001, "2"))).Body["Stock"];
            Assert.Equal(new[] { 43m, 30m, 55m }, new[] { stock.AvailableStock, stock.PhysicalStock, stock.StockInChanges });
            Assert.Equal(143m, ((ArticleStock)Ok(Send("Article", "GetStock", "Stock", new ArticleStock("HAM100", 10001, ""))).Body["Stock"]).AvailableStock);
            // A filter that is not a list of numbers is answered with an error instead of being
            // run.
            Assert.NotEqual(0, Send("Article", "GetStock", "Stock", new ArticleStock("HAM100", 10001, "2) OR (1=1")).Head.ErrorCode);
        }

        /// <summary>
        /// Every article query starts with en-GB and NO; the caller's pairs are appended after
        /// these defaults.
        /// </summary>
        private DataTable Articles(params object[] pairs) =>
            (DataTable)Ok(Send("Article", "GetArticles", new object[] { "LanguageCode", "en-GB", "CountryCode", "NO" }.Concat(pairs).ToArray())).Body["Data"];

        /// <summary>
        /// Convert.ToString lets int and string columns be compared as strings; DBNull becomes an
        /// empty string.
        /// </summary>
        private static string[] Column(DataTable table, string column) => table.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[column])).ToArray();

        [Fact]
        public void ArticlesArePagedFilteredSearchedAndPostProcessed()
        {
            DataTable all = Articles();
            // Sorted, because the order of the unpaged list is not asserted.
            Assert.Equal(new[] { "FRAKT", "HAM100", "SAG300", "SKR200" }, Column(all, "ProdNo").OrderBy(x => x));
            DataRow hammer = all.Select("ProdNo = 'HAM100'")[0];
            // Descr carries the en-GB text, and the picture path is prefixed with the company
            // folder F0001.
            Assert.Equal(new object[] { "Hammer 500 g (English)", @"F0001\HAM100.jpg", "HAM100.txt", 10 }, new[] { hammer["Descr"], hammer["PictName"], hammer["NoteName"], hammer["ParentGroupNo"] });
            Assert.Equal(20, all.Select("ProdNo = 'SKR200'")[0]["ParentGroupNo"]);

            // StartRecord 1 with MaxRecords 2 returns a page of two of the four articles.
            Assert.Equal(2, Articles("StartRecord", 1, "MaxRecords", 2).Rows.Count);
            Assert.Equal(new[] { "SKR200" }, Column(Articles("AllowProductGroups", new List<int> { 20 }), "ProdNo"));
            Assert.Equal(new[] { "HAM100", "SAG300", "SKR200" }, Column(Articles("AllowProductGroups", new List<int> { 20, 10 }), "ProdNo").OrderBy(x => x));
            Assert.Equal(new[] { "HAM100" }, Column(Articles("SearchValue", "hammer"), "ProdNo"));
            // QuickSearch matches a multi-word value against SKR200.
            Assert.Equal(new[] { "SKR200" }, Column(Articles("SearchValue", "skrue 4x40", "QuickSearch", true), "ProdNo"));
            Assert.Equal(new[] { "SAG300" }, Column(Articles("SearchValue", "sag", "SearchField", "ProdNo"), "ProdNo"));
            Assert.Equal(new[] { "FRAKT" }, Column(Articles("FreightArticles", true), "ProdNo"));
            Assert.Equal(new[] { "SKR200" }, Column(Articles("AddonArticle", "HAM100"), "ProdNo"));
            // With CountryCode SE, HAM100's add-on articles also include SAG300.
            Assert.Equal(new[] { "SAG300", "SKR200" }, Column(Articles("AddonArticle", "HAM100", "CountryCode", "SE"), "ProdNo").OrderBy(x => x));
            Assert.Equal("6", Convert.ToString(Articles("JoinDelAlt", true).Select("ProdNo = 'HAM100'")[0]["DeliveryTime"]));
        }

        [Fact]
        public void CurrencyAndProductGroups()
        {
            // NOK is expected as currency number 1 with truncation amount 0.5 and limit 1000; the
            // unknown code XXX gives an error.
            var currency = (CurrencyInfo)Ok(Send("Article", "GetCurrencyInfo", "Currency", "NOK")).Body["CurrencyInfo"];
            Assert.Equal(new object[] { 1, "Norske kroner", 0.5m, 1000m }, new object[] { currency.CurrencyNumber, currency.CurrencyName, currency.TruncateAmount1, currency.TruncateLimit2 });
            Assert.NotEqual(0, Send("Article", "GetCurrencyInfo", "Currency", "XXX").Head.ErrorCode);

            IMessage groups = Ok(Send("Article", "GetProductGroups"));
            var texts = (DataTable)groups.Body["Texts"];
            Assert.Equal("Tools", texts.Select("Culture = 'en-GB'")[0]["Txt"]);
            // Each group text is one row per culture, and nb-NO has two rows.
            Assert.Equal(2, texts.Select("Culture = 'nb-NO'").Length);
            Assert.Equal(@"F0001\tools.jpg", ((DataTable)groups.Body["Groups"]).Select("PrCatNo = 10")[0]["PictFNm"]);
        }

        [Fact]
        public void DiscountStepsArePricedPerQuantity()
        {
            // TotalClassDiscount for customer 10001 on HAM100: the quantity steps 0, 10 and 50
            // price at 162, 153 and 144. The 10 step matches the 153 customer price for 12 pieces
            // above. "0" formatting drops the decimals.
            var table = (DataTable)Ok(Send("Article", "GetArticleDiscount", "CustomerNo", 10001, "ProductNo", "HAM100", "Date", 20240101,
                "PriceMethod", PriceCalculationMethod.TotalClassDiscount)).Body["Data"];
            Assert.Equal(new[] { "0:162", "10:153", "50:144" }, table.Rows.Cast<DataRow>().Select(r => $"{r["Quantity"]:0}:{r["SalePr"]:0}"));
            var all = (DataTable)Ok(Send("Article", "GetArticleDiscount", "CustomerNo", 10002, "ProductNo", "SAG300", "Date", 20240101,
                "PriceMethod", PriceCalculationMethod.Gross)).Body["Data"];
            // The Gross method for customer 10002 on SAG300 puts 562.5 in SaleGrossPrice.
            Assert.Equal(562.5m, all.Rows[0]["SaleGrossPrice"]);
        }

        [Fact]
        public void ArticleValuesAndShowOnWeb()
        {
            // ColumnName takes a logical name, and Culture picks the language of the text.
            Assert.Equal("Japanese saw", Ok(Send("Article", "GetArticleValue", "ArticleNo", "SAG300", "ColumnName", "ArticleName", "Culture", "en-GB")).Body["DataValue"]);
            Assert.Equal(@"F0001\HAM100.jpg", Ok(Send("Article", "GetArticleValue", "ArticleNo", "HAM100", "ColumnName", "PictureFile")).Body["DataValue"]);
            Assert.Equal(1, Ok(Send("Article", "GetArticleShowOnWeb", "ProdNo", "HAM100")).Body["ShowOnWeb"]);
            // An article not shown on the web gives 0, not an error.
            Assert.Equal(0, Ok(Send("Article", "GetArticleShowOnWeb", "ProdNo", "LAGER1")).Body["ShowOnWeb"]);
        }

        [Fact]
        public void SaveOrderWritesTheEdiOrderFileWithErpCodes()
        {
            string edi = Path.Combine(f.WorkDir, "edi");
            // The ORDERSR folder under the company folder is created before the save is sent.
            Directory.CreateDirectory(Path.Combine(edi, "F0001", "ORDERSR"));
            var order = new DataTable("Order");
            // Column types follow the names: DeliveryDate is DateTime, names ending in "No" are
            // int, the rest are string. NotInTheModel is a column the model lacks.
            foreach (string c in new[] { "CustomerNo", "DeliveryCountry", "DeliveryCulture", "DeliveryName", "DeliveryDate", "InvoiceCustomerNo", "NotInTheModel" })
                order.Columns.Add(c, c == "DeliveryDate" ? typeof(DateTime) : c.EndsWith("No") ? typeof(int) : typeof(string));
            // The 90-character name is expected back cut to 80, and InvoiceCustomerNo 0 is
            // expected to leave Ord.InvoCust out.
            order.Rows.Add(10004, "SE", "en-US", new string('N', 90), new DateTime(2024, 3, 5), 0, "x");
            var lines = new DataTable("OrderLine");
            lines.Columns.Add("ArticleNo");
            lines.Columns.Add("Amount", typeof(double));
            lines.Rows.Add("HAM100", 2.5);
            Ok(Send("Order", "SaveOrder", "Order", order, "OrderLines", lines, "EdiPath0", edi, "OrderNo", "T1"));

            // The file name is expected to combine evvilix with the OrderNo T1.
            XElement file = XElement.Load(Path.Combine(edi, "F0001", "ORDERSR", "order(evvilix-T1).xml"));
            XElement head = file.Element("OrderHead");
            // The ISO values come back as ERP codes: SE as 46 and en-US as 44. The date is written
            // as yyyyMMdd.
            Assert.Equal(new[] { "10004", "46", "44", new string('N', 80), "20240305" },
                new[] { "Ord.CustNo", "Ord.DelCtry", "Ord.DelLang", "Ord.DelNm", "Ord.DelDt" }.Select(n => (string)head.Element(n)));
            Assert.Null(head.Element("Ord.InvoCust"));
            // The double quantity 2.5 lands in OrdLn.NoInvoAb as "2.5".
            Assert.Equal(new[] { "HAM100", "2.5" }, new[] { "OrdLn.ProdNo", "OrdLn.NoInvoAb" }.Select(n => (string)file.Element("OrderLine").Element(n)));
        }

        [Fact]
        public void OrdersAndOrderLines()
        {
            var filter = new FilterElements { new FilterCondition("OrdNo", 5001) };
            var orders = (DataTable)Ok(Send("Order", "GetOrder", "Conditions", filter, "UseDocumentOrder", false)).Body["Data"];
            Assert.Equal(10001, orders.Rows.Cast<DataRow>().Single()["CustNo"]);
            var lines = (DataTable)Ok(Send("Order", "GetOrderLine", "Conditions", filter, "UseDocumentOrder", false)).Body["Data"];
            Assert.Equal(new[] { 2.2, 250.0, 1000.0, 50.0 }, new[] { "TotalGrossWeight", "ArticleGrossPrice", "TotalLineGrossPrice", "VatAmount" }.Select(c => Convert.ToDouble(lines.Rows[0][c])));
            // UseDocumentOrder true reads order 4001 from the document copy, whose line VAT total
            // is 225.
            var copy = (DataTable)Ok(Send("Order", "GetOrderLine", "Conditions", new FilterElements { new FilterCondition("OrdNo", 4001) }, "UseDocumentOrder", true)).Body["Data"];
            Assert.Equal(225.0, Convert.ToDouble(copy.Rows[0]["TotalLineVatAmount"]));
        }

        [Fact]
        public void CustomersContactsAndAddressesAreReadWithIsoCodes()
        {
            // WithImportProfile: customer 10001 exists, while 10002 is reported as not existing.
            Assert.Equal(true, Ok(Send("Customer", "VerifyCustomer", "CustomerNo", 10001, "WithImportProfile", true)).Body["Exists"]);
            Assert.Equal(false, Ok(Send("Customer", "VerifyCustomer", "CustomerNo", 10002, "WithImportProfile", true)).Body["Exists"]);
            Assert.Equal(true, Ok(Send("Customer", "VerifyContact", "ContactNo", 1003)).Body["Exists"]);
            Assert.Equal(false, Ok(Send("Customer", "VerifyContact", "ContactNo", 1001)).Body["Exists"]);

            var customers = (DataTable)Ok(Send("Customer", "GetCustomer", "Conditions", new FilterElements { new FilterCondition("CustomerNo", 10002) },
                "InvoiceAddress", true)).Body["Data"];
            // For customer 10002 the name and the invoice name differ, and the invoice culture and
            // country come back as ISO codes.
            Assert.Equal(new object[] { "Byggmakker Nord Filial", "Byggmakker Nord AS", "nb-NO", "NO" },
                new[] { "Name", "InvName", "InvoiceCulture", "InvoiceCountry" }.Select(c => customers.Rows[0][c]));
            var contact = (DataTable)Ok(Send("Customer", "GetContact", "Conditions", new FilterElements { new FilterCondition("ActorNo", 1003) })).Body["Data"];
            Assert.Equal("Kari Nordmann", contact.Rows[0]["Name"]);
            // Actor 1001 is linked to chain customer 10002.
            Assert.Equal(new[] { "10002" }, Column((DataTable)Ok(Send("Customer", "GetChainCustomer", "ActorNo", 1001)).Body["Data"], "CustomerNo"));
            var addresses = (DataTable)Ok(Send("Customer", "GetDeliveryAddress", "ActorNo", 1001, "DeliveryAddressNo", 2)).Body["Data"];
            Assert.Equal("en-GB", addresses.Rows.Cast<DataRow>().Single()["DeliveryCulture"]);
            Assert.Equal("post@byggnord.no", Ok(Send("Customer", "GetActorValue", "CustomerNo", 10001, "ColumnName", "MailAd")).Body["DataValue"]);
            Assert.Contains("ExtExpGr", ((DataTable)Ok(Send("Customer", "GetActorTable")).Body["Data"]).Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        }

        /// <summary>
        /// Builds one row from name/value pairs, typing each column from its value's runtime type,
        /// so 0 makes an int column. Values must not be null, since GetType is called on each.
        /// </summary>
        private static DataTable WebUser(params object[] pairs)
        {
            var table = new DataTable("WebUser");
            for (int i = 0; i < pairs.Length; i += 2) table.Columns.Add((string)pairs[i], pairs[i + 1].GetType());
            table.Rows.Add(Enumerable.Range(0, pairs.Length / 2).Select(i => pairs[2 * i + 1]).ToArray());
            return table;
        }

        [Fact]
        public void SaveCustomerAndContactWriteActorRowsWithNewKeysAndRespectTheLock()
        {
            // ActorNo 0 and CustomerNo 0 ask for new keys; fields that are not given come from
            // InheritCustomer 10001.
            IMessage saved = Ok(Send("Customer", "SaveCustomer", "UserId", "evvilix", "InheritCustomer", 10001,
                "Data", WebUser("ActorNo", 0, "CustomerNo", 0, "Name", "Ny Kunde AS", "Country", "SE", "Culture", "sv-SE")));
            int actorNo = (int)saved.Body["ActorNo"];
            // The new ActorNo is the previous highest ActNo plus one.
            Assert.Equal((int)Query("SELECT MAX(ActNo) AS M FROM Actor WHERE ActNo <> @A", "@A", actorNo).Rows[0]["M"] + 1, actorNo);
            DataRow row = Query("SELECT CustNo, Nm, Ctry, Lang, PArea, CreUsr FROM Actor WHERE ActNo = @A", "@A", actorNo).Rows[0];
            // SE and sv-SE are both stored as 46, PArea Tromsø comes from the inherited customer,
            // and CreUsr takes the UserId.
            Assert.Equal(new object[] { saved.Body["CustomerNo"], "Ny Kunde AS", 46, 46, "Tromsø", "evvilix" }, row.ItemArray);

            // Sending existing keys updates the row; Place maps to PArea.
            Ok(Send("Customer", "SaveCustomer", "Data", WebUser("ActorNo", actorNo, "CustomerNo", saved.Body["CustomerNo"], "Place", "Malmö")));
            Assert.Equal("Malmö", Query("SELECT PArea FROM Actor WHERE ActNo = @A", "@A", actorNo).Rows[0][0]);
            // Actor 1004 is locked: the error names it, and its Nm stays unchanged.
            IMessage locked = Send("Customer", "SaveCustomer", "Data", WebUser("ActorNo", 1004, "CustomerNo", 10004, "Name", "X"));
            Assert.Contains("1004", locked.Head.ErrorMessage);
            Assert.Equal("Svensk Bygg AB", Query("SELECT Nm FROM Actor WHERE ActNo = 1004").Rows[0][0]);

            // ParentActorNo is stored as LiaAct; without it, as two lines below, SaveContact is
            // refused.
            int contactNo = (int)Ok(Send("Customer", "SaveContact", "Data", WebUser("ActorNo", 0, "ParentActorNo", actorNo, "Name", "Per"))).Body["ActorNo"];
            Assert.Equal(actorNo, Query("SELECT LiaAct FROM Actor WHERE ActNo = @A", "@A", contactNo).Rows[0][0]);
            Assert.NotEqual(0, Send("Customer", "SaveContact", "Data", WebUser("ActorNo", 0, "Name", "Uten kunde")).Head.ErrorCode);
        }

        [Fact]
        public void ImportProfilesAndTheEdiActorImport()
        {
            Assert.Equal(0, Ok(Send("Customer", "SupportImportProfile")).Head.ErrorCode);
            // Sent directly on the client with a 30000 timeout; afterwards actor 1003's ChUsr is
            // evvilix.
            Ok(f.Client.SendRequestMessage(new MessageBody { ["Profiles"] = new ArrayList { 1 }, ["Value"] = 7 }, "Business.Customer", "ProfileUpdate", 30000));
            Assert.Equal("evvilix", Query("SELECT ChUsr FROM Actor WHERE ActNo = 1003").Rows[0][0]);
            f.Exec("UPDATE Actor SET ExtExpGr = 1 WHERE ExtExpGr = 7");

            string imports = Path.Combine(f.WorkDir, "edi", "F0001", "IMPORTS");
            Directory.CreateDirectory(imports);
            Ok(Send("Customer", "EdiSaveActor", "CreateNew", false, "EdiPath0", Path.Combine(f.WorkDir, "edi"),
                "Data", WebUser("ActorNo", 1001, "CustomerNo", 10001, "ParentActorNo", 0, "Name", "Byggmakker \"Nord\"")));
            string text = File.ReadAllText(Directory.GetFiles(imports, "import(*).edi").Single());
            // The expected file has CRLF header lines with firm 0001 taken from F0001, a column
            // list with CustNo as key, space-separated quoted values with inner quotes
            // backslash-escaped, and a trailing space.
            Assert.Equal("@FIRM_BEGIN (0001)\r\n@IMPORT_METHOD (1)\r\n@Actor(=CustNo, ActNo, LiaAct, Nm)\r\n\"10001\" \"1001\" \"0\" \"Byggmakker \\\"Nord\\\"\" ", text);
        }

        [Fact]
        public void DocumentsOfTheAllowedGroupsWhoseFilesExist()
        {
            // Only ham100.pdf exists in the folder documents are checked against.
            Directory.CreateDirectory("/tmp/business-erp-docs");
            File.WriteAllText("/tmp/business-erp-docs/ham100.pdf", "%PDF");
            var conditions = new FilterElements { new FilterCondition("ProdNo", "HAM100") };
            // The group list mixes 1 with the non-number x, and documents 1 and 3 are still
            // listed.
            var docs = (DataTable)Ok(Send("Document", "GetLinkedDocuments", "Conditions", conditions, "AccessDocumentGroups", "1, x")).Body["Data"];
            Assert.Equal(new[] { "1", "3" }, Column(docs, "DocNo"));
            docs = (DataTable)Ok(Send("Document", "GetLinkedDocuments", "Conditions", new FilterElements { new FilterCondition("ProdNo", "HAM100") },
                "AccessDocumentGroups", "1", "CheckExistFiles", true)).Body["Data"];
            // With CheckExistFiles only document 1 remains, whose file was written above.
            Assert.Equal(new[] { "1" }, Column(docs, "DocNo"));
        }

        [Fact]
        public void TextsAreReadSavedAndDeleted()
        {
            var texts = (DataTable)Ok(Send("Texts", "GetTexts", "params", new[] { "TxtTp", "181" })).Body["Data"];
            Assert.Equal(new[] { "Nettbutikk", "Forhandlere" }, Column(texts, "Txt"));
            // Clone copies only the schema. ImportRow keeps the edited row as Modified, and the
            // new row is Added, so the save receives one update and one insert.
            DataTable changed = texts.Clone();
            texts.Rows[0]["Txt"] = "Webshop";
            changed.ImportRow(texts.Rows[0]);
            DataRow added = changed.NewRow();
            added.ItemArray = new object[] { (short)-32768, 181, 9, "Ny profil", "evvilix" };
            changed.Rows.Add(added);
            Ok(Send("Texts", "SaveTexts", "Data", changed));
            Assert.Equal(new[] { "Webshop", "Forhandlere", "Ny profil" }, Column((DataTable)Ok(Send("Texts", "GetTexts", "params", new[] { "TxtTp", "181" })).Body["Data"], "Txt"));

            // AcceptChanges marks both rows Unchanged, and removing the first leaves only the
            // added row (TxtNo 9) to be deleted.
            changed.AcceptChanges();
            changed.Rows.RemoveAt(0);
            Ok(Send("Texts", "DeleteTexts", "Data", changed));
            Assert.Equal(0, Query("SELECT TxtNo FROM Txt WHERE TxtNo = 9").Rows.Count);
        }
    }
}
