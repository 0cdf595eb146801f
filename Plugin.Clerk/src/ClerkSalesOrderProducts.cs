/*
 * One order line in the sale span's data-products JSON.
 */
namespace Plugin.Clerk
{
    public class ClerkSalesOrderProducts
    {
        public string id { get; set; }
        public int quantity { get; set; }
        public double price { get; set; }
    }
}
