using System;
using System.Text;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base.Plugins.Events;
using Evvilix.eShop.Web.Base.Services;
using Evvilix.Sys.Lib.Cryptography;
using Plugin.AgentLogin;
using Plugin.GoogleTagManager;
using Plugin.Payment.KlarnaCheckout;
using Xunit;

namespace Plugins1.Tests
{
    /// <summary>
    /// Rules the plug-ins' jobs rest on that run without the shop behind them.
    /// </summary>
    public class PluginRuleTests
    {
        [Theory]
        [InlineData("10042")]
        [InlineData("7")]
        [InlineData("ACT-900017")]
        public void Permanent_login_link_carries_the_number_encrypted_and_decodes_back(string customerNo)
        {
            // As CreatePermanentHash makes the x=/a= value and LoginWithPermanent reads it.
            const string key = "fusion-secret-1300--5f4dcc3b";
            // The cipher text string is Base32-encoded as UTF-8 bytes, the same way the link value
            // is built.
            string token = Base32.ToBase32String(Encoding.UTF8.GetBytes(new RijndaelStandard(key, 128).Encrypt(customerNo)));

            // The token uses only these 32 upper-case symbols, and decoding accepts them in lower
            // case.
            Assert.Matches("^[QAZ2WSX3EDC4RFV5TGB6YHN7UJM8K9LP]+$", token);
            string encrypted = Encoding.UTF8.GetString(Base32.FromBase32String(token.ToLowerInvariant()));
            Assert.Equal(customerNo, new RijndaelStandard(key, 128).Decrypt(encrypted));
        }

        [Fact]
        public void Hmac_login_compares_the_lower_case_sha256_of_the_upper_cased_number_and_secret()
        {
            // The hash is 64 lower-case hex digits.
            Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", LoginFunctions.GetHashSha256("abc"));
            // Case changes the hash, so both sides must upper-case before hashing.
            Assert.NotEqual(LoginFunctions.GetHashSha256("10042:S3CRET"), LoginFunctions.GetHashSha256("10042:s3cret"));
        }

        static (PageBuilderService page, GoogleTagManagerInserter inserter) TagManager(string gaId, bool consent = false, bool dataLayerOnly = false)
        {
            var configuration = new eShopConfiguration();
            configuration.Modules.Add(new Module(GoogleTagManagerPlugin.ModuleName, null)
                .SetProperty(GoogleTagManagerPlugin.PropertyName, gaId)
                .SetProperty(GoogleTagManagerPlugin.CookieConsent, consent)
                .SetProperty(GoogleTagManagerPlugin.DataLayerOnly, dataLayerOnly));
            var page = new PageBuilderService(configuration) { SiteName = "Shop" };
            page.AppendTitle("Bolts </script>");
            return (page, new GoogleTagManagerInserter(page, configuration));
        }

        [Fact]
        public void Tag_manager_puts_the_data_layer_first_and_the_loader_with_the_id_in_every_page_head()
        {
            var (page, inserter) = TagManager("GTM-AB12");
            page.AppendHeadContent("<link rel='stylesheet' />");
            inserter.Handle(new PagePreRenderEvent());

            // The data layer goes before head content that already exists (the stylesheet,
            // head[1]), and the loader goes after it.
            var head = page.RenderHeadContent().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            Assert.Equal("<script>dataLayer = [{\"TitleTag\":\"Bolts \\u003c/script\\u003e | Shop\"}];</script>", head[0]);
            Assert.StartsWith("<script>(function(w,d,s,l,i)", head[2]);
            Assert.EndsWith("'dataLayer','GTM-AB12');</script>", head[2]);
        }

        [Fact]
        public void Tag_manager_waits_for_consent_writes_only_the_data_layer_or_nothing_as_configured()
        {
            var (consentPage, consent) = TagManager("GTM-AB12", consent: true);
            consent.Handle(new PagePreRenderEvent());
            Assert.Contains("<script type='text/plain' cookie-consent='tracking'>(function", consentPage.RenderHeadContent());

            var (dataLayerPage, dataLayerOnly) = TagManager("GTM-AB12", dataLayerOnly: true);
            dataLayerOnly.Handle(new PagePreRenderEvent());
            Assert.StartsWith("<script>dataLayer = [", dataLayerPage.RenderHeadContent());
            Assert.DoesNotContain("googletagmanager", dataLayerPage.RenderHeadContent());

            // An empty id writes no head content at all.
            var (emptyPage, noId) = TagManager("");
            noId.Handle(new PagePreRenderEvent());
            Assert.False(emptyPage.HasHeadContent);
        }

        [Theory]
        [InlineData(100, 125, 25)]
        [InlineData(80, 100, 25)]
        [InlineData(100, 115, 15)]
        [InlineData(0, 125, 0)]
        [InlineData(100, 0, 0)]
        public void Klarna_order_lines_take_the_vat_percent_from_the_agreed_net_and_gross_price(double net, double gross, double percent)
        {
            // The percent is (gross - net) / net * 100, e.g. 80 to 100 gives 25. A zero net or
            // zero gross gives 0 instead of dividing by zero.
            Assert.Equal((decimal)percent, CheckOut.GetVATPercent((decimal)net, (decimal)gross));
            Assert.Equal(percent, CheckOut.Vat(net, gross), 6);
        }

        [Fact]
        public void Klarna_vat_refuses_a_net_price_above_the_gross_price()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => CheckOut.Vat(125, 100));
        }
    }
}
