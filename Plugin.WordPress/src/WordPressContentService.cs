/*
 * Fetches WordPress pages and posts over the REST API for a slug taken from the current request,
 * caches the raw JSON responses per slug, and decides whether a slug maps to published content.
 * Connection settings are read from the module configuration on each call, and GetRestClient adds
 * basic authentication when a preview is requested. IsValidSlug either checks the slug against a
 * cached list of all published page slugs through ValidateSlug or fetches the page itself through
 * GetPageForSlug. Both paths reduce a multi-segment address to its last segment with TrimSlug
 * before the lookup. Preview requests skip every cache read and write.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Collection.Cache;
using Evvilix.Sys.Lib.Log;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using RestSharp.Authenticators;

namespace Plugin.WordPress
{
    public class WordPressContentService
    {
        /// <summary>
        /// Holds the JSON for each slug; an empty byte array stored here marks a slug that had no
        /// content, so the miss is remembered for five minutes.
        /// </summary>
        readonly PersistentCache cache;
        /// <summary>
        /// Key under which ValidateSlug keeps the list of published page slugs in Domain.Cache for
        /// ten minutes.
        /// </summary>
        const string slug_cache_key = "WP_VALID_SLUGS";
        /// <summary>
        /// Slugs that are never looked up in WordPress; GetPageForSlug and IsValidSlug both reject
        /// them before any request is made.
        /// </summary>
        readonly string[] reserved = new string[] { "js", "style", "core", "css", "js-admin", "clerkdatafeed" };

        public WordPressContentService(PersistentCache cache)
        {
            this.cache = cache;
        }

        /// <summary>
        /// Reread from the domain configuration on every access, so changed settings apply on the
        /// next call; the as cast gives null when the entry is of another type.
        /// </summary>
        Module Module
            => Domain.Configuration.Modules[WordPressPlugin.MODULE_NAME] as Module;

        /// <summary>
        /// Returns null when api_url is empty or building the client throws, and callers treat null
        /// as no content.
        /// </summary>
        RestClient GetRestClient(bool authenticate = false)
        {
            var apiUrl = Module.GetProperty<string>("api_url");

            if (string.IsNullOrEmpty(apiUrl))
                return null;

            try
            {
                // A bare host name gets the https scheme and the /wp-json/ root added, while a
                // value starting with http is used unchanged and so must already end at the REST
                // root.
                if (!apiUrl.StartsWith("http"))
                    apiUrl = "https://" + apiUrl + "/wp-json/";

                RestClient client = new RestClient(apiUrl);

                // needs auth for preview
                if (IsPreviewPost || authenticate)
                    client.Authenticator = new HttpBasicAuthenticator(Module.GetProperty<string>("api_user"),
                        Module.GetProperty<string>("api_key"));

                return client;
            }
            catch (Exception ex)
            {
                Logging.Log(LogContent.Error, ex.Message, ex.ToString());
            }

            return null;
        }

        public bool AllowYoast()
        {
            return Module.GetProperty("allow_yoast", false);
        }

        /// <summary>
        /// Bound to HttpContext.Current, so this and every property below need an active HTTP
        /// request.
        /// </summary>
        public HttpRequest Request
        {
            get { return HttpContext.Current.Request; }
        }

        /// <summary>
        /// A preview_id of "42" qualifies but "42a" does not; the nonce is only checked for
        /// presence, and both API credentials must be set.
        /// </summary>
        public bool IsPreviewPost
        {
            get
            {
                return !string.IsNullOrEmpty(PreviewId) &&
                    PreviewId.All(char.IsDigit) &&
                    !string.IsNullOrEmpty(PreviewNonce) &&
                    !string.IsNullOrEmpty(Module.GetProperty<string>("api_user")) &&
                    !string.IsNullOrEmpty(Module.GetProperty<string>("api_key"));
            }
        }

        public string PreviewId
        {
            get { return Request["preview_id"]; }
        }

        public string PreviewNonce
        {
            get { return Request["preview_nonce"]; }
        }

        /// <summary>
        /// Any non-empty invalidateCache value forces a fresh fetch in GetPageForSlug, and in
        /// ValidateSlug when called through IsValidSlug.
        /// </summary>
        public bool IsInvalidateRequest
        {
            get { return !string.IsNullOrEmpty(Request["invalidateCache"]); }
        }

        public bool ValidateSlug(string slug, bool invalidate = false)
        {
            // an address like "jobs/designer" is checked by its last part, the page GetPageForSlug fetches
            slug = TrimSlug(slug);

            // Answers from the cached list with no network call unless invalidation was asked for.
            if (!invalidate && Domain.Cache[slug_cache_key] is List<string> validSlugs)
                return validSlugs.Contains(slug);

            var client = GetRestClient();
            if (client == null)
                return false;

            // WordPress lists at most 100 pages a request; X-WP-TotalPages tells how many requests the list takes
            var validatedSlugs = new List<string>();
            // pages starts at 1 so the first request always runs, and each response then sets the
            // real count; with 250 published pages the header says 3 and pages 1, 2 and 3 are
            // requested.
            for (int page = 1, pages = 1; page <= pages; page++)
            {
                var request = new RestRequest("wp/v2/pages?status=publish&_fields=slug&per_page=100&page=" + page);
                var response = client.Execute(request);
                // A failed page returns false without caching the partial list, so the next call
                // tries again.
                if (!response.IsSuccessful)
                    return false;

                var slugs = JsonConvert.DeserializeObject<List<JObject>>(response.Content);
                validatedSlugs.AddRange(slugs
                    .Select(x => x.Value<string>("slug")));
                // If the header is missing or unparseable, TryParse sets pages to 0 and the loop
                // ends after the current page.
                int.TryParse(response.Headers.FirstOrDefault(x => string.Equals(x.Name, "X-WP-TotalPages", StringComparison.OrdinalIgnoreCase))?.Value?.ToString(), out pages);
            }

            Domain.Cache.Add(slug_cache_key, validatedSlugs, TimeSpan.FromMinutes(10), ZCacheItemPriority.Default);

            return validatedSlugs.Contains(slug);
        }

        public JObject GetPageForSlug(string slug)
        {

            if (string.IsNullOrEmpty(slug) || slug.Contains(".") || reserved.Contains(slug))
                return null;

            // support endpoint addresses like "jobs/designer" (branch/subbranch)
            // get only the last part for a new slug here
            slug = TrimSlug(slug);

            // The key uses only the last segment, so "jobs/designer" and "team/designer" share one
            // entry.
            var cacheKey = "WordPressContent\\" + slug;

            try
            {
                byte[] cachedData = !IsInvalidateRequest && !IsPreviewPost ? cache.GetContent(cacheKey, out _) : null;

                // Administrators never get the cached copy; they always fetch fresh, which also
                // refreshes the cache. An empty array is a remembered miss.
                if (cachedData != null && Domain.MainClass?.Library?.eShopSession?.User?.IsMemberOfGroup("Administrators") != true)
                {
                    if (cachedData.Length == 0)
                        return null;

                    // The cached bytes are the whole response array, so the first element is
                    // returned just as on a live fetch.
                    return JsonConvert.DeserializeObject<List<JObject>>(Encoding.UTF8.GetString(cachedData))?.FirstOrDefault();
                }

                var client = GetRestClient();

                if (client == null)
                    return null;

                // don't cache wordpress preview posts because the data has to be dynamic
                var request = !IsPreviewPost ?
                    new RestRequest("wp/v2/pages?status=publish&slug=" + slug) :
                    new RestRequest("wp/v2/pages/" + PreviewId + "/revisions?per_page=1");

                // For a preview the revisions endpoint of the numeric id is asked for a single
                // revision instead of searching by slug.
                var response = client.Execute(request);
                if (response.IsSuccessful)
                {
                    var pages = JsonConvert.DeserializeObject<List<JObject>>(response.Content);
                    var page = pages?.FirstOrDefault();

                    if (page != null)
                    {
                        // Only successful non-preview fetches are stored, with a ten-minute
                        // sliding expiration.
                        if (!IsPreviewPost)
                            cache.Add(cacheKey, Encoding.UTF8.GetBytes(response.Content), "wordpress-page-" + slug + ".json", cache.NoAbsoluteExpiration, TimeSpan.FromMinutes(10));
                        return page;
                    }
                }

                // Posts are searched only when no page matched and enable_posts equals "true",
                // ignoring case.
                if (string.Equals(Module.GetProperty<string>("enable_posts"), "true", StringComparison.OrdinalIgnoreCase))
                {
                    request = !IsPreviewPost ?
                        new RestRequest("wp/v2/posts?status=publish&slug=" + slug) :
                        new RestRequest("wp/v2/posts/" + PreviewId + "/revisions?per_page=1");

                    response = client.Execute(request);
                    if (response.IsSuccessful)
                    {
                        var pages = JsonConvert.DeserializeObject<List<JObject>>(response.Content);
                        var page = pages?.FirstOrDefault();

                        if (page != null)
                        {
                            if (!IsPreviewPost)
                                cache.Add(cacheKey, Encoding.UTF8.GetBytes(response.Content), "wordpress-post-" + slug + ".json", cache.NoAbsoluteExpiration, TimeSpan.FromMinutes(10));
                            return page;
                        }
                    }
                }

                // Logs the status of the last request executed, which is the posts request when
                // posts are enabled; both this path and an exception fall through to the
                // five-minute empty entry below.
                Logging.Log(LogContent.Error, $"WordPress: Unable to fetch content for {slug}. Code {response.StatusCode}", response.Content);
            }
            catch (Exception ex)
            {
                Logging.Log(LogContent.Error, "WordPress: Unable to fetch content for " + slug + ". " + ex.Message, ex.ToString());
            }

            // don't try again if no valid content
            if (!IsPreviewPost)
                cache.Add(cacheKey, Array.Empty<byte>(), slug + ".json", cache.NoAbsoluteExpiration, TimeSpan.FromMinutes(5));

            return null;
        }

        /// <summary>
        /// Check if the selected URL is a valid WordPress page or not.
        /// </summary>
        public bool IsValidSlug(string slug)
        {
            // Module?. lets a missing module fall through to the fetch path instead of slug
            // validation.
            if (Module?.GetProperty<bool>("use_slug_validation") == true)
            {
                return IsPreviewPost || (!reserved.Contains(slug) && ValidateSlug(slug, IsInvalidateRequest));
            }

            // Without slug validation, checking a slug costs a full page fetch, which also fills
            // the per-slug cache.
            return IsPreviewPost || (!reserved.Contains(slug) && GetPageForSlug(slug) != null);
        }

        /// <summary>
        /// Trim slash / space and handles slug like a/b/c
        /// </summary>
        public string TrimSlug(string slug)
        {
            // " /jobs/designer/ " trims to "jobs/designer" and then keeps "designer"; null stays
            // null, and the final trim cleans a segment such as " b" from "a/ b".
            slug = slug?.Trim(' ', '/');
            if (slug?.IndexOf('/') > -1)
            {
                var parts = slug.Split('/');
                slug = parts[parts.Length - 1];
            }

            return slug?.Trim(' ', '/');
        }
    }
}
