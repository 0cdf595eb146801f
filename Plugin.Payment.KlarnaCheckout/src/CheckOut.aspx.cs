/*
 * Builds the checkout page, which embeds a remote checkout widget, from the current shopping cart.
 * On load it applies a posted cart and recalculates it. It then redirects to the main page when a
 * cart value is zero, or else creates or updates a remote checkout order and stores its HTML
 * snippet in Snippet. The remote order id lives in session, so later loads update the same order;
 * a currency change discards it and a new order is created. UpdateOrCreateKlarnaOrder fills the
 * order from configuration, the cart lines (CreateCartItem), the logged-in customer and freight
 * options (CreateShippingOptions), and sends all amounts as integers in minor units (value × 100).
 * Errors are logged and turned into an HTML alert, which shows details only for local or admin
 * requests or when a session debug attribute is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Extensions;
using Evvilix.eShop.Web.Base.Plugins.Providers;
using Evvilix.eShop.Web.Config;
using Evvilix.eShop.Web.eShop.Pages;
using Klarna.Rest.Core.Communication;
using Evvilix.Sys.Lib.Convert;
using Newtonsoft.Json;
using Evvilix.Sys.Lib.Log;
using Evvilix.eShop.Web.eShop;

namespace Plugin.Payment.KlarnaCheckout
{
    public class CheckOut : BaseContentPage
    {
        protected EvvilixTemplate KlarnaHeaderTemplate;
        /// <summary>
        /// Set once per load in Page_Load to the remote order's HTML snippet, or to the error block
        /// built in UpdateOrCreateKlarnaOrder.
        /// </summary>
        public string Snippet { get; set; }

        /// <summary>
        /// Each read builds a new instance bound to Domain.MainClass, so every call below works on
        /// a fresh logic object and nothing is cached between calls.
        /// </summary>
        public static ShoppingCartLogic ShoppingCartLogic
        {
            get
            {
                var logic = new ShoppingCartLogic { MainClass = Domain.MainClass };
                return logic;
            }
        }

        /// <summary>
        /// Returns the markup of to over en as a percent; with en 80 and to 100 the tax is 20 and
        /// the result is (20 / 80) × 100 = 25. A zero on either side returns 0 instead of dividing
        /// by zero, and a to below en gives a negative percent.
        /// </summary>
        public static decimal GetVATPercent(decimal en, decimal to)
        {
            if (en == 0 || to == 0)
            {
                return 0;
            }

            var moms = to - en;
            var percent = (moms / en) * 100m;
            return percent;
        }

        /// <summary>
        /// Same percent as GetVATPercent but in doubles; ex 100 and inc 125 give 25. An ex above
        /// inc throws instead of returning a negative value, and zero on either side returns 0.
        /// </summary>
        public static double Vat(double ex, double inc)
        {
            if (ex == 0 || inc == 0)
            {
                return 0;
            }

            if (ex > inc)
            {
                throw new ArgumentOutOfRangeException("ex", "Price ex. vat cannot be higher than inc. vat.");
            }

            var moms = inc - ex;
            var percent = (moms / ex) * 100;
            return System.Math.Abs(percent);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // A POST carries cart changes from the form, so they are applied before the cart is
            // recalculated and read.
            if (Request.HttpMethod.Equals("POST", StringComparison.OrdinalIgnoreCase))
            {
                ShoppingCartLogic.PostCart(CartTypes.ShoppingCart);
            }

            MainClass.SetAttribute("page", "title", "Kasse");

            // Recalculating first makes the zero check below see current totals rather than stale
            // ones.
            ShoppingCartLogic.RecalculateCart(CartTypes.ShoppingCart);
            var cart = ShoppingCartLogic.GetCart(CartTypes.ShoppingCart);
            // When the cart's value at 1124 is zero, the stored remote order id is cleared so the
            // next visit starts a new order, and the user leaves the page before any remote call
            // is made.
            if (cart.bdGetInt(1124) == 0)
            {
                KlarnaCheckoutId = null;
                Response.Redirect(Domain.GetApplicationPath("main.aspx"));
                return;
            }

            Snippet = UpdateOrCreateKlarnaOrder();
        }

        /// <summary>
        /// Session-backed id of the remote order for this visitor; it is null until an order has
        /// been created, and the 'as string' cast also yields null for a non-string entry.
        /// </summary>
        public static string KlarnaCheckoutId
        {
            get => HttpContext.Current.Session["klarna_checkout_id"] as string;
            set => HttpContext.Current.Session["klarna_checkout_id"] = value;
        }

        /// <summary>
        /// Returns HTML to embed, either the remote order's snippet or an alert block; it never
        /// lets an exception escape. On success the session id is updated to the order that was
        /// created or updated.
        /// </summary>
        internal string UpdateOrCreateKlarnaOrder()
        {
            Klarna.Rest.Core.Model.CheckoutOrder order = null;

            ShoppingCartLogic.RecalculateCart(CartTypes.ShoppingCart);
            var cart = ShoppingCartLogic.GetCart(CartTypes.ShoppingCart);
            // Positions the cart on its first row so that header fields such as the currency can
            // be read from it.
            cart.bdFetchFirst();

            // A missing currency stays null here and is replaced by the configured currency after
            // the client is chosen.
            var currency = cart.bdGetString(Model.CRT_CUR_CurrencyNo)?.ToUpperInvariant();

            try
            {
                var main = Domain.MainClass;
                var library = main.Library;
                var request = Domain.Context.Request;
                var campaignNo = main.Library.WebUser.bdGetInt(CV.BUS_CEXCampaignNo);

                // The client, its configuration and eid are picked by campaign number and
                // currency; eid is then passed as the config parameter in the confirmation, push
                // and redirect URLs.
                var (klarna, config, eid) = KlarnaHelper.GetKlarnaClient(campaignNo.ToString(), currency);

                var country = config.GetProperty<string>("Country");
                var termsUrl = config.GetProperty<string>("TermsUrl") ?? "terms";

                if (string.IsNullOrWhiteSpace(currency))
                {
                    currency = config.GetProperty<string>("Currency");
                }

                if (!string.IsNullOrEmpty(KlarnaCheckoutId))
                {
                    // .Result blocks on the call and wraps any failure in an AggregateException,
                    // which the first catch below handles.
                    order = klarna.Checkout.GetOrder(KlarnaCheckoutId).Result;
                    // A stored order whose purchase currency differs from the cart currency
                    // (ignoring case) cannot be reused. The session id is cleared, which makes the
                    // code below create a new order, and only the two addresses are copied to it.
                    if (!string.Equals(currency, order?.PurchaseCurrency, StringComparison.InvariantCultureIgnoreCase))
                    {
                        KlarnaCheckoutId = null;
                        var billingCheckoutAddress = order.BillingCheckoutAddress;
                        var shippingCheckoutAddress = order.ShippingCheckoutAddress;
                        order = new Klarna.Rest.Core.Model.CheckoutOrder
                        {
                            BillingCheckoutAddress = billingCheckoutAddress,
                            ShippingCheckoutAddress = shippingCheckoutAddress
                        };
                    }
                }

                // Reached with no stored id, so a blank order is built and later sent with
                // CreateOrder.
                if (order == null)
                {
                    order = new Klarna.Rest.Core.Model.CheckoutOrder();
                }

                // The port is only added when it is not the scheme's default, for example ":8080",
                // so the URLs below point back at the same host and port.
                var optionalPort = request.Url.IsDefaultPort ? "" : $":{request.Url.Port}";

                var urlScheme = request.Url.Scheme;
                // With UseHttps configured, the scheme is forced to https even when the request
                // arrived over http.
                if (Domain.Configuration.GeneralConfiguration.UseHttps)
                {
                    urlScheme = "https";
                }

                // The doubled braces in the interpolated strings produce a literal
                // {checkout.order.id} placeholder in the confirmation and push URLs.
                order.MerchantUrls = new Klarna.Rest.Core.Model.CheckoutMerchantUrls()
                {
                    Terms = urlScheme + "://" + request.Url.Host + optionalPort + Domain.GetApplicationPath(termsUrl),
                    Checkout = urlScheme + "://" + request.Url.Host + optionalPort + Domain.GetApplicationPath("klarna/checkout"),
                    Confirmation = urlScheme + "://" + request.Url.Host + optionalPort + Domain.GetApplicationPath($"klarna/confirmation?klarna_order_id={{checkout.order.id}}&config={eid}"),
                    Push = urlScheme + "://" + request.Url.Host + optionalPort + Domain.GetApplicationPath($"klarna/push?klarna_order_id={{checkout.order.id}}&config={eid}"),
                };

                // Any exception while collecting terminal payment methods is ignored, and the
                // order is then built without external payment methods.
                try
                {
                    if (Domain.Site.CreditCardEnabled)
                    {
                        var tcPayMethods = Galbemex.Payment.Terminal.TerminalContext.Current.GetTerminalPaymentMethods(currency);
                        var extPaymentMethods = new List<Klarna.Rest.Core.Model.PaymentProvider>();

                        // Matches the first terminal method whose title contains the word in lower
                        // case; a null title counts as no match.
                        var vipps = tcPayMethods.FirstOrDefault(x => x.Title?.ToLower().Contains("vipps") ?? false);
                        if (vipps != null)
                        {
                            extPaymentMethods.Add(new Klarna.Rest.Core.Model.PaymentProvider()
                            {
                                Countries = new[] { "NO" },
                                Description = MainClass.GetLanguageText(vipps.Title),
                                Fee = 0,
                                Name = "Vipps",
                                RedirectUrl = $"{urlScheme}://{request.Url.Host}{optionalPort}" + Domain.GetApplicationPath($"klarna/push?klarna_order_id={{checkout.order.id}}&config={eid}") + $"&redirect={vipps.Id}",
                                ImageUrl = EvvilixScriptProvider.ImageTag("vipps.logo")
                            });
                        }

                        var swish = tcPayMethods.FirstOrDefault(x => x.Title?.ToLower().Contains("swish") ?? false);
                        if (swish != null)
                        {
                            extPaymentMethods.Add(new Klarna.Rest.Core.Model.PaymentProvider()
                            {
                                Countries = new[] { "SE" },
                                Description = MainClass.GetLanguageText(swish.Title),
                                Fee = 0,
                                Name = "Swish",
                                RedirectUrl = $"{urlScheme}://{request.Url.Host}{optionalPort}" + Domain.GetApplicationPath($"klarna/push?klarna_order_id={{checkout.order.id}}&config={eid}") + $"&redirect={swish.Id}",
                                ImageUrl = EvvilixScriptProvider.ImageTag("swish.logo")
                            });
                        }

                        // The property is assigned only when at least one method matched, so it is
                        // otherwise left as the order already had it.
                        if (extPaymentMethods.Count > 0)
                        {
                            order.ExternalPaymentMethods = extPaymentMethods;
                        }
                    }
                }
                catch (Exception) { }

                // The current culture is used in lower case and, when it is null, the site's
                // default culture.
                order.Locale = library.CurrentCulture?.ToLowerInvariant() ?? Domain.Site.DefaultCulture?.ToLowerInvariant();
                order.PurchaseCountry = country;
                order.PurchaseCurrency = currency;

                if (!string.IsNullOrEmpty(config.GetProperty<string>("ShippingCountries")))
                {
                    // Countries may be separated by spaces or commas. Empty entries between
                    // separators, as in "NO, SE", are dropped.
                    order.ShippingCountries = config.GetProperty<string>("ShippingCountries").Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                }

                // Every bool or string property of the options type is filled from the
                // configuration key with the same name. AdditionalCheckboxes and
                // AllowedCustomerTypes are parsed from strings, and properties of any other type
                // keep their defaults.
                var options = new Klarna.Rest.Core.Model.CheckoutOptions();
                foreach (var pi in typeof(Klarna.Rest.Core.Model.CheckoutOptions).GetProperties())
                {
                    if (pi.Name == "AdditionalCheckboxes")
                    {
                        if (!string.IsNullOrEmpty(config.GetProperty<string>(pi.Name)))
                        {
                            // Entries are separated by '#' and fields by ',' in the order id,
                            // text, checked, required. For example "a,Accept,true,false#b,News"
                            // gives two checkboxes, and the second keeps its default Checked and
                            // Required values. An entry with one field yields a checkbox with no
                            // id or text.
                            var additionalCheckboxes = config.GetProperty<string>(pi.Name).Split('#');
                            ICollection<Klarna.Rest.Core.Model.AdditionalCheckboxV2> lst = new List<Klarna.Rest.Core.Model.AdditionalCheckboxV2>();
                            foreach (var additionalCheckbox in additionalCheckboxes)
                            {
                                var parts = additionalCheckbox.Split(',');
                                var checkbox = new Klarna.Rest.Core.Model.AdditionalCheckboxV2();
                                if (parts.Length > 1)
                                {
                                    checkbox.Id = parts[0];
                                    checkbox.Text = parts[1];
                                }

                                if (parts.Length > 2)
                                {
                                    checkbox.Checked = parts[2].Convert(false);
                                }

                                if (parts.Length > 3)
                                {
                                    checkbox.Required = parts[3].Convert(false);
                                }

                                lst.Add(checkbox);
                            }

                            options.AdditionalCheckboxes = lst;
                        }
                    }
                    else if (pi.Name == "AllowedCustomerTypes")
                    {
                        if (!string.IsNullOrEmpty(config.GetProperty<string>(pi.Name)))
                        {
                            // Split on commas only, without trimming, so a value such as "person,
                            // organization" keeps the leading space on its second entry.
                            ICollection<string> lst = config.GetProperty<string>(pi.Name).Split(',');
                            pi.SetValue(options, lst);
                        }
                    }
                    else if (pi.PropertyType == typeof(bool))
                    {
                        pi.SetValue(options, config.GetProperty<bool>(pi.Name));
                    }
                    else if (pi.PropertyType == typeof(string))
                    {
                        pi.SetValue(options, config.GetProperty<string>(pi.Name));
                    }
                }
                order.CheckoutOptions = options;
                // The list is rebuilt from scratch, so lines from a fetched order are replaced by
                // one line per current cart row.
                order.OrderLines = new List<Klarna.Rest.Core.Model.OrderLine>();

                foreach (ShoppingCartDataClass line in cart)
                {
                    order.OrderLines.Add(CreateCartItem(line));
                }

                // Guests get no prefilled customer or address; for logged-in users the customer
                // record supplies both addresses.
                if (!Domain.MainClass.Library.IsGuest)
                {
                    var customer = Domain.MainClass.Library.Customer;
                    if (customer != null)
                    {
                        var address = new Klarna.Rest.Core.Model.CheckoutAddressInfo()
                        {
                            Email = customer.bdGetString(Model.ARA_EMailAdrLoud),
                            StreetAddress = customer.bdGetString(Model.ARA_StrAddress),
                            StreetAddress2 = customer.bdGetString(Model.ARA_POBox),
                            PostalCode = customer.bdGetString(Model.ARA_CityCode),
                            City = customer.bdGetString(Model.ARA_CityName),
                            Phone = customer.bdGetString(Model.ARA_TelephoneLoud),
                        };

                        // The organisation number comes from the customer record and, when that is
                        // empty, from the web user. When it is found, the checkout customer is
                        // typed as an organisation and the company name is added to the address.
                        var orgNo = customer.bdGetString(Model.ARA_NEXUS_SE);
                        if (string.IsNullOrEmpty(orgNo))
                        {
                            orgNo = Domain.MainClass.Library.WebUser.bdGetString(Model.BUS_NEXUS_SE);
                        }

                        if (!string.IsNullOrEmpty(orgNo))
                        {
                            order.CheckoutCustomer = new Klarna.Rest.Core.Model.CheckoutCustomer()
                            {
                                OrganizationRegistrationId = orgNo,
                                Type = "organization"
                            };

                            address.OrganizationName = customer.bdGetString(Model.ARA_Company);
                        }

                        // One address object is assigned as both billing and shipping address, so
                        // a later change to either one changes both.
                        order.BillingCheckoutAddress = order.ShippingCheckoutAddress = address;
                    }
                }

                // The merchant data is a JSON object with Label and CustomerNo. CustomerNo is the
                // web user's number when logged in or when UseGuestCustomer is true; otherwise it
                // is the configured ErpCustomerNo, which defaults to "0".
                order.MerchantData = JsonConvert.SerializeObject(new Dictionary<string, object> { { "Label", cart.bdGetString(CV.CRT_AgreementText) }, { "CustomerNo", !library.IsGuest || config.GetProperty<bool>("UseGuestCustomer", false) ? library.WebUser.bdGetString(Model.USR_ARA_ArticleNo) : config.GetProperty<string>("ErpCustomerNo", "0") } });

                // Shipping options are only assigned when at least one freight produced an option.
                var shippingOptions = CreateShippingOptions((ShoppingCartDataClass)cart);
                if (shippingOptions.Count > 0)
                {
                    order.ShippingOptions = shippingOptions;
                }

                // The order totals are the sums of the line totals, so shipping option prices are
                // not part of them.
                order.OrderAmount = order.OrderLines.Sum(x => x.TotalAmount);
                order.OrderTaxAmount = order.OrderLines.Sum(x => x.TotalTaxAmount);

                if (string.IsNullOrEmpty(KlarnaCheckoutId))
                {
                    // No stored id means no reusable order, either none existed or the currency
                    // changed, so a new remote order is created.
                    order = klarna.Checkout.CreateOrder(order).Result;
                }
                else
                {
                    // When shipping is limited to listed countries, an address outside the list
                    // clears the country on both addresses before the update. For example, with
                    // "NO SE" configured and a shipping country of DK, both countries become null.
                    if (order.ShippingCountries?.Count > 0 && order.BillingCheckoutAddress != null && order.ShippingCheckoutAddress != null)
                    {
                        if (!order.ShippingCountries.Contains(order.BillingCheckoutAddress?.Country) || !order.ShippingCountries.Contains(order.ShippingCheckoutAddress?.Country))
                        {
                            order.BillingCheckoutAddress.Country = null;
                            order.ShippingCheckoutAddress.Country = null;
                        }
                    }

                    order = klarna.Checkout.UpdateOrder(order).Result;
                }

                // Storing the returned id makes the next load fetch and update this order instead
                // of creating another.
                KlarnaCheckoutId = order.OrderId;

                return order.HtmlSnippet;
            }
            catch (AggregateException aex)
            {
                // The inner exception holds the real error, because the remote calls were awaited
                // through .Result; an "internal_message" entry in its Data is appended to the
                // message.
                var message = aex.InnerException.Message;
                if (aex.InnerException.Data != null && aex.InnerException.Data.Contains("internal_message"))
                {
                    message += (string)aex.InnerException.Data["internal_message"];
                }
                Logging.Log(LogContent.Exception | LogContent.LogFile, "Klarna CheckOut Error: " + message, JsonConvert.SerializeObject(order, Formatting.Indented));

                // Every visitor sees the generic alert. Exception details, error internals and the
                // order JSON are added only for local or admin requests, or when the session
                // attribute klarna_debug is non-empty.
                return "<div class='alert alert-danger text-center'><i class='fa fal fa-4x fa-exclamation-triangle'></i><p class='lead'>Vi har for øyeblikket problemer med Klarna CheckOut. Prøv igjen om litt.</p>" +
                    (Request.IsLocalOrAdmin() || !string.IsNullOrEmpty(Domain.MainClass.GetAttribute<string>("session", "klarna_debug")) ? $"<p>{aex.InnerException.GetType().Name}</p><p>{message} (currency: {currency})</p>" +
                    $"<p>{TryGetErrorInternals(aex.InnerException)}</p>" +
                    $"<pre class='text-left'>{aex.InnerException}</pre>" +
                    $"<pre class='text-left'>{JsonConvert.SerializeObject(order, Formatting.Indented)}</pre><pre class='text-left'>{JsonConvert.SerializeObject(aex.InnerException.Data, Formatting.Indented)}</pre>" : "") +
                    "</div>";
            }
            catch (Exception ex)
            {
                var message = ex.Message;
                Logging.Log(LogContent.Exception | LogContent.LogFile, "Klarna CheckOut Error: " + message, JsonConvert.SerializeObject(order, Formatting.Indented));

                return "<div class='alert alert-danger text-center'><i class='fa fal fa-4x fa-exclamation-triangle'></i><p class='lead'>Vi har for øyeblikket problemer med Klarna CheckOut. Prøv igjen om litt.</p>" +
                    (Request.IsLocalOrAdmin() || !string.IsNullOrEmpty(Domain.MainClass.GetAttribute<string>("session", "klarna_debug")) ? $"<p>{ex.GetType().Name}</p><p>{message} (currency: {currency})</p>" +
                        $"<pre class='text-left'>{ex}</pre>" +
                        $"<pre class='text-left'>{ex.StackTrace}</pre><pre class='text-left'>{JsonConvert.SerializeObject(order, Formatting.Indented)}</pre>" : "") +
                        "</div>";
            }
        }

        /// <summary>
        /// Returns the API error messages joined by commas for an ApiException, and null for any
        /// other exception. It also returns null when reading or joining the messages throws, for
        /// example when the message list is null.
        /// </summary>
        private static string TryGetErrorInternals(Exception ex)
        {
            try
            {
                if (ex is ApiException aEx)
                {
                    return string.Join(", ", aEx.ErrorMessage?.ErrorMessages);
                }
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Builds one shipping option per freight that matches the cart weight and the user's
        /// groups, and marks the first as preselected. Prices are sent including tax, in minor
        /// units. Any error is logged, and whatever options were built before it are returned.
        /// </summary>
        private List<Klarna.Rest.Core.Model.ShippingOption> CreateShippingOptions(ShoppingCartDataClass cart)
        {
            var options = new List<Klarna.Rest.Core.Model.ShippingOption>();

            try
            {
                if (Domain.Configuration.Freights == null)
                {
                    return options;
                }

                cart.bdFetchFirst();
                var currency = cart.bdGetString(Model.CRT_CUR_CurrencyNo).ToUpperInvariant();
                var campaignNo = Domain.MainClass.Library.WebUser.bdGetInt(CV.BUS_CEXCampaignNo).ToString();
                var (_, config, _) = KlarnaHelper.GetKlarnaClient(campaignNo, currency);

                // With UseTotalPriceAsWeight set, the cart's value at 1124 is used for freight
                // matching in place of its net weight.
                var totalWeight = config.GetProperty<bool>("UseTotalPriceAsWeight", false) ? cart.bdGetDouble(1124) : cart.bdGetDouble(Model.CRT_NetWeight);

                var freights = Domain.Configuration?.Freights?.GetFreights(totalWeight, Domain.MainClass?.Library?.eShopSession?.User?.UserGroups);
                if (freights == null)
                {
                    return options;
                }

                bool first = true;

                foreach (Freight freight in freights)
                {
                    if (freight == null)
                    {
                        continue;
                    }

                    // The tax percent comes from the freight's own prices: 100 excluding and 125
                    // including tax give (25 / 100) × 100 = 25. It is 0 unless both the tax and
                    // the net price are positive.
                    var customerPrice = freight.PriceExVat.Convert<decimal>();
                    var genericCustomerPrice = freight.PriceIncVat.Convert<decimal>();
                    var actualVatSum = genericCustomerPrice - customerPrice;
                    var actualVatPercent = (actualVatSum > 0 && customerPrice > 0 ? (actualVatSum / customerPrice) * 100m : 0);

                    // A freight with a product number takes its prices from the agreed price
                    // instead. If that lookup throws, the freight's own prices are kept.
                    if (!string.IsNullOrEmpty(freight.ProductNo))
                    {
                        try
                        {
                            var agreed = ErpServerCommon.GetAgreedPrice(freight.ProductNo, 1m, false);
                            if (agreed != null)
                            {
                                customerPrice = agreed.CustomerPrice;
                                genericCustomerPrice = agreed.CustomerGrossPrice;

                                if (agreed.CustomerPrice > 0 && agreed.CustomerGrossPrice > 0)
                                {
                                    actualVatPercent = agreed.VatPercent;
                                }
                                else
                                {
                                    actualVatPercent = 0;
                                }
                            }
                        }
                        catch (Exception) { }
                    }

                    // The tax is cast to minor units with truncation, so 125 − 100 = 25 becomes
                    // 2500.
                    var taxAmount = (int)((genericCustomerPrice - customerPrice) * 100);

                    // When the freight's method name does not parse, sm keeps the enum's default
                    // value.
                    Enum.TryParse<Klarna.Rest.Core.Model.Enum.ShippingMethod>(freight.ShippingMethod, out Klarna.Rest.Core.Model.Enum.ShippingMethod sm);

                    // Id falls back to the freight name when there is no product number. TaxRate
                    // is the percent × 100, so 25 % becomes 2500, and it is 0 whenever the tax
                    // amount is 0.
                    options.Add(new Klarna.Rest.Core.Model.ShippingOption
                    {
                        Id = freight.ProductNo ?? freight.Name,
                        Name = freight.Title?.Localized() ?? freight.Name,
                        Price = (int)(genericCustomerPrice * 100),
                        TaxAmount = taxAmount,
                        TaxRate = taxAmount > 0 ? (int)(actualVatPercent * 100) : 0,
                        Preselected = first,
                        ShippingMethod = sm
                    });

                    // Only the first freight that is not null gets Preselected set to true.
                    first = false;
                }
            }
            catch (Exception ex)
            {
                Logging.Log(LogContent.Exception | LogContent.LogFile, "CreateShippingOptions " + ex.Message, ex);
            }

            return options;
        }

        /// <summary>
        /// Converts one cart row into an order line. The unit price is the agreed gross price,
        /// scaled by the unit amount when supported and truncated by the currency. Tax is derived
        /// from the rounded percent, and all amounts are in minor units.
        /// </summary>
        private Klarna.Rest.Core.Model.OrderLine CreateCartItem(ShoppingCartDataClass line)
        {
            var salesUnit = line.bdGetString(Model.CRD_ME_SalesUnitCode);
            var currencyNo = line.bdGetString(Model.CRT_CUR_CurrencyNo);

            var campaignNo = Domain.MainClass.Library.WebUser.bdGetInt(CV.BUS_CEXCampaignNo).ToString();
            var (_, config, _) = KlarnaHelper.GetKlarnaClient(campaignNo, currencyNo);

            var mainArticleField = config.GetProperty<string>("MainArticleField");
            var brandField = config.GetProperty<string>("BrandField");
            // With no GtinField configured, the column name depends on the ERP client type.
            var gtinField = config.GetProperty<string>("GtinField") ?? (Domain.Configuration.GeneralConfiguration.ClientType == ErpClientType.Winner ? "EANItmNo" : "EANNo");

            if (string.IsNullOrWhiteSpace(salesUnit))
            {
                salesUnit = "stk"; // Default value
            }

            var quantity = line.bdGetDecimal(Model.CRD_Quantity);

            // The agreed price is looked up for this row's quantity, so quantity-based pricing
            // applies to the unit price.
            var agreedPrice = ErpServerCommon.GetAgreedPrice(line.bdGetString(Model.CRD_ArticleNoAD), quantity, false);

            // The image number comes from the configured main article column when that holds a
            // non-blank string, and from the line's article number otherwise.
            var imageNo = !string.IsNullOrWhiteSpace(line[mainArticleField] as string) ? (string)line[mainArticleField] : line.bdGetString(Model.CRD_ArticleNoAD);

            var productUrl = line.bdGetString(Model.CRD_ArticleAlias);

            var customerPrice = agreedPrice.CustomerGrossPrice; // Sales price (gross)
            // With unit amounts supported, the gross price is multiplied by the line's unit amount
            // before currency truncation.
            if (Domain.Configuration.GeneralConfiguration.SupportUnitAmount)
            {
                customerPrice *= line.bdGetDecimal(Model.CRD_UnitAmount);
            }

            if (!string.IsNullOrEmpty(currencyNo))
            {
                var currency = Main.ErpServer.GetCurrencyInfo(currencyNo);
                if (currency != null)
                {
                    customerPrice = currency.TruncateAmount(customerPrice);
                }
            }

            // The tax percent is rounded to a whole number, for example 24.6 becomes 25, before
            // being used below.
            var actualVatPercent = (int)Math.Round((GetVATPercent(agreedPrice.CustomerPrice, agreedPrice.CustomerGrossPrice) * 100 / 100).Convert<decimal>(), MidpointRounding.AwayFromZero);
            // The net price is computed back from the rounded percent: 125 at 25 % gives 125 /
            // 1.25 = 100.
            var customerPriceExVat = customerPrice / (((decimal)(actualVatPercent + 100) / 100));
            // Totals are cast to minor units with truncation. At a price of 125 and quantity 2,
            // this gives 25000 including tax and 20000 excluding tax, so totalVat is 5000.
            var saleVatSumTotal = (int)((decimal)customerPrice * quantity * 100);
            var ptiPriceExVatTotal = (int)((decimal)customerPriceExVat * quantity * 100);

            var totalVat = saleVatSumTotal - ptiPriceExVatTotal;

            var ol = new Klarna.Rest.Core.Model.OrderLine
            {
                Name = line.bdGetString(1116),
                Quantity = (int)quantity,
                Reference = line.bdGetString(Model.CRD_ArticleNoAD),
                UnitPrice = (int)(customerPrice * 100),
                TaxRate = (int)((decimal)actualVatPercent * 100),
                QuantityUnit = salesUnit,
                Type = Klarna.Rest.Core.Model.Enum.OrderLineType.PhysicalItem,
                TotalAmount = saleVatSumTotal,
                TotalTaxAmount = totalVat,
                TotalDiscountAmount = 0,
                ImageUrl = Request.Url.Scheme + "://" + Request.Url.Host + Domain.GetApplicationPath("/ErpImages/fff/500/" + imageNo),
                ProductUrl = Request.Url.Scheme + "://" + Request.Url.Host + Domain.Resolve<IUrlProvider>().GetUri(productUrl, imageNo, 0, "product"),
                ProductIdentifiers = new Klarna.Rest.Core.Model.ProductIdentifiers
                {
                    GlobalTradeItemNumber = line[gtinField] as string,
                    Brand = brandField != null ? line[brandField] as string : null,
                },
                MerchantData = JsonConvert.SerializeObject(new { Path = line.bdGetString(Model.CRD_GroupPathStr), ProductName = line.bdGetString(1115) }),
            };

            return ol;
        }
    }
}
