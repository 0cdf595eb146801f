/*
 * Serves the UnitSupport backend page. Every response is marked uncacheable, and the page then
 * either restores the purchase cart from a stored order or adds one article to it. Afterwards it
 * renders the shoppingcart template as raw output. Adding takes the quantity and unit from the
 * request and falls back to the article's default unit and factor. Restoring copies each order
 * line together with its own unit number.
 */
using System;
using Evvilix.eShop.Web.Base;
using System.Globalization;
using Evvilix.eShop.Web.Config;
using Evvilix.eShop.Lib;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using Evvilix.eShop.Web.eShop;
using Evvilix.eShop.Web.eShop.Pages;

namespace Plugin.UnitSupport
{
    public class UnitSupport : BasePage
    {
        public void AddToCart()
        {
            Domain.MainClass.SetRequestAttributes();

            // Get amount to add to purchase cart.
            string amountStr = Request["amount"] ?? "1";
            decimal amount;

            // Some countries like sweden are using comma instead of dot.
            if (decimal.TryParse(amountStr.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out amount))
            {
                var shopp = new ShoppingCartLogic { MainClass = MainClass };
                try
                {
                    string unitno = Request["unit"];
                    // Without an explicit unit, the article's default unit is used and the amount
                    // is scaled by its factor: amount 3 with DefaultUnitFactor 0.5 becomes 1.5 of
                    // that unit.
                    if (String.IsNullOrEmpty(unitno))
                    {
                        var article = MainClass.CreateDataClass("article");
                        article.bdSetFilterCondition(ArticleFields.Number, Request["artno"]);
                        var error = article.bdRequeryFilterCondition();

                        // All four checks must pass, or the line is added with an empty unit
                        // number. The nullable cast unboxes the stored factor, so a value of
                        // another type throws and lands in the catch below.
                        if (error == 0 && article.bdFetchFirst() == 0 && article["DefaultUnit"] != null && ((decimal?)article["DefaultUnitFactor"]).HasValue)
                        {
                            unitno = article["DefaultUnit"].ToString();
                            amount = (decimal)article["DefaultUnitFactor"] * amount;
                        }
                        else
                        {
                            unitno = String.Empty;
                        }
                    }

                    shopp.AddToCart(
                    CartTypes.PurchaseCart,
                    Request["artno"],      // The articleno
                    amount,                   // The amount the user want to purchase
                    false,                    // If true let the purchase cart be the remaining available stock
                    Request["note"],       // This note is shown in the payment gateway
                    new Dictionary<ShoppingCartFields, object> { { ShoppingCartFields.UnitNo, unitno } }
                  );
                }
                catch (Exception)
                {
                    // Any failure in the lookup or in the first add retries the add with no extra
                    // fields. The article still reaches the cart, without a unit number, at the
                    // amount as it stood when the failure occurred.
                    shopp.AddToCart(
                    CartTypes.PurchaseCart,
                    Request["artno"],      // The articleno
                    amount,                   // The amount the user want to purchase
                    false,                    // If true let the purchase cart be the remaining available stock
                    Request["note"],       // This note is shown in the payment gateway
                    null
                  );
                }
            }
        }

        public void RestorePurchaseCart()
        {
            string restoreId = Request["id"];
            // A numeric id is used as the order number directly. Otherwise the order number is
            // read from the BuyerNote field of the session purchase cart, and when there is no
            // such cart nothing is restored.
            if (!Int32.TryParse(restoreId, out Int32 _))
            {
                var sessioncartdata = (ShoppingCartDataClass)MainClass.GetDataClass("session", "purchasecart");
                if (sessioncartdata == null)
                {
                    return;
                }
                restoreId = sessioncartdata.bdGetString((int)ShoppingCartFields.BuyerNote);
            }

            var shopp = new ShoppingCartLogic { MainClass = MainClass };
            var order = (EvvilixOrderDataClass)MainClass.PrepareDataClassForTable("zpiderorder");
            if (order != null)
            {
                order.bdResetFilterCondition();
                order.bdSetFilterCondition(EvvilixOrderFields.EvvilixOrderNo, restoreId);
                // If the query fails or the order is not found, the cart is left unchanged.
                if (order.bdRequeryFilterCondition() == 0 && order.bdFetchFirst() == 0)
                {
                    foreach (EvvilixOrderLineDataClass line in order.EvvilixOrderLine)
                    {
                        // Each order line is re-added with its stored amount, note and unit
                        // number, so the restored cart keeps its per-line units.
                        shopp.AddToCart(CartTypes.PurchaseCart,
                            line.bdGetString((int)EvvilixOrderLineFields.ArticleNumber),     // The articleno
                            line.bdGetDecimal((int)EvvilixOrderLineFields.Amount),  // The amount the user want to purchase
                            false,                                                  // If true let the purchase cart be the remaining available stock
                            line.bdGetString((int)EvvilixOrderLineFields.BuyerNote),     // This note is shown in the payment gateway
                            new Dictionary<ShoppingCartFields, object>
                            {
                            { ShoppingCartFields.UnitNo, line.bdGetString((int)EvvilixOrderLineFields.UnitNo) }
                            }
                        );
                    }
                }
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            Response.CacheControl = "no-cache";
            Response.Expires = 0;
            Response.Cache.SetCacheability(HttpCacheability.NoCache);
            Response.Cache.SetExpires(DateTime.MinValue); // force immediate expiry
            Response.Cache.SetNoStore();
            Response.Cache.SetNoServerCaching();

            // The comparison ignores case, and any other action, or none, adds to the cart.
            string action = Request["action"]?.ToLowerInvariant();
            if (action == "restore")
            {
                RestorePurchaseCart();
            }
            else
            {
                AddToCart();
            }

            // The template is added after the cart change, so it renders the updated cart
            // contents.
            Page.Controls.Add(new EvvilixTemplate { TemplateName = "shoppingcart", RawOutput = true });
        }
    }
}
