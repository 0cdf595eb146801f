// A stand-in for the Axia Frakt freight web service (SOAP 1.1, tempuri.org contract) that plug-in 010's consignment
// list calls, because the service can't be had here. It answers getConsignments from a file of booked consignments
// (consignments.xml: <consignment apiKey sendersRef date .../>): the API key must be one the file knows, the sender's
// reference selects the consignments, DaysBack (when above 0) keeps those of the last days. Other operations get a
// SOAP fault. Usage: AxiaFraktStub <port> [consignments.xml]; the plug-in's module AXIAFRAKT ServiceUrl points here.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Evvilix.Stubs.AxiaFrakt
{
    public class AxiaFraktStub : IDisposable
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Tempuri = "http://tempuri.org/";
        readonly HttpListener listener = new HttpListener();
        readonly string dataFile;

        public AxiaFraktStub(int port, string dataFile)
        {
            this.dataFile = dataFile;
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            var data = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "consignments.xml");
            using (new AxiaFraktStub(int.Parse(args[0]), data))
            {
                Console.WriteLine($"Axia Frakt stand-in on http://127.0.0.1:{args[0]}/wsaxiafrakt/AxiafraktPublic.asmx");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch (Exception) { return; }
                string answer;
                int status = 200;
                try
                {
                    var request = XDocument.Load(context.Request.InputStream);
                    var operation = request.Root.Element(Soap + "Body").Elements().First();
                    if (operation.Name != Tempuri + "getConsignments")
                        throw new InvalidOperationException($"The operation {operation.Name.LocalName} is not offered by this stand-in.");
                    answer = GetConsignments(operation.Element(Tempuri + "request"));
                }
                catch (Exception ex)
                {
                    status = 500;
                    answer = new XElement("Fault", new XElement("faultcode", "soap:Client"), new XElement("faultstring", ex.Message)).ToString();
                    answer = answer.Replace("<Fault>", $"<soap:Fault xmlns:soap=\"{Soap}\">").Replace("</Fault>", "</soap:Fault>");
                }
                var bytes = Encoding.UTF8.GetBytes($"<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"{Soap}\"><soap:Body>{answer}</soap:Body></soap:Envelope>");
                context.Response.StatusCode = status;
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        string GetConsignments(XElement request)
        {
            string Value(string name) => request?.Element(Tempuri + name)?.Value;
            var all = XDocument.Load(dataFile).Root.Elements("consignment").ToList();
            var apiKey = Value("APIKey");
            if (string.IsNullOrEmpty(apiKey) || all.All(c => (string)c.Attribute("apiKey") != apiKey))
                throw new UnauthorizedAccessException("Invalid API key.");
            int.TryParse(Value("DaysBack"), out var daysBack);
            var found = all.Where(c => (string)c.Attribute("apiKey") == apiKey && (string)c.Attribute("sendersRef") == Value("SendersRef")
                                       && (daysBack <= 0 || DateTime.Parse((string)c.Attribute("date"), CultureInfo.InvariantCulture) >= DateTime.Today.AddDays(-daysBack)));
            // The members in the order the service's data contract gives them; the numbers are required, the texts optional.
            string[] texts = { "ConsignmentNo", "OrderNo", "TracknTraceURL", "Carrier" }, numbers = { "Weight", "Volume", "EstimatedPrice" };
            string Attribute(XElement c, string name) => (string)c.Attribute(char.ToLowerInvariant(name[0]) + name.Substring(1));
            var list = new XElement(Tempuri + "Consigments", found.Select(c => new XElement(Tempuri + "Consignment",
                texts.Where(name => Attribute(c, name) != null).Select(name => new XElement(Tempuri + name, Attribute(c, name))),
                numbers.Select(name => new XElement(Tempuri + name, Attribute(c, name) ?? "0")))));
            return new XElement(Tempuri + "getConsignmentsResponse", new XElement(Tempuri + "getConsignmentsResult", list)).ToString(SaveOptions.DisableFormatting);
        }

        public void Dispose() => listener.Close();
    }
}
