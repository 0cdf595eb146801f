/*
 * Holds a list of cart lines and works out every total from them each time a total is read, so no
 * total is ever stored or serialized. The XML form carries only the order number (as an
 * attribute), label, the two flags, the customer discount percentage and the lines; the sums and
 * Currency are marked to be skipped. ToXml and FromXml go through XmlSerializer in both
 * directions, so totals of a loaded cart come from the restored line values.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace Evvilix.eShop.Lib.Common
{
    public class ShoppingCart
    {
        /// <summary>
        /// Starts empty, so a new cart reports a total of 0 and a null Currency; the Lines setter
        /// replaces this list, and a null assigned there makes every total throw.
        /// </summary>
        List<ShoppingCartLine> _lines = new List<ShoppingCartLine>();

        [XmlAttribute]
        public int EvvilixOrderNo
        {
            get;
            set;
        }

        [XmlElement]
        public string Label
        {
            get;
            set;
        }

        [XmlElement]
        public Boolean ReadOnly
        {
            get;
            set;
        }

        [XmlElement]
        public Boolean Shared
        {
            get;
            set;
        }

        [XmlElement]
        public decimal CustomerDiscount
        {
            get;
            set;
        }

        [XmlArray]
        public List<ShoppingCartLine> Lines { get { return _lines; } set { _lines = value; } }

        /// <summary>
        /// Takes the currency of the first line that has one and ignores the rest: lines with null,
        /// "EUR", "USD" give "EUR", and mixed currencies are not detected.
        /// </summary>
        [XmlIgnore]
        public string Currency { get { return _lines.Where(line => !string.IsNullOrEmpty(line.Currency)).Select(line => line.Currency).FirstOrDefault(); } }

        /// <summary>
        /// Each total adds up the matching per-line total, and each line total is already
        /// multiplied by that line's Amount.
        /// </summary>
        [XmlIgnore]
        public decimal TotalPrice { get { return _lines.Sum(line => (decimal)line.TotalLinePrice); } }
        [XmlIgnore]
        public decimal TotalGrossPrice { get { return _lines.Sum(line => (decimal)line.TotalLineGrossPrice); } }
        [XmlIgnore]
        public decimal TotalCustomerPrice { get { return _lines.Sum(line => (decimal)line.TotalCustomerLinePrice); } }
        [XmlIgnore]
        public decimal TotalCustomerGrossPrice { get { return _lines.Sum(line => (decimal)line.TotalCustomerLineGrossPrice); } }
        [XmlIgnore]
        public decimal TotalAmount { get { return _lines.Sum(line => (decimal)line.Amount); } }
        [XmlIgnore]
        public decimal TotalGrossWeight { get { return _lines.Sum(line => (decimal)line.TotalLineGrossWeight); } }
        [XmlIgnore]
        public decimal TotalVolume { get { return _lines.Sum(line => (decimal)line.TotalLineVolume); } }

        /// <summary>
        /// CustomerDiscount is a percentage and the result is the discount amount, not the reduced
        /// price: a customer total of 200 with a discount of 15 gives 200 * 15 / 100 = 30.
        /// </summary>
        [XmlIgnore]
        public decimal TotalCustomerDiscount { get { return TotalCustomerPrice * CustomerDiscount / 100M; } }

        [XmlIgnore]
        public decimal TotalCustomerGrossDiscount { get { return TotalCustomerGrossPrice * CustomerDiscount / 100M; } }

        public string ToXml()
        {
            using (System.IO.StringWriter sw = new System.IO.StringWriter())
            {
                System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(ShoppingCart));
                // Passing a namespace set that holds only the empty name keeps the serializer from
                // writing its default xsi and xsd declarations on the root element.
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });

                xs.Serialize(sw, this, ns);
                return sw.ToString();
            }
        }

        /// <summary>
        /// A null string makes the StringReader constructor throw, and text the serializer cannot
        /// read makes Deserialize throw instead of returning a partial cart.
        /// </summary>
        public static ShoppingCart FromXml(string xmlRepresentation)
        {

            using (System.IO.StringReader sw = new System.IO.StringReader(xmlRepresentation))
            {
                System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(ShoppingCart));


                return (ShoppingCart)xs.Deserialize(sw);
            }
        }
    }
}
