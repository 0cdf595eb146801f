/*
 * Answers storefront search autocomplete with JSON. For the query it fetches up to five articles
 * through FindArticles and links each one to its deepest matching enabled product group. It then
 * adds each enabled group from the session user's group items whose title text contains every
 * query word. FindArticles builds a quick-search message and sends it to the Business or the
 * Global article service, depending on the configured ERP client type. Results come back as
 * SearchAutocompleteResult entries typed "product" or "group".
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Mvc;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Extensions;
using Evvilix.eShop.Web.Base.Plugins.Providers;
using Evvilix.eShop.Web.Business;
using Evvilix.eShop.Web.Erp;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Messaging;

namespace Evvilix.eShop.Web.eShop.Controllers
{
    /// <summary>
    /// The lower-case property names become the JSON keys of each entry.
    /// </summary>
    public class SearchAutocompleteResult
    {
        public SearchAutocompleteResult() { }
        public SearchAutocompleteResult(string _value, string _label = "")
        {
            value = _value;
            label = _label;
        }

        #region Properties (5)

        public string value { get; set; }

        public string label { get; set; }

        /// <summary>
        /// Holds the article number for products and the group id as text for groups.
        /// </summary>
        public string number { get; set; }

        public string url { get; set; }

        public string type { get; set; }

        #endregion Properties
    }

    [RoutePrefix("SearchAutocomplete")]
    public class SearchAutocompleteController : Controller
    {
        private readonly IUrlProvider urlProvider;
        private readonly eShopConfiguration eShopConfiguration;
        private readonly eShopSession session;

        public SearchAutocompleteController(IUrlProvider urlProvider, eShopConfiguration eShopConfiguration, eShopSession session)
        {
            this.urlProvider = urlProvider;
            this.eShopConfiguration = eShopConfiguration;
            this.session = session;
        }

        /// <summary>
        /// With the prefix, the action answers at SearchAutocomplete and reads the query from q,
        /// e.g. SearchAutocomplete?q=red+chair.
        /// </summary>
        [Route("")]
        public ActionResult Search(string q)
        {
            // The group search needs the session user's groups, so without a session nothing is
            // searched.
            if (session == null)
            {
                return HttpNotFound();
            }

            // create typeahead result set
            var resultSet = new List<SearchAutocompleteResult>();

            // At most five articles are requested. A null table from the backend ends the request
            // with 404, so no groups are returned either.
            using (var articlesDataTable = FindArticles(0, q, 5))
            {
                if (articlesDataTable == null)
                {
                    return HttpNotFound();
                }
                // All product groups are loaded once, before the row loop. Only the later group
                // search filters by the user's groups.
                var groups = eShopConfiguration.ProductGroup.GetAllProductGroupItems();

                // find all related articles
                foreach (DataRow article in articlesDataTable.Rows)
                {
                    string name = $"{article["Name"]}";

                    if (!string.IsNullOrEmpty(name))
                    {
                        //Find article group
                        var group = 0;
                        // A Business client matches the six category columns against ErpId. Among
                        // the matches, the highest Level comes first, and the first enabled group
                        // with a positive Id wins, else 0. For example, categories 10 at level 1
                        // and 42 at level 3, both enabled, pick the group with ErpId 42.
                        if (eShopConfiguration.GeneralConfiguration.ClientType == ErpClientType.GalbemexBusiness)
                        {
                            group = groups.Where(x => x.ErpId == article["PrCatNo"].Convert<int>()
                                                        || x.ErpId == article["PrCatNo2"].Convert<int>()
                                                        || x.ErpId == article["PrCatNo3"].Convert<int>()
                                                        || x.ErpId == article["PrCatNo4"].Convert<int>()
                                                        || x.ErpId == article["PrCatNo5"].Convert<int>()
                                                        || x.ErpId == article["PrCatNo6"].Convert<int>())
                                            .OrderByDescending(x => x.Level)
                                            .FirstOrDefault(x => x.Enabled && x.Id > 0)?.Id ?? 0;
                        }
                        else
                        {
                            // Other clients match MainGroupNo directly and shift the inter- and
                            // sub-group numbers into the Id range by the configured offsets. With
                            // an IntermediateGroupAdd of 1000, InterGroupNo 3 matches group Id
                            // 1003.
                            var interGroupAdd = eShopConfiguration.ProductGroup.IntermediateGroupAdd;
                            var subGroupAdd = eShopConfiguration.ProductGroup.SubGroupAdd;
                            group = groups.Where(x => x.Id == article["MainGroupNo"].Convert<int>()
                                                    || x.Id == article["InterGroupNo"].Convert<int>() + interGroupAdd
                                                    || x.Id == article["SubGroupNo"].Convert<int>() + subGroupAdd)
                                        .OrderByDescending(x => x.Level)
                                        .FirstOrDefault(x => x.Enabled && x.Id > 0)?.Id ?? 0;
                        }

                        // The chosen group, or 0, goes into the product URL.
                        resultSet.Add(new SearchAutocompleteResult(name)
                        {
                            number = $"{article["Number"]}",
                            url = urlProvider.GetUri(article["Name"].Convert<string>(), article["Number"].Convert<string>(), group, "product"),
                            label = null,
                            type = "product"
                        });
                    }
                }
            }

            // create search array by split words by space
            // => search must words matched

            string[] searchArray = (q ?? string.Empty).ToLowerInvariant().Split(' ');

            // find all matching groups
            foreach (ProductGroupItem group in eShopConfiguration.ProductGroup.GetProductGroupItems(session.User.UserGroups))
            {
                // The query was lower-cased and split on single spaces. So "red  chair" yields an
                // empty term, and a null or empty query yields one empty term, which every title
                // contains.
                if (group.Id > 0 && group.Enabled)
                {
                    var title = group.Title.Localized(false, group.Name);
                    string parentTitle = null;

                    // the group have parent => get parent name
                    // the search support group name and it's parents name for searching
                    if (group.Parent?.Id > 0)
                    {
                        // Any parent with a positive Id adds its title. The two titles are joined
                        // without a separator, so "Chairs" under "Office" gives "chairsoffice",
                        // which also matches the term "soff".
                        parentTitle = group.Parent.Title.Localized(false, group.Parent.Name);
                    }

                    // collect search combination into one string
                    var searchInString = $"{title}{parentTitle}";

                    // valid result when all search term are matched
                    if (!searchArray.Any(x => !searchInString.ToLowerInvariant().Contains(x.Trim())))
                    {
                        // A group entry carries its parent title as label and links by group id,
                        // with no article number.
                        resultSet.Add(new SearchAutocompleteResult(title)
                        {
                            label = parentTitle,
                            url = urlProvider.GetUri(title, null, group.Id, "group"),
                            number = $"{group.Id}",
                            type = "group"
                        });
                    }
                }
            }

            // AllowGet is needed because MVC's JsonResult rejects GET requests by default.
            return Json(resultSet, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Builds a quick-search message for the ERP article service and returns its table.
        /// SEARCHVALUE, MaxRecords and StartRecord are sent only when non-empty or positive, so 0
        /// leaves the limit and the offset to the service.
        /// </summary>
        private DataTable FindArticles(int group, string searchValue, int maxRecords = 0, int startRecord = 0)
        {
            MessageBody requestBody = new MessageBody();
            // A new Main is created when the domain has none; it is used only for the language
            // code below.
            Main main = Domain.MainClass ?? Main.Create();

            // initial request object
            if (!string.IsNullOrEmpty(searchValue))
            {
                requestBody["SEARCHVALUE"] = searchValue;
            }

            // ERP integration
            if (eShopConfiguration.GeneralConfiguration.ClientType == ErpClientType.GalbemexBusiness)
            {
                // Allowed groups are sent only when the configuration does not ignore them and the
                // list is non-empty. An empty list therefore adds no group restriction.
                if (Domain.Configuration.BusinessIntegration.IgnoreProductGroupsInArticleSearch == false)
                {
                    List<int> groups = BusinessArticleDataClass.GetAllowedProductGroups(null);
                    // add allow group list
                    if (groups != null && groups.Count > 0)
                    {
                        requestBody["AllowProductGroups"] = groups;
                    }
                }
            }
            else
            {
                ErpArticleDataClass.AllowedProductGroups groups = ErpArticleDataClass.GetAllowedProductGroups(null);
                // add allow group list
                if (groups != null)
                {
                    // Other clients let ApplyAllowedProductGroups write the allowed groups into
                    // the message.
                    ErpArticleDataClass.ApplyAllowedProductGroups(requestBody, groups);
                }
            }

            // ... append language code to get localized text for texts
            requestBody["LanguageCode"] = main?.Library?.CurrentCulture;
            // The null-conditional chain sends a null language code when Main or its library is
            // missing.
            requestBody["QuickSearch"] = true;

            // set max record if any to limit amount of output
            if (maxRecords > 0)
            {
                requestBody["MaxRecords"] = maxRecords;
            }
            
            if (startRecord > 0)
            {
                requestBody["StartRecord"] = startRecord;
            }

            // A product filter stored in the session attribute global_product_filter becomes the
            // request's Conditions.
            string filter = Domain.MainClass.GetAttribute<string>("session", "global_product_filter");
            if (!string.IsNullOrEmpty(filter))
            {
                requestBody["Conditions"] = new FilterElements(new FilterExpression(filter));
            }

            // execute request
            if (Domain.Configuration.GeneralConfiguration.ClientType == ErpClientType.GalbemexBusiness)
            {
                // Both client types call GetArticles with the same arguments; only the service
                // name and the data class differ.
                return BusinessBaseDataClass.ExecuteDataRequest(requestBody, "Business.Article", "GetArticles", 5000, null, null);
            }

            return ErpBaseDataClass.ExecuteDataRequest(requestBody, "Global.Article", "GetArticles", 5000, null, null);
        }
    }
}
