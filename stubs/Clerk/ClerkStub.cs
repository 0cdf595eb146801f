// A stand-in for the Clerk.io API (v2) that the Clerk plug-in (011) calls, because the service can't be had
// here. GET recommendations/<endpoint>?key=&limit=[&products=[..]][&exclude=[..]] answers
// {"status":"ok","result":[article numbers]}: the products it was started with, in their order, without the
// ones sent in products or exclude, at most limit of them. GET log/email?key=&email=&visitor= records the
// e-mail. A key other than the public key it was started with gets {"status":"error","type":"authentication"}.
// Usage: ClerkStub <port> <public key> <article number>...; the module CLERK's API_URL points at
// http://127.0.0.1:<port>/v2/.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Evvilix.Stubs.Clerk
{
    public class ClerkStub : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string key;
        readonly string[] products;

        public ClerkStub(int port, string key, params string[] products)
        {
            this.key = key;
            this.products = products;
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>E-mail addresses logged with their visitor ids.</summary>
        public List<(string Email, string Visitor)> LoggedEmails { get; } = new List<(string, string)>();

        public static void Main(string[] args)
        {
            using (new ClerkStub(int.Parse(args[0]), args[1], args.Skip(2).ToArray()))
            {
                Console.WriteLine($"Clerk.io stand-in on http://127.0.0.1:{args[0]}/v2/");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch (Exception) { return; }
                var query = context.Request.QueryString;
                var path = context.Request.Url.AbsolutePath;
                JObject answer;
                if (query["key"] != key)
                    answer = new JObject { ["status"] = "error", ["type"] = "authentication", ["message"] = "Invalid API key" };
                else if (path.StartsWith("/v2/recommendations/"))
                {
                    var sent = new HashSet<string>(List(query["products"]).Concat(List(query["exclude"])));
                    var limit = int.TryParse(query["limit"], out var l) && l > 0 ? l : 16;
                    answer = new JObject { ["status"] = "ok", ["result"] = new JArray(products.Where(p => !sent.Contains(p)).Take(limit)) };
                }
                else if (path == "/v2/log/email" && !string.IsNullOrEmpty(query["email"]))
                {
                    lock (LoggedEmails) LoggedEmails.Add((query["email"], query["visitor"]));
                    answer = new JObject { ["status"] = "ok" };
                }
                else
                    answer = new JObject { ["status"] = "error", ["type"] = "not_found", ["message"] = "No such endpoint " + path };

                var bytes = Encoding.UTF8.GetBytes(answer.ToString());
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        static IEnumerable<string> List(string json) => string.IsNullOrEmpty(json) ? Enumerable.Empty<string>() : JArray.Parse(json).Select(x => (string)x);

        public void Dispose() => listener.Close();
    }
}
