// Stand-in for Galbemex.Business.Core.RegEx.Posix.TextTokenizer, the ERP vendor's regular
// expression helper, which can't be had here. Match runs the pattern with .NET's Regex (an
// invalid pattern throws ArgumentException, as Regex does).
using System.Text.RegularExpressions;

namespace Galbemex.Business.Core.RegEx.Posix
{
    public class TextTokenizer
    {
        /// <summary>
        /// The text of the last group that matched in the first match (the whole match when the
        /// pattern has no groups), or null when the pattern does not match.
        /// </summary>
        public string Match(string input, string pattern, RegexOptions options)
        {
            Match match = Regex.Match(input ?? string.Empty, pattern, options);
            if (!match.Success)
                return null;
            for (int i = match.Groups.Count - 1; i > 0; i--)
            {
                if (match.Groups[i].Success)
                    return match.Groups[i].Value;
            }
            return match.Value;
        }
    }
}
