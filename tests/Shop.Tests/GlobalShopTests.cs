using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Mvc;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Plugins.Providers;
using Evvilix.eShop.Web.Base.Plugins.Providers.Implementations;
using Evvilix.eShop.Web.eShop.Controllers;
using Evvilix.eShop.Web.Erp;
using Xunit;

namespace Shop.Tests
{
    /// <summary>
    /// The Global ERP's server (039) in a shop made with the Global ERP: its data classes, currency, logon hook and
    /// the checkout up to the licence check, over Global.* to the adapter (045) and the Global server stand-in.
    /// </summary>
    [Collection("globalshop")]
    public class GlobalShopTests
    {
        private readonly GlobalShopFixture f;

        public GlobalShopTests(GlobalShopFixture fixture) => f = fixture;

        [Fact]
        public void TheGlobalServersJobsRunInTheShopUpToTheLicenceCheck() => Assert.Equal("Snekkerhammer 500 g|Svensk Bygg AB|Kari Nordmann,Ola Nordmann|" +
            "Nordic Tools lager,Kari Nordmann|5001|H-100|DS-H-100 datablad|2|11|product S-300 gid=2211,group 1021 gid=1021,group 2211 gid=2211",
            f.Run(() =>
        {
            var visitor = new Visitor();
            visitor.LogonBehindLicenceCheck("nordic");
            ShopHost.Result = visitor.In("main.aspx", m =>
            {
                Assert.IsType<ErpServer>(Main.ErpServer);
                // The logon hook loaded the web user's ERP customer.
                Assert.Equal("Nordic Tools AS", m.Library.Customer.bdGetString(CustomerFields.Name));
                return string.Join("|", ShopJobTests.Rows(m, "article", "Name", ("number", "H-100")), ShopJobTests.Rows(m, "customer", "Name", ("number", 10002)),
                    ShopJobTests.Rows(m, "contact", "Name", ("CustomerNo", 10001)), ShopJobTests.Rows(m, "deliveryaddress", "Name"),
                    ShopJobTests.Rows(m, "order", "OrderNo", ("number", 10001)), ShopJobTests.Rows(m, "orderline", "ArticleNo", ("OrderNo", 5001)),
                    ShopJobTests.Rows(m, "erpdocument", "Name", ("ArticleNo", "H-100")), Main.ErpServer.GetCurrencyInfo("EUR")?.CurrencyNumber,
                    ShopJobTests.Rows(m, "article", "InterGroupNo", ("number", "H-100")), Typeahead(m, "skrue"));
            });

            // The cart takes the article from the Global ERP (the logged-on user's price: the list price, 25 % VAT); the
            // checkout passes the credit control and meets the licence check at step 3.
            string cart = visitor.Page("page=shoppingcart&zaction=add&artno=H-100&amount=2");
            Assert.Contains("<td>H-100</td><td>Snekkerhammer 500 g</td>", cart);
            Assert.Equal("500.00", Text(cart, "totalgross"));
            Assert.Equal(((int)CreditControlCodes.Ok).ToString(), Text(visitor.Page("page=orderstep1"), "creditcontrol"));
            visitor.Page("page=orderstep2", "yourref=PO+17&paymentmethod=0");
            Assert.Equal("license_auth_trans_unauthorized", Text(visitor.Page("page=orderstep3", "x=1"), "error"));
            visitor.Page("page=shoppingcart&zaction=deleteall");
        }));

        /// <summary>040's typeahead (/SearchAutocomplete?q=): each answer's type, number and the group its link names.</summary>
        private static string Typeahead(Main m, string q) => string.Join(",", ((List<SearchAutocompleteResult>)((JsonResult)new SearchAutocompleteController(
            new GroupUrls(), Domain.Configuration, m.Library.eShopSession).Search(q)).Data).Select(r => r.type + " " + r.number + " " + r.url));

        /// <summary>Links that name the group the typeahead chose (the shop's default provider leaves it out of a product's link).</summary>
        private sealed class GroupUrls : DefaultUrlProvider, IUrlProvider
        {
            string IUrlProvider.GetUri(string name, string number, int gid, string type, string culture) => "gid=" + gid;
        }

        private static string Text(string html, string id) => Regex.Match(html, "id=\"" + id + "\">([^<]*)<").Groups[1].Value;
    }
}
