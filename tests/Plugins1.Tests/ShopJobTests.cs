using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Plugins1.Tests
{
    /// <summary>The plug-ins' jobs through the running shop (see <see cref="PluginShop"/>).</summary>
    [Collection("plugin shop")]
    public class ShopJobTests
    {
        /// <summary>
        /// The fixture is shared by every class in the "plugin shop" collection, so the shop's
        /// state (carts, users, orders) carries over between tests.
        /// </summary>
        readonly PluginShop f;

        public ShopJobTests(PluginShop f) => f = this.f = f;

        /// <summary>The agent link control's links (login-hash.ascx in a template), as the administrator's page shows them.</summary>
        string[] AgentLinks(Browser admin) => Regex.Matches(admin.Get("main.aspx?page=zagent").Body, "href=\"/(login-hash\\?[^\"]+)\"")
            .Cast<Match>().Select(m => WebUtility.HtmlDecode(m.Groups[1].Value)).ToArray();

        [Fact]
        public void AgentLinksLogTheCustomerOnInEachModeAndAWrongHashIsRefused()
        {
            var admin = f.Admin();
            string[] links = AgentLinks(admin);
            // Each link is cut to its mode and customer number by dropping the prefix and the last
            // parameter's value, e.g. "login-hash?cust=10004&hash=abc" becomes "cust=10004&hash=".
            Assert.Equal(new[] { "cust=10004&hash=", "cust=10004&x=", "actorno=1004&a=", "cust=10001&x=" }, links.Select(l => Regex.Replace(l, "^login-hash\\?|(?<==)[^&]+$", "")));
            // The seller (the administrator) follows them: the hash holds his session's security token, the permanent
            // links (x=, a=) do not.
            Assert.Equal("/main.aspx", admin.Get(links[0]).Location);
            // Each fresh administrator browser has its own session; the permanent links still log
            // on there.
            Assert.Equal("/main.aspx", f.Admin().Get(links[1]).Location);
            Assert.Equal("/main.aspx", f.Admin().Get(links[2]).Location);
            // The hash link from the first session fails in another session, because its token
            // belongs to the first.
            Assert.Equal("/logout.aspx?hashlogin=failed-mismatch", f.Admin().Get(links[0]).Location);
            // A browser with no session at all is refused the same way.
            Assert.Equal("/logout.aspx?hashlogin=failed-mismatch", new Browser().Get("login-hash?cust=10004&hash=" + WebUtility.UrlEncode(Convert.ToBase64String(new byte[40]))).Location);
            // The customer "kunde1" is no administrator: the shop's logon of it meets the licence check.
            var customer = f.Admin();
            Assert.Equal("/main.aspx", customer.Get(links[3]).Location);
            // The hash logon itself succeeds; the licence check only bites on the next page load.
            Assert.Equal("/logout.aspx?method=loginfailed", customer.Get("main.aspx").Location);
            // HMAC: the ERP's customer record has no "secret".
            Assert.Equal("/logout.aspx?missing-secret", new Browser().Get("login-hash?cust=10004&hmac=00").Location);
        }

        [Fact]
        public void TheSellerStaysInTheSessionOfTheCustomerHeLoggedOn()
        {
            var seller = f.Admin();
            seller.Get(AgentLinks(seller)[0]);
            // The redirect to the customer's landing page shows the session now belongs to kunde2.
            Assert.Equal("/admin/admin.aspx", seller.Get("main.aspx").Location);
            Assert.Equal("kunde2", seller.Cookie("Evvilix.eShop.Customer"));
            // The next page's load puts the seller (the administrator) in the session and the cookie.
            Assert.Equal(200, seller.Get("main.aspx").Status);
            Assert.Equal("administrator", seller.Cookie("Evvilix.eShop.Customer"));
        }

        /// <summary>
        /// Every call waits just over a second first, so earlier calls from the same address in
        /// these tests do not trip the two-a-second throttle.
        /// </summary>
        static (int Status, string Body) Authenticate(string json)
        {
            Thread.Sleep(1100); // api/authenticate takes 2 calls a second from an address
            var r = new Browser().Post("api/authenticate", json, "application/json");
            return (r.Status, r.Body);
        }

        [Fact]
        public void TheApiIssuesATokenThatWhoAmIReadsAndRefusesWrongPasswordsLockedUsersAndTheLicenceCheck()
        {
            // The requested expiry is far more than a week ahead, so the week cap checked below is
            // what sets exp.
            var (status, body) = Authenticate("{\"Username\":\"Administrator\",\"Password\":\"" + PluginShop.AdminPassword + "\",\"ExpiresUtc\":\"2090-01-01T00:00:00Z\"}");
            Assert.Equal(200, status);
            string token = Regex.Match(body, "\"Token\":\"([^\"]+)\"").Groups[1].Value;
            // HS256, the user's claims, expiry at most a week ahead.
            string payload = token.Split('.')[1].Replace('-', '+').Replace('_', '/');
            payload = Encoding.UTF8.GetString(Convert.FromBase64String(payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=')));
            Assert.Contains("\"UserId\":\"administrator\"", payload);
            Assert.Contains("\"WebUserNo\":1", payload);
            double exp = double.Parse(Regex.Match(payload, "\"exp\":([0-9.]+)").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
            // The lower bound leaves about 2.4 hours of slack for the time the test takes.
            Assert.InRange(DateTimeOffset.FromUnixTimeSeconds((long)exp).UtcDateTime, DateTime.UtcNow.AddDays(6.9), DateTime.UtcNow.AddDays(7).AddSeconds(1));   // exp is in whole seconds

            // Same throttle wait before each further call to the API.
            Thread.Sleep(1100);
            var whoAmI = new Browser().Get("api/authenticate/whoami", "Bearer " + token);
            Assert.Equal(200, whoAmI.Status);
            Assert.Contains("\"Roles\":[\"Administrators\"]", whoAmI.Body);
            Thread.Sleep(1100);
            // Changing the last two characters breaks the signature, so the token is refused.
            Assert.Equal(401, new Browser().Get("api/authenticate/whoami", "Bearer " + token.Substring(0, token.Length - 2) + "xx").Status);

            // Wrong password 401, locked user 403, non-administrator 401 through the licence
            // check, missing password 400.
            Assert.Equal(401, Authenticate("{\"Username\":\"administrator\",\"Password\":\"wrong\"}").Status);
            Assert.Equal(403, Authenticate("{\"Username\":\"lockedadmin\",\"Password\":\"Locked.pw.1\"}").Status);
            Assert.Equal(401, Authenticate("{\"Username\":\"kunde1\",\"Password\":\"Kunde.pw.1\"}").Status);
            Assert.Equal(400, Authenticate("{\"Username\":\"kunde1\"}").Status);
        }

        [Fact]
        public void TheApiThrottlesAnAddressToTwoAuthenticationsASecond()
        {
            Thread.Sleep(1100);
            // Five posts back to back fall within one second: at least one is throttled, and at
            // least one reaches the credential check and fails it.
            var answers = Enumerable.Range(0, 5).Select(_ => new Browser().Post("api/authenticate", "{\"Username\":\"x\",\"Password\":\"y\"}", "application/json")).ToArray();
            Assert.Contains(answers, a => a.Status == 429 && a.Body.Contains("quota exceeded"));
            Assert.Contains(answers, a => a.Status == 401);
        }

        [Fact]
        public void ClerkRecommendsArticlesInTemplatesAndConfiguresItsScriptOnEveryPage()
        {
            string page = f.Admin().Get("main.aspx?page=zclerk").Body;
            // The stand-in's articles, as the ERP has them (NOSUCH is no article).
            Assert.Equal(new[] { "HAM100", "SKR200" }, Regex.Matches(page, "<span class=\"rec\">([^<]*)</span>").Cast<Match>().Select(m => m.Groups[1].Value).OrderBy(x => x));
            Assert.Contains("Clerk('config',{\"key\":\"pubkey\",\"collect_email\":true", page);
            Assert.Contains("/Plugins/js?v=", page);
        }

        [Fact]
        public void ClerkLogsTheEmailOfAUserWhoLogsOn()
        {
            f.Front("kunde2", "Kunde.pw.2", "/admin/admin.aspx");
            // The list is read under its own lock, so the scan does not overlap an entry being
            // added.
            lock (f.Clerk.LoggedEmails)
                Assert.Contains(f.Clerk.LoggedEmails, e => e.Email == "info@svenskbygg.se" && !string.IsNullOrEmpty(e.Visitor));
        }

        [Fact]
        public void ClerkDataFeedListsTheShopsArticles()
        {
            var feed = new Browser().Get("ClerkDataFeed");
            Assert.Equal(200, feed.Status);
            Assert.Matches("\"id\": \"HAM100\",\\s*\"name\": \"Hammer 500 g\"", feed.Body);
        }

        [Fact]
        public void TagManagerPutsTheDataLayerAndItsLoaderInThePageHead()
        {
            string head = Regex.Match(f.Admin().Get("main.aspx").Body, "<head>(.*?)</head>", RegexOptions.Singleline).Groups[1].Value;
            // Newlines are removed so that ".*" can span the whole head without Singleline.
            Assert.Matches("<script>dataLayer = \\[\\{\"TitleTag\":\"[^\"]*\"\\}\\];</script>.*'dataLayer','GTM-P1'\\);</script>", head.Replace("\n", ""));
        }

        [Fact]
        public void KlarnaCheckoutPushAndConfirmationMakeTheOrderAndReportThePurchase()
        {
            var customer = f.Front("kunde2", "Kunde.pw.2", "/admin/admin.aspx");
            // The cart is emptied first because it persists for the customer across tests in the
            // shared shop.
            customer.Get("main.aspx?page=shoppingcart&zaction=deleteall");
            customer.Get("main.aspx?page=shoppingcart&zaction=add&artno=HAM100&amount=2");
            // Two hammers at 200.00 and 25 % VAT: 500.00 NOK in Klarna's minor units.
            var snippet = Regex.Match(customer.Get("klarna/checkout").Body, "data-order-id=\"([^\"]+)\" data-amount=\"(\\d+)\" data-currency=\"(\\w+)\"");
            Assert.Equal("50000 NOK", snippet.Groups[2].Value + " " + snippet.Groups[3].Value);
            string id = snippet.Groups[1].Value;
            Assert.Contains("&quot;Status&quot;: &quot;checkout_incomplete&quot;", customer.Get("klarna/debug?klarna_order_id=" + id).Body);

            // Unpaid: the push sends the buyer back to the checkout. Paid (the test's own call to the billing stand-in):
            // the order is made, saved to the ERP, acknowledged with the shop's order number and mailed.
            Assert.Equal("/klarna/checkout", customer.Post("klarna/push?klarna_order_id=" + id, "").Location);
            using (var web = new WebClient())
            {
                web.Headers[HttpRequestHeader.ContentType] = "application/json";
                // Completing the order at the billing service marks it paid, so the next push
                // makes the order.
                web.UploadString($"http://127.0.0.1:{PluginShop.KlarnaPort}/stand-in/orders/{id}/complete", "{\"billing_address\":{\"given_name\":\"Sven\",\"family_name\":\"Bygg\"," +
                    "\"organization_name\":\"Svensk Bygg AB\",\"email\":\"sven.klarna@svenskbygg.example\",\"street_address\":\"Kungsgatan 3\",\"postal_code\":\"11156\",\"city\":\"Stockholm\"}}");
            }
            Assert.Equal(200, customer.Post("klarna/push?klarna_order_id=" + id, "").Status);
            string debug = customer.Get("klarna/debug?klarna_order_id=" + id).Body;
            Assert.Contains("&quot;Status&quot;: &quot;created&quot;", debug);
            string orderNo = Regex.Match(debug, "&quot;MerchantReference1&quot;: &quot;(\\d+)&quot;").Groups[1].Value;
            // f.Sql returns the columns joined by tabs.
            Assert.Equal("5\tKLARNACHECKOUT", f.Sql($"SELECT OrderState, Free1 FROM EvvilixOrder WHERE EvvilixOrderNo = {orderNo}"));
            Assert.True(File.Exists(Path.Combine(f.Work, "fusion", "F0001", "ORDERSR", $"order(evvilix-{orderNo}).xml")));
            Assert.Contains(f.Mails(), m => m.Contains("sven.klarna@svenskbygg.example"));

            // The confirmation: the snippet, the order placed (Tag Manager's purchase push, Clerk's sale), the cart emptied.
            string confirmation = customer.Get("klarna/confirmation?klarna_order_id=" + id).Body;
            Assert.Contains($"<div class=\"klarna-confirmation\"><div id=\"klarna-checkout-container\" data-order-id=\"{id}\"", confirmation);
            // Revenue includes VAT: 500.00 at 25 % holds 100.00 tax.
            Assert.Matches("dataLayer.push\\(\\{\"ecommerce\":\\{\"purchase\":\\{\"actionField\":\\{\"id\":\"\\d+\",\"revenue\":\"500.0000\",\"tax\":\"100.00\"\\},\"products\":\\[\\{[^]]*\"id\":\"HAM100\"", confirmation);
            // The unit price includes VAT: 200.00 × 1.25 = 250.0.
            Assert.Contains("data-products='[{\"id\":\"HAM100\",\"quantity\":2,\"price\":250.0}]'", confirmation);
            Assert.DoesNotContain("class=\"cartline\"", customer.Get("main.aspx?page=shoppingcart").Body);
        }

        [Fact]
        public void KlarnaPushForABuyerWithoutCustomerNumberMakesTheWebUserAndTheOrder()
        {
            var admin = f.Admin();      // no customer number: the checkout's merchant data carries CustomerNo 0
            admin.Get("main.aspx?page=shoppingcart&zaction=deleteall");
            admin.Get("main.aspx?page=shoppingcart&zaction=add&artno=SAG300&amount=2");
            admin.Get("main.aspx?page=shoppingcart&zaction=add&artno=SKR200&amount=1");
            string id = Regex.Match(admin.Get("klarna/checkout").Body, "data-order-id=\"([^\"]+)\"").Groups[1].Value;
            using (var web = new WebClient())
            {
                web.Headers[HttpRequestHeader.ContentType] = "application/json";
                web.UploadString($"http://127.0.0.1:{PluginShop.KlarnaPort}/stand-in/orders/{id}/complete", "{\"billing_address\":{\"given_name\":\"Ola\",\"family_name\":\"Nybruker\"," +
                    "\"email\":\"ola.nybruker@example.no\",\"street_address\":\"Nyveien 7\",\"postal_code\":\"0150\",\"city\":\"Oslo\"}}");
            }
            Assert.Equal(200, admin.Post("klarna/push?klarna_order_id=" + id, "").Status);
            // The new web user is top-level (parent 0) and has been given a customer number
            // ("CustomerNo > 0" reads 1); only the first 84 characters of the address XML are
            // compared.
            Assert.Equal("Ola Nybruker\t0\t1\t<WebUserAddress Name=\"Ola Nybruker\" Address1=\"Nyveien 7\" ZipCode=\"0150\" Place=\"Oslo\"",
                f.Sql("SELECT Name, ParentWebUserNo, CustomerNo > 0, LEFT(Address, 84) FROM WebUser WHERE LoginId = 'ola.nybruker@example.no'"));
            Assert.Equal("5\tKLARNACHECKOUT", f.Sql("SELECT OrderState, Free1 FROM EvvilixOrder WHERE WebUserNo = (SELECT WebUserNo FROM WebUser WHERE LoginId = 'ola.nybruker@example.no')"));
        }

        [Fact]
        public void TheCurrencySwitchLogsOnItsGuestAndKeepsTheCart()
        {
            // A guest who is no administrator meets the licence check: back to main.aspx.
            var refused = f.Front("kunde2", "Kunde.pw.2", "/admin/admin.aspx");
            // When refused, the switch ignores the return address.
            Assert.Equal("/main.aspx", refused.Get("currency/10?return=/main.aspx%3Fpage%3Dshoppingcart").Location);

            var customer = f.Front("kunde2", "Kunde.pw.2", "/admin/admin.aspx");
            customer.Get("main.aspx?page=shoppingcart&zaction=deleteall");
            customer.Get("main.aspx?page=shoppingcart&zaction=add&artno=SAG300&amount=3");
            // When the switch succeeds, it redirects to the decoded return address.
            Assert.Equal("/main.aspx?page=shoppingcart", customer.Get("currency/2?return=/main.aspx%3Fpage%3Dshoppingcart").Location);
            string cart = customer.Get("main.aspx?page=shoppingcart").Body;
            Assert.Contains("<tr class=\"cartline\"><td>SAG300</td>", cart);
            Assert.Contains("value=\"3\"", cart);
        }

        /// <summary>Self-registration by a guest (main.aspx?page=newuser, then its post); the saved user's company fields and rating.</summary>
        string Register(string loginId, string companyNo)
        {
            var guest = new Browser();
            guest.Get("main.aspx");
            guest.Get("main.aspx?page=newuser");
            // Form keys carry the "¤newuser" suffix; escaped as UTF-8 it becomes "%C2%A4", as
            // written literally in the order step post further down.
            guest.Post("main.aspx?page=updatenewuser", string.Join("&", new[] { ("name", "Reg " + loginId), ("loginid", loginId), ("password", "Reg.pw.1"),
                ("retypedpassword", "Reg.pw.1"), ("emailaddress", loginId + "@reg.example"), ("companynumber", companyNo) }
                .Select(p => Uri.EscapeDataString(p.Item1 + "¤newuser") + "=" + Uri.EscapeDataString(p.Item2))));
            // Gives an empty string when no user was saved.
            return f.Sql($"SELECT CompanyNo, CompanyName, PositionDescription FROM WebUser WHERE LoginId = '{loginId}'");
        }

        [Fact]
        public void CreditSafeChecksTheCompanyAtRegistrationAndWritesItsRating()
        {
            // The number as digits; found in CreditSafe, or as a sub-unit in the company register (its name, the parent's
            // record); after saving, the credit rating in the module's creditEvalField.
            Assert.Equal("973456789\tBolt og Mutter AS avd. Bergen\tA (82) Low risk", Register("regbergen", "NO 973 456 789"));
            // Hyphens are dropped as well.
            Assert.Equal("987654321\tSvak Handel AS\tD (21) High risk", Register("regsvak", "987-654-321"));
            // A company that is not active: the registration is refused, no user saved.
            Assert.Equal("", Register("regnedlagt", "911111111"));
        }

        [Fact]
        public void TheNetsCallbackAuthorisesTheCardPaymentSavesTheOrderInTheErpAndMailsIt()
        {
            var customer = f.Front("kunde2", "Kunde.pw.2", "/admin/admin.aspx");
            customer.Get("main.aspx?page=shoppingcart&zaction=deleteall");
            customer.Get("main.aspx?page=shoppingcart&zaction=add&artno=HAM100&amount=1");
            customer.Get("main.aspx?page=orderstep1");
            string step2 = customer.Post("main.aspx?page=orderstep2", "yourref=NETS1&deliveryname=Lager&customername%C2%A4orderstep1=Sven+Bygg" +
                "&contactemail%C2%A4orderstep1=sven.nets%40svenskbygg.example&paymentmethod=0").Body;
            string orderNo = Regex.Match(step2, "Order (\\d+), your reference <span id=\"yourref\">NETS1<").Groups[1].Value;
            // No licence: the card payment is not started.
            Assert.Contains("license_auth_trans_unauthorized", customer.Post("main.aspx?page=orderstep3&terminal=req", "x=1").Body);

            // Behind the check: the terminal registers the transaction on the order, the buyer enters the card on Nets' page.
            string transaction = "P1-" + orderNo;
            // The callback carries only the transaction id, so the order must hold the same id
            // that is registered with Netaxept next.
            f.Sql($"UPDATE EvvilixOrder SET CreditCardTransactionId = '{transaction}', PaymentMethod = 1000 WHERE EvvilixOrderNo = {orderNo}");
            // The amount is in minor units: one hammer at 200.00 plus 25 % VAT is 250.00 NOK, so
            // 25000.
            Netaxept("POST", "Netaxept.svc", "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><Register xmlns=\"http://BBS.EPayment\">" +
                "<merchantId>12002835</merchantId><token>Netaxept-token</token><request xmlns:a=\"http://schemas.datacontract.org/2004/07/BBS.EPayment.ServiceLibrary\">" +
                "<a:Order><a:Amount>25000</a:Amount><a:CurrencyCode>NOK</a:CurrencyCode></a:Order><a:Terminal><a:RedirectUrl>http://127.0.0.1/x</a:RedirectUrl></a:Terminal>" +
                $"<a:TransactionId>{transaction}</a:TransactionId></request></Register></s:Body></s:Envelope>");
            // Fetching the payment page stands for the buyer entering the card.
            Netaxept("GET", $"epay/default.aspx?merchantId=12002835&transactionId={transaction}", null);

            // Nets posts {"TransactionId": ...} (as text: Mono's ScriptModule takes a JSON post to a page for a page method).
            var callback = new Browser().Post("nets/callback", "{\"TransactionId\":\"" + transaction + "\"}", "text/plain");
            Assert.Equal((200, "OK"), (callback.Status, callback.Body));
            Assert.Equal("5\tVISA\t492500******0004\t9", f.Sql($"SELECT OrderState, CreditCardType, CreditCardVisibleNo, ErpPaymentMethod FROM EvvilixOrder WHERE EvvilixOrderNo = {orderNo}"));
            Assert.True(File.Exists(Path.Combine(f.Work, "fusion", "F0001", "ORDERSR", $"order(evvilix-{orderNo}).xml")));
            // The mail arrives some time after the callback; poll up to 30 × 0.5 s = 15 s.
            for (int i = 0; i < 30 && !f.Mails().Any(m => m.Contains("sven.nets@svenskbygg.example")); i++) Thread.Sleep(500);
            Assert.Contains(f.Mails(), m => m.Contains("sven.nets@svenskbygg.example"));
        }

        static void Netaxept(string method, string path, string soap)
        {
            // ServicePointManager is static, so this callback applies to every request in the test
            // process from here on.
            ServicePointManager.ServerCertificateValidationCallback = (s, c, chain, errors) => true; // the stand-in's own certificate
            var request = (HttpWebRequest)WebRequest.Create($"https://127.0.0.1:{PluginShop.NetaxeptPort}/{path}");
            request.Method = method;
            // A redirect answer counts as success (< 400) instead of being followed.
            request.AllowAutoRedirect = false;
            if (soap != null)
            {
                request.ContentType = "text/xml; charset=utf-8";
                byte[] data = Encoding.UTF8.GetBytes(soap);
                using (var stream = request.GetRequestStream()) stream.Write(data, 0, data.Length);
            }
            using (var response = (HttpWebResponse)request.GetResponse())
                Assert.True((int)response.StatusCode < 400);
        }
    }
}
