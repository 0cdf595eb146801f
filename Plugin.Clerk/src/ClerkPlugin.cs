/*
 * Fetches product recommendations from the service and loads the returned article numbers into a
 * named article data set for the page. GetProperty picks a recommendation type from the clerk_type
 * page attribute, or else from the requested name, and builds that type's endpoint.
 * GetClerkRecommendations then adds key, visitor, limit and email, downloads and parses the
 * response, and filters, queries and pages the data set. On success the type name is returned;
 * otherwise the base property lookup runs. Install writes default module settings and global
 * texts, and the shared WebClient is disposed with the plugin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

using Newtonsoft.Json;

using Plugin.Clerk.Models;

using Evvilix.eShop.Web.Base.Services;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Convert;
using Evvilix.eShop.Lib;
using static Evvilix.eShop.Web.Base.Domain;
using Evvilix.eShop.Web.Base;
using Evvilix.Sys.Lib.Collection;
using Evvilix.eShop.Web.Config;

namespace Plugin.Clerk
{
    public class ClerkPlugin : EvvilixPlugin, IDisposable
    {
        /// <summary>
        /// Factory called on each Install to get the installer.
        /// </summary>
        private readonly Func<IPluginInstaller> installer;
        private readonly eShopSession eShopSession;
        /// <summary>
        /// Resolved once in the constructor; null when no CLERK module is configured.
        /// </summary>
        private readonly Evvilix.eShop.Lib.Configuration.Module module;

        public const string ModuleName = "CLERK";
        public const string PublicKeyPropertyName = "CLERK_PUBLIC_KEY";
        public const string PrivateKeyPropertyName = "CLERK_PRIVATE_KEY";
        public const string CollectEmailsPropertyName = "COLLECT_EMAILS";
        public const string DataFeed_Price = "DATAFEED_PRICE";
        public const string DataFeed_ImageUploadUrl = "DATAFEED_IMAGEUPLOAD";
        public const string LimitPropertyName = "LIMIT";
        /// <summary>Module property with the service's base address (the public service when not set).</summary>
        public const string ApiUrlPropertyName = "API_URL";

        private const int ArticleArtNoField = 1117;


        /// <summary>
        /// The default base address; the constructor replaces it with API_URL when that is set.
        /// </summary>
        readonly WebClient webClient = new WebClient()
        {
            BaseAddress = "http://api.clerk.io/v2/"
        };

        public ClerkPlugin(Func<IPluginInstaller> installer, eShopConfiguration eShopConfiguration, eShopSession eShopSession)
        {
            this.installer = installer;
            this.eShopSession = eShopSession;
            this.module = eShopConfiguration.Modules[ModuleName] as Evvilix.eShop.Lib.Configuration.Module;
            // Keeps the default when the module is missing or the property gives null.
            // DownloadString resolves relative paths against this address, so the address needs a
            // trailing slash to keep its last segment.
            this.webClient.BaseAddress = module?.GetProperty(ApiUrlPropertyName, webClient.BaseAddress) ?? webClient.BaseAddress;
        }

        /// <summary>
        /// Returns true only when the response has status ok and at least one result, and the data
        /// set's requery and first fetch both succeed. A missing key, service errors and exceptions
        /// all give false.
        /// </summary>
        private bool GetClerkRecommendations(string name, string endpoint)
        {
            var key = module?.GetProperty<string>(PublicKeyPropertyName, null);

            if (string.IsNullOrEmpty(key)) return false;

            try
            {
                // The visitor is the web user number; for a guest it is cleared, so visitor= goes
                // out empty.
                var visitor = MainClass.Library?.eShopSession?.User?.WebUserNo.ToString();


                // Using "is true" keeps a null Library from counting as a guest.
                if (MainClass?.Library?.IsGuest is true)
                    visitor = null;

                // Endpoints that already have a query continue it. "popular" becomes
                // popular?key=…, and keywords?keywords=x becomes keywords?keywords=x&key=….
                var separator = endpoint.IndexOf('?') == -1 ? "?" : "&";

                // Limit precedence is the clerk_limit page attribute, then a positive LIMIT module
                // value, then 16. For example, LIMIT 24 with no clerk_limit gives 24, and
                // clerk_limit 8 gives 8.
                var limit = 16;

                if (module.GetProperty<int>(LimitPropertyName, 0) > 0)
                {
                    limit = module.GetProperty<int>(LimitPropertyName, 0);
                }

                limit = MainClass.GetAttribute<int>("page", "clerk_limit", 0) > 0 ? MainClass.GetAttribute<int>("page", "clerk_limit", 0) : limit;

                var email = MainClass.Library.IsGuest ? null : MainClass.Library.eShopSession.User.Email;

                // The optional clerk_attr page attribute is appended after one '&', with its own
                // leading '&'s trimmed.
                var endPoint = $"recommendations/{endpoint}{separator}key={key}&visitor={visitor}&limit={limit}&email={email}&{MainClass.GetAttribute<string>("page", "clerk_attr")?.TrimStart('&')}";

                var response = webClient.DownloadString(endPoint);

                var json = JsonConvert.DeserializeObject<RecommendationResult>(response);

                if (json?.status == "ok")
                {
                    if (json.result?.Count > 0)
                    {
                        // Logs the endpoint with every occurrence of the key masked, together with
                        // the returned article numbers.
                        Logging.Log(LogContent.All, $"Clerk.io {endPoint.Replace(key, "****")}", string.Join(",", json.result), Severity.Warning);

                        // The data set is named after the recommendation name as given. It is
                        // filtered to the returned article numbers, with group restrictions
                        // ignored.
                        var setDataClass = MainClass.GetOrCreateSetDataClass("article", "page", name);

                        setDataClass.bdResetFilterCondition();
                        setDataClass.bdSetFilterCondition(ArticleFields.Number, json.result);
                        setDataClass.SetProperty("IgnoreGroups", "true");

                        setDataClass.InitPageControl();

                        // Count is zeroed before the query, so a failed query leaves 0. Rows and
                        // page size are capped at the limit.
                        setDataClass.PageControl.Count = 0;
                        setDataClass.PageControl.MaxRows = limit;
                        setDataClass.PageControl.PageSize = limit;

                        if (setDataClass.bdRequeryFilterCondition() == ErrorCodes.Ok && setDataClass.bdFetchFirst() == ErrorCodes.Ok)
                        {
                            setDataClass.PageControl.Count = setDataClass.Count;
                            return true;
                        }
                    }
                    else
                    {
                        // An ok response with no results is logged as a warning and gives false.
                        Logging.Log(LogContent.Webshop, $"Clerk.io: {json.type} {json.message}", endPoint.Replace(key, "****"), Severity.Warning);
                        return false;
                    }
                }
                else
                {
                    Logging.Log(LogContent.Webshop, $"Clerk.io: {json.type} {json.message}", endPoint.Replace(key, "****"), Severity.Warning);
                }
            }
            catch (Exception e)
            {
                // Network and parse failures are caught here, and only the message is logged.
                Logging.LogError(Severity.Warning, e.Message);
            }

            return false;
        }

        /// <summary>
        /// Returns the recommendation name converted to T when recommendations were loaded. Unknown
        /// names and failed lookups fall through to the base lookup. The switch matches the
        /// lower-cased name, but the data set and return value keep the original case.
        /// </summary>
        public override T GetProperty<T>(string name)
        {
            // A clerk_type page attribute overrides the requested name, including for the base
            // fallback.
            name = MainClass.GetAttribute<string>("page", "clerk_type") ?? name;

            switch (name.ToLower())
            {
                case "popular":
                case "trending":
                case "currently_watched":
                case "recently_bought":
                    {
                        if (this.GetClerkRecommendations(name, name.ToLower()))
                        {
                            return name.Convert<T>();
                        }

                        break;
                    }
                case "keywords":
                    {
                        // The keywords page attribute is appended as is, so keywords=shoes gives
                        // keywords?keywords=shoes.
                        var keywords = "keywords?keywords=" + MainClass.GetAttribute<string>("page", "keywords");

                        if (this.GetClerkRecommendations(name, keywords))
                        {
                            return name.Convert<T>();
                        }

                        break;
                    }
                case "category_popular":
                case "category_trending":
                    {
                        // A missing category id reads as 0 and skips the request. For example,
                        // category_trending with gid 12 gives category/trending?category=12.
                        var categoryNumber = MainClass.GetAttribute("request", "gid", 0);

                        if (categoryNumber != 0)
                        {
                            var endPoint = $"category/{name.ToLower().Replace("category_", "")}?category={categoryNumber}";

                            if (this.GetClerkRecommendations(name, endPoint))
                            {
                                return name.Convert<T>();
                            }
                        }

                        break;
                    }
                case "visitor_history":
                case "visitor_complementary":
                case "visitor_substituting":
                    {
                        // For example, visitor_history gives visitor/history.
                        var endPoint = "visitor/" + name.ToLower().Replace("visitor_", "");

                        if (this.GetClerkRecommendations(name, endPoint))
                        {
                            return name.Convert<T>();
                        }
                        break;
                    }
                case "customer_history":
                case "customer_complementary":
                case "customer_substituting":
                    {

                        // Uses the injected session. Without an email, the matching visitor
                        // endpoint is used instead, so customer_complementary becomes
                        // visitor/complementary.
                        var email = eShopSession?.User?.Email;
                        var endPoint = name.ToLower().Replace("customer_", "");

                        if (string.IsNullOrEmpty(email))
                        {
                            if (this.GetClerkRecommendations(name, "visitor/" + endPoint))
                            {
                                return name.Convert<T>();
                            }

                        }
                        else
                        {
                            if (this.GetClerkRecommendations(name, "customer/" + endPoint))
                            {
                                return name.Convert<T>();
                            }
                        }

                        break;
                    }
                case "complementary":
                    {
                        if (!string.IsNullOrEmpty(MainClass.GetAttribute<string>("request", "artno")))
                        {
                            // On a product page the article number is sent as an escaped JSON
                            // array: A1 becomes products=%5B%22A1%22%5D.
                            var endPoint = "complementary?products=" + Uri.EscapeDataString(JsonConvert.SerializeObject(new[] { MainClass.GetAttribute<string>("request", "artno") }));

                            if (this.GetClerkRecommendations(name, endPoint))
                            {
                                return name.Convert<T>();
                            }

                        }
                        // If not on a product page, get for current cart
                        else
                        {
                            var cartArticles = GetCartArticles();
                            // Cart articles are sent both as products and as exclude. This keeps
                            // items already in the cart out of the result. An empty cart sends [].
                            var endPoint = "complementary?products=" + Uri.EscapeDataString(JsonConvert.SerializeObject(cartArticles)) + "&exclude=" + Uri.EscapeDataString(JsonConvert.SerializeObject(cartArticles));

                            if (this.GetClerkRecommendations(name, endPoint))
                            {
                                return name.Convert<T>();
                            }
                        }

                        break;
                    }
                case "substituting":
                    {
                        // Builds the request the same way as complementary, but against the
                        // substituting endpoint.
                        if (!string.IsNullOrEmpty(MainClass.GetAttribute<string>("request", "artno")))
                        {
                            var endPoint = "substituting?products=" + Uri.EscapeDataString(JsonConvert.SerializeObject(new[] { MainClass.GetAttribute<string>("request", "artno") }));

                            if (this.GetClerkRecommendations(name, endPoint))
                            {
                                return name.Convert<T>();
                            }

                        }
                        // If not on a product page, get for current cart
                        else
                        {
                            var cartArticles = GetCartArticles();
                            var endPoint = "substituting?products=" + Uri.EscapeDataString(JsonConvert.SerializeObject(cartArticles)) + "&exclude=" + Uri.EscapeDataString(JsonConvert.SerializeObject(cartArticles));

                            if (this.GetClerkRecommendations(name, endPoint))
                            {
                                return name.Convert<T>();
                            }
                        }

                        break;
                    }
            }

            // Reached when no type matched or the recommendation lookup did not succeed.
            return base.GetProperty<T>(name);
        }

        /// <summary>
        /// Collects the shopping cart's article numbers into a set, so an article on several cart
        /// lines is sent once.
        /// </summary>
        private static HashSet<string> GetCartArticles()
        {
            var cart = new ShoppingCartLogic() { MainClass = MainClass }.GetCart(CartTypes.ShoppingCart);
            var cartArticles = new HashSet<string>();

            foreach (BaseDataClass article in cart)
            {
                cartArticles.Add(article.bdGetString(ArticleArtNoField));
            }

            return cartArticles;
        }


        /// <summary>
        /// Existing keys and the price and image flags keep their current values; keys default to
        /// "", and the flags to false. COLLECT_EMAILS is set to true on every install. LIMIT keeps
        /// a positive value and is otherwise set to 16. Commit applies the changes, and the work is
        /// synchronous, so a completed task is returned.
        /// </summary>
        public override Task Install()
        {
            this.installer()
                .Module(ModuleName, module =>
                {
                    module.ModuleGroup = "Plugin";

                    module.SetProperty(PublicKeyPropertyName, module.GetProperty<string>(PublicKeyPropertyName, null) ?? "");
                    module.SetProperty(PrivateKeyPropertyName, module.GetProperty<string>(PrivateKeyPropertyName, null) ?? "");
                    module.SetProperty(CollectEmailsPropertyName, true);
                    module.SetProperty(DataFeed_Price, module.GetProperty<bool>(DataFeed_Price, false));
                    module.SetProperty(DataFeed_ImageUploadUrl, module.GetProperty<bool>(DataFeed_ImageUploadUrl, false));
                    module.SetProperty(LimitPropertyName, module.GetProperty<int>(LimitPropertyName, 0) > 0 ? module.GetProperty<int>(LimitPropertyName, 0) : 16);
                })
                .GlobalText("TXT_CLERK_POPULAR_PRODUCTS", "Popular Products")
                .GlobalText("TXT_CLERK_COMPLEMENTARY_PRODUCTS", "Complementary Products")
                .GlobalText("TXT_CLERK_SUBSTITUTING_PRODUCTS", "Substituting Products")
                .Commit();

            return Task.CompletedTask;
        }


        public override string[] GetScriptParts()
        {
            // Adds the plugin's clerk.js, mapped to a physical path, to the page scripts.
            return new string[] { MapPath("~/clerk.js") };
        }

        public void Dispose()
        {
            // Releases the WebClient that GetClerkRecommendations reuses.
            this.webClient?.Dispose();
        }
    }
}
