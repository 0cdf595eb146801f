/*
 * Answers typeahead requests from a WebForms page that outputs plain JSON. The f parameter picks a
 * handler from a fixed name table, and each handler serialises its results straight to the
 * response and ends it. "quicksearch" fetches matching articles through FindArticles and labels
 * them "number - name". "findgroup" matches the query words against enabled product group titles
 * and their level-2 parent titles. Both cap results at 12 unless the TYPEAHEAD_PRODUCTS or
 * TYPEAHEAD_GROUPS module supplies its own Limit.
 */
namespace Evvilix.eShop.Web.eShop.Pages.Action
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;
    using System.Web;
    using System.Web.UI;

    using Evvilix.eShop.Web.Base;
    using Evvilix.eShop.Web.Business;
    using Evvilix.eShop.Web.Erp;
    using Evvilix.Sys.Lib.Collection;
    using Evvilix.Sys.Lib.Convert;
    using Evvilix.Sys.Lib.Data;
    using Evvilix.Sys.Lib.Messaging;
    using Evvilix.eShop.Web.Base.Extensions;
    using Evvilix.eShop.Web.Base.Plugins.Providers;

    /// <summary>
    /// The SearchAutocomplete900 class
    /// </summary>
    public class SearchAutocomplete900 : BaseContentPage
    {
        /// <summary>
        /// MasterPageFile may only be changed during PreInit, so it is cleared here to keep master
        /// page markup out of the JSON.
        /// </summary>
        protected override void OnPreInit(EventArgs e)
        {
            base.OnPreInit(e);

            // do not use master page to output plain JSON
            MasterPageFile = null;
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // The handler name is matched case-sensitively, so f=QuickSearch gets 404 while
            // f=quicksearch runs.
            if (Request["f"] != null && this._methodDictionary.ContainsKey(Request["f"]))
            {

                // execute target function
                this._methodDictionary[Request["f"]].Invoke(Request, Response);
            }
            else
            {
                // function not found!
                Response.StatusCode = 404;
                Response.StatusDescription = "File Not Found";
            }
        }

        private static void QuickSearch(HttpRequest request, HttpResponse response)
        {
            int limit = 12;
            {
                // overload limit from configuration module
                Lib.Configuration.Module module = Domain.Configuration.Modules["TYPEAHEAD_PRODUCTS"] as Lib.Configuration.Module;
                // If the module's Limit is 0 or less, FindArticles sends no MaxRecords and the
                // service decides the count.
                if (module != null)
                {
                    limit = module.GetProperty<int>("Limit");
                }
            }

            // create typeahead result set
            List<TypeaheadResult> resultSet = new List<TypeaheadResult>();

            // find all related articles
            foreach (DataRow article in FindArticles(0, request["q"], limit, 0).Rows)
            {
                string name = $"{article["Name"]}";
                string number = $"{article["Number"]}";

                if (!string.IsNullOrEmpty(name))
                {
                    // Each label joins number and name, e.g. "4711 - Chair". Group 0 is passed to
                    // the URL provider because no group is looked up here.
                    resultSet.Add(new TypeaheadResult(number + " - " + name)
                    {
                        number = number,
                        url = Domain.Resolve<IUrlProvider>().GetUri(article["Name"].Convert<string>(), article["Number"].Convert<string>(), 0, "product")
                    });
                }
            }

            // Output result
            response.WriteJson(resultSet);
        }

        /// <summary>
        /// Candidates come from GetAllProductGroupItems, with no user-group filter, and every query
        /// word must occur in the title plus the parent title. A space is appended before the
        /// split, so the last term is always empty and matches anything. "red chair" gives "red",
        /// "chair" and "", and an empty query matches every enabled group.
        /// </summary>
        private static void FindGroup(HttpRequest request, HttpResponse response)
        {
            // create typeahead result set
            List<TypeaheadResult> resultSet = new List<TypeaheadResult>();

            // create search array by split words by space
            // => search must words matched

            string[] searchArray = $"{request["q"]} ".ToLowerInvariant().Split(' ');

            // find all matching groups
            foreach (Lib.Configuration.ProductGroupItem group in Domain.Configuration.ProductGroup.GetAllProductGroupItems())
            {
                if (group.Id > 0 && group.Enabled)
                {
                    string title = group.Title.Localized(false, group.Name);
                    string parentTitle = null;

                    // the group have parent and research only 2 level => get parent name 
                    // the search support group name and it's parents name for searching
                    if (group.Parent.Id > 0 && group.Parent.Level == 2)
                    {
                        // Only a level-2 parent adds its title to the searched text and the label;
                        // for other parents the label stays null.
                        parentTitle = group.Parent.Title.Localized(false, group.Parent.Name);
                    }

                    // collect search combination into one string
                    string searchInString = $"{title}{parentTitle}";

                    // valid result when all search term are matched
                    if (searchArray.Any(x => !searchInString.ToLowerInvariant().Contains(x.Trim())) == false)
                    {
                        // The group URL passes the group id both as text and as the group number.
                        resultSet.Add(new TypeaheadResult(title)
                        {
                            label = parentTitle,
                            url = Domain.Resolve<IUrlProvider>().GetUri($"{title}", $"{group.Id}", group.Id, "group"),
                            number = $"{group.Id}"
                        });
                    }
                }
            }

            // The limit is applied after all matches are collected. A Limit of 0 makes Take return
            // no items, so the output is [].
            int limit = 12;
            {
                // overload limit from configuration module
                Lib.Configuration.Module module = Domain.Configuration.Modules["TYPEAHEAD_GROUPS"] as Lib.Configuration.Module;
                if (module != null)
                {
                    limit = module.GetProperty<int>("Limit");
                }
            }

            // Output result
            response.WriteJson(resultSet.Take(limit));
        }

        /// <summary>
        /// Builds the quick-search request for the ERP article service and returns its result
        /// table. SEARCHVALUE, MaxRecords and StartRecord are added only when non-empty or
        /// positive.
        /// </summary>
        public static DataTable FindArticles(int group, string searchValue, int maxRecords = 0, int startRecord = 0)
        {
            MessageBody requestBody = new MessageBody();
            // Main is read straight from the domain and supplies the language code.
            Main main = Domain.MainClass;

            // initial request object
            if (!string.IsNullOrEmpty(searchValue))
            {
                requestBody["SEARCHVALUE"] = searchValue;
            }

            // ERP integration
            if (Domain.Configuration.GeneralConfiguration.ClientType == Lib.Configuration.ErpClientType.GalbemexBusiness)
            {
                // Business clients send allowed groups only when group restriction is not ignored
                // and the list is non-empty.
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
                    // For the other client types, ApplyAllowedProductGroups puts the allowed
                    // groups into the message.
                    ErpArticleDataClass.ApplyAllowedProductGroups(requestBody, groups);
                }
            }

            // ... append language code to get localized text for texts
            requestBody["LanguageCode"] = main.Library.CurrentCulture;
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

            // When set, the session attribute global_product_filter becomes the Conditions filter.
            string filter = Domain.MainClass.GetAttribute<string>("session", "global_product_filter");
            if (!string.IsNullOrEmpty(filter))
            {
                requestBody["Conditions"] = new FilterElements(new FilterExpression(filter));
            }

            // execute request
            if (Domain.Configuration.GeneralConfiguration.ClientType == Lib.Configuration.ErpClientType.GalbemexBusiness)
            {
                // The service name and the data class depend on the client type; the remaining
                // arguments are identical.
                return BusinessBaseDataClass.ExecuteDataRequest(requestBody, "Business.Article", "GetArticles", 5000, null, null);
            }

            return ErpBaseDataClass.ExecuteDataRequest(requestBody, "Global.Article", "GetArticles", 5000, null, null);
        }

        /// <summary>
        /// Maps f values to handlers. The table is built per page instance and uses the default,
        /// case-sensitive comparer.
        /// </summary>
        private readonly Dictionary<string, Action<HttpRequest, HttpResponse>> _methodDictionary = new Dictionary<string, Action<HttpRequest, HttpResponse>>
                                                                                                       {
                                                                                                           { "quicksearch", QuickSearch },
                                                                                                           { "findgroup", FindGroup }
                                                                                                       };
    }

    /// <summary>
    /// The property names are serialised as the lower-case JSON keys value, label, number and url.
    /// </summary>
    public class TypeaheadResult
    {
        #region Properties (4) 

        public string value { get; set; }

        public string label { get; set; }

        public string number { get; set; }

        public string url { get; set; }

        #endregion Properties 

        #region Constructors (1) 

        public TypeaheadResult()
        {
        }

        public TypeaheadResult(string _value, string _label = "")
        {
            this.value = _value;
            this.label = _label;
        }

        #endregion Constructors 
    }

    public static class HttpExtensions
    {
        #region Methods (1) 

        // Public Static Methods (1) 

        public static void WriteJson<T>(this HttpResponse response, T thingToWrite)
        {
            // Clear discards anything already buffered, so the response holds only the JSON. End
            // then stops the request, which ASP.NET does by throwing ThreadAbortException, so code
            // after the call does not run.
            response.Clear();

            response.AddHeader("Content-type", "application/json");
            System.Web.Script.Serialization.JavaScriptSerializer _serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            string _jsonString = _serializer.Serialize(thingToWrite);

            response.Write(_jsonString);
            response.Flush();
            response.End();
        }

        #endregion Methods 
    }
}
