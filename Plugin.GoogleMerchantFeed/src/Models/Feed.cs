using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Plugin.GoogleMerchantFeed.Models
{
    /// <summary>
    /// The product feed as Google Merchant Center reads it: an Atom feed whose entries carry the
    /// product attributes in the "g:" namespace.
    /// </summary>
    [XmlRoot("feed", Namespace = Feed.AtomNamespace)]
    public class Feed
    {
        public const string AtomNamespace = "http://www.w3.org/2005/Atom";
        public const string GoogleNamespace = "http://base.google.com/ns/1.0";

        [XmlElement("title")]
        public string Title { get; set; }

        [XmlElement("updated")]
        public DateTime Updated { get; set; }

        [XmlElement("entry")]
        public List<Entry> Entries { get; set; } = new List<Entry>();
    }
}
