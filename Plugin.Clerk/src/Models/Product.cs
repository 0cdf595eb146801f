/*
 * Feed product record. The id is a string, unlike the integer ids of the other feed models.
 * Categories holds category ids and starts as an empty list, so it serializes as [].
 */
using System.Collections.Generic;

namespace Plugin.Clerk.Models
{
    public class Product
    {
        public string id { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public double price { get; set; }
        public string image { get; set; }
        public string url { get; set; }
        public string brand { get; set; }
        public string sku { get; set; }
        public List<int> categories { get; set; } = new List<int>();
    }
}
