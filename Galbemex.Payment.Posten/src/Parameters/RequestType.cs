/*
 * The Request_type parameter, together with the literal values the commands assign to it; the
 * constants are sent exactly as written.
 */
namespace Galbemex.Payment.Posten.Parameters
{
    public class RequestType : Parameter
    {
        public const string Annul = "Annul";
        public const string AuthRev = "Authrev";
        public const string Confirm = "Confirm";
        public const string Credit = "Credit";
        public const string Query = "Query";
        public const string SplitAuth = "SplitAuth";
        public RequestType() : base("Request_type") { }
    }
}
