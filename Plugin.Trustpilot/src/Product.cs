/*
 * Plain data for one product entry in a Trustpilot invitation.
 */
namespace Plugin.Trustpilot
{
    public class Product
    {
        public string sku { get; set; }
        public string productUrl { get; set; }
        public string imageUrl { get; set; }
        public string name { get; set; }
    }
}
