/*
 * Turns a placed order into a Trustpilot review invitation and writes it into the page. It takes
 * the recipient and reference from the order's invoice fields and adds one product per order line
 * whose article number is found in the article table. It then serializes the invitation to JSON
 * inside a footer script that calls tp('createInvitation') once the DOM has loaded. The tp
 * function it calls is the one defined by the head script that the page-load listener adds.
 */
using System.Web;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.eShop.Web.Base.Plugins.Events;
using Evvilix.eShop.Web.Base.Plugins.Providers;
using Evvilix.eShop.Web.Base.Services;
using Evvilix.eShop.Web.Config;

namespace Plugin.Trustpilot
{
    public class TrustpilotOrderListener : IEventListener<PlaceOrderEvent>
    {
        public int Priority { get; } = 0;

        public IPageBuilderService PageBuilderService { get; }
        public TrustpilotOrderListener(IPageBuilderService pageBuilderService)
        {
            PageBuilderService = pageBuilderService;
        }

        public void Handle(PlaceOrderEvent evvilixEvent)
        {
            // Assumes the event carries an EvvilixOrderDataClass; any other type gives null and
            // the next line throws.
            var order = evvilixEvent.EvvilixOrder as EvvilixOrderDataClass;
            
            // Each line is cast to EvvilixOrderLineDataClass by the foreach, so a line of another
            // type throws InvalidCastException.
            var items = order.EvvilixOrderLine;

            var invitation = new TrustpilotInvitation
            {
                recipientEmail = order.bdGetString(EvvilixOrderFields.InvoiceEmail),
                recipientName = order.bdGetString(EvvilixOrderFields.InvoiceName),
                referenceId = "ORDER" + order.bdGetString(EvvilixOrderFields.EvvilixOrderNo) ,
                source = "InvitationScript",
            };


            // One article data class serves every line: each iteration resets its filter and
            // requeries, and it is disposed after the loop.
            using (BaseTableDataClass j = Domain.MainClass.CreateDataClass("article") as BaseTableDataClass)
            {
                foreach (EvvilixOrderLineDataClass item in items)
                {
                    j.bdSetFilterCondition(ArticleFields.ItemNo, item.bdGetString(EvvilixOrderLineFields.ArticleNumber));

                    // A line whose requery fails, or whose article number matches no article, is
                    // skipped silently, so the products list can end up shorter than the order or
                    // empty.
                    if (j.bdRequeryFilterCondition() == ErrorCodes.NO_ERROR)
                    {

                        if (j.bdFetchFirst() == ErrorCodes.NO_ERROR)
                        {

                            // Both URLs use https and the current request's host, so Handle must
                            // run inside an HTTP request for HttpContext.Current to be set. The
                            // image URL is the host, then /ErpImages/, then the article number.
                            // The product URL combines the line's name and number with the group
                            // number read from the fetched article row.
                            var product = new Product
                            {
                                name = item.bdGetString(EvvilixOrderLineFields.Name),
                                sku = item.bdGetString(EvvilixOrderLineFields.ArticleNumber),
                                imageUrl = "https://" + HttpContext.Current.Request.Url.Host + "/ErpImages/" +
                                           item.bdGetString(EvvilixOrderLineFields.ArticleNumber),
                                productUrl =
                                    "https://" + HttpContext.Current.Request.Url.Host +
                                    Domain.Resolve<IUrlProvider>()
                                        .GetUri(item.bdGetString(EvvilixOrderLineFields.Name),
                                            item.bdGetString(EvvilixOrderLineFields.ArticleNumber),
                                            j.bdGetInt(ArticleFields.GroupNumber), "product")
                            };

                            invitation.products.Add(product);
                        }
                    }
                }

            }


            PageBuilderService.AppendFootContent("\r\n<script>\r\ndocument.addEventListener('DOMContentLoaded', function() {\r\n    if(tp) tp('createInvitation', " +
                                                 Newtonsoft.Json.JsonConvert.SerializeObject(invitation,
                                                     new Newtonsoft.Json.JsonSerializerSettings
                                                     {
                                                         StringEscapeHandling = Newtonsoft.Json.StringEscapeHandling.EscapeHtml
                                                     }) + ");\r\n\t});\r\n</script>");
        }
    }
}
