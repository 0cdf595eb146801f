/*
 * End-to-end tests of the payment administration site. SiteFixture starts the site with a shell
 * script in a fresh web root and waits until its port answers. WebSession acts as the browser, and
 * TerminalTests log in and drive the pages by submitting forms, then check page text, status lines
 * and the files the site writes. All tests share one site process through IClassFixture, so
 * configuration a test saves stays for the tests that follow; the configuration tests restore or
 * delete what they add.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Xunit;

namespace Terminal.Tests
{
    /// <summary>
    /// The payment web administration with the terminal, as Galbemex/run-site.sh serves it under xsp4 (on 18473,
    /// with its Posten and Netaxept stand-ins on 18474 and 18475), in a fresh web root.
    /// </summary>
    public sealed class SiteFixture : IDisposable
    {
        public const string Root = "http://127.0.0.1:18473/";
        /// <summary>
        /// Web root under the temp folder, deleted and rebuilt on each fixture start.
        /// </summary>
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "evvilix-terminal-tests-site");
        private readonly Process site;

        public SiteFixture()
        {
            // Walks up from the test binaries' folder to the one holding Evvilix.slnx; the script
            // runs from there.
            string repo = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(repo, "Evvilix.slnx"))) repo = Path.GetDirectoryName(repo);
            // Removing the old web root makes each run start from what the script sets up.
            if (Directory.Exists(Dir)) Directory.Delete(Dir, true);
            // The script takes its web root and ports from the environment; NOBUILD=1 is passed
            // along too.
            var start = new ProcessStartInfo("sh", "Galbemex/run-site.sh") { WorkingDirectory = repo, UseShellExecute = false };
            start.EnvironmentVariables["SITE"] = Dir;
            start.EnvironmentVariables["PORT"] = "18473";
            start.EnvironmentVariables["POSTEN_PORT"] = "18474";
            start.EnvironmentVariables["NETAXEPT_PORT"] = "18475";
            start.EnvironmentVariables["NOBUILD"] = "1";
            site = Process.Start(start);
            // Polls the site port every 200 ms, up to 600 times (two minutes), and leaves at the
            // first connection that succeeds; the constructor returns either way.
            for (int i = 0; i < 600; i++, Thread.Sleep(200))
            {
                try { using (new TcpClient("127.0.0.1", 18473)) break; } catch (SocketException) { }
            }
        }

        public void Dispose()
        {
            // SIGTERM: run-site.sh stops xsp4 and the stand-ins.
            Process.Start("kill", site.Id.ToString()).WaitForExit();
            // Waits up to 10 seconds for the script process to end.
            site.WaitForExit(10000);
        }
    }

    /// <summary>
    /// A browser for the site tests: keeps cookies, follows redirects and posts a page's form as a browser does (its
    /// fields, the clicked button or the __doPostBack target of a link or auto-posting check box). It uses WebUtility, not
    /// System.Web's HttpUtility (see GatewayFixture), as the launcher test may run before the Bbs tests.
    /// </summary>
    internal sealed class WebSession
    {
        /// <summary>
        /// One container for all requests, so the session and login cookies carry over from page to
        /// page.
        /// </summary>
        private readonly CookieContainer cookies = new CookieContainer();
        /// <summary>
        /// Set to false to stop at a 3xx response so its Location header can be read.
        /// </summary>
        public bool FollowRedirects = true;
        /// <summary>
        /// Url, Html and Headers describe the last response received; Submit reads its form from
        /// Html.
        /// </summary>
        public string Url, Html;
        public WebHeaderCollection Headers;

        public string Open(string url)
        {
            return Send(url, null, null);
        }

        /// <summary>
        /// Posts the page's first form. Fields are "NameEnd=value" (null unticks a check box, "@file" uploads it);
        /// control is the end of the name of the button or postback target.
        /// </summary>
        public string Submit(string control, params string[] fields)
        {
            // Only the first form of the page, matched lazily across line breaks.
            string form = Regex.Match(Html, "<form.*?</form>", RegexOptions.Singleline).Value;
            var values = new List<KeyValuePair<string, string>>();
            // Collects every named input, select and textarea with the value a browser would send.
            foreach (Match m in Regex.Matches(form, "<input[^>]*>|<select.*?</select>|<textarea[^>]*>(.*?)</textarea>", RegexOptions.Singleline))
            {
                var a = Attributes(m.Value);
                // An input without a type counts as text; select and textarea get an empty type.
                string type = m.Value.StartsWith("<input") ? (a.ContainsKey("type") ? a["type"] : "text") : "";
                // Submit buttons and file inputs are left out: the clicked button is added further
                // down, and an upload goes into the multipart body.
                if (!a.ContainsKey("name") || type == "submit" || type == "file") continue;
                // A check box sends "on" when checked and null otherwise; a select sends the
                // option marked selected, else its first option; a textarea sends its decoded text
                // without the leading line break.
                string value = type == "checkbox" ? (a.ContainsKey("checked") ? "on" : null)
                    : m.Value.StartsWith("<select") ? Regex.Matches(m.Value, "<option([^>]*)>").Cast<Match>().Select(o => Attributes(o.Value))
                        .OrderBy(o => o.ContainsKey("selected") ? 0 : 1).Select(o => o["value"]).FirstOrDefault()
                    : m.Value.StartsWith("<textarea") ? WebUtility.HtmlDecode(m.Groups[1].Value.TrimStart('\r', '\n'))
                    : a.ContainsKey("value") ? a["value"] : "";
                values.Add(new KeyValuePair<string, string>(a["name"], value));
            }
            string file = null;
            foreach (string field in fields)
            {
                // Each field is split at its first '='. Every collected field whose name ends with
                // that text gets the value, so a short end can match several fields. "Name=" sets
                // null, which unticks a check box because null entries are not sent.
                int eq = field.IndexOf('=');
                string end = field.Substring(0, eq), value = eq + 1 < field.Length ? field.Substring(eq + 1) : "";
                // A value starting with @ names a file to upload under the full name of the form
                // field ending with the given text.
                if (value.StartsWith("@")) file = Name(form, end) + "=" + value.Substring(1);
                else values = values.Select(v => v.Key.EndsWith(end) ? new KeyValuePair<string, string>(v.Key, field.EndsWith("=") ? null : value) : v).ToList();
            }
            // A submit button whose name ends with control is added with its caption as its value;
            // otherwise control is taken as a postback target and written into __EVENTTARGET. A
            // null control posts only the fields.
            if (control != null)
            {
                // The pattern expects the type, name and value attributes in that order.
                Match button = Regex.Match(form, "<input type=\"submit\" name=\"([^\"]*" + Regex.Escape(control) + ")\" value=\"([^\"]*)\"");
                if (button.Success) values.Add(new KeyValuePair<string, string>(button.Groups[1].Value, WebUtility.HtmlDecode(button.Groups[2].Value)));
                else values = values.Select(v => v.Key == "__EVENTTARGET" ? new KeyValuePair<string, string>(v.Key, Name(form, control)) : v).ToList();
            }
            // The action is decoded and resolved against the current Url, so a relative action
            // works.
            string action = new Uri(new Uri(Url), WebUtility.HtmlDecode(Attributes(Regex.Match(form, "<form[^>]*>").Value)["action"])).ToString();
            var sent = values.Where(v => v.Value != null);
            if (file == null)
                return Send(action, "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes(string.Join("&", sent.Select(v => WebUtility.UrlEncode(v.Key) + "=" + WebUtility.UrlEncode(v.Value)))));
            // An upload uses the fixed boundary b0undary: one part per field, then the file's text
            // as text/xml, then the closing boundary.
            var body = new StringBuilder();
            foreach (var v in sent) body.Append("--b0undary\r\nContent-Disposition: form-data; name=\"" + v.Key + "\"\r\n\r\n" + v.Value + "\r\n");
            // Split at the first '=' only, so a path containing '=' stays whole.
            string[] upload = file.Split(new[] { '=' }, 2);
            body.Append("--b0undary\r\nContent-Disposition: form-data; name=\"" + upload[0] + "\"; filename=\"" + Path.GetFileName(upload[1]) + "\"\r\nContent-Type: text/xml\r\n\r\n" + File.ReadAllText(upload[1]) + "\r\n--b0undary--\r\n");
            return Send(action, "multipart/form-data; boundary=b0undary", Encoding.UTF8.GetBytes(body.ToString()));
        }

        private static string Name(string form, string end)
        {
            // Full name ending in end, found in a __doPostBack('…') call, where the quote is
            // HTML-encoded, or in a name attribute; empty text when nothing matches.
            return Regex.Match(form, "(?:__doPostBack\\(&#39;|name=\")([^&\"]*" + Regex.Escape(end) + ")[&\"]").Groups[1].Value;
        }

        private static Dictionary<string, string> Attributes(string tag)
        {
            // Reads only double-quoted name="value" pairs, HTML-decoded, and keeps the first of
            // repeated names. A bare checked or selected is therefore not seen, only checked="…".
            return Regex.Matches(tag, "([\\w-]+)=\"([^\"]*)\"").Cast<Match>().GroupBy(m => m.Groups[1].Value)
                .ToDictionary(g => g.Key, g => WebUtility.HtmlDecode(g.First().Groups[2].Value));
        }

        private string Send(string url, string contentType, byte[] body)
        {
            for (;;)
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.CookieContainer = cookies;
                // Redirects are followed by the loop below, so each hop's cookies are kept and
                // FollowRedirects decides whether to stop.
                request.AllowAutoRedirect = false;
                if (body != null)
                {
                    request.Method = "POST";
                    request.ContentType = contentType;
                    using (Stream stream = request.GetRequestStream()) stream.Write(body, 0, body.Length);
                }
                HttpWebResponse response;
                // An error status still yields its page: a WebException that carries a response is
                // read like a success.
                try { response = (HttpWebResponse)request.GetResponse(); }
                catch (WebException e) when (e.Response != null) { response = (HttpWebResponse)e.Response; }
                using (response)
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    Url = url;
                    Html = reader.ReadToEnd();
                    Headers = response.Headers;
                    // Returns on any non-3xx status or when redirects are off; otherwise the next
                    // hop is Location, resolved against the current URL.
                    if ((int)response.StatusCode / 100 != 3 || !FollowRedirects) return Html;
                    url = new Uri(new Uri(url), response.Headers["Location"]).ToString();
                    // Every hop after a POST is a GET without the body.
                    body = null;
                }
            }
        }
    }

    [Trait("Site", "xsp4")]
    public partial class TerminalTests : IClassFixture<SiteFixture>
    {
        /// <summary>
        /// Opening the test page first lands on the login page; a wrong password is tried to check
        /// the error text, then the right one returns to the page named in ReturnUrl.
        /// </summary>
        private static WebSession LogIn()
        {
            var web = new WebSession();
            web.Open(SiteFixture.Root + "Terminal/TerminalTest.aspx");
            Assert.Contains("/Login.aspx?ReturnUrl=", web.Url);
            web.Submit("LoginButton", "UserName=admin", "Password=wrong");
            Assert.Contains("Unknown user or wrong password", web.Html);
            web.Submit("LoginButton", "UserName=admin", "Password=admin");
            Assert.EndsWith("/Terminal/TerminalTest.aspx", web.Url);
            return web;
        }

        private static string Status(WebSession web)
        {
            // Text of the element with id status, with runs of whitespace collapsed to single
            // spaces.
            return Regex.Replace(Regex.Match(web.Html, "id=\"status\">(.*?)</p>", RegexOptions.Singleline).Groups[1].Value, "\\s+", " ");
        }

        private static string Name(WebSession web, string pattern)
        {
            // pattern is a regular expression inserted unescaped, so callers escape $ themselves.
            return Regex.Match(web.Html, "__doPostBack\\(&#39;([^&]*" + pattern + ")&#39;").Groups[1].Value;
        }

        /// <summary>Ticks the Posten provider on the terminal configuration page and unticks the others.</summary>
        private static void EnablePosten(WebSession web)
        {
            web.Open(SiteFixture.Root + "Terminal/Demo/Configuration.aspx");
            // Each ticked CheckBoxEnabled is unticked by its own postback; the matches come from
            // the page as first loaded.
            foreach (Match ticked in Regex.Matches(web.Html, "name=\"([^\"]*CheckBoxEnabled)\" checked"))
                web.Submit(ticked.Groups[1].Value, ticked.Groups[1].Value + "=");
            // Reloads the page so the search for the row below runs on current HTML.
            web.Open(web.Url);
            // Finds the check box in the same table row as a cell ending in posten, never crossing
            // a row end.
            string posten = Regex.Match(web.Html, "name=\"([^\"]*CheckBoxEnabled)\"[^>]*>(?:(?!</tr>).)*posten</td>", RegexOptions.Singleline).Groups[1].Value;
            web.Submit(posten, posten + "=on");
        }

        [Fact]
        public void Site1_TerminalDemoPaysWithBbsThenVoidsAndClears()
        {
            WebSession web = LogIn();
            Assert.Contains(">Nets Netaxept<", web.Html);
            // 125.50 reappears in the messages as 12550 NOK, the amount in hundredths.
            web.Submit("ButtonPay", "AmountBox=125.50");
            Assert.EndsWith("/Terminal/Default.aspx", web.Url);
            Assert.Matches("^Status: Approved, validated: True, .* message: AUTH-OK. AUTH 12550 NOK", Status(web));
            web.Submit("ButtonVoid");
            Assert.Matches("^Status: Voided, validated: True, .* message: ANNUL-OK. ANNUL 12550 NOK", Status(web));
            web.Submit("ButtonClear");
            Assert.Equal("Cleared", Status(web));

            // A login that begins at the site's root ends on the site's default page.
            var direct = new WebSession();
            direct.Open(SiteFixture.Root);
            direct.Submit("LoginButton", "UserName=admin", "Password=admin");
            Assert.EndsWith("/Terminal/Default.aspx", direct.Url);
            Assert.Contains("Logged in as <span id=\"ctl00_LoginName1\">admin</span>", direct.Html);
        }

        [Fact]
        public void Site2_TerminalConfigurationEnablesClonesDeletesSavesAndRestores()
        {
            WebSession web = LogIn();
            web.Open(SiteFixture.Root + "Terminal/Demo/Configuration.aspx");
            // The backup link answers with an attachment named in Content-Disposition; its body is
            // saved as the file for the restore step.
            web.Submit("LinkButtonBackup");
            Assert.Contains("configuration.backup.xml", web.Headers["Content-Disposition"]);
            string backup = Path.Combine(SiteFixture.Dir, "backup.xml");
            File.WriteAllText(backup, web.Html);

            EnablePosten(web);
            string file = Path.Combine(SiteFixture.Dir, "App_Data", "TerminalConfiguration.xml");
            // After EnablePosten, cloning and saving leaves two posten entries and bbs disabled in
            // the stored file.
            web.Submit("ButtonClone");
            web.Submit("ButtonSave");
            Assert.Contains("Changes are saved", web.Html);
            Assert.Equal(2, Regex.Matches(File.ReadAllText(file), "<Uid>posten</Uid>").Count);
            Assert.Matches("<Enabled>false</Enabled>\\s*<Uid>bbs</Uid>", File.ReadAllText(file));
            web.Submit("ButtonDelete");
            web.Submit("ButtonSave");
            Assert.Single(Regex.Matches(File.ReadAllText(file), "<Uid>posten</Uid>").Cast<Match>());

            // Uploading the backup taken before these changes brings bbs back enabled.
            web.Submit("ButtonRestore", "FileUpload1=@" + backup);
            Assert.Contains("Configuration file uploaded successfully", web.Html);
            Assert.Matches("<Enabled>true</Enabled>\\s*<Uid>bbs</Uid>", File.ReadAllText(file));
        }

        [Fact]
        public void Site3_PostenPaymentRevivesTheSessionAndIsVoidedThroughTheAdminService()
        {
            WebSession web = LogIn();
            EnablePosten(web);
            web.Open(SiteFixture.Root + "Terminal/TerminalTest.aspx");
            web.Submit("ButtonPay", "AmountBox=80.00");
            // The page now holds the payment gateway address on port 18474.
            Assert.Contains("http://127.0.0.1:18474/paypagegw", web.Html);

            // The payment page sends the customer back without the session cookie: the module revives the session.
            web.FollowRedirects = false;
            // No control: the gateway form is posted with its fields as they are.
            web.Submit(null);
            var provider = new WebSession();
            provider.Open(web.Headers["Location"]);
            // The expected status keeps the HTML entity just as the page sends it.
            Assert.Matches("^Status: Approved, validated: True, code: A0, message: Kortkj&#248;p", Status(provider));
            // The cookie-less return is given a session cookie.
            Assert.Contains("ASP.NET_SessionId=", provider.Headers["Set-Cookie"]);

            web.FollowRedirects = true;
            web.Open(SiteFixture.Root + "Terminal/Default.aspx");
            web.Submit("ButtonVoid");
            Assert.Matches("^Status: Voided, validated: True, code: A0", Status(web));

            // The cancel page redirects to the default page, and the echo page returns the query
            // string unchanged.
            web.Open(SiteFixture.Root + "dotnetpayment/posten/cancel.aspx");
            Assert.EndsWith("/Terminal/Default.aspx", web.Url);
            Assert.Equal("a=1&b=two", new WebSession().Open(SiteFixture.Root + "dotnetpayment/posten/echo.aspx?a=1&b=two"));
        }

        [Fact]
        public void Site4_FollowupConfigurationClonesDeletesAndSavesEncrypted()
        {
            WebSession web = LogIn();
            web.Open(SiteFixture.Root + "Admin/ConfigFollowup.aspx");
            // Opens the grid row whose ClientLink sits at ctl03; $ is escaped for the regular
            // expression.
            web.Submit(Name(web, "BaseGridView\\$ctl03\\$ClientLink"));
            Assert.Contains("value=\"bbs-token\"", web.Html);
            web.Submit("CloneClientLink");
            Assert.Contains("value=\"DemoBbs_Cloned\"", web.Html);
            // The cloned merchant gets a new URL through Text1, and both rows show 2002.
            web.Submit("CloneMerchantLink", "Text1=https://127.0.0.1:18475/Netaxept.svc?cloned");
            Assert.Equal(2, Regex.Matches(web.Html, "MerchantLink_\\d\"[^>]*>2002<").Count);
            web.Submit("DeleteMerchantLink");
            Assert.Single(Regex.Matches(web.Html, "MerchantLink_\\d\"[^>]*>2002<").Cast<Match>());
            web.Submit("ButtonSave");
            Assert.Contains("Changes are saved", web.Html);
            // The saved Bbs.config holds the clone and the new URL, but the token text shown in
            // the page must not appear in it as written.
            string bbs = File.ReadAllText(Path.Combine(SiteFixture.Dir, "bin", "Config", "Bbs.config"));
            Assert.Contains("<DemoBbs_Cloned>", bbs);
            Assert.Contains("Netaxept.svc?cloned", bbs);
            Assert.DoesNotContain("bbs-token", bbs);

            // The clone is the row at ctl04; deleting it and saving removes it from both
            // Bbs.config and Base.config.
            web.Submit(Name(web, "BaseGridView\\$ctl04\\$ClientLink"));
            web.Submit("DeleteClientLink");
            web.Submit("ButtonSave");
            Assert.DoesNotContain("<DemoBbs_Cloned>", File.ReadAllText(Path.Combine(SiteFixture.Dir, "bin", "Config", "Bbs.config")));
            Assert.DoesNotContain("DemoBbs_Cloned", File.ReadAllText(Path.Combine(SiteFixture.Dir, "bin", "Config", "Base.config")));
        }

        [Fact]
        public void Site5_FollowupTestRunsTheCommandsAgainstTheStandIns()
        {
            WebSession web = LogIn();
            web.Open(SiteFixture.Root + "Admin/DemoFollowup.aspx");
            // Decoded text of the response text box.
            Func<string, string> response = html => HttpUtility.HtmlDecode(Regex.Match(html, "ResponseTextBox\">(.*?)</textarea>", RegexOptions.Singleline).Groups[1].Value);
            // Later submits keep the field values the page renders back, so each call only changes
            // the fields it names.
            Assert.Contains("provider=Posten\r\ntransaction=Ping", response(web.Submit("ExecuteButton", "ClientTextBox=DemoPosten", "PasswordTextBox=posten-client")));
            Assert.Contains("Client authorization failed", response(web.Submit("ExecuteButton", "PasswordTextBox=wrong")));
            string[] sale = { "PasswordTextBox=posten-client", "TransactionDropDownList=Sale", "AmountTextBox=60.00", "InternalRefTextBox=CARTID=F1", "TransactionIdTextBox=7100001" };
            Assert.Contains("transactionId=7100001\r\n<----\r\nresult OK", response(web.Submit("ExecuteButton", sale)));
            Assert.Contains("Status_code=4", response(web.Submit("ExecuteButton", "TransactionDropDownList=VoidAuthorize")));
            // The expected error for a command this provider does not implement.
            Assert.Contains("Command 'VoidSale' not implemented for this PSP (Posten)", response(web.Submit("ExecuteButton", "TransactionDropDownList=VoidSale")));
            // Switches the client and password to the bbs client and runs a sale with transaction
            // id F2.
            Assert.Contains("provider=Bbs\r\ntransaction=Sale\r\ntransactionId=F2\r\n<----\r\nresult OK",
                response(web.Submit("ExecuteButton", "ClientTextBox=DemoBbs", "PasswordTextBox=bbs-client", "TransactionDropDownList=Sale", "AmountTextBox=100.00", "InternalRefTextBox=KID=1", "TransactionIdTextBox=F2")));
        }
    }
}
