/*
 * Turns any text into a URL slug. The text is HTML-decoded, lowercased and has a few Nordic
 * letters spelled out, and "/" and "&" become spaces. Whitespace runs then become hyphens, and
 * anything outside a-z, 0-9 and hyphen is dropped.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;

namespace Evvilix.eShop.Web.Base
{
    public static class Linkifyer
    {
        private static readonly Regex NotAlphaNu = new Regex("[^a-z0-9\\-]+", RegexOptions.Compiled);
        private static readonly Dictionary<string, string> Replacements = new Dictionary<string, string>()
        {
            {"å", "aa"},
            {"æ", "ae"},
            {"ø", "oe"},
            {"ö", "o"},
            {"ä", "a"},
            {"/", " "},
            {"&", " "}
        };

        /// <summary>
        /// Example: "Blå &amp; Grøn" becomes "blaa   groen" after replacement, then "blaa-groen".
        /// </summary>
        public static string CanonicalizeString(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return string.Empty;
            }
            string output = ReplaceSpecialChars(url);
            output = Regex.Replace(output, @"\s+", "-");
            // This is safe only after lowercasing, since the class lists lowercase letters.
            // Removal can leave hyphens next to each other, e.g. "a é b" → "a-é-b" → "a--b", so
            // the last step collapses them to "a-b".
            output = NotAlphaNu.Replace(output, string.Empty);
            return Regex.Replace(output, "[-]+", "-");
        }
        private static string ReplaceSpecialChars(string value)
        {
            // HTML entities are decoded first so that "&amp;" is caught by the "&" replacement.
            value = System.Web.HttpUtility.HtmlDecode(value);
            value = value.ToLower();
            value = Replacements.Aggregate(value, (current, replacement) =>
                                                  current.Replace(replacement.Key, replacement.Value));
            while (value.Contains("--"))
                value = value.Replace("--", "-");
            return value;
        }
    }
}
