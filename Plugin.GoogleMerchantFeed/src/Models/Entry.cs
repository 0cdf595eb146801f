/*
 * Serializes one product of a merchant feed with XmlSerializer. Each property becomes an element
 * of the given name in Feed.GoogleNamespace, so the namespace is set in one place on Feed. Prices
 * and availability are plain strings and are written exactly as the caller formatted them.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Plugin.GoogleMerchantFeed.Models
{
    /// <summary>
    /// One product of the feed; attributes left null are not written.
    /// </summary>
    public class Entry
    {
        [XmlElement("id", Namespace = Feed.GoogleNamespace)]
        public string Id { get; set; }

        [XmlElement("title", Namespace = Feed.GoogleNamespace)]
        public string Title { get; set; }

        [XmlElement("link", Namespace = Feed.GoogleNamespace)]
        public string Link { get; set; }

        [XmlElement("image_link", Namespace = Feed.GoogleNamespace)]
        public string ImageLink { get; set; }

        [XmlElement("availability", Namespace = Feed.GoogleNamespace)]
        public string Availablity { get; set; }

        [XmlElement("price", Namespace = Feed.GoogleNamespace)]
        public string Price { get; set; }

        [XmlElement("sale_price", Namespace = Feed.GoogleNamespace)]
        public string SalePrice { get; set; }

        [XmlElement("brand", Namespace = Feed.GoogleNamespace)]
        public string Brand { get; set; }

        [XmlElement("gtin", Namespace = Feed.GoogleNamespace)]
        public string Gtin { get; set; }

        [XmlElement("mpn", Namespace = Feed.GoogleNamespace)]
        public string MPN { get; set; }

        [XmlElement("product_type", Namespace = Feed.GoogleNamespace)]
        public string ProductType { get; set; }

        /// <summary>
        /// XmlElement on a list writes each Shipping as its own repeated shipping element, with no
        /// wrapper element around them; a null list writes nothing.
        /// </summary>
        [XmlElement("shipping", Namespace = Feed.GoogleNamespace)]
        public List<Shipping> Shipping { get; set; }
    }
}
