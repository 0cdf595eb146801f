/*
 * The Response_URL parameter, whose setter replaces a null or empty value with a fixed default.
 */
namespace Galbemex.Payment.Posten.Parameters
{
    public sealed class ResponseUrl : Parameter
    {
        public override string Value
        {
            get { return base.Value; }
            set { base.Value = string.IsNullOrEmpty(value) ? "https://localhost/reponse" : value; }
        }
        public ResponseUrl() : base("Response_URL") { }
    }
}
