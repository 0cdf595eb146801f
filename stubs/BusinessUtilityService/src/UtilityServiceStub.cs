// Stand-in for the Business ERP's UtilityService web service, which comes with the ERP and can't be
// had here. It answers the SOAP 1.1 GetPrice call of the adapter's clients (the ASMX clients of 5.10
// and 5.20 and the WCF clients of 5.30, 11.10 and 14.01 all send and read the same shape) on
// http://127.0.0.1:<port>/UtilityService. The price is the product's sales price in the company
// database F<CompanyNo, 4 digits> (reached through the SQL Server stand-in) less the customer's
// discount; VAT comes from the product. Unknown products get Succeeded=false.
//   mono BusinessUtilityService.exe [--port 2001] [--sql "Data Source=127.0.0.1,1433;User ID=sa;Password=..."]
using System;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Evvilix.Stubs.BusinessUtilityService
{
    public sealed class UtilityServiceStub : IDisposable
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Tempuri = "http://tempuri.org/";
        private static readonly XNamespace Utility = "http://schemas.datacontract.org/2004/07/Galbemex.UtilityServices";
        private static readonly XNamespace Services = "http://schemas.datacontract.org/2004/07/Galbemex.BusinessServices";
        private readonly HttpListener m_listener = new HttpListener();
        private readonly string m_sql;

        public UtilityServiceStub(int port, string sqlConnectionString)
        {
            Port = port;
            m_sql = sqlConnectionString;
            m_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            m_listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port { get; }

        public string Url => "http://127.0.0.1:" + Port + "/UtilityService";

        /// <summary>The number of GetPrice calls answered.</summary>
        public int Calls { get; private set; }

        private void Serve()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = m_listener.GetContext(); }
                catch (Exception) { return; }
                try
                {
                    XDocument request;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                        request = XDocument.Load(reader);
                    byte[] answer = Encoding.UTF8.GetBytes(GetPrice(request.Descendants(Soap + "Body").Single()).ToString(SaveOptions.DisableFormatting));
                    context.Response.ContentType = "text/xml; charset=utf-8";
                    context.Response.ContentLength64 = answer.Length;
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        private XDocument GetPrice(XElement body)
        {
            string Value(string name) => body.Descendants().FirstOrDefault(e => e.Name.LocalName == name)?.Value;
            int companyNo = int.Parse(Value("CompanyNo") ?? "0", CultureInfo.InvariantCulture);
            int customerNo = int.Parse(Value("CustomerNo") ?? "0", CultureInfo.InvariantCulture);
            string productNo = Value("ProductNo") ?? "";
            var output = new XElement(Tempuri + "GetPriceResult", new XAttribute(XNamespace.Xmlns + "a", Utility.NamespaceName));
            bool found = false;
            using (var connection = new SqlConnection(m_sql))
            {
                connection.Open();
                connection.ChangeDatabase("F" + companyNo.ToString("0000", CultureInfo.InvariantCulture));
                var command = new SqlCommand("SELECT Prod.SalePr, Prod.VatRt, Cur.ISO FROM Prod LEFT JOIN Cur ON Cur.CurNo = Prod.CurNo WHERE Prod.ProdNo = @ProdNo", connection);
                command.Parameters.AddWithValue("@ProdNo", productNo);
                decimal price = 0, vat = 0;
                string currency = null;
                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        found = true;
                        price = Convert.ToDecimal(reader[0], CultureInfo.InvariantCulture);
                        vat = Convert.ToDecimal(reader[1], CultureInfo.InvariantCulture);
                        currency = reader[2] as string;
                    }
                }
                command = new SqlCommand("SELECT Dc1P FROM Actor WHERE CustNo = @CustNo AND CustNo > 0", connection);
                command.Parameters.AddWithValue("@CustNo", customerNo);
                decimal discount = Convert.ToDecimal(command.ExecuteScalar() ?? 0m, CultureInfo.InvariantCulture);
                decimal factor = 1 + vat / 100, net = price * (1 - discount / 100);
                // The members in the order of their names, as the data contract serializer reads them.
                Add(output, "CurrencyIsoCode", currency);
                Add(output, "Discount1Percent", discount);
                for (int i = 2; i <= 5; i++) Add(output, "Discount" + i + "Percent", 0m);
                Add(output, "OperationResult", found ? "Ok" : "DatabaseError");
                Add(output, "PriceAfterDiscountExclVat", net);
                Add(output, "PriceAfterDiscountInclVat", net * factor);
                Add(output, "PriceExclVat", price);
                Add(output, "PriceInclVat", price * factor);
                Add(output, "SuggestedPriceExclVat", price);
                Add(output, "SuggestedPriceInclVat", price * factor);
                Add(output, "VatPercent", factor);
            }
            Calls++;
            var result = new XElement(Tempuri + "serviceOperationResult", new XAttribute(XNamespace.Xmlns + "a", Services.NamespaceName),
                new XElement(Services + "ContextStatus", "Ok"),
                new XElement(Services + "Succeeded", found ? "true" : "false"));
            return new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap.NamespaceName),
                new XElement(Soap + "Body", new XElement(Tempuri + "GetPriceResponse", output, result))));
        }

        private static void Add(XElement parent, string name, object value)
        {
            parent.Add(new XElement(Utility + name, value is decimal d ? d.ToString(CultureInfo.InvariantCulture) : value));
        }

        public void Dispose()
        {
            m_listener.Close();
        }

        private static int Main(string[] args)
        {
            int port = 2001;
            string sql = "Data Source=127.0.0.1,1433;User ID=sa;Password=Evvilix.sa.1";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1], CultureInfo.InvariantCulture);
                else if (args[i] == "--sql") sql = args[i + 1];
                else { Console.Error.WriteLine("unknown argument " + args[i]); return 2; }
            }
            using (var stub = new UtilityServiceStub(port, sql))
            {
                Console.WriteLine("UtilityService stand-in on " + stub.Url);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
