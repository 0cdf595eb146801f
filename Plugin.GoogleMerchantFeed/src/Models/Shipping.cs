using System.Xml.Serialization;

namespace Plugin.GoogleMerchantFeed.Models
{
    /// <summary>
    /// One shipping alternative of an entry: the freight's title and its price with currency.
    /// </summary>
    public class Shipping
    {
        [XmlElement("service", Namespace = Feed.GoogleNamespace)]
        public string Service { get; set; }

        [XmlElement("price", Namespace = Feed.GoogleNamespace)]
        public string Price { get; set; }
    }
}
