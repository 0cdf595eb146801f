/*
 * Top-level feed document. Config is created with each Feed, so it carries that moment's
 * timestamp. The lists stay null until assigned.
 */
using System.Collections.Generic;

namespace Plugin.Clerk.Models
{
    public class Feed
    {
        public Config config { get; set; } = new Config();
        public List<Product> products { get; set; }
        public List<Category> categories { get; set; }
        public List<Order> orders { get; set; }
        public List<Customer> customers { get; set; }
    }
}
