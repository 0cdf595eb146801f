/*
 * These tests drive the shop through a shared fixture, wrapping each body in f.Run and acting as a
 * logged-on or anonymous Visitor on a page. They check template script output, show-window grids,
 * cart totals, price and stock caching, plug-in discovery and licensing, event listener order and
 * URL building. Several tests change shared configuration, database rows or plug-in files, and
 * most restore configuration and rows in finally blocks. As members of the xUnit "shop" collection
 * they share one fixture and do not run in parallel with each other.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web.Hosting;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.eShop.Web.Base.Plugins.Events;
using Evvilix.eShop.Web.Base.Plugins.Providers.Implementations;
using Evvilix.eShop.Web.Config;
using Evvilix.Sys.Lib.Template;
using LightInject;
using Xunit;

// The licence this assembly asks for when it is loaded as a plug-in: no licence has it.
[assembly: LicenseRequired("shop-tests")]

namespace Shop.Tests
{
    /// <summary>The rules the shop's jobs rest on, in the shop's application domain.</summary>
    [Collection("shop")]
    public class ShopRuleTests
    {
        /// <summary>
        /// The collection's shared fixture; every test passes its body to f.Run instead of running
        /// it directly.
        /// </summary>
        private readonly ShopFixture f;

        public ShopRuleTests(ShopFixture fixture) => f = fixture;

        /// <summary>
        /// Parses the template into a script, runs it with the page's ScriptProcessor and an empty
        /// Hashtable, and returns the text it produced.
        /// </summary>
        private static string Script(Main main, string template)
        {
            // Starts as null and is filled through the ref parameter of ExecuteScript.
            string result = null;
            main.ScriptProcessor.ExecuteScript(new ScriptParser(template).ParseScript(), ref result, new Hashtable());
            return result;
        }

        [Fact]
        public void TemplateTagsAndEntitiesWorkOnTheSessionsData() => f.Run(() =>
        {
            var visitor = new Visitor();
            // Logs on as the "byggnord" user before opening the page, so webuser values resolve in
            // the scripts below.
            visitor.LogonBehindLicenceCheck("byggnord");
            // The query string supplies the values the scripts read as request.x ("1") and
            // request.no ("SAG300").
            visitor.In("main.aspx?x=1&no=SAG300", m =>
            {
                // Runs before any script that reads request values through $z:get.
                m.SetRequestAttributes();
                // The maingroup rows have the numbers 10 and 20, and each row writes its Number
                // inside brackets.
                Assert.Equal("[10][20]", Script(m, "<z:prepare alias=\"groups\" dataclass=\"maingroup\"><z:foreach alias=\"groups\">[$z:value[groups.Number];]</z:foreach></z:prepare>"));
                // An entity in an unquoted attribute is evaluated; a prepare or foreach without rows skips its body.
                Assert.Equal("Sag japansk|.", Script(m, "<z:prepare alias=\"a\" dataclass=\"article\" number=$z:get[request.no];>$z:value[a.Name];</z:prepare>|" +
                    "<z:prepare alias=\"b\" dataclass=\"article\" number=\"NOSUCH\">x</z:prepare>.<z:foreach alias=\"b\">y</z:foreach>"));
                // x is "1", so only the eq branch writes its text and the ne branch writes
                // nothing.
                Assert.Equal("one", Script(m, "<z:if $z:get[request.x]; eq \"1\">one</z:if><z:if $z:get[request.x]; ne \"1\">other</z:if>"));
                // Reads the logged-on web user's name and a text resource in the same script.
                Assert.Equal("Byggmakker Nord AS|Order confirmation", Script(m, "$z:value[webuser.Name];|$z:text[TXT_EMAIL_CONFIRMATION_SUBJECT];"));
                // The session scope keeps a prepared data class until it is unprepared.
                Script(m, "<z:prepare alias=\"kept\" dataclass=\"maingroup\" scope=\"session\"></z:prepare>");
                Assert.NotNull(m.GetDataClass("session", "kept"));
                Script(m, "<z:unprepare alias=\"kept\" scope=\"session\" />");
                Assert.Null(m.GetDataClass("session", "kept"));
            });
        });

        [Fact]
        public void ShowWindowCellsKnowWhetherTheyStartOrEndTheirRow() => f.Run(() =>
        {
            var visitor = new Visitor();
            visitor.LogonBehindLicenceCheck("byggnord");
            visitor.In("main.aspx", m =>
            {
                // The current grid size is saved so the finally block can restore it for the other
                // tests.
                var window = Domain.Configuration.ShowWindowConfiguration;
                var (columns, rows) = (window.NumberOfColumns, window.NumberOfRows);
                // An enabled offer element valid only today, so the grid has at least one element
                // to lay out.
                var element = new Evvilix.eShop.Lib.Configuration.ShowElement("Offer") { Enabled = true, FromDate = DateTime.Today, ToDate = DateTime.Today };
                Domain.Configuration.ShowElements.Add(element);
                (window.NumberOfColumns, window.NumberOfRows) = (2, 2);
                // The finally block removes the element and restores the size even when the
                // assertion fails.
                try
                {
                    // A grid of two rows of two cells: the first cell of a row starts it, the second ends it.
                    Assert.Equal("[T F][F T][T F][F T]", Script(m, "<z:prepare alias=\"grid\" dataclass=\"showelement\">" +
                        "<z:foreach alias=\"grid\">[$z:value[grid.AtStartOfRow]; $z:value[grid.AtEndOfRow];]</z:foreach></z:prepare>"));
                }
                finally
                {
                    Domain.Configuration.ShowElements.Remove(element);
                    (window.NumberOfColumns, window.NumberOfRows) = (columns, rows);
                }
            });
        });

        [Fact]
        public void CartTotalsAreSummedThenRoundedAndTheVatComesFromTheRoundedTotals() => f.Run(() =>
        {
            var visitor = new Visitor();
            visitor.LogonBehindLicenceCheck("byggnord");
            visitor.In("main.aspx", m =>
            {
                BaseDataClass cart = m.CreateDataClass("shoppingcart");
                // Line A is 3 × 33.333 = 99.999 net and 3 × 41.66625 = 124.99875 gross; line B is
                // 0.0049 net and 0.006125 gross.
                foreach (var (number, amount, price) in new[] { ("A", 3m, 33.333m), ("B", 1m, 0.0049m) })
                {
                    // Each record is started with bdInitNewRecord, filled field by field and
                    // appended with bdAddNewRecord.
                    cart.bdInitNewRecord();
                    cart.bdSetValue((int)ShoppingCartFields.Number, number);
                    cart.bdSetValue((int)ShoppingCartFields.Amount, amount);
                    cart.bdSetValue((int)ShoppingCartFields.Price, price);
                    // The gross prices are the net prices plus 25 percent, which makes the
                    // expected VAT a quarter of the net total.
                    cart.bdSetValue((int)ShoppingCartFields.GrossPrice, price * 1.25m);
                    cart.bdSetValue((int)ShoppingCartFields.CustomerPrice, price);
                    cart.bdSetValue((int)ShoppingCartFields.CustomerGrossPrice, price * 1.25m);
                    cart.bdSetValue((int)ShoppingCartFields.Currency, "NOK");
                    cart.bdAddNewRecord();
                }
                // 99.999 + 0.0049 and 124.99875 + 0.006125 are rounded to two decimals once, after summing.
                Assert.Equal(100.00m, cart.bdGetDecimal(ShoppingCartFields.TotalCustomerPrice));
                // Rounding each line first would give 125.00 + 0.01 = 125.01 gross and 25.01 VAT,
                // so these values show that the sum is rounded once.
                Assert.Equal(125.00m, cart.bdGetDecimal(ShoppingCartFields.TotalCustomerGrossPrice));
                // 125.00 − 100.00: the VAT is taken from the two rounded totals.
                Assert.Equal(25.00m, cart.bdGetDecimal(ShoppingCartFields.TotalVat));
                // 3 + 1 units over the two lines.
                Assert.Equal(4m, cart.bdGetDecimal(ShoppingCartFields.TotalAmount));
                Assert.Equal(2, cart.bdGetInt(ShoppingCartFields.TotalLines));
                // Deletes line A, which leaves only line B, whose 0.0049 rounds to 0.00.
                cart.bdFetchFirst();
                cart.bdDeleteRecord();
                Assert.Equal(0.00m, cart.bdGetDecimal(ShoppingCartFields.TotalCustomerPrice));
            });
        });

        [Fact]
        public void SingleUnitPricesAndStockAreCachedForTheirLifetime() => f.Run(() =>
        {
            var visitor = new Visitor();
            visitor.LogonBehindLicenceCheck("byggnord");
            visitor.In("main.aspx", m =>
            {
                var general = Domain.Configuration.GeneralConfiguration;
                // A 600-second lifetime lets the second lookups below be served from the cache.
                general.CachePriceLifeTime = 600;
                general.CacheStockLifeTime = 600;
                try
                {
                    // The first quantity-1 price and stock lookups fill the cache before the rows
                    // change.
                    Assert.Equal(405m, ErpServerCommon.GetAgreedPrice("SAG300", 1, false).CustomerPrice);
                    decimal stock = ErpServerCommon.GetStock("HAM100").AvailableStock;
                    // Changes the rows behind both lookups; the asserts that follow still see the
                    // values read before the change.
                    ShopFixture.Sql("UPDATE F0001.Prod SET SalePr = 500 WHERE ProdNo = 'SAG300'; UPDATE F0001.StcBal SET Bal = Bal + 7 WHERE ProdNo = 'HAM100' AND StcNo = 2");
                    Assert.Equal(405m, ErpServerCommon.GetAgreedPrice("SAG300", 1, false).CustomerPrice);
                    Assert.Equal(stock, ErpServerCommon.GetStock("HAM100").AvailableStock);
                    // Other quantities are never cached; a zero lifetime keeps nothing.
                    Assert.Equal(450m, ErpServerCommon.GetAgreedPrice("SAG300", 2, false).CustomerPrice);
                    // With zero lifetimes and the cache cleared, the next lookups read the changed
                    // rows.
                    general.CachePriceLifeTime = 0;
                    general.CacheStockLifeTime = 0;
                    Domain.Cache.Clear();
                    Assert.Equal(450m, ErpServerCommon.GetAgreedPrice("SAG300", 1, false).CustomerPrice);
                    ErpServerCommon.GetStock("HAM100");
                    // The stock now includes the 7 units added to warehouse 2.
                    Assert.Equal(stock + 7, ErpServerCommon.GetStock("HAM100").AvailableStock);
                }
                finally
                {
                    // Puts the price and stock rows back and turns caching off whatever the
                    // asserts did.
                    ShopFixture.Sql("UPDATE F0001.Prod SET SalePr = 450 WHERE ProdNo = 'SAG300'; UPDATE F0001.StcBal SET Bal = Bal - 7 WHERE ProdNo = 'HAM100' AND StcNo = 2");
                    general.CachePriceLifeTime = 0;
                    general.CacheStockLifeTime = 0;
                }
            });
        });

        [Fact]
        public void PluginsAreFoundFlaggedAndRefusedWithoutTheirLicence() => f.Run(() => new Visitor().In("main.aspx", m =>
        {
            // This assembly as a plug-in, and one made for another version of the shop.
            string plugins = HostingEnvironment.MapPath("~/Plugins");
            // The plug-in folders are written under ~/Plugins before PluginManager.Initialize
            // scans them.
            Directory.CreateDirectory(Path.Combine(plugins, "ShopTests"));
            File.WriteAllText(Path.Combine(plugins, "ShopTests", "description.json"), "{\"Name\":\"Shop tests\",\"Assembly\":\"Shop.Tests.dll\"}");
            // Copies this test assembly, which carries the LicenseRequired attribute, in as the
            // plug-in's code.
            File.Copy(typeof(ShopHost).Assembly.Location, Path.Combine(plugins, "ShopTests", "Shop.Tests.dll"), true);
            Directory.CreateDirectory(Path.Combine(plugins, "Future"));
            // Lists only version 9.9 as supported, so this plug-in lands in NotSupportedPlugins.
            File.WriteAllText(Path.Combine(plugins, "Future", "description.json"), "{\"Name\":\"Future\",\"Assembly\":\"Future.dll\",\"Supported\":[\"9.9\"]}");
            PluginManager.Initialize();

            PluginStatement statement = PluginManager.LoadedPlugins.Single(p => p.Name == "Shop tests");
            string flag = HostingEnvironment.MapPath("~/Config/Plugins/Shop-Tests.config");
            // The system name is formed from the display name "Shop tests".
            Assert.Equal("Shop-Tests", statement.SystemName);
            // Neither the statement nor the flag file marks the plug-in as installed before
            // MarkPluginAsInstalled.
            Assert.False(statement.IsInstalled || File.Exists(flag));
            Assert.Contains(PluginManager.NotSupportedPlugins, p => p.Name == "Future");
            // Writes a flag file containing "1" and adds the statement to InstalledPlugins.
            PluginManager.MarkPluginAsInstalled(statement);
            Assert.Equal("1", File.ReadAllText(flag));
            Assert.Contains(statement, PluginManager.InstalledPlugins);

            using (var scope = Domain.ServiceContainer.BeginScope())
            {
                var licences = scope.GetInstance<ILicenseService>();
                // The plug-in's assembly carries a LicenseRequired attribute that no licence
                // grants, the shop's own assembly needs none, and an unknown name has no status.
                Assert.Equal(LicenseStatus.LicenseRequired, licences.CheckLicense(statement.Reference));
                Assert.Equal(LicenseStatus.Available, licences.CheckLicense(typeof(Main).Assembly));
                Assert.Equal(LicenseStatus.Unknown, licences.CheckLicense("anything"));
            }
            // Registration refuses it for this run only: the flag file stays.
            var load = typeof(Domain).GetMethod("LoadPluginFromStatement", BindingFlags.NonPublic | BindingFlags.Static);
            // Loading returns false and leaves IsInstalled false, but the flag file still reads
            // "1".
            Assert.False((bool)load.Invoke(null, new object[] { statement, null }));
            Assert.False(statement.IsInstalled);
            Assert.Equal("1", File.ReadAllText(flag));
        }));

        /// <summary>
        /// Shared by the three listeners so the test can see which handlers ran and in what order.
        /// </summary>
        public static readonly List<string> Heard = new List<string>();

        /// <summary>
        /// The lowest priority value of the three listeners, and the first to handle the event.
        /// </summary>
        public class First : IEventListener<ClearCacheEvent>
        {
            public int Priority => 1;
            public void Handle(ClearCacheEvent e) => Heard.Add("first");
        }

        public class Failing : IEventListener<ClearCacheEvent>
        {
            public int Priority => 2;
            /// <summary>
            /// Throws on every event so the test can show that later listeners still run.
            /// </summary>
            public void Handle(ClearCacheEvent e) => throw new InvalidOperationException("fails");
        }

        public class Last : IEventListener<ClearCacheEvent>
        {
            public int Priority => 3;
            public void Handle(ClearCacheEvent e) => Heard.Add("last");
        }

        [Fact]
        public void EventsReachTheirListenersByPriorityPastAFailingOne() => f.Run(() => new Visitor().In("main.aspx", m =>
        {
            // Registered under names in the reverse of their priority order, so only Priority can
            // explain the order they are called in.
            Domain.ServiceContainer.Register<IEventListener<ClearCacheEvent>, Last>("last");
            Domain.ServiceContainer.Register<IEventListener<ClearCacheEvent>, Failing>("failing");
            Domain.ServiceContainer.Register<IEventListener<ClearCacheEvent>, First>("first");
            Domain.Resolve<IEventPublisher>().Publish(new ClearCacheEvent());
            // The failing listener adds nothing, its exception does not leave Publish, and the
            // last listener still runs.
            Assert.Equal(new[] { "first", "last" }, Heard);
        }));

        [Fact]
        public void UrlsArePlainOrFriendlyByTheUrlSettingsModule() => f.Run(() => new Visitor().In("main.aspx", m =>
        {
            var urls = new DefaultUrlProvider();
            // The space in "HAM 100" is escaped, and the color key ends up as a query parameter.
            var product = new Hashtable { ["number"] = "HAM 100", ["name"] = "Hammer 500 g", ["color"] = "red" };
            var group = new Hashtable { ["gid"] = 10, ["name"] = "Verktøy & Skruer" };
            // A URL_SETTINGS module without an "enabled" property still gives plain main.aspx
            // links.
            var settings = new Evvilix.eShop.Lib.Configuration.Module("URL_SETTINGS", null);
            Domain.Configuration.Modules.Add(settings);
            try
            {
                Assert.Equal("/main.aspx?page=article&artno=HAM%20100&color=red", urls.GetUri(product));
                Assert.Equal("/main.aspx?page=articlelist&gid=10", urls.GetUri(group));
                // A table with a number but no name or group id gets no URL.
                Assert.Null(urls.GetUri(new Hashtable { ["number"] = "HAM100" }));
                // Setting "enabled" to "true" switches the same tables to friendly paths.
                settings.Props.Add(new Evvilix.Sys.Lib.Xml.Property("enabled", "true"));
                Assert.Equal("/details/HAM%20100/hammer-500-g?color=red", urls.GetUri(product));
                // The name is lowercased, "ø" becomes "oe", "&" is dropped and the spaces become
                // single hyphens.
                Assert.Equal("/products/10/verktoey-skruer", urls.GetUri(group));
            }
            finally
            {
                // Removes the module so the other tests see the original configuration.
                Domain.Configuration.Modules.Remove(settings);
            }
        }));
    }
}
