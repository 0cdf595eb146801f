/*
 * Splits an inline CSS style string into its property names and values.
 */
using System.Collections.Generic; using System.Text.RegularExpressions; using System; 
namespace Plugin.ProductInfoEditor{
    /// <summary>
    /// Names are lowercased as keys and values kept as written, e.g. "Width: 100px" gives "width" →
    /// "100px"; a repeated property makes Add throw.
    /// </summary>
    internal static class StyleParser{internal static Regex _parser=new Regex("([a-z\\-]+):\\s?([^;]+)(;?)",RegexOptions.Compiled|RegexOptions.IgnoreCase);public static Dictionary<string,string>ParseStyle(string style){var rtn=new Dictionary<string,string>();if(!string.IsNullOrEmpty(style)){
// input format: style="width: 100px; height: 100px; float: none; background: inherit; display: inline-block;"
for(Match match=_parser.Match(style);match.Success;match=match.NextMatch()){rtn.Add(match.Groups[1].Value.ToLowerInvariant(),match.Groups[2].Value);}}return rtn;}}}
