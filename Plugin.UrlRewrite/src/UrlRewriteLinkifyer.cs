using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Text.RegularExpressions;

namespace Plugin.UrlRewrite
{
    public static class UrlRewriteLinkifyer
    {
        /// <summary>
        /// Besides ASCII letters, digits and '-', only the listed Nordic and German letters
        /// survive. All other characters, including other accented letters, are dropped.
        /// </summary>
        private static readonly Regex NotAlphaNu = new Regex("[^a-zA-Z0-9æøåÆØÅäöÄÖ\\-]+", RegexOptions.Compiled);

        private static readonly Dictionary<string, string> Replacements = new Dictionary<string, string>
        {
            { "/", " " },
            { "&", " " }
        };

        /// <summary>
        /// Example: "Tools &amp;amp; Hardware/Misc" decodes to "tools &amp; hardware/misc" and ends
        /// as "tools-hardware-misc". The result can be empty when every character is filtered out.
        /// </summary>
        public static string CanonicalizeString(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return string.Empty;
            }
            
            // decode html entities, convert to lower case and replace separators with spaces
            string result = ReplaceSpecialChars(url);
            // strip spaces and replace with -, filter other non-alpha-nu characters and compress multiple into one
            result = Regex.Replace(result, @"\s+", "-");
            // Filtering runs after whitespace becomes '-', so dropped characters can leave runs of
            // dashes. The next line collapses them.
            result = NotAlphaNu.Replace(result, string.Empty);
            result = Regex.Replace(result, "[-]+", "-");

            return result;
        }

        private static string ReplaceSpecialChars(string value)
        {
            // Decoding comes first, so "&amp;" becomes '&' and is then replaced by a space below.
            value = HttpUtility.HtmlDecode(value);
            // Uses the current culture's lower-casing.
            value = value.ToLower();

            // Replace known special characters with their replacements
            string replacedValue = Replacements.Aggregate(value, (current, replacement) => current.Replace(replacement.Key, replacement.Value));

            // Remove double dashes
            while (replacedValue.Contains("--"))
            {
                replacedValue = replacedValue.Replace("--", "-");
            }

            return replacedValue;
        }
    }
}
