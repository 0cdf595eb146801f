using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;

namespace Evvilix.eShop.Web.Base
{
	/// <summary>
	/// Helpers of the eShop web: files from the Fusion file areas, culture of a request, memo texts,
	/// posted field names and validation of posted values.
	/// </summary>
	public static class Utility
	{
		private static readonly Regex EmailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s\.]+$", RegexOptions.Compiled);
		private static readonly Regex MemoSectionRegex = new Regex(@"^\s*\[([A-Za-z]{2,3}(?:-[A-Za-z0-9]+)*)\]\s*$", RegexOptions.Compiled | RegexOptions.Multiline);

		/// <summary>
		/// Gets a file of a Fusion file area as a local file, fetched once into the persistent cache.
		/// </summary>
		/// <param name="fileArea">Name of the file area, e.g. "Templates" or "Images".</param>
		/// <param name="name">Name of the file in the file area.</param>
		/// <returns>Full path of the local copy, or null when the file area has no such file.</returns>
		public static string GetFileFromFusion(string fileArea, string name)
		{
			return GetFileFromFusion(fileArea, name, out _);
		}

		/// <summary>
		/// Gets a file of a Fusion file area as a local file, fetched once into the persistent cache.
		/// </summary>
		/// <param name="fileArea">Name of the file area, e.g. "Templates" or "Images".</param>
		/// <param name="name">Name of the file in the file area.</param>
		/// <param name="fileName">The file's own name (with extension).</param>
		/// <returns>Full path of the local copy, or null when the file area has no such file.</returns>
		public static string GetFileFromFusion(string fileArea, string name, out string fileName)
		{
			fileName = null;
			if (string.IsNullOrEmpty(fileArea) || string.IsNullOrEmpty(name))
				return null;

			var cache = Domain.PersistentCache;
			var key = "fusion|" + fileArea.ToLowerInvariant() + "|" + name.ToLowerInvariant();
			var location = cache.GetLocation(key, out fileName, true);
			if (location != null)
				return location;

			var body = new MessageBody();
			body["repository"] = Domain.Configuration.GeneralConfiguration.Repository;
			body["filearea"] = fileArea;
			body["files"] = name;

			var response = Domain.eShopClient.SendRequestMessage(body, "Fusion.Files", "GetFiles", 10000);
			if (response == null || response.Head.ErrorCode != 0)
			{
				Logging.Log(LogContent.Error, "Unable to get file '" + name + "' from file area '" + fileArea + "'.", response?.Head.ErrorMessage);
				return null;
			}

			if (response.Attachments == null || response.Attachments.AttachmentCount == 0)
				return null;

			var attachment = response.Attachments[0];
			fileName = attachment.Name;
			switch (attachment.Content)
			{
				case string path:
					return cache.Add(key, path, fileName, cache.NoAbsoluteExpiration, cache.NoSlideExpiration);
				case byte[] bytes:
					return cache.Add(key, bytes, fileName, cache.NoAbsoluteExpiration, cache.NoSlideExpiration);
				case Stream stream:
					return cache.Add(key, stream, fileName, cache.NoAbsoluteExpiration, cache.NoSlideExpiration);
			}
			return null;
		}

		/// <summary>
		/// Gets a file as a local file.
		/// </summary>
		/// <param name="serverType">Config: a path in the web application; File: a path of the file system; Http: a URL, fetched
		/// once into the persistent cache.</param>
		/// <param name="path">Path or URL of the file.</param>
		/// <returns>Full path of the local file, or null when there is no such file.</returns>
		public static string GetFile(FileServerType serverType, string path)
		{
			if (string.IsNullOrEmpty(path))
				return null;

			switch (serverType)
			{
				case FileServerType.File:
					return File.Exists(path) ? path : null;

				case FileServerType.Http:
				{
					var cache = Domain.PersistentCache;
					var key = "http|" + path;
					var location = cache.GetLocation(key, out _, true);
					if (location != null)
						return location;
					try
					{
						using (var client = new WebClient())
						{
							var data = client.DownloadData(path);
							return cache.Add(key, data, Path.GetFileName(new Uri(path).LocalPath), cache.NoAbsoluteExpiration, cache.NoSlideExpiration);
						}
					}
					catch (Exception ex)
					{
						Logging.Log(LogContent.Error, "Unable to get file: " + path, ex);
						return null;
					}
				}

				default:
				{
					var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path.TrimStart('/', '\\', '~'));
					return File.Exists(file) ? file : null;
				}
			}
		}

		/// <summary>
		/// Encodes a string for use inside a JavaScript string literal.
		/// </summary>
		public static string JsEncode(string value)
		{
			return HttpUtility.JavaScriptStringEncode(value);
		}

		/// <summary>
		/// Splits a sort order such as "Name desc, Price" into field and direction ("asc" when none is given).
		/// </summary>
		public static IEnumerable<KeyValuePair<string, string>> ParseSortOrder(string sortOrder)
		{
			if (string.IsNullOrEmpty(sortOrder))
				yield break;

			foreach (var part in sortOrder.Split(','))
			{
				var words = part.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				if (words.Length == 0)
					continue;
				yield return new KeyValuePair<string, string>(words[0], words.Length > 1 ? words[1].ToLowerInvariant() : "asc");
			}
		}

		/// <summary>
		/// Gets the culture of a request: the last culture chosen (cookie "Evvilix.eShop.LastCulture"), else the
		/// culture of the country of the host's top level domain, else the site's default culture.
		/// </summary>
		public static string GetCultureFromCookieOrHost(HttpRequest request)
		{
			return GetCultureFromCookieOrHost(new HttpRequestWrapper(request));
		}

		/// <summary>
		/// Gets the culture of a request: the last culture chosen (cookie "Evvilix.eShop.LastCulture"), else the
		/// culture of the country of the host's top level domain, else the site's default culture.
		/// </summary>
		public static string GetCultureFromCookieOrHost(HttpRequestBase request)
		{
			var cookie = request.Cookies["Evvilix.eShop.LastCulture"];
			if (cookie != null && Domain.IsSupportedCulture(cookie.Value))
				return cookie.Value;

			var host = request.Url?.Host;
			if (!string.IsNullOrEmpty(host))
			{
				var topLevelDomain = host.Substring(host.LastIndexOf('.') + 1);
				var mapping = Domain.LanguageMappings.FindByCountryIsoCode(topLevelDomain);
				if (mapping != null && Domain.IsSupportedCulture(mapping.IsoCultureName))
					return mapping.IsoCultureName;
			}

			return Domain.Site?.DefaultCulture;
		}

		/// <summary>
		/// Gets the part of a memo text for a culture. A memo holds one section per culture, each begun by a line
		/// "[culture]" (e.g. "[nb-NO]" or "[en]"); text before the first section is for all cultures.
		/// A memo without sections is returned as it is.
		/// </summary>
		public static string GetMemoText(this string memo, string culture)
		{
			if (string.IsNullOrEmpty(memo))
				return memo;

			var matches = MemoSectionRegex.Matches(memo);
			if (matches.Count == 0)
				return memo;

			var sections = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			for (int i = 0; i < matches.Count; i++)
			{
				int start = matches[i].Index + matches[i].Length;
				int end = i + 1 < matches.Count ? matches[i + 1].Index : memo.Length;
				sections[matches[i].Groups[1].Value] = memo.Substring(start, end - start).Trim('\r', '\n');
			}

			if (!string.IsNullOrEmpty(culture))
			{
				if (sections.TryGetValue(culture, out var text))
					return text;
				var language = culture.Split('-')[0];
				if (sections.TryGetValue(language, out text))
					return text;
			}

			return memo.Substring(0, matches[0].Index).Trim('\r', '\n');
		}

		/// <summary>
		/// Gets the name of a posted array field: "amount[3]" gives "amount".
		/// </summary>
		public static string GetNameOfArrayField(string field)
		{
			if (field == null)
				return null;
			int index = field.IndexOf('[');
			return index >= 0 ? field.Substring(0, index) : field;
		}

		/// <summary>
		/// Gets the specifier of a posted array field: "amount[3]" gives "3"; a field without one gives null.
		/// </summary>
		public static string GetSpecifierOfArrayField(string field)
		{
			if (field == null)
				return null;
			int start = field.IndexOf('[');
			int end = field.IndexOf(']', start + 1);
			return start >= 0 && end > start ? field.Substring(start + 1, end - start - 1) : null;
		}

		/// <summary>
		/// Tells if a string has the form of an e-mail address.
		/// </summary>
		public static bool IsEmailSyntaxValid(string email)
		{
			return !string.IsNullOrEmpty(email) && EmailRegex.IsMatch(email.Trim());
		}

		/// <summary>
		/// Tells if a string may be a password (or login id): not empty, without white space or control characters.
		/// </summary>
		public static bool IsPasswordValid(string password)
		{
			if (string.IsNullOrEmpty(password))
				return false;
			foreach (char c in password)
			{
				if (char.IsWhiteSpace(c) || char.IsControl(c))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Checks a posted value against the web attribute that describes its field, and converts it to the
		/// attribute's format (number, money or date in the current culture).
		/// </summary>
		/// <param name="attribute">The web attribute of the field.</param>
		/// <param name="value">The posted value.</param>
		/// <param name="objValue">The converted value; the posted value when it is not converted.</param>
		/// <returns>NoError, DataFieldValueMissing for a missing mandatory value, InvalidValue otherwise.</returns>
		public static ErrorCodes ValidateFieldValue(WebAttribute attribute, string value, out object objValue)
		{
			objValue = value;
			if (attribute == null)
				return ErrorCodes.NoError;

			if (string.IsNullOrWhiteSpace(value))
				return attribute.Mandatory ? ErrorCodes.DataFieldValueMissing : ErrorCodes.NoError;

			if ((attribute.MinInputLength > 0 && value.Length < attribute.MinInputLength) ||
				(attribute.MaxInputLength > 0 && value.Length > attribute.MaxInputLength))
				return ErrorCodes.InvalidValue;

			var culture = Domain.MainClass?.Library?.CultureInfo ?? CultureInfo.CurrentCulture;
			switch (attribute.FormatType)
			{
				case FormatType.Number:
				case FormatType.Money:
				case FormatType.EmptyForZero:
					if (!double.TryParse(value, NumberStyles.Number, culture, out var number))
						return ErrorCodes.InvalidValue;
					objValue = number;
					break;
				case FormatType.DefaultDate:
				case FormatType.FullDate:
					if (!DateTime.TryParse(value, culture, DateTimeStyles.None, out var date) &&
						!DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
						return ErrorCodes.InvalidValue;
					objValue = date;
					break;
			}
			return ErrorCodes.NoError;
		}
	}
}
