/*
 * Pairs a language and country code with ISO culture and region names and English names. XML
 * serialization writes the codes and ISO names as attributes and the country's English name as
 * element text, while LanguageEnglishName is not serialized. Culture and Region build .NET culture
 * objects from the ISO names on each read and return null when the name is rejected.
 */
using System.Globalization;
using System.Xml.Serialization;

namespace Evvilix.Sys.Lib.Globalization {
    /// <summary>
    /// Maps Language and Country ISO names 
    /// to Language and Country English names
    /// </summary>
    public class LanguageMapping
    {
        public LanguageMapping()
        {}

        public LanguageMapping(string languageCode, string countryCode,
                               string isoLanguageName, string isoRegionName,
                               string languageEnglishName, string countryEnglishName) : this()
        {
            LanguageCode = languageCode;
            CountryCode = countryCode;
            // The isoLanguageName argument is stored as IsoCultureName, which the Culture property
            // passes to CultureInfo.GetCultureInfo.
            IsoCultureName = isoLanguageName;
            IsoRegionName = isoRegionName;
            LanguageEnglishName = languageEnglishName;
            CountryEnglishName = countryEnglishName;
        }

        [XmlAttribute]
        public string LanguageCode { get; set; }

        [XmlAttribute]
        public string CountryCode { get; set; }

        [XmlAttribute]
        public string IsoCultureName { get; set; }

        [XmlAttribute]
        public string IsoRegionName { get; set; }

        [XmlIgnore]
        public string LanguageEnglishName { get; set; }

        [XmlText]
        public string CountryEnglishName { get; set; }

        [XmlIgnore]
        public CultureInfo Culture
        {
            get {
                // A null or unknown culture name makes GetCultureInfo throw, and the catch turns
                // any such failure into null.
                try { return CultureInfo.GetCultureInfo(IsoCultureName); }
                catch { return null; }
            }
        }

        [XmlIgnore]
        public RegionInfo Region
        {
            get {
                // A new RegionInfo is built on every read; an unknown or null region name throws
                // and is returned as null.
                try { return new RegionInfo(IsoRegionName); }
                catch { return null; }
            }
        }
    } 
}
