/*
 * Checks the configuration rules with in-memory objects only: joining a custom configuration onto
 * a system one and diffing it back, a BinaryFormatter round trip, order status lookup by ERP
 * status, attribute number formats and product group filtering. Every test that needs a base
 * configuration builds a fresh one through System(), so no test sees another's changes.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Evvilix.eShop.Lib.Configuration;
using Xunit;

namespace eShop.Tests
{
    /// <summary>The configuration rules the jobs rest on: join and diff, order statuses, product group trees.</summary>
    public class ConfigurationRulesTests
    {
        /// <summary>
        /// Builds the base configuration: the site System.Site with culture en and design Default,
        /// and the texts TXT_0 to TXT_11, which the serialization test reads up to the last one.
        /// </summary>
        private static eShopConfiguration System()
        {
            var config = new eShopConfiguration();
            var site = new Site("System.Site") { DefaultCulture = "en", Design = "Default" };
            config.Sites.Add(site);
            for (int i = 0; i < 12; i++) config.Texts.Add(new Text("TXT_" + i, "text " + i));
            return config;
        }

        [Fact]
        public void CustomSitesInheritTheSystemSiteAndDiffKeepsOnlyTheChanges()
        {
            var custom = new eShopConfiguration();
            custom.Sites.Add(new Site("Shop") { Design = "Blue" });
            custom.Texts.Add(new Text("TXT_1", "changed"));

            // Join gives the Shop site the en culture of System.Site while its own Blue design
            // stays, and TXT_1 takes the custom text.
            var joined = System();
            joined.Join(custom);
            var shop = (Site)joined.Sites["Shop"];
            Assert.Equal("en", shop.DefaultCulture);
            Assert.Equal("Blue", shop.Design);
            Assert.Equal("changed", joined.Texts.GetText("TXT_1", "en"));

            // Diffing against a fresh base turns the inherited culture back into null and leaves
            // only TXT_1, the one text that differs.
            var diff = joined.Diff(System());
            Assert.Equal("Blue", ((Site)diff.Sites["Shop"]).Design);
            Assert.Null(((Site)diff.Sites["Shop"]).DefaultCulture);
            Assert.Equal(new[] { "TXT_1" }, diff.Texts.Cast<Text>().Select(t => t.Name));
        }

        [Fact]
        public void AConfigurationWithManyItemsCrossesTheWireAsTheMessagingSerializesIt()
        {
            var config = System();
            config.ProductGroup.SetProductGroupItem(new ProductGroupItem("Tools") { Id = 10 }, 0);
            var module = new Module("Header", "The page header");
            module.Menus.Add(new Menu("Top", "HorizontalTopRight") { RootItem = new MenuItem("Root") });
            config.Modules.Add(module);
            var stream = new MemoryStream();
            // Round-trips through BinaryFormatter; the asserts read the last text, group 10 and
            // the menu's first item from the copy.
            new BinaryFormatter().Serialize(stream, config);
            stream.Position = 0;
            var copy = (eShopConfiguration)new BinaryFormatter().Deserialize(stream);
            Assert.Equal("text 11", copy.Texts.GetText("TXT_11", "en"));
            Assert.Equal("Tools", copy.ProductGroup[10].Name);
            Assert.NotNull(((Menu)((Module)copy.Modules["Header"]).Menus["Top"])[0]);
        }

        [Fact]
        public void OrderStatusIsFoundByTheErpStatusValueOrBitWithTheLowestPriority()
        {
            var statuses = new OrderStatusCollection();
            var open = new OrderStatus("Open", null);
            open.OrderStatusMaps.Add(new OrderStatusMap(ErpClientType.GalbemexBusiness, 0, 1, 2));
            var sent = new OrderStatus("Sent", null);
            sent.OrderStatusMaps.Add(new OrderStatusMap(ErpClientType.GalbemexBusiness, 1, 4, 1));
            sent.OrderStatusMaps.Add(new OrderStatusMap(ErpClientType.GalbemexGlobal, 0, 1, 0));
            statuses.Add(open);
            statuses.Add(sent);

            // Business status 1 finds Open; 6 finds Sent because it holds 4; 2 matches neither map
            // of Business, so the lookup gives null.
            Assert.Same(open, statuses.GetOrderStatus(ErpClientType.GalbemexBusiness, 1));
            Assert.Same(sent, statuses.GetOrderStatus(ErpClientType.GalbemexBusiness, 4 | 2));
            Assert.Same(sent, statuses.GetOrderStatus(ErpClientType.GalbemexGlobal, 1));
            Assert.Null(statuses.GetOrderStatus(ErpClientType.GalbemexBusiness, 2));
            ((OrderStatusMap)sent.OrderStatusMaps[0]).Disabled = true;
            // With Sent's Business map disabled, status 4 finds nothing, and Sent's Global map
            // does not stand in for it.
            Assert.Null(statuses.GetOrderStatus(ErpClientType.GalbemexBusiness, 4));
        }

        [Fact]
        public void NumberAndMoneyFormatsShowTheAttributesDecimals()
        {
            var culture = CultureInfo.GetCultureInfo("en-US");
            // The double with Number and the decimal with Money both come out with en-US grouping
            // and two decimals.
            Assert.Equal("1,234.50", new WebAttribute { FormatType = FormatType.Number, Decimals = 2 }.Format(1234.5, culture));
            Assert.Equal("1,234.50", new WebAttribute { FormatType = FormatType.Money, Decimals = 2 }.Format(1234.5m, culture));
        }

        [Fact]
        public void ProductGroupsAreFilteredByEnabledAndUserGroups()
        {
            var groups = new ProductGroup("Erp");
            var tools = new ProductGroupItem("Tools") { Id = 10 };
            var saws = new ProductGroupItem("Saws") { Id = 1010, UserGroupsAsString = "Dealers" };
            var hidden = new ProductGroupItem("Hidden") { Id = 1011, Enabled = false };
            // The second argument is the parent's Id, so Saws and Hidden hang under Tools, as
            // Level 2 and Pid 10 confirm.
            groups.SetProductGroupItem(tools, 0);
            groups.SetProductGroupItem(saws, 10);
            groups.SetProductGroupItem(hidden, 10);

            Assert.Equal(2, saws.Level);
            Assert.Equal(10, saws.Pid);
            Assert.Null(groups.GetProductGroupItem(1010, "Customers"));
            Assert.Same(saws, groups.GetProductGroupItem(1010, "Dealers"));
            Assert.Null(groups.GetProductGroupItem(1011, "Dealers"));
            // Hidden is disabled, so even Dealers see only Tools and Saws.
            Assert.Equal(new[] { "Tools", "Saws" }, tools.Parent.GetDescendants("Dealers").Select(g => g.Name));
            // Sorting by name length makes the comparison independent of the order the groups are
            // returned in.
            Assert.Equal(new[] { "Root", "Tools" }, groups.GetProductGroupItems("Customers").Select(g => g.Name).OrderBy(n => n.Length));
        }
    }
}
