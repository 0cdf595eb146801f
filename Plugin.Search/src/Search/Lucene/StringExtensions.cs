/*
 * Extension methods that rewrite the query string of a URL. Both public methods trim trailing '&'
 * and '?' characters and pass the URL with an edit action to UpdateQueryString. UpdateQueryString
 * splits the URL at the first '?', parses the query into a collection, applies the edit and joins
 * the URL back together.
 */
using System;
using System.Linq;
using System.Web;

namespace Plugin.Search.Lucene
{
    public static class StringExtensions
    {
        /// <summary>
        /// Add key/value pairs to an existing query string
        /// </summary>
        public static string AddToQueryString(this String url, string key, string value)
        {
            // Set replaces any existing values for the key, so "list.aspx?a=1&" with key "a" and
            // value "2" becomes "list.aspx?a=2".
            return UpdateQueryString(url.TrimEnd('&', '?'), q => q.Set(key, value));
        }


        /// <summary>
        /// Removes key/value pairs for a given query string
        /// </summary>
        public static string RemoveFromQueryString(this String url, params string[] keys)
        {
            return UpdateQueryString(url.TrimEnd('&', '?'), q =>
            {
                foreach (string key in keys)
                {
                    q.Remove(key);
                }
            });
        }


        private static string UpdateQueryString(string url, Action<System.Collections.Specialized.NameValueCollection> func)
        {
            // Get baseUrl and queryString
            string baseUrl = url.Contains('?') ? url.Substring(0, url.IndexOf('?')) : url;
            string queryString = url.Contains('?') ? url.Substring(url.IndexOf('?')) : null;
            
            var query = HttpUtility.ParseQueryString(queryString ?? String.Empty);
            
            // Update query string
            func(query);
            
            // The '?' is written only when at least one pair remains, so removing the last key
            // returns just the base URL.
            return string.Concat(baseUrl, (query.Count > 0 ? "?" : String.Empty), query);
        }
    }
}
