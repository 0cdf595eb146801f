// A stand-in for the RestSharp.Serializers.NewtonsoftJson package made for RestSharp 106, because
// NuGet here serves that package only in the version made for RestSharp 108. It is the one class
// the CreditSafe plug-in (012) names: a RestSharp serializer that writes and reads JSON with Json.NET.
using Newtonsoft.Json;
using RestSharp.Serialization;

namespace RestSharp.Serializers.NewtonsoftJson
{
    /// <summary>Serializes request bodies and deserializes JSON responses with Json.NET.</summary>
    public class JsonNetSerializer : IRestSerializer
    {
        public string Serialize(object obj) => obj == null ? null : JsonConvert.SerializeObject(obj);

        public string Serialize(Parameter parameter) => Serialize(parameter.Value);

        public T Deserialize<T>(IRestResponse response) => JsonConvert.DeserializeObject<T>(response.Content);

        public string[] SupportedContentTypes { get; } =
        {
            "application/json", "text/json", "text/x-json", "text/javascript", "*+json"
        };

        public string ContentType { get; set; } = "application/json";

        public DataFormat DataFormat { get; } = DataFormat.Json;
    }
}
