/*
 * Keeps the session-held shopping, purchase and attest carts as data-class rows and mirrors every
 * change into the stored order header and order line tables. Adding an article looks the article
 * up, merges it into a line with the same article number, price group, bonus flag and dimension,
 * prices it from an agreed price or the article's own prices, and then syncs that one line through
 * SaveCart. RecalculateCart asks for agreed prices for all lines in one batch, rewrites prices
 * that changed and removes lines that got no usable price. The restore methods rebuild a cart from
 * a stored order and its lines, while the delete and post methods change lines and keep the order
 * lines in step. MainClass must be set before any call, because every method reaches session data
 * and tables through it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Evvilix.eShop.Lib;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.eShop.Web.Base.Plugins.Events;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.eShop.Web.Config
{
    /// <summary>
    /// Keeps no cart state of its own besides MainClass. Every method fetches the cart again by
    /// name through GetCart, so callers sharing one MainClass work on the same session carts.
    /// </summary>
    public class ShoppingCartLogic
    {
        #region Properties

        /// <summary>
        /// A reference to the main process object
        /// Must be set prior to execution
        /// </summary>
        public Main MainClass { get; set; }

        #endregion


        #region Functions

        /// <summary>
        /// Overload with no buyer note and no extra values. It returns whatever the full overload
        /// returns.
        /// </summary>
        public bool AddToCart(CartTypes cartType, string articleNo, decimal amount, bool bonusArticle)
        {
           return AddToCart(cartType, articleNo, amount, bonusArticle, null);
        }
        /// <summary>
        /// Returns true only when the article is found and the cart line is written and synced. It
        /// returns false and changes nothing when the cart type is unknown, the amount is zero or
        /// negative, or the article number is empty or "0". Entries in extraValues replace the
        /// article's price group and dimension when the method looks for a line to merge into. They
        /// are also written last, so they overwrite any field that was filled from the article.
        /// </summary>
        public bool AddToCart(CartTypes cartType, string articleNo, decimal amount, bool bonusArticle, string buyerNote, Dictionary<ShoppingCartFields, object> extraValues = null)
         {
            // Becomes true only at the very end of the save path. Every early exit therefore
            // reports failure.
            bool result = false;
            BaseDataClass cart;

            // GetCart returns null for a cart type it does not handle, and then the method returns
            // false.
            cart = GetCart(cartType);
            if (cart != null)
            {
                // A fresh article data class is created for each call and is disposed after the
                // add.
                BaseDataClass article = MainClass.CreateDataClass("article");

                // Both conditions must hold. For example, an amount of 0 leaves any existing line
                // unchanged and yields false.
                if ((amount > 0) && (article != null))
                {
                    // The text "0" is rejected the same way as an empty article number.
                    if (!String.IsNullOrEmpty(articleNo) && (articleNo != "0"))
                    {
                        // Set when an existing cart line matches on all four keys. The loop below
                        // then stops with the cart positioned on that line.
                        bool alreadyExist = false;

                        // Filters the article table by item number. Both the requery and the first
                        // fetch must succeed, and the fetched row then supplies every article
                        // field copied below.
                        article.bdInitData();
                        article.bdSetFilterCondition(ArticleFields.ItemNo, articleNo);
                        if ((article.bdRequeryFilterCondition() != ErrorCodes.NoError) || (article.bdFetchFirst() != ErrorCodes.NoError))
                        {
                            return false;
                        }
                        // Held as 1 or 0 so it can be compared directly with the integer
                        // BonusProductYesNo column.
                        int isBonus = bonusArticle ? 1 : 0;

                        // Clears any filter left by an earlier call, such as the single-line
                        // filter that SaveCart or DeleteCartLine sets, so the scan covers every
                        // line.
                        cart.bdResetFilterCondition();
                        if (cart.bdFetchFirst() == ErrorCodes.NoError)
                        {
                            // The article's price group is the default match key, and an
                            // extraValues entry converted to int (default 0) replaces it.
                            var priceGroup3 = article.bdGetInt((int)ArticleFields.PriceGrp3WD);
                            if(extraValues?.ContainsKey(ShoppingCartFields.vbusProdPrG3) == true)
                            {
                                priceGroup3 = extraValues[ShoppingCartFields.vbusProdPrG3].Convert(0);
                            }                             

                            // Dimension gets the same treatment: the article's value first, then
                            // any extraValues override converted to int with default 0.
                            var erpDimension = article.bdGetInt((int)ArticleFields.Dimension);
                            if (extraValues?.ContainsKey(ShoppingCartFields.Dimension) == true)
                            {
                                erpDimension = extraValues[ShoppingCartFields.Dimension].Convert(0);
                            }
                            // Stops on the first match, so a later bdEditRecord edits that row.
                            // Article numbers compare case-insensitively. For example, a request
                            // for "a1" at price group 3, not bonus, dimension 0 merges into an
                            // existing "A1" line with the same three values. The same article
                            // added as a bonus gets a line of its own.
                            do
                            {
                                if (String.Equals(cart.bdGetString((int)ShoppingCartFields.Number), articleNo, StringComparison.OrdinalIgnoreCase)
                                    && cart.bdGetInt((int)ShoppingCartFields.vbusProdPrG3) == priceGroup3
                                    && cart.bdGetInt((int)ShoppingCartFields.BonusProductYesNo) == isBonus 
                                    && cart.bdGetInt((int)ShoppingCartFields.Dimension) == erpDimension)
                                {
                                    alreadyExist = true;
                                }
                            } while (!alreadyExist && (cart.bdFetchNext() == ErrorCodes.NoError));
                        }

                        // On a match, the stored quantity is folded into the new one. This summed
                        // amount is also what is sent to the agreed-price lookup.
                        if (alreadyExist)
                        {
                            // Example: the line holds 2 and 3 are added, so amount becomes 5 and
                            // is written back as the line's new total.
                            amount += cart.bdGetDecimal((int)ShoppingCartFields.Amount);
                            cart.bdEditRecord();
                        }
                        else
                        {
                            // No match was found, so a new row is started. It is appended only
                            // after all fields and the before-save event.
                            cart.bdInitNewRecord();
                        }

                        cart.bdSetValue((int)ShoppingCartFields.Amount, amount);

                        // Writes the article's own ItemNo rather than the argument, so the cart
                        // keeps the article table's spelling and casing.
                        cart.bdSetValue((int)ShoppingCartFields.Number, article.bdGetString((int)ArticleFields.ItemNo));
                        cart.bdSetValue((int)ShoppingCartFields.Name, article.bdGetString((int)ArticleFields.Name));
                        cart.bdSetValue((int)ShoppingCartFields.StackableOrder, article.bdGetString((int)ArticleFields.InstallmentItemNo));
                        cart.bdSetValue((int)ShoppingCartFields.DimensionWidth, article.bdGetDecimal((int)ArticleFields.PackDepth));
                        cart.bdSetValue((int)ShoppingCartFields.DimensionHeight, article.bdGetDecimal((int)ArticleFields.PackHeight));
                        cart.bdSetValue((int)ShoppingCartFields.SearchDescription, article.bdGetString((int)ArticleFields.ManufItemNo));
                        cart.bdSetValue((int)ShoppingCartFields.ManufacturerNo, article.bdGetString((int)ArticleFields.MainCategory));
                        cart.bdSetValue((int)ShoppingCartFields.GrossWeight, article.bdGetDecimal((int)ArticleFields.GrossWgtWD));

                        // Dimension is copied only when the article has a positive value.
                        // Otherwise the row keeps whatever it had, and an extraValues entry can
                        // still set it further down.
                        if (article.bdGetInt((int) ArticleFields.Dimension) > 0)
                        {
                            cart.bdSetValue((int)ShoppingCartFields.Dimension, article.bdGetInt((int)ArticleFields.Dimension));
                        }

                        // Always written from the article. When extraValues supplied a different
                        // price group, the extraValues loop below writes that value over this one.
                        cart.bdSetValue((int)ShoppingCartFields.vbusProdPrG3, article.bdGetInt((int)ArticleFields.PriceGrp3WD));
                        // The web-visibility flag is looked up per article number. RecalculateCart
                        // compares it again later and deletes or zeroes lines from it.
                        cart.bdSetValue((int)ShoppingCartFields.ShowOnWeb, ErpServerCommon.GetShowOnWeb(articleNo));

                        // Set agreed price
                        ArticlePrice ap = ErpServerCommon.GetAgreedPrice(articleNo, amount, bonusArticle);
                        // Priced with the summed amount, so a price that depends on quantity
                        // reflects the whole line and not just the added part.
                        if (ap != null)
                        {
                            // With an agreed price, the bonus flag comes from the price result and
                            // not from the bonusArticle argument.
                            cart.bdSetValue((int)ShoppingCartFields.BonusProductYesNo, ap.IsBonus ? 1 : 0);
                            cart.bdSetValue((int)ShoppingCartFields.Price, ap.Price);
                            cart.bdSetValue((int)ShoppingCartFields.GrossPrice, ap.GrossPrice);
                            cart.bdSetValue((int)ShoppingCartFields.CustomerPrice, ap.CustomerPrice);
                            cart.bdSetValue((int)ShoppingCartFields.CustomerGrossPrice, ap.CustomerGrossPrice);
                            cart.bdSetValue((int)ShoppingCartFields.Currency, ap.Currency);
                            cart.bdSetValue((int)ShoppingCartFields.Discount1, ap.Discount1);
                            cart.bdSetValue((int)ShoppingCartFields.Discount2, ap.Discount2);
                        }
                        else
                        {
                            // Without an agreed price, the article's own net, gross, customer
                            // prices, currency and discounts are stored instead.
                            cart.bdSetValue((int)ShoppingCartFields.BonusProductYesNo, article.bdGetInt((int)ArticleFields.PriceUnitType));  // default value to indicate regular article
                            cart.bdSetValue((int)ShoppingCartFields.Price, article.bdGetDecimal((int)ArticleFields.NetPrice));
                            cart.bdSetValue((int)ShoppingCartFields.GrossPrice, article.bdGetDecimal((int)ArticleFields.GrossPrice));
                            cart.bdSetValue((int)ShoppingCartFields.CustomerPrice, article.bdGetDecimal((int)ArticleFields.CustomerPrice));
                            cart.bdSetValue((int)ShoppingCartFields.CustomerGrossPrice, article.bdGetDecimal((int)ArticleFields.CustomerGrossPrice));
                            cart.bdSetValue((int)ShoppingCartFields.Currency, article.bdGetString((int)ArticleFields.Currency));
                            cart.bdSetValue((int)ShoppingCartFields.Discount1, article.bdGetDecimal((int)ArticleFields.Discount1));
                            cart.bdSetValue((int)ShoppingCartFields.Discount2, article.bdGetDecimal((int)ArticleFields.Discount2));
                        }

                        // Set note
                        if (buyerNote != null)
                        {
                            // A null note leaves a merged line's existing note in place. An empty
                            // string clears it.
                            cart.bdSetValue((int)ShoppingCartFields.BuyerNote, buyerNote);
                        }

                        //Set extra values
                        if(extraValues != null)
                        {
                            // Each key is cast to its cart field index. Because this runs after
                            // all other assignments, a key here wins over any value set above.
                            foreach (var extraValueKvp in extraValues)
                            {
                                cart.bdSetValue((int)extraValueKvp.Key, extraValueKvp.Value);
                            }
                        }

                        //Throw AddToCartBeforeSaveEvent before saving
                        Domain.Resolve<IEventPublisher>().Publish<AddToCartBeforeSaveEvent>(new AddToCartBeforeSaveEvent(cart));

                        // The before-save event has already seen the fully populated row. A
                        // matched row is saved in place, while a new row is appended.
                        if (alreadyExist)
                        {
                            cart.bdSaveRecord();
                        }
                        else
                        {
                            cart.bdAddNewRecord();
                        }

                        // Read after the save so that a newly added line carries the number it was
                        // assigned. SaveCart uses that number to find the line again.
                        var shoppingCartNo = cart.bdGetInt((int)ShoppingCartFields.ShoppingCartNo);

                        // overwriteAmount is true because the cart amount already includes the
                        // earlier quantity. Adding it onto the stored order line again would count
                        // it twice.
                        SaveCart(cartType, shoppingCartNo, true);
                          
                        //Throw AddToCartEvent
                        Domain.Resolve<IEventPublisher>().Publish<AddToCartEvent>(new AddToCartEvent(cart));

                        // Reached only after the line has been written, synced and announced
                        // through the AddToCartEvent.
                        result = true;
                    }
                }

                // Runs whenever a cart exists and the lookup did not fail early, whether or not a
                // line was added.
                Utilities.DisposeObject(article);
            }

            return result;
        }

        /// <summary>
        /// Works in three passes over the cart. The first collects a price request per line, keyed
        /// by ShoppingCartNo, and marks every row NOTFOUND. The second sends all requests to
        /// ErpServerCommon.GetAgreedPrice in one batch, clears the mark on rows with an acceptable
        /// answer and rewrites the prices that changed. The third zeroes some columns of rows
        /// hidden from the web and deletes every row still marked. When the batch result is null,
        /// the prices and the marks stay in place and nothing is deleted.
        /// </summary>
        public void RecalculateCart(CartTypes cartType)
        {
            // Keyed by the int ShoppingCartNo with an ArticlePrice request as the value. A
            // repeated line number would overwrite the earlier request.
            IDictionary prices = new Hashtable();
            var genCart = GetCart(cartType);
            // The as-cast gives null for any other data class type, and then the method does
            // nothing.
            var cart = genCart as ShoppingCartDataClass;

            if ((cart != null) && (cart.Count > 0))
            {
                cart.bdResetFilterCondition();
                if (cart.bdFetchFirst() == ErrorCodes.NoError)
                {
                    do
                    {
                        // Each request carries the article number, the line quantity and the bonus
                        // flag, where any non-zero flag counts as bonus.
                        ArticlePrice ap = new ArticlePrice();
                        ap.ArticleNo = cart.bdGetString((int)ShoppingCartFields.Number);
                        ap.Quantity = cart.bdGetDecimal((int)ShoppingCartFields.Amount);
                        ap.IsBonus = (cart.bdGetInt((int)ShoppingCartFields.BonusProductYesNo) == 0) ? false : true;
                        prices[cart.bdGetInt((int)ShoppingCartFields.ShoppingCartNo)] = ap;
                        // This row error is the marker for "no agreed price". Only the second pass
                        // clears it, and any row still carrying it is deleted in the third pass.
                        cart.CurrentRow.RowError = "NOTFOUND";
                    } while (cart.bdFetchNext() == ErrorCodes.NoError);
                }

                // The returned dictionary replaces the request map. The second pass looks rows up
                // in it by the same ShoppingCartNo keys.
                prices = ErpServerCommon.GetAgreedPrice(prices);
                if (prices != null)
                {
                    // Resets the filter again so the second pass sees every line.
                    cart.bdResetFilterCondition();
                    if (cart.bdFetchFirst() == ErrorCodes.NoError)
                    {
                        do
                        {
                            // A line number missing from the result gives null, so that row keeps
                            // its marker and is removed later.
                            ArticlePrice ap = prices[cart.bdGetInt((int)ShoppingCartFields.ShoppingCartNo)] as ArticlePrice;
                            if (ap != null)
                            {
                                var cartPriceGroup = cart.bdGetInt((int)ShoppingCartFields.vbusProdPrG3);
                                var cartIsBonus = cart.bdGetInt((int)ShoppingCartFields.BonusProductYesNo);

                                var erpIsBonus = ap.IsBonus ? 1 : 0;
                                var erpPriceGroup = ap.PriceGroup3;

                                // A non-bonus line accepts any answer. A bonus line is accepted
                                // only if both the price group and the bonus flag agree. Example:
                                // a cart line with bonus 1 and group 3 gets back bonus true with
                                // group 4, so it stays marked and is deleted in the third pass.
                                if (cartIsBonus == 0 || (cartPriceGroup == erpPriceGroup && erpIsBonus == cartIsBonus))
                                {
                                    // Clearing the errors removes the NOTFOUND marker, which keeps
                                    // this line out of the delete list.
                                    cart.CurrentRow.ClearErrors();

                                    var webArticleOn = ErpServerCommon.GetShowOnWeb(cart.bdGetString((int) ShoppingCartFields.Number));
                                    // PickArticle is stored as text and converted to int, with 0
                                    // as the default.
                                    var days = cart.bdGetString((int)ShoppingCartFields.PickArticle).Convert(0);


                                        // Rewrites only when a price, discount, currency or web
                                        // flag differs, so unchanged lines are neither saved nor
                                        // synced.
                                        if (cart.bdGetDecimal((int) ShoppingCartFields.Price) != ap.Price
                                        || cart.bdGetDecimal((int) ShoppingCartFields.GrossPrice) != ap.GrossPrice
                                        || cart.bdGetDecimal((int) ShoppingCartFields.CustomerPrice) != ap.CustomerPrice
                                        || cart.bdGetDecimal((int) ShoppingCartFields.CustomerGrossPrice) !=
                                        ap.CustomerGrossPrice
                                        || cart.bdGetDecimal((int) ShoppingCartFields.Discount1) != ap.Discount1
                                        || cart.bdGetDecimal((int) ShoppingCartFields.Discount2) != ap.Discount2
                                        || cart.bdGetString((int) ShoppingCartFields.Currency) != ap.Currency
                                        || cart.bdGetInt((int) ShoppingCartFields.ShowOnWeb) !=
                                        (webArticleOn.Convert(0)))
                                        {
                                            // Lines whose PickArticle value is 2 keep their stored
                                            // prices even when the new answer differs.
                                            if (days != 2)
                                            {
                                                cart.bdEditRecord();
                                                cart.bdSetValue((int) ShoppingCartFields.Currency, ap.Currency);
                                                cart.bdSetValue((int) ShoppingCartFields.Price, ap.Price);
                                                cart.bdSetValue((int) ShoppingCartFields.GrossPrice, ap.GrossPrice);
                                                cart.bdSetValue((int) ShoppingCartFields.CustomerPrice,
                                                    ap.CustomerPrice);
                                                cart.bdSetValue((int) ShoppingCartFields.CustomerGrossPrice,
                                                    ap.CustomerGrossPrice);
                                                cart.bdSetValue((int) ShoppingCartFields.Discount1, ap.Discount1);
                                                cart.bdSetValue((int) ShoppingCartFields.Discount2, ap.Discount2);
                                                cart.bdSetValue((int) ShoppingCartFields.ShowOnWeb,
                                                    webArticleOn);
                                                // The row is saved before syncing, because SaveCart
                                                // reads the values it copies from the cart row.
                                                cart.bdSaveRecord();

                                                // Guests are not written to the order tables.
                                                // SaveCart applies its own guest and direct-order
                                                // check as well.
                                                if (!MainClass.Library.IsGuest)
                                                {
                                                    var shoppingCartNo = cart.bdGetInt((int) ShoppingCartFields.ShoppingCartNo);
                                                    // overwriteAmount is true because only prices
                                                    // changed. The stored quantity is replaced with the
                                                    // same cart amount.
                                                    SaveCart(cartType, shoppingCartNo, true);
                                                }
                                            }
                                        }
                                }
                            }
                        } while (cart.bdFetchNext() == ErrorCodes.NoError);
                    }
                }

                // Clear prices of articles not on web and delete lines without an agreed price
                if (prices != null)
                {
                    // Line numbers are collected first and deleted after the loop. DeleteCartLine
                    // refilters and removes rows, which would disturb the running fetch.
                    List<int> deleteList = new List<int>();
                    cart.bdResetFilterCondition();
                    if (cart.bdFetchFirst() == ErrorCodes.NoError)
                    {
                        do
                        {
                            // The web flag is fetched per row and converted to int with default 0.
                            // Below it is read as a bool.
                            var webArticleOn = ErpServerCommon.GetShowOnWeb(cart.bdGetString((int)ShoppingCartFields.Number)).Convert(0);
                            var days = cart.bdGetString((int)ShoppingCartFields.PickArticle).Convert(0);

                            // Applies only to rows that are hidden from the web and have a
                            // PickArticle value of 0.
                            if (!webArticleOn.Convert(false) && days == 0)
                            {
                                // Sets the row's columns at positions 4 through 7 to 0 directly by
                                // index, inside BeginEdit and EndEdit, without going through
                                // bdSetValue.
                                cart.CurrentRow.BeginEdit();
                                cart.CurrentRow[4] = 0;
                                cart.CurrentRow[5] = 0;
                                cart.CurrentRow[6] = 0;
                                cart.CurrentRow[7] = 0;
                                cart.CurrentRow.EndEdit();
                            }

                            // True while the NOTFOUND marker from the first pass is still set,
                            // meaning there was no acceptable agreed price.
                            if (cart.CurrentRow.HasErrors)
                            {
                                var shoppingCartNo = cart.bdGetInt((int)ShoppingCartFields.ShoppingCartNo);
                                deleteList.Add(shoppingCartNo);
                            }
                        } while (cart.bdFetchNext() == ErrorCodes.NoError);
                    }

                    // Each marked line is removed together with its matching order lines.
                    // DeleteCartLine does nothing when the cart is read-only.
                    deleteList.ForEach(articleId =>
                    {
                        DeleteCartLine(cartType, articleId);
                    });
                }
            }
        }

        /// <summary>
        /// A logged-in user with a session gets the customer's open shopping-cart order restored
        /// into the session shopping cart. In every other case, the cart is only fetched or
        /// created.
        /// </summary>
        public void RestoreShoppingCart()
        {
            BaseDataClass cart;

            if (!MainClass.Library.IsGuest)
            {
                if (MainClass.Library.eShopSession != null)
                {
                    // This may be null when the customer has no open shopping-cart order.
                    // _RestoreCart still loads any transferred cart XML in that case.
                    var evvilixOrder = _PrepareEvvilixOrderForShopping();
                    _RestoreCart(CartTypes.ShoppingCart, evvilixOrder);
                    return;
                }
            }

            // GetCart creates the session shopping cart if it is missing. The returned reference
            // is not used further here.
            cart = GetCart(CartTypes.ShoppingCart);
        }

        /// <summary>
        /// Loads the given order into the purchase cart, but only for a logged-in user with a
        /// session. The lookup also requires the order to belong to the user's customer number.
        /// </summary>
        public void RestorePurchaseCart(int evvilixOrderNo)
        {
            if (!MainClass.Library.IsGuest)
            {
                if (MainClass.Library.eShopSession != null)
                {
                    var evvilixOrder = _PrepareEvvilixOrderForPurchase(evvilixOrderNo);
                    _RestoreCart(CartTypes.PurchaseCart, evvilixOrder);
                    return;
                }
            }
        }

        /// <summary>
        /// Same lookup as RestorePurchaseCart, but the order lines go into the attest cart.
        /// </summary>
        public void RestoreAttestCart(int evvilixOrderNo)
        {
            if (!MainClass.Library.IsGuest)
            {
                if (MainClass.Library.eShopSession != null)
                {
                    var evvilixOrder = _PrepareEvvilixOrderForPurchase(evvilixOrderNo);
                    _RestoreCart(CartTypes.AttestCart, evvilixOrder);
                    return;
                }
            }
        }

        /// <summary>
        /// Writes the whole cart as a brand-new order header with one new order line per row that
        /// has a positive amount. It never looks for an existing header.
        /// </summary>
        public void SaveCart(CartTypes cartType, bool updateCart)
        {
            BaseDataClass genCart;
            BaseDataClass genUser;
            EvvilixOrderDataClass evvilixOrder;
            EvvilixOrderLineDataClass evvilixOrderLine;
            bool result;

            // Returns early below when any of the cart, the two table data classes or the web user
            // is missing.
            genCart = GetCart(cartType);
            genUser = MainClass.Library.WebUser;
            // PrepareDataClassForTable supplies the data classes for the order header and order
            // line tables.
            evvilixOrder = (EvvilixOrderDataClass)MainClass.PrepareDataClassForTable("zpiderorder");
            evvilixOrderLine = (EvvilixOrderLineDataClass)MainClass.PrepareDataClassForTable("zpiderorderline");
            result = false;

            // No cart, no storage or no user
            if ((genCart == null) || (evvilixOrder == null) || (evvilixOrderLine == null) || (genUser == null))
            {
                return;
            }

            // Guest - Don't login
            if (MainClass.Library.IsGuest)
            {
                return;
            }

            // Only save if not empty...
            if (genCart.bdGetInt((int)ShoppingCartFields.ReadOnly) == 0)
            {
                // ReadOnly is read from the cart's current row. An empty cart creates no header,
                // so result stays false and no lines are written.
                if (genCart.Count > 0)
                {
                    evvilixOrder.bdInitNewRecord();
                    evvilixOrder.bdSetValue((int)EvvilixOrderFields.ErpCustomerNo, genUser.bdGetInt((int)WebUserFields.CustomerNo));
                    evvilixOrder.bdSetValue((int)EvvilixOrderFields.WebUserNo, genUser.bdGetInt((int)WebUserFields.WebuserNo));
                    evvilixOrder.bdSetValue((int)EvvilixOrderFields.Label, genCart.bdGetString((int)ShoppingCartFields.Label));
                    // A cart flagged as attest gets the AttestPending state. Any other cart is
                    // stored with the numeric state 10 exactly as written.
                    if (genCart.bdGetInt((int)ShoppingCartFields.IsAttestCart) > 0)
                    {
                        evvilixOrder.bdSetValue((int)EvvilixOrderFields.OrderState, (int)EvvilixOrderState.AttestPending);
                    }
                    else
                    {
                        evvilixOrder.bdSetValue((int)EvvilixOrderFields.OrderState, 10);
                    }

                    // The header number is read only after a successful save. A failed save leaves
                    // result false, so no lines are written.
                    if (evvilixOrder.bdSaveRecord() == ErrorCodes.NoError)
                    {
                        // Save evvilix order no on cart
                        if (updateCart)
                        {
                            // With updateCart set, the new header number is written onto the
                            // cart's current row and saved.
                            genCart.bdEditRecord();
                            genCart.bdSetValue((int)ShoppingCartFields.EvvilixOrderNo, evvilixOrder.bdGetInt((int)EvvilixOrderFields.EvvilixOrderNo));
                            genCart.bdSaveRecord();
                        }

                        result = true;
                    }
                }
            }

            if (result)
            {
                // Fetches from the first row without resetting the filter, so it walks whatever
                // view the cart currently has.
                if (genCart.bdFetchFirst() == ErrorCodes.NoError)
                {
                    do
                    {
                        // Read as double. Rows with zero or a negative amount produce no order
                        // line; for example, an amount of 0 is skipped.
                        var unitQuantity = genCart.bdGetDouble((int)ShoppingCartFields.Amount);

                        if (unitQuantity > 0)
                        {
                            evvilixOrderLine.bdInitNewRecord();
                            // Every line points at the header saved above.
                            evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.EvvilixOrderNo, evvilixOrder.bdGetInt((int)EvvilixOrderFields.EvvilixOrderNo));
                            evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.GrossWeight, genCart.bdGetDouble((int)ShoppingCartFields.GrossWeight));
                            evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.StackableOrder, genCart.bdGetString((int)ShoppingCartFields.StackableOrder));
                            evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.Price, genCart.bdGetDouble((int)ShoppingCartFields.Price));
                            evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.GrossPrice, genCart.bdGetDouble((int)ShoppingCartFields.GrossPrice));
                            evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.DimensionWidth, genCart.bdGetDouble((int)ShoppingCartFields.DimensionWidth));
                            evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.CustomerPrice, genCart.bdGetDouble((int)ShoppingCartFields.CustomerPrice));
                            evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.CustomerGrossPrice, genCart.bdGetDouble((int)ShoppingCartFields.CustomerGrossPrice));
                            evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.DimensionHeight, genCart.bdGetDouble((int)ShoppingCartFields.DimensionHeight));
                            evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.Currency, genCart.bdGetString((int)ShoppingCartFields.Currency));
                            evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.Discount1, genCart.bdGetDouble((int)ShoppingCartFields.Discount1));
                            evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.Discount2, genCart.bdGetDouble((int)ShoppingCartFields.Discount2));
                            evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.Name, genCart.bdGetString((int)ShoppingCartFields.Name));
                            evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.BuyerNote, genCart.bdGetString((int)ShoppingCartFields.BuyerNote));
                            evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.ArticleNumber, genCart.bdGetString((int)ShoppingCartFields.Number));
                            evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.ManufacturerNo, genCart.bdGetString((int)ShoppingCartFields.ManufacturerNo));
                            evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.SearchDescription, genCart.bdGetString((int)ShoppingCartFields.SearchDescription));
                            evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.vbusProdPrG3, genCart.bdGetInt((int)ShoppingCartFields.vbusProdPrG3));
                            evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.BonusProductYesNo, genCart.bdGetInt((int)ShoppingCartFields.BonusProductYesNo));
                            evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.Amount, unitQuantity);
                            evvilixOrderLine.bdSaveRecord();

                            // With updateCart set, each cart row gets the number of the order line
                            // just created for it.
                            if (updateCart)
                            {
                                genCart.bdSetValue((int)ShoppingCartFields.EvvilixOrderLineNo, evvilixOrderLine.bdGetInt((int)EvvilixOrderLineFields.EvvilixOrderLineNo));
                            }
                        }
                    } while (genCart.bdFetchNext() == ErrorCodes.NoError);
                }
            }
        }

        /// <summary>
        /// Overload that does not store zero or negative amounts.
        /// </summary>
        public void SaveCart(CartTypes cartType, int shoppingCartNo, bool overwriteAmount)
        {
            SaveCart(cartType, shoppingCartNo, overwriteAmount, false);
        }
        /// <summary>
        /// Syncs one cart line, found by its ShoppingCartNo, into the order line table. It makes
        /// sure a header exists and looks for an order line with the same article number, header
        /// number, price group, dimension and bonus flag. It then edits or creates that line and
        /// writes the line number back to the cart. overwriteAmount false adds the cart amount to
        /// the stored one. allowZeroAmount lets zero or negative amounts through.
        /// </summary>
        public void SaveCart(CartTypes cartType, int shoppingCartNo, bool overwriteAmount, bool allowZeroAmount)
        {
            var storageOrderNo = 0;

            // Direct casts: the cart must be a ShoppingCartDataClass and the user a
            // WebUserDataClass.
            ShoppingCartDataClass genCart = (ShoppingCartDataClass)GetCart(cartType);
            // The header linked to this cart, which may be null when no order exists yet.
            EvvilixOrderDataClass evvilixOrder = (EvvilixOrderDataClass)genCart.EvvilixOrder;
            WebUserDataClass genUser = (WebUserDataClass)MainClass.Library.WebUser;
            bool cartResult = false;
            bool usrResult = false;
            bool rowResult = false;
            // Logged in, or a guest allowed to place direct orders
            bool okWebUser = !MainClass.Library.IsGuest || Domain.Configuration.GeneralConfiguration.DirectOrder;
            // No cart or we are not logged in
            if (genCart == null || genUser == null || okWebUser == false)
            {
                return;
            }

            // A protected cart is not saved
            if (genCart.bdGetInt((int)ShoppingCartFields.ReadOnly) == 1)
            {
                return;
            }

            // Narrows the cart to the single requested line. That line stays current for every
            // read below, and usrResult records whether it was found.
            genCart.bdResetFilterCondition();
            genCart.bdSetFilterCondition(ShoppingCartFields.ShoppingCartNo, shoppingCartNo);
            if (genCart.bdRequeryFilterCondition() == ErrorCodes.NoError)
            {
                usrResult = true;
            }

            // The header number as stored on the cart line. It is one of the keys for finding the
            // matching order line.
            storageOrderNo = genCart.bdGetInt((int)ShoppingCartFields.EvvilixOrderNo);

            // Check if order header exist
            if (evvilixOrder != null)
            {
                // Keeps the header label equal to the cart's label, saving only when it differs.
                if (evvilixOrder.bdGetString((int)EvvilixOrderFields.Label) != genCart.bdGetString((int)ShoppingCartFields.Label))
                {
                    evvilixOrder.bdEditRecord();
                    evvilixOrder.bdSetValue((int)EvvilixOrderFields.Label, genCart.bdGetString((int)ShoppingCartFields.Label));
                    evvilixOrder.bdSaveRecord();
                }

                cartResult = true;
            }

            //No header - try to create one
            if (!cartResult && usrResult)
            {
                evvilixOrder = (EvvilixOrderDataClass)MainClass.PrepareDataClassForTable("zpiderorder");
                evvilixOrder.bdInitNewRecord();
                evvilixOrder.bdSetValue((int)EvvilixOrderFields.ErpCustomerNo, genUser.bdGetInt((int)WebUserFields.CustomerNo));
                evvilixOrder.bdSetValue((int)EvvilixOrderFields.WebUserNo, genUser.bdGetInt((int)WebUserFields.WebuserNo));
                evvilixOrder.bdSetValue((int)EvvilixOrderFields.Label, genCart.bdGetString((int)ShoppingCartFields.Label));
                evvilixOrder.bdSetValue((int)EvvilixOrderFields.OrderState, (int)EvvilixOrderState.ShoppingCart);
                if (evvilixOrder.bdSaveRecord() == ErrorCodes.NoError)
                {
                    // Save evvilix order no on cart
                    genCart.bdSetValue((int)ShoppingCartFields.EvvilixOrderNo, evvilixOrder.bdGetInt((int) EvvilixOrderFields.EvvilixOrderNo));
                    // The new header number now sits on the cart row. The edit and save at the end
                    // of this method persist it.
                    cartResult = true;
                }
            }

            // Process row
            EvvilixOrderLineDataClass evvilixOrderLine = evvilixOrder.EvvilixOrderLine;
            // The match keys below mirror AddToCart, except that the article number here compares
            // exactly, with case counting.
            if (cartResult)
            {
                string articleNo = genCart.bdGetString((int)ShoppingCartFields.Number);
                var priceGroup3 = genCart.bdGetInt((int) ShoppingCartFields.vbusProdPrG3);
                var isBonus = genCart.bdGetInt((int)ShoppingCartFields.BonusProductYesNo);
                var dimension = genCart.bdGetInt((int)ShoppingCartFields.Dimension);
                

                // break leaves the order line positioned on the match, which the edit below
                // updates.
                if (evvilixOrderLine.bdFetchFirst() == ErrorCodes.NoError)
                {
                    do
                    {
                        if ((evvilixOrderLine.bdGetString((int)EvvilixOrderLineFields.ArticleNumber) == articleNo) &&
                            (evvilixOrderLine.bdGetInt((int)EvvilixOrderLineFields.EvvilixOrderNo) == storageOrderNo) && 
                            (evvilixOrderLine.bdGetInt((int)EvvilixOrderLineFields.vbusProdPrG3) == priceGroup3) &&
                            (evvilixOrderLine.bdGetInt((int)EvvilixOrderLineFields.Dimension) == dimension) &&
                            (evvilixOrderLine.bdGetInt((int)EvvilixOrderLineFields.BonusProductYesNo) == isBonus))
                        {
                            rowResult = true;
                            break;
                        }
                    } while (evvilixOrderLine.bdFetchNext() == ErrorCodes.NoError);
                }
            }

            // Nothing is written when the cart line was not found by its number.
            if (usrResult)
            {
                double unitQuantity = genCart.bdGetDouble((int)ShoppingCartFields.Amount);

                // Example: an amount of 0 with allowZeroAmount false writes nothing, and the
                // stored line keeps its old amount.
                if ((unitQuantity > 0) || allowZeroAmount)
                {

                    if (rowResult)
                    {
                        // Example: 4 stored and 3 in the cart gives 7 when overwriteAmount is
                        // false and 3 when it is true. The restore path passes false, so
                        // transferred amounts add to stored ones.
                        if (!overwriteAmount)
                        {
                            unitQuantity = unitQuantity + evvilixOrderLine.bdGetDouble((int)EvvilixOrderLineFields.Amount);
                        }

                        // An edit leaves the article number, price group and bonus flag alone,
                        // because they matched already. Only a new line sets them.
                        evvilixOrderLine.bdEditRecord();
                        evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.GrossWeight, genCart.bdGetDouble((int)ShoppingCartFields.GrossWeight));
                        evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.StackableOrder, genCart.bdGetString((int)ShoppingCartFields.StackableOrder));
                        evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.Dimension, genCart.bdGetString((int)ShoppingCartFields.Dimension));
                        evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.Price, genCart.bdGetDouble((int)ShoppingCartFields.Price));
                        evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.GrossPrice, genCart.bdGetDouble((int)ShoppingCartFields.GrossPrice));
                        evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.DimensionWidth, genCart.bdGetDouble((int)ShoppingCartFields.DimensionWidth));
                        evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.CustomerPrice, genCart.bdGetDouble((int)ShoppingCartFields.CustomerPrice));
                        evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.CustomerGrossPrice, genCart.bdGetDouble((int)ShoppingCartFields.CustomerGrossPrice));
                        evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.DimensionHeight, genCart.bdGetDouble((int)ShoppingCartFields.DimensionHeight));
                        evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.Currency, genCart.bdGetString((int)ShoppingCartFields.Currency));
                        evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.Discount1, genCart.bdGetDouble((int)ShoppingCartFields.Discount1));
                        evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.Discount2, genCart.bdGetDouble((int)ShoppingCartFields.Discount2));
                        evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.Name, genCart.bdGetString((int)ShoppingCartFields.Name));
                        evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.BuyerNote, genCart.bdGetString((int)ShoppingCartFields.BuyerNote));
                        evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.ManufacturerNo, genCart.bdGetString((int)ShoppingCartFields.ManufacturerNo));
                        evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.SearchDescription, genCart.bdGetString((int)ShoppingCartFields.SearchDescription));
                        evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.Amount, unitQuantity);
                        evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.ShowOnWeb, genCart.bdGetString((int)ShoppingCartFields.ShowOnWeb));
                        evvilixOrderLine.bdSaveRecord();
                    }
                    else
                    {
                        // A new line is linked to the header, which may have been created a moment
                        // ago.
                        evvilixOrderLine.bdInitNewRecord();
                        evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.EvvilixOrderNo, evvilixOrder.bdGetInt((int)EvvilixOrderFields.EvvilixOrderNo));
                        evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.GrossWeight, genCart.bdGetDouble((int)ShoppingCartFields.GrossWeight));
                        evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.StackableOrder, genCart.bdGetString((int)ShoppingCartFields.StackableOrder));
                        evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.Dimension, genCart.bdGetString((int)ShoppingCartFields.Dimension));
                        evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.Price, genCart.bdGetDouble((int)ShoppingCartFields.Price));
                        evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.GrossPrice, genCart.bdGetDouble((int)ShoppingCartFields.GrossPrice));
                        evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.DimensionWidth, genCart.bdGetDouble((int)ShoppingCartFields.DimensionWidth));
                        evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.CustomerPrice, genCart.bdGetDouble((int)ShoppingCartFields.CustomerPrice));
                        evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.CustomerGrossPrice, genCart.bdGetDouble((int)ShoppingCartFields.CustomerGrossPrice));
                        evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.Currency, genCart.bdGetString((int)ShoppingCartFields.Currency));
                        evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.DimensionHeight, genCart.bdGetDouble((int)ShoppingCartFields.DimensionHeight));
                        evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.Discount1, genCart.bdGetDouble((int)ShoppingCartFields.Discount1));
                        evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.Discount2, genCart.bdGetDouble((int)ShoppingCartFields.Discount2));
                        evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.Name, genCart.bdGetString((int)ShoppingCartFields.Name));
                        evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.BuyerNote, genCart.bdGetString((int)ShoppingCartFields.BuyerNote));
                        evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.ArticleNumber, genCart.bdGetString((int)ShoppingCartFields.Number));
                        evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.ManufacturerNo, genCart.bdGetString((int)ShoppingCartFields.ManufacturerNo));
                        evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.SearchDescription, genCart.bdGetString((int)ShoppingCartFields.SearchDescription));
                        evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.vbusProdPrG3, genCart.bdGetInt((int)ShoppingCartFields.vbusProdPrG3));
                        evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.BonusProductYesNo, genCart.bdGetInt((int)ShoppingCartFields.BonusProductYesNo));
                        evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.ShowOnWeb, genCart.bdGetString((int)ShoppingCartFields.ShowOnWeb));
                        evvilixOrderLine.bdSetValue((int)EvvilixOrderLineFields.Amount, unitQuantity);
                        evvilixOrderLine.bdSaveRecord();
                    }

                    // Writes the order line number back to the cart line and saves it. This also
                    // persists any header number set during header creation.
                    genCart.bdEditRecord();
                    genCart.bdSetValue((int)ShoppingCartFields.EvvilixOrderLineNo, evvilixOrderLine.bdGetInt((int)EvvilixOrderLineFields.EvvilixOrderLineNo));
                    genCart.bdSaveRecord();
                }
            }
        }

        /// <summary>
        /// Returns true once the cart line is removed. It returns false when the cart is missing or
        /// read-only, the line number is not found, or an order line delete fails, and in that last
        /// case the cart line is kept.
        /// </summary>
        public bool DeleteCartLine(CartTypes cartType, int shoppingCartLine)
        {
            ShoppingCartDataClass genCart = (ShoppingCartDataClass)GetCart(cartType);
            if (genCart != null)
            {
                // We've been synced, don't do nothing...
                if (genCart.bdGetInt((int)ShoppingCartFields.ReadOnly) == 1)
                {
                    return false;
                }

                // Filters to the single requested line, which is also left current for the delete
                // at the end.
                genCart.bdResetFilterCondition();
                genCart.bdSetFilterCondition(ShoppingCartFields.ShoppingCartNo, shoppingCartLine);
                if (genCart.bdRequeryFilterCondition() == ErrorCodes.NoError)
                {
                    // Stays true when there is no header or no matching order line, so the cart
                    // line is still deleted.
                    bool deleteResult = true;
                    string articleNo;
                    int storageOrderNo;
                    int priceGroup3;
                    int isBonus;
                    int dimension;

                    // Delete zpiderorderline
                    EvvilixOrderDataClass evvilixOrder = genCart.EvvilixOrder;
                    if (evvilixOrder != null)
                    {
                        EvvilixOrderLineDataClass evvilixOrderLine = evvilixOrder.EvvilixOrderLine;
                        articleNo = genCart.bdGetString((int)ShoppingCartFields.Number);
                        // Here the header number comes from the header itself, while SaveCart
                        // reads it from the cart row.
                        storageOrderNo = evvilixOrder.bdGetInt((int)EvvilixOrderFields.EvvilixOrderNo);
                        priceGroup3 = genCart.bdGetInt((int) ShoppingCartFields.vbusProdPrG3);
                        isBonus = genCart.bdGetInt((int)ShoppingCartFields.BonusProductYesNo);
                        dimension = genCart.bdGetInt((int)ShoppingCartFields.Dimension);

                        if (evvilixOrderLine.bdFetchFirst() == ErrorCodes.NoError)
                        {
                            do
                            {
                                // The loop does not stop at the first hit. Every order line
                                // matching all five keys is processed.
                                if ((evvilixOrderLine.bdGetString((int) EvvilixOrderLineFields.ArticleNumber) == articleNo) &&
                                    (evvilixOrderLine.bdGetInt((int)EvvilixOrderLineFields.EvvilixOrderNo) == storageOrderNo) &&
                                    (evvilixOrderLine.bdGetInt((int)EvvilixOrderLineFields.vbusProdPrG3) == priceGroup3) &&
                                    (evvilixOrderLine.bdGetInt((int)EvvilixOrderLineFields.Dimension) == dimension) &&
                                    (evvilixOrderLine.bdGetInt((int)EvvilixOrderLineFields.BonusProductYesNo) == isBonus))
                                {
                                    // bdDeleteRecord and then bdDeleteSelection must both succeed.
                                    // Either one failing keeps the cart line.
                                    if (evvilixOrderLine.bdDeleteRecord() != ErrorCodes.NoError)
                                    {
                                        deleteResult = false;
                                    }
                                    else
                                    {
                                        if (evvilixOrderLine.bdDeleteSelection() != ErrorCodes.NoError)
                                        {
                                            deleteResult = false;
                                        }
                                    }
                                }
                            } while (evvilixOrderLine.bdFetchNext() == ErrorCodes.NoError);
                        }
                    }

                    // Delete shopping cart line
                    if (deleteResult)
                    {
                        // Deletes the filtered cart line after all matching order lines were
                        // handled.
                        genCart.bdDeleteRecord();
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Deletes the whole stored order through the header's bdDeleteAll and then drops the
        /// session cart. It also returns true when the cart type yields no cart.
        /// </summary>
        public bool DeleteCart(CartTypes cartType)
        {
            ShoppingCartDataClass genCart = (ShoppingCartDataClass)GetCart(cartType);
            if (genCart != null)
            {
                // We've been synced, don't do nothing...
                if (genCart.bdGetInt((int)ShoppingCartFields.ReadOnly) == 1)
                {
                    return false;
                }

                EvvilixOrderDataClass evvilixOrder = genCart.EvvilixOrder;
                if (evvilixOrder != null)
                {
                    // On failure the error is logged and the session cart is kept, so the stored
                    // order and the cart do not drift apart.
                    if (evvilixOrder.bdDeleteAll() != ErrorCodes.NoError)
                    {
                        Logging.Log(LogContent.Error, "Could not clear the cart. Delete order returned with failure.");
                        return false;
                    }
                }

                // DisposeCart removes only the shopping and purchase carts, so an attest cart
                // stays in the session.
                DisposeCart(cartType);
            }

            return true;
        }

        /// <summary>
        /// Applies request attribute values to cart lines. Each key is lowercased and trimmed, and
        /// split on both '.' and '¤'. The split yields a field and a template command, and the
        /// number specifier taken from the field picks the cart line. When posting changes a line,
        /// it is synced or removed depending on the new amount.
        /// </summary>
        public void PostCart(CartTypes cartType)
        {
            char[] seperator = { '.', '¤' };
            BaseDataClass genCart;

            genCart = GetCart(cartType);
            if (genCart != null)
            {
                // We've been synced, don't do nothing...
                if (genCart.bdGetInt((int)ShoppingCartFields.ReadOnly) == 0)
                {

                    // Clears field errors from the previous post before the new values are
                    // applied.
                    genCart.ClearFieldErrors();

                    foreach (KeyValuePair<string, object> kvp in (IDictionary<string, object>)MainClass.Library.RequestAttributes)
                    {
                        string keyField = kvp.Key.ToLower().Trim();
                        // Values are converted to string with an empty-string default and then
                        // trimmed.
                        string valField = kvp.Value.Convert<string>(string.Empty).Trim();
                        string[] keyArray = keyField.Split(seperator);

                        string templateCmd = null;
                        string field = null;

                        // With a '.' in the key, the second and third pieces of the split are
                        // used. Without one, the first and second are used.
                        if (keyField.IndexOf('.') != -1)
                        {
                            if (keyArray.Length > 1)
                            {
                                field = keyArray[1]; // articleno¤5916
                            }

                            if (keyArray.Length > 2)
                            {
                                templateCmd = keyArray[2]; // number
                            }
                        }
                        else
                        {
                            if (keyArray.Length > 0)
                            {
                                field = keyArray[0];
                            }

                            if (keyArray.Length > 1)
                            {
                                templateCmd = keyArray[1];
                            }
                        }

                        // fieldIndex is the specifier from the field, converted to int with
                        // default 0. It serves as the ShoppingCartNo to filter on.
                        var fieldName = Utility.GetNameOfArrayField(field);
                        var fieldIndex = Utility.GetSpecifierOfArrayField(field).Convert(0);

                        // Kolla om xyzqty¤ finns i arrayen med sökord
                        genCart.bdSetFilterCondition(ShoppingCartFields.ShoppingCartNo, fieldIndex);
                        // A key whose line number matches no cart line is ignored.
                        if (genCart.bdRequeryFilterCondition() == ErrorCodes.NoError)
                        {
                            // Sätt värdet i posten
                            genCart.bdPostValue(fieldName, valField, templateCmd);

                            // Om postningen ändrade värdet så skall vi se i till att posten sparas undan.
                            if (genCart.HasChanges)
                            {
                                // Index 0 names no line, so changes made through such a key are
                                // not synced.
                                if (fieldIndex > 0)
                                {
                                    // A positive amount syncs with the stored quantity
                                    // overwritten. Otherwise purchase carts keep the line with the
                                    // zero amount, while other carts delete it; for example,
                                    // posting 0 for a shopping cart line removes it.
                                    if (genCart.bdGetDouble((int) ShoppingCartFields.Amount) > 0)
                                    {
                                        SaveCart(cartType, fieldIndex, true);
                                    }
                                    else
                                    {
                                        if (cartType == CartTypes.PurchaseCart)
                                        {
                                            SaveCart(cartType, fieldIndex, true, true);
                                        }
                                        else
                                        {
                                            DeleteCartLine(cartType, fieldIndex);
                                        }
                                    }

                                }
                            }
                        }
                    }
                }

                // A guest never calls post cart...
            }

        }

        /// <summary>
        /// All three carts are session data classes of type "shoppingcart" that differ only by
        /// name. They are created on first use, and any other cart type returns null.
        /// </summary>
        public BaseDataClass GetCart(CartTypes cartType)
        {
            switch (cartType)
            {
                case CartTypes.PurchaseCart:
                    return MainClass.GetOrCreateSetDataClass("shoppingcart", "session", "purchasecart");

                case CartTypes.ShoppingCart:
                    return MainClass.GetOrCreateSetDataClass("shoppingcart", "session", "shoppingcart");

                case CartTypes.AttestCart:
                    return MainClass.GetOrCreateSetDataClass("shoppingcart", "session", "attestcart");
            }

            return null;
        }

        /// <summary>
        /// Removes the named session entry. AttestCart has no case here, so its session entry
        /// remains.
        /// </summary>
        public void DisposeCart(CartTypes cartType)
        {
            switch (cartType)
            {
                case CartTypes.ShoppingCart:
                    MainClass.RemoveDataClass("session", "shoppingcart");
                    break;

                case CartTypes.PurchaseCart:
                    MainClass.RemoveDataClass("session", "purchasecart");
                    break;
            }
        }

        /// <summary>
        /// Copies every purchase cart line into the shopping cart through AddToCart, which merges
        /// and reprices each one. Lines with a zero amount are rejected there.
        /// </summary>
        public void AddPurchaseToShoppingCart()
        {
            BaseDataClass genCart = GetCart(CartTypes.PurchaseCart);
            if (genCart.bdFetchFirst() == ErrorCodes.NoError)
            {
                do
                {
                    bool bonusArticle = false;
                    int isBonus = genCart.bdGetInt((int)ShoppingCartFields.BonusProductYesNo);
                    // Only a flag of exactly 1 counts as bonus here.
                    if (isBonus == 1)
                    {
                        bonusArticle = true;
                    }
                    decimal amount = genCart.bdGetDecimal((int)ShoppingCartFields.Amount);
                    string articleNo = genCart.bdGetString((int)ShoppingCartFields.Number);
                    string buyerNote = genCart.bdGetString((int)ShoppingCartFields.BuyerNote);

                    AddToCart(CartTypes.ShoppingCart, articleNo, amount, bonusArticle, buyerNote);
                } while (genCart.bdFetchNext() == ErrorCodes.NoError);
            }
        }

        /// <summary>
        /// Copies one purchase line into the shopping cart. An amount of zero or less means the
        /// line's own amount is used; for example, passing 0 for a line of 5 adds 5.
        /// </summary>
        public void AddPurchaseToShoppingCart(int purchaseLineNo, decimal amount)
        {
            BaseDataClass genCart = GetCart(CartTypes.PurchaseCart);
            genCart.bdResetFilterCondition();
            genCart.bdSetFilterCondition(ShoppingCartFields.ShoppingCartNo, purchaseLineNo);
            if (genCart.bdRequeryFilterCondition() == ErrorCodes.NoError)
            {
                // Confirms that the requeried row really is the requested line before copying it.
                if (genCart.bdGetInt((int)ShoppingCartFields.ShoppingCartNo) == purchaseLineNo)
                {
                    bool bonusArticle = false;
                    int isBonus = genCart.bdGetInt((int)ShoppingCartFields.BonusProductYesNo);
                    if (isBonus == 1)
                    {
                        bonusArticle = true;
                    }
                    if (amount <= 0)
                    {
                        amount = genCart.bdGetDecimal((int)ShoppingCartFields.Amount);
                    }
                    string articleNo = genCart.bdGetString((int)ShoppingCartFields.Number);
                    string buyerNote = genCart.bdGetString((int)ShoppingCartFields.BuyerNote);

                    AddToCart(CartTypes.ShoppingCart, articleNo, amount, bonusArticle, buyerNote);
                }
            }
        }

        /// <summary>
        /// Works in two stages. First, when transferable attributes hold a "ShoppingCart" XML, a
        /// fresh shopping cart is built from it and put in the session. It is tagged with the order
        /// number, and each of its lines is synced so transferred amounts add to the stored lines.
        /// Then the target cart is rebuilt from the order's stored lines, with the read-only and
        /// attest flags set from the order state.
        /// </summary>
        private void _RestoreCart(CartTypes cartType, EvvilixOrderDataClass evvilixOrder)
        {
            string cartXml;
            ShoppingCartDataClass genCart;

            if (MainClass.Library.TransferableAttributes.TryGetValue("ShoppingCart", out cartXml))
            {
                genCart = (ShoppingCartDataClass) MainClass.CreateDataClass("shoppingcart");
                // Replaces whatever shopping cart the session held before.
                MainClass.SetDataClass("session", "shoppingcart", genCart);
                genCart.SetCartXml(cartXml);

                if (evvilixOrder != null)
                {
                    var evvilixOrderNo = evvilixOrder.bdGetInt((int) EvvilixOrderFields.EvvilixOrderNo);
                    // The order number is written only onto the current row of the freshly loaded
                    // cart.
                    genCart.bdSetValue((int)ShoppingCartFields.EvvilixOrderNo, evvilixOrderNo);
                }

                genCart.bdFetchFirst();
                do
                {
                    var shoppingCartNo = genCart.bdGetInt((int) ShoppingCartFields.ShoppingCartNo);
                    // overwriteAmount is false. Example: 2 stored plus 1 transferred gives 3 on
                    // the order line.
                    SaveCart(CartTypes.ShoppingCart, shoppingCartNo, false);
                } while (genCart.bdFetchNext() == ErrorCodes.NoError);
            }

            // For ShoppingCart this is the session cart just set from the XML.
            BaseDataClass cart = GetCart(cartType);

            if (evvilixOrder != null)
            {
                EvvilixOrderLineDataClass evvilixOrderLine = evvilixOrder.EvvilixOrderLine;
                // Prefers a "currentwebuser" session entry and falls back to the library's web
                // user.
                WebUserDataClass currentWebUser = (WebUserDataClass)MainClass.GetDataClass("session", "currentwebuser") ?? (WebUserDataClass)MainClass.Library.WebUser;
                int mode = evvilixOrder.bdGetInt((int)EvvilixOrderFields.OrderState);

                if ((cart != null) && (evvilixOrderLine != null) && (currentWebUser != null))
                {
                    // Initialises the cart before the header-level flags and the rows below are
                    // written.
                    cart.bdInitData();

                    // Approved, Confirmed and Sent orders become read-only, which turns SaveCart,
                    // DeleteCartLine, DeleteCart and PostCart into no-ops. Other states leave the
                    // flags untouched.
                    switch (mode)
                    {
                        case (int)EvvilixOrderState.Approved:
                        case (int)EvvilixOrderState.Confirmed:
                        case (int)EvvilixOrderState.Sent:
                            cart.bdSetValue((int)ShoppingCartFields.ReadOnly, 1); // force it to be protected
                            break;

                        case (int)EvvilixOrderState.AttestPending:
                            // Force shopping cart to be unchangeable if the user isnt allowed to
                            // make changes in the cart
                            if (currentWebUser.bdGetInt((int)WebUserFields.CanMakePurchase) == 0)
                            {
                                // Only users without purchase rights get a read-only attest cart.
                                // The attest flag is set either way.
                                cart.bdSetValue((int) ShoppingCartFields.ReadOnly, 1);
                            }
                            cart.bdSetValue((int)ShoppingCartFields.IsAttestCart, 1);
                            break;
                    }

                    // The header number and label go onto the cart before the lines, since other
                    // methods read them from the cart row.
                    cart.bdSetValue((int)ShoppingCartFields.EvvilixOrderNo, evvilixOrder.bdGetInt((int)EvvilixOrderFields.EvvilixOrderNo));
                    cart.bdSetValue((int)ShoppingCartFields.Label, evvilixOrder.bdGetString((int)EvvilixOrderFields.Label));

                    if (evvilixOrderLine.bdFetchFirst() == ErrorCodes.NoError)
                    {
                        do
                        {
                            // Skip pick article rows unless it is an attest cart
                            if (cartType == CartTypes.AttestCart || evvilixOrderLine.bdGetInt((int)EvvilixOrderLineFields.PickArticle) == 0)
                            {
                                // Each stored line becomes a cart row. EvvilixOrderLineNo is kept
                                // so the row maps back to its order line.
                                cart.bdInitNewRecord();
                                cart.bdSetValue((int)ShoppingCartFields.Number, evvilixOrderLine.bdGetString((int)EvvilixOrderLineFields.ArticleNumber));
                                cart.bdSetValue((int)ShoppingCartFields.Name, evvilixOrderLine.bdGetString((int)EvvilixOrderLineFields.Name));
                                cart.bdSetValue((int)ShoppingCartFields.StackableOrder, evvilixOrderLine.bdGetString((int)EvvilixOrderLineFields.StackableOrder));
                                cart.bdSetValue((int)ShoppingCartFields.Price, evvilixOrderLine.bdGetDouble((int)EvvilixOrderLineFields.Price));
                                cart.bdSetValue((int)ShoppingCartFields.GrossPrice, evvilixOrderLine.bdGetDouble((int)EvvilixOrderLineFields.GrossPrice));
                                cart.bdSetValue((int)ShoppingCartFields.CustomerPrice, evvilixOrderLine.bdGetDouble((int)EvvilixOrderLineFields.CustomerPrice));
                                cart.bdSetValue((int)ShoppingCartFields.CustomerGrossPrice, evvilixOrderLine.bdGetDouble((int)EvvilixOrderLineFields.CustomerGrossPrice));
                                cart.bdSetValue((int)ShoppingCartFields.DimensionWidth, evvilixOrderLine.bdGetDouble((int)EvvilixOrderLineFields.DimensionWidth));
                                cart.bdSetValue((int)ShoppingCartFields.DimensionHeight, evvilixOrderLine.bdGetDouble((int)EvvilixOrderLineFields.DimensionHeight));
                                cart.bdSetValue((int)ShoppingCartFields.Discount1, evvilixOrderLine.bdGetDouble((int)EvvilixOrderLineFields.Discount1));
                                cart.bdSetValue((int)ShoppingCartFields.Discount2, evvilixOrderLine.bdGetDouble((int)EvvilixOrderLineFields.Discount2));
                                cart.bdSetValue((int)ShoppingCartFields.Currency, evvilixOrderLine.bdGetString((int)EvvilixOrderLineFields.Currency));
                                cart.bdSetValue((int)ShoppingCartFields.SearchDescription, evvilixOrderLine.bdGetString((int)EvvilixOrderLineFields.SearchDescription));
                                cart.bdSetValue((int)ShoppingCartFields.ManufacturerNo, evvilixOrderLine.bdGetString((int)EvvilixOrderLineFields.ManufacturerNo));
                                cart.bdSetValue((int)ShoppingCartFields.GrossWeight, evvilixOrderLine.bdGetDouble((int)EvvilixOrderLineFields.GrossWeight));
                                cart.bdSetValue((int)ShoppingCartFields.Dimension, evvilixOrderLine.bdGetDouble((int)EvvilixOrderLineFields.Dimension));
                                cart.bdSetValue((int)ShoppingCartFields.Amount, evvilixOrderLine.bdGetDouble((int)EvvilixOrderLineFields.Amount));
                                cart.bdSetValue((int)ShoppingCartFields.EvvilixOrderLineNo, evvilixOrderLine.bdGetInt((int)EvvilixOrderLineFields.EvvilixOrderLineNo));
                                cart.bdSetValue((int)ShoppingCartFields.BuyerNote, evvilixOrderLine.bdGetString((int)EvvilixOrderLineFields.BuyerNote));
                                cart.bdSetValue((int)ShoppingCartFields.vbusProdPrG3, evvilixOrderLine.bdGetInt((int)EvvilixOrderLineFields.vbusProdPrG3));
                                cart.bdSetValue((int)ShoppingCartFields.BonusProductYesNo, evvilixOrderLine.bdGetInt((int)EvvilixOrderLineFields.BonusProductYesNo));
                                cart.bdSetValue((int)ShoppingCartFields.ShowOnWeb, evvilixOrderLine.bdGetInt((int)EvvilixOrderLineFields.ShowOnWeb));
                                cart.bdSetValue((int)ShoppingCartFields.PickArticle, evvilixOrderLine.bdGetInt((int)EvvilixOrderLineFields.PickArticle));
                                cart.bdAddNewRecord();
                            }
                        } while (evvilixOrderLine.bdFetchNext() == ErrorCodes.NoError);

                        Logging.Assert(true, "Shopping cart restored successfully");
                    }
                }
            }
        }

        /// <summary>
        /// Finds the header for the web user's customer number with the ShoppingCart state, so web
        /// users of the same customer share it. It returns the first match, or null when there is
        /// none.
        /// </summary>
        private EvvilixOrderDataClass _PrepareEvvilixOrderForShopping()
        {
            EvvilixOrderDataClass evvilixOrder = (EvvilixOrderDataClass)MainClass.PrepareDataClassForTable("zpiderorder");
            if (evvilixOrder != null)
            {
                // Reads the customer number from the library web user without checking for null
                // first.
                int customerNo = MainClass.Library.WebUser.bdGetInt((int)WebUserFields.CustomerNo);

                evvilixOrder.bdResetFilterCondition();
                evvilixOrder.bdSetFilterCondition(EvvilixOrderFields.ErpCustomerNo, customerNo);
                evvilixOrder.bdSetFilterCondition(EvvilixOrderFields.OrderState, (int)EvvilixOrderState.ShoppingCart);
                if (evvilixOrder.bdRequeryFilterCondition() == ErrorCodes.NoError)
                {
                    if (evvilixOrder.bdFetchFirst() == ErrorCodes.NoError)
                    {
                        return evvilixOrder;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Filters by both the order number and the customer number, so an order number belonging
        /// to another customer yields null.
        /// </summary>
        private EvvilixOrderDataClass _PrepareEvvilixOrderForPurchase(int iEvvilixOrderNo)
        {
            EvvilixOrderDataClass evvilixOrder = (EvvilixOrderDataClass)MainClass.PrepareDataClassForTable("zpiderorder");
            if (evvilixOrder != null)
            {
                int customerNo = MainClass.Library.WebUser.bdGetInt((int)WebUserFields.CustomerNo);

                evvilixOrder.bdResetFilterCondition();
                evvilixOrder.bdSetFilterCondition(EvvilixOrderFields.EvvilixOrderNo, iEvvilixOrderNo);
                evvilixOrder.bdSetFilterCondition(EvvilixOrderFields.ErpCustomerNo, customerNo);
                if (evvilixOrder.bdRequeryFilterCondition() == ErrorCodes.NoError)
                {
                    if (evvilixOrder.bdFetchFirst() == ErrorCodes.NoError)
                    {
                        return evvilixOrder;
                    }
                }
            }

            return null;
        }
        #endregion
    }
}
