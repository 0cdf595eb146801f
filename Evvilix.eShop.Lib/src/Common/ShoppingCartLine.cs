/*
 * Describes one cart line, keeping stored unit figures and the quantity Amount, and derives each
 * line total by multiplying a unit figure by Amount on every read. Extra named values can be
 * attached through dynamic member access: they live in the Properties list and serialize as
 * Property elements, while Tag, ShowOnWeb and the totals are kept out of the XML.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;


using System.Xml.Serialization;
using Evvilix.Sys.Lib.Xml;
using Evvilix.Sys.Lib.Convert;

namespace Evvilix.eShop.Lib.Common
{
    public class ShoppingCartLine : DynamicObject
    {
        /// <summary>
        /// Backing list for the dynamic members; it is exposed and replaced through Properties,
        /// which is how stored values come back from XML.
        /// </summary>
        List<Property> _properties = new List<Property>();

        public int ShoppingCartNo { get; set; }
        public string Number { get; set; }
        public string UnitText { get; set; }
        public string Name { get; set; }

        public decimal Amount { get; set; }
        public decimal UnitAmount { get; set; }

        public decimal Price { get; set; }
        public decimal GrossPrice { get; set; }

        public decimal CustomerPrice { get; set; }
        public decimal CustomerGrossPrice { get; set; }

        public decimal GrossWeight { get; set; }
        public decimal Volume { get; set; }

        public decimal Discount1 { get; set; }
        public decimal Discount2 { get; set; }

        public string Currency { get; set; }

        public Boolean BonusProduct { get; set; }

        public string AlternativeNumber { get; set; }
        public string AlternativeName { get; set; }

        public string BuyerNote { get; set; }

        public int EvvilixOrderLineNo { get; set; }

        [XmlIgnore]
        public string Tag { get; set; }

        /// <summary>
        /// Volume 0.5 with Amount 4 gives 2; the other totals multiply their unit figure by Amount
        /// the same way, so a line with Amount 0 totals 0.
        /// </summary>
        [XmlIgnore]
        public decimal TotalLineVolume { get { return Volume * Amount; } }
        [XmlIgnore]
        public decimal TotalLineGrossWeight { get { return GrossWeight * Amount; } }
        [XmlIgnore]
        public decimal TotalLinePrice { get { return Price * Amount; } }
        [XmlIgnore]
        public decimal TotalLineGrossPrice { get { return GrossPrice * Amount; } }
        [XmlIgnore]
        public decimal TotalCustomerLinePrice { get { return CustomerPrice * Amount; } }
        [XmlIgnore]
        public decimal TotalCustomerLineGrossPrice { get { return CustomerGrossPrice * Amount; } }

        [XmlIgnore]
        public Int32 ShowOnWeb { get; set; }

        [XmlArray]
        [XmlArrayItem(ElementName = "Property")]
        public List<Property> Properties { get { return _properties; } set { _properties = value; } }

        /// <summary>
        /// Dynamic assignment to a name that is not a declared member ends up here. A matching
        /// Property, compared with IsEqual, has its value replaced, and otherwise a new one is
        /// appended. Returning true means such an assignment never fails, and each name keeps a
        /// single entry.
        /// </summary>
        public override Boolean TrySetMember(SetMemberBinder binder, Object value)
        {
            Property property = _properties.Find(item => item.Name.IsEqual(binder.Name));

            if (property == null)
            {
                _properties.Add(new Property(binder.Name, value));
            }
            else
            {
                property.Value = value;
            }

            return true;
        }

        /// <summary>
        /// Hands back the Property object itself rather than its value, so a dynamic read yields
        /// the Property. An unknown name returns false, which makes the dynamic read throw instead
        /// of yielding null.
        /// </summary>
        public override Boolean TryGetMember(GetMemberBinder binder, out Object result)
        {
            Int32 index = _properties.FindIndex(item => item.Name.IsEqual(binder.Name));

            if (index < 0)
            {
                result = null;
                return false;
            }

            result = _properties[index];
            return true;
        }
    }
}
