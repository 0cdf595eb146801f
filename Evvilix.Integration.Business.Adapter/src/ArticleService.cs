/*
 * Registers eight business methods with the fusion server and answers each by querying the
 * session's database: article lists, single and listed prices, stock, currency data, product
 * groups with texts, quantity discounts, single column values and web visibility. Handlers fetch
 * the database through BusinessAdapter.GetDatabase, throw a DatabaseConnectionException when it is
 * null, read their arguments from the request body and write results into the response body. All
 * price lookups pass through FillAgreedPrice, which calls either a stored procedure or a pricing
 * service client chosen by database version. Static fields keep reflected credential types and
 * per-URL admin passwords across requests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Text.RegularExpressions;

using Evvilix.eShop.Lib.Configuration;
using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Data.DbModel;
using Evvilix.Sys.Lib.Data.Sql;
using Evvilix.Sys.Lib.Globalization;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;
using Service530 = Evvilix.Integration.Business.Adapter.Service530;
using Service1110 = Evvilix.Integration.Business.Adapter.Service1110;
using Service1401 = Evvilix.Integration.Business.Adapter.Service1401;
using System.Collections.Concurrent;
using Galbemex.Business.Core.RegEx.Posix;

namespace Evvilix.Integration.Business.Adapter
{
    /// <summary>
    /// Handles article-realted requests
    /// </summary>
    public class ArticleService : AdapterService
    {
        /* Cached reflection of client library for service 11.10 and 14.01, and credential type and apply method. */
        private static Assembly m_clientAssembly110 = null;
        /// <summary>
        /// Reflected Apply(ClientCredentials) method of the loaded credential type. The two
        /// LoadClientLib methods return early while it is non-null, so it also serves as their
        /// loaded marker.
        /// </summary>
        private static MethodInfo m_applyMethod = null;
        /// <summary>
        /// Credential type instantiated through Activator with a Guid, an empty string, the user
        /// name admin and the cached password, in the order the 11.10 and 14.01 price calls pass
        /// them.
        /// </summary>
        private static Type m_credentialType = null;

        // Cached service admin passwords per service URL
        private static readonly ConcurrentDictionary<string, string> svcAdminCache = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Passed with RegexOptions.Singleline to TextTokenizer.Match in GetSvcAdminPassword; the
        /// match, or an empty string when it yields null, becomes the cached password.
        /// </summary>
        private const string Pattern = "[A-Z][A-Z0-9]*)\u0008[^>]*>(.*?)";

        /// <summary>
        /// Creates a new instance of this service
        /// </summary>
        /// <param name="server">The server reference</param>
        /// <param name="parent">The parent adapter</param>
        public ArticleService(IFusionServer server, BusinessAdapter parent)
            : base("Business.Article", server)
        {
            // Get prices
            this.AddMethod("GetPrice", "BusinessReader", typeof(IMessageBody), delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
				{
					// Each registration pairs a method name, the string BusinessReader, an
					// expected body type and a delegate that only forwards to the static handler
					// of the same name.
					GetPrice(request, response, adapterService, session);
				}
				, true);
            // Gets stocks
            this.AddMethod("GetStock", "BusinessReader", typeof(IMessageBody), delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
				{
					GetStock(request, response, adapterService, session);
				}
				, true);
            // Get articles
            this.AddMethod("GetArticles", "BusinessReader", typeof(IMessageBody), delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
				{
					GetArticles(request, response, adapterService, session);
				}
				, true);
            // Get information about a currency
            this.AddMethod("GetCurrencyInfo", "BusinessReader", typeof(IMessageBody), delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
				{
					GetCurrencyInfo(request, response, adapterService, session);
				}
				, true);
            // Get product group texts
            this.AddMethod("GetProductGroups", "BusinessReader", null, delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
				{
					// GetProductGroups registers null as its body type because the handler reads
					// nothing from the request.
					GetProductGroups(request, response, adapterService, session);
				}
				, true);
            // Retrieve (only) articles reduced in price right now
            this.AddMethod("GetArticleDiscount", "BusinessReader", typeof(IMessageBody), delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
				{
					GetArticleDiscount(request, response, adapterService, session);
				}
				, true);
            this.AddMethod("GetArticleValue", "BusinessReader", typeof(IMessageBody), delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
				{
					GetArticleValue(request, response, adapterService, session);
				}
				, true);
            // Is a product active for sales on the web ?
            this.AddMethod("GetArticleShowOnWeb", "BusinessReader", typeof(IMessageBody), delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
				{
					GetArticleShowOnWeb(request, response, adapterService, session);
				}
				, true);
        }

        /// <summary>
        /// Checks if a product is flagged as visible for sale on the web
        /// </summary>
        /// <param name="request">Message from client</param>
        /// <param name="response">Reply to client</param>
        /// <param name="adapterservice">The adapter (this) calling the method</param>
        /// <param name="session">Active fusion session</param>
        private static void GetArticleShowOnWeb(IMessage request, IMessage response, AdapterService adapterservice, IFusionSession session)
        {
            // Without a response to fill, nothing is queried. ProdNo is passed to the query as
            // found, including null.
            if (response != null)
            {
                var database = BusinessAdapter.GetDatabase(session);
                if (database == null)
                    throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);

                var productNo = request.Body.Get<String>("ProdNo", null);
                var queryBuilder = new QueryBuilder("SELECT ProdPro AS ShowOnWeb FROM Prod WHERE ProdNo = @ProdNo");

                // ExecuteScalar yields the ProdPro value of the matching row, or null when no
                // product matches. Both null and -1 end in a QueryExecutionException carrying the
                // database's last error.
                object showOnWeb = database.ExecuteScalar(queryBuilder.ToString(), "@ProdNo", productNo);
                var customerShows = 1; // 1 = Sales on Web

                if (showOnWeb != null && (int)showOnWeb != -1)
                {
                    // Only bit 1 of ProdPro is tested: 5 (binary 101) gives true and 4 (binary
                    // 100) gives false. The bool is stored converted to an int.
                    var productActiveForSalesOnWeb = ((int)showOnWeb & customerShows) == customerShows;
                    response.Body["ShowOnWeb"] = productActiveForSalesOnWeb.Convert<int>(0);
                }
                else
                    throw new QueryExecutionException(database.LastError);
            }
        }

        /// <summary>
        /// Get the price for one product
        /// </summary>
        /// <param name="request">Message from client</param>
        /// <param name="response">Reply to client</param>
        /// <param name="adapterservice">The adapter (this) calling the method</param>
        /// <param name="session">Active fusion session</param>
        private static void GetPrice(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            if (response != null)
            {
                Database database = BusinessAdapter.GetDatabase(session);
                if (database == null)
                    throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);

                // ServiceUrl and Method steer FillAgreedPrice. An empty URL or the word Custom
                // selects a stored procedure, and Method defaults to Internal, the only value that
                // lets a pricing service be used.
                string serviceUrl = request.Body.Get<string>("ServiceUrl", null);
                PriceCalculationMethod method = request.Body.Get<PriceCalculationMethod>("Method", PriceCalculationMethod.Internal);

                //Fill single price:
                var price = request.Body.Get<Evvilix.eShop.Lib.ArticlePrice>("Price", null);
                // A single Price takes precedence. When it is present, PriceList is ignored and a
                // failed lookup throws with the article number.
                if (price != null)
                {
                    if (!FillAgreedPrice(database, price, serviceUrl, method))
                        throw new BusinessAdapterException(ErrorMessages.UnableToGetPrice, price.ArticleNo);
                    response.Body["Price"] = price;
                    return;
                }
                //Fill price list:
                var priceList = request.Body.Get<IDictionary>("PriceList", null);
                // Each ArticlePrice in the dictionary is filled in place, so the same dictionary
                // is returned with updated entries. When neither Price nor PriceList is present,
                // the response body is left untouched.
                if (priceList != null)
                {
                    //If one or more prices cannot be fetched, it will still return
                    //the list. This is needed since it is used in quick order as well
                    foreach (Evvilix.eShop.Lib.ArticlePrice item in priceList.Values)
                        FillAgreedPrice(database, item, serviceUrl, method);

                    response.Body["PriceList"] = priceList;
                }
            }
        }

        /// <summary>
        /// Gets the stock for one product
        /// </summary>
        /// <param name="request">Message from client</param>
        /// <param name="response">Reply to client</param>
        /// <param name="adapterService">The adapter (this) calling the method</param>
        /// <param name="session">Active fusion session</param>
        private static void GetStock(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            if (response != null)
            {
                Database database = BusinessAdapter.GetDatabase(session);
                if (database == null)
                    throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);

                // A request without a Stock object gets no answer and raises no error.
                var stock = request.Body.Get<Evvilix.eShop.Lib.ArticleStock>("Stock", null);

                // Get stock information
                if (stock != null)
                {
                    // FillStock fills the stock object in place. Its false result covers a missing
                    // article number, a missing query template, an invalid exclusion list and a
                    // product with no row, and all of these raise the same exception.
                    if (FillStock(database, stock))
                    {
                        response.Head.ErrorCode = 0;
                        response.Body["Stock"] = stock;
                    }
                    else
                    {
                        throw new BusinessAdapterException(ErrorMessages.UnableToGetStock, stock.ArticleNo);
                    }
                }
            }
        }

        /// <summary>
        /// Gets information about a specific currency
        /// </summary>
        /// <param name="request">Message from client</param>
        /// <param name="response">Reply to client</param>
        /// <param name="adapterService">The adapter (this) calling the method</param>
        /// <param name="session">Active fusion session</param>
        private static void GetCurrencyInfo(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            Database database = BusinessAdapter.GetDatabase(session);
            if (database == null)
                throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);

            // Currency is read with the indexer and an as-cast, so a non-string value becomes
            // null. A null or empty currency leaves the response untouched without an error.
            var currency = request.Body["Currency"] as String;

            // Get currency information
            if (!string.IsNullOrEmpty(currency))
            {
                // Calls the database overload further down, whose null result means no row matched
                // the ISO code.
                var currencyInfo = GetCurrencyInfo(database, currency);
                if (currencyInfo != null)
                {
                    response.Head.ErrorCode = 0;
                    response.Body["CurrencyInfo"] = currencyInfo;
                }
                else
                {
                    throw new BusinessAdapterException(ErrorMessages.UnableToGetCurrencyInfo, currency);
                }
            }
        }

        /// <summary>
        /// Gets all product groups and their texts
        /// </summary>
        /// <param name="request">Message from client</param>
        /// <param name="response">Reply to client</param>
        /// <param name="adapterService">The adapter (this) calling the method</param>
        /// <param name="session">Active fusion session</param>
        private static void GetProductGroups(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            Database database = BusinessAdapter.GetDatabase(session);
            if (database == null)
                throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);

            // Language mappings turn each text row's Lang value into the ISO culture name written
            // to its Culture column.
            LanguageMappings languageMappings = BusinessAdapter.GetLanguageMappings(session);

            // Get product group texts, translate language code to ISO name
            using (Reader reader = database.GetReader("qry_ProductGroupTexts"))
            {
                // A null reader for the texts query is passed over silently, while a null reader
                // for the groups query below throws.
                if (reader != null)
                {
                    try
                    {
                        var textTable = reader.GetDataTable("Texts");

                        if (textTable != null)
                        {
                            foreach (DataRow textRow in textTable.Rows)
                            {
                                object languageCode = textRow.GetValue("Lang");
                                string languageName = languageMappings.GetLanguageIsoByLanguageCode(languageCode);
                                textRow.SetValue("Culture", languageName, true);
                            }
                        }

                        // The text table is written even when GetDataTable returned null.
                        response.Body["Texts"] = textTable;
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
            }

            // Get product groups
            using (Reader reader = database.GetReader("qry_ProductGroups"))
            {
                if (reader != null)
                {
                    try
                    {
                        var groupTable = reader.GetDataTable("Groups");

                        // Simplify image and file name, if required
                        if (groupTable != null && groupTable.Rows != null)
                        {
                            foreach (DataRow groupRow in groupTable.Rows)
                            {
                                // Prepare product group picture path
                                string picturePath = groupRow["PictFNm"] as string;
                                string textFilePath = groupRow["NoteNm"] as string;
                                // Both file columns are cut down to the file name, kept behind its
                                // product folder when there is one. For example, a path ending in
                                // \Pictures\F0042\shoe.png becomes F0042\shoe.png.
                                groupRow["PictFNm"] = ExtractUsePath(picturePath);
                                groupRow["NoteNm"] = ExtractUsePath(textFilePath);
                            }

                            // AcceptChanges commits the rewritten values so the rows no longer
                            // carry a modified state when sent.
                            groupTable.AcceptChanges();
                        }

                        response.Body["Groups"] = groupTable;
                        // Only the groups part sets ErrorCode 0, once the groups table has been
                        // placed in the response.
                        response.Head.ErrorCode = 0;
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
                else
                    throw new QueryExecutionException(ErrorMessages.QueryExecutionFailed);
            }
        }

        /// <summary>
        /// Get articles
        /// </summary>
        /// <param name="request">Message from client</param>
        /// <param name="response">Reply to client</param>
        /// <param name="adapterService">The adapter (this) calling the method</param>
        /// <param name="session">Active fusion session</param>
        private static void GetArticles(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            Database database = BusinessAdapter.GetDatabase(session);
            if (database == null)
                throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);

            LanguageMappings languages = BusinessAdapter.GetLanguageMappings(session);

            // Get request parameters
            int startRecord = request.Body["StartRecord"].Convert<int>(0);
            // Both paging values default to 0. The reader is asked for StartRecord + MaxRecords
            // rows and GetDataTable for MaxRecords rows from StartRecord; for example, 20 and 10
            // ask the reader for 30.
            int maxRecord = request.Body["MaxRecords"].Convert<int>(0);
            string addOnArticle = request.Body["AddonArticle"] as string;
            string searchField = request.Body["SearchField"] as string;
            string searchValue = request.Body["SearchValue"] as string;
            List<int> allowedGroups = request.Body["AllowProductGroups"] as List<int>;
            // FreightArticles and QuickSearch only choose the query variant; JoinDelAlt adds the
            // delivery time column and its join.
            bool freightArticles = request.Body.Get<bool>("FreightArticles", false);
            bool joinDelAlt = request.Body.Get<bool>("JoinDelAlt", false);
            var quickSearch = request.Body.Get<bool>("QuickSearch", false);
            string countryCode = request.Body["CountryCode"] as string;
            // Country and language ISO codes are mapped to database codes, with 0 as the
            // conversion default when no mapping results.
            int country = languages.GetCountryCodeByCountryIso(countryCode).Convert<int>(0);
            string languageCode = request.Body["LanguageCode"] as string;
            int language = languages.GetLanguageCodeByLanguageIso(languageCode).Convert<int>(0);

            // Caller-supplied conditions are kept and extended below with search, sort and group
            // filters. A request without conditions starts from an empty set.
            FilterElements predicates = request.Body["Conditions"] as FilterElements;
            if (predicates == null)
                predicates = new FilterElements();

            // Get requested query variant
            QueryDef itemsQuery;
            // Variants are chosen in a fixed order: an add-on article beats freight, freight beats
            // quick search, and the full query is the fallback.
            if (!string.IsNullOrEmpty(addOnArticle))
                itemsQuery = database.Model.GetQuery("qry_Article_AddOn");
            else if (freightArticles)
                itemsQuery = database.Model.GetQuery("qry_Article_Freight");
            else if (quickSearch)
                itemsQuery = database.Model.GetQuery("qry_Article_Search");
            else
                itemsQuery = database.Model.GetQuery("qry_Article_Full");

            // Parameters are kept as alternating name and value entries, starting from the query
            // definition's defaults. The pairs below are appended, and the list is flattened into
            // an array for the reader.
            List<Object> parameters = itemsQuery.GetDefaultParams();

            // Postprocess parameter list
            if (!string.IsNullOrEmpty(addOnArticle))
            {
                // Only the add-on variant receives @Country and @AddOnProduct.
                parameters.Add("@Country");
                parameters.Add(country);
                parameters.Add("@AddOnProduct");
                parameters.Add(addOnArticle);
            }

            // @LanguageId is passed to every variant.
            parameters.Add("@LanguageId");
            parameters.Add(language);

            // Generate the JOIN part of the query for additional delivery alternative data
            QueryBuilder query = new QueryBuilder(itemsQuery.GetQuery(database.Provider));
            // DeliveryTime is the sum of the three DelAlt time fields. The LEFT OUTER JOIN keeps
            // products that have no DelAlt row.
            if (joinDelAlt)
            {
                query.AddToSelect("DelAlt.AdmTm+DelAlt.DelTm+DelAlt.TanspTm", "DeliveryTime");
                query.AddToFrom(" LEFT OUTER JOIN DelAlt ON DelAlt.ProdNo = Prod.ProdNo");
            }

            // Parse a search value with quotes
            if (request.Body.ContainsKey("SearchValue"))
            {
                // Searching is switched on by the key being present, not by a non-empty value, so
                // a SearchValue of only spaces throws instead of listing every article.
                searchValue = searchValue != null ? searchValue.Trim() : string.Empty;
                // Percent and underscore are wrapped in brackets so LIKE and PATINDEX match them
                // literally; for example, 10%_off becomes 10[%][_]off.
                searchValue = searchValue.Replace("%", "[%]").Replace("_", "[_]");
                if (string.IsNullOrEmpty(searchValue))
                    throw new ArgumentException("SearchValue cannot be empty");
                // Each match is either a double-quoted phrase, captured as exact, or a run of
                // non-space characters, captured as word.
                Match m = Regex.Match(searchValue, @"\""(?<exact>([^""]|\S\""\S)+)\""|(?<word>\S+)");
                bool isMultiWordSearch = false;
                string clearSearchValue = null;
                string searchWord = null;
                // Exactly three @SearchWord parameters are always added, and any terms beyond the
                // third are ignored. When there are fewer matches, the last term is repeated: red
                // shoe gives %red%, %shoe% and %shoe%.
                for (int i = 0; i < 3; ++i)
                {
                    if (m.Groups["exact"].Success)
                    {
                        // A quoted phrase has inner whitespace runs collapsed to one space and
                        // always replaces the LikeSearch value. A bare word sets it only when
                        // nothing has set it yet, so a later phrase overrides an earlier word.
                        clearSearchValue = Regex.Replace(m.Groups["exact"].Value, @"\s{2,}", " ");
                        searchWord = clearSearchValue;
                    }
                    else if (m.Groups["word"].Success)
                    {
                        searchWord = m.Groups["word"].Value;
                        if (clearSearchValue == null) clearSearchValue = searchWord;
                    }
                    parameters.Add($"@SearchWord{i}");
                    parameters.Add($"%{searchWord}%");
                    // The search counts as multi-word when a second or third match exists. A lone
                    // word or a lone phrase keeps the single-pattern search and its position-based
                    // sort.
                    isMultiWordSearch |= (i > 0) && m.Success;
                    m = m.NextMatch();
                }
                // @LikeSearch carries the last quoted phrase among the first three matches or,
                // without a phrase, the first word, wrapped in percent signs.
                parameters.Add("@LikeSearch");
                parameters.Add($"%{clearSearchValue}%");
                if (string.IsNullOrEmpty(searchField))
                {
                    // Without a SearchField, the query definition's FlexiPatternSearch or
                    // SinglePatternSearch text becomes the filter. For a single term, a sort on
                    // the PATINDEX positions in ProdNo and then Descr is inserted at the front of
                    // the predicates.
                    if (isMultiWordSearch)
                        predicates.Add(new FilterExpression(itemsQuery.GetParam("FlexiPatternSearch").Content));
                    else
                    {
                        predicates.Add(new FilterExpression(itemsQuery.GetParam("SinglePatternSearch").Content));
                        predicates.Insert(0, new SortCondition("PATINDEX(@LikeSearch, Prod.ProdNo), PATINDEX(@LikeSearch, Prod.Descr)"));
                    }
                }
                else
                {
                    // The field name is placed in the SQL text, so only plain column names are allowed
                    if (!Regex.IsMatch(searchField, @"^[A-Za-z0-9_.]+$"))
                        throw new ArgumentException("SearchField is not a valid column name");
                    // FieldPatternSearch is a format string whose {0} receives the column name
                    // checked above. A position sort on that column is added only for a single
                    // term.
                    predicates.Add(new FilterExpression(string.Format(itemsQuery.GetParam("FieldPatternSearch").Content, searchField)));
                    if (!isMultiWordSearch)
                        predicates.Insert(0, new SortCondition(string.Format("PATINDEX(@LikeSearch, ${0})", searchField)));
                }
            }

            // One allowed group binds @AllowProdCat and is compared with all six category columns.
            // Several groups are sorted and written into an IN list over those columns; for
            // example, 7 and 3 give IN (3,7).
            if (allowedGroups != null)
            {
                if (allowedGroups.Count == 1)
                    predicates.Add(new FilterExpression("Prod.PrCatNo = @AllowProdCat OR Prod.PrCatNo2 = @AllowProdCat OR Prod.PrCatNo3 = @AllowProdCat OR Prod.PrCatNo4 = @AllowProdCat OR Prod.PrCatNo5 = @AllowProdCat OR Prod.PrCatNo6 = @AllowProdCat", allowedGroups.First()));
                else
                {
                    // Use disjunction operation:
                    predicates.Add(new FilterExpression(
                        "EXISTS (SELECT TOP 1 P from (" +
                        "SELECT Prod.PrCatNo P UNION ALL " +
                        "SELECT Prod.PrCatNo2 P UNION ALL " +
                        "SELECT Prod.PrCatNo3 P UNION ALL " +
                        "SELECT Prod.PrCatNo4 P UNION ALL " +
                        "SELECT Prod.PrCatNo5 P UNION ALL " +
                        "SELECT Prod.PrCatNo6 P)" +
                        "P WHERE P in (" + string.Join(",", allowedGroups.OrderBy(x => x)) + "))"));
                }
            }
            // Add query conditions above in the new style to allow parameters to be added inside each condition
            parameters.AddRange(query.AddConditions(predicates));

            // Fetch the articles
            using (Reader reader = database.GetReader(startRecord + maxRecord, query.ToString(), parameters.ToArray()))
            {
                // The predicates were written into the query text by AddConditions, which returned
                // their parameters, so the array passed here holds both. A null reader raises the
                // database's last error.
                if (reader != null)
                {
                    try
                    {
                        // Only the requested page is wrapped in a BrowseDataTable.
                        // PostProcessArticles adds file names and ParentGroupNo to it before its
                        // source table is returned.
                        BrowseDataTable table = new BrowseDataTable(reader.GetDataTable("Result", startRecord, maxRecord));

                        PostProcessArticles(table);

                        response.Body["Data"] = table.SourceTable;
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
                else
                    throw new QueryExecutionException(database.LastError);
            }
        }

        /// <summary>
        /// Get discounted articles
        /// </summary>
        /// <param name="request">Message from client</param>
        /// <param name="response">Reply to client</param>
        /// <param name="adapterService">The adapter (this) calling the method</param>
        /// <param name="session">Active fusion session</param>
        private static void GetArticleDiscount(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            Database database = BusinessAdapter.GetDatabase(session);
            if (database == null)
                throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);

            // Extract request arguments
            int? startRecord = (int?)request.Body["StartRecord"];
            // StartRecord and MaxRecords stay nullable and are used only to page the result of
            // query B.
            int? maxRecord = (int?)request.Body["MaxRecords"];
            int salesDate = request.Body["Date"].Convert<int>(0);
            int customerNo = request.Body["CustomerNo"].Convert<int>(0);
            string productNo = request.Body["ProductNo"].Convert<string>(null);
            // ZeroQuantity defaults to true, which adds the regular price as a row with quantity
            // 0.
            bool zeroQuantity = request.Body.Get<bool>("ZeroQuantity", true);
            PriceCalculationMethod priceCalculationMethod = (PriceCalculationMethod)request.Body["PriceMethod"];
            string serviceUrl = request.Body["ServiceUrl"].Convert<string>(null);

            // Get discounted articles
            DataTable table = null;
            bool priceReover = false;
            // The same name and value array serves both discount queries.
            object[] parameters = new object[] { "@CustomerNo", customerNo, "@ProductNo", productNo, "@Date", salesDate };

            // Get discountable quantities and prices for one product/one customer
            using (var reader = database.GetReader("qry_Article_Discount_A", parameters))
            {
                if (reader != null)
                {
                    try
                    {
                        // Only the first row of query A is read. Lim to Lim6 are quantity breaks,
                        // each paired with the next SalePr column, and a break makes a row only
                        // when it is positive. For example, Lim 10, Lim2 0 and Lim3 50 with
                        // ZeroQuantity give rows at quantities 0, 10 and 50.
                        if (reader.Read())
                        {
                            table = new DataTable("Result");
                            table.Columns.Add("ProdNo", typeof(string));
                            table.Columns.Add("SalePr", typeof(decimal));
                            table.Columns.Add("Quantity", typeof(decimal));

                            decimal limit;
                            decimal price;

                            // Add the regular price for zero quantity
                            if (zeroQuantity)
                            {
                                price = reader["SalePr"].Convert<decimal>(0);
                                table.Rows.Add(productNo, price, 0);
                            }

                            limit = reader["Lim"].Convert<decimal>(0);
                            if (limit > 0)
                            {
                                price = reader["SalePr2"].Convert<decimal>(0);
                                table.Rows.Add(productNo, price, limit);
                            }

                            limit = reader["Lim2"].Convert<decimal>(0);
                            if (limit > 0)
                            {
                                price = reader["SalePr3"].Convert<decimal>(0);
                                table.Rows.Add(productNo, price, limit);
                            }

                            limit = reader["Lim3"].Convert<decimal>(0);
                            if (limit > 0)
                            {
                                price = reader["SalePr4"].Convert<decimal>(0);
                                table.Rows.Add(productNo, price, limit);
                            }

                            limit = reader["Lim4"].Convert<decimal>(0);
                            if (limit > 0)
                            {
                                price = reader["SalePr5"].Convert<decimal>(0);
                                table.Rows.Add(productNo, price, limit);
                            }

                            limit = reader["Lim5"].Convert<decimal>(0);
                            if (limit > 0)
                            {
                                price = reader["SalePr6"].Convert<decimal>(0);
                                table.Rows.Add(productNo, price, limit);
                            }

                            limit = reader["Lim6"].Convert<decimal>(0);
                            if (limit > 0)
                            {
                                price = reader["SalePr7"].Convert<decimal>(0);
                                table.Rows.Add(productNo, price, limit);
                            }

                            // Any row from query A skips query B, even when ZeroQuantity was false
                            // and every limit was 0, which leaves an empty table.
                            priceReover = true;
                        }
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
            }

            // Get customers with discount for all products
            if (!priceReover)
            {
                using (var reader = database.GetReader("qry_Article_Discount_B", parameters))
                {
                    if (reader != null)
                    {
                        try
                        {
                            // Query B is paged by StartRecord and MaxRecords only when it has
                            // rows. Otherwise the table stays null and no Data is written.
                            if (reader.HasRows)
                                table = reader.GetDataTable("Result", startRecord, maxRecord);
                        }
                        finally
                        {
                            reader.Close();
                        }
                    }
                }
            }

            // Fill missing prices and add gross prices
            if (table != null)
            {
                // The prices read from the queries are replaced. Each row is priced through
                // FillAgreedPrice for the request's ProductNo and CustomerNo at that row's
                // quantity, with quantity 0 priced as 1, and then receives the net, gross and VAT
                // values.
                table.Columns.Add("SaleGrossPrice", typeof(decimal));
                table.Columns.Add("VatPercent", typeof(decimal));

                foreach (DataRow articleRow in table.Rows)
                {
                    // Calculate the vat and the price on the correct quantity level
                    decimal quantity = Convert.ToDecimal(articleRow["Quantity"]);
                    Evvilix.eShop.Lib.ArticlePrice price = new Evvilix.eShop.Lib.ArticlePrice(productNo, customerNo, quantity > 0 ? quantity : 1);
                    FillAgreedPrice(database, price, serviceUrl, priceCalculationMethod);

                    // Set the values
                    articleRow["VatPercent"] = price.VatPercent;
                    articleRow["SalePr"] = price.CustomerPrice;
                    articleRow["SaleGrossPrice"] = price.CustomerGrossPrice;
                }

                response.Body["Data"] = table;
            }
        }

        /// <summary>
        /// Get the value data for a specific piece of data for a specific product
        /// </summary>
        /// <param name="request">Message from client</param>
        /// <param name="response">Reply to client</param>
        /// <param name="adapterService">The adapter (this) calling the method</param>
        /// <param name="session">Active fusion session</param>
        private static void GetArticleValue(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            IMessageBody body = request.Body;
            Database database = BusinessAdapter.GetDatabase(session);
            if (database == null)
                throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);

            LanguageMappings languages = BusinessAdapter.GetLanguageMappings(session);


            // Extract relevant parameteters from the input data
            string productNo = body["ArticleNo"].Convert<string>(null);
            string columnName = body["ColumnName"].Convert<string>(null);
            // The default of -1 leaves ProdPro out of the lookup. Any other value adds a ProdPro
            // name and value pair to the ExecuteScalar call.
            int showOnWeb = body["ShowOnWeb"].Convert<int>(-1);
            bool fileRequiresMapping = false;

            // Translate data names
            if (string.Equals(columnName, "Note", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(columnName, "NoteFile", StringComparison.OrdinalIgnoreCase))
            {
                // Note and NoteFile both read NOTENM, and the two picture names both read PICTNO.
                // These file columns are shortened by ExtractUsePath before they are returned.
                columnName = "NOTENM";
                fileRequiresMapping = true;
            }
            else if (string.Equals(columnName, "PictureFile", StringComparison.OrdinalIgnoreCase) ||
                     string.Equals(columnName, "PictureExists", StringComparison.OrdinalIgnoreCase))
            {
                columnName = "PICTNO";
                fileRequiresMapping = true;
            }
            else if (string.Equals(columnName, "ArticleName", StringComparison.OrdinalIgnoreCase))
            {
                // Locale-specific product name
                var culture = body["Culture"].Convert<string>(null);
                // ArticleName becomes a call to dbo.GetProdDesc with the product, the language id
                // and Descr. An unmapped culture leaves languageId at 0 because a failed TryParse
                // sets its out value to 0, and being an int, it adds only digits to the SQL text.
                int languageId;
                int.TryParse(languages.GetLanguageCodeByLanguageIso(culture), out languageId);
                columnName = "dbo.GetProdDesc(Prod.ProdNo," + languageId + ",Prod.Descr)";
            }
            else if (columnName != null && !Regex.IsMatch(columnName, @"^[A-Za-z0-9_.]+$"))
            {
                // The column name is placed in the SQL text, so only plain column names are allowed
                throw new ArgumentException("ColumnName is not a valid column name");
            }

            // The scalar result, including null, is returned unchanged unless the column holds a
            // file name.
            object value;

            // Execute query
            if (showOnWeb != -1)
                value = database.ExecuteScalar("Prod", "@cols", columnName, "ProdNo", productNo, "ProdPro", showOnWeb);
            else
                value = database.ExecuteScalar("Prod", "@cols", columnName, "ProdNo", productNo);

            // Filename columns contains product ID subfolder names, must be translated
            if (fileRequiresMapping)
                response.Body["DataValue"] = ExtractUsePath(value.Convert<string>(null));
            else
                response.Body["DataValue"] = value;
        }

        /// <summary>
        /// Fills one ArticlePrice in place and reports whether prices were found. Every price
        /// lookup here goes through it, and it chooses between the stored procedure and one of five
        /// versioned service clients.
        /// </summary>
        private static bool FillAgreedPrice(Database database, Evvilix.eShop.Lib.ArticlePrice articlePrice, string serviceUrl, PriceCalculationMethod method)
        {
            if (articlePrice == null || string.IsNullOrEmpty(articlePrice.ArticleNo))
                return false; // The configuration is incomplete

            int companyNo = database.DatabaseName.Substring(1).Convert<int>(0); //format A001Catalog -> trim = 001 -> convert = 001, strip = 1 -> convert = 1
            // The post code is trimmed and never null from here on, for both the procedure and the
            // services.
            articlePrice.ZipCode = articlePrice.ZipCode == null ? string.Empty : articlePrice.ZipCode.Trim();

            bool inClientMode = string.IsNullOrEmpty(serviceUrl);
            bool useCustomProcedure = string.Equals(serviceUrl, "Custom", StringComparison.OrdinalIgnoreCase);
            // The stored procedure is used when no service URL is given, when the URL is the word
            // Custom (which picks the _custom procedure), when the method is not Internal, or for
            // a bonus price. Only a successful bonus lookup continues to FillBonusPrice.
            if (inClientMode || useCustomProcedure || method != PriceCalculationMethod.Internal || articlePrice.IsBonus)
            {
                bool success = GetPriceStoredProcedure(database, articlePrice, useCustomProcedure);

                if (success && articlePrice.IsBonus)
                {
                    FillBonusPrice(database, articlePrice);
                }

                return success;
            }

            // The service client follows the database version, checked in order: 5.10 uses 5.10,
            // 5.25 uses 5.20, 5.30 and 10.5 use 5.30, 10.10, 11.10 and 13.0 use 11.10, and 14.1
            // uses 14.01.
            if (database.MajorVersion == 5 && database.MinorVersion < 20)
                return GetPriceService510(companyNo, articlePrice, serviceUrl);
            else if (database.MajorVersion == 5 && database.MinorVersion < 30)
                return GetPriceService520(companyNo, articlePrice, serviceUrl);
            else if (database.MajorVersion < 10 || (database.MajorVersion < 11 && database.MinorVersion < 10))
                return GetPriceService530(companyNo, articlePrice, serviceUrl);
            else if (database.MajorVersion < 14 || (database.MajorVersion == 11 && database.MinorVersion >= 10))
                return GetPriceService1110(companyNo, articlePrice, serviceUrl, database);
            else
                return database.MajorVersion >= 14 && GetPriceService1401(companyNo, articlePrice, serviceUrl, database);
        }

        /// <summary>
        /// Runs w_GetProductPrice or its _custom variant and copies the values the reader exposes
        /// under @-prefixed names into the ArticlePrice. It returns false only when no reader could
        /// be created.
        /// </summary>
        private static bool GetPriceStoredProcedure(Database database, Evvilix.eShop.Lib.ArticlePrice articlePrice, bool useCustomProcedure)
        {
            string procedure = (useCustomProcedure ? "w_GetProductPrice_custom" : "w_GetProductPrice");
            using (Reader reader = database.GetReader(procedure,
                "@ProductId", articlePrice.ArticleNo.Trim(), //the value from the other procedures uses upper case for the product number so it needs to be trimmed?
                "@CustomerId", articlePrice.CustomerNo,
                "@SpecVersion", 0,
                "@Quantity", articlePrice.Quantity,
                "@PostNo", articlePrice.ZipCode))
            {
                if (reader != null)
                {
                    try
                    {
                        articlePrice.Currency = reader["@ArticleCurrency"] as string;
                        articlePrice.Price = reader["@ArticlePrice"].Convert<decimal>(0);
                        articlePrice.GrossPrice = reader["@ArticleGrossPrice"].Convert<decimal>(0);
                        articlePrice.CustomerPrice = reader["@ArticleCustomerPrice"].Convert<decimal>(0);
                        articlePrice.CustomerGrossPrice = reader["@ArticleCustomerGrossPrice"].Convert<decimal>(0);
                        articlePrice.Discount1 = reader["@ArticleDiscount1"].Convert<decimal>(0);
                        articlePrice.Discount2 = reader["@ArticleDiscount2"].Convert<decimal>(0);
                        articlePrice.Discount3 = reader["@ArticleDiscount3"].Convert<decimal>(0);
                        articlePrice.Discount4 = reader["@ArticleDiscount4"].Convert<decimal>(0);
                        articlePrice.Discount5 = reader["@ArticleDiscount5"].Convert<decimal>(0);
                        decimal vatPercent = reader["@ArticleVatPercent"].Convert<decimal>(0);
                        // A VAT value above 1 is treated as a multiplier and turned into a
                        // percentage: 1.25 gives (1.25 - 1) * 100 = 25. Values of 1 or less are
                        // kept as they are, and the service methods below apply the same rule.
                        if (vatPercent > 1.00M)
                            vatPercent = (vatPercent - 1.00M) * 100;
                        articlePrice.VatPercent = vatPercent;
                        return true;
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Calls the 5.10 utility service, which reports its status in OperationResult on the
        /// output itself. Output fields flagged as not specified become 0.
        /// </summary>
        private static bool GetPriceService510(int companyNo, Evvilix.eShop.Lib.ArticlePrice articlePrice, string serviceUrl)
        {
            using (Service510.UtilityService utilityService = new Service510.UtilityService())
            {
                // Generate input
                utilityService.Url = serviceUrl;
                Service510.GetPriceInput request = new Service510.GetPriceInput();
                request.CompanyNo = companyNo;
                request.CompanyNoSpecified = true;
                request.CustomerNo = articlePrice.CustomerNo;
                request.CustomerNoSpecified = true;
                request.PostCode = articlePrice.ZipCode;
                request.ProductNo = articlePrice.ArticleNo.Trim(); //format 'TESTA     3CM'
                request.Quantity = Convert.ToDecimal(articlePrice.Quantity);
                request.QuantitySpecified = true;

                // Call service
                Service510.GetPriceOutput result = utilityService.GetPrice(request);

                if (result.OperationResult == Service510.ServiceOperationResultStatusCode.Ok)
                {
                    // The list price prefers the suggested price when it is above 0 and falls back
                    // to the plain price; for example, suggested 0 and price 80 gives 80.
                    articlePrice.Price = (result.SuggestedPriceExclVat > 0 ? result.SuggestedPriceExclVat : result.PriceExclVat);
                    articlePrice.GrossPrice = (result.SuggestedPriceInclVat > 0 ? result.SuggestedPriceInclVat : result.PriceInclVat);
                    articlePrice.CustomerPrice = (result.PriceAfterDiscountExclVatSpecified ? result.PriceAfterDiscountExclVat : 0);
                    articlePrice.CustomerGrossPrice = (result.PriceAfterDiscountInclVatSpecified ? result.PriceAfterDiscountInclVat : 0);
                    articlePrice.Discount1 = (result.Discount1PercentSpecified ? result.Discount1Percent : 0);
                    articlePrice.Discount2 = (result.Discount2PercentSpecified ? result.Discount2Percent : 0);
                    articlePrice.Discount3 = (result.Discount3PercentSpecified ? result.Discount3Percent : 0);
                    articlePrice.Discount4 = (result.Discount4PercentSpecified ? result.Discount4Percent : 0);
                    articlePrice.Discount5 = (result.Discount5PercentSpecified ? result.Discount5Percent : 0);
                    articlePrice.Currency = result.CurrencyIsoCode;
                    articlePrice.VatPercent = (result.VatPercentSpecified ? result.VatPercent : 0);
                    if (articlePrice.VatPercent > 1.00M)
                        articlePrice.VatPercent = (articlePrice.VatPercent - 1.00M) * 100;
                    return true;
                }

                // A status other than Ok is logged with the request values and returned as false.
                // Exceptions from the call itself are not caught here.
                Logging.Log(LogContent.HttpTraffic, string.Format("GetPrice (5.10) returned {0} (companyNo={1},customerNo={2},postCode={3},productNo={4},quantity={5})",
                    result.OperationResult, request.CompanyNo, request.CustomerNo, request.PostCode, request.ProductNo, request.Quantity));
                return false;
            }
        }

        private static bool GetPriceService520(int companyNo, Evvilix.eShop.Lib.ArticlePrice articlePrice, string serviceUrl)
        {
            using (Service.UtilityService utilityService = new Service.UtilityService())
            {
                // Generate Invokation Context
                utilityService.Url = serviceUrl;
                // The 5.20 service takes a separate operation context with company, culture, site
                // and user, and returns its status through an out parameter instead of on the
                // output.
                Service.ServiceOperationContext context = new Service.ServiceOperationContext();
                context.Priority = Service.Priority.Normal;
                context.PrioritySpecified = true;
                context.CultureId = Service.CultureId.English__UnitedKingdom;
                context.CultureIdSpecified = true;
                context.CompanyNo = companyNo;
                context.CompanyNoSpecified = true;
                context.SiteId = "standard";
                context.UserName = "system";

                // Generate input
                Service.GetPriceInput request = new Service.GetPriceInput();
                request.PostCode = articlePrice.ZipCode;
                request.ProductNo = articlePrice.ArticleNo.Trim(); //format 'TESTA     3CM'
                request.CustomerNo = articlePrice.CustomerNo;
                request.CustomerNoSpecified = true;
                request.Quantity = Convert.ToDecimal(articlePrice.Quantity);
                request.QuantitySpecified = true;

                Service.ServiceOperationResult result;

                // Call service
                Service.GetPriceOutput priceOutput = utilityService.GetPrice(context, request, out result);

                if (result.Succeeded)
                {
                    articlePrice.Price = (priceOutput.SuggestedPriceExclVat > 0 ? priceOutput.SuggestedPriceExclVat : priceOutput.PriceExclVat);
                    articlePrice.GrossPrice = (priceOutput.SuggestedPriceInclVat > 0 ? priceOutput.SuggestedPriceInclVat : priceOutput.PriceInclVat);
                    articlePrice.CustomerPrice = (priceOutput.PriceAfterDiscountExclVatSpecified ? priceOutput.PriceAfterDiscountExclVat : 0);
                    articlePrice.CustomerGrossPrice = (priceOutput.PriceAfterDiscountInclVatSpecified ? priceOutput.PriceAfterDiscountInclVat : 0);
                    articlePrice.Discount1 = (priceOutput.Discount1PercentSpecified ? priceOutput.Discount1Percent : 0);
                    articlePrice.Discount2 = (priceOutput.Discount2PercentSpecified ? priceOutput.Discount2Percent : 0);
                    articlePrice.Discount3 = (priceOutput.Discount3PercentSpecified ? priceOutput.Discount3Percent : 0);
                    articlePrice.Discount4 = (priceOutput.Discount4PercentSpecified ? priceOutput.Discount4Percent : 0);
                    articlePrice.Discount5 = (priceOutput.Discount5PercentSpecified ? priceOutput.Discount5Percent : 0);
                    articlePrice.Currency = priceOutput.CurrencyIsoCode;
                    articlePrice.VatPercent = (priceOutput.VatPercentSpecified ? priceOutput.VatPercent : 0);
                    if (articlePrice.VatPercent > 1.00M)
                        articlePrice.VatPercent = (articlePrice.VatPercent - 1.00M) * 100;
                    return true;
                }

                Logging.Log(LogContent.HttpTraffic, string.Format("GetPrice (5.20) returned {0} (companyNo={1},customerNo={2},postCode={3},productNo={4},quantity={5})",
                    result.ContextStatus, context.CompanyNo, request.CustomerNo, request.PostCode, request.ProductNo, request.Quantity));
                return false;
            }
        }

        private static bool GetPriceService530(int companyNo, Evvilix.eShop.Lib.ArticlePrice articlePrice, string serviceUrl)
        {
            // The configured endpoint keeps its identity but takes serviceUrl as its address, and
            // new Uri throws on a malformed URL.
            using (Service530.UtilityServiceClient utilityService = new Service530.UtilityServiceClient())
            {
                // Set endpoint address
                utilityService.Endpoint.Address = new EndpointAddress(new Uri(serviceUrl), utilityService.Endpoint.Address.Identity);

                // Attach authentication
                Guid adminLicenseId = new Guid("00000000-0000-0000-0000-000000000000");
                // The 5.30 client is authenticated with license credentials for the admin user
                // built in code; Apply attaches them to the client's ClientCredentials before the
                // call.
                Galbemex.BusinessServices.Client.GalbemexLicenseCredentials credentials = new Galbemex.BusinessServices.Client.GalbemexLicenseCredentials(adminLicenseId, "", "admin", "");
                credentials.Apply(utilityService.ClientCredentials);

                // Construct request parameters
                Service530.ServiceOperationContext context = new Service530.ServiceOperationContext();
                context.Priority = Service530.Priority.Normal;
                context.CultureId = Service530.CultureId.English__UnitedKingdom;
                context.CompanyNo = companyNo;
                context.SiteId = "standard";
                context.UserName = "system";

                Service530.GetPriceInput request = new Service530.GetPriceInput();
                request.PostCode = articlePrice.ZipCode;
                request.ProductNo = articlePrice.ArticleNo.Trim(); //format 'TESTA     3CM'
                request.CustomerNo = articlePrice.CustomerNo;
                request.Quantity = Convert.ToDecimal(articlePrice.Quantity);

                // Call service
                Service530.ServiceOperationResult result;
                Service530.GetPriceOutput priceOutput = utilityService.GetPrice(out result, context, request);

                if (result.Succeeded)
                {
                    articlePrice.Price = (priceOutput.SuggestedPriceExclVat > 0 ? priceOutput.SuggestedPriceExclVat : priceOutput.PriceExclVat);
                    articlePrice.GrossPrice = (priceOutput.SuggestedPriceInclVat > 0 ? priceOutput.SuggestedPriceInclVat : priceOutput.PriceInclVat);
                    // The 5.30 output has no Specified flags, so net, gross and discount values
                    // are copied as they are.
                    articlePrice.CustomerPrice = priceOutput.PriceAfterDiscountExclVat;
                    articlePrice.CustomerGrossPrice = priceOutput.PriceAfterDiscountInclVat;
                    articlePrice.Discount1 = priceOutput.Discount1Percent;
                    articlePrice.Discount2 = priceOutput.Discount2Percent;
                    articlePrice.Discount3 = priceOutput.Discount3Percent;
                    articlePrice.Discount4 = priceOutput.Discount4Percent;
                    articlePrice.Discount5 = priceOutput.Discount5Percent;
                    articlePrice.Currency = priceOutput.CurrencyIsoCode;
                    articlePrice.VatPercent = priceOutput.VatPercent;
                    if (articlePrice.VatPercent > 1.00M)
                        articlePrice.VatPercent = (articlePrice.VatPercent - 1.00M) * 100;
                    return true;
                }

                Logging.Log(LogContent.HttpTraffic, string.Format("GetPrice (5.30) failed with status {0} (companyNo={1},customerNo={2},postCode={3},productNo={4},quantity={5})",
                    result.ContextStatus, context.CompanyNo, request.CustomerNo, request.PostCode, request.ProductNo, request.Quantity));
                return false;
            }
        }

        /// <summary>
        /// Loads Galbemex.BusinessServices.Client1110.dll from the folder of the assembly returned
        /// by GetCallingAssembly, then stores its credential type and that type's Apply method in
        /// the static fields. It returns at once while m_applyMethod is already set.
        /// </summary>
        private static void LoadClientLib1110()
        {
            try
            {
                if (m_applyMethod != null)
                    return;

                var path = Path.Combine(Path.GetDirectoryName(Assembly.GetCallingAssembly().Location), "Galbemex.BusinessServices.Client1110.dll");
                m_clientAssembly110 = Assembly.LoadFile(path);
                m_credentialType = m_clientAssembly110.GetType("Galbemex.BusinessServices.Client.GalbemexLicenseCredentials");
                m_applyMethod = m_credentialType.GetMethod("Apply", new[] { typeof(ClientCredentials) });

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Loads Galbemex.BusinessServices.Client1401.dll the same way into the same static fields,
        /// and also returns at once while m_applyMethod is already set.
        /// </summary>
        private static void LoadClientLib1401()
        {
            try
            {
                if (m_applyMethod != null)
                    return;

                var path = Path.Combine(Path.GetDirectoryName(Assembly.GetCallingAssembly().Location), "Galbemex.BusinessServices.Client1401.dll");
                m_clientAssembly110 = Assembly.LoadFile(path);
                m_credentialType = m_clientAssembly110.GetType("Galbemex.BusinessServices.Client.GalbemexLicenseCredentials");
                m_applyMethod = m_credentialType.GetMethod("Apply", new[] { typeof(ClientCredentials) });

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the admin password used by the 11.10 and 14.01 clients. It is computed once per
        /// service URL and kept in svcAdminCache for the process lifetime, and an empty result is
        /// cached too.
        /// </summary>
        private static string GetSvcAdminPassword(string serviceUrl, Database database)
        {
            // Under concurrent first calls for one URL, GetOrAdd may run the factory more than
            // once, but it stores and returns a single value.
            return svcAdminCache.GetOrAdd(serviceUrl, key =>
            {
                try
                {
                    // The value comes from the admin row of Catalog.dbo.SvcAcc, whatever the URL;
                    // the URL only keys the cache. A missing row gives null, and null or empty
                    // returns an empty string.
                    var encryptedPass = database.ExecuteScalar("SELECT passw FROM Catalog.dbo.SvcAcc where nm = 'admin'")?.Convert<string>(null);
                    if (string.IsNullOrEmpty(encryptedPass))
                    {
                        return "";
                    }
                    // The stored value goes through TextTokenizer.Match with Pattern. A null match
                    // and any exception, which is logged under WebServices, both yield an empty
                    // string.
                    var tokenizer = new TextTokenizer();
                    return tokenizer.Match(encryptedPass, Pattern, RegexOptions.Singleline) ?? "";
                }
                catch (Exception ex)
                {
                    Logging.Log(LogContent.WebServices, "Unable to decrypt svc admin user password.", ex.ToString());
                }
                return "";
            });
        }

        private static bool GetPriceService1110(int companyNo, Evvilix.eShop.Lib.ArticlePrice articlePrice, string serviceUrl, Database database)
        {
            using (Service1110.UtilityServiceClient utilityService = new Service1110.UtilityServiceClient())
            {
                // Set endpoint address
                utilityService.Endpoint.Address = new EndpointAddress(new Uri(serviceUrl), utilityService.Endpoint.Address.Identity);

                // Attach authentication
                var adminLicenseId = new Guid("00000000-0000-0000-0000-000000000000");

                try
                {
                    // Credentials are created by reflection from the 11.10 client library with the
                    // cached admin password as the fourth argument. Any failure is logged as an
                    // error and rethrown, so the price call is not made.
                    LoadClientLib1110();
                    var credentials = Activator.CreateInstance(m_credentialType, new object[] { adminLicenseId, "", "admin", GetSvcAdminPassword(serviceUrl, database) });
                    m_applyMethod.Invoke(credentials, new object[] { utilityService.ClientCredentials });
                }
                catch (Exception ex)
                {
                    Logging.Log(LogContent.WebServices, "Unable to authenticate with VBS. " + ex.Message, ex.ToString(), Evvilix.Sys.Lib.Log.Severity.Error);
                    throw;
                }

                // Construct request parameters
                Service1110.ServiceOperationContext context = new Service1110.ServiceOperationContext();
                context.Priority = Service1110.Priority.Normal;
                context.CultureId = Service1110.CultureId.English__UnitedKingdom;
                context.CompanyNo = companyNo;
                context.SiteId = "standard";
                context.UserName = "system";

                Service1110.GetPriceInput request = new Service1110.GetPriceInput();
                request.PostCode = articlePrice.ZipCode;
                request.ProductNo = articlePrice.ArticleNo.Trim(); //format 'TESTA     3CM'
                request.CustomerNo = articlePrice.CustomerNo;
                request.Quantity = Convert.ToDecimal(articlePrice.Quantity);

                // Call service
                Service1110.ServiceOperationResult result;
                Service1110.GetPriceOutput priceOutput = utilityService.GetPrice(context, request, out result);

                if (result.Succeeded)
                {
                    articlePrice.Price = (priceOutput.SuggestedPriceExclVat > 0 ? priceOutput.SuggestedPriceExclVat : priceOutput.PriceExclVat);
                    articlePrice.GrossPrice = (priceOutput.SuggestedPriceInclVat > 0 ? priceOutput.SuggestedPriceInclVat : priceOutput.PriceInclVat);
                    articlePrice.CustomerPrice = priceOutput.PriceAfterDiscountExclVat;
                    articlePrice.CustomerGrossPrice = priceOutput.PriceAfterDiscountInclVat;
                    articlePrice.Discount1 = priceOutput.Discount1Percent;
                    articlePrice.Discount2 = priceOutput.Discount2Percent;
                    articlePrice.Discount3 = priceOutput.Discount3Percent;
                    articlePrice.Discount4 = priceOutput.Discount4Percent;
                    articlePrice.Discount5 = priceOutput.Discount5Percent;
                    articlePrice.Currency = priceOutput.CurrencyIsoCode;
                    articlePrice.VatPercent = priceOutput.VatPercent;
                    if (articlePrice.VatPercent > 1.00M)
                        articlePrice.VatPercent = (articlePrice.VatPercent - 1.00M) * 100;
                    return true;
                }

                // A failed status is logged with the request values and reported as false.
                Logging.Log(LogContent.HttpTraffic, string.Format("GetPrice (11.10) failed with status {0} (companyNo={1},customerNo={2},postCode={3},productNo={4},quantity={5})",
                    result.ContextStatus, context.CompanyNo, request.CustomerNo, request.PostCode, request.ProductNo, request.Quantity));
                return false;
            }
        }

        private static bool GetPriceService1401(int companyNo, Evvilix.eShop.Lib.ArticlePrice articlePrice, string serviceUrl, Database database)
        {
            using (Service1401.UtilityServiceClient utilityService = new Service1401.UtilityServiceClient())
            {
                // Set endpoint address
                utilityService.Endpoint.Address = new EndpointAddress(new Uri(serviceUrl), utilityService.Endpoint.Address.Identity);

                // Attach authentication
                var adminLicenseId = new Guid("00000000-0000-0000-0000-000000000000");

                try
                {
                    // The 14.01 path uses LoadClientLib1401 and its own service client, with the
                    // same credential, context and mapping steps as 11.10.
                    LoadClientLib1401();
                    var credentials = Activator.CreateInstance(m_credentialType, new object[] { adminLicenseId, "", "admin", GetSvcAdminPassword(serviceUrl, database) });
                    m_applyMethod.Invoke(credentials, new object[] { utilityService.ClientCredentials });
                }
                catch (Exception ex)
                {
                    Logging.Log(LogContent.WebServices, "Unable to authenticate with VBS. " + ex.Message, ex.ToString(), Evvilix.Sys.Lib.Log.Severity.Error);
                    throw;
                }

                // Construct request parameters
                Service1401.ServiceOperationContext context = new Service1401.ServiceOperationContext();
                context.Priority = Service1401.Priority.Normal;
                context.CultureId = Service1401.CultureId.English__UnitedKingdom;
                context.CompanyNo = companyNo;
                context.SiteId = "standard";
                context.UserName = "system";

                Service1401.GetPriceInput request = new Service1401.GetPriceInput();
                request.PostCode = articlePrice.ZipCode;
                request.ProductNo = articlePrice.ArticleNo.Trim(); //format 'TESTA     3CM'
                request.CustomerNo = articlePrice.CustomerNo;
                request.Quantity = Convert.ToDecimal(articlePrice.Quantity);

                // Call service
                Service1401.ServiceOperationResult result;
                Service1401.GetPriceOutput priceOutput = utilityService.GetPrice(context, request, out result);

                if (result.Succeeded)
                {
                    articlePrice.Price = (priceOutput.SuggestedPriceExclVat > 0 ? priceOutput.SuggestedPriceExclVat : priceOutput.PriceExclVat);
                    articlePrice.GrossPrice = (priceOutput.SuggestedPriceInclVat > 0 ? priceOutput.SuggestedPriceInclVat : priceOutput.PriceInclVat);
                    articlePrice.CustomerPrice = priceOutput.PriceAfterDiscountExclVat;
                    articlePrice.CustomerGrossPrice = priceOutput.PriceAfterDiscountInclVat;
                    articlePrice.Discount1 = priceOutput.Discount1Percent;
                    articlePrice.Discount2 = priceOutput.Discount2Percent;
                    articlePrice.Discount3 = priceOutput.Discount3Percent;
                    articlePrice.Discount4 = priceOutput.Discount4Percent;
                    articlePrice.Discount5 = priceOutput.Discount5Percent;
                    articlePrice.Currency = priceOutput.CurrencyIsoCode;
                    articlePrice.VatPercent = priceOutput.VatPercent;
                    if (articlePrice.VatPercent > 1.00M)
                        articlePrice.VatPercent = (articlePrice.VatPercent - 1.00M) * 100;
                    return true;
                }

                Logging.Log(LogContent.HttpTraffic, string.Format("GetPrice (14.01) failed with status {0} (companyNo={1},customerNo={2},postCode={3},productNo={4},quantity={5})",
                    result.ContextStatus, context.CompanyNo, request.CustomerNo, request.PostCode, request.ProductNo, request.Quantity));
                return false;
            }
        }

        /// <summary>
        /// Replaces the customer price with a bonus price line for the product's ProdPrG3 group
        /// when one exists. It runs only after a successful stored-procedure lookup, so VatPercent,
        /// Currency and the customer price are already filled.
        /// </summary>
        private static void FillBonusPrice(Database database, Evvilix.eShop.Lib.ArticlePrice price)
        {
            if (price == null)
                return;

            // Get customer price group
            int customerPriceGroup = 0;
            bool foundPriceLine = false;
            // The first column of the first row is taken as the group. With no row, or a group of
            // 0 or less, both bonus queries are skipped.
            using (Reader reader = database.GetReader("qry_ProdPrG3_For_ProdNo", new object[] { "@ProdNo", price.ArticleNo }))
            {
                if (reader != null && reader.Read())
                {
                    try
                    {
                        customerPriceGroup = reader.GetInt32(0);
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
            }

            // The product-specific line is tried first, and the group-wide line only when no
            // specific line matched.
            if (customerPriceGroup > 0)
            {
                // Try to find price-tweak for product specifically:
                using (Reader reader = database.GetReader("qry_BonusPrice_With_ProdNo", new object[]
                {
                    "@ProdNo", price.ArticleNo,
                    "@ProdPrG3",customerPriceGroup,
                    "@Cur", price.Currency,
                    "@CustomerId", price.CustomerNo,
                    "@PostNo", price.ZipCode,
                    "@Quantity", price.Quantity
                }))
                {
                    if (reader != null && reader.Read())
                    {
                        try
                        {
                            price.CustomerPrice = reader["SalePr"].Convert<decimal>(0);
                            // The gross price is derived from the net price and the percentage
                            // VAT: 80 at 25 gives (25 / 100 + 1) * 80 = 100.
                            price.CustomerGrossPrice = (price.VatPercent / 100M + 1) * price.CustomerPrice;
                            foundPriceLine = true;
                        }
                        finally
                        {
                            reader.Close();
                        }
                    }
                }
                if (!foundPriceLine)
                {
                    // Try to find price-tweak for product generally:
                    using (Reader reader = database.GetReader("qry_BonusPrice_Without_ProdNo", new object[]
                    {
                        "@ProdPrG3",customerPriceGroup,
                        "@Cur", price.Currency,
                        "@CustomerId", price.CustomerNo,
                        "@PostNo", price.ZipCode,
                        "@Quantity", price.Quantity
                    }))
                    {
                        if (reader != null && reader.Read())
                        {
                            try
                            {
                                price.CustomerPrice = reader["SalePr"].Convert<decimal>(0);
                                price.CustomerGrossPrice = (price.VatPercent / 100M + 1) * price.CustomerPrice;
                                foundPriceLine = true;
                            }
                            finally
                            {
                                reader.Close();
                            }
                        }
                    }
                }
            }

            // IsBonus ends true only when a bonus line was found. Without one, the ordinary
            // customer price from the procedure stays, and PriceGroup3 is stored whatever the
            // outcome.
            price.IsBonus = foundPriceLine;
            price.PriceGroup3 = customerPriceGroup; // To avoid running same queries twice.
        }

        /// <summary>
        ///     Fills the stock of an ArticleStock instance with values from db
        /// </summary>
        /// <param name="database">The database instance to get the values from</param>
        /// <param name="stock">The ArticleStock instance to fill</param>
        /// <returns>True is successful</returns>
        private static bool FillStock(Database database, Evvilix.eShop.Lib.ArticleStock stock)
        {
            if (stock == null || stock.ArticleNo == null)
                return false;

            // The stock query is a provider-specific template with a ?ExcludeStock placeholder
            // that is replaced by the excluded stock numbers.
            string templateQuery = database.Model.GetQuery("qry_Business_Stock_Info", database.Provider);

            if (templateQuery == null)
                return false;

            string excludeString = stock.ExcludeStock;

            // A missing list becomes 0. Each comma-separated part must parse as an integer, or the
            // lookup fails: " 2, 5" becomes 2,5, while 2,x or 2,,5 returns false.
            if (string.IsNullOrEmpty(excludeString))
                excludeString = "0";

            // The excluded stock numbers are placed in the SQL text, so only integer lists are allowed
            var stockNumbers = new List<string>();
            foreach (string part in excludeString.Split(','))
            {
                int stockNo;
                if (!int.TryParse(part.Trim(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out stockNo))
                    return false;
                stockNumbers.Add(stockNo.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            excludeString = string.Join(",", stockNumbers);

            templateQuery = templateQuery.Replace("?ExcludeStock", excludeString);

            using (Reader reader = database.GetReader(templateQuery, "@ProductId", stock.ArticleNo.Trim())) //remove last spaces not to interfere with like in flexi db 'TESTA     3CM'
            {
                if (reader != null && reader.Read())
                {
                    try
                    {
                        // Nine values are read by position, so the template's column order
                        // matters. Each value uses 0 as its conversion default.
                        decimal inputStock = reader.GetValue(0).Convert<decimal>(0);
                        decimal outputStock = reader.GetValue(1).Convert<decimal>(0);
                        decimal reserved = reader.GetValue(2).Convert<decimal>(0);
                        decimal outputStockOrders = reader.GetValue(3).Convert<decimal>(0);
                        decimal doInWorkStock = reader.GetValue(4).Convert<decimal>(0);
                        decimal doOnStopStock = reader.GetValue(5).Convert<decimal>(0);
                        decimal offerStock = reader.GetValue(6).Convert<decimal>(0);
                        decimal POorderBackStock = reader.GetValue(7).Convert<decimal>(0);
                        decimal POorderBackKOStock = reader.GetValue(8).Convert<decimal>(0);

                        // The values are derived in order. Available is input plus output;
                        // physical subtracts orders, work, stop and offer stock from that sum;
                        // in-changes adds both back-order stocks to physical; reserved comes off
                        // available last. For example, input 100, output -20, reserved 5, orders
                        // 10 and the rest 0 give available 75, physical 70 and in-changes 70.
                        stock.AvailableStock = inputStock + outputStock;
                        stock.PhysicalStock = stock.AvailableStock - outputStockOrders - doInWorkStock - doOnStopStock - offerStock;
                        stock.StockInChanges = stock.PhysicalStock + POorderBackStock + POorderBackKOStock;
                        stock.AvailableStock = stock.AvailableStock - reserved;
                        return true;
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Gets information about the provided currency
        /// </summary>
        /// <param name="database">The database instance to get the values from</param>
        /// <param name="currency">Currency name identifier (ISO format)</param>
        /// <returns>CurrencyInfo object</returns>
        private static Evvilix.eShop.Lib.CurrencyInfo GetCurrencyInfo(Database database, string currency)
        {
            // Reads the first row of qry_Currency_Info into a CurrencyInfo with the name, number
            // and three truncate amount and limit pairs. It returns null for an empty code, a
            // missing reader or no matching row.
            if (!string.IsNullOrEmpty(currency))
            {
                using (Reader reader = database.GetReader("qry_Currency_Info", new object[] { "@CurrencyISO", currency }))
                {
                    if (reader != null && reader.Read())
                    {
                        try
                        {
                            var info = new Evvilix.eShop.Lib.CurrencyInfo
                            {
                                CurrencyName = reader["Nm"].Convert<string>(string.Empty),
                                CurrencyNumber = reader["CurNo"].Convert<int>(0),
                                TruncateAmount1 = reader["TrAm1"].Convert<decimal>(0),
                                TruncateAmount2 = reader["TrAm2"].Convert<decimal>(0),
                                TruncateAmount3 = reader["TrAm3"].Convert<decimal>(0),
                                TruncateLimit1 = reader["TrLmt1"].Convert<decimal>(0),
                                TruncateLimit2 = reader["TrLmt2"].Convert<decimal>(0),
                                TruncateLimit3 = reader["TrLmt3"].Convert<decimal>(0),
                            };
                            return info;
                        }
                        finally
                        {
                            reader.Close();
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Enhance a product list with data
        /// </summary>
        /// <param name="table">The database table containing the article</param>
        private static void PostProcessArticles(BrowseDataTable table)
        {
            if (table != null)
            {
                // FetchNone is called before the loop, which runs until FetchNext returns false.
                table.FetchNone();
                while (table.FetchNext())
                {
                    // Prepare product text file address (local path always works from service-side)
                    string textFilePath = table.GetValue("NoteNm") as string;
                    textFilePath = ExtractUsePath(textFilePath);
                    // The shortened names go to NoteName and PictName, leaving NoteNm and PictNo
                    // as read.
                    table.SetValue("NoteName", textFilePath, true);

                    // Prepare product picture file address (local path always works from service-side)
                    string picturePath = table.GetValue("PictNo") as string;
                    picturePath = ExtractUsePath(picturePath);
                    table.SetValue("PictName", picturePath, true);

                    // Find the group or its immediate parent to that group
                    int mostSpecificCategoryFound;
                    // ParentGroupNo takes the deepest positive category, checked from PrCatNo6
                    // down to PrCatNo2; for example, PrCatNo3 of 12 with PrCatNo4 to PrCatNo6 at 0
                    // gives 12. When none of these is positive, PrCatNo is used as converted, even
                    // 0.
                    if ((mostSpecificCategoryFound = table.GetValue("PrCatNo6").Convert<int>(0)) <= 0)
                        if ((mostSpecificCategoryFound = table.GetValue("PrCatNo5").Convert<int>(0)) <= 0)
                            if ((mostSpecificCategoryFound = table.GetValue("PrCatNo4").Convert<int>(0)) <= 0)
                                if ((mostSpecificCategoryFound = table.GetValue("PrCatNo3").Convert<int>(0)) <= 0)
                                    if ((mostSpecificCategoryFound = table.GetValue("PrCatNo2").Convert<int>(0)) <= 0)
                                        mostSpecificCategoryFound = table.GetValue("PrCatNo").Convert<int>(0);
                    table.SetValue("ParentGroupNo", mostSpecificCategoryFound);
                }
            }
        }

        /// <summary>
        /// Extract only product ID and filename from big file path
        /// </summary>
        /// <param name="path">The complete file path</param>
        /// <returns>The resulting product ID and filename</returns>
        private static string ExtractUsePath(string path)
        {
            // Keeps only the text after the last backslash. It prefixes the folder before it when
            // that folder has at least five characters, starts with F and has digits at positions
            // 1 and 4. For example, C:\Data\F1234\a.jpg gives F1234\a.jpg, C:\Data\Pics\a.jpg
            // gives a.jpg, and null or a name without a backslash is returned as is.
            string result = path;

            // Peel off directory names, looking for Product ID, if any
            if (path != null)
            {
                int slash1 = -1;
                int slash2 = -1;
                int index = path.IndexOf('\\');
                // The loop visits every backslash, leaving slash2 on the last and slash1 on the
                // one before, or -1 when there are fewer.
                while (index >= 0)
                {
                    slash1 = slash2;
                    slash2 = index;
                    index = path.IndexOf('\\', slash2 + 1);
                }
                if (slash2 >= 0)
                    result = path.Substring(slash2 + 1);
                // Adjacent backslashes enclose no folder and fail this length test, so only the
                // file name is kept.
                if (slash1 >= 0 && slash2 - slash1 > 1)
                {
                    string parentFolder = path.Substring(slash1 + 1, slash2 - slash1 - 1);
                    if (parentFolder.Length >= 5 && parentFolder[0] == 'F' && parentFolder[1] >= '0' && parentFolder[1] <= '9' && parentFolder[4] >= '0' && parentFolder[4] <= '9')
                        return parentFolder + @"\" + result;
                }
            }
            return result;
        }
    }
}
