/*
 * Order line with integer id and quantity and a single-precision price.
 */
namespace Plugin.Clerk.Models
{
    public class OrderLine
    {
        public int id { get; set; }
        public int quantity { get; set; }
        public float price { get; set; }
    }
}
