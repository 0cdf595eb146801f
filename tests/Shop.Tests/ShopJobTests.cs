using System;
using System.Linq;
using System.Text.RegularExpressions;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Business;
using Evvilix.eShop.Web.Config;
using Galbemex.Payment.Terminal;
using Xunit;

namespace Shop.Tests
{
    /// <summary>
    /// The jobs of the shop's core (036-039) as 040's pages run them, in the shop's application domain with the Fusion
    /// server, the eShop and Business adapters and the ERP's stand-in database behind. No licence exists: the
    /// administrator logs on; a customer's session is entered just behind the licence check (Visitor.LogonBehindLicenceCheck).
    /// </summary>
    [Collection("shop")]
    public class ShopJobTests
    {
        private readonly ShopFixture f;

        public ShopJobTests(ShopFixture fixture) => f = fixture;

        private static string Text(string html, string id) => Regex.Match(html, "id=\"" + id + "\">([^<]*)<").Groups[1].Value;

        private static Visitor Customer()
        {
            var visitor = new Visitor();
            visitor.LogonBehindLicenceCheck("byggnord");
            return visitor;
        }

        [Fact]
        public void TheAdministratorLogsOnAndEveryOtherLogonMeetsTheLicenceCheck() => f.Run(() =>
        {
            var admin = new Visitor();
            Assert.Equal(ErrorCodes.None, admin.Logon("administrator", ShopHost.Hash("administrator", ShopHost.AdminPassword)));
            Assert.Equal(ErrorCodes.None, admin.In("main.aspx", m => Main.GetAdminLogonInfo(out _)));
            Assert.True(admin.In("main.aspx", m => Main.AdministratorMode && m.Library.eShopSession.User.IsMemberOfGroup("Administrators")));
            Assert.Equal(ErrorCodes.AccessDenied, new Visitor().Logon("byggnord", ShopHost.Hash("byggnord", "byggnord.pw")));
            // A guest (login mode 1) is no administrator either.
            Assert.Equal(ErrorCodes.AccessDenied, new Visitor().In("main.aspx", m =>
            {
                var general = Domain.Configuration.GeneralConfiguration;
                general.LoginMode = 1;
                try { return m.LogonGuest(); } finally { general.LoginMode = 0; }
            }));

            // Behind the check the session holds the web user, the ERP customer and the support data class.
            var customer = Customer();
            customer.In("main.aspx", m =>
            {
                Assert.Equal("Byggmakker Nord AS", m.Library.Customer.bdGetString(CustomerFields.Name));
                Assert.Equal("byggnord", m.GetDataClass("session", "webuser").bdGetString(WebUserFields.LoginId));
                Assert.IsType<SupportDataClass>(m.GetDataClass("session", "support"));
                Assert.Equal("en", m.Library.CurrentCulture);
            });
        });

        [Fact]
        public void DataClassesAndRoutinesComeFromTheConfigServerFirstThenTheErpServer() => f.Run(() => Customer().In("main.aspx", m =>
        {
            Assert.IsType<BusinessServer>(Main.ErpServer);
            Assert.IsType<ShoppingCartDataClass>(m.CreateDataClass("shoppingcart"));
            Assert.IsType<BusinessArticleDataClass>(m.CreateDataClass("article"));
            Assert.Null(m.CreateDataClass("nosuchthing"));
            Assert.Equal("zpiderorder", m.GetRoutineNameForPage("OrderStep2"));
            Assert.Equal("zpiderprofile", m.GetRoutineNameForPage("updatenewuser"));
            Assert.Null(m.GetRoutineNameForPage("front"));
            Assert.IsType<ProfileRoutineClass>(m.PrepareRoutineClass("userprofile"));
            Assert.IsType<OrderRoutineClass>(m.GetRoutineClassByName("zpiderorder"));
        }));

        [Fact]
        public void TheCartAddsRecalculatesSavesAndRestores() => f.Run(() =>
        {
            var visitor = Customer();
            visitor.Page("page=shoppingcart&zaction=add&artno=HAM100&amount=2");
            string cart = visitor.Page("page=shoppingcart&zaction=add&artno=SKR200&amount=3");
            // The customer's agreed price (180 less 10 %) and the bonus price of SKR200 (80 less 10 %), 25 % VAT.
            Assert.Equal(new[] { "162.0000", "72.0000" }, Regex.Matches(cart, "class=\"price\">([^<]*)<").Cast<Match>().Select(m => m.Groups[1].Value));
            Assert.Equal("540.0000", Text(cart, "totalprice"));
            Assert.Equal("135.0000", Text(cart, "totalvat"));
            Assert.False(visitor.Page("page=shoppingcart&zaction=add&artno=NOSUCH&amount=1").Contains("NOSUCH"));

            // Posting 12 hammers reaches the next quantity step (170 less 10 %); the cart is saved and restored.
            cart = visitor.Page("page=shoppingcartdetails", "shoppingcart.amount[1]=12");
            Assert.Equal("2052.0000", Text(cart, "totalprice"));
            Assert.Equal("1836.0000", Text(visitor.Page("page=shoppingcart&zaction=deleteline&cartlineno=" +
                Regex.Matches(cart, "cartlineno=(\\d+)").Cast<Match>().Last().Groups[1].Value), "totalprice"));

            // A new session of the same user gets the saved cart back at logon.
            Assert.Equal("1836.0000", Text(Customer().Page("page=shoppingcart"), "totalprice"));
            Assert.Equal("0", Text(visitor.Page("page=shoppingcart&zaction=deleteall"), "totallines"));
            Assert.Equal("0", Text(Customer().Page("page=shoppingcart"), "totallines"));
        });
    }
}
