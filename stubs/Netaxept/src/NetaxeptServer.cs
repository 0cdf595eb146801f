// A stand-in for the Nets/BBS Netaxept payment service (SOAP Netaxept.svc and the hosted terminal
// page epay/default.aspx), because the real gateway can't be reached here. It answers on
// 127.0.0.1 over HTTPS (the callers' binding demands transport security) with a self-signed
// certificate it makes on first start and keeps beside its program (netaxept-standin.pfx/.cer/.pem).
// It keeps merchants and transactions in memory and checks merchant id and token, transaction
// ownership, amounts and the transaction's state for Register, Query and Process
// (AUTH, SALE, CAPTURE, CREDIT, ANNUL); a refused call answers with the SOAP fault the service's
// contract names (AuthenticationException, QueryException, UniqueTransactionIdException,
// BBSException with a Result).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml.Linq;

namespace Stubs.Netaxept
{
    public class NetaxeptServer
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Svc = "http://BBS.EPayment";
        static readonly XNamespace Lib = "http://schemas.datacontract.org/2004/07/BBS.EPayment.ServiceLibrary";
        static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";

        class Transaction
        {
            public string Id, MerchantId, Currency, ReconRef, RedirectUrl, AuthorizationId;
            public long Amount, Captured, Credited;
            public bool CardEntered, Authorized, Annulled;
        }

        class Fault : Exception
        {
            public readonly string Type, Code;
            public Fault(string type, string code, string text) : base(text) { Type = type; Code = code; }
        }

        readonly Dictionary<string, string> merchants = new Dictionary<string, string>();
        readonly Dictionary<string, Transaction> transactions = new Dictionary<string, Transaction>();
        readonly object sync = new object();
        TcpListener listener;
        int authorizationCounter = 100000;

        public X509Certificate2 Certificate { get; private set; }
        public int Port { get; private set; }

        public void AddMerchant(string merchantId, string token)
        {
            lock (sync) merchants[merchantId] = token;
        }

        /// <summary>
        /// Registers a transaction and authorizes it, as Register, the customer's card entry on the
        /// terminal page and Process AUTH would.
        /// </summary>
        public void AddAuthorized(string merchantId, string transactionId, long amount, string currency)
        {
            lock (sync)
                transactions[transactionId] = new Transaction
                {
                    Id = transactionId, MerchantId = merchantId, Amount = amount, Currency = currency,
                    CardEntered = true, Authorized = true, AuthorizationId = (authorizationCounter++).ToString()
                };
        }

        public void Start(int port, string certificateDirectory)
        {
            Certificate = LoadOrCreateCertificate(certificateDirectory);
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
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
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch { return; }
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        void Serve(TcpClient client)
        {
            try
            {
                using (client)
                using (var ssl = new SslStream(client.GetStream()))
                {
                    ssl.AuthenticateAsServer(Certificate, false, SslProtocols.Tls12, false);
                    string requestLine = ReadLine(ssl);
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    for (string line = ReadLine(ssl); !string.IsNullOrEmpty(line); line = ReadLine(ssl))
                    {
                        int i = line.IndexOf(':');
                        if (i > 0) headers[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
                    }
                    string value;
                    if (headers.TryGetValue("Expect", out value) && value.StartsWith("100", StringComparison.Ordinal))
                        Write(ssl, "HTTP/1.1 100 Continue\r\n\r\n", null);
                    int length = headers.TryGetValue("Content-Length", out value) ? int.Parse(value) : 0;
                    var body = new byte[length];
                    for (int read = 0; read < length;)
                    {
                        int n = ssl.Read(body, read, length - read);
                        if (n <= 0) break;
                        read += n;
                    }
                    string[] parts = requestLine.Split(' ');
                    Handle(ssl, parts[0], parts.Length > 1 ? parts[1] : "/", Encoding.UTF8.GetString(body));
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Netaxept stand-in: " + e.Message);
            }
        }

        void Handle(Stream stream, string method, string target, string body)
        {
            string path = target.Split('?')[0];
            if (method == "GET" && path.EndsWith("/default.aspx", StringComparison.OrdinalIgnoreCase))
            {
                // The customer's card entry on the hosted terminal page: the card is taken and the
                // browser sent back to the RedirectUrl given at Register.
                var query = HttpUtility.ParseQueryString(target.Contains("?") ? target.Substring(target.IndexOf('?') + 1) : "");
                string location;
                lock (sync)
                {
                    Transaction t;
                    if (!transactions.TryGetValue(query["transactionId"] ?? "", out t) || t.MerchantId != query["merchantId"])
                    {
                        Write(stream, "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n", null);
                        return;
                    }
                    t.CardEntered = true;
                    location = t.RedirectUrl + (t.RedirectUrl.Contains("?") ? "&" : "?") + "transactionId=" + HttpUtility.UrlEncode(t.Id) + "&responseCode=OK";
                }
                Write(stream, "HTTP/1.1 302 Found\r\nLocation: " + location + "\r\nContent-Length: 0\r\nConnection: close\r\n\r\n", null);
                return;
            }
            if (method != "POST")
            {
                Write(stream, "HTTP/1.1 405 Method Not Allowed\r\nContent-Length: 0\r\nConnection: close\r\n\r\n", null);
                return;
            }
            XElement answer;
            int status = 200;
            try
            {
                XElement call = XDocument.Parse(body).Root.Element(Soap + "Body").Elements().First();
                answer = Call(call);
            }
            catch (Fault f)
            {
                status = 500;
                var detail = new XElement(Lib + f.Type, new XAttribute(XNamespace.Xmlns + "i", Xsi), new XElement(Lib + "Message", f.Message));
                if (f.Type == "BBSException")
                    detail.Add(new XElement(Lib + "Result",
                        new XElement(Lib + "ResponseCode", f.Code),
                        new XElement(Lib + "ResponseSource", "Netaxept"),
                        new XElement(Lib + "ResponseText", f.Message)));
                answer = new XElement(Soap + "Fault",
                    new XElement("faultcode", "s:Client"),
                    new XElement("faultstring", f.Message),
                    new XElement("detail", detail));
            }
            var envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap), new XElement(Soap + "Body", answer));
            byte[] bytes = Encoding.UTF8.GetBytes(envelope.ToString(SaveOptions.DisableFormatting));
            Write(stream, string.Format("HTTP/1.1 {0} {1}\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: {2}\r\nConnection: close\r\n\r\n",
                status, status == 200 ? "OK" : "Internal Server Error", bytes.Length), bytes);
        }

        XElement Call(XElement call)
        {
            string operation = call.Name.LocalName;
            string merchantId = (string)call.Element(Svc + "merchantId");
            string token = (string)call.Element(Svc + "token");
            XElement request = call.Element(Svc + "request");
            Func<string, string> field = name => request == null ? null : (string)request.Element(Lib + name);

            lock (sync)
            {
                string known;
                if (merchantId == null || !merchants.TryGetValue(merchantId, out known) || known != token)
                    throw new Fault("AuthenticationException", null, "Authentication failed for merchant '" + merchantId + "'");

                switch (operation)
                {
                    case "Register":
                        return Register(merchantId, request, field);
                    case "Query":
                        return Result("Query", Query(merchantId, field("TransactionId")), "PaymentInfo");
                    case "Process":
                        return Result("Process", Process(merchantId, field), null);
                    default:
                        throw new Fault("GenericError", null, "Operation '" + operation + "' is not supported");
                }
            }
        }

        XElement Register(string merchantId, XElement request, Func<string, string> field)
        {
            XElement order = request.Element(Lib + "Order");
            XElement terminal = request.Element(Lib + "Terminal");
            long amount;
            if (order == null || !long.TryParse((string)order.Element(Lib + "Amount"), NumberStyles.None, CultureInfo.InvariantCulture, out amount) || amount <= 0)
                throw new Fault("ValidationException", null, "Order amount missing or invalid");
            string currency = (string)order.Element(Lib + "CurrencyCode");
            if (string.IsNullOrEmpty(currency))
                throw new Fault("ValidationException", null, "Currency code missing");
            string id = field("TransactionId");
            if (string.IsNullOrEmpty(id)) id = Guid.NewGuid().ToString("N");
            if (transactions.ContainsKey(id))
                throw new Fault("UniqueTransactionIdException", null, "Transaction id '" + id + "' is already used");
            transactions[id] = new Transaction
            {
                Id = id, MerchantId = merchantId, Amount = amount, Currency = currency, ReconRef = field("TransactionReconRef"),
                RedirectUrl = terminal == null ? null : (string)terminal.Element(Lib + "RedirectUrl")
            };
            return Result("Register", new[] { new XElement(Lib + "TransactionId", id) }, null);
        }

        Transaction Find(string merchantId, string transactionId, string faultType)
        {
            Transaction t;
            if (transactionId == null || !transactions.TryGetValue(transactionId, out t) || t.MerchantId != merchantId)
                throw new Fault(faultType, "25", "Transaction '" + transactionId + "' not found");
            return t;
        }

        XElement[] Query(string merchantId, string transactionId)
        {
            Transaction t = Find(merchantId, transactionId, "QueryException");
            // The card details are the same fixed values for every transaction whose card was
            // entered, the customer IP is always loopback and the IP country is always the same
            // code. The real service reports the card and customer of that payment.
            return new[]
            {
                new XElement(Lib + "CardInformation",
                    new XElement(Lib + "ExpiryDate", t.CardEntered ? "2912" : null),
                    new XElement(Lib + "MaskedPAN", t.CardEntered ? "492500******0004" : null),
                    new XElement(Lib + "PaymentMethod", t.CardEntered ? "Visa" : null)),
                new XElement(Lib + "CustomerInformation", new XElement(Lib + "IP", "127.0.0.1")),
                new XElement(Lib + "OrderInformation",
                    new XElement(Lib + "Amount", Minor(t.Amount)),
                    new XElement(Lib + "Currency", t.Currency)),
                new XElement(Lib + "SecurityInformation", new XElement(Lib + "CustomerIPCountry", "NO")),
                new XElement(Lib + "Summary",
                    new XElement(Lib + "AmountCaptured", Minor(t.Captured)),
                    new XElement(Lib + "AmountCredited", Minor(t.Credited)),
                    new XElement(Lib + "Annulled", t.Annulled ? "true" : "false"),
                    new XElement(Lib + "AuthorizationId", t.AuthorizationId),
                    new XElement(Lib + "Authorized", t.Authorized ? "true" : "false")),
                new XElement(Lib + "TransactionId", t.Id)
            };
        }

        XElement[] Process(string merchantId, Func<string, string> field)
        {
            string operation = (field("Operation") ?? "").ToUpperInvariant();
            Transaction t = Find(merchantId, field("TransactionId"), "BBSException");
            string amountText = field("TransactionAmount");
            long amount;
            if (string.IsNullOrEmpty(amountText))
                amount = operation == "CAPTURE" ? t.Amount - t.Captured : operation == "CREDIT" ? t.Captured - t.Credited : t.Amount;
            else if (!long.TryParse(amountText, NumberStyles.None, CultureInfo.InvariantCulture, out amount))
                throw new Fault("BBSException", "14", "Invalid amount '" + amountText + "'");

            switch (operation)
            {
                case "AUTH":
                case "SALE":
                    if (!t.CardEntered) throw new Fault("BBSException", "99", "No card registered on the transaction");
                    if (t.Authorized || t.Annulled) throw new Fault("BBSException", "98", "Transaction already processed");
                    if (amount != t.Amount) throw new Fault("BBSException", "14", "Amount differs from the registered order amount");
                    t.Authorized = true;
                    t.AuthorizationId = (authorizationCounter++).ToString();
                    if (operation == "SALE") t.Captured = t.Amount;
                    break;
                case "CAPTURE":
                    if (!t.Authorized || t.Annulled) throw new Fault("BBSException", "98", "Transaction is not authorized or is annulled");
                    if (amount <= 0 || amount > t.Amount - t.Captured) throw new Fault("BBSException", "14", "Capture amount exceeds the amount left to capture");
                    t.Captured += amount;
                    break;
                case "CREDIT":
                    if (amount <= 0 || amount > t.Captured - t.Credited) throw new Fault("BBSException", "14", "Credit amount exceeds the captured amount");
                    t.Credited += amount;
                    break;
                case "ANNUL":
                    if (!t.Authorized || t.Annulled) throw new Fault("BBSException", "98", "Transaction is not authorized or already annulled");
                    if (t.Captured > 0) throw new Fault("BBSException", "98", "A captured transaction can't be annulled");
                    t.Annulled = true;
                    break;
                default:
                    throw new Fault("BBSException", "99", "Operation '" + operation + "' is not supported");
            }
            return new[]
            {
                new XElement(Lib + "AuthorizationId", t.AuthorizationId),
                new XElement(Lib + "MerchantId", merchantId),
                new XElement(Lib + "Operation", operation),
                new XElement(Lib + "ResponseCode", "OK"),
                new XElement(Lib + "ResponseSource", "Netaxept"),
                new XElement(Lib + "ResponseText", operation + " " + Minor(amount) + " " + t.Currency),
                new XElement(Lib + "TransactionId", t.Id)
            };
        }

        static XElement Result(string operation, XElement[] members, string type)
        {
            var result = new XElement(Svc + (operation + "Result"),
                new XAttribute(XNamespace.Xmlns + "a", Lib), new XAttribute(XNamespace.Xmlns + "i", Xsi), members);
            if (type != null) result.Add(new XAttribute(Xsi + "type", "a:" + type));
            return new XElement(Svc + (operation + "Response"), result);
        }

        static string Minor(long amount)
        {
            return amount.ToString(CultureInfo.InvariantCulture);
        }

        static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            for (int b = stream.ReadByte(); b >= 0 && b != '\n'; b = stream.ReadByte())
                if (b != '\r') line.Append((char)b);
            return line.ToString();
        }

        static void Write(Stream stream, string head, byte[] body)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(head);
            stream.Write(bytes, 0, bytes.Length);
            if (body != null) stream.Write(body, 0, body.Length);
            stream.Flush();
        }

        /// <summary>
        /// A self-signed certificate for 127.0.0.1/localhost, made once and kept as a .pfx (and
        /// its public .cer and .pem) so that a caller can be set to trust it. 127.0.0.1 is also a
        /// DNS name in it: Mono's TLS client checks an IP host only against the DNS names.
        /// </summary>
        static X509Certificate2 LoadOrCreateCertificate(string directory)
        {
            string pfx = Path.Combine(directory, "netaxept-standin.pfx");
            X509Certificate2 certificate;
            // Now and then Mono reads no key back from a .pfx it wrote: such a one is made anew.
            while (!File.Exists(Path.ChangeExtension(pfx, ".pem")) || !(certificate = new X509Certificate2(pfx, "standin", X509KeyStorageFlags.Exportable)).HasPrivateKey)
            {
                var rsa = new RSACryptoServiceProvider(2048);
                // A name of its own: Mono's trust store files certificates by the hash of their name.
                string name = "CN=127.0.0.1, OU=Netaxept stand-in " + Guid.NewGuid().ToString("N");
                var builder = new Mono.Security.X509.X509CertificateBuilder(3)
                {
                    SerialNumber = Guid.NewGuid().ToByteArray(),
                    IssuerName = name,
                    SubjectName = name,
                    SubjectPublicKey = rsa,
                    NotBefore = DateTime.UtcNow.AddDays(-1),
                    NotAfter = DateTime.UtcNow.AddYears(10),
                    Hash = "SHA256"
                };
                builder.Extensions.Add(new Mono.Security.X509.Extensions.SubjectAltNameExtension(null, new[] { "localhost", "127.0.0.1" }, new[] { "127.0.0.1" }, null));
                byte[] raw = builder.Sign(rsa);
                var p12 = new Mono.Security.X509.PKCS12 { Password = "standin" };
                p12.AddCertificate(new Mono.Security.X509.X509Certificate(raw));
                p12.AddPkcs8ShroudedKeyBag(rsa);
                File.WriteAllBytes(pfx, p12.GetBytes());
                File.WriteAllBytes(Path.ChangeExtension(pfx, ".cer"), raw);
                string base64 = Convert.ToBase64String(raw);
                var pem = new StringBuilder("-----BEGIN CERTIFICATE-----\n");
                for (int i = 0; i < base64.Length; i += 64)
                    pem.Append(base64, i, Math.Min(64, base64.Length - i)).Append('\n');
                File.WriteAllText(Path.ChangeExtension(pfx, ".pem"), pem.Append("-----END CERTIFICATE-----\n").ToString());
            }
            return certificate;
        }
    }
}
