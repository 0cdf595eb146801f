/*
 * Keeps extra order values as a name-to-text map whose names match case-insensitively, and
 * converts it to and from compact XML. The Items array is the form XmlSerializer reads and writes,
 * while the indexer, Contains and Remove give direct access. GetXml drops the XML declaration and
 * CreateOrderMoreValues puts one back, so the text can be kept as a bare fragment.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Evvilix.eShop.Lib
{
    public class OrderMoreValues
    {
        /// <summary>
        /// Entries stay in insertion order, and the invariant case-insensitive comparer makes
        /// "Color" and "COLOR" one entry.
        /// </summary>
        private readonly ListDictionary m_Dictionary;

        public OrderMoreValues()
        {
            m_Dictionary = new ListDictionary(CaseInsensitiveComparer.DefaultInvariant);
        }

        [XmlArrayItem(ElementName = "Item", Type = typeof(StringProperty))]
        public StringProperty[] Items
        {
            // Returns null, not an empty array, when there are no entries; otherwise it returns
            // one StringProperty per entry in stored order.
            get
            {
                StringProperty[] props = null;
                if (m_Dictionary.Count > 0)
                {
                    int i = 0;
                    props = new StringProperty[m_Dictionary.Count];
                    foreach (DictionaryEntry pair in m_Dictionary)
                    {
                        props[i++] = new StringProperty((string) pair.Key, (string) pair.Value);
                    }
                }
                return props;
            }
            set
            {
                // Replaces all content; duplicate names, including ones that differ only in case,
                // collapse so the last one read wins.
                m_Dictionary.Clear();
                if (value != null)
                {
                    foreach (StringProperty p in value)
                    {
                        m_Dictionary[p.Name] = p.Value;
                    }
                }
            }
        }

        public string this[string key]
        {
            get
            {
                // A null key reads as null and a write with a null key is ignored; a missing key
                // also reads as null.
                if (key != null)
                {                
                    return (string)m_Dictionary[key];
                }
                return null;
            }
            set
            {
                // Storing a null value keeps the key with a null value, so Count and Contains
                // still see it.
                if (key != null)
                {
                    m_Dictionary[key] = value;
                }
            }
        }

        [XmlIgnore()]
        public int Count
        {
            get { return m_Dictionary.Count; }
        }

        public bool Contains(string key)
        {
            return m_Dictionary.Contains(key);
        }

        public void Remove(string key)
        {
            m_Dictionary.Remove(key);
        }

        public string GetXml()
        {
            // Writes with no namespaces or indentation, then cuts everything through the first
            // "?>" so the result starts at the root element.
            using (StringWriter s = new StringWriter(CultureInfo.InvariantCulture))
            {
                XmlSerializer ser = new XmlSerializer(typeof(OrderMoreValues));
                XmlQualifiedName[] nss = new XmlQualifiedName[1] { XmlQualifiedName.Empty };
                XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces(nss);
                XmlTextWriter writer = new XmlTextWriter(s);
                writer.Formatting = System.Xml.Formatting.None;
                writer.Indentation = 0;
                ser.Serialize(writer, this, namespaces);

                var xml = s.ToString();
                var i = xml.IndexOf("?>");
                return i > 0 ? xml.Substring(i + 2) : xml;
            }
        }

        /// <summary>
        /// Enumerates the DictionaryEntry pairs of the underlying map.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return m_Dictionary.GetEnumerator();
        }

        public static OrderMoreValues CreateOrderMoreValues(string xml)
        {
            // Null input returns null; otherwise a declaration is put before the fragment, DTDs
            // are refused and no external resolver is used, and invalid XML makes Deserialize
            // throw.
            if (xml != null)
            {
                xml = "<?xml version=\"1.0\"?>" + xml;
                {
                    using (StringReader sr = new StringReader(xml))
                    {
                        XmlTextReader reader = new XmlTextReader(sr);
                        reader.DtdProcessing = DtdProcessing.Prohibit;
                        reader.XmlResolver = null;
                        XmlSerializer x = new XmlSerializer(typeof(OrderMoreValues));
                        return (OrderMoreValues)x.Deserialize(reader);
                    }
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Additional columns
    /// </summary>
    public class StringProperty
    {
        public StringProperty()
        {
        }

        public StringProperty(string name, string value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Both parts are written as attributes of each Item element.
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public string Value { get; set; }
    }
}
