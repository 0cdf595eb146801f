/*
 * Customer record with contact details and subscriber and B2B flags; the property names serve as
 * the JSON keys.
 */
namespace Plugin.Clerk.Models
{
    public class Customer
    {
        public int id { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public string zip { get; set; }
        public bool is_subscriber { get; set; }
        public bool is_b2b { get; set; }
    }
}
