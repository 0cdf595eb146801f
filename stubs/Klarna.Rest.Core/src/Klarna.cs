// A stand-in for the Klarna.Rest.Core package (Klarna's .NET SDK), because NuGet here does not serve it.
// Only the members the Klarna checkout plug-in (019) calls are here. It speaks Klarna's REST API (JSON with
// snake_case names, HTTP basic authentication) to the base URL of the chosen environment; the appSetting
// "Klarna.Rest.Core.BaseUrl" (or the environment variable KLARNA_BASE_URL) points it elsewhere, e.g. at
// the loopback Klarna stand-in (stubs/KlarnaServer).
using System;
using System.Configuration;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Klarna.Rest.Core.Common;
using Klarna.Rest.Core.Communication;
using Klarna.Rest.Core.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Klarna.Rest.Core.Common
{
    public enum KlarnaEnvironment
    {
        TestEurope,
        LiveEurope,
        TestNorthAmerica,
        LiveNorthAmerica,
    }
}

namespace Klarna.Rest.Core
{
    /// <summary>The client: one connection (credentials and base URL) shared by its API stores.</summary>
    public class Klarna
    {
        public Klarna(string username, string password, KlarnaEnvironment environment, string userAgent)
        {
            var baseUrl = ConfigurationManager.AppSettings["Klarna.Rest.Core.BaseUrl"]
                ?? Environment.GetEnvironmentVariable("KLARNA_BASE_URL")
                ?? (environment == KlarnaEnvironment.LiveEurope ? "https://api.klarna.com/"
                    : environment == KlarnaEnvironment.TestNorthAmerica ? "https://api-na.playground.klarna.com/"
                    : environment == KlarnaEnvironment.LiveNorthAmerica ? "https://api-na.klarna.com/"
                    : "https://api.playground.klarna.com/");
            var connection = new ApiSession(new Uri(baseUrl.TrimEnd('/') + "/"), username, password, userAgent);
            Checkout = new CheckoutStore(connection);
            OrderManagement = new OrderManagementStore(connection);
        }

        public CheckoutStore Checkout { get; }

        public OrderManagementStore OrderManagement { get; }
    }

    /// <summary>Checkout API v3: create, read and update checkout orders.</summary>
    public class CheckoutStore
    {
        readonly ApiSession session;

        internal CheckoutStore(ApiSession session) => this.session = session;

        public Task<CheckoutOrder> CreateOrder(CheckoutOrder order) =>
            session.Send<CheckoutOrder>(HttpMethod.Post, "checkout/v3/orders", order);

        public Task<CheckoutOrder> GetOrder(string orderId) =>
            session.Send<CheckoutOrder>(HttpMethod.Get, "checkout/v3/orders/" + Uri.EscapeDataString(orderId ?? ""), null);

        public Task<CheckoutOrder> UpdateOrder(CheckoutOrder order) =>
            session.Send<CheckoutOrder>(HttpMethod.Post, "checkout/v3/orders/" + Uri.EscapeDataString(order.OrderId ?? ""), order);
    }

    /// <summary>Order management API v1: acknowledge an order and set its merchant references.</summary>
    public class OrderManagementStore
    {
        readonly ApiSession session;

        internal OrderManagementStore(ApiSession session) => this.session = session;

        public Task AcknowledgeOrder(string orderId) =>
            session.Send<object>(HttpMethod.Post, "ordermanagement/v1/orders/" + Uri.EscapeDataString(orderId) + "/acknowledge", null);

        public Task UpdateMerchantReferences(string orderId, OrderManagementMerchantReferences references) =>
            session.Send<object>(new HttpMethod("PATCH"), "ordermanagement/v1/orders/" + Uri.EscapeDataString(orderId) + "/merchant-references", references);
    }

    /// <summary>Sends one JSON request with basic authentication; a non-success status throws <see cref="ApiException"/>.</summary>
    internal class ApiSession
    {
        internal static readonly JsonSerializerSettings Json = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new SnakeCaseNamingStrategy() },
            NullValueHandling = NullValueHandling.Ignore,
        };

        static readonly HttpClient http = new HttpClient();
        readonly Uri baseUri;
        readonly AuthenticationHeaderValue authorization;
        readonly string userAgent;

        internal ApiSession(Uri baseUri, string username, string password, string userAgent)
        {
            this.baseUri = baseUri;
            authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password)));
            this.userAgent = string.IsNullOrEmpty(userAgent) ? "Klarna.Rest.Core" : userAgent;
        }

        internal async Task<T> Send<T>(HttpMethod method, string path, object body)
        {
            using (var request = new HttpRequestMessage(method, new Uri(baseUri, path)))
            {
                request.Headers.Authorization = authorization;
                request.Headers.TryAddWithoutValidation("User-Agent", userAgent);
                if (body != null)
                    request.Content = new StringContent(JsonConvert.SerializeObject(body, Json), Encoding.UTF8, "application/json");

                using (var response = await http.SendAsync(request).ConfigureAwait(false))
                {
                    var text = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                        throw ApiException.From(response.StatusCode, text);
                    return string.IsNullOrEmpty(text) ? default(T) : JsonConvert.DeserializeObject<T>(text, Json);
                }
            }
        }
    }
}

namespace Klarna.Rest.Core.Communication
{
    /// <summary>Klarna's error body: error_code, error_messages, correlation_id.</summary>
    public class ErrorMessage
    {
        public string ErrorCode { get; set; }
        public string[] ErrorMessages { get; set; }
        public string CorrelationId { get; set; }
    }

    /// <summary>A request Klarna answered with an error status.</summary>
    public class ApiException : Exception
    {
        public ApiException(string message, System.Net.HttpStatusCode statusCode, ErrorMessage errorMessage) : base(message)
        {
            StatusCode = statusCode;
            ErrorMessage = errorMessage;
        }

        public System.Net.HttpStatusCode StatusCode { get; }

        public ErrorMessage ErrorMessage { get; }

        internal static ApiException From(System.Net.HttpStatusCode status, string body)
        {
            ErrorMessage error = null;
            try { error = JsonConvert.DeserializeObject<ErrorMessage>(body ?? "", ApiSession.Json); }
            catch (JsonException) { }
            return new ApiException($"Klarna API error {(int)status} {status}: {error?.ErrorCode}", status, error);
        }
    }
}
