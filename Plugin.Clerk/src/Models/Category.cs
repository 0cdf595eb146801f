/*
 * Category record; subcategories starts empty, so it serializes as [] instead of null.
 */
using System.Collections.Generic;

namespace Plugin.Clerk.Models
{
    public class Category
    {
        public int id { get; set; }
        public string name { get; set; }
        public List<int> subcategories { get; set; } = new List<int>();
        public string url { get; set; }
    }
}
