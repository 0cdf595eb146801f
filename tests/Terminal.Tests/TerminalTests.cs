using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Galbemex.Payment.Base;
using Galbemex.Payment.Terminal;
using Galbemex.Payment.Terminal.Exceptions;
using Stubs.PostenFollowup;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;
using BbsRequest = Galbemex.Payment.Terminal.Psp.Bbs.RequestHandler;
using BbsResponse = Galbemex.Payment.Terminal.Psp.Bbs.ResponseHandler;
using PostenRequest = Galbemex.Payment.Terminal.Psp.Posten.RequestHandler;
using PostenResponse = Galbemex.Payment.Terminal.Psp.Posten.ResponseHandler;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Terminal.Tests
{
    /// <summary>
    /// Starts the Netaxept and Posten stand-ins on the ports the tests' configuration names. Netaxept runs
    /// in its own process: once System.Web's HttpUtility has run in a process outside ASP.NET, Mono's WCF
    /// finds no client endpoints in the configuration, so the Bbs tests also run first (by name).
    /// </summary>
    public sealed class GatewayFixture : IDisposable
    {
        private readonly Process netaxept;

        public GatewayFixture()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            netaxept = Process.Start(new ProcessStartInfo("mono", "Netaxept.exe --port 18472 --merchant 12002835:Netaxept-token") { WorkingDirectory = bin, UseShellExecute = false });
            // At most 100 tries 100 ms apart, about ten seconds. The loop ends without an error if
            // the port never opens.
            for (int i = 0; i < 100; i++, Thread.Sleep(100))
            {
                try { using (new TcpClient("127.0.0.1", 18472)) break; } catch (SocketException) { }
            }
            // Loaded so the callback below can compare certificate hashes.
            var certificate = new X509Certificate2(Path.Combine(bin, "netaxept-standin.cer"));
            // This stand-in's certificate, or one Mono trusts (the site tests' stand-in, which run-site.sh makes trusted).
            ServicePointManager.ServerCertificateValidationCallback = (s, cert, chain, errors) => errors == SslPolicyErrors.None || cert.GetCertHashString() == certificate.GetCertHashString();
            var posten = new PostenServer();
            posten.AddMerchant("1234", "Posten-secret");
            posten.Start(18471);
        }

        public void Dispose()
        {
            netaxept.Kill();
        }
    }

    /// <summary>
    /// Sorts tests by method name: Bbs… before Configuration…, Posten…, Provider… and Site…, so the
    /// Bbs tests run before any HttpUtility use.
    /// </summary>
    public class ByName : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
        {
            return testCases.OrderBy(t => t.TestMethod.Method.Name);
        }
    }

    [TestCaseOrderer("Terminal.Tests.ByName", "Terminal.Tests")]
    public partial class TerminalTests : IClassFixture<GatewayFixture>
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own context and
        /// configuration.
        /// </summary>
        private readonly TerminalContext context = new TerminalContext("test");

        public TerminalTests()
        {
            // The shipped configuration, with the Posten provider pointed at this fixture's stand-in.
            string xml = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TerminalConfiguration.xml")).Replace(":18461/", ":18471/").Replace(":18462/", ":18472/");
            var configuration = new TerminalConfiguration();
            configuration.ReadXml(Xml(xml), TerminalConfiguration.ConfigurationType.Normal);
            context.DataSource = configuration;
        }

        private static Stream Xml(string text)
        {
            return new MemoryStream(System.Text.Encoding.UTF8.GetBytes(text));
        }

        private PaymentRequest Request(string reference, decimal amount = 100m)
        {
            // Amount defaults to 100, which PostenPaymentIsApprovedWithValidMac expects back as
            // the authorized amount.
            var request = new PaymentRequest { InternalRef = reference, Amount = amount, Vat = 20m, Currency = "NOK", Language = "nb-NO", Description = "Order " + reference };
            request.UserData["ResponseURL"] = "http://127.0.0.1/dotnetpayment/bbs/response.aspx";
            request.UserData["CancelURL"] = "http://127.0.0.1/dotnetpayment/posten/cancel.aspx";
            return request;
        }

        /// <summary>
        /// The browser's visit of the hosted page, by plain socket: under the test host an
        /// HttpWebRequest between two WCF calls leaves Mono's WCF client without its configuration.
        /// </summary>
        private static string BrowserGet(string url)
        {
            var uri = new Uri(url);
            using (var tcp = new TcpClient(uri.Host, uri.Port))
            using (var ssl = new SslStream(tcp.GetStream(), false, (sender, cert, chain, errors) => true))
            {
                ssl.AuthenticateAsClient(uri.Host);
                // "Connection: close" makes ReadToEnd stop when the server closes the connection.
                byte[] get = Encoding.ASCII.GetBytes("GET " + uri.PathAndQuery + " HTTP/1.1\r\nHost: " + uri.Authority + "\r\nConnection: close\r\n\r\n");
                ssl.Write(get, 0, get.Length);
                // Only the Location header is used. The result is "" when the page does not
                // redirect.
                return Regex.Match(new StreamReader(ssl).ReadToEnd(), "Location: (.*)\r").Groups[1].Value;
            }
        }

        private static string Redirect(HttpWebRequest request)
        {
            // GetResponse throws on 4xx and 5xx, so only a redirect or success returns.
            request.AllowAutoRedirect = false;
            using (var response = (HttpWebResponse)request.GetResponse())
                return response.Headers["Location"];
        }

        [Fact]
        public void BbsPaymentIsRegisteredAuthorizedAndVoided()
        {
            // 1000 is the method that the SEK lookup and autodetection resolve to bbs.
            context.SelectTerminalPaymentMethod(1000);
            context.PaymentRequest = Request("5001");
            string terminalUrl = BbsRequest.Setup(context);
            Assert.StartsWith("https://127.0.0.1:18472/epay/default.aspx?merchantId=12002835&transactionId=", terminalUrl);

            // The customer's card entry on the hosted page sends the browser back with the transaction id.
            string back = BrowserGet(terminalUrl);
            string transactionId = Regex.Match(back, "transactionId=([^&]*)").Groups[1].Value;

            context.PaymentResponse = new PaymentResponse();
            BbsResponse.ExecuteTransaction(context, transactionId);
            // The context's error text becomes the failure message.
            Assert.True(TransactionStatus.Approved == context.PaymentResponse.TransactionStatus, context.Error?.ToString());
            Assert.True(context.PaymentResponse.Validated);
            Assert.Equal(CreditCardType.Visa, context.PaymentResponse.CreditCardType);
            Assert.StartsWith("AUTH-OK", context.PaymentResponse.StatusMessage);

            PaymentResponse voided = context.VoidTransaction();
            Assert.Equal(TransactionStatus.Voided, voided.TransactionStatus);
            Assert.StartsWith("ANNUL-OK", voided.StatusMessage);
        }

        [Fact]
        public void BbsResponseOfAnotherTransactionIsRejected()
        {
            context.SelectTerminalPaymentMethod(1000);
            context.PaymentRequest = Request("5002");
            BbsRequest.Setup(context);
            // Keeps the first transaction id. The second Setup's id is taken from its URL, and the
            // request is then set back to the first, so the response belongs to another
            // transaction.
            string mine = context.PaymentRequest.TransactionId;
            context.PaymentRequest = Request("5003");
            string other = Regex.Match(BbsRequest.Setup(context), "transactionId=(.*)$").Groups[1].Value;
            context.PaymentRequest.TransactionId = mine;

            context.PaymentResponse = new PaymentResponse();
            BbsResponse.ExecuteTransaction(context, other);
            Assert.Equal(TransactionStatus.Rejected, context.PaymentResponse.TransactionStatus);
            Assert.False(context.PaymentResponse.Validated);
            Assert.IsType<SecurityException>(context.Error);
        }

        private NameValueCollection PostenPay(string reference)
        {
            // 1001 is disabled in the shipped configuration, as
            // ProviderSelectionAndRequestValidation shows, and the change lasts for this test's
            // configuration only.
            context.DataSource.TerminalPaymentMethod.FindById(1001).Enabled = true;
            context.SelectTerminalPaymentMethod(1001);
            context.PaymentRequest = Request(reference);
            string form = PostenRequest.ProcessRequestPage(context);
            string action = Regex.Match(form, "action=\"([^\"]*)\"").Groups[1].Value;
            // Reposts the hidden fields as a browser would, HTML-decoding each value before
            // URL-encoding it.
            string body = string.Join("&", Regex.Matches(form, "name=\"([^\"]*)\" value=\"([^\"]*)\"").Cast<Match>()
                .Select(m => m.Groups[1].Value + "=" + HttpUtility.UrlEncode(HttpUtility.HtmlDecode(m.Groups[2].Value))));
            var post = (HttpWebRequest)WebRequest.Create(action);
            post.Method = "POST";
            post.ContentType = "application/x-www-form-urlencoded";
            using (var writer = new StreamWriter(post.GetRequestStream())) writer.Write(body);
            return HttpUtility.ParseQueryString(new Uri(Redirect(post)).Query);
        }

        [Fact]
        public void PostenPaymentIsApprovedWithValidMac()
        {
            NameValueCollection answer = PostenPay("6001");
            PostenResponse.ProcessResponsePage(context, answer);
            Assert.Equal(TransactionStatus.Approved, context.PaymentResponse.TransactionStatus);
            Assert.True(context.PaymentResponse.Validated);
            Assert.Equal("A0", context.PaymentResponse.StatusCode);
            Assert.Equal("Kortkjøp", context.PaymentResponse.StatusMessage);
            Assert.Equal(100m, context.PaymentResponse.AuthorizedAmount);
        }

        [Fact]
        public void PostenResponseChecksMacReferenceAndStatus()
        {
            NameValueCollection answer = PostenPay("6002");
            // A copy with a changed amount no longer matches the MAC, so the response is not
            // validated and its status stays Unknown.
            var tampered = new NameValueCollection(answer) { ["Authorized_amount"] = "1" };
            PostenResponse.ProcessResponsePage(context, tampered);
            Assert.False(context.PaymentResponse.Validated);
            Assert.Equal(TransactionStatus.Unknown, context.PaymentResponse.TransactionStatus);
            Assert.EndsWith("MAC validation failed.", context.PaymentResponse.StatusMessage);

            // A reference mismatch keeps a valid MAC, so the response is Validated but not
            // Approved.
            context.PaymentRequest.InternalRef = "6999";
            PostenResponse.ProcessResponsePage(context, answer);
            Assert.True(context.PaymentResponse.Validated);
            Assert.NotEqual(TransactionStatus.Approved, context.PaymentResponse.TransactionStatus);
            Assert.Contains("orderid mismatch", context.PaymentResponse.StatusMessage);

            // A refusal signed by the provider: its status text comes from PostenCodes.
            context.PaymentRequest.InternalRef = "6002";
            // The MAC covers these fields in this order, followed by the merchant secret.
            string[] fields = { "Merchant_id", "Version", "Customer_refno", "Transaction_id", "Status", "Status_code", "AuthCode", "3DSec", "Batch_id", "Currency", "Payment_method", "Card_num", "Exp_date", "Card_type", "Risk_score", "Issuing_bank", "IP_country", "Issuing_country", "Authorized_amount", "Fee_amount" };
            // A copy, so answer keeps its original fields.
            var refused = new NameValueCollection(answer) { ["Status"] = "E", ["Status_code"] = "58" };
            refused["MAC"] = Utilities.ComputeMd5CheckSum(fields.Select(f => (object)refused[f]).Concat(new[] { "Posten-secret" }));
            PostenResponse.ProcessResponsePage(context, refused);
            Assert.Equal(TransactionStatus.Rejected, context.PaymentResponse.TransactionStatus);
            Assert.Equal("Kortet er utløpt i forhold til gyldighetsperioden", context.PaymentResponse.StatusMessage);
        }

        [Fact]
        public void ProviderSelectionAndRequestValidation()
        {
            Assert.Equal(new[] { 1000 }, context.GetTerminalPaymentMethods("SEK").Select(m => m.Id));
            // 0 asks for autodetection, which picks bbs while it is the only enabled method.
            context.SelectTerminalPaymentMethod(0);
            Assert.Equal("bbs", context.TerminalPaymentMethodDetails.Uid);
            Assert.Equal("B", context.TerminalPaymentMethodDetails["ServiceType"]);
            // Selecting the still disabled method 1001 throws.
            Assert.Throws<PaymentException>(() => context.SelectTerminalPaymentMethod(1001));

            context.DataSource.TerminalPaymentMethod.FindById(1001).Enabled = true;
            Assert.DoesNotContain(context.GetTerminalPaymentMethods("EUR"), m => m.Id == 1001);
            // With two enabled methods, autodetection fails.
            var error = Assert.Throws<PaymentException>(() => context.SelectTerminalPaymentMethod(0));
            Assert.Contains("autodetect", error.Message);

            context.SelectTerminalPaymentMethod(1001);
            // The currency must have three characters, a zero amount is invalid, and EUR is not
            // supported by this method.
            Assert.Contains("three-character", Assert.Throws<PaymentException>(() => context.Execute(Request("7001").With(r => r.Currency = "NO"))).Message);
            Assert.Equal("Invalid amount", Assert.Throws<PaymentException>(() => context.Execute(Request("7001", 0m))).Message);
            Assert.Contains("does not support", Assert.Throws<PaymentException>(() => context.Execute(Request("7001").With(r => r.Currency = "EUR"))).Message);
        }

        [Fact]
        public void ConfigurationIsUpgradedAndBackedUp()
        {
            var configuration = new TerminalConfiguration();
            configuration.ReadXml(Xml(
                "<TerminalConfiguration><TerminalPaymentMethod><Id>1</Id><Uid>bbs</Uid><Version>1</Version><RequestUrl>x</RequestUrl><ErpPaymentMethod>K</ErpPaymentMethod></TerminalPaymentMethod>" +
                "<TerminalPaymentMethod><Id>2</Id><Uid>posten</Uid><Version>2</Version></TerminalPaymentMethod>" +
                "<TerminalPaymentMethod><Id>3</Id><Uid>paynet</Uid></TerminalPaymentMethod></TerminalConfiguration>"),
                TerminalConfiguration.ConfigurationType.Normal);

            // paynet is dropped on reading.
            Assert.Equal(new[] { 1, 2 }, configuration.TerminalPaymentMethod.Select(r => r.Id));
            var bbs = configuration.TerminalPaymentMethod.FindById(1);
            // bbs version 1 is upgraded to 2 with the default URLs, keeping its ErpPaymentMethod
            // value, and posten goes from 2 to 3.
            Assert.Equal(new object[] { "https://epayment.bbs.no/epay/default.aspx", "https://epayment.bbs.no/Netaxept.svc", 2, "K" }, new object[] { bbs.RequestUrl, bbs.FollowupUrl, bbs.Version, bbs["ErpPaymentMethod"] });
            Assert.Equal(3, configuration.TerminalPaymentMethod.FindById(2).Version);

            var backup = new StringWriter();
            // A backup round trip keeps the extra ErpPaymentMethod field.
            configuration.WriteXml(backup, TerminalConfiguration.ConfigurationType.Backup);
            var restored = new TerminalConfiguration();
            restored.ReadXml(Xml(backup.ToString()), TerminalConfiguration.ConfigurationType.Backup);
            Assert.Equal("K", restored.TerminalPaymentMethod.FindById(1)["ErpPaymentMethod"]);
        }
    }

    internal static class Extensions
    {
        /// <summary>
        /// Lets a test change an object inline and pass the same object on.
        /// </summary>
        public static T With<T>(this T value, Action<T> change)
        {
            change(value);
            return value;
        }
    }
}
