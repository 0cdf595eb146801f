// A stand-in for the Posten/Auriga ePayment gateway, because the real one can't be reached here.
// It listens on http://127.0.0.1:<port>/ and keeps merchants (id and secret word) and transactions
// in memory.
//  - POST .../paypagegw or .../paymentgw: the hosted payment page. The form's MAC is the MD5 of
//    all posted values in posted order followed by the secret word. A valid form is authorized
//    (the customer's card entry is taken as done) and the browser is redirected to Response_URL
//    with the signed result.
//  - POST any other path: the followup ("Request_type" Query, Confirm, SplitAuth, Credit, Annul).
//    The request MAC is the MD5 of the fields of that type, in the order below, followed by the
//    secret word. The answer is a 302 whose Location carries the result on its query string,
//    signed with the secret word over the fields in ReplyFields order.
//  - POST .../admin/AdminService: the AdminService SOAP (document/literal) operations query,
//    credit and annul on the same transactions. MACs: query MD5(merchantid customerrefno secret),
//    credit MD5(merchantid transactionid amount vat secret), annul MD5(merchantid transactionid
//    secret). query finds the merchant's latest transaction with that customer reference and
//    answers StatusCode 0 while captured money is left to credit, else the state code below.
// Status "A"/Status_code "0" is accepted; Status "E" is refused with Status_code 1 bad MAC,
// 2 unknown merchant (not signed), 3 unknown transaction, 4 the transaction's state forbids it,
// 5 bad amount, 6 unknown request type. Credit_status_code tells the state: 1 authorized,
// 4 captured, 6 annulled, 7 credited.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml.Linq;

namespace Stubs.PostenFollowup
{
    public class PostenServer
    {
        static readonly string[] CaptureMac = { "Merchant_id", "Version", "Customer_refno", "Transaction_id", "Amount", "Response_URL", "Request_type", "Delivery_date" };
        static readonly Dictionary<string, string[]> RequestMac = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "Query", CaptureMac },
            { "Confirm", CaptureMac },
            { "SplitAuth", CaptureMac },
            { "Credit", new[] { "Merchant_id", "Version", "Customer_refno", "Transaction_id", "Amount", "VAT", "Response_URL", "Request_type" } },
            { "Annul", new[] { "Merchant_id", "Version", "Customer_refno", "Transaction_id", "Response_URL", "Request_type" } }
        };
        static readonly string[] ReplyFields = { "Merchant_id", "Version", "Customer_refno", "Transaction_id", "Status", "Status_code", "Credit_status_code", "AuthCode", "3DSec", "Batch_id", "Currency", "Payment_method", "Card_num", "Exp_date", "Card_type", "Risk_score", "Issuing_bank", "Ip_country", "Issuing_country", "Authorized_amount", "Fee_amount", "Credit_amount" };
        static readonly string[] PayPageReplyFields = { "Merchant_id", "Version", "Customer_refno", "Transaction_id", "Status", "Status_code", "AuthCode", "3DSec", "Batch_id", "Currency", "Payment_method", "Card_num", "Exp_date", "Card_type", "Risk_score", "Issuing_bank", "IP_country", "Issuing_country", "Authorized_amount", "Fee_amount" };

        class Transaction
        {
            public string Id, MerchantId, CustomerRefno, Currency, PaymentMethod, AuthCode;
            public long Authorized, Captured, Credited;
            public bool Annulled;
        }

        readonly Dictionary<string, string> merchants = new Dictionary<string, string>();
        readonly Dictionary<string, Transaction> transactions = new Dictionary<string, Transaction>();
        readonly object sync = new object();
        HttpListener listener;
        int nextId = 7000001;

        public void AddMerchant(string merchantId, string secretWord)
        {
            lock (sync) merchants[merchantId] = secretWord;
        }

        /// <summary>
        /// Puts in an authorized transaction, as the payment page leaves it after the card entry.
        /// </summary>
        public void AddAuthorized(string merchantId, string transactionId, string customerRefno, long amount, string currency, string paymentMethod)
        {
            lock (sync)
                transactions[transactionId] = new Transaction
                {
                    Id = transactionId, MerchantId = merchantId, CustomerRefno = customerRefno, Authorized = amount,
                    Currency = currency, PaymentMethod = paymentMethod, AuthCode = (nextId++).ToString()
                };
        }

        public void Start(int port)
        {
            listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        void Accept()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch { return; }
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        void Serve(HttpListenerContext context)
        {
            try
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                string path = context.Request.Url.AbsolutePath;
                if (path.EndsWith("/admin/AdminService", StringComparison.OrdinalIgnoreCase))
                {
                    byte[] answer;
                    lock (sync)
                        answer = Encoding.UTF8.GetBytes(AdminService(XDocument.Parse(body)).ToString(SaveOptions.DisableFormatting));
                    context.Response.ContentType = "text/xml; charset=utf-8";
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                    return;
                }
                List<KeyValuePair<string, string>> form = ParseForm(body);
                string location;
                lock (sync)
                    location = path.EndsWith("/paypagegw") || path.EndsWith("/paymentgw") ? PayPage(form) : Followup(form);
                if (location == null)
                {
                    context.Response.StatusCode = 400;
                }
                else
                {
                    context.Response.StatusCode = 302;
                    context.Response.RedirectLocation = location;
                }
                context.Response.Close();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Posten stand-in: " + e.Message);
                try { context.Response.StatusCode = 500; context.Response.Close(); } catch { }
            }
        }

        string PayPage(List<KeyValuePair<string, string>> form)
        {
            Func<string, string> get = name => form.Where(p => p.Key == name).Select(p => p.Value).FirstOrDefault();
            string secret;
            if (!merchants.TryGetValue(get("Merchant_id") ?? "", out secret))
                return null;
            string mac = Md5(form.Where(p => p.Key != "MAC").Select(p => p.Value).Concat(new[] { secret }));
            long amount;
            if (!mac.Equals(get("MAC"), StringComparison.OrdinalIgnoreCase) || !long.TryParse(get("Amount"), NumberStyles.None, CultureInfo.InvariantCulture, out amount) || amount <= 0)
                return null;
            string id = (nextId++).ToString();
            AddAuthorized(get("Merchant_id"), id, get("Customer_refno"), amount, get("Currency"), get("Payment_method"));
            Transaction t = transactions[id];
            var reply = new Dictionary<string, string>
            {
                { "Merchant_id", t.MerchantId }, { "Version", get("Version") }, { "Customer_refno", t.CustomerRefno },
                { "Transaction_id", t.Id }, { "Status", "A" }, { "Status_code", "0" }, { "AuthCode", t.AuthCode },
                { "Currency", t.Currency }, { "Payment_method", t.PaymentMethod }, { "Card_num", "492500******0004" },
                { "Exp_date", "2912" }, { "Card_type", "VISA" }, { "IP_country", "NO" }, { "Authorized_amount", Minor(t.Authorized) }
            };
            return Sign(get("Response_URL"), PayPageReplyFields, reply, secret);
        }

        string Followup(List<KeyValuePair<string, string>> form)
        {
            Func<string, string> get = name => form.Where(p => p.Key == name).Select(p => p.Value).FirstOrDefault();
            string type = get("Request_type") ?? "";
            var reply = new Dictionary<string, string>
            {
                { "Merchant_id", get("Merchant_id") }, { "Version", get("Version") },
                { "Customer_refno", get("Customer_refno") ?? "" }, { "Transaction_id", get("Transaction_id") ?? "" },
                { "Status", "E" }
            };
            string secret;
            if (!merchants.TryGetValue(get("Merchant_id") ?? "", out secret))
            {
                reply["Status_code"] = "2";
                return Sign(get("Response_URL"), ReplyFields, reply, null);
            }
            string[] macFields;
            if (!RequestMac.TryGetValue(type, out macFields))
            {
                reply["Status_code"] = "6";
                return Sign(get("Response_URL"), ReplyFields, reply, secret);
            }
            if (!Md5(macFields.Select(get).Concat(new[] { secret })).Equals(get("MAC"), StringComparison.OrdinalIgnoreCase))
            {
                reply["Status_code"] = "1";
                return Sign(get("Response_URL"), ReplyFields, reply, secret);
            }
            Transaction t;
            if (!transactions.TryGetValue(get("Transaction_id") ?? "", out t) || t.MerchantId != get("Merchant_id"))
            {
                reply["Status_code"] = "3";
                return Sign(get("Response_URL"), ReplyFields, reply, secret);
            }
            long amount = 0;
            bool amountOk = long.TryParse(get("Amount"), NumberStyles.None, CultureInfo.InvariantCulture, out amount) && amount > 0;
            string code = "0";
            switch (type.ToLowerInvariant())
            {
                case "query":
                    break;
                case "confirm":
                case "splitauth":
                    if (t.Annulled || t.Credited > 0 || (type.ToLowerInvariant() == "confirm" && t.Captured > 0)) code = "4";
                    else if (!amountOk || amount > t.Authorized - t.Captured) code = "5";
                    else t.Captured += amount;
                    break;
                case "credit":
                    if (t.Captured == 0) code = "4";
                    else if (!amountOk || amount > t.Captured - t.Credited) code = "5";
                    else t.Credited += amount;
                    break;
                case "annul":
                    if (t.Annulled || t.Captured > 0) code = "4";
                    else t.Annulled = true;
                    break;
            }
            reply["Status"] = code == "0" ? "A" : "E";
            reply["Status_code"] = code;
            reply["Credit_status_code"] = StateCode(t);
            reply["AuthCode"] = t.AuthCode;
            reply["Currency"] = t.Currency;
            reply["Payment_method"] = t.PaymentMethod;
            reply["Authorized_amount"] = Minor(t.Authorized);
            reply["Credit_amount"] = Minor(t.Credited);
            return Sign(get("Response_URL"), ReplyFields, reply, secret);
        }

        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Admin = "https://epayment.auriganet.eu/2009/09/23/admin";
        static readonly XNamespace AdminTypes = "java:eu.auriganet.epayment.webservice.admin.x2009.x09.x23";

        XElement AdminService(XDocument request)
        {
            XElement call = request.Root.Element(Soap + "Body").Elements().First();
            Func<string, string> get = name => (string)call.Element(Admin + name);
            string operation = call.Name.LocalName, status = "E", code, secret;
            Transaction t = null;
            if (!merchants.TryGetValue(get("merchantid") ?? "", out secret))
                code = "2";
            else if (operation == "query")
            {
                if (!Md5(new[] { get("merchantid"), get("customerrefno"), secret }).Equals(get("mac"), StringComparison.OrdinalIgnoreCase))
                    code = "1";
                else if ((t = transactions.Values.Where(x => x.MerchantId == get("merchantid") && x.CustomerRefno == get("customerrefno")).OrderBy(x => x.Id).LastOrDefault()) == null)
                    code = "3";
                else
                {
                    status = "A";
                    code = t.Captured > t.Credited ? "0" : StateCode(t);
                }
            }
            else if (operation == "credit" || operation == "annul")
            {
                string[] mac = operation == "credit"
                    ? new[] { get("merchantid"), get("transactionid"), get("amount"), get("vat"), secret }
                    : new[] { get("merchantid"), get("transactionid"), secret };
                long amount;
                bool amountOk = long.TryParse(get("amount"), NumberStyles.None, CultureInfo.InvariantCulture, out amount) && amount > 0;
                if (!Md5(mac).Equals(get("mac"), StringComparison.OrdinalIgnoreCase))
                    code = "1";
                else if (!transactions.TryGetValue(get("transactionid") ?? "", out t) || t.MerchantId != get("merchantid"))
                    code = "3";
                else if (operation == "annul" ? t.Annulled || t.Captured > 0 : t.Captured == 0)
                    code = "4";
                else if (operation == "credit" && (!amountOk || amount > t.Captured - t.Credited))
                    code = "5";
                else
                {
                    if (operation == "annul") t.Annulled = true;
                    else t.Credited += amount;
                    status = "A";
                    code = "0";
                }
            }
            else
                code = "6";
            var result = new XElement(Admin + "return",
                new XElement(AdminTypes + "Status", status), new XElement(AdminTypes + "StatusCode", code));
            if (t != null)
                result.Add(new XElement(AdminTypes + "AuthCode", t.AuthCode), new XElement(AdminTypes + "PaymentMethod", t.PaymentMethod),
                    new XElement(AdminTypes + "AuthorizedAmount", Minor(t.Authorized)), new XElement(AdminTypes + "Currency", t.Currency),
                    new XElement(AdminTypes + "CreditAmount", Minor(t.Credited)), new XElement(AdminTypes + "CreditStatusCode", StateCode(t)));
            return new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap),
                new XElement(Soap + "Body", new XElement(Admin + (operation + "Response"), result)));
        }

        static string StateCode(Transaction t)
        {
            return t.Credited > 0 ? "7" : t.Annulled ? "6" : t.Captured > 0 ? "4" : "1";
        }

        static string Sign(string responseUrl, string[] order, Dictionary<string, string> reply, string secret)
        {
            string value;
            var query = new StringBuilder();
            foreach (string name in order.Where(n => reply.TryGetValue(n, out value) && value != null))
                query.Append(query.Length == 0 ? "" : "&").Append(name).Append('=').Append(HttpUtility.UrlEncode(reply[name]));
            if (secret != null)
                query.Append("&MAC=").Append(Md5(order.Select(n => reply.TryGetValue(n, out value) ? value : null).Concat(new[] { secret })));
            string url = string.IsNullOrEmpty(responseUrl) ? "https://localhost/reponse" : responseUrl;
            return url + (url.Contains("?") ? "&" : "?") + query;
        }

        static List<KeyValuePair<string, string>> ParseForm(string body)
        {
            var form = new List<KeyValuePair<string, string>>();
            foreach (string item in body.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int i = item.IndexOf('=');
                form.Add(i < 0
                    ? new KeyValuePair<string, string>(HttpUtility.UrlDecode(item), "")
                    : new KeyValuePair<string, string>(HttpUtility.UrlDecode(item.Substring(0, i)), HttpUtility.UrlDecode(item.Substring(i + 1))));
            }
            return form;
        }

        static string Md5(IEnumerable<string> values)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(string.Concat(values))).Select(b => b.ToString("X2")));
        }

        static string Minor(long amount)
        {
            return amount.ToString(CultureInfo.InvariantCulture);
        }
    }
}
