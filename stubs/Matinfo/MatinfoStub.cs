// A stand-in for the Matinfo product-data service (GET v2/product/gtin/{gtin}?api_key=...), which plug-in 016's
// /matinfo/{gtin} proxy and <z:matinfo> tag call, because the service can't be had here. It answers from a file of
// products (products.json, an array of product objects with a "gtin"): 401 for a key other than the one it was
// started with, 404 for a GTIN it doesn't hold, else the product's JSON. Usage: MatinfoStub <port> <api_key>
// [products.json]; the plug-in's module MATINFO api_url points at http://127.0.0.1:<port>/v2/.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Evvilix.Stubs.Matinfo
{
    public class MatinfoStub : IDisposable
    {
        const string ProductPath = "/v2/product/gtin/";
        readonly HttpListener listener = new HttpListener();
        readonly string apiKey, dataFile;

        public MatinfoStub(int port, string apiKey, string dataFile)
        {
            this.apiKey = apiKey;
            this.dataFile = dataFile;
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>Number of product requests answered, found or not.</summary>
        public int Requests { get; private set; }

        public static void Main(string[] args)
        {
            var data = args.Length > 2 ? args[2] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "products.json");
            using (new MatinfoStub(int.Parse(args[0]), args[1], data))
            {
                Console.WriteLine($"Matinfo stand-in on http://127.0.0.1:{args[0]}/v2/");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch (Exception) { return; }
                var response = context.Response;
                string body;
                var path = context.Request.Url.AbsolutePath;
                if (!path.StartsWith(ProductPath))
                {
                    response.StatusCode = 404;
                    body = "{\"error\":\"not_found\"}";
                }
                else
                {
                    Requests++;
                    var gtin = Uri.UnescapeDataString(path.Substring(ProductPath.Length));
                    var product = JArray.Parse(File.ReadAllText(dataFile)).FirstOrDefault(p => (string)p["gtin"] == gtin);
                    if (context.Request.QueryString["api_key"] != apiKey)
                    {
                        response.StatusCode = 401;
                        body = "{\"error\":\"invalid api_key\"}";
                    }
                    else if (product == null)
                    {
                        response.StatusCode = 404;
                        body = "{\"error\":\"product not found\"}";
                    }
                    else
                        body = product.ToString();
                }
                var bytes = Encoding.UTF8.GetBytes(body);
                response.ContentType = "application/json; charset=utf-8";
                response.OutputStream.Write(bytes, 0, bytes.Length);
                response.Close();
            }
        }

        public void Dispose() => listener.Close();
    }
}
