/*
 * Loads article rows from the business server and adds price and stock data to them only when
 * needed. bdRequeryFilterCondition turns the filter table and request properties into a message
 * body. It limits the query to the product groups the session user may see, using
 * GetAllowedProductGroups, which caches its answer per user-group hash and requested group. It
 * then sends the body through the inherited ExecuteRequest, which fills BrowseTable. Prices and
 * stock come from ErpServerCommon one row at a time when bdGetValue reads such a field, or for the
 * whole table before a price or stock sort. The quantity set through the Amount field drives both
 * the agreed-price lookup and the Amount* totals.
 */
namespace Evvilix.eShop.Web.Business
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;
    using Evvilix.eShop.Lib;
    using Evvilix.eShop.Lib.Configuration;
    using Evvilix.eShop.Web.Base;
    using Evvilix.eShop.Web.Config;
    using Evvilix.Sys.Lib.Collection;
    using Evvilix.Sys.Lib.Convert;
    using Evvilix.Sys.Lib.Data;
    using Evvilix.Sys.Lib.Data.Sql;
    using Evvilix.Sys.Lib.Log;
    using Evvilix.Sys.Lib.Messaging;

    /// <summary>
    /// Article data class for galbemex/business
    /// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
    public class BusinessArticleDataClass : BusinessBaseDataClass
    {
        /// <summary>
        /// Quantity used for the agreed-price lookup and multiplied into the Amount* totals; it
        /// starts at 1 and falls back to 1 when bdSetValue cannot convert a new value.
        /// </summary>
        private decimal _quantity = 1.0m;

        public BusinessArticleDataClass(BaseServer baseserver, ComponentID compId) : base(baseserver, compId)
        {
        }

        public override Type KeywordEnum
        {
            get { return typeof(ArticleFields); }
        }

        /// <summary>
        /// Matches the keyword to an ArticleFields name without regard to case, so "price" gives
        /// (int)ArticleFields.Price; an unknown name gives 0, which the base indexer and the Map*
        /// methods take to mean the keyword is not a mapped field.
        /// </summary>
        public override int GetObjectIdFromKeyword(string keyword)
        {
            ArticleFields value;
            if (Enum.TryParse(keyword, true, out value))
                return (int)value;
            return 0;
        }



        /// <summary>
        /// Does nothing more when the base requery fails, and returns NoProductGroups before
        /// sending anything when the user may see no product group.
        /// </summary>
        public override ErrorCodes bdRequeryFilterCondition()
        {
            if (base.bdRequeryFilterCondition() == ErrorCodes.NoError)
            {
                bool freightResult = false;
                string requestedGroup = null;

                var conditions = new FilterElements();

                IMessageBody body = new MessageBody();
                body["Conditions"] = conditions;
                body["LanguageCode"] = base.MainClass.Library.CurrentCulture;

                // if parameter has ignoreGroups=true, we also ignore groups
                string ignoreGroupsValue = this.GetProperty("IgnoreGroups");
                // A missing IgnoreGroups property counts as false; a "ignoregroups" filter key or
                // a quick search below can still change this.
                bool ignoreGroups = ignoreGroupsValue != null && ObjectExtension.Convert<bool>(ignoreGroupsValue);

                // Known keys are matched in lower case and become body entries or flags; any other
                // key is sent as a plain FilterCondition on that field.
                foreach (var pair in FilterTable)
                {
                    switch (pair.Key)
                    {
                        case "groupnumber":
                            // Only the last groupnumber value is kept, as a string, so that
                            // GetAllowedProductGroups can narrow the allowed list to that single
                            // group.
                            requestedGroup = pair.Value?.ToString();
                            break;
                        // Only the presence of the key matters and its value is ignored; freight
                        // mode also skips the product-group restriction below.
                        case "freight":
                            freightResult = true;
                            break;
                        case "name":
                            body["SearchValue"] = pair.Value as string;
                            break;
                        case "addonproducts":
                            // The country code is added only when a web user exists; the add-on
                            // article value is sent either way.
                            if (base.MainClass.Library.WebUser != null)
                                body["CountryCode"] = base.MainClass.Library.WebUser.bdGetString((int)WebUserFields.Country);
                            body["AddonArticle"] = pair.Value;
                            break;
                        case "filter":
                            // Blank or non-string filter values are skipped so that no empty
                            // expression is added.
                            if (string.IsNullOrWhiteSpace(pair.Value as string))
                                break;
                            conditions.Add(new FilterExpression((string)pair.Value));
                            break;
                        case "ignoregroups":
                            // Ignore product groups
                            ignoreGroups = true;
                            break;
                        case "grouplevel":
                            // Not being executed here. for: SearchArticleShowDataEngine.cs
                            break;
                        default:
                            conditions.Add(new FilterCondition(pair.Key, pair.Value));
                            break;
                    }
                }

                // Quick search, articles & products pages
                string searchValue = this.GetProperty("SEARCHVALUE");
                // Written after the loop, so a quick search replaces any SearchValue set by a
                // "name" filter, and the configuration setting replaces ignoreGroups even when the
                // IgnoreGroups property or filter set it to true.
                if (!string.IsNullOrEmpty(searchValue))
                {
                    body["SearchValue"] = searchValue;
                    body["SearchField"] = this.GetProperty("SEARCHFIELD");
                    ignoreGroups = Domain.Configuration.BusinessIntegration.IgnoreProductGroupsInArticleSearch;
                }

                // Product groups
                body["FreightArticles"] = freightResult;
                body["JoinDelAlt"] = Domain.Configuration.BusinessIntegration.JoinDelAlt;

                // Groups are restricted only when the query is neither a freight query nor one
                // that ignores groups; a requested group the user may not see gives an empty list
                // and ends the requery here.
                if (!freightResult && !ignoreGroups)
                {
                    var allowProductGroups = BusinessArticleDataClass.GetAllowedProductGroups(requestedGroup);

                    body["AllowProductGroups"] = allowProductGroups;
                    if (allowProductGroups.Count == 0)
                        return ErrorCodes.NoProductGroups;
                }

                // sorting
                bool sortByPrice = false, sortByStock = false;
                if (base.HasSortOrder())
                {
                    // A sort on price, discount, vat or stock is not sent to the server because
                    // those values are filled in locally after the query; for example, "Price
                    // desc" sets sortByPrice and adds no SortCondition.
                    sortByPrice = Regex.IsMatch(SortOrder, @"price|discount|vat", RegexOptions.IgnoreCase);
                    sortByStock = Regex.IsMatch(SortOrder, @"stock", RegexOptions.IgnoreCase);

                    if (!sortByPrice && !sortByStock)
                        conditions.Add(new SortCondition(this.SortOrder));
                }

                if (ExecuteRequest(body, "Business.Article", "GetArticles", 10000) == ErrorCodes.NoError)
                {
                    string amount = this.GetProperty("AMOUNT");
                    // Goes through the bdSetValue override, so the quantity is updated before any
                    // price fill below and the prices use it.
                    if (amount != null)
                        bdSetValue((int)ArticleFields.Amount, amount);

                    string zipcode = this.GetProperty("ZIPCODE");
                    if (zipcode != null)
                        base.MainClass.Library.WebUser.bdSetValue((int)WebUserFields.ZipCode, zipcode);

                    if (base.BrowseTable != null)
                    {
                        // Fills every row before sorting so the sort sees the values; without a
                        // sort these fields are filled per row when they are read.
                        if (base.HasSortOrder())
                        {
                            // When we sort by a price field fill price information before sorting
                            if (sortByPrice)
                                _FillPriceDataTable(null);

                            // When we sort by a stock field fill stock information before sorting
                            if (sortByStock)
                                _FillStockAmountDataTable(null);
                        }
                    }
                }
            }
            return ErrorCodes.NoError;
        }

        /// <summary>
        /// Gets the allowed product groups that the logged in user has access and other eshopSession profile configuration
        /// </summary>
        /// <param name="productGroup">
        /// The product group is null when no group is supplied, otherwise it will be related to the group nr selected
        /// </param>
        public static List<int> GetAllowedProductGroups(string productGroup)
        {
            // Returns an empty list when there is no main object or no eShop session, so callers
            // treat that the same as having no allowed groups.
            var allowProductGroups = new List<int>();
            Main main = Domain.MainClass;

            if (main == null || main.Library.eShopSession == null)
                return allowProductGroups;

            // The key joins the user-group hash and the requested group, for example
            // "AllowedGroups|<hash>|12"; a null group leaves the last part empty, so the full list
            // and each single-group list are cached apart.
            var cacheKey = "AllowedGroups|" + main.Library.eShopSession.User.UserGroupsHash + "|" + productGroup;
            var cacheData = Domain.Cache.Get(cacheKey);
            if (cacheData != null)
                return (List<int>)cacheData;

            int productGroupNumber;

            // A numeric group gives a list of zero or one item, depending on whether the user's
            // groups can see it; a null or non-numeric value gives every visible group with an Id
            // above 0.
            if (productGroup != null && int.TryParse(productGroup, out productGroupNumber))
            {
                if (Domain.Configuration.ProductGroup.GetProductGroupItem(productGroupNumber, main.Library.eShopSession.User.UserGroups) != null)
                    allowProductGroups.Add(productGroupNumber);
            }
            else
            {
                var tmpPrdGroups = Domain.Configuration.ProductGroup.GetProductGroupItems(main.Library.eShopSession.User.UserGroups);
                if (tmpPrdGroups != null)
                    allowProductGroups.AddRange(tmpPrdGroups.Cast<ProductGroupItem>()
                                                            .Where(item => item.Id > 0)
                                                            .Select(item => item.Id));
            }

            // An empty result is cached as well, so a user with no groups keeps getting the empty
            // list until the entry expires.
            Domain.Cache.Add(cacheKey, allowProductGroups, CacheObjectLifetime.AllowedProductGroups, Evvilix.Sys.Lib.Collection.Cache.ZCacheItemPriority.Default);

            return allowProductGroups;
        }

        /// <summary>
        /// Quick search without an instance: paging comes from the arguments, and no filter
        /// conditions are sent. It returns null when the group restriction applies and the user has
        /// no groups, or when the request fails.
        /// </summary>
        public static DataTable FindArticles(string searchField, string searchValue, int startRecord, int maxRecords)
        {
            var body = new MessageBody();
            var main = Domain.MainClass;

            if (!Domain.Configuration.BusinessIntegration.IgnoreProductGroupsInArticleSearch)
            {
                var allowProductGroups = BusinessArticleDataClass.GetAllowedProductGroups(null);

                if (allowProductGroups.Count == 0)
                    return null;
                body["AllowProductGroups"] = allowProductGroups;
            }

            body["LanguageCode"] = main.Library.CurrentCulture;
            body["SearchValue"] = searchValue;
            body["SearchField"] = searchField;
            body["QuickSearch"] = true;
            return BusinessBaseDataClass.ExecuteDataRequest(body, "Business.Article", "GetArticles", 5000, startRecord, maxRecords);
        }

        /// <summary>
        /// Fills price information for the provided row, or the entire table
        /// </summary>
        /// <param name="row"></param>
        private void _FillPriceDataTable(DataRow row)
        {
            // Passing a row fills only that row; passing null fills every row in BrowseTable.
            if (this.BrowseTable == null)
                return;

            // Make sure that we only fill the Prices once
            if (row != null)
            {
                // The _PriceProcess_ marker is checked only for a single row, so a fill of the
                // whole table looks up the price for every row again.
                object value = row.GetValue("_PriceProcess_");
                if (value != null && (bool)value)
                    return;
            }

            // Go through rows
            var rows = row != null ? new[] { row } : (ICollection)this.BrowseTable.Rows;
            // Bonus pricing is used only when the BONUS property is exactly "Yes"; the comparison
            // is case-sensitive.
            bool bonusArticles = (this.GetProperty("BONUS") == "Yes");
            foreach (DataRow dataRow in rows)
            {
                // A missing Number becomes an empty string; rows without a number get no price
                // lookup but are still marked as processed.
                var number = ObjectExtension.Convert<string>(dataRow["Number"], "").Trim();
                if (!string.IsNullOrEmpty(number))
                {
                    ArticlePrice articlePrice = ErpServerCommon.GetAgreedPrice(number, _quantity, bonusArticles);
                    if (articlePrice != null)
                    {
                        dataRow.SetValue("Currency", articlePrice.Currency, true);
                        dataRow.SetValue("Price", articlePrice.Price, true);
                        dataRow.SetValue("GrossPrice", articlePrice.GrossPrice, true);
                        dataRow.SetValue("CustomerPrice", articlePrice.CustomerPrice, true);
                        dataRow.SetValue("CustomerGrossPrice", articlePrice.CustomerGrossPrice, true);
                        dataRow.SetValue("Discount1", articlePrice.Discount1, true);
                        dataRow.SetValue("Discount2", articlePrice.Discount2, true);
                        dataRow.SetValue("Vat", articlePrice.VatPercent, true);
                        // Set whether the article is a bonus article or not
                        dataRow.SetValue("IsBonusYesNo", (articlePrice.IsBonus ? 1 : 0), true);
                    }
                }
                // The marker is set even when no price was found, so reading a price field again
                // does not repeat the lookup for that row.
                dataRow.SetValue("_PriceProcess_", true, true);
            }
        }

        /// <summary>
        /// Fills stock amount information for the provided row, or the entire table
        /// </summary>
        /// <param name="row"></param>
        private void _FillStockAmountDataTable(DataRow row)
        {
            // Works like _FillPriceDataTable: one row when a row is given, every row when row is
            // null.
            if (this.BrowseTable == null)
                return;

            // Make sure that we only fill the Stock amounts once
            if (row != null)
            {
                object value = row.GetValue("_StockProcess_");
                if (value != null && (bool)value)
                    return;
            }

            // Go through rows
            var rows = row != null ? new[] { row } : (ICollection)this.BrowseTable.Rows;
            foreach (DataRow dataRow in rows)
            {
                // Any exception from the stock lookup is swallowed for that row, and its
                // _StockProcess_ marker is not set, so a later read of a stock field tries that
                // row again.
                try
                {
                    ArticleStock stock = ErpServerCommon.GetStock(ObjectExtension.Convert<string>(dataRow["Number"], "").Trim());
                    if (stock != null)
                    {
                        dataRow.SetValue("AvailableInStock", stock.AvailableStock, true);
                        dataRow.SetValue("PhysicalInStock", stock.PhysicalStock, true);
                        dataRow.SetValue("InStockIncChanges", stock.StockInChanges, true);
                    }
                    dataRow.SetValue("_StockProcess_", true, true);
                }
                catch
                {
                }
            }
        }


        /// <summary>
        /// Maps article fields to business column names; any field not listed falls through to the
        /// base mapping.
        /// </summary>
        public override string GetFieldObjectName(int objectId)
        {
            switch (objectId)
            {
                case (int)ArticleFields.UnitDescription:
                    return "UNITDESCR";
                case (int)ArticleFields.Unit:
                    // The Unit column name comes from configuration when one is set, otherwise the
                    // fixed default is used.
                    return Domain.Configuration.BusinessIntegration.UnitAmountField ?? "UNITSTUNRT";
                case (int)ArticleFields.Description:
                    return "NOTENM";
                case (int)ArticleFields.PictureId:
                    return "PICTNO";
                case (int)ArticleFields.GroupName1:
                    return "WAREHOUSENAME";
                case (int)ArticleFields.SellingUnit:
                    return "STSALEUN";
                case (int)ArticleFields.GroupName2:
                    return "PRODCAT1DESCR";
                case (int)ArticleFields.GroupName3:
                    return "PRODCAT2DESCR";
                case (int)ArticleFields.Weight:
                    return "NWGTU";
                case (int)ArticleFields.WeightUnit:
                    return "WDTU";
                case (int)ArticleFields.Length:
                    return "LGTU";
                case (int)ArticleFields.Height:
                    return "HGTU";
                case (int)ArticleFields.Eancode:
                    return "EANITMNO";
                case (int)ArticleFields.TaraWeight:
                    return "TAREU";
                case (int)ArticleFields.ExtensionNo:
                    return "EUSTATNO";
                case (int)ArticleFields.GroupNumber:
                    return "PRCATNO";
                case (int)ArticleFields.GroupNumber2:
                    return "PRCATNO2";
                case (int)ArticleFields.MainGroup:
                    return "ParentGroupNo";
                case (int)ArticleFields.PictureName:
                    return "PictName";
                case (int)ArticleFields.NoteName:
                    return "NoteName";
                case (int)ArticleFields.GroupNumber3:
                    return "PRODPRG3";
                default:
                    return base.GetFieldObjectName(objectId);
            }
        }

        /// <summary>
        /// Amount is never stored in the table; it only sets _quantity, and every other field is
        /// passed to the base.
        /// </summary>
        public override void bdSetValue(int objectId, object objValue)
        {
            if (objectId == (int)ArticleFields.Amount)
            {
                try
                {
                    // Parsed with the library culture, so under a culture that uses a comma as
                    // decimal separator "2,5" becomes 2.5; a value that fails to convert resets
                    // the quantity to 1.
                    this._quantity = Convert.ToDecimal(objValue, base.MainClass.Library.CultureInfo);
                }
                catch
                {
                    this._quantity = 1.0m;
                }
            }
            else
                base.bdSetValue(objectId, objValue);
        }

        public override object bdGetValue(int objectId)
        {
            switch (objectId)
            {
                case (int)ArticleFields.Amount:
                    {
                        return this._quantity;
                    }
                case (int)ArticleFields.CustomerGrossPrice:
                case (int)ArticleFields.CustomerPrice:
                case (int)ArticleFields.Discount1:
                case (int)ArticleFields.Discount2:
                case (int)ArticleFields.GrossPrice:
                case (int)ArticleFields.Price:
                case (int)ArticleFields.Vat:
                case (int)ArticleFields.Currency:
                case (int)ArticleFields.IsBonusYesNo:
                    {
                        // Fills price data for the current row first, so a price field can be read
                        // before the table has any price columns.
                        _FillPriceDataTable(base.BrowseTable.Current);
                        return base.bdGetValue(objectId);
                    }
                case (int)ArticleFields.AvailableInStock:
                case (int)ArticleFields.PhysicalInStock:
                case (int)ArticleFields.InStockIncChanges:
                    {
                        _FillStockAmountDataTable(base.BrowseTable.Current);
                        return base.bdGetValue(objectId);
                    }
                case (int)ArticleFields.AmountCustomerGrossPrice:
                    {
                        // With unit amounts on and Unit above 0 the total is quantity × price ×
                        // unit, for example 3 × 10 × 5 = 150; with Unit 0 or the setting off it is
                        // 3 × 10 = 30. The same rule applies to the three cases below.
                        var unit = Domain.Configuration.GeneralConfiguration.SupportUnitAmount
                            ? this.bdGetDecimal((int)ArticleFields.Unit)
                            : 0;
                        return unit > 0
                            ? this._quantity * this.bdGetDecimal((int)ArticleFields.CustomerGrossPrice) * unit
                            : this._quantity * this.bdGetDecimal((int)ArticleFields.CustomerGrossPrice);
                    }
                case (int)ArticleFields.AmountGrossPrice:
                    {
                        var unit = Domain.Configuration.GeneralConfiguration.SupportUnitAmount
                            ? this.bdGetDecimal((int)ArticleFields.Unit)
                            : 0;
                        return unit > 0
                            ? this._quantity * this.bdGetDecimal((int)ArticleFields.GrossPrice) * unit
                            : this._quantity * this.bdGetDecimal((int)ArticleFields.GrossPrice);
                    }
                case (int)ArticleFields.AmountCustomerPrice:
                    {
                        var unit = Domain.Configuration.GeneralConfiguration.SupportUnitAmount
                            ? this.bdGetDecimal((int)ArticleFields.Unit)
                            : 0;
                        return unit > 0
                            ? this._quantity * this.bdGetDecimal((int)ArticleFields.CustomerPrice) * unit
                            : this._quantity * this.bdGetDecimal((int)ArticleFields.CustomerPrice);
                    }
                case (int)ArticleFields.AmountPrice:
                    {
                        var unit = Domain.Configuration.GeneralConfiguration.SupportUnitAmount
                            ? this.bdGetDecimal((int)ArticleFields.Unit)
                            : 0;
                        return unit > 0
                            ? this._quantity * this.bdGetDecimal((int)ArticleFields.Price) * unit
                            : this._quantity * this.bdGetDecimal((int)ArticleFields.Price);
                    }
                case (int)ArticleFields.GroupNumberForCrumbs:
                case (int)ArticleFields.CrumbProductGroupNumber:
                    return _getGroupNumberForCrumbs();
                default:
                    return base.bdGetValue(objectId);
            }
        }

        public override string ToString()
        {
            return "Article";
        }

        /// <summary>
        /// Returns the first allowed group found while checking PrCatNo6 down to PrCatNo. It
        /// returns -1 when there is no table, no column value is an allowed group, or any step
        /// throws, such as a cast of a value that is not an int.
        /// </summary>
        int _getGroupNumberForCrumbs()
        {
            try
            {
                if (this.BrowseTable != null)
                {
                    var allowedProductGroups = BusinessArticleDataClass.GetAllowedProductGroups(null);

                    if (allowedProductGroups.Contains((int)this["PrCatNo6"]))
                        return (int)this["PrCatNo6"];

                    if (allowedProductGroups.Contains((int)this["PrCatNo5"]))
                        return (int)this["PrCatNo5"];

                    if (allowedProductGroups.Contains((int)this["PrCatNo4"]))
                        return (int)this["PrCatNo4"];

                    if (allowedProductGroups.Contains((int)this["PrCatNo3"]))
                        return (int)this["PrCatNo3"];

                    if (allowedProductGroups.Contains((int)this["PrCatNo2"]))
                        return (int)this["PrCatNo2"];

                    if (allowedProductGroups.Contains((int)this["PrCatNo"]))
                        return (int)this["PrCatNo"];
                }
            }
            catch { }

            return -1;
        }
    }
}
