/*
 * Handles the page shown after checkout. It builds a client from the "config" request value and
 * fetches the order named by the klarna_order_id query value, keeping its HTML snippet for the
 * page to render. It then clears the stored checkout id, records the order number and publishes a
 * PlaceOrderEvent for the cart's order before deleting the cart.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.eShop.Pages;
using Evvilix.eShop.Web.Config;
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.eShop.Web.Base.Plugins.Events;
using Klarna.Rest.Core.Model;
using Klarna.Rest.Core;

namespace Plugin.Payment.KlarnaCheckout
{
    public class Confirmation : BaseContentPage
    {
        public string Snippet { get; set; }

        protected void Page_Load(object sender, EventArgs e)
        {

            var config = Request["config"];
            var klarna = KlarnaHelper.GetKlarnaClient(config).Item1;
            // A failed lookup throws here, before the session and cart are touched.
            var order = klarna.Checkout.GetOrder(Request.QueryString["klarna_order_id"]).Result;
            Snippet = order.HtmlSnippet;


            //Clear session
            MainClass.RemoveAttribute(MainClassAttributes.SESSION, "klarna_checkout_id");

            CheckOut.KlarnaCheckoutId = null;
            try
            {
                // An empty reference leaves any order number already in session unchanged.
                if (!string.IsNullOrEmpty(order.MerchantReference1))
                {
                    MainClass.SetAttribute(MainClassAttributes.SESSION, MainClassNames.OrderNumber, order.MerchantReference1);
                }
            }
            catch (Exception)
            { }
           

            // Set dispose order attribute
            MainClass.SetAttribute(MainClassAttributes.PAGE, "disposeorder", true.ToString());

            var shoppingcart = new ShoppingCartLogic { MainClass = Domain.MainClass };
            // The "as" cast with "?." gives null when there is no cart or it is another cart type,
            // so no event is published.
            var zpOrder = (shoppingcart.GetCart(CartTypes.ShoppingCart) as ShoppingCartDataClass)?.EvvilixOrder;
            if (zpOrder != null)
            {
                Domain.Resolve<IEventPublisher>().Publish(new PlaceOrderEvent(zpOrder));
            }
            
            // The cart is deleted even when no event was published.
            shoppingcart.DeleteCart(CartTypes.ShoppingCart);
        }

    }
}
