/*
 * After an order is placed, writes a span with class clerk and data-api log/sale into the page
 * foot. Its data attributes carry the customer number, the encoded order email and the order lines
 * as JSON. Each line's article number, quantity and price are read by field number.
 */
using System.Collections.Generic;
using System.Web;
using static Evvilix.eShop.Web.Base.Domain;
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.eShop.Web.Base.Plugins.Events;
using Evvilix.eShop.Web.Base.Services;
using Evvilix.eShop.Web.Config;

namespace Plugin.Clerk
{
    public class ClerkPlaceOrderEventListener : IEventListener<PlaceOrderEvent>
    {
        /// <summary>
        /// Field numbers passed to the bdGet* accessors of the order and order-line data classes.
        /// </summary>
        private const int OrderLineArtnoField = 2523;
        private const int OrderLinePcsField = 2519;
        private const int OrderLinePriceField = 2509;
        private const int OrderRefCustNoField = 2365;
        private const int OrderRefWebUserNoField = 2300;
        private const int OrderEmailField = 2323;

        private readonly IPageBuilderService pageBuilder;

        public ClerkPlaceOrderEventListener(IPageBuilderService pageBuilder)
        {
            this.pageBuilder = pageBuilder;
        }

        public int Priority => 0;

        public void Handle(PlaceOrderEvent evvilixEvent)
        {
            // This cast throws if the event carries a different order type.
            var order = (EvvilixOrderDataClass)evvilixEvent.EvvilixOrder;
            var products = new List<ClerkSalesOrderProducts>();

            foreach (EvvilixOrderLineDataClass product in order.EvvilixOrderLine)
            {
                products.Add(new ClerkSalesOrderProducts()
                {
                    id = product.bdGetString(OrderLineArtnoField),
                    quantity = product.bdGetInt(OrderLinePcsField),
                    price = product.bdGetDouble(OrderLinePriceField)
                });
            }

            // Falls back to the web user number when the order has no customer number. For
            // example, customer 0 with web user 123 gives data-sale='123'.
            var customerNo = order.bdGetInt(OrderRefCustNoField);

            if (customerNo == 0)
                customerNo = order.bdGetInt(OrderRefWebUserNoField);

            // The email is encoded because it sits inside a single-quoted HTML attribute.
            var email = HttpUtility.HtmlAttributeEncode(order.bdGetString(OrderEmailField));

            var code =
                $@"<span
    class='clerk'
    data-api='log/sale'
    data-sale='{customerNo}'
    data-email='{email}'
    data-products='{Newtonsoft.Json.JsonConvert.SerializeObject(products)}'>
</span>";

            this.pageBuilder.AppendFootContent(code);
        }
    }
}
