/*
 * Builds shop URLs for products, product groups and other link types, either from an attribute
 * dictionary or from a Link. GetUri splits the dictionary into path keys and extra query
 * parameters, picks a type, and hands off to RenderProduct, RenderGroup or Link.BuildUrl. The
 * render methods start from a main.aspx query URL. When the URL_SETTINGS module is enabled and a
 * name is given, they switch to a prefix/number/name path, and AppendAdditionalAttributes then
 * adds the extra parameters.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Evvilix.Sys.Lib.Convert;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base.Extensions;

namespace Evvilix.eShop.Web.Base.Plugins.Providers.Implementations
{
	/// <summary>
	/// The default URL provider delivered with Evvilix
	/// </summary>
	public class DefaultUrlProvider : IUrlProvider
	{
        /// <summary>
        /// Keys used to build the path; they are compared case-sensitively, so a key such as Type
        /// is passed on as a query parameter.
        /// </summary>
        private static readonly string[] PropertiesToSkip = { "type", "number", "name", "gid" };

		public string GetUri(IDictionary hAttributes)
		{
			var type = hAttributes.Get<string>("type") ?? "product";
			var url = hAttributes.Get<string>("url");

			var attributesCollection = new NameValueCollection();
			
			foreach (DictionaryEntry kv in hAttributes)
			{
				string key = kv.Key.ToString();

				string val = $"{kv.Value}";

                // Every other key with a non-empty value becomes a query parameter, including url.
                if (!PropertiesToSkip.Contains(key))
                {
					if (!string.IsNullOrEmpty(val?.ToString()))
					{
						attributesCollection.Add(key, val);
					}
				}
			}

			var name = hAttributes.Get<string>("name");
			var number = hAttributes.Get<string>("number");
			var gid = hAttributes.Get<int>("gid");
			// A positive gid with no number overrides any given type, so type product with gid 5
			// renders group 5.
			if (string.IsNullOrEmpty(number) && gid > 0)
			{
				type = "group";
			}

			if (type.Equals("product", System.StringComparison.OrdinalIgnoreCase))
			{
				// A product needs both a name and a number; otherwise no URL is produced.
				if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(number))
				{
					return null;
				}
				return RenderProduct(number, name, attributesCollection);
			}
			if (type.Equals("group", System.StringComparison.OrdinalIgnoreCase))
			{
				// For groups, number can stand in for gid, e.g. number 12 with no gid renders
				// group 12.
				if (gid == 0 && hAttributes.Get<int>("number", 0) > 0)
				{
					gid = hAttributes.Get<int>("number", 0);
				}

				return RenderGroup(gid, name, attributesCollection);
			}

			
			LinkType linkType;
			// Any other type must name a LinkType member, matched case-sensitively, and come with
			// a url; the extra parameters are not applied in this branch.
			bool success = System.Enum.TryParse(type, out linkType);
			if (success && !string.IsNullOrEmpty(url))
			{
				return this.GetUri(new Link(null, url, linkType));
			}
			return null;
		}

		public string GetUri(Link link)
		{
			var url = link.BuildUrl();
			return url;
		}

		private Evvilix.eShop.Lib.Configuration.Module Settings
		{
			get
			{
				return Domain.Configuration.Modules["URL_SETTINGS"] as Evvilix.eShop.Lib.Configuration.Module;
			}
		}
		/// <summary>
		/// Friendly paths are used only when the enabled property of the URL_SETTINGS module reads
		/// true; false is passed as its default.
		/// </summary>
		private bool IsEnabled => Settings.GetProperty<bool>("enabled", false);

		/// <summary>
		/// Given a NameValueCollection, builds and returns a url queryString.
		/// </summary>
		/// <param name="nvc">The NameValueCollection to convert to a queryString.</param>
		/// <returns>The querystring.</returns>
		private static string ToQueryString(NameValueCollection nvc, string prefix = "?")
		{
			// Flattens each key's values into key/value pairs, so a key holding two values yields
			// two parameters.
			var kvs = nvc.AllKeys
				.SelectMany(x =>
					nvc.GetValues(x)
						.Select(v => new { key = x, value = v }));


			// Drops pairs with a null key or an empty value and URL-encodes both parts, e.g.
			// color=red and size=L with prefix ? give ?color=red&size=L.
			List<string> parameters = kvs
				.Where(x => x.key != null && x.value.Count() > 0)
				.Select(e => System.Web.HttpUtility.UrlEncode(e.key) + "=" + System.Web.HttpUtility.UrlEncode(e.value))
				.Where(
					e => !string.IsNullOrEmpty(e)
				).ToList();

			var uri = prefix + string.Join("&", parameters).Trim('&');
			return uri;
		}

		public string RenderProduct(string number, string name, NameValueCollection attributes = null)
		{
			var url = Domain.GetApplicationPath($"main.aspx?page=article&artno={System.Uri.EscapeDataString(number)}");
			if (IsEnabled && !string.IsNullOrEmpty(name))
			{
				var additionalDetailsPrefix = Settings.GetProperty<string>("detailsPrefix", null) ?? "details";

				// The path prefix comes from the detailsPrefix property and falls back to details.
				url = Domain.GetApplicationPath($"{additionalDetailsPrefix}/{System.Uri.EscapeUriString(number)}/{Linkifyer.CanonicalizeString(name)}");
			}

			url = AppendAdditionalAttributes(attributes, url);

			return url;
		}

		private string AppendAdditionalAttributes(NameValueCollection attributes, string url)
		{
			if (attributes != null && attributes.Count > 0)
			{
				// A URL that already has a query string continues it with & instead of starting a
				// new one with ?.
				if (!url.Contains("?"))
				{
					url = $"{url}{ToQueryString(attributes, "?")}";
				}
				else
				{
					url = $"{url}{ToQueryString(attributes, "&")}";
				}
			}

			return url;
		}

		public string RenderGroup(int number, string name, NameValueCollection attributes = null)
		{
			var url = Domain.GetApplicationPath($"main.aspx?page=articlelist&gid={number}");
			if (IsEnabled && !string.IsNullOrEmpty(name))
			{
				// Same scheme as RenderProduct, with groupsPrefix falling back to products and the
				// numeric gid in the path.
				var additionalDetailsPrefix = Settings.GetProperty<string>("groupsPrefix", null) ?? "products";

				url = Domain.GetApplicationPath($"{additionalDetailsPrefix}/{number}/{Linkifyer.CanonicalizeString(name)}");
			}

			url = AppendAdditionalAttributes(attributes, url);

			return url;
		}

		public string GetUri(string name, string number, int gid, string type, string culture = null)
		{
			// Unlike the dictionary overload, the type match here is exact and case-sensitive, any
			// other type yields a group URL, and the friendly-path setting is never consulted.
			if (type == "product")
			{
				return Domain.GetApplicationPath("main.aspx?page=article&artno=" + number);
			}
			else
			{
				return Domain.GetApplicationPath($"main.aspx?page=articlelist&gid={gid}");
			}

		}
	}
}
