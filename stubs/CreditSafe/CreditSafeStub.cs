// A stand-in for the CreditSafe Connect API (v1) and the company register's sub-unit lookup
// (enhetsregisteret/api/underenheter/<no>), which the CreditSafe plug-in (012) calls, because neither can be
// had here. It answers from a file (companies.json): "companies" (id, regNo, name, status, country and the
// credit "report") and "subUnits" (the register's organisasjonsnummer, navn, overordnetEnhet).
// POST v1/authenticate with the username and password it was started with gives a token; the other v1
// calls need it as a bearer token. GET v1/companies?countries=&regNo= searches by number and country,
// GET v1/companies/<id> gives {"report": ...}.
// Usage: CreditSafeStub <port> <username> <password> [companies.json]; the module CREDITSAFE's api_url
// points at http://127.0.0.1:<port>/v1/, its register_url at http://127.0.0.1:<port>/enhetsregisteret/api/underenheter/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Evvilix.Stubs.CreditSafe
{
    public class CreditSafeStub : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string username, password, dataFile;
        readonly HashSet<string> tokens = new HashSet<string>();

        public CreditSafeStub(int port, string username, string password, string dataFile)
        {
            this.username = username;
            this.password = password;
            this.dataFile = dataFile;
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            var data = args.Length > 3 ? args[3] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "companies.json");
            using (new CreditSafeStub(int.Parse(args[0]), args[1], args[2], data))
            {
                Console.WriteLine($"CreditSafe and company register stand-in on http://127.0.0.1:{args[0]}/");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch (Exception) { return; }
                var (status, body) = Answer(context.Request);
                var bytes = Encoding.UTF8.GetBytes(body.ToString());
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        (int, JToken) Answer(HttpListenerRequest request)
        {
            var path = request.Url.AbsolutePath;
            var data = JObject.Parse(File.ReadAllText(dataFile));
            const string register = "/enhetsregisteret/api/underenheter/";
            if (path.StartsWith(register))
            {
                var unit = data["subUnits"].FirstOrDefault(u => (string)u["organisasjonsnummer"] == path.Substring(register.Length));
                return unit != null ? (200, unit) : (404, new JObject { ["status"] = 404, ["error"] = "Not Found", ["path"] = path });
            }

            if (path == "/v1/authenticate" && request.HttpMethod == "POST")
            {
                var sent = JObject.Parse(new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd());
                if ((string)sent["username"] != username || (string)sent["password"] != password)
                    return (401, new JObject { ["message"] = "Invalid username or password" });
                var token = Guid.NewGuid().ToString("N");
                lock (tokens) tokens.Add(token);
                return (200, new JObject { ["token"] = token });
            }

            var authorization = request.Headers["Authorization"] ?? "";
            lock (tokens)
                if (!authorization.StartsWith("Bearer ") || !tokens.Contains(authorization.Substring(7)))
                    return (401, new JObject { ["message"] = "Unauthorized" });

            var companies = data["companies"].ToList();
            if (path == "/v1/companies")
            {
                var countries = (request.QueryString["countries"] ?? "").ToUpperInvariant().Split(',');
                var found = companies.Where(c => (string)c["regNo"] == request.QueryString["regNo"] && countries.Contains(((string)c["country"]).ToUpperInvariant()))
                    .Select(c => new JObject { ["id"] = c["id"], ["regNo"] = c["regNo"], ["name"] = c["name"], ["status"] = c["status"], ["country"] = c["country"] }).ToList();
                return (200, new JObject { ["totalSize"] = found.Count, ["companies"] = new JArray(found) });
            }
            if (path.StartsWith("/v1/companies/"))
            {
                var company = companies.FirstOrDefault(c => (string)c["id"] == Uri.UnescapeDataString(path.Substring("/v1/companies/".Length)));
                return company != null ? (200, new JObject { ["report"] = company["report"] }) : (404, new JObject { ["message"] = "Company not found" });
            }
            return (404, new JObject { ["message"] = "Not found" });
        }

        public void Dispose() => listener.Close();
    }
}
