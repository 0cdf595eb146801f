/*
 * Builds a product feed as an Atom XML file from the ERP article list, and serves as the HTTP
 * endpoint that starts a build. ProcessRequest checks the module settings and the optional API
 * key, works out the customer, culture and file name, and claims a slot in the static IsRunning
 * map. GetProductFeed runs inside the request: it fetches articles through GetAllProducts and
 * ExecuteDataRequest and turns each usable row into an Entry. AddPriceAndSave then runs as queued
 * background work: it fills in prices from GetAgreedPrice, writes the file through SerializeFeed,
 * and finally releases the slot.
 */
using Plugin.GoogleMerchantFeed.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using System.Xml;
using System.Xml.Serialization;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Extensions;
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.eShop.Web.Base.Plugins.Providers;
using Evvilix.eShop.Web.Base.Services;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;

namespace Plugin.GoogleMerchantFeed
{
    public class GoogleMerchantFeedHandler : IHttpHandler
    {
        /// <summary>
        /// The route handler creates a new instance for every request, so ASP.NET is told not to
        /// reuse one.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }

        // don't allow parallell creation of feed with same culture / name
        private static readonly ConcurrentDictionary<string, DateTime> IsRunning = new ConcurrentDictionary<string, DateTime>();

        /// <summary>
        /// A null culture or name becomes empty text, so customer 5 with neither gives "5--".
        /// AddPriceAndSave rebuilds this key from the same three values to release it, so both
        /// callers must pass identical values.
        /// </summary>
        private string GetConcurrencyKey(int customerno, string culture, string name)
        {
            return $"{customerno}-{culture}-{name}";
        }

        /// <summary>
        /// The response is sent before prices are fetched and the file is written, so the reported
        /// time covers only building the feed.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            var response = context.Response;
            var config = Domain.Configuration.Modules["GOOGLE_MERCHANT_FEED"] as Module;
            if (config == null)
            {
                context.Response.Write("Plugin is not setup. Please go through installer.");
                return;
            }

            var apiKey = config.GetProperty<string>("ApiKey");
            // The key is enforced only when one is configured, and the comparison is ordinal and
            // case-sensitive.
            if (!string.IsNullOrEmpty(apiKey) && !string.Equals(context.Request["apiKey"], apiKey))
            {
                context.Response.Write("Wrong API key");
                context.Response.StatusCode = 403;
                context.Response.StatusDescription = "Wrong API key";
                return;
            }

            var uri = context.Request.Url;
            var prefix = uri.Scheme + "://" + uri.Host;

            var client = Domain.eShopClient;
            var customerNo = config.GetProperty("CustomerNo", 0);
            var freeFreightLimit = config.GetProperty<decimal>("FreeFreightLimit");

            // Falls back to the signed-in session user's customer number, or 0 when there is none.
            if (customerNo == 0)
                customerNo = Domain.MainClass?.Library?.eShopSession?.User?.CustomerNo ?? 0;

            // A culture is accepted only when it exactly matches the name of an enabled site
            // culture, including case; anything else becomes null and the feed is built without a
            // culture.
            var culture = context.Request["culture"] != null ? 
                Domain.Site.Cultures.Cast<Culture>().FirstOrDefault(x => x.Enabled && string.Equals(x.Name, context.Request["culture"], StringComparison.InvariantCulture))?.Name :
                null;
            string fileName = null;

            // A positive customerNo parameter overrides both the setting and the session user. For
            // example, customerNo=42 with no name parameter writes google-merchant-feed-42.xml.
            if (int.TryParse(context.Request["customerNo"], out var requestedCustomerNo) && requestedCustomerNo > 0)
            {
                // set customerNo overriding config
                customerNo = requestedCustomerNo;
                fileName = context.Request["name"] ?? requestedCustomerNo.ToString();
            }
          
            // Otherwise the lowercased culture names the file, so "nb-NO" gives
            // google-merchant-feed-nb-no.xml. With neither set, fileName stays null and
            // SerializeFeed uses the default name.
            if (string.IsNullOrEmpty(fileName) && !string.IsNullOrEmpty(culture))
            {
                // use culture as filename
                fileName = culture.ToLower();
            }

            var key = GetConcurrencyKey(customerNo, culture, fileName);
            // A run with the same key is still active, so the request reports when it started and
            // how many seconds it has run, then stops.
            if (IsRunning.TryGetValue(key, out var dt))
            {
                response.Write($"RUNNING SINCE {dt} ({(DateTime.Now - dt).TotalSeconds}s).");
                return;
            }

            // TryAdd also catches a second request that slips in between the lookup above and this
            // add.
            if (!IsRunning.TryAdd(key, DateTime.Now))
            {
                response.Write("Unable to start. Concurrency issue? Key " + key);
                return;
            }

            IUrlProvider urlProvider = Domain.Resolve<IUrlProvider>();
            var configuration = Domain.Resolve<eShopConfiguration>();
            var sw = Stopwatch.StartNew();
            
            Feed feed;
            // If the build fails, the key is removed before rethrowing. Otherwise it would stay in
            // IsRunning and block every later run with the same key.
            try
            {
                feed = GetProductFeed(prefix, urlProvider, configuration, culture);
            }
            catch
            {
                IsRunning.TryRemove(key, out _);
                throw;
            }
            // From here on, AddPriceAndSave owns the key and releases it in its finally block.
            HostingEnvironment.QueueBackgroundWorkItem(cts =>
            {
                AddPriceAndSave(client, feed, customerNo, freeFreightLimit, fileName, culture);
            });
            sw.Stop();
            context.Response.Write($"OK (took {sw.Elapsed.TotalSeconds}s)");
        }

        /// <summary>
        /// Path.GetFileNameWithoutExtension keeps only the bare name, so "summer.xml" or "a/summer"
        /// both become google-merchant-feed-summer.xml. Any exception is swallowed, and nothing
        /// reports the failure.
        /// </summary>
        private void SerializeFeed(Feed feed, string name)
        {
            try
            {
                var fileName = !string.IsNullOrEmpty(name)
                    ? "~/google-merchant-feed-" + Path.GetFileNameWithoutExtension(name) + ".xml"
                    : "~/google-merchant-feed.xml";
                var ns = new XmlSerializerNamespaces();
                // Binds prefix g to the namespace of the g: elements, while the root uses the Atom
                // namespace given to the serializer.
                ns.Add("g", "http://base.google.com/ns/1.0");
                var serializer = new XmlSerializer(typeof(Feed), "http://www.w3.org/2005/Atom");
                // Mono's MapPath answers null outside a request (this runs on a background work item).
                var path = HostingEnvironment.MapPath(fileName) ?? Path.Combine(HostingEnvironment.ApplicationPhysicalPath, fileName.Substring(2));
                var setting = new XmlWriterSettings();
                setting.Indent = true;
                setting.Encoding = Encoding.UTF8;
                using (XmlWriter writer = XmlWriter.Create(path, setting))
                    serializer.Serialize(writer, feed, ns);
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Removes every character from U+0000 to U+001F, including tab, line feed and carriage
        /// return, so "A\tB" becomes "AB". A null input passes through as null.
        /// </summary>
        public static string RemoveInvalidXmlSubstrs(string s)
        {
            if (s == null)
                return null;
            return Regex.Replace(s, "[\\u0000-\\u001F]", string.Empty);
        }

        public void AddPriceAndSave(eShopClient client, Feed feed, int customerNo, decimal freeFreightLimit, string fileName, string culture)
        {
            try
            {
                // Duplicate entry ids make ToDictionary throw. That failure, and a null price
                // result reaching TryGetValue, both end in the catch with no file written, while
                // finally still frees the key.
                var input = feed.Entries.Select(x => new ArticlePrice(x.Id, customerNo, 1)).ToDictionary(x => x.ArticleNo, x => x);
                var output = GetAgreedPrice(client, client.Configuration, input);

                foreach (var entry in feed.Entries)
                {
                    // Entries with no returned price keep Price unset.
                    if (output.TryGetValue(entry.Id, out var price))
                    {
                        var p = price.CustomerGrossPrice.ToString("f2", CultureInfo.InvariantCulture);
                        // Example: customer price 79.5, gross 99 and currency "nok" give SalePrice
                        // "79.50 NOK" and Price "99.00 NOK". With a null currency, Trim leaves
                        // just "79.50".
                        if (price.CustomerGrossPrice < price.GrossPrice && price.GrossPrice > 0)
                        {
                            var g = price.GrossPrice.ToString("f2", CultureInfo.InvariantCulture);
                            // set "sales price" and "original price"
                            entry.SalePrice = (p + " " + price.Currency?.ToUpper()).Trim();
                            entry.Price = (g + " " + price.Currency?.ToUpper()).Trim();
                        }
                        else
                        {
                            entry.Price = (p + " " + price.Currency?.ToUpper()).Trim();
                        }
                        // With a limit of 500, a price of 600 clears shipping but a price of
                        // exactly 500 keeps it. Setting null replaces only this entry's reference
                        // to the shared list.
                        if (freeFreightLimit > 0 && price.CustomerGrossPrice > freeFreightLimit)
                        {
                            // free shipping for this product, since it'll qualify
                            entry.Shipping = null;
                        }
                    }
                }

                SerializeFeed(feed, fileName);
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                var key = GetConcurrencyKey(customerNo, culture, fileName);
                IsRunning.TryRemove(key, out var dt);
            }
        }

        private static string _GetErpService(eShopConfiguration configuration, string internalServiceName)
        {
            // Drops the "Galbemex" prefix (8 characters) of the client type name to form the service prefix.
            string serviceInterface = configuration.GeneralConfiguration.ClientType.ToString().Substring(8);
            return $"{serviceInterface}.{internalServiceName}";
        }

        /// <summary>
        /// Sends the dictionary under PriceList, keyed by article number, to the Article service's
        /// GetPrice with a 600000 ms (10 minute) timeout. It returns null for null input, for no
        /// response, or when the reply's PriceList is not such a dictionary.
        /// </summary>
        public static Dictionary<string, ArticlePrice> GetAgreedPrice(eShopClient client, eShopConfiguration configuration, Dictionary<string, ArticlePrice> input)
        {
            if (input != null)
            {
                IMessageBody bodyToSend = new MessageBody();
                bodyToSend["PriceList"] = input;
                bodyToSend["ServiceUrl"] = configuration?.BusinessIntegration?.ServiceUrl;
                bodyToSend["Method"] = PriceCalculationMethod.Standard;
                // The service name is the client type name minus its first eight characters, plus
                // ".Article", which for the business client type gives the same "Business.Article"
                // that GetAllProducts uses.
                var priceResponse = client.SendRequestMessage(bodyToSend, _GetErpService(configuration, "Article"), "GetPrice", 600000);
                if (priceResponse != null)
                {
                    return priceResponse.Body["PriceList"] as Dictionary<string, ArticlePrice>;
                }
            }
            return null;
        }

        public Feed GetProductFeed(string prefix, IUrlProvider urlProvider, eShopConfiguration configuration, string culture)
        {
            var feed = new Feed
            {
                Title = (configuration.Texts["TXT_EVVILIX_TITLE"] as Text)?.TextValues?.DefaultText ?? "Store without title",
                Updated = DateTime.UtcNow
            };
            var module = configuration.Modules["GOOGLE_MERCHANT_FEED"] as Module;

            // A null table throws, so the catch in ProcessRequest releases the concurrency key.
            var articles = GetAllProducts(culture);
            if (articles == null)
                throw new InvalidOperationException("Product list could not be retrieved.");

            if (articles != null && articles.Rows.Count > 0)
            {
                var includeUpdateFromModularDB = configuration.GeneralConfiguration.ClientType == ErpClientType.GalbemexBusiness && articles.Columns.Contains("ChDt");

                var includeUpdateFromXplusoneDB = configuration.GeneralConfiguration.ClientType == ErpClientType.GalbemexGlobal && articles.Columns.Contains("LastUpdate");

                // All product groups are loaded once and then searched for each row.
                var x1PrGroups = configuration.ProductGroup.GetAllProductGroupItems();

                var stockField = module.GetProperty<string>("StockField");
                var brandField = module.GetProperty<string>("BrandField");
                var gtinField = module.GetProperty<string>("GtinField");
                var mpnField = module.GetProperty<string>("MpnField");
                var cno = module.GetProperty<int>("CustomerNo");
                // The shipping options are priced once with the configured CustomerNo, not a
                // customerNo from the request, and every entry shares that same list instance.
                var shippings = module.GetProperty<bool>("IncludeShipping") ? GetShippingAlternatives(cno) : null;
                foreach (DataRow row in articles.Rows)
                {
                    var id = row["Number"].Convert<string>();
                    var name = row["Name"].Convert<string>();
                    ProductGroupItem targetGroup;

                    // Any of the six category columns may match a group's ErpId. The match with
                    // the highest Level wins, so a level-3 match beats a level-1 match.
                    if(configuration.GeneralConfiguration.ClientType == ErpClientType.GalbemexBusiness)
                    {
                        // get lowest level group
                        targetGroup = x1PrGroups.Where(x => x.Enabled && !string.IsNullOrEmpty(x.Name))
                            .Where(x => x.ErpId == row["PrCatNo"].Convert<int>() ||
                                x.ErpId == row["PrCatNo2"].Convert<int>() ||
                                x.ErpId == row["PrCatNo3"].Convert<int>() ||
                                x.ErpId == row["PrCatNo4"].Convert<int>() ||
                                x.ErpId == row["PrCatNo5"].Convert<int>() ||
                                x.ErpId == row["PrCatNo6"].Convert<int>())
                            .OrderByDescending(x => x.Level)
                            .FirstOrDefault();
                    }
                    else
                    {
                        // get lowest level xplusone group
                        var inter = configuration.ProductGroup.IntermediateGroupAdd;
                        var sub = configuration.ProductGroup.SubGroupAdd;
                        // The intermediate and sub group numbers are shifted by configured offsets
                        // before comparing, so InterGroupNo 3 with an offset of 1000 matches group
                        // Id 1003.
                        targetGroup = x1PrGroups.Where(x => x.Enabled && !string.IsNullOrEmpty(x.Name))
                        .Where(x => x.Id == row["MainGroupNo"].Convert<int>() || x.Id == row["InterGroupNo"].Convert<int>() + inter || x.Id == row["SubGroupNo"].Convert<int>() + sub)
                        .OrderByDescending(x => x.Level)
                        .FirstOrDefault();
                    }
                    // Rows without a number, a name or a matched group with a positive Id are
                    // skipped.
                    if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(name) && targetGroup?.Id > 0)
                    {
                        var entry = new Entry
                        {
                            Link = prefix + urlProvider.GetUri(RemoveInvalidXmlSubstrs(name).Trim(), id, targetGroup.Id, "product", culture),
                            ImageLink = prefix + "/ErpImages/" + id,
                            Id = id,
                            Title = RemoveInvalidXmlSubstrs(name)?.Trim(),
                            Shipping = shippings
                        };

                        // The optional field settings name table columns, and a name missing from
                        // the table makes the DataRow indexer throw, which aborts the whole build.
                        if (!string.IsNullOrEmpty(brandField))
                            entry.Brand = RemoveInvalidXmlSubstrs(row[brandField]?.Convert<string>())?.Trim();

                        if (!string.IsNullOrEmpty(gtinField))
                            entry.Gtin = RemoveInvalidXmlSubstrs(row[gtinField]?.Convert<string>())?.Trim();

                        if (!string.IsNullOrEmpty(mpnField))
                            entry.MPN = RemoveInvalidXmlSubstrs(row[mpnField]?.Convert<string>())?.Trim();

                        if (!string.IsNullOrEmpty(stockField))
                        {
                            // Any stock value above zero counts as in stock.
                            if (row[stockField].Convert<double>() >0)
                            {
                                entry.Availablity = "in stock";
                            }
                            else
                            {
                                entry.Availablity = "out of stock";
                            }
                        }
                            
                        var level = targetGroup;
                        // Walks up from the leaf group, putting each title in front: leaf "Shoes"
                        // gives "Shoes > ", then parent "Clothing" gives "Clothing > Shoes > ".
                        // The loop stops at a parent that is not a group or has Id 0.
                        do
                        {
                            var groupText = level.Title?.TextValues?.GetText(culture) ?? level.Title?.Localized(false, null) ?? level.Name;
                            entry.ProductType = $"{groupText} > {entry.ProductType}";
                            level = level.Parent;
                        } while (level is ProductGroupItem x1grp && x1grp.Id > 0);
                        // Trimming the trailing separator leaves "Clothing > Shoes".
                        entry.ProductType = RemoveInvalidXmlSubstrs(entry.ProductType.Trim(new[] { '>', ' ' }));
                        feed.Entries.Add(entry);
                    }
                }
            }

            return feed;
        }


        /// <summary>
        /// Get freight alternatives that have valid prices, if not, skip it
        /// </summary>
        /// <param name="customerNo">Customer number used for the price lookup</param>
        private static List<Shipping> GetShippingAlternatives(int customerNo)
        {
            // Only enabled freights that have a product number are priced.
            var freights = Domain.Configuration.Freights.Cast<Freight>().Where(x => x.Enabled && !string.IsNullOrEmpty(x.ProductNo)).ToList();

            // Two freights with the same product number make ToDictionary throw, which fails the
            // whole feed build.
            var query = freights.Select(x => new ArticlePrice(x.ProductNo, customerNo, 1)).ToDictionary(x => x.ArticleNo, x => x);
            var pricesByArticleNo = GetAgreedPrice(Domain.eShopClient, Domain.Configuration, query);

            // Each freight starts at its configured price including VAT, and an agreed customer
            // price replaces it when one is returned.
            var priceIncVat = freights.ToDictionary(x => x, x => x.PriceIncVat);
            string currency = null;
            foreach (var freight in freights)
            {
                if (pricesByArticleNo.TryGetValue(freight.ProductNo, out var v))
                {
                    priceIncVat[freight] = v.CustomerGrossPrice.Convert<double>();
                    // The currency comes from the last priced freight that has one.
                    currency = v.Currency?.ToUpper() ?? currency;
                }
            }

            // Freights priced at zero or less are dropped. The rest are sorted by SortOrder from
            // high to low, then by price from low to high.
            var result = freights
                .Where(x => priceIncVat[x] > 0)
                .OrderByDescending(x => x.SortOrder)
                .ThenBy(x => priceIncVat[x])
                .Select(x => new Shipping
                {
                    Service = RemoveInvalidXmlSubstrs(x.Title.Localized(false, x.Name)),
                    Price = priceIncVat[x].ToString("f2", CultureInfo.InvariantCulture) + " " + currency
                }).ToList();

            return result;
        }
        /// <summary>
        /// Returns null after logging on any error, so the feed is then not built.
        /// </summary>
        private DataTable GetAllProducts(string culture = null)
        {
            try
            {
                var body = new MessageBody();
                // The language code is sent only for a non-blank culture.
                if (!string.IsNullOrWhiteSpace(culture))
                    body["LanguageCode"] = culture;

                var clientType = Domain.Resolve<eShopConfiguration>().GeneralConfiguration.ClientType;
                // The article service is chosen by client type, each with a 120000 ms (2 minute)
                // timeout.
                if (clientType == ErpClientType.GalbemexBusiness)
                    return ExecuteDataRequest(body, "Business.Article", "GetArticles", 120000);

                return ExecuteDataRequest(body, "Global.Article", "GetArticles", 120000);
            }
            catch (Exception ex)
            {
                Logging.Log(LogContent.Exception, "GetAllProducts Error " + ex.Message, ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// Execute a service request by using eShopclient to execute.
        /// The body must be null or contain a correct body for the spesified service.method call.
        /// Returns the DataTable found under the key "Data" of the response body.
        /// </summary>
        /// <param name="body">Request body, or null</param>
        /// <param name="service">Service name, eg. Business.Article</param>
        /// <param name="method">Method name, eg. GetArticles</param>
        /// <param name="timeout">Maximum time in milliseconds to wait for response</param>
        /// <param name="startRecord">Start record or null</param>
        /// <param name="maxRecords">Max records to return or null</param>
        public DataTable ExecuteDataRequest(IMessageBody body, string service, string method, int timeout, int? startRecord = null, int? maxRecords = null)
        {
            if (body == null)
                body = new MessageBody();

            // Paging keys are added only when their values are given.
            if (startRecord.HasValue)
                body["StartRecord"] = startRecord.Value;

            if (maxRecords.HasValue)
                body["MaxRecords"] = maxRecords.Value;

            // The response is disposed when this block ends.
            using (var response = Domain.Resolve<eShopClientAccessor>().eShopClient.SendRequestMessage(body, service, method, timeout))
            {
                if (response == null)
                {
                    Logging.Log(LogContent.Error, $"No response from {service}.{method}");
                    return null;
                }

                // Any non-zero error code is logged together with its message, and null is
                // returned.
                if (response.Head.ErrorCode != 0)
                {
                    Logging.Log(LogContent.Error, $"Error received from {service}.{method}, error code: {response.Head.ErrorCode}", response.Head.ErrorMessage);
                    return null;
                }

                if (response.Body?["Data"] is DataTable dt)
                {
                    return dt;
                }
            }

            return null;
        }
    }
}
