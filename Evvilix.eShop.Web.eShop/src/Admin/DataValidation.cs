/*
 * Holds static checks and helpers for admin form input: regular-expression tests for e-mail and
 * phone text, character checks, parsing probes for Int32 and double, null defaults and an HTML
 * escaper. Null handling differs per method: IsEmail, IsPhoneGeneric and IsEnabled return false,
 * IsHtmlSafe returns true, IsName throws, and the Convert-based probes accept null.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Evvilix.eShop.Web.Admin
{
	public class DataValidation
	{

		private static string match_Email = @"^[A-Za-z0-9]([a-zA-Z0-9]*([_\.\-][a-zA-Z0-9]+)*)@([A-Za-z0-9]+)(([\.\-][a-zA-Z0-9]+)*)\.([A-Za-z]{2,})$";
		private static string match_HtmlSafe = "<|>";
		/// <summary>
		/// Allows only an optional leading '+' followed by digits, spaces, parentheses and hyphens;
		/// the empty string matches, so IsPhoneGeneric("") is true.
		/// </summary>
		private static string match_PhoneGeneric = @"^[\+]?([0-9 ()\-]*)$";


		/// <summary>
		/// Checks if text is an email address.
		/// </summary>
		/// <param name="text"></param>
		/// <returns>Boolean</returns>
		public static bool IsEmail (string text)
		{
			if (text == null)
				return false;

			if (!Regex.IsMatch(text, match_Email, RegexOptions.IgnoreCase))
				return false;
			else
				return true;
		}


		/// <summary>
		/// Checks if text is a phonenumber also containing ( ) and -.
		/// </summary>
		/// <param name="text"></param>
		/// <returns>Boolean</returns>
		public static bool IsPhoneGeneric(string text) {
			if (text == null)
				return false;

			if (!Regex.IsMatch(text, match_PhoneGeneric, RegexOptions.IgnoreCase))
				return false;
			else
				return true;
		}




		/// <summary>
		/// Returns if a string is safe or not.
		/// </summary>
		/// <param name="text"></param>
		/// <returns>Boolean</returns>
		public static bool IsHtmlSafe (string text)
		{
			if (text == null)
				return true;

			if (!Regex.IsMatch(text, match_HtmlSafe, RegexOptions.IgnoreCase))
				return true;
			else
				return false;
		}


		/// <summary>
		/// Returns false if a string contains a |, a ¤ or a ;.
		/// </summary>
		/// <param name="text"></param>
		/// <returns>Boolean</returns>
		public static bool IsName (string text) {
			// A null text throws NullReferenceException at the first IndexOf.
			if (text.IndexOf("|") > -1 || text.IndexOf("¤") > -1 || text.IndexOf(";") > -1 ) {
				return false;
			} else {
				return true;
			}
		}


		/// <summary>
		/// Returns if a string means enabled or not.
		/// </summary>
		/// <param name="text"></param>
		/// <returns>Boolean</returns>
		public static bool IsEnabled (string text)
		{
			if (text == null)
				return false;

			// Matching ignores case: 'TRUE', 'On' and '1' give true, while 'yes' or ' true' with a
			// leading space give false.
			switch (text.ToLower())
			{
				case "true":
				case "on":
				case "1":

					return true;
				default:

					return false;
			}
		}


		/// <summary>
		/// Returns empty if null otherwise the text.
		/// </summary>
		/// <param name="text"></param>
		/// <returns>String</returns>
		public static string IsNull (string text)
		{
			return IsNull(text, string.Empty);
		}


		/// <summary>
		/// Returns default text if null otherwise the text.
		/// </summary>
		/// <param name="text">String</param>
		/// <param name="defaulttext"></param>
		/// <returns>String</returns>
		public static string IsNull (string text, string defaulttext) {
			if (text == null) {
				return defaulttext;
			} else {
				return text;
			}
		}


		/// <summary>
		/// Returns if text contain int32.
		/// </summary>
		/// <param name="text"></param>
		/// <returns>Boolean</returns>
		public static bool IsInt32(string text)
		{
			try
			{
				// Convert.ToInt32 returns 0 for a null string, so IsInt32(null) is true; text
				// outside the Int32 range throws OverflowException and gives false.
				Convert.ToInt32(text);
			}
			catch
			{
				return false;
			}

			return true;

		}


		/// <summary>
		/// Returns if text contains double.
		/// </summary>
		/// <param name="text"></param>
		/// <returns>Boolean</returns>
		public static bool IsDouble(string text)
		{
			try
			{
				Convert.ToDouble(text);
			}
			catch
			{
				return false;
			}

			return true;
		}


		/// <summary>
		/// Matches an '&amp;' that does not start an entity such as '&amp;amp;' or '&amp;#39;', so
		/// existing entities, including the '&amp;lt;' that HtmlEscape adds just before, are not
		/// escaped twice.
		/// </summary>
		private static readonly Regex _regAND = new Regex("&(?!\\w{2,6};|#\\w{2,6};)", RegexOptions.Compiled);

		// Matches HTML comment blocks, script blocks and tags with a name and
		// optional attributes. Text between these matches has its '<', '>' and
		// bare '&' characters escaped; the matches themselves are kept as they are.
		private static readonly Regex _regFinder = new Regex(@"<!--[\s\S]*?-->|<[\s]*script[\s\S]+?<[\s]*/[\s]*script[\s]*>|<[^><&]+((\s+\w+(\s*=\s*(?:"".*?""|'.*?'|[^'"">\s]+))?)+\s*|\s*)/?>", RegexOptions.IgnoreCase | RegexOptions.Compiled);

		public static string HtmlEscape(string text)
		{
			StringBuilder sb = new StringBuilder();

			if (!string.IsNullOrEmpty(text))
			{
				int beginIdx = 0;
				string substring;
				for (Match mat = _regFinder.Match(text);
						mat.Success;
						mat = mat.NextMatch())
				{
					// Text between markup matches is escaped and the match itself is copied
					// unchanged; 'a<b <i>x</i> & y' becomes 'a&lt;b <i>x</i> &amp; y' because '<b
					// ' is never closed and so is not matched as a tag.
					substring	= text.Substring(beginIdx, mat.Index - beginIdx);

					if (substring.Length > 0)
					{
						substring = substring.Replace("<", @"&lt;");
						substring = _regAND.Replace(substring, @"&amp;");
						substring = substring.Replace(">", @"&gt;");
						sb.Append(substring);
					}
					sb.Append(mat.Value);
					beginIdx = mat.Index + mat.Length;
				}
				// The remainder after the last match, or the whole text when nothing matched, gets
				// the same escaping.
				substring = text.Substring(beginIdx);
				if (substring.Length > 0)
				{
					substring = substring.Replace("<", @"&lt;");
					substring = _regAND.Replace(substring, @"&amp;");
					substring	= substring.Replace(">", @"&gt;");
					sb.Append(substring);
				}
			}

			return sb.ToString();
		}

	}
}
