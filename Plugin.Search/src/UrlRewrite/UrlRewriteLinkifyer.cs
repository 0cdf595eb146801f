using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;

namespace Plugin.UrlRewrite
{
  public static class UrlRewriteLinkifyer 
  {
    /// <summary>
    /// Keeps ASCII letters, digits, hyphens and the listed Nordic letters; anything else is
    /// dropped.
    /// </summary>
    private static readonly Regex NotAlphaNu = new Regex("[^a-zA-Z0-9æøåÆØÅäöÄÖ\\-]+", RegexOptions.Compiled);

    private static readonly Dictionary<string, string> Replacements = new Dictionary<string, string>
                                                     {
                                                       {"/", " "},
                                                       {"&", " "}
                                                     };

    /// <summary>
    /// Null or empty input gives "". Example: "Shoes &amp;amp; Boots" becomes "shoes-boots". The
    /// result may still start or end with a hyphen.
    /// </summary>
    public static string CanonicalizeString(string url)
    {
      if (string.IsNullOrEmpty(url)) return string.Empty;

      var slug = ReplaceSpecialChars(url);

      // turn each run of whitespace into a single hyphen
      slug = Regex.Replace(slug, @"\s+", "-");
      // Runs after hyphenation, so dropped punctuation between words can leave "--", which the
      // next step collapses.
      slug = NotAlphaNu.Replace(slug, string.Empty); //remove everything that aint alpha nummeric        

      // ensure double hyphens be turned into single hyphen 
      slug = Regex.Replace(slug, "[-]+", "-");
      return slug;
    }

    private static string ReplaceSpecialChars(string value)
    {
      // Decoding first turns "&amp;" into "&", which is then replaced by a space instead of
      // leaving "amp" in the slug.
      value = HttpUtility.HtmlDecode(value);
      value = value.ToLower();
      value = Replacements.Aggregate(value, (current, replacement) => current.Replace(replacement.Key, replacement.Value));

      while(value.Contains("--"))
      {
        value = value.Replace("--", "-");
      }

      return value;
    }

  }
}
