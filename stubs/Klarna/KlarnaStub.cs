// A stand-in for Klarna's checkout (v3) and order management (v1) service, which the Klarna checkout plug-in
// (019, through stubs/Klarna.Rest.Core) calls, because the service can't be had here. It is a billing service:
// it keeps the orders it is sent in memory and leaves every order unpaid ("checkout_incomplete") until a
// caller's own request marks it paid: POST /stand-in/orders/{id}/complete with the buyer's billing_address
// and shipping_address (what Klarna's checkout page would collect). Requests need basic authentication
// with the username and password it was started with.
// Usage: KlarnaStub <port> <username> <password>; the shop's appSetting Klarna.Rest.Core.BaseUrl points at
// http://127.0.0.1:<port>/.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Evvilix.Stubs.Klarna
{
    public class KlarnaStub : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string authorization;
        readonly Dictionary<string, JObject> orders = new Dictionary<string, JObject>();

        public KlarnaStub(int port, string username, string password)
        {
            authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            using (new KlarnaStub(int.Parse(args[0]), args[1], args[2]))
            {
                Console.WriteLine($"Klarna stand-in on http://127.0.0.1:{args[0]}/");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        /// <summary>The order as the service holds it, or null.</summary>
        public JObject Order(string id)
        {
            lock (orders) return orders.TryGetValue(id, out var order) ? (JObject)order.DeepClone() : null;
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch (Exception) { return; }
                int status;
                JToken body;
                try
                {
                    lock (orders) (status, body) = Answer(context.Request);
                }
                catch (Exception ex)
                {
                    (status, body) = Error(400, "BAD_VALUE", ex.Message);
                }
                var response = context.Response;
                response.StatusCode = status;
                if (body != null)
                {
                    var bytes = Encoding.UTF8.GetBytes(body.ToString());
                    response.ContentType = "application/json; charset=utf-8";
                    response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                response.Close();
            }
        }

        (int, JToken) Answer(HttpListenerRequest request)
        {
            var path = request.Url.AbsolutePath.TrimEnd('/').Split('/').Skip(1).ToArray();
            var sent = request.HasEntityBody ? JObject.Parse(new System.IO.StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd()) : null;
            var id = path.Length > 3 ? Uri.UnescapeDataString(path[3]) : null;
            var order = id != null && orders.TryGetValue(id, out var found) ? found : null;

            // The caller's own switch from unpaid to paid: no Klarna credentials needed.
            if (path.Length == 4 && path[0] == "stand-in" && path[1] == "orders" && path[3] == "complete" && request.HttpMethod == "POST")
            {
                order = orders.TryGetValue(Uri.UnescapeDataString(path[2]), out var unpaid) ? unpaid : null;
                if (order == null) return Error(404, "NOT_FOUND", "No such order");
                order["billing_address"] = sent?["billing_address"];
                order["shipping_address"] = sent?["shipping_address"] ?? sent?["billing_address"];
                if (sent?["selected_shipping_option"] != null) order["selected_shipping_option"] = sent["selected_shipping_option"];
                order["status"] = "checkout_complete";
                return (200, order);
            }

            if (request.Headers["Authorization"] != authorization)
                return Error(401, "UNAUTHORIZED", "Bad credentials");

            var route = request.HttpMethod + " " + string.Join("/", path.Take(3)) + (path.Length > 4 ? "/" + path[4] : "");
            switch (route)
            {
                case "POST checkout/v3/orders" when path.Length == 3:
                    var check = CheckTotals(sent);
                    if (check != null) return check.Value;
                    id = Guid.NewGuid().ToString("N");
                    sent["order_id"] = id;
                    sent["status"] = "checkout_incomplete";
                    orders[id] = sent;
                    Snippet(sent);
                    return (200, sent);
                case "GET checkout/v3/orders":
                    return order == null ? Error(404, "NOT_FOUND", "No such order") : (200, order);
                case "POST checkout/v3/orders":
                    if (order == null) return Error(404, "NOT_FOUND", "No such order");
                    if ((string)order["status"] != "checkout_incomplete") return Error(400, "READ_ONLY_ORDER", "The order can no longer be updated");
                    check = CheckTotals(sent);
                    if (check != null) return check.Value;
                    foreach (var property in sent.Properties().Where(p => p.Name != "order_id" && p.Name != "status"))
                        order[property.Name] = property.Value;
                    Snippet(order);
                    return (200, order);
                case "POST ordermanagement/v1/orders/acknowledge":
                    if (order == null) return Error(404, "NOT_FOUND", "No such order");
                    if ((string)order["status"] == "checkout_incomplete") return Error(403, "NOT_ALLOWED", "The order is not paid");
                    order["status"] = "created";
                    return (204, null);
                case "PATCH ordermanagement/v1/orders/merchant-references":
                    if (order == null) return Error(404, "NOT_FOUND", "No such order");
                    order["merchant_reference1"] = sent?["merchant_reference1"];
                    order["merchant_reference2"] = sent?["merchant_reference2"];
                    return (204, null);
            }
            // Any other route, such as reading an order through ordermanagement/v1/orders/{id},
            // gives 404 in this stub, while Klarna serves that route.
            return Error(404, "NOT_FOUND", "No such resource");
        }

        /// <summary>The order amounts must be the sums of the lines' amounts, as Klarna demands.</summary>
        static (int, JToken)? CheckTotals(JObject order)
        {
            // Only the two order sums are checked here; Klarna also checks each line's own
            // amounts, which this stub takes as sent.
            var lines = order["order_lines"] as JArray ?? new JArray();
            if ((long?)order["order_amount"] != lines.Sum(l => (long?)l["total_amount"] ?? 0))
                return Error(400, "BAD_VALUE", "Bad value: order_amount");
            if ((long?)order["order_tax_amount"] != lines.Sum(l => (long?)l["total_tax_amount"] ?? 0))
                return Error(400, "BAD_VALUE", "Bad value: order_tax_amount");
            return null;
        }

        /// <summary>The checkout page's place holder, built from the order.</summary>
        static void Snippet(JObject order) =>
            order["html_snippet"] = $"<div id=\"klarna-checkout-container\" data-order-id=\"{order["order_id"]}\" data-amount=\"{order["order_amount"]}\" data-currency=\"{order["purchase_currency"]}\"></div>";

        static (int, JToken) Error(int status, string code, string message) =>
            (status, new JObject { ["error_code"] = code, ["error_messages"] = new JArray(message), ["correlation_id"] = Guid.NewGuid().ToString() });

        public void Dispose() => listener.Close();
    }
}
