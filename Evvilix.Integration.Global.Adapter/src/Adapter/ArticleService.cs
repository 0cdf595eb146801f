/*
 * Handles article requests for a message-based adapter: prices, stock, paged article search,
 * product group lists, currency rounding info and single-column lookups. Each handler takes the
 * Database from the session, and for prices and stock also the ComServer stored in the session's
 * "VafConnection" property. It throws when either is missing, then writes its results into the
 * response body. Prices are filled by one of three routines, chosen by the requested method and
 * the database version: one uses an article component created from id 107, one a price lookup
 * component created from id 2160, and one only a query. Components are created per request and
 * disposed in finally blocks. A static flag shared by every instance ensures only one application
 * server restart is requested when the price lookup component cannot be created.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Evvilix.Fusion.Lib;
using Evvilix.Fusion.Lib.Utils;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Data.DbModel;
using Evvilix.Sys.Lib.Data.Sql;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Sys.Lib.Utils;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;

namespace Evvilix.Integration.Global.Adapter
{
    /// <summary>
    /// All handlers are static and get the session on each call, so an instance holds no
    /// per-request state of its own.
    /// </summary>
    public class ArticleService : AdapterService
    {
        /// <summary>
        /// Number of decimal places kept when FillAgreedPrice750 rounds the gross/net ratio, which
        /// keeps the derived VAT percent to whole percents (0.25 becomes 25).
        /// </summary>
        private const int PriceDecimalPrecision = 2;

        /// <summary>
        /// Guards the check-and-set of _serviceIsRestarting, so failures on several threads at once
        /// in CreatePriceLookupComponent request one restart.
        /// </summary>
        private static readonly object _restartLock = new object();
        /// <summary>
        /// Static, so it is shared by every ArticleService in the process; once it is set to true,
        /// nothing in this class sets it back.
        /// </summary>
        private static bool _serviceIsRestarting { get; set; }

        public ArticleService(IFusionServer server, GlobalAdapter parent) : base("Global.Article", server)
        {
            // Each handler is registered with the "GlobalReader" name and the request body type it
            // expects; GetProductGroups passes null because it reads nothing from the request.
            AddMethod("GetPrice", "GlobalReader", typeof (IMessageBody), GetPrice, requireRequest: true);
            AddMethod("GetStock", "GlobalReader", typeof (IMessageBody), GetStock, requireRequest: true);
            AddMethod("GetArticles", "GlobalReader", typeof (IMessageBody), GetArticles, requireRequest: true);
            AddMethod("GetProductGroups", "GlobalReader", null, GetProductGroups, requireRequest: true);
            AddMethod("GetCurrencyInfo", "GlobalReader", typeof (IMessageBody), GetCurrencyInfo, requireRequest: true);
            AddMethod("GetArticleValue", "GlobalReader", typeof (IMessageBody), GetArticleValue, requireRequest: true);
        }

        /// <summary>
        /// Fills either a single ArticlePrice ("Price") or every value of a dictionary
        /// ("PriceList") in place and sends the same object back. "Price" wins when both are
        /// present, and a request with neither throws ParameterException.
        /// </summary>
        private static void GetPrice(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            // Get DB Connection and Session variables
            var database = GlobalAdapter.GetDatabase(session);
            if (database == null)
                throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);
            var comServer = session.GetUserProperty("VafConnection") as ComServer;
            if (comServer == null)
                throw new ComServerException(ErrorMessages.NoCOMServer);

            // At most one of these two references gets set; when both stay null, the query-only
            // FillAgreedPriceQuick path is used.
            dynamic article = null;
            dynamic articleLookup = null;
            try
            {
                // Defaults to Price750 when the body has no "Method"; any other value skips
                // component creation, so prices then come from the query alone.
                var method = (PriceCalculationMethod) request.Body.Get("Method", PriceCalculationMethod.Price750);
                if (method == PriceCalculationMethod.Price || method == PriceCalculationMethod.Price750)
                {
                    // Version 7.50 and later use the price lookup component and older versions the
                    // article component; for example 7.40 takes the else branch and 8.0 the first.
                    // A failed creation returns null, which falls back to the quick path without
                    // an error.
                    if (database.MajorVersion > 7 || (database.MajorVersion == 7 && database.MinorVersion >= 50))
                        articleLookup = CreatePriceLookupComponent(comServer);
                    else
                        article = CreateArticleComponent(comServer);
                }
                var price = request.Body.Get("Price", (ArticlePrice) null);
                if (price != null)
                {
                    // The fill routines return false when the row or the component lookup fails.
                    // That result is ignored here, so an unmatched price goes back with the values
                    // it came in with.
                    if (article != null)
                        FillAgreedPrice(database, article, session, price);
                    else if (articleLookup != null)
                        FillAgreedPrice750(database, articleLookup, session, price);
                    else
                        FillAgreedPriceQuick(database, session, price);
                    response.Body["Price"] = price;
                }
                else
                {
                    var priceList = request.Body.Get("PriceList", (IDictionary) null);
                    if (priceList != null)
                    {
                        // The same component is reused for every entry, so it is created once per
                        // request rather than once per article.
                        foreach (ArticlePrice articlePrice in priceList.Values)
                        {
                            if (article != null)
                                FillAgreedPrice(database, article, session, articlePrice);
                            else if (articleLookup != null)
                                FillAgreedPrice750(database, articleLookup, session, articlePrice);
                            else
                                FillAgreedPriceQuick(database, session, articlePrice);
                        }
                        // The dictionary keys are left as they came; only the ArticlePrice values
                        // have been changed.
                        response.Body["PriceList"] = priceList;
                    }
                    else
                        throw new ParameterException(ErrorMessages.AllParamsMissing, "Price, PriceList");

                }
            }
            finally
            {
                // Disposal runs after all prices are filled, and also when a fill throws part way
                // through a list.
                Utilities.DisposeObject(article);
                Utilities.DisposeObject(articleLookup);
            }
        }

        /// <summary>
        /// Reads the customer/article row, lets the component compute agreed prices for that
        /// customer, then fetches the article and copies currency, VAT, three discounts and
        /// net/gross prices into price. Returns true only when the component finds the article.
        /// </summary>
        private static bool FillAgreedPrice(Database database, dynamic articleComponent, IFusionSession session, ArticlePrice price)
        {
            if (price == null || String.IsNullOrEmpty(price.ArticleNo))
                return false;

            // Get article Details:
            var reader = database.GetReader("qry_Customer_Article", "@CustomerNo", price.CustomerNo, "@ArticleNo", price.ArticleNo);
            // A missing reader or an empty result means the customer/article pair is unknown; the
            // reader is closed before returning false.
            if (reader == null || !reader.Read())
            {
                if (reader != null)
                    reader.Close();
                return false;
            }

            int vatCode, chainNo, projectNo, priceListNo, dgcustNo;
            decimal outputVatPer, inputPrice;
            try
            {
                // The VAT code defaults to -1 when it cannot be read, so only an explicit 0 turns
                // VAT off below; the other columns default to 0.
                vatCode = reader["VATCode"].Convert(-1);
                chainNo = reader["ChainNo"].Convert(0);
                projectNo = reader["ProjectNo"].Convert(0);
                priceListNo = reader["PriceListNo"].Convert(0);
                dgcustNo = reader["DiscountGrpCustNo"].Convert(0);
                outputVatPer = reader["OutputVatPer"].Convert(0m);
                inputPrice = reader["Price1"].Convert(0m);
            }
            finally
            {
                reader.Close();
            }

            // The customer, chain, customer discount group and price list from the row are set up
            // here, before the article key is set and fetched below.
            articleComponent.bcCalcAgreedPricesForCustomer(price.CustomerNo, chainNo, dgcustNo, priceListNo);

            // Only versions above 3.20 also get the project and quantity: 3.21 or 4.0 qualify,
            // 3.20 itself does not.
            if (database.MajorVersion > 3 || (database.MajorVersion == 3 && database.MinorVersion > 20))
            {
                articleComponent.bcUpdateInt(20651, projectNo);
                articleComponent.bcUpdateDouble(21752, decimal.ToDouble(price.Quantity));
            }

            // Sets the article number as the lookup key; bcFetchEqual then returns 0 on a match.
            articleComponent.bcSetValueFromStr(1979, price.ArticleNo);

            if (articleComponent.bcFetchEqual() == 0)
            {
                var currencyCode = articleComponent.bcGetStr(21602);
                decimal netPrice;

                // A non-empty currency code from the component means the customer's currency
                // applies, and the net price is then read from a different field than in the
                // company-currency case.
                if (!String.IsNullOrEmpty(currencyCode))
                {
                    price.Currency = currencyCode;
                    netPrice = Convert.ToDecimal(articleComponent.bcGetDouble(21419));
                }
                else
                {
                    price.Currency = session["CompanyInfo_CurrencyCode"] as string;
                    netPrice = Convert.ToDecimal(articleComponent.bcGetDouble(20792));
                }

                int intPrice = articleComponent.bcGetInt(2536);
                // VAT is zero when either the component's VAT output (2536) or the row's VAT code
                // is 0; otherwise the row's OutputVatPer is used as it is.
                if (intPrice == 0 || vatCode == 0)
                {
                    price.VatPercent = Decimal.Zero;
                }
                else
                {
                    price.VatPercent = outputVatPer;
                }

                //get the Discounted prices for this customer price list
                price.Discount1 = Convert.ToDecimal(articleComponent.bcGetDouble(21101));
                price.Discount2 = Convert.ToDecimal(articleComponent.bcGetDouble(21102));
                price.Discount3 = Convert.ToDecimal(articleComponent.bcGetDouble(21103));

                // A null or 0 session value means net invoicing; any other value means the stored
                // prices already include VAT.
                int? onlyGrossInvoicing = (int?) session["CompanyInfo_OnlyGrossInvoicing"];
                if (onlyGrossInvoicing == null || onlyGrossInvoicing == 0)
                {
                    // Net mode: stored prices are net and gross adds VAT; for example net 100 at
                    // 25% gives gross 100 * 1.25 = 125.
                    price.CustomerPrice = netPrice;
                    price.CustomerGrossPrice = price.CustomerPrice*(1 + price.VatPercent/100);
                    price.Price = inputPrice;
                    price.GrossPrice = price.Price*(1 + price.VatPercent/100);
                }
                else
                {
                    // Gross-only mode: stored prices include VAT and net is derived; for example
                    // 125 / 1.25 = 100.
                    price.CustomerGrossPrice = netPrice;
                    price.CustomerPrice = price.CustomerGrossPrice/(1 + price.VatPercent/100);
                    price.GrossPrice = inputPrice;
                    price.Price = price.GrossPrice/(1 + price.VatPercent/100);
                }

                return true;
            }
            // No match for the article number leaves price untouched.
            return false;
        }

        /// <summary>
        /// Takes the price list, project, discount groups and currency from the lookup row, then
        /// asks the component for the customer price and, in a second call, the list price. The
        /// three discounts are applied to the customer prices here.
        /// </summary>
        private static bool FillAgreedPrice750(Database database, dynamic articleComponent, IFusionSession session, ArticlePrice price)
        {
            if (price == null || string.IsNullOrEmpty(price.ArticleNo))
                return false;

            // Get article Details:
            var reader = database.GetReader("qry_Customer_Article_Lookup", "@CustomerNo", price.CustomerNo,
                                            "@ArticleNo", price.ArticleNo);
            if (reader == null || !reader.Read())
            {
                if (reader != null)
                    reader.Close();
                return false;
            }

            int projectNo, priceListNo, dgcustNo, dgartNo, currencyNo;
            string currencyCode;
            try
            {
                projectNo = reader["ProjectNo"].Convert(0);
                priceListNo = reader["PriceListNo"].Convert(0);
                dgcustNo = reader["DiscountGrpCustNo"].Convert(0);
                dgartNo = reader["DiscountGrpArtNo"].Convert(0);
                currencyNo = reader["CurrencyNo"].Convert(0);
                currencyCode = reader["CurrencyCode"].Convert<string>(null);
            }
            finally
            {
                reader.Close();
            }
            // A currency number of 0 or less means the row has none. Both the code and the number
            // then come from the company info in the session, and the number is 0 if that is
            // missing too.
            if (currencyNo <= 0)
            {
                // fallback on company currency if not already set:
                currencyCode = session["CompanyInfo_CurrencyCode"] as string;
                int? companyCurrencyNoAccess = (int?) session["CompanyInfo_CurrencyNo"];
                currencyNo = companyCurrencyNoAccess ?? 0;
            }

            dynamic price750;
            double netPrice;
            double grossPrice;
            double discount1;
            double discount2;
            double discount3;
            // vatStatus and returnCurrency only serve as out and ref arguments and are not read
            // afterwards.
            int vatStatus = 0;
            var returnCurrency = "";

            // The currencyNo passed in is overwritten by the out value, and bcGetPrice below uses
            // that returned number. A return value of 0 means success.
            price750 = articleComponent.bcGetCustomerPrice(price.CustomerNo, price.ArticleNo, currencyNo, 0, priceListNo, projectNo, 0, 0, 0, dgcustNo, dgartNo, decimal.ToDouble(price.Quantity), out currencyNo, out vatStatus, ref returnCurrency, out netPrice, out grossPrice, out discount1, out discount2, out discount3);

            if (price750 == 0)
            {
                price.Currency = currencyCode;
                // With a net price of 0 the ratio is undefined, so VatPercent keeps whatever the
                // request carried.
                if (netPrice != 0)
                {
                    // Example: gross 125 and net 100 give 125 / 100 - 1 = 0.25, which stays 0.25
                    // after rounding and becomes 25 after multiplying by 100.
                    price.VatPercent = Convert.ToDecimal(Math.Round((grossPrice/netPrice - 1), PriceDecimalPrecision)*100);
                }
                price.Discount1 = Convert.ToDecimal(discount1);
                price.Discount2 = Convert.ToDecimal(discount2);
                price.Discount3 = Convert.ToDecimal(discount3);
                // Discounts compound rather than add: net 100 with discounts of 10, 5 and 0 gives
                // 100 * 0.90 = 90, then 90 * 0.95 = 85.5, then 85.5.
                price.CustomerPrice = Convert.ToDecimal(netPrice)*(1 - price.Discount1/100);
                price.CustomerPrice = price.CustomerPrice *(1 - price.Discount2/100);
                price.CustomerPrice = price.CustomerPrice *(1 - price.Discount3/100);
                price.CustomerGrossPrice = Convert.ToDecimal(grossPrice)*(1 - price.Discount1/100);
                price.CustomerGrossPrice = Convert.ToDecimal(price.CustomerGrossPrice *(1 - price.Discount2/100));
                price.CustomerGrossPrice = Convert.ToDecimal(price.CustomerGrossPrice *(1 - price.Discount3/100));

                // The list price is fetched without customer terms, in the currency returned
                // above. If this call fails, the customer prices stand in for the list prices.
                price750 = articleComponent.bcGetPrice(price.ArticleNo, currencyNo, 0, out netPrice, out grossPrice);
                if (price750 == 0)
                {
                    price.Price = Convert.ToDecimal(netPrice);
                    price.GrossPrice = Convert.ToDecimal(grossPrice);
                }
                else
                {
                    price.Price = price.CustomerPrice;
                    price.GrossPrice = price.CustomerGrossPrice;
                }

                // The result depends only on the first component call, so a failed list price
                // lookup still returns true.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fallback that uses no component: customer and list prices are both the row's Price1,
        /// discounts are left as they came, and it returns true whenever the row exists.
        /// </summary>
        private static bool FillAgreedPriceQuick(Database database, IFusionSession session, ArticlePrice price)
        {
            if (price == null || String.IsNullOrEmpty(price.ArticleNo))
                return false;

            // Get article Details:
            var reader = database.GetReader("qry_Customer_Article", "@CustomerNo", price.CustomerNo, "@ArticleNo", price.ArticleNo);
            if (reader == null || !reader.Read())
            {
                if (reader != null)
                    reader.Close();
                return false;
            }

            int vatCode;
            decimal outputVatPer;
            decimal inputPrice;
            string customerCurrency;

            try
            {
                // As in FillAgreedPrice, a VAT code that cannot be read becomes -1 and still
                // applies OutputVatPer; only 0 gives zero VAT.
                vatCode = reader["VATCode"].Convert(-1);
                outputVatPer = reader["OutputVatPer"].Convert(0m);
                inputPrice = reader["Price1"].Convert(0m);
                customerCurrency = reader["CurrencyCode"].Convert<string>(null);
            }
            finally
            {
                reader.Close();
            }


            price.VatPercent = vatCode != 0 ? outputVatPer : Decimal.Zero;
           

            // The customer currency from the row wins; a null or empty value falls back to the
            // company currency in the session.
            if (!String.IsNullOrEmpty(customerCurrency))
                price.Currency = customerCurrency;
            else
                price.Currency = session["CompanyInfo_CurrencyCode"] as string;

            int? onlyGrossInvoicing = (int?) session["CompanyInfo_OnlyGrossInvoicing"];
            if (onlyGrossInvoicing == null || onlyGrossInvoicing == 0)
            {
                // Net mode example: Price1 100 at 25% VAT sets both net prices to 100 and both
                // gross prices to 125.
                price.CustomerPrice = price.Price = inputPrice;
                price.CustomerGrossPrice = price.GrossPrice = inputPrice*(1 + price.VatPercent/100);
            }
            else
            {
                // In gross-only mode net is Price1 divided by the VAT factor, as in
                // FillAgreedPrice.
                price.CustomerPrice = price.Price = inputPrice/(1 + price.VatPercent/100);
                price.CustomerGrossPrice = price.GrossPrice = inputPrice;
            }
            return true;
        }

        /// <summary>
        /// Adds the available quantity of every matching stock row for the article, in the
        /// customer's warehouse, to stock.AvailableStock, on top of any value it already held.
        /// Returns true only when at least one row matched.
        /// </summary>
        private static bool FillStock(Database database, ComServer comServer, ArticleStock stock)
        {
            if (stock == null || stock.ArticleNo == null)
                return false;
            dynamic stockComponent = null;
            try
            {
                // The component is established and bound before any filter or fetch is applied to
                // it.
                stockComponent = comServer.CreateComponent(401);
                stockComponent.bcEstablishData();
                stockComponent.bcBindData();
                object customerWarehouse = database.ExecuteScalar("qry_Customer_Warehouse", "@CustomerNo", stock.CustomerNo);
                // A customer without a warehouse converts to the default 0, so the filter then
                // looks at warehouse 0.
                stock.WarehouseNo = customerWarehouse.Convert(0).ToString();
                // Single quotes in the article number are doubled so the value stays inside its
                // string literal; the warehouse number is numeric text from the conversion above.
                // Rows whose Available is 0 are filtered out.
                string filter = string.Format("ArticleNo = '{0}' AND WareHouseNo = {1} AND Available <> 0", stock.ArticleNo.Replace("'", "''"),
                                              stock.WarehouseNo);
                if (stockComponent.bcSetFilterRequeryStr(filter) == 0)
                {
                    // Both the filter call and the fetch calls return 0 on success; the do/while
                    // reads the first row before it moves on.
                    if (stockComponent.bcFetchFirst(0) == 0)
                    {
                        do
                        {
                            double available = stockComponent.bcGetDouble(7866);
                            // For example, rows with 3 and 2.5 available add 5.5 to
                            // AvailableStock.
                            stock.AvailableStock += available.Convert(0m);
                        } while (stockComponent.bcFetchNext(0) == 0);
                        return true;
                    }
                }
            }
            finally
            {
                // Runs on every exit path, including the return from inside the loop.
                Utilities.DisposeObject(stockComponent);
            }
            return false;
        }

        private static void GetStock(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            // Get DB Connection and Session variables
            var database = GlobalAdapter.GetDatabase(session);
            if (database == null)
                throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);
            var comServer = session.GetUserProperty("VafConnection") as ComServer;
            if (comServer == null)
                throw new ComServerException(ErrorMessages.NoCOMServer);

            // A missing "Stock" entry, or one that is not an ArticleStock, leads to the
            // ParameterNullException below.
            var stock = request.Body["Stock"] as ArticleStock;

            // Set Stock Component values and bind data
            if (stock != null)
            {
                // When no stock rows match, the response gets no "Stock" entry and no error is
                // raised.
                if (FillStock(database, comServer, stock))
                {
                    response.Body["Stock"] = stock;
                }
            }
            else
            {
                throw new ParameterNullException("Stock", typeof (ArticleStock).ToString());
            }
        }

        /// <summary>
        /// Picks a stored query definition, adds the language parameter, and builds search, sort
        /// and group conditions on top of it. It returns one page of rows as a table under "Data".
        /// Parameters are kept as one flat list of alternating name and value entries.
        /// </summary>
        private static void GetArticles(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            // Get DB Connection and Session variables
            var database = GlobalAdapter.GetDatabase(session);
            if (database == null)
                throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);
            var languageMappings = GlobalAdapter.GetLanguageMappings(session);

            // Retrieve the request info
            var startRecord = request.Body["StartRecord"].Convert(0);
            // Paging values that are missing convert to 0.
            var maxRecords = request.Body["MaxRecords"].Convert(0);
            var addonArticle = request.Body["AddonArticle"] as string;
            var searchField = request.Body["SearchField"] as string;
            var searchValue = request.Body["SearchValue"] as string;
            var subGroups = request.Body["AllowSubGroups"] as List<int>;
            var mainGroups = request.Body["AllowMainGroups"] as List<int>;
            var interGroups = request.Body["AllowInterGroups"] as List<int>;
            var isFreight = request.Body.Get("FreightArticles", false);
            var isQuickSearch = request.Body.Get("QuickSearch", false);
            var languageCode = languageMappings.GetLanguageCodeByLanguageIso(request.Body["LanguageId"] as string);
            // Conditions sent by the caller are kept, and the handler adds its own conditions to
            // them.
            var whereConditions = request.Body["Conditions"] as FilterElements ?? new FilterElements();

            // Build the query
            QueryDef queryDef;
            // Freight comes first, then quick search, then add-on article, then the full query;
            // only the add-on case adds a filter of its own.
            if (isFreight)
            {
                queryDef = database.Model.GetQuery("qry_Article_Freight");
            }
            else if (isQuickSearch)
            {
                queryDef = database.Model.GetQuery("qry_Article_Search");
            }
            else if (!string.IsNullOrEmpty(addonArticle))
            {
                queryDef = database.Model.GetQuery("qry_Article_AddOn");
                whereConditions.Add(new FilterCondition("AddonProduct", addonArticle));
            }
            else
            {
                queryDef = database.Model.GetQuery("qry_Article_Full");
            }

            // Get the update paramlist for the query
            var parameterList = queryDef.GetDefaultParams();
            // The name and value go in as a pair; an unknown language becomes an empty string.
            parameterList.Add("@LanguageId");
            parameterList.Add(languageCode ?? String.Empty);
            var queryBuilder = new QueryBuilder(queryDef.GetQuery(database.Provider));
            // Where
            if (request.Body.ContainsKey("SearchValue"))
            {
                // A search runs whenever the key exists, so a value that is present but null or
                // blank throws instead of listing everything.
                searchValue = (searchValue != null) ? searchValue.Trim() : String.Empty;
                // Kludge to ignore % and _ characters that come in the query...
                searchValue = searchValue.Replace("%", "[%]").Replace("_", "[_]");
                // Wrapping % and _ in brackets makes them literal characters in a SQL Server LIKE
                // pattern.
                if (String.IsNullOrEmpty(searchValue))
                    throw new ArgumentException("SearchValue cannot be empty");

                // Each match is either a double-quoted phrase (group "exact"), in which a quote
                // between two non-space characters stays part of the phrase, or a run of non-space
                // characters (group "word").
                var m =
                    Regex.Match(searchValue,
                                "\"(?<exact>([^\"]|\\S\"\\S)+)\"" // exact phrase search
                                +
                                "|" // or...
                                +
                                @"(?<word>\S+)"); // single word search
                bool isPhraseSearch = false;
                string singleWordToMatch = null;
                // Exactly three @SearchWord parameters are always added, whatever the number of
                // tokens. Tokens after the third are ignored, and a missing token gives "%%",
                // which matches any non-null value.
                const int maxSearchWords = 3;
                for (int i = 0; i < maxSearchWords; i++)
                {
                    string matchedString = null;
                    // A quoted phrase has inner runs of whitespace collapsed to one space and
                    // always replaces singleWordToMatch, while a plain word only sets it if
                    // nothing is set yet. For example, red "big  box" lid gives the tokens red,
                    // big box and lid, and singleWordToMatch ends as "big box".
                    if (m.Groups["exact"].Success)
                    {
                        matchedString = Regex.Replace(m.Groups["exact"].Value, @"\s{2,}", " ");
                        singleWordToMatch = matchedString;
                    }
                    else if (m.Groups["word"].Success)
                    {
                        matchedString = m.Groups["word"].Value;
                        if (singleWordToMatch == null)
                            singleWordToMatch = matchedString;
                    }
                    parameterList.Add("@SearchWord" + i);
                    parameterList.Add("%" + matchedString + "%");
                    // Becomes true once a second or third token exists; a single quoted phrase on
                    // its own still counts as a single search.
                    isPhraseSearch |= i > 0 && m.Success;
                    m = m.NextMatch();
                }
                // @LikeSearch wraps the chosen single token in % and is the pattern used by the
                // PATINDEX sort expressions below.
                parameterList.Add("@LikeSearch");
                parameterList.Add("%" + singleWordToMatch + "%");

                // Without a search field, the query's own pattern filters are used:
                // FlexiPatternSearch for several tokens, and SinglePatternSearch plus a
                // number/name sort for one.
                if (String.IsNullOrEmpty(searchField))
                {
                    if (isPhraseSearch)
                    {
                        // multiple words combined, so sort by sum of patternindices of words
                        whereConditions.Add(new FilterExpression(queryDef.GetParam("FlexiPatternSearch").Content));
                    }
                    else
                    {
                        // single search string, so sort by Number/Name patternindices using LIKE:
                        whereConditions.Add(new FilterExpression(queryDef.GetParam("SinglePatternSearch").Content));
                        // search by number/name first:
                        whereConditions.Insert(0,
                                               new SortCondition(
                                                   "PATINDEX(@LikeSearch, $Number), PATINDEX(@LikeSearch, $Name)"));
                    }
                }
                else
                {
                    // The field name is formatted straight into the SQL text, so only word
                    // characters and dots are accepted.
                    if (!Regex.IsMatch(searchField, @"^[\w.]+$"))
                        throw new ArgumentException("SearchField is not a valid field name");
                    whereConditions.Add(
                        new FilterExpression(string.Format(queryDef.GetParam("FieldPatternSearch").Content, searchField)));
                    // Sort conditions are inserted at position 0, so they come before any
                    // condition the caller supplied.
                    if (!isPhraseSearch)
                    {
                        // search by index on field, however there's a lot of fields so order by is done on SQL end
                        whereConditions.Insert(0,
                                               new SortCondition(string.Format("PATINDEX(@LikeSearch, ${0})", searchField)));
                    }
                }
            }
            // One group gives an equality condition and several give a sorted IN list; an empty
            // list adds nothing. The integers are joined directly into the text, so [5, 2] gives
            // ART.MainGroupNo IN (2,5).
            if (mainGroups != null)
            {
                if (mainGroups.Count == 1)
                    whereConditions.Add(new FilterCondition("ART.MainGroupNo", mainGroups.First()));
                else if (mainGroups.Count > 1)
                    whereConditions.Add(new FilterExpression("ART.MainGroupNo IN (" + string.Join(",", mainGroups.OrderBy(x => x)) + ")"));
            }
            if (interGroups != null)
            {
                if (interGroups.Count == 1)
                    whereConditions.Add(new FilterCondition("ART.IntermediateGroupNo", interGroups.First()));
                else if (interGroups.Count > 1)
                    whereConditions.Add(new FilterExpression("ART.IntermediateGroupNo IN (" + string.Join(",", interGroups.OrderBy(x => x)) + ")"));
            }
            if (subGroups != null)
            {
                if (subGroups.Count == 1)
                    whereConditions.Add(new FilterCondition("ART.SubGroupNo", subGroups.First()));
                else if (subGroups.Count > 1)
                    whereConditions.Add(new FilterExpression("ART.SubGroupNo IN (" + string.Join(",", subGroups.OrderBy(x => x)) + ")"));
            }

            // The builder returns the parameters its conditions need, and these are appended after
            // the search parameters.
            parameterList.AddRange(queryBuilder.AddConditions(whereConditions));

            // References to dbo. are rewritten to the database's owner in brackets.
            var query = queryBuilder.ToString().Replace("dbo.", "[" + database.Owner + "].");
            // The reader is limited to startRecord + maxRecords rows, and GetDataTable then takes
            // maxRecords rows starting at startRecord; for example 20 and 10 read at most 30 rows
            // for a page of 10.
            using (var reader = database.GetReader(startRecord + maxRecords, query, parameterList.ToArray()))
            {
                // A null reader means the query failed, and the database's last error is thrown.
                if (reader != null)
                {
                    try
                    {
                        var data = new BrowseDataTable(reader.GetDataTable("Result", startRecord, maxRecords));
                        response.Body["Data"] = data.SourceTable;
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
        /// Returns the main, intermediate and sub group tables under their own keys. Each query
        /// stands alone: a null reader just leaves its key out, and ErrorCode is set to 0 in every
        /// case.
        /// </summary>
        private static void GetProductGroups(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            // Get DB Connection and Session variables
            var database = GlobalAdapter.GetDatabase(session);
            if (database == null)
                throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);

            var reader = database.GetReader("qry_MainGroup");

            if (reader != null)
                using (reader)
                    response.Body["MainGroup"] = reader.GetDataTable("MainGroup");

            reader = database.GetReader("qry_IntermediateGroup");

            if (reader != null)
                using (reader)
                    response.Body["IntermediateGroup"] = reader.GetDataTable("IntermediateGroup");

            reader = database.GetReader("qry_SubGroup");

            if (reader != null)
                using (reader)
                    response.Body["SubGroup"] = reader.GetDataTable("SubGroup");

            response.Head.ErrorCode = 0;
        }

        /// <summary>
        /// Looks up a currency by its code and returns its name, number and rounding step as
        /// "CurrencyInfo". When the code is empty or no row is found, nothing is added to the
        /// response and only a log entry is written.
        /// </summary>
        private static void GetCurrencyInfo(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            // Get DB Connection and Session variables
            var database = GlobalAdapter.GetDatabase(session);
            if (database == null)
                throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);

            var currencyCode = request.Body["Currency"] as string;

            if (!string.IsNullOrEmpty(currencyCode))
            {
                using (var reader = database.GetReader("qry_Currency_Info", "@CurrencyCode", currencyCode))
                {
                    if (reader != null && reader.Read())
                    {
                        try
                        {
                            var info = new CurrencyInfo
                                                    {
                                                        CurrencyName = reader["CurrencyCode"].Convert(String.Empty),
                                                        CurrencyNumber = reader["CurrencyNo"].Convert(0)
                                                    };

                            // Maps the stored rounding code to the step kept in TruncateAmount1;
                            // code 8 and any code not listed give 0.01.
                            switch (reader["RoundingCode"].Convert(0))
                            {
                                case 8: //Nearest cent
                                    info.TruncateAmount1 = 0.01m;
                                    break;
                                case 9:
                                    info.TruncateAmount1 = 0.05m;
                                    break;
                                case 1: //Nearest 10
                                    info.TruncateAmount1 = 0.10m;
                                    break;
                                case 2: //Nearest 50
                                    info.TruncateAmount1 = 0.50m;
                                    break;
                                case 3: //Nearest 100
                                    info.TruncateAmount1 = 1.00m;
                                    break;
                                case 4: //Nearest 1000
                                    info.TruncateAmount1 = 10.00m;
                                    break;
                                case 5: //Nearest 5000
                                    info.TruncateAmount1 = 50.00m;
                                    break;
                                case 6: //Nearest 10000
                                    info.TruncateAmount1 = 100.00m;
                                    break;
                                case 7: //Nearest 100000
                                    info.TruncateAmount1 = 1000.00m;
                                    break;
                                default:
                                    info.TruncateAmount1 = 0.01m;
                                    break;
                            }

                            // The return skips the logging below; the finally still closes the
                            // reader before the using block disposes it.
                            response.Head.ErrorCode = 0;
                            response.Body["CurrencyInfo"] = info;

                            return;
                        }
                        finally
                        {
                            reader.Close();
                        }
                    }
                }
            }

            Logging.Log(LogContent.All, String.Format(ErrorMessages.UnableToConnectToDatabase, currencyCode));
        }

        /// <summary>
        /// Returns one column of one article as "DataValue". Note and picture names are built from
        /// the article number without a database call. Other columns come from a scalar query on
        /// Article, filtered by ShowOnWebYesNo only when that value is given.
        /// </summary>
        private static void GetArticleValue(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            IMessageBody body = request.Body;

            // Get DB Connection and Session variables
            var database = GlobalAdapter.GetDatabase(session);
            if (database == null)
                throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);
            var languageMappings = GlobalAdapter.GetLanguageMappings(session);

            string articleNo = body["ArticleNo"].Convert<string>(null);
            var columnName = body["ColumnName"].Convert<string>(null);
            // -1 is the marker for "no ShowOnWeb filter" and is used when the value is missing.
            var showOnWeb = body["ShowOnWeb"].Convert(-1);

            if (string.Equals(columnName, "Note", StringComparison.OrdinalIgnoreCase)
                || string.Equals(columnName, "NoteFile", StringComparison.OrdinalIgnoreCase))
            {
                // Note and NoteFile give the same answer: the cleaned article number with .txt
                // appended.
                response.Body["DataValue"] = FileUtil.CleanFileName(articleNo) + ".txt";
                return;
            }

            if (string.Equals(columnName, "PictureFile", StringComparison.OrdinalIgnoreCase)
                || string.Equals(columnName, "PictureExists", StringComparison.OrdinalIgnoreCase))
            {
                response.Body["DataValue"] = FileUtil.CleanFileName(articleNo) + ".jpg";
                return;
            }

            if (string.Equals(columnName, "ArticleName", StringComparison.OrdinalIgnoreCase))
            {
                string cultureLanguageCode = languageMappings.GetLanguageCodeByLanguageIso(body["Culture"] as string);
                // ArticleName becomes an expression that calls the owner's GetArticleText with the
                // article number, the mapped language code and Name.
                columnName = string.Format("[{0}].GetArticleText(ArticleNo,'{1}',Name)", database.Owner, cultureLanguageCode);
            }
            else if (!string.IsNullOrEmpty(columnName) && !Regex.IsMatch(columnName, @"^[\w.\[\]]+$"))
            {
                // Other names go into the column list, so they must be made of word characters,
                // dots and square brackets; a null or empty name skips this check.
                throw new ArgumentException("ColumnName is not a valid column name");
            }

            response.Body["DataValue"] = (showOnWeb != -1)
                                       ? database.ExecuteScalar("Article", "@cols", columnName, "ArticleNo", articleNo, "ShowOnWebYesNo", showOnWeb)
                                       : database.ExecuteScalar("Article", "@cols", columnName, "ArticleNo", articleNo);
        }

        /// <summary>
        /// Creates and configures component 107 for FillAgreedPrice. Any exception is logged and
        /// turned into null, which GetPrice takes as the cue to use the query-only path.
        /// </summary>
        private static object CreateArticleComponent(ComServer server)
        {
            try
            {
                dynamic article = server.CreateComponent(107);
                if (article != null)
                {
                    object extraColumns = new int[] {2536}; // vat percentage output
                    object ignoreColumn = new int[] {2541}; // vat status output
                    object requestedIds = new int[] {1979, 2536};

                    // establish all the required Businessclasses
                    article.bcEstablishData();

                    // These arguments are passed by ref, so each array sits in a local object
                    // variable rather than being passed directly.
                    article.bcAddMoreColumns(ref extraColumns, ref ignoreColumn);
                    article.bcSetRequestedObjectIDs(ref requestedIds);

                    // Setup runs in the order establish, add columns, requested ids, read-only
                    // flags, then bind; the component is returned only after bcBindData.
                    article.bcSetReadOnly(1979, 1);
                    article.bcSetReadOnly(2536, 1);

                    article.bcBindData();
                    return article;
                }
            }
            catch (Exception x)
            {
                Logging.Log(LogContent.Medium, "ArticleService: Unable to establish article component", x);
            }
            return null;
        }

        /// <summary>
        /// Creates component 2160 for FillAgreedPrice750. On failure it logs the error, asks for an
        /// application server restart and returns null, so GetPrice falls back to the quick path.
        /// </summary>
        private static object CreatePriceLookupComponent(ComServer server)
        {
            try
            {
                dynamic article = server.CreateComponent(2160);
                if (article != null)
                {
                    article.bcEstablishData();
                    article.bcBindData();
                    return article;
                }
            }
            catch (Exception x)
            {
                Logging.Log(LogContent.Medium, "ArticleService: Unable to establish price lookup component", x);

                // The flag is tested outside the lock so that later failures skip locking, and
                // tested again inside it so that two threads failing together request only one
                // restart.
                if (!_serviceIsRestarting)
                {
                    lock (_restartLock)
                    {
                        if (!_serviceIsRestarting)
                        {
                            // It is set before the restart call, so the next thread to take the
                            // lock sees true and skips the restart.
                            _serviceIsRestarting = true;
                            ServerUtilities.RestartApplicationServer("ArticleService: Unable to establish price lookup component");
                        }
                    }
                }
            }
            return null;
        }
    }
}
