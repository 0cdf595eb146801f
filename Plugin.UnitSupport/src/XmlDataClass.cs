/*
 * Exposes an XML fragment as a record set through the shop's data class API. The string
 * constructor parses the text, wrapping it in a root element when needed, and every descendant of
 * the root becomes one record whose attributes are read through the indexer. bdFetchFirst and
 * bdFetchNext move a cursor over those records. The xmlsource, txtsource and txterror keywords
 * return the encoded document, the raw text that failed to parse, and the parse error message.
 */
using System.Net;
using System;
using System.Linq;
using System.Xml.Linq;
using Evvilix.eShop.Web.Base;
using System.Collections.Generic;

namespace Plugin.UnitSupport
{
    public class XmlDataClass : BaseDataClass
    {

        private int _currentIndex;

        public XmlDataClass() : base(Domain.MainClass) { }

        public XmlDataClass(Main mainClass) : base(mainClass) { }

        public XmlDataClass(BaseServer baseServer, ComponentID compId) : base(baseServer, compId) { }

        /// <summary>
        /// Gets the Xml Document.
        /// </summary>
        public XDocument Document { get; }

        /// <summary>
        /// Most recent parse error.
        /// </summary>
        private string Error { get; set; }

        /// <summary>
        /// Gets the current element.
        /// </summary>
        private XElement CurrentElement
        {
            get
            {
                // Records are all descendants of the root in document order, nested ones included,
                // and ElementAt walks that sequence on every access. A root with no descendants is
                // itself the single record, and past the end the result is null.
                if (Document?.Root != null && Count > 0 && _currentIndex < Count)
                {
                    return Document.Root.Descendants().ElementAt(_currentIndex);
                }
                return Document?.Root != null && Count == 0 ? Document.Root : null;
            }
        }

        /// <summary>
        /// The html entity encoded XML data.
        /// </summary>
        private string XmlData { get; set; }

        /// <summary>
        /// Instantiate an object based on given xml string.
        /// </summary>
        /// <param name="xmlData">The html entity encoded XML string</param>
        public XmlDataClass(string xmlData) : base(Domain.MainClass)
        {
            if (string.IsNullOrEmpty(xmlData))
            {
                // Empty input is rejected, so callers must check for it before constructing.
                throw new ArgumentNullException("xmlData");
            }

            // This will throw an exception if the xml contains invalid characters
            try
            {
                var xml = xmlData;
                // Text that already contains a root element is parsed as it stands. Anything else,
                // including several sibling elements, is wrapped so that it parses as one
                // document.
                if (xml.IndexOf("<root", StringComparison.Ordinal) == -1)
                {
                    xml = String.Format("<root>{0}</root>", xml);
                }

                Document = XDocument.Parse(xml, LoadOptions.None);
            }
            catch (Exception error)
            {
                // A parse failure leaves an empty root, so the object still acts as a record set
                // with one attribute-less record. The raw text and the error message are kept for
                // the txtsource and txterror keywords.
                Document = new XDocument(new XElement("root"));
                XmlData = xmlData; // Display error

                Error = error.Message;
            }

            _currentIndex = 0;
            // The page control must exist before its Count is set from the parsed document.
            InitPageControl();
            PageControl.Count = GetCount();
        }

        public override object this[string keyword]
        {
            get
            {
                // The special keywords are matched case-sensitively, unlike the attribute names
                // below.
                if (keyword == "xmlsource")
                {
                    return WebUtility.HtmlEncode(Document.ToString());
                }

                if (keyword == "txtsource")
                {
                    return !String.IsNullOrEmpty(XmlData) ? WebUtility.HtmlEncode(XmlData) : String.Empty;
                }

                if (keyword == "txterror")
                {
                    return Error;
                }

                if (CurrentElement == null)
                {
                    return String.Empty;
                }

                IEnumerable<XAttribute> attrs = CurrentElement.Attributes();
                var kw = attrs.FirstOrDefault(x => x.Name.LocalName.Equals(keyword, StringComparison.OrdinalIgnoreCase));
                if (kw == null || String.IsNullOrEmpty(kw.Value))
                {
                    return String.Empty;
                }

                int iValue;
                // A value comes back as an int when it parses as one, then as a double parsed with
                // the current culture, and otherwise as trimmed text. For example, "12" gives 12
                // and " abc " gives "abc".
                if (Int32.TryParse(kw.Value.Trim(), out iValue))
                {
                    return iValue;
                }

                double dValue;
                if (Double.TryParse(kw.Value.Trim(), out dValue))
                {
                    return dValue;
                }

                return String.Format("{0}", kw.Value).Trim();
            }

            set { throw new NotSupportedException("This action is not even remotely supported."); }
        }
        public override ErrorCodes bdFetchFirst()
        {
            _currentIndex = 0;
            return CurrentElement != null ? ErrorCodes.NoError : ErrorCodes.EndOfTable;
        }

        public override ErrorCodes bdFetchNext()
        {
            _currentIndex++;
            if (CurrentElement != null)
            {
                return ErrorCodes.NoError;
            }

            // Stepping past the last record resets the cursor to the first one and reports end of
            // table.
            _currentIndex = 0;
            return ErrorCodes.EndOfTable;
        }

        private int GetCount()
        {
            if (Document == null)
            {
                return 0;
            }

            if (Document.Root == null && Document.Descendants().Any())
            {
                return Document.Descendants().Count();
            }

            if (!Document.Descendants().Any() && CurrentElement != null)
            {
                return 1;
            }

            return Document.Root.Descendants().Count();
        }

        public override int Count => GetCount();

        public override Type KeywordEnum => typeof(XmlFields);

        public override object bdGetValue(int objectId)
        {
            return base.bdGetValue(objectId);
        }
    }

    /// <summary>
    /// The keywords XmlDataClass answers besides the current element's attributes.
    /// </summary>
    public enum XmlFields
    {
        XmlSource = 1,
        TxtSource,
        TxtError,
    }
}
