/*
 * Loads ERP article lists through the Global.Article GetArticles request and serves per-row field
 * values, adding agreed prices and stock to rows only when they are needed.
 * bdRequeryFilterCondition turns FilterTable entries and component properties into a MessageBody
 * of conditions, search values, a freight flag and allowed product-group lists, and then calls the
 * inherited ExecuteRequest, which replaces BrowseTable. bdGetValue fills price or stock columns
 * for the current row before reading them. After the request, every row is filled when the sort
 * order names price, discount, vat or stock. GetAllowedProductGroups works out the main,
 * intermediate and sub group ids the session user may see and caches them by user-group hash and
 * group, and the static FindArticles quick search uses the same lists.
 */
using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Data.Sql;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Sys.Lib.Utils;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Config;

namespace Evvilix.eShop.Web.Erp;


/// <summary>
/// Represents the ERP system "ErpArticleDataClass" class.
/// </summary>
public class ErpArticleDataClass : ErpBaseDataClass
    {
        #region Allowed Product groups
        /// <summary>
        /// Helper class for caching allowed product groups
        /// </summary>
        public class AllowedProductGroups
        {
            /// <summary>
            /// Gets a value indicating whether this instance has values.
            /// </summary>
            /// <value><c>true</c> if this instance has values; otherwise, <c>false</c>.</value>
            public bool HasValues => (MainGroups.Count > 0 || InterGroups.Count > 0 || SubGroups.Count > 0);

            /// <summary>
            /// Constructor
            /// </summary>
            public AllowedProductGroups()
            {
                // The lists start empty, so HasValues stays false until GetAllowedProductGroups
                // adds ids, and callers then receive null instead of an empty instance.
                MainGroups = new List<int>();
                InterGroups = new List<int>();
                SubGroups = new List<int>();
            }

            /// <summary>
            /// Each list holds ERP group ids for one level; GetAllowedProductGroups also adds 0
            /// entries to some lists, and those entries count toward HasValues.
            /// </summary>
            public List<int> MainGroups { get; private set; }
            public List<int> InterGroups { get; private set; }
            public List<int> SubGroups { get; private set; }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ErpArticleDataClass"/> class.
        /// </summary>
        /// <param name="baseserver">The base server.</param>
        /// <param name="compId">The comp id.</param>
        public ErpArticleDataClass(BaseServer baseserver, ComponentID compId) : base(baseserver, compId)
        {
        }

        /// <summary>
        /// Every agreed-price lookup in _FillPriceDataTable asks for a quantity of one.
        /// </summary>
        private static readonly decimal Quantity = 1.0M;

        /// <summary>
        /// Gets the type of the KeywordEnum.
        /// </summary>
        /// <value>The type of the keyword.</value>
        public override System.Type KeywordEnum => typeof(ArticleFields);

        /// <summary>
        /// Gets the object id from keyword.
        /// </summary>
        /// <param name="keyword">The keyword.</param>
        /// <returns></returns>
        public override int GetObjectIdFromKeyword(string keyword)
        {
            // The parse ignores case, so "mainGroupNo" and "MAINGROUPNO" give the same id. Unknown
            // keywords give 0, which the base indexer treats as a plain column lookup. Numeric
            // strings also parse, for example "5" gives 5.
            if (System.Enum.TryParse(keyword, true, out ArticleFields x))
            {
                return (int)x;
            }

            return 0;
        }
        
        /// <summary>
        /// Requeries for filter condition result.
        /// Using non-async method call in MessageBody.
        /// </summary>
        /// <returns></returns>
        public override ErrorCodes bdRequeryFilterCondition()
        {
            //
            //Overriden method. Do not throw any exceptions (return Result enumeration instead).
            //

            var result = base.bdRequeryFilterCondition();
            // Work continues only after a successful base requery; any other code falls through
            // and is returned unchanged at the end.
            if (result == ErrorCodes.Succeeded)
            {
                //
                //#568 Param that decides wether or not freight articles should be included
                //
                bool freightArticles = false;
                string productGroup = null;
                var conditions = new FilterElements();
                // This starts from the IgnoreGroups property, defaulting to false; later steps can
                // only switch it on, never off.
                bool ignoreGroups = GetProperty("IgnoreGroups")?.Convert(false) ?? false;
                var body = new MessageBody();
                body["Conditions"] = conditions;

                string promotionId;
                bool enablePriceSortOrder, enableStockSortOrder;

                // The current culture goes with every request so that article texts come back in
                // the user's language.
                body["LanguageId"] = MainClass.Library.CurrentCulture;

                // Keys are compared exactly, so they must arrive in lower case. Any key not listed
                // becomes a plain FilterCondition that uses the key as the field name.
                foreach (System.Collections.Generic.KeyValuePair<string, object> filter in FilterTable)
                {
                    switch (filter.Key)
                    {
                        case "groupnumber":
                            // The group number is kept out of the conditions; it only narrows the
                            // allowed group lists passed to GetAllowedProductGroups below.
                            productGroup = filter.Value?.ToString();
                            break;
                        //#299 Search with Name parameter, both from cshtml and JSON queries.
                        case "name":
                            // A value that is not a string gives a null SearchValue; a non-empty
                            // SEARCHVALUE property below overwrites this entry.
                            body["SearchValue"] = (filter.Value as string);
                            break;
                        case "freight":
                            // The presence of the key is enough to set the flag; its value is
                            // ignored.
                            freightArticles = true;
                            break;
                        case "ignoregroups":
                            ignoreGroups = true;
                            break;
                        case "addonproducts":
                            body["AddonArticle"] = filter.Value;
                            break;
                        case "filter":
                            // Blank values and values that are not strings are skipped, so no
                            // empty expression is sent.
                            if (!string.IsNullOrWhiteSpace(filter.Value as string))
                            {
                                conditions.Add(new Evvilix.Sys.Lib.Data.FilterExpression((string)filter.Value));
                            }
                            break;
                        //
                        // Skip this special field. These parameters are handled internal
                        // by ERP, AFS
                        //
                        case "grouplevel":
                            // Dropping grouplevel here keeps it from reaching the default branch
                            // as a field condition.
                            break;
                        
                        default:
                            // For example, a filter entry ("stockno", 5) becomes
                            // FilterCondition("stockno", 5).
                            conditions.Add(new FilterCondition(filter.Key, filter.Value));
                            break;
                    }
                }

                //
                // Check for free text search
                //

                promotionId = GetProperty("SEARCHVALUE");
                // When the SEARCHVALUE property is set, it and SEARCHFIELD replace any SearchValue
                // taken from a name filter.
                if (!string.IsNullOrEmpty(promotionId))
                {
                    body["SearchValue"] = promotionId;
                    body["SearchField"] = GetProperty("SEARCHFIELD");

                    if (!ignoreGroups)
                    {
                        // A property search may switch off group restriction through the global
                        // integration setting, but it cannot switch it back on once a filter or
                        // property has set it.
                        ignoreGroups =
                            Domain.Configuration.GlobalIntegration.IgnoreProductGroupsInArticleSearch;
                    }
                }

                // This is always sent, so the server receives false when no freight key was given.
                body["FreightArticles"] = freightArticles;

                //
                //Request with parameter not returning freight, otherwise request with parameter true.
                //#568 Starts
                //

                if (!freightArticles && !ignoreGroups)
                {
                    try
                    {
                        // Group restriction applies only when neither freight articles nor
                        // ignore-groups is requested. A null result stops the requery with
                        // NotValidMemberForGroups, and no request is sent.
                        var items = GetAllowedProductGroups(productGroup);
                        if (items == null)
                        {
                            return ErrorCodes.NotValidMemberForGroups;
                        }
                        // The constructor creates all three lists, so in practice these checks
                        // pass whenever items is not null.
                        if (items.MainGroups != null)
                        {
                            body["AllowMainGroups"] = items.MainGroups;
                        }
                        if (items.InterGroups != null)
                        {
                            body["AllowInterGroups"] = items.InterGroups;
                        }
                        if (items.SubGroups != null)
                        {
                            body["AllowSubGroups"] = items.SubGroups;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // After an exception the request still runs, but without any allowed-group
                        // lists in the body.
                        Logging.Log(LogContent.Warning, "Product group: " + productGroup + " " + ex.Message);
                    }
                }

                //#568 Ends

                enablePriceSortOrder = enableStockSortOrder = false;

                // The regexes match substrings and ignore case. "Price desc" enables the price
                // fill and sends no SortCondition, a field name that contains "vat" counts the
                // same, and "Name asc" is sent as an ordinary SortCondition.
                if (HasSortOrder())
                {
                    enablePriceSortOrder = System.Text.RegularExpressions.Regex.IsMatch(this.SortOrder, "price|discount|vat",
                        System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    enableStockSortOrder = System.Text.RegularExpressions.Regex.IsMatch(this.SortOrder, "stock",
                        System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                    if (!enablePriceSortOrder && !enableStockSortOrder)
                    {
                        conditions.Add(new SortCondition(this.SortOrder));
                    }
                }

                //
                //Request.
                //#568 There are some changes in parameters.
                //

                result = ExecuteRequest(body, "Global.Article", "GetArticles", 10_000);
                // On success, ExecuteRequest has already replaced BrowseTable with the returned
                // rows and accepted changes.
                if (result == ErrorCodes.Succeeded)
                {
                    // Passing null fills every row of the new table, so columns named in the sort
                    // order have values on every row rather than only on rows read so far.
                    if (BrowseTable != null && HasSortOrder())
                    {
                        if (enablePriceSortOrder)
                            _FillPriceDataTable(null);
                        if (enableStockSortOrder)
                            _FillStockAmountDataTable(null);
                    }
                    // On failure, the error from ExecuteRequest is returned below.
                    return ErrorCodes.Succeeded;
                }
            }
            // The error from the base requery or the request is returned, as in the document
            // and contact classes.
            return result;
        }

        /// <summary>
        /// Override to map special (aliased) ERP columns for SortOrder parsing.
        /// </summary>
        /// <param name="objectId">keyword id number</param>
        /// <returns>Field name or null</returns>
        public override string GetFieldObjectName(int objectId)
        {
            // This mapping feeds MapFilterField, MapSortOrderField and the base bdGetValue. Both
            // DescriptionMatchesMainGroupNo and MainGroupNo resolve to the MainGroupNo column, and
            // unlisted ids fall back to the base mapping.
            switch (objectId)
            {
                case (int)ArticleFields.DateModified:
                    return "";

                case (int)ArticleFields.GroupNoMain:
                    return "";

                case (int)ArticleFields.Manufacturer:
                    return "";

                case (int)ArticleFields.GroupNumber:
                    return "";

                case (int)ArticleFields.SecondNo:
                    return "";

                case (int)ArticleFields.DescriptionMatchesMainGroupNo:
                    return "MainGroupNo";

                case (int)ArticleFields.MainGroupNo:
                    return "MainGroupNo";

                case (int)ArticleFields.InterGroupNo:
                    return "InterGroupNo";

                case (int)ArticleFields.SubGroupNo:
                    return "SubGroupNo";

                default:
                    return base.GetFieldObjectName(objectId);
            }
        }

        /// <summary>
        /// Get value of keyword field.
        /// </summary>
        /// <param name="objectId">data id</param>
        /// <returns>Value of keyword</returns>
		public override object bdGetValue(int objectId)
		{
			// Some of these cases derive their value from other fields, and others fill the
			// current row from the ERP server before the base class reads the mapped column.
			switch (objectId)
			{
                case (int)ArticleFields.Download:
                case (int)ArticleFields.DocumentDownload:
                    // The file name comes from the article number passed through CleanFileName,
                    // with a fixed extension; it is not read from the table.
                    return bdGetString((int)ArticleFields.Number).CleanFileName() + ".txt";

                case (int)ArticleFields.Picture:
                case (int)ArticleFields.ImageFile:
                    return bdGetString((int)ArticleFields.Number).CleanFileName() + ".jpg";

                case (int)ArticleFields.PriceSalesList:
                case (int)ArticleFields.NetPriceAgreement:
                case (int)ArticleFields.GrossPriceAgreement:
                case (int)ArticleFields.DiscountPercentage:
                case (int)ArticleFields.SecondDiscount:
                case (int)ArticleFields.IsOnPromotion:
                case (int)ArticleFields.PriceWithDiscount:
                case (int)ArticleFields.GrossPrice:
                case (int)ArticleFields.CustomerPrice:
                    {
                        // The current row is filled at most once, because its _PriceProcess_ flag
                        // is set; the base class then reads the column that GetFieldObjectName
                        // maps.
                        _FillPriceDataTable(this.BrowseTable.Current);
                        return base.bdGetValue(objectId);
                    }

                case (int)ArticleFields.PhysicalInStock: // In stock
                case (int)ArticleFields.AvailableInStock: //Available
                case (int)ArticleFields.InStockIncChanges: //Incoming
                    {
                        // This works like the price case, but uses the _StockProcess_ flag and the
                        // stock columns.
                        _FillStockAmountDataTable(this.BrowseTable.Current);
                        return base.bdGetValue(objectId);
                    }

                case (int)ArticleFields.PriceSalesListForCalc:
                    {
                        // For example, with SupportUnitAmount on, UnitAmount 12 and PriceSalesList
                        // 2.50, the result is 30.00; with UnitAmount 0 or the setting off, it is
                        // 2.50. Reading PriceSalesList goes through bdGetValue, so prices are
                        // filled first.
                        if (Domain.Configuration.GeneralConfiguration.SupportUnitAmount && bdGetDecimal((int)ArticleFields.UnitAmount) > 0)
                        {
                            return bdGetDecimal((int)ArticleFields.PriceSalesList) * bdGetDecimal((int)ArticleFields.UnitAmount);
                        }
                        
                        return bdGetDecimal((int) ArticleFields.PriceSalesList);
                    }

                case (int)ArticleFields.NetPriceAgreementCalc:
                    {
                        // This applies the same unit-amount rule to the net agreement price.
                        if (Domain.Configuration.GeneralConfiguration.SupportUnitAmount && bdGetDecimal((int)ArticleFields.UnitAmount) > 0)
                        {
                            return bdGetDecimal((int)ArticleFields.NetPriceAgreement) * bdGetDecimal((int)ArticleFields.UnitAmount);
                        }
                        
                        return bdGetDecimal((int) ArticleFields.NetPriceAgreement);
                    }

                case (int)ArticleFields.PriceWithDiscountCalc:
                    {
                        // This applies the same unit-amount rule to the discounted price.
                        if (Domain.Configuration.GeneralConfiguration.SupportUnitAmount && bdGetDecimal((int)ArticleFields.UnitAmount) > 0)
                        {
                            return bdGetDecimal((int)ArticleFields.PriceWithDiscount) * bdGetDecimal((int)ArticleFields.UnitAmount);
                        }
                        
                        return bdGetDecimal((int) ArticleFields.PriceWithDiscount);
                    }

                case (int)ArticleFields.GrossPriceAgreementCalc:
                    {
                        // This applies the same unit-amount rule to the gross agreement price.
                        if (Domain.Configuration.GeneralConfiguration.SupportUnitAmount && bdGetDecimal((int)ArticleFields.UnitAmount) > 0)
                        {
                            return bdGetDecimal((int)ArticleFields.GrossPriceAgreement) * bdGetDecimal((int)ArticleFields.UnitAmount);
                        }
                        
                        return bdGetDecimal((int) ArticleFields.GrossPriceAgreement);
                    }

                case (int)ArticleFields.MainAndSubGroupSlug:
                case (int)ArticleFields.MainGroupAndSubGroupNo:
                    // Both keywords return one number chosen from the deepest non-zero group
                    // level.
                    return _getGroupNumberForCrumbs();

                default:
					return base.bdGetValue(objectId);
			}
		}

        /// <summary>
        /// Returns the product group number to use for breadcrumb and taxon ID lookups.
        /// SubGroupNo > InterGroupNo > MainGroupNo.
        /// </summary>
        private int _getGroupNumberForCrumbs()
        {
            // For example, SubGroupNo 7 gives 7 plus SubGroupAdd. If SubGroupNo is 0 and
            // InterGroupNo is 3, the result is 3 plus IntermediateGroupAdd. Otherwise MainGroupNo
            // is returned with no offset.
            if (bdGetInt((int)ArticleFields.SubGroupNo) > 0)
                return bdGetInt((int)ArticleFields.SubGroupNo) + Domain.Configuration.ProductGroup.SubGroupAdd;
            if (bdGetInt((int)ArticleFields.InterGroupNo) > 0)
                return bdGetInt((int)ArticleFields.InterGroupNo) + Domain.Configuration.ProductGroup.IntermediateGroupAdd;
            return bdGetInt((int)ArticleFields.MainGroupNo);
        }

		/// <summary>
		/// ToString method
		/// </summary>
		/// <returns>Object name</returns>
		public override string ToString()
		{
			// This fixed name is returned regardless of the loaded data.
			return "Article";
		}

        #region Private methods

        /// <summary>
        /// This writes agreed prices into one row, or into every row of BrowseTable when row is
        /// null.
        /// </summary>
        private void _FillPriceDataTable(DataRow row)
        {
            if (BrowseTable == null)
                return;

            // Only the single-row path checks the flag; a null row reprocesses every row,
            // including rows already marked.
            if (row != null)
            {
                var value = row.GetValue("_PriceProcess_");
                if (value != null && (bool)value)
                    return;
            }

            // A single row is wrapped in an array so that both cases share one loop.
            var rows = row != null ? (System.Collections.ICollection)new[] { row } : BrowseTable.Rows;

            // The BONUS property must equal "Yes" exactly, with case counting.
            var bonusYes = GetProperty("BONUS") == "Yes";

            foreach (DataRow dr in rows)
            {
                // The article number is trimmed before the lookup, and the price is asked for the
                // fixed quantity of one.
                var article = ErpServerCommon.GetAgreedPrice(dr["Number"].Convert(string.Empty).Trim(), Quantity,
                    bonusYes);

                // When no price comes back, the columns keep their values, but the row is still
                // flagged below, so it is not looked up again.
                if (article != null)
                {
                    dr.SetValue("Currency", article.Currency);
                    dr.SetValue("Price", article.Price);
                    dr.SetValue("GrossPrice", article.GrossPrice);
                    dr.SetValue("CustomerPrice", article.CustomerPrice);
                    dr.SetValue("CustomerGrossPrice", article.CustomerGrossPrice);
                    dr.SetValue("Discount1", article.Discount1);
                    dr.SetValue("Discount2", article.Discount2);
                    dr.SetValue("Vat", article.VatPercent);

                    // The bonus state is stored as 1 or 0, not as a boolean.
                    dr.SetValue("IsBonusYesNo", (article.IsBonus ? 1 : 0));
                }

                dr.SetValue("_PriceProcess_", true);
            }

            // Accepting changes commits the SetValue edits, so the added columns do not leave rows
            // in a modified state.
            BrowseTable.AcceptChanges();
        }

        /// <summary>
        /// This writes stock amounts into one row, or into every row when row is null, using the
        /// same flag pattern as the price fill.
        /// </summary>
        private void _FillStockAmountDataTable(DataRow row)
        {
            if (BrowseTable == null)
                return;

            if (row != null)
            {
                var value = row.GetValue("_StockProcess_");
                if (value != null && (bool)value)
                    return;
            }

            var rows = row != null ? (System.Collections.ICollection)new[] { row } : BrowseTable.Rows;

            foreach (DataRow dr in rows)
            {
                // An exception for one row is swallowed and the loop goes on; that row stays
                // unflagged, so a later read tries again.
                try
                {
                    // As with prices, the lookup uses the trimmed article number.
                    var stocks = ErpServerCommon.GetStock(dr["Number"].Convert(string.Empty).Trim());

                    if (stocks != null)
                    {
                        dr.SetValue("AvailableInStock", stocks.AvailableStock);
                        dr.SetValue("PhysicalInStock", stocks.PhysicalStock);
                        dr.SetValue("InStockIncChanges", stocks.StockInChanges);
                    }

                    // The flag is set even when GetStock returns null, so an empty answer is not
                    // requested again.
                    dr.SetValue("_StockProcess_", true);
                }
                catch
                {
                }
            }

            // Accepting changes commits the edits, as in the price fill.
            BrowseTable.AcceptChanges();
        }

        /// <summary>
        /// Gets the allowed main, intermediate and sub group ids for the specified user.
        /// </summary>
        public static AllowedProductGroups GetAllowedProductGroups(string productGroup)
        {
            // Any exception is logged as a warning, and null is returned below.
            try
            {
                Base.Main main = Base.Domain.MainClass;
                // Without a session there is no user, so null is returned.
                // bdRequeryFilterCondition then reports NotValidMemberForGroups, and FindArticles
                // returns null.
                if (main == null || main.Library.eShopSession == null)
                {
                    // Can occur when called from articlefinder.
                    return null;
                }
                var user = main.Library.eShopSession.User;

                // Cache full user-group-dependent result to save allocations and computation
                string cacheKey = "AllowedGroups|" + user.UserGroupsHash + "|" + productGroup;
                // The key combines the user-groups hash and the group text, for example
                // "AllowedGroups|<hash>|12". Users with the same groups therefore share one entry
                // per group.
                var cachedObj = Base.Domain.Cache.Get(cacheKey);
                if (cachedObj != null)
                {
                    var cached = (AllowedProductGroups)cachedObj;
                    // A cached empty result is still returned as null, so an empty answer is not
                    // recomputed while it stays cached.
                    return cached.HasValues ? cached : null;
                }

                var ret = new AllowedProductGroups();

                // Only a numeric productGroup narrows the result; null or text that is not a
                // number falls through to all of the user's groups.
                if (productGroup != null && int.TryParse(productGroup, out _))
                {
                    // The lookup passes the user's groups as well as the group number, and a null
                    // result leaves all three lists empty.
                    var group = Base.Domain.Configuration.ProductGroup.GetProductGroupItem(int.Parse(productGroup), user.UserGroups);
                    if (group != null)
                    {
                        //
                        //Top group (Main level / parent)
                        //


                        switch (group.GlobalLevel)
                        {
                            // When an intermediate group is chosen, its id goes into InterGroups
                            // and a 0 goes into SubGroups.
                            case Lib.Configuration.ProductGroupLevel.Intermediate:
                                ret.InterGroups.Add(group.ErpId);
                                ret.SubGroups.Add(0);
                                break;

                            // When a sub group is chosen, only its id is added.
                            case Lib.Configuration.ProductGroupLevel.Sub:
                                ret.SubGroups.Add(group.ErpId);
                                break;

                            // Main and any other level add the id to MainGroups, with 0 in
                            // InterGroups and SubGroups.
                            default:
                                ret.MainGroups.Add(group.ErpId);
                                ret.InterGroups.Add(0);
                                ret.SubGroups.Add(0);
                                break;
                        }

                        //
                        //Descendants (makes it possible to apply a wider product group without user changing groups)
                        //

                        foreach (var child in group.GetDescendants(user.UserGroups))
                        {
                            // Descendants visible to the user's groups are added by their level,
                            // so a wider group also allows the groups below it.
                            switch (child.GlobalLevel)
                            {
                                case Lib.Configuration.ProductGroupLevel.Intermediate:
                                    ret.InterGroups.Add(child.ErpId);
                                    break;

                                case Lib.Configuration.ProductGroupLevel.Sub:
                                    ret.SubGroups.Add(child.ErpId);
                                    break;

                                default:
                                    ret.MainGroups.Add(child.ErpId);
                                    break;
                            }
                        }
                    }
                }
                else
                {
                    // With no usable group number, every product group available to the user's
                    // groups is collected.
                    var groups = Base.Domain.Configuration.ProductGroup.GetProductGroupItems(user.UserGroups);
                    if (groups != null)
                    {
                        // Adding 0 first to each list makes HasValues true whenever groups is not
                        // null, even when it holds no groups.
                        ret.InterGroups.Add(0);
                        ret.MainGroups.Add(0);
                        ret.SubGroups.Add(0);

                        // Groups with an ErpId of 0 or below are skipped, so only the leading
                        // entries are 0.
                        foreach (var group in groups.Where(item => item.ErpId > 0))
                        {
                            switch (group.GlobalLevel)
                            {
                                case Lib.Configuration.ProductGroupLevel.Intermediate:
                                    ret.InterGroups.Add(group.ErpId);
                                    break;

                                case Lib.Configuration.ProductGroupLevel.Sub:
                                    ret.SubGroups.Add(group.ErpId);
                                    break;

                                default:
                                    ret.MainGroups.Add(group.ErpId);
                                    break;
                            }
                        }
                    }
                }

                // The result is cached even when it is empty, for the lifetime set by
                // CacheObjectLifetime.AllowedProductGroups.
                Base.Domain.Cache.Add(cacheKey, ret, CacheObjectLifetime.AllowedProductGroups, Sys.Lib.Collection.Cache.ZCacheItemPriority.Normal);
                // An empty result becomes null here, just as on the cached path.
                return ret.HasValues ? ret : null;
            }
            catch (System.Exception ex)
            {
                // The exception message is logged without the group or user.
                Logging.Log(LogContent.Warning, ex.Message);
            }

            return null;
        }

        /// <summary>
        /// This copies the three lists into the body without checks, so allowedProductGroups must
        /// not be null.
        /// </summary>
        public static void ApplyAllowedProductGroups(IMessageBody body, AllowedProductGroups allowedProductGroups)
        {
            body["AllowMainGroups"] = allowedProductGroups.MainGroups;
            body["AllowInterGroups"] = allowedProductGroups.InterGroups;
            body["AllowSubGroups"] = allowedProductGroups.SubGroups;
        }
        
        #endregion

        #region Quick Search from Search-page

        /// <summary>
        /// The search query performed from the search page.
        /// (when hitting enter or clicking search button).
        /// </summary>
        /// <param name="searchField"></param>
        /// <param name="searchValue"></param>
        /// <param name="startRecord"></param>
        /// <param name="maxRecords"></param>
        /// <returns></returns>
        public static DataTable FindArticles(string searchField, string searchValue,
            int startRecord, int maxRecords)
        {
            // The body is built only after the group check below passes.
            var body = new MessageBody();
            var main = Base.Domain.MainClass;

            // Null selects all of the user's groups rather than one group.
            var allowedProductGroups = GetAllowedProductGroups(null);
            
            // Without allowed groups no request is sent, and the method returns null.
            if (allowedProductGroups != null)
            {
                body["LanguageId"] = main.Library.CurrentCulture;
                body["SearchValue"] = searchValue;
                body["SearchField"] = searchField;

                ApplyAllowedProductGroups(body, allowedProductGroups);
                // QuickSearch marks this request as coming from the search page; the result goes
                // straight back as a DataTable and is not placed in BrowseTable.
                body["QuickSearch"] = true;

                // Fetching data from fusion erp server
                return ExecuteDataRequest(body, "Global.Article", "GetArticles", 5_000,
                    startRecord, maxRecords);
            }

            // The caller receives null when there is no session or the user has no allowed groups.
            return null;
        }

        #endregion
    }
