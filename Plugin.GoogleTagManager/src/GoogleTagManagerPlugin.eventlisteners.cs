/*
 * Writes Google Tag Manager markup into page heads from the module settings written at install
 * time. Before a page renders, it prepends a dataLayer array that holds the page title. It then
 * appends the loader script unless the module is set to data layer only. When an order is placed,
 * it fills the nested classes below from the order and its lines. It then appends a script that
 * pushes them to dataLayer as JSON.
 */
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.eShop.Web.Base.Plugins.Events;
using Evvilix.eShop.Web.Base.Services;
using Evvilix.eShop.Web.Config;

namespace Plugin.GoogleTagManager
{
    public class GoogleTagManagerInserter : IEventListener<PagePreRenderEvent>, IEventListener<PlaceOrderEvent>
    {
        private readonly IPageBuilderService pageBuilder;
        private readonly eShopConfiguration eShopConfiguration;
        public GoogleTagManagerInserter(IPageBuilderService pageBuilder, eShopConfiguration eShopConfiguration)
        {
            this.pageBuilder = pageBuilder;
            this.eShopConfiguration = eShopConfiguration;
        }

        public int Priority { get; } = -1;

        public void Handle(PagePreRenderEvent evvilixEvent)
        {
            // A missing module entry, one that is not a Module, or an empty ID all lead to the
            // early return, so nothing is injected.
            var gaId = (eShopConfiguration.Modules[GoogleTagManagerPlugin.ModuleName] as Module)?.GetProperty<string>(GoogleTagManagerPlugin.PropertyName);

            if (string.IsNullOrEmpty(gaId))
            {
                return;
            }

            var cookieConsent = (eShopConfiguration.Modules[GoogleTagManagerPlugin.ModuleName] as Module)?.GetProperty<bool>(GoogleTagManagerPlugin.CookieConsent) ?? false;

            var dataLayerOnly = (eShopConfiguration.Modules[GoogleTagManagerPlugin.ModuleName] as Module)?.GetProperty<bool>(GoogleTagManagerPlugin.DataLayerOnly) ?? false;

            // With consent on, the loader gets type text/plain, so the browser does not run it as
            // it stands.
            var gtmTagFormat = !cookieConsent ? "<script>" : "<script type='text/plain' cookie-consent='tracking'>";

            var gtmScript = gtmTagFormat + @"(function(w,d,s,l,i){w[l]=w[l]||[];w[l].push({'gtm.start':new Date().getTime(),event:'gtm.js'});var f=d.getElementsByTagName(s)[0],j=d.createElement(s),dl=l!='dataLayer'?'&l='+l:'';j.async=true;j.src='https://www.googletagmanager.com/gtm.js?id='+i+dl;f.parentNode.insertBefore(j,f);})(window,document,'script','dataLayer','" + gaId + @"');</script>";

            // Prepending puts this array before the appended loader, whose w[l]=w[l]||[] keeps it
            // rather than replacing it. EscapeHtml writes characters such as < and > in the title
            // as escapes, so the title cannot close the script element.
            pageBuilder.PrependHeadContent("<script>dataLayer = [" + Newtonsoft.Json.JsonConvert.SerializeObject(new 
            {
                TitleTag = pageBuilder.RenderTitle()

            }, new Newtonsoft.Json.JsonSerializerSettings
            {
                StringEscapeHandling = Newtonsoft.Json.StringEscapeHandling.EscapeHtml
            }) + "];</script>");

            // In data layer only mode the page gets just the array above and no loader.
            if (!dataLayerOnly) { 
                pageBuilder.AppendHeadContent(gtmScript); 
            }
        }

        public void Handle(PlaceOrderEvent evvilixEvent)
        {

            // The property initializers create every nested object and the product list, so the
            // chained reads below do not hit null.
            var dataLayer = new dataLayerObject();

            var acField = dataLayer.ecommerce.purchase.actionField;

            acField.id = evvilixEvent.EvvilixOrder.bdGetString(2300);
            acField.revenue = evvilixEvent.EvvilixOrder.bdGetString(2372);
            // Tax is the first order value minus the second, with two decimals: 125.5 and 100 give
            // "25.50".
            acField.tax = (evvilixEvent.EvvilixOrder.bdGetDouble(2372) - evvilixEvent.EvvilixOrder.bdGetDouble(2373)).ToString("f2");

            var products = dataLayer.ecommerce.purchase.products;

            // The cast throws if the order is not an EvvilixOrderDataClass.
            foreach (EvvilixOrderLineDataClass item in ((EvvilixOrderDataClass)evvilixEvent.EvvilixOrder).EvvilixOrderLine)
            {
                products.Add(new Product
                {
                    name = item.bdGetString(2502),
                    id = item.bdGetString(2523),
                    price = item.bdGetString(2509),
                    quantity = item.bdGetInt(2519)
                });
            }

            // Ignoring nulls leaves out the fields this method never sets, such as affiliation,
            // shipping, brand and coupon. The int quantity is always written.
            pageBuilder.AppendHeadContent("<script>dataLayer.push(" + Newtonsoft.Json.JsonConvert.SerializeObject(dataLayer, new Newtonsoft.Json.JsonSerializerSettings
            {
                NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
                StringEscapeHandling = Newtonsoft.Json.StringEscapeHandling.EscapeHtml
            }) + ");</script>");

        }
    }

    /// <summary>
    /// These classes only shape the pushed JSON. Their lower-case property names become the JSON
    /// keys as written.
    /// </summary>
    public class dataLayerObject
    {
        public Ecommerce ecommerce { get; set;} = new Ecommerce();
    }

    public class Ecommerce
    {
        public Purchase purchase { get; set; } = new Purchase();
    }

    public class Purchase
    {
        public Actionfield actionField { get; set; } = new Actionfield();
        public System.Collections.Generic.List<Product> products { get; set; } = new System.Collections.Generic.List<Product>();
    }

    public class Actionfield
    {
        public string id { get; set; }
        public string affiliation { get; set; }
        public string revenue { get; set; }
        public string tax { get; set; }
        public string shipping { get; set; }
        public string coupon { get; set; }
    }

    public class Product
    {
        public string name { get; set; }
        public string id { get; set; }
        public string price { get; set; }
        public string brand { get; set; }
        public string category { get; set; }
        public string variant { get; set; }
        public int quantity { get; set; }
        public string coupon { get; set; }
    }
}
