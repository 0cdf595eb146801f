/*
 * Feed order record with customer id, email, the ordered products and an integer time.
 */
namespace Plugin.Clerk.Models
{
    public class Order
    {
        public int id { get; set; }
        public int customer { get; set; }
        public string email { get; set; }
        public Product[] products { get; set; }
        public int time { get; set; }
    }
}
