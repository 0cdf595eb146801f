/*
 * Holds a list of rows that tie culture names, region names and two code strings together, and
 * answers lookups that turn one of these values into another. Each instance owns a List of
 * LanguageMapping rows. The rows come from the built-in DefaultMappings table, from an XML file
 * read through XmlSerializer, or from a list assigned to Languages. The Find methods scan that
 * list in order and return the first matching row; two of them first try a preferring pass. The
 * Get methods call one Find method and return a single field of the row, or null. Default hands
 * out one lazily built instance that all its callers share.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Evvilix.Sys.Lib.Globalization
{
	/// <summary>
	/// Also serves as the XML root type. SaveToFile and LoadFromFile serialize the whole instance,
	/// and Languages is its only public read-write state, so the file holds just the row list.
	/// </summary>
	public class LanguageMappings
	{
		#region Statics
		/// <summary>
		/// Row order matters: every lookup returns the first match in list order, so among rows
		/// sharing a value the earlier one wins unless a first-pass filter skips it. Values repeat
		/// across countries, for example "7" on the Kazakhstan and Russia rows. A lookup
		/// on the field holding "7" returns Kazakhstan, because that row comes first and its culture
		/// ends with its region. Reordering rows changes lookup results.
		/// </summary>
		private static readonly LanguageMapping[] DefaultMappings = new[] {
			new LanguageMapping("93", "4", "ps-AF", "AF", "Pashto (Afghanistan)", "Afghanistan"),
			new LanguageMapping("93", "4", "prs-AF", "AF", "Dari (Afghanistan)", "Afghanistan"),
			new LanguageMapping("355", "8", "sq-AL", "AL", "Albanian (Albania)", "Albania"),
			new LanguageMapping("213", "12", "tzm-Latn-DZ", "DZ", "Tamazight (Latin) (Algeria)", "Algeria"),
			new LanguageMapping("213", "12", "ar-DZ", "DZ", "Arabic (Algeria)", "Algeria"),
			new LanguageMapping("1684", "16", "as", "AS", "American Samoa", "American Samoa"),
			new LanguageMapping("376", "20", "ad", "AD", "Andorra", "Andorra"),
			new LanguageMapping("244", "24", "ao", "AO", "Angola", "Angola"),
			new LanguageMapping("1264", "660", "ai", "AI", "Anguilla", "Anguilla"),
			new LanguageMapping("1268", "28", "ag", "AG", "Antigua and Barbuda", "Antigua and Barbuda"),
			new LanguageMapping("54", "32", "es-AR", "AR", "Spanish (Argentina)", "Argentina"),
			new LanguageMapping("374", "51", "hy-AM", "AM", "Armenian (Armenia)", "Armenia"),
			new LanguageMapping("297", "533", "aw", "AW", "Aruba", "Aruba"),
			new LanguageMapping("61", "36", "en-AU", "AU", "English (Australia)", "Australia"),
			new LanguageMapping("43", "40", "de-AT", "AT", "German (Austria)", "Austria"),
			new LanguageMapping("994", "31", "az-Latn-AZ", "AZ", "Azeri (Latin, Azerbaijan)", "Azerbaijan"),
			new LanguageMapping("994", "31", "az-Cyrl-AZ", "AZ", "Azeri (Cyrillic, Azerbaijan)", "Azerbaijan"),
			new LanguageMapping("1242", "44", "bs", "BS", "Bahamas", "Bahamas"),
			new LanguageMapping("973", "48", "ar-BH", "BH", "Arabic (Bahrain)", "Bahrain"),
			new LanguageMapping("880", "50", "bn-BD", "BD", "Bengali (Bangladesh)", "Bangladesh"),
			new LanguageMapping("1246", "52", "bb", "BB", "Barbados", "Barbados"),
			new LanguageMapping("375", "112", "be-BY", "BY", "Belarusian (Belarus)", "Belarus"),
			new LanguageMapping("32", "56", "nl-BE", "BE", "Dutch (Belgium)", "Belgium"),
			new LanguageMapping("32", "56", "fr-BE", "BE", "French (Belgium)", "Belgium"),
			new LanguageMapping("501", "84", "en-BZ", "BZ", "English (Belize)", "Belize"),
			new LanguageMapping("229", "204", "bj", "BJ", "Benin", "Benin"),
			new LanguageMapping("1441", "60", "bm", "BM", "Bermuda", "Bermuda"),
			new LanguageMapping("975", "64", "bt", "BT", "Bhutan", "Bhutan"),
			new LanguageMapping("591", "68", "es-BO", "BO", "Spanish (Bolivia)", "Bolivia"),
			new LanguageMapping("591", "68", "quz-BO", "BO", "Quechua (Bolivia)", "Bolivia"),
			new LanguageMapping("387", "70", "hr-BA", "BA", "Croatian (Latin) (Bosnia and Herzegovina)", "Bosnia and Herzegovina"),
			new LanguageMapping("387", "70", "sr-Cyrl-BA", "BA", "Serbian (Cyrillic) (Bosnia and Herzegovina)", "Bosnia and Herzegovina"),
			new LanguageMapping("387", "70", "bs-Cyrl-BA", "BA", "Bosnian (Cyrillic) (Bosnia and Herzegovina)", "Bosnia and Herzegovina"),
			new LanguageMapping("387", "70", "bs-Latn-BA", "BA", "Bosnian (Latin) (Bosnia and Herzegovina)", "Bosnia and Herzegovina"),
			new LanguageMapping("387", "70", "sr-Latn-BA", "BA", "Serbian (Latin) (Bosnia and Herzegovina)", "Bosnia and Herzegovina"),
			new LanguageMapping("267", "72", "bw", "BW", "Botswana", "Botswana"),
			new LanguageMapping("55", "76", "pt-BR", "BR", "Portuguese (Brazil)", "Brazil"),
			new LanguageMapping("673", "96", "ms-BN", "BN", "Malay (Brunei Darussalam)", "Brunei Darussalam"),
			new LanguageMapping("359", "100", "bg-BG", "BG", "Bulgarian (Bulgaria)", "Bulgaria"),
			new LanguageMapping("226", "854", "bf", "BF", "Burkina Faso", "Burkina Faso"),
			new LanguageMapping("257", "108", "bi", "BI", "Burundi", "Burundi"),
			new LanguageMapping("855", "116", "km-KH", "KH", "Khmer (Cambodia)", "Cambodia"),
			new LanguageMapping("237", "120", "cm", "CM", "Cameroom", "Cameroom"),
			new LanguageMapping("2", "124", "en-CA", "CA", "English (Canada)", "Canada"),
			new LanguageMapping("2", "124", "fr-CA", "CA", "French (Canada)", "Canada"),
			new LanguageMapping("2", "124", "moh-CA", "CA", "Mohawk (Canada)", "Canada"),
			new LanguageMapping("2", "124", "iu-Latn-CA", "CA", "Inuktitut (Latin) (Canada)", "Canada"),
			new LanguageMapping("2", "124", "iu-Cans-CA", "CA", "Inuktitut (Canada)", "Canada"),
			new LanguageMapping("238", "132", "cv", "CV", "Cape Verde", "Cape Verde"),
			new LanguageMapping("1345", "136", "ky", "KY", "Cayman Islands", "Cayman Islands"),
			new LanguageMapping("236", "140", "cf", "CF", "Central African Republic", "Central African Republic"),
			new LanguageMapping("235", "148", "td", "TD", "Chad", "Chad"),
			new LanguageMapping("56", "152", "es-CL", "CL", "Spanish (Chile)", "Chile"),
			new LanguageMapping("56", "152", "arn-CL", "CL", "Mapudungun (Chile)", "Chile"),
			new LanguageMapping("57", "170", "es-CO", "CO", "Spanish (Colombia)", "Colombia"),
			new LanguageMapping("269", "174", "km", "KM", "Comoros", "Comoros"),
			new LanguageMapping("243", "180", "cd", "CD", "Congo, Democratic Republic Of", "Congo, Democratic Republic Of"),
			new LanguageMapping("242", "178", "cg", "CG", "Congo, Republic Of", "Congo, Republic Of"),
			new LanguageMapping("682", "184", "ck", "CK", "Cook Islands", "Cook Islands"),
			new LanguageMapping("506", "188", "es-CR", "CR", "Spanish (Costa Rica)", "Costa Rica"),
			new LanguageMapping("385", "191", "hr-HR", "HR", "Croatian (Croatia)", "Croatia"),
			new LanguageMapping("53", "192", "cu", "CU", "Cuba", "Cuba"),
			new LanguageMapping("357", "196", "cy", "CY", "Cyprus", "Cyprus"),
			new LanguageMapping("420", "203", "cs-CZ", "CZ", "Czech (Czech Republic)", "Czech Republic"),
			new LanguageMapping("45", "208", "da-DK", "DK", "Danish (Denmark)", "Denmark"),
			new LanguageMapping("253", "262", "dj", "DJ", "Djibouti", "Djibouti"),
			new LanguageMapping("1767", "212", "dm", "DM", "Dominica", "Dominica"),
			new LanguageMapping("1809", "214", "es-DO", "DO", "Spanish (Dominican Republic)", "Dominican Republic"),
			new LanguageMapping("593", "218", "es-EC", "EC", "Spanish (Ecuador)", "Ecuador"),
			new LanguageMapping("593", "218", "quz-EC", "EC", "Quechua (Ecuador)", "Ecuador"),
			new LanguageMapping("20", "818", "ar-EG", "EG", "Arabic (Egypt)", "Egypt"),
			new LanguageMapping("503", "222", "es-SV", "SV", "Spanish (El Salvador)", "El Salvador"),
			new LanguageMapping("240", "226", "gq", "GQ", "Equatorial Guinea", "Equatorial Guinea"),
			new LanguageMapping("291", "232", "er", "ER", "Eritrea", "Eritrea"),
			new LanguageMapping("372", "233", "et-EE", "EE", "Estonian (Estonia)", "Estonia"),
			new LanguageMapping("251", "231", "am-ET", "ET", "Amharic (Ethiopia)", "Ethiopia"),
			new LanguageMapping("298", "234", "fo-FO", "FO", "Faroese (Faroe Islands)", "Faroe Islands"),
			new LanguageMapping("679", "242", "fj", "FJ", "Fiji", "Fiji"),
			new LanguageMapping("358", "246", "fi-FI", "FI", "Finnish (Finland)", "Finland"),
			new LanguageMapping("358", "246", "smn-FI", "FI", "Sami (Inari) (Finland)", "Finland"),
			new LanguageMapping("358", "246", "se-FI", "FI", "Sami (Northern) (Finland)", "Finland"),
			new LanguageMapping("358", "246", "sms-FI", "FI", "Sami (Skolt) (Finland)", "Finland"),
			new LanguageMapping("358", "246", "sv-FI", "FI", "Swedish (Finland)", "Finland"),
			new LanguageMapping("33", "250", "fr-FR", "FR", "French (France)", "France"),
			new LanguageMapping("33", "250", "br-FR", "FR", "Breton (France)", "France"),
			new LanguageMapping("33", "250", "oc-FR", "FR", "Occitan (France)", "France"),
			new LanguageMapping("33", "250", "gsw-FR", "FR", "Alsatian (France)", "France"),
			new LanguageMapping("33", "250", "co-FR", "FR", "Corsican (France)", "France"),
			new LanguageMapping("594", "254", "gf", "GF", "French Guiana", "French Guiana"),
			new LanguageMapping("689", "258", "pf", "PF", "French Polynesia", "French Polynesia"),
			new LanguageMapping("389", "807", "mk-MK", "MK", "Macedonian (Former Yugoslav Republic of Macedonia)", "FYROM"),
			new LanguageMapping("241", "266", "ga", "GA", "Gabon", "Gabon"),
			new LanguageMapping("220", "270", "gm", "GM", "Gambia, The", "Gambia, The"),
			new LanguageMapping("49", "276", "de-DE", "DE", "German (Germany)", "Germany"),
			new LanguageMapping("49", "276", "dsb-DE", "DE", "Lower Sorbian (Germany)", "Germany"),
			new LanguageMapping("49", "276", "hsb-DE", "DE", "Upper Sorbian (Germany)", "Germany"),
			new LanguageMapping("233", "288", "gh", "GH", "Ghana", "Ghana"),
			new LanguageMapping("44", "292", "en-GB", "GI", "Gibraltar", "Gibraltar"),
			new LanguageMapping("30", "300", "el-GR", "GR", "Greek (Greece)", "Greece"),
			new LanguageMapping("299", "304", "kl-GL", "GL", "Greenlandic (Greenland)", "Greenland"),
			new LanguageMapping("1473", "308", "gd", "GD", "Grenada", "Grenada"),
			new LanguageMapping("590", "312", "gp", "GP", "Guadeloupe", "Guadeloupe"),
			new LanguageMapping("1671", "316", "gu", "GU", "Guam", "Guam"),
			new LanguageMapping("502", "320", "qut-GT", "GT", "K'iche (Guatemala)", "Guatemala"),
			new LanguageMapping("502", "320", "es-GT", "GT", "Spanish (Guatemala)", "Guatemala"),
			new LanguageMapping("224", "324", "gn", "GN", "Guinea", "Guinea"),
			new LanguageMapping("245", "624", "gw", "GW", "Guinea-Bissau", "Guinea-Bissau"),
			new LanguageMapping("592", "328", "gy", "GY", "Guyana", "Guyana"),
			new LanguageMapping("509", "332", "ht", "HT", "Haiti", "Haiti"),
			new LanguageMapping("504", "340", "es-HN", "HN", "Spanish (Honduras)", "Honduras"),
			new LanguageMapping("852", "344", "zh-HK", "HK", "Chinese (Hong Kong S.A.R.)", "Hong Kong S.A.R."),
			new LanguageMapping("36", "348", "hu-HU", "HU", "Hungarian (Hungary)", "Hungary"),
			new LanguageMapping("354", "352", "is-IS", "IS", "Icelandic (Iceland)", "Iceland"),
			new LanguageMapping("91", "356", "gu-IN", "IN", "Gujarati (India)", "India"),
			new LanguageMapping("91", "356", "en-IN", "IN", "English (India)", "India"),
			new LanguageMapping("91", "356", "as-IN", "IN", "Assamese (India)", "India"),
			new LanguageMapping("91", "356", "bn-IN", "IN", "Bengali (India)", "India"),
			new LanguageMapping("91", "356", "hi-IN", "IN", "Hindi (India)", "India"),
			new LanguageMapping("91", "356", "kn-IN", "IN", "Kannada (India)", "India"),
			new LanguageMapping("91", "356", "ml-IN", "IN", "Malayalam (India)", "India"),
			new LanguageMapping("91", "356", "kok-IN", "IN", "Konkani (India)", "India"),
			new LanguageMapping("91", "356", "mr-IN", "IN", "Marathi (India)", "India"),
			new LanguageMapping("91", "356", "ta-IN", "IN", "Tamil (India)", "India"),
			new LanguageMapping("91", "356", "te-IN", "IN", "Telugu (India)", "India"),
			new LanguageMapping("91", "356", "or-IN", "IN", "Oriya (India)", "India"),
			new LanguageMapping("91", "356", "pa-IN", "IN", "Punjabi (India)", "India"),
			new LanguageMapping("91", "356", "sa-IN", "IN", "Sanskrit (India)", "India"),
			new LanguageMapping("62", "360", "id-ID", "ID", "Indonesian (Indonesia)", "Indonesia"),
			new LanguageMapping("98", "364", "fa-IR", "IR", "Persian (Iran)", "Iran"),
			new LanguageMapping("964", "368", "ar-IQ", "IQ", "Arabic (Iraq)", "Iraq"),
			new LanguageMapping("353", "372", "en-IE", "IE", "English (Ireland)", "Ireland"),
			new LanguageMapping("353", "372", "ga-IE", "IE", "Irish (Ireland)", "Ireland"),
			new LanguageMapping("92", "586", "ur-PK", "PK", "Urdu (Islamic Republic of Pakistan)", "Islamic Republic of Pakistan"),
			new LanguageMapping("972", "376", "he-IL", "IL", "Hebrew (Israel)", "Israel"),
			new LanguageMapping("39", "380", "it-IT", "IT", "Italian (Italy)", "Italy"),
			new LanguageMapping("225", "384", "ci", "CI", "Ivory Coast", "Ivory Coast"),
			new LanguageMapping("1876", "388", "en-JM", "JM", "English (Jamaica)", "Jamaica"),
			new LanguageMapping("81", "392", "ja-JP", "JP", "Japanese (Japan)", "Japan"),
			new LanguageMapping("962", "400", "ar-JO", "JO", "Arabic (Jordan)", "Jordan"),
			new LanguageMapping("7", "398", "kk-KZ", "KZ", "Kazakh (Kazakhstan)", "Kazakhstan"),
			new LanguageMapping("254", "404", "sw-KE", "KE", "Kiswahili (Kenya)", "Kenya"),
			new LanguageMapping("686", "296", "ki", "KI", "Kiribati", "Kiribati"),
			new LanguageMapping("82", "410", "ko-KR", "KR", "Korean (Korea)", "Korea"),
			new LanguageMapping("965", "414", "ar-KW", "KW", "Arabic (Kuwait)", "Kuwait"),
			new LanguageMapping("996", "417", "ky-KG", "KG", "Kyrgyz (Kyrgyzstan)", "Kyrgyzstan"),
			new LanguageMapping("856", "418", "lo-LA", "LA", "Lao (Lao P.D.R.)", "Lao P.D.R."),
			new LanguageMapping("371", "428", "lv-LV", "LV", "Latvian (Latvia)", "Latvia"),
			new LanguageMapping("961", "422", "ar-LB", "LB", "Arabic (Lebanon)", "Lebanon"),
			new LanguageMapping("266", "426", "ls", "LS", "Lesotho", "Lesotho"),
			new LanguageMapping("231", "430", "lr", "LR", "Liberia", "Liberia"),
			new LanguageMapping("218", "434", "ar-LY", "LY", "Arabic (Libya)", "Libya"),
			new LanguageMapping("423", "438", "de-LI", "LI", "German (Liechtenstein)", "Liechtenstein"),
			new LanguageMapping("370", "440", "lt-LT", "LT", "Lithuanian (Lithuania)", "Lithuania"),
			new LanguageMapping("352", "442", "lb-LU", "LU", "Luxembourgish (Luxembourg)", "Luxembourg"),
			new LanguageMapping("352", "442", "fr-LU", "LU", "French (Luxembourg)", "Luxembourg"),
			new LanguageMapping("352", "442", "de-LU", "LU", "German (Luxembourg)", "Luxembourg"),
			new LanguageMapping("853", "446", "zh-MO", "MO", "Chinese (Macao S.A.R.)", "Macao S.A.R."),
			new LanguageMapping("261", "450", "mg", "MG", "Madagascar", "Madagascar"),
			new LanguageMapping("265", "454", "mw", "MW", "Malawi", "Malawi"),
			new LanguageMapping("60", "458", "ms-MY", "MY", "Malay (Malaysia)", "Malaysia"),
			new LanguageMapping("60", "458", "en-MY", "MY", "English (Malaysia)", "Malaysia"),
			new LanguageMapping("960", "462", "dv-MV", "MV", "Divehi (Maldives)", "Maldives"),
			new LanguageMapping("223", "466", "ml", "ML", "Mali", "Mali"),
			new LanguageMapping("356", "470", "mt-MT", "MT", "Maltese (Malta)", "Malta"),
			new LanguageMapping("500", "238", "fk", "FK", "Falkland Islands (Malvinas)", "Malvinas"),
			new LanguageMapping("692", "584", "mh", "MH", "Marshall Islands", "Marshall Islands"),
			new LanguageMapping("596", "474", "mq", "MQ", "Martinique", "Martinique"),
			new LanguageMapping("222", "478", "mr", "MR", "Mauritania", "Mauritania"),
			new LanguageMapping("230", "480", "mu", "MU", "Mauritius", "Mauritius"),
			new LanguageMapping("269", "175", "yt", "YT", "Mayotte", "Mayotte"),
			new LanguageMapping("52", "484", "es-MX", "MX", "Spanish (Mexico)", "Mexico"),
			new LanguageMapping("691", "583", "fm", "FM", "Micronesia", "Micronesia"),
			new LanguageMapping("40", "498", "ro-RO", "MD", "Moldova", "Moldova"),
			new LanguageMapping("976", "496", "mn-MN", "MN", "Mongolian (Cyrillic, Mongolia)", "Mongolia"),
			new LanguageMapping("1664", "500", "ms", "MS", "Montserrat", "Montserrat"),
			new LanguageMapping("212", "504", "ar-MA", "MA", "Arabic (Morocco)", "Morocco"),
			new LanguageMapping("258", "508", "mz", "MZ", "Mozambique", "Mozambique"),
			new LanguageMapping("95", "104", "mm", "MM", "Myanmar", "Myanmar"),
			new LanguageMapping("264", "516", "na", "NA", "Nambia", "Nambia"),
			new LanguageMapping("674", "520", "nr", "NR", "Nauru", "Nauru"),
			new LanguageMapping("977", "524", "ne-NP", "NP", "Nepali (Nepal)", "Nepal"),
			new LanguageMapping("31", "528", "nl-NL", "NL", "Dutch (Netherlands)", "Netherlands"),
			new LanguageMapping("31", "528", "fy-NL", "NL", "Frisian (Netherlands)", "Netherlands"),
			new LanguageMapping("599", "530", "an", "AN", "Netherlands Antilles", "Netherlands Antilles"),
			new LanguageMapping("687", "540", "nc", "NC", "New Caledonia", "New Caledonia"),
			new LanguageMapping("64", "554", "en-NZ", "NZ", "English (New Zealand)", "New Zealand"),
			new LanguageMapping("64", "554", "mi-NZ", "NZ", "Maori (New Zealand)", "New Zealand"),
			new LanguageMapping("505", "558", "es-NI", "NI", "Spanish (Nicaragua)", "Nicaragua"),
			new LanguageMapping("227", "562", "ne", "NE", "Niger", "Niger"),
			new LanguageMapping("234", "566", "ha-Latn-NG", "NG", "Hausa (Latin) (Nigeria)", "Nigeria"),
			new LanguageMapping("234", "566", "ig-NG", "NG", "Igbo (Nigeria)", "Nigeria"),
			new LanguageMapping("234", "566", "yo-NG", "NG", "Yoruba (Nigeria)", "Nigeria"),
			new LanguageMapping("683", "570", "nu", "NU", "Niue", "Niue"),
			new LanguageMapping("672", "574", "nf", "NF", "Norfolk Island", "Norfolk Island"),
			new LanguageMapping("850", "408", "kp", "KP", "North Korea", "North Korea"),
			new LanguageMapping("1670", "580", "mp", "MP", "Northen Mariana Islands", "Northen Mariana Islands"),
			new LanguageMapping("47", "578", "nb-NO", "NO", "Norwegian, Bokmål (Norway)", "Norway"),
			new LanguageMapping("47", "578", "nn-NO", "NO", "Norwegian, Nynorsk (Norway)", "Norway"),
			new LanguageMapping("47", "578", "se-NO", "NO", "Sami (Northern) (Norway)", "Norway"),
			new LanguageMapping("47", "578", "smj-NO", "NO", "Sami (Lule) (Norway)", "Norway"),
			new LanguageMapping("47", "578", "sma-NO", "NO", "Sami (Southern) (Norway)", "Norway"),
			new LanguageMapping("968", "512", "ar-OM", "OM", "Arabic (Oman)", "Oman"),
			new LanguageMapping("680", "585", "pw", "PW", "Palau", "Palau"),
			new LanguageMapping("970", "275", "ps", "PS", "Palestinian Territories", "Palestinian Territories"),
			new LanguageMapping("507", "591", "es-PA", "PA", "Spanish (Panama)", "Panama"),
			new LanguageMapping("675", "598", "pg", "PG", "Papua New Guinea", "Papua New Guinea"),
			new LanguageMapping("595", "600", "es-PY", "PY", "Spanish (Paraguay)", "Paraguay"),
			new LanguageMapping("86", "156", "mn-Mong-CN", "CN", "Mongolian (Traditional Mongolian) (People's Republic of China)", "People's Republic of China"),
			new LanguageMapping("86", "156", "ii-CN", "CN", "Yi (People's Republic of China)", "People's Republic of China"),
			new LanguageMapping("86", "156", "zh-CN", "CN", "Chinese (People's Republic of China)", "People's Republic of China"),
			new LanguageMapping("86", "156", "ug-CN", "CN", "Uighur (People's Republic of China)", "People's Republic of China"),
			new LanguageMapping("86", "156", "bo-CN", "CN", "Tibetan (People's Republic of China)", "People's Republic of China"),
			new LanguageMapping("51", "604", "es-PE", "PE", "Spanish (Peru)", "Peru"),
			new LanguageMapping("51", "604", "quz-PE", "PE", "Quechua (Peru)", "Peru"),
			new LanguageMapping("48", "616", "pl-PL", "PL", "Polish (Poland)", "Poland"),
			new LanguageMapping("351", "620", "pt-PT", "PT", "Portuguese (Portugal)", "Portugal"),
			new LanguageMapping("377", "492", "fr-MC", "MC", "French (Principality of Monaco)", "Principality of Monaco"),
			new LanguageMapping("1787", "630", "es-PR", "PR", "Spanish (Puerto Rico)", "Puerto Rico"),
			new LanguageMapping("974", "634", "ar-QA", "QA", "Arabic (Qatar)", "Qatar"),
			new LanguageMapping("63", "608", "fil-PH", "PH", "Filipino (Philippines)", "Republic of the Philippines"),
			new LanguageMapping("63", "608", "en-PH", "PH", "English (Republic of the Philippines)", "Republic of the Philippines"),
			new LanguageMapping("40", "642", "ro-RO", "RO", "Romanian (Romania)", "Romania"),
			new LanguageMapping("262", "638", "re", "RE", "French (Réunion)", "Réunion"),
			new LanguageMapping("7", "643", "ru-RU", "RU", "Russian (Russia)", "Russia"),
			new LanguageMapping("7", "643", "ba-RU", "RU", "Bashkir (Russia)", "Russia"),
			new LanguageMapping("7", "643", "sah-RU", "RU", "Yakut (Russia)", "Russia"),
			new LanguageMapping("7", "643", "tt-RU", "RU", "Tatar (Russia)", "Russia"),
			new LanguageMapping("250", "646", "rw-RW", "RW", "Kinyarwanda (Rwanda)", "Rwanda"),
			new LanguageMapping("290", "654", "sh", "SH", "Saint Helena", "Saint Helena"),
			new LanguageMapping("1869", "659", "kn", "KN", "Saint Kitts and Nevis", "Saint Kitts and Nevis"),
			new LanguageMapping("1758", "662", "lc", "LC", "Saint Lucia", "Saint Lucia"),
			new LanguageMapping("508", "666", "pm", "PM", "Saint Peirre and Miquelon", "Saint Peirre and Miquelon"),
			new LanguageMapping("1784", "670", "vc", "VC", "Saint Vincent and The Grenadines", "Saint Vincent and The Grenadines"),
			new LanguageMapping("685", "882", "ws", "WS", "Samoa", "Samoa"),
			new LanguageMapping("378", "674", "sm", "SM", "San Marino", "San Marino"),
			new LanguageMapping("239", "678", "st", "ST", "Sao Tome and Principe", "Sao Tome and Principe"),
			new LanguageMapping("966", "682", "ar-SA", "SA", "Arabic (Saudi Arabia)", "Saudi Arabia"),
			new LanguageMapping("221", "686", "wo-SN", "SN", "Wolof (Senegal)", "Senegal"),
			new LanguageMapping("381", "891", "sr-Latn-CS", "CS", "Serbian (Latin, Serbia)", "Serbia"),
			new LanguageMapping("381", "891", "sr-Cyrl-CS", "CS", "Serbian (Cyrillic, Serbia)", "Serbia"),
			new LanguageMapping("248", "690", "sc", "SC", "Seychelles", "Seychelles"),
			new LanguageMapping("232", "694", "sl", "SL", "Sierra Leone", "Sierra Leone"),
			new LanguageMapping("65", "702", "en-SG", "SG", "English (Singapore)", "Singapore"),
			new LanguageMapping("65", "702", "zh-SG", "SG", "Chinese (Singapore)", "Singapore"),
			new LanguageMapping("421", "703", "sk-SK", "SK", "Slovak (Slovakia)", "Slovakia"),
			new LanguageMapping("386", "705", "sl-SI", "SI", "Slovenian (Slovenia)", "Slovenia"),
			new LanguageMapping("677", "90", "sb", "SB", "Solomon Islands", "Solomon Islands"),
			new LanguageMapping("252", "706", "so", "SO", "Somalia", "Somalia"),
			new LanguageMapping("27", "710", "af-ZA", "ZA", "Afrikaans (South Africa)", "South Africa"),
			new LanguageMapping("27", "710", "xh-ZA", "ZA", "isiXhosa (South Africa)", "South Africa"),
			new LanguageMapping("27", "710", "tn-ZA", "ZA", "Setswana (South Africa)", "South Africa"),
			new LanguageMapping("27", "710", "nso-ZA", "ZA", "Sesotho sa Leboa (South Africa)", "South Africa"),
			new LanguageMapping("27", "710", "zu-ZA", "ZA", "isiZulu (South Africa)", "South Africa"),
			new LanguageMapping("27", "710", "en-ZA", "ZA", "English (South Africa)", "South Africa"),
			new LanguageMapping("34", "724", "es-ES", "ES", "Spanish (Spain)", "Spain"),
			new LanguageMapping("34", "724", "gl-ES", "ES", "Galician (Galician)", "Spain"),
			new LanguageMapping("34", "724", "eu-ES", "ES", "Basque (Basque)", "Spain"),
			new LanguageMapping("34", "724", "ca-ES", "ES", "Catalan (Catalan)", "Spain"),
			new LanguageMapping("94", "144", "si-LK", "LK", "Sinhala (Sri Lanka)", "Sri Lanka"),
			new LanguageMapping("249", "736", "sd", "SD", "Sudan", "Sudan"),
			new LanguageMapping("597", "740", "sr", "SR", "Suriname", "Suriname"),
			new LanguageMapping("268", "748", "sz", "SZ", "Swaziland", "Swaziland"),
			new LanguageMapping("46", "752", "sv-SE", "SE", "Swedish (Sweden)", "Sweden"),
			new LanguageMapping("46", "752", "sma-SE", "SE", "Sami (Southern) (Sweden)", "Sweden"),
			new LanguageMapping("46", "752", "smj-SE", "SE", "Sami (Lule) (Sweden)", "Sweden"),
			new LanguageMapping("46", "752", "se-SE", "SE", "Sami (Northern) (Sweden)", "Sweden"),
			new LanguageMapping("41", "756", "de-CH", "CH", "German (Switzerland)", "Switzerland"),
			new LanguageMapping("41", "756", "fr-CH", "CH", "French (Switzerland)", "Switzerland"),
			new LanguageMapping("41", "756", "it-CH", "CH", "Italian (Switzerland)", "Switzerland"),
			new LanguageMapping("41", "756", "rm-CH", "CH", "Romansh (Switzerland)", "Switzerland"),
			new LanguageMapping("963", "760", "ar-SY", "SY", "Arabic (Syria)", "Syria"),
			new LanguageMapping("963", "760", "syr-SY", "SY", "Syriac (Syria)", "Syria"),
			new LanguageMapping("886", "158", "zh-TW", "TW", "Chinese (Taiwan)", "Taiwan"),
			new LanguageMapping("992", "762", "tg-Cyrl-TJ", "TJ", "Tajik (Cyrillic) (Tajikistan)", "Tajikistan"),
			new LanguageMapping("255", "834", "tz", "TZ", "Tanzania", "Tanzania"),
			new LanguageMapping("66", "764", "th-TH", "TH", "Thai (Thailand)", "Thailand"),
			new LanguageMapping("670", "626", "tl", "TL", "Timor-Leste", "Timor-Leste"),
			new LanguageMapping("228", "768", "tg", "TG", "Togo", "Togo"),
			new LanguageMapping("690", "772", "tk", "TK", "Tokelau", "Tokelau"),
			new LanguageMapping("676", "776", "to", "TO", "Tonga", "Tonga"),
			new LanguageMapping("1868", "780", "en-TT", "TT", "English (Trinidad and Tobago)", "Trinidad and Tobago"),
			new LanguageMapping("216", "788", "ar-TN", "TN", "Arabic (Tunisia)", "Tunisia"),
			new LanguageMapping("90", "792", "tr-TR", "TR", "Turkish (Turkey)", "Turkey"),
			new LanguageMapping("993", "795", "tk-TM", "TM", "Turkmen (Turkmenistan)", "Turkmenistan"),
			new LanguageMapping("1649", "796", "tc", "TC", "Turks and Caicos Islands", "Turks and Caicos Islands"),
			new LanguageMapping("688", "798", "tv", "TV", "Tuvalu", "Tuvalu"),
			new LanguageMapping("971", "784", "ar-AE", "AE", "Arabic (U.A.E.)", "U.A.E."),
			new LanguageMapping("256", "800", "ug", "UG", "Uganda", "Uganda"),
			new LanguageMapping("380", "804", "uk-UA", "UA", "Ukrainian (Ukraine)", "Ukraine"),
			new LanguageMapping("44", "826", "en-GB", "GB", "English (United Kingdom)", "United Kingdom"),
			new LanguageMapping("44", "826", "cy-GB", "GB", "Welsh (United Kingdom)", "United Kingdom"),
			new LanguageMapping("1", "840", "en-US", "US", "English (United States)", "United States"),
			new LanguageMapping("1", "840", "es-US", "US", "Spanish (United States)", "United States"),
			new LanguageMapping("598", "858", "es-UY", "UY", "Spanish (Uruguay)", "Uruguay"),
			new LanguageMapping("998", "860", "uz-Latn-UZ", "UZ", "Uzbek (Latin, Uzbekistan)", "Uzbekistan"),
			new LanguageMapping("998", "860", "uz-Cyrl-UZ", "UZ", "Uzbek (Cyrillic, Uzbekistan)", "Uzbekistan"),
			new LanguageMapping("678", "548", "vu", "VU", "Vanuatu", "Vanuatu"),
			new LanguageMapping("39", "336", "it-IT", "VA", "Vatican City", "Vatican City"),
			new LanguageMapping("58", "862", "es-VE", "VE", "Spanish (Venezuela)", "Venezuela"),
			new LanguageMapping("84", "704", "vi-VN", "VN", "Vietnamese (Vietnam)", "Vietnam"),
			new LanguageMapping("44", "92", "en-GB", "VG", "Virgin Islands, British", "Virgin Islands, British"),
			new LanguageMapping("1", "850", "en-US", "VI", "Virgin Islands, U.S.", "Virgin Islands, U.S."),
			new LanguageMapping("681", "876", "wf", "WF", "Wallis and Fortuna", "Wallis and Fortuna"),
			new LanguageMapping("967", "887", "ar-YE", "YE", "Arabic (Yemen)", "Yemen"),
			new LanguageMapping("260", "894", "zm", "ZM", "Zambia", "Zambia"),
			new LanguageMapping("263", "716", "en-ZW", "ZW", "English (Zimbabwe)", "Zimbabwe"),
		};
		#endregion
		#region Members
		/// <summary>
		/// The working row list that every Find method scans in order. The Languages setter and a
		/// successful LoadFromFile replace it as a whole; neither merges rows into it.
		/// </summary>
		private List<LanguageMapping> _languages;
		/// <summary>
		/// Cache behind Default. It stays null until Default is first read, then holds the shared
		/// instance; no shown code resets it.
		/// </summary>
		private static LanguageMappings _defaultInstance = null;
		#endregion
		#region Properties
		/// <summary>
		/// XmlArray makes the serializer write the rows as one wrapping element named after this
		/// property, with one child per row. That is the shape LoadFromFile reads back.
		/// </summary>
		[XmlArray]
		public List<LanguageMapping> Languages {
			get {
				// Returns the live list, not a copy. Adding, removing or reordering items through
				// it changes what every later lookup on this instance finds, and on the Default
				// instance that reaches all callers.
				return _languages;
			}
			set {
				// Keeps the given reference as it is, so later edits the caller makes to that list
				// show up in lookups here.
				_languages = value;
			}
		}
		#endregion
		#region Constructors
		/// <summary>
		/// XmlSerializer needs a public parameterless constructor to create the instance during
		/// LoadFromFile. An instance made this way starts empty, so every Find returns null until
		/// rows are added, assigned or loaded.
		/// </summary>
		public LanguageMappings() {
			_languages = new List<LanguageMapping>();
		}

		public LanguageMappings(bool loadDefaults) {
			// The List constructor copies the array's references into a new list, so adding or
			// removing rows here never changes DefaultMappings. The row objects themselves are the
			// same ones the table holds. With false the instance starts empty, like the
			// parameterless constructor.
			_languages = loadDefaults ? new List<LanguageMapping>(DefaultMappings) : new List<LanguageMapping>();
		}
		#endregion
		#region About Default Instance
		/// <summary>
		/// Standard built in language mappings
		/// </summary>
		public static LanguageMappings Default {
			get {
				// Builds the instance on first access and stores it in the static field; later
				// reads return that same object. Changes made through Languages or LoadFromFile on
				// it are therefore seen by every other caller of Default.
				return _defaultInstance ?? (_defaultInstance = new LanguageMappings(loadDefaults: true));
			}
		}
		#endregion
		#region Methods
		#region About Save
		/// <summary>
		/// Writes this instance as XML to fileName. Because append is false, an existing file is
		/// overwritten rather than extended.
		/// </summary>
		public void SaveToFile(string fileName) {
			// Encoding.UTF8 makes the writer put a byte order mark at the start of the file, and
			// the reader in LoadFromFile detects that mark.
			using (var fileWriter = new StreamWriter(fileName, append: false, encoding: Encoding.UTF8, bufferSize: 8192)) {
				// Using GetType() rather than a fixed type means a derived instance is written
				// under its own root type. Only LoadFromFile called on an instance of that same
				// type then reads it back.
				var serializer = new XmlSerializer(GetType());
				// A namespace set holding only the empty qualified name stops the serializer from
				// adding its default xsi and xsd namespace declarations to the root element.
				var foo = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
				serializer.Serialize(fileWriter, this, foo);
				fileWriter.Flush();
			}
		}
		#endregion
		#region About Load
		/// <summary>
		/// Replaces the row list with the one read from fileName and returns true. It returns
		/// false, leaving the current rows untouched, when the file does not exist or its root does
		/// not deserialize to LanguageMappings. XML the serializer cannot read makes Deserialize
		/// throw instead of returning false.
		/// </summary>
		public bool LoadFromFile(string fileName) {
			if (File.Exists(fileName)) {
				// detectEncodingFromByteOrderMarks lets a UTF-8 mark, such as the one SaveToFile
				// writes, or a UTF-16 mark choose the decoding. Without any mark the reader
				// decodes as UTF-8.
				using (var fileReader = new StreamReader(fileName, detectEncodingFromByteOrderMarks: true)) {
					var serializer = new XmlSerializer(GetType());
					// The as cast yields null instead of throwing when the deserialized object is
					// not a LanguageMappings, and that null leads to the false return.
					var instance = serializer.Deserialize(fileReader) as LanguageMappings;
					if (instance != null) {
						// Only the loaded list is taken over; the rest of the loaded instance is
						// discarded. A file holding no rows leaves an empty list, so afterwards
						// every Find returns null even though this call returned true.
						_languages = instance._languages;
						return true;
					}
				}
			}
			// Reached when the file is missing or the deserialized root is not a LanguageMappings.
			return false;
		}
		#endregion
		#region About Find...
		/// <summary>
		/// Finds a row whose IsoCultureName equals languageIsoName, ignoring case, in two passes.
		/// The first pass also requires the input to end with that row's IsoRegionName; the second
		/// pass accepts any culture match.
		/// </summary>
		public LanguageMapping FindByLanguageIsoCode(string languageIsoName) {
			LanguageMapping result = null;
			// Null, empty or whitespace input returns null without scanning. This also keeps the
			// EndsWith call below from ever running on a null input.
			if (!string.IsNullOrWhiteSpace(languageIsoName)) {
				// The culture and the input are equal ignoring case, so the suffix test amounts to
				// asking whether the row's own culture ends with its own region. Example: a row
				// with culture "en-GB" and region "GI" comes before one with "en-GB" and "GB". For
				// input "EN-gb" the first row fails the suffix test and the second passes, so the
				// second row wins although it comes later.
				result = _languages.Find(new Predicate<LanguageMapping>(target 
					=> string.Equals(target.IsoCultureName, languageIsoName, StringComparison.OrdinalIgnoreCase) && languageIsoName.EndsWith(target.IsoRegionName, StringComparison.OrdinalIgnoreCase)));
				// Used only when no row with this culture passes the suffix test. It then returns
				// the first row with that culture in list order, whatever its region.
				if (result == null) {
					result = _languages.Find(new Predicate<LanguageMapping>(target => string.Equals(target.IsoCultureName, languageIsoName, StringComparison.OrdinalIgnoreCase)));
				}
			}
			// Null for blank input or when no row has the culture.
			return result;
		}

		/// <summary>
		/// A single pass that returns the first row in list order whose IsoRegionName equals
		/// countryIsoName, ignoring case. Rows sharing a region get no preference, so the earliest
		/// such row's culture and codes come back. There is no blank check: string.Equals treats
		/// two nulls as equal, so a null argument matches only a row whose IsoRegionName is null.
		/// </summary>
		public LanguageMapping FindByCountryIsoCode(string countryIsoName) {
			LanguageMapping result = _languages.Find(new Predicate<LanguageMapping>(target => string.Equals(target.IsoRegionName, countryIsoName, StringComparison.OrdinalIgnoreCase)));
			return result;
		}

		/// <summary>
		/// Accepts any object and compares its ToString() text, so the int 7 and the string "7"
		/// find the same row. Null input, or text that is empty or whitespace, returns null.
		/// </summary>
		public LanguageMapping FindByLanguageCode(object languageCode) {
			LanguageMapping result = null;
			var languageCodeString = (languageCode == null) ? null : languageCode.ToString();
			if (!string.IsNullOrWhiteSpace(languageCodeString)) {
				// The suffix test looks only at the row itself: among rows sharing the code, it
				// prefers one whose culture ends with its own region. Example: a row with culture
				// "en-GB" and region "GI" comes before one with "en-GB" and "GB", and both hold
				// the searched code. The first row fails the test and the second is returned.
				result = _languages.Find(new Predicate<LanguageMapping>(target => string.Equals(target.LanguageCode, languageCodeString, StringComparison.OrdinalIgnoreCase) && target.IsoCultureName.EndsWith(target.IsoRegionName, StringComparison.OrdinalIgnoreCase)));
				if (result == null) {
					// Used when no row with this code passes the suffix test. It returns the first
					// row with the code in list order, regardless of its culture and region.
					result = _languages.Find(new Predicate<LanguageMapping>(target => string.Equals(target.LanguageCode, languageCodeString, StringComparison.OrdinalIgnoreCase)));
				}
			}
			// Null for blank input or when no row carries the code.
			return result;
		}

		/// <summary>
		/// Applies the same ToString conversion and blank check as FindByLanguageCode, then makes a
		/// single pass over CountryCode with no preferring first pass. When several rows share a
		/// country code, the earliest in list order is returned.
		/// </summary>
		public LanguageMapping FindByCountryCode(object countryCode) {
			var countryCodeString = (countryCode == null) ? null : countryCode.ToString();
			if (!string.IsNullOrWhiteSpace(countryCodeString)) {
				var result = _languages.Find(new Predicate<LanguageMapping>(target => string.Equals(target.CountryCode, countryCodeString, StringComparison.OrdinalIgnoreCase)));
				return result;
			}
			return null;
		}
		#endregion
		#region About Get...
		/// <summary>
		/// Returns null when FindByLanguageIsoCode finds nothing, blank input included. Otherwise
		/// it returns the LanguageCode of the row picked by that method's two-pass rule.
		/// </summary>
		public string GetLanguageCodeByLanguageIso(string languageIsoCode) {
			var result = FindByLanguageIsoCode(languageIsoCode);
			if (result == null) {
				return null;
			}
			return result.LanguageCode;
		}

		/// <summary>
		/// Returns null when no row has the region. When several rows share the region, the first
		/// row's CountryCode is returned. A null argument yields a value only if some row has a
		/// null IsoRegionName.
		/// </summary>
		public string GetCountryCodeByCountryIso(string countryIsoCode) {
			var result = FindByCountryIsoCode(countryIsoCode);
			if (result == null) {
				return null;
			}
			return result.CountryCode;
		}

		/// <summary>
		/// Turns a code, given as any object, back into a culture name. The culture comes from the
		/// row FindByLanguageCode prefers, so among rows sharing the code, one whose culture ends
		/// with its region beats an earlier one that does not.
		/// </summary>
		public string GetLanguageIsoByLanguageCode(object languageCode) {
			var result = FindByLanguageCode(languageCode);
			if (result == null) {
				return null;
			}
			return result.IsoCultureName;
		}

		/// <summary>
		/// Returns the IsoRegionName of the first row carrying the country code, or null. Rows with
		/// different regions can share a country code, so a round trip may not return where it
		/// started. Example: rows with regions "AA" then "BB" both hold code "5".
		/// GetCountryCodeByCountryIso("BB") gives "5", and passing "5" here gives back "AA".
		/// </summary>
		public string GetCountryIsoByCountryCode(object countryCode) {
			var result = FindByCountryCode(countryCode);
			if (result == null) {
				return null;
			}
			return result.IsoRegionName;
		}
		#endregion
		#endregion
	}
}
