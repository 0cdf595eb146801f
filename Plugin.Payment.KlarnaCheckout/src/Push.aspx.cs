/*
 * Handles a Klarna Checkout callback for the order named in the klarna_order_id query value, using
 * the client and module settings chosen by the config value. It finds or creates the web user from
 * the billing address and builds a fresh shop order with that user's addresses, ERP-specific
 * fields, order lines and freight, then saves it. What follows depends on the redirect value and
 * the Klarna status. The order can go to the terminal payment step or back to checkout. When
 * checkout is complete it is sent to the ERP server, acknowledged in Klarna and confirmed by
 * email. The session slots "zpiderorder" and "zpiderorderline" carry the built order between these
 * steps and the pages they hand over to.
 */
using Klarna.Rest.Core;
using Klarna.Rest.Core.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Runtime.Remoting.Messaging;
using System.Text;
using System.Web.Hosting;
using Galbemex.Payment.Terminal;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Extensions;
using Evvilix.eShop.Web.Config;
using Evvilix.eShop.Web.eShop.Pages;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Mail;
using Evvilix.Sys.Lib.Messaging;
using EvvilixOrderDataClass = Evvilix.eShop.Web.Config.EvvilixOrderDataClass;
using EvvilixOrderLineDataClass = Evvilix.eShop.Web.Config.EvvilixOrderLineDataClass;

namespace Plugin.Payment.KlarnaCheckout
{
    /// <summary>
    /// Page that takes the Klarna callback; it has no markup-driven logic of its own and does all
    /// its work in Page_Load.
    /// </summary>
    public class Push : BaseContentPage
    {
        /// <summary>
        /// The whole callback runs here in a fixed order: fetch the Klarna order, resolve the user,
        /// build and save the order, and then redirect, submit to the ERP server or stop. Errors
        /// before the inner try block reach only the outer catch, which sends the admin email with
        /// no order attached.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Set to true just before each Response.Redirect. Response.Redirect ends the request
            // by throwing, and both exception filters test this flag so that the throw is not
            // logged or mailed as a failed push.
            var terminalPaymentRedirect = false;

            try
            {
                // The third tuple element is discarded; only the API client and the module
                // settings for this config are used.
                var (klarnaClient, module, _) = KlarnaHelper.GetKlarnaClient(Request["config"]);
                // .Result blocks on the asynchronous SDK call; a failure surfaces here as an
                // exception and is handled by the outer catch.
                var klarnaOrder = klarnaClient.Checkout.GetOrder(Request.QueryString["klarna_order_id"]).Result;

                if (klarnaOrder == null)
                {
                    Logging.LogError(Severity.Error, "KLARNA: The order with id {0} is NULL", Request.QueryString["klarna_order_id"]);
                    return;
                }

                // An order Klarna still reports as "created" is not processed here; the callback
                // just logs a warning and returns.
                if (klarnaOrder.Status == "created")
                {
                    Logging.LogError(Severity.Warning, "KLARNA: Order with ID {0} has already status created.", klarnaOrder.OrderId);
                    return;
                }

                try
                {
                    // Sets the culture from the Klarna locale before any text or language lookups,
                    // so the language code read further down follows the buyer's locale.
                    Domain.MainClass.SetCulture(klarnaOrder.Locale);

                    var billingAddress = klarnaOrder.BillingCheckoutAddress;
                    var shippingAddress = klarnaOrder.ShippingCheckoutAddress;
                    var cart = klarnaOrder.OrderLines;

                    // Both addresses are required because the invoice, delivery and user records
                    // are filled from them; throwing sends control to the inner catch with the
                    // Klarna order available for the error email.
                    if (billingAddress == null) throw new ArgumentException("billingAddress is null");
                    if (shippingAddress == null) throw new ArgumentException("shippingAddress is null");

                    // Order-level merchant data is optional JSON. When it is empty, merchantData
                    // stays null, and the CustomerNo and Label lookups below yield null.
                    var merchantData = !string.IsNullOrEmpty(klarnaOrder.MerchantData) ? JsonConvert.DeserializeObject<JObject>(klarnaOrder.MerchantData) : null;
                    // The customer number from merchant data wins; otherwise the module's
                    // ErpCustomerNo setting is used. When both are missing, GetWebUser searches by
                    // email instead.
                    var customerNo = merchantData?.Value<string>("CustomerNo") ?? module.GetProperty<string>("ErpCustomerNo", null);

                    var webUser = GetWebUser(billingAddress, customerNo, module);
                    // GetWebUser returns null on any lookup or creation failure, so this stops the
                    // push with an error that goes to the inner catch.
                    if (webUser == null) throw new Exception("WebUser is null");

                    Logging.LogInfo("WebUser has id {0}", webUser.bdGetInt((int)WebUserFields.WebuserNo));

                    // Always starts a new, already saved order in ShoppingCart state, clearing any
                    // session order first, so a repeated push builds a new order rather than
                    // reusing a previous one.
                    var evvilixOrder = PrepareEvvilixOrderForState(EvvilixOrderState.ShoppingCart, webUser.bdGetInt((int)WebUserFields.WebuserNo));
                    if (evvilixOrder == null)
                    {
                        Logging.LogError(Severity.Error, "EvvilixOrder = null");
                        return;
                    }

                    evvilixOrder.bdSetValue((int)EvvilixOrderFields.WebUserNo, webUser.bdGetInt((int)WebUserFields.WebuserNo));
                    evvilixOrder.bdSetValue((int)EvvilixOrderFields.OrderState, (int)EvvilixOrderState.ShoppingCart);

                    var contactName = shippingAddress.GivenName + " " + shippingAddress.FamilyName;
                    // Label comes only from order-level merchant data and is null when that is
                    // absent.
                    evvilixOrder.bdSetValue((int)EvvilixOrderFields.Label, merchantData?.Value<string>("Label"));

                    // Business buyers get the organization as invoice name, with the registration
                    // id and the person as addressee. Private buyers get the shipping contact's
                    // name as invoice name.
                    if (!string.IsNullOrEmpty(billingAddress?.OrganizationName))
                    {
                        evvilixOrder.bdSetValue((int)EvvilixOrderFields.InvoiceName, billingAddress?.OrganizationName);
                        evvilixOrder.bdSetValue((int)EvvilixOrderFields.CorporateIDNo, klarnaOrder.CheckoutCustomer?.OrganizationRegistrationId);
                        evvilixOrder.bdSetValue((int)EvvilixOrderFields.InvoiceAddressee, contactName);
                    }
                    else
                    {
                        evvilixOrder.bdSetValue((int)EvvilixOrderFields.InvoiceName, contactName);
                    }

                    // A positive module-level ErpCustomerNo overrides the customer number stored
                    // on the web user. For example, a setting of 0 or none falls back to the
                    // user's CustomerNo.
                    if (module.GetProperty<int>("ErpCustomerNo", 0) > 0)
                    {
                        evvilixOrder.bdSetValue((int)EvvilixOrderFields.ErpCustomerNo, module.GetProperty<int>("ErpCustomerNo", 0));
                    }
                    else
                    {
                        evvilixOrder.bdSetValue((int)EvvilixOrderFields.ErpCustomerNo, webUser.bdGetInt((int)WebUserFields.CustomerNo));
                    }

                    evvilixOrder.bdSetValue((int)EvvilixOrderFields.Currency, klarnaOrder.PurchaseCurrency);

                    SetInvoiceAddressInfo(evvilixOrder, billingAddress, contactName);
                    SetDeliveryAddress(evvilixOrder, contactName, shippingAddress);

                    // Free1 is set to a fixed marker value on every order created by this
                    // callback.
                    evvilixOrder.bdSetValue((int)EvvilixOrderFields.Free1, "KLARNACHECKOUT");

                    // ERP-specific fields are posted by name through bdPostValue, so each client
                    // type gets its own set; other client types get none of these.
                    if (Domain.Configuration.GeneralConfiguration.ClientType == ErpClientType.Dynsaft4)
                    {
                        // Writes the Klarna order id into the field named by the OrderIdField
                        // setting, which is Inf6 when the setting is absent.
                        evvilixOrder.bdPostValue(module.GetProperty<string>("OrderIdField", "Inf6"), klarnaOrder.OrderId, string.Empty);
                        evvilixOrder.bdSetValue((int)EvvilixOrderFields.CreditCardTransactionId, klarnaOrder.OrderId);

                        // The order type is posted only when the module's OrdTp differs from the
                        // configured default order type.
                        if (module.GetProperty<int>("OrdTp", 0) != Domain.Configuration.BusinessIntegration.OrderType)
                        {
                            evvilixOrder.bdPostValue("OrdTp", module.GetProperty<int>("OrdTp", 0).ToString(), string.Empty);
                        }

                        // The ?? falls back to the contact name only when OrganizationName is
                        // null; an empty organization name is posted as an empty string.
                        evvilixOrder.bdPostValue("Nm", klarnaOrder.BillingCheckoutAddress?.OrganizationName ?? contactName, string.Empty);
                    }
                    else if (Domain.Configuration.GeneralConfiguration.ClientType == ErpClientType.Crm4)
                    {
                        evvilixOrder.bdSetValue((int)EvvilixOrderFields.CreditCardTransactionId, klarnaOrder.OrderId);
                        evvilixOrder.bdPostValue("NoAutoAdditionsAndDiscountsYesNo", "1", string.Empty);
                        evvilixOrder.bdPostValue("CustomerName", klarnaOrder.BillingCheckoutAddress?.OrganizationName ?? contactName, string.Empty);
                    }

                    // The card company customer number is posted only when the module has one
                    // configured.
                    if (!string.IsNullOrEmpty(module.GetProperty<string>("CardCompanyCustomerNo", null)))
                    {
                        evvilixOrder.bdPostValue("CardCompanyCustomerNo", module.GetProperty<string>("CardCompanyCustomerNo", null), string.Empty);
                    }
                    evvilixOrder.bdPostValue("PaymentTypeNo", "42", string.Empty);
                    evvilixOrder.bdPostValue("EinvoiceYesNo", "0", string.Empty);
                    evvilixOrder.bdPostValue("SummaryInvoiceYesNo", "0", string.Empty);
                    evvilixOrder.bdPostValue("FreightCostPer", "0", string.Empty);
                    evvilixOrder.bdPostValue("AcceptReplacementArticleYesNo", "0", string.Empty);
                    evvilixOrder.bdPostValue("NoAutoAdditionsAndDiscountsYesNo", "1", string.Empty);

                    // Uses the culture set from the Klarna locale; the site default culture is
                    // used only when the current culture is unavailable. A culture with no mapping
                    // gives a null language code.
                    var languageCode = Domain.LanguageMappings.FindByLanguageIsoCode(Domain.MainClass?.Library?.CurrentCulture ?? Domain.Site?.DefaultCulture)?.LanguageCode;
                    evvilixOrder.bdSetValue((int)EvvilixOrderFields.LanguageCode, languageCode);

                    // Collects the custom fields of the order-info page and of this module into
                    // one list, so both sets are applied below.
                    var page = Domain.Configuration.Modules["ORDERSTEP1_ORDERINFO"] as Module;
                    var fields = page.WebAttributes?.Cast<WebAttribute>().ToList() ?? new List<WebAttribute>();
                    fields.AddRange(module.WebAttributes.Cast<WebAttribute>());

                    if (fields != null)
                    {
                        // Only enabled fields of type "xml" are posted, case-insensitively. Each
                        // posts its default value under the last dot-separated part of its key;
                        // for example, a key "Order.Extra.Ref" posts under "Ref".
                        foreach (WebAttribute customField in fields.Where(x => x.Enabled && string.Equals(x.WebAttributeType, "xml", StringComparison.OrdinalIgnoreCase)))
                        {
                            var keys = customField.KeyAttribute.Split('.');
                            var xmlKey = keys[keys.Length - 1];

                            evvilixOrder.bdPostValue(xmlKey, customField.DefaultValue, string.Empty);
                        }
                    }

                    // Lines are added after the order header has been saved by
                    // PrepareEvvilixOrderForState, because each line is linked through the order's
                    // number. Totals are recalculated once all lines are in.
                    CreateOrderLines(evvilixOrder, cart, klarnaOrder.PurchaseCurrency);
                    evvilixOrder.RecalculateTotalsForOrder();

                    // On a redirect request, every shipping option Klarna offered is first removed
                    // as custom freight. Only the selected option is then added back, so at most
                    // one Klarna freight remains on the order.
                    if (IsRedirectRequest(out _))
                    {
                        foreach (var freight in klarnaOrder.ShippingOptions)
                        {
                            // klarna might keep temporary custom freight, so we safeguard by removing them again
                            evvilixOrder.RemoveCustomFreight(freight.Id);
                        }

                        if (!string.IsNullOrEmpty(klarnaOrder.SelectedShippingOption?.Id))
                        {
                            var freight = klarnaOrder.SelectedShippingOption;
                            // Klarna amounts are in minor units. For example, Price 12500 and
                            // TaxAmount 2500 give 100.00 excluding VAT and 125.00 including VAT.
                            var unitPriceEXVAT = Convert.ToDouble(freight.Price - freight.TaxAmount) / 100.0;
                            var unitPriceINVAT = Convert.ToDouble(freight.Price) / 100.0;

                            evvilixOrder.AddCustomFreight(freight.Id, unitPriceEXVAT, unitPriceINVAT, 1, freight.Name);

                            // The first configured freight whose product number matches the
                            // selected option id, ignoring case, sets the delivery method. With no
                            // match, the delivery method is left unchanged.
                            foreach (Freight item in Domain.Configuration.Freights)
                            {
                                if (string.Equals(item.ProductNo, freight.Id, StringComparison.OrdinalIgnoreCase))
                                {
                                    evvilixOrder.bdSetValue((int)EvvilixOrderFields.DeliveryMethod, item.DeliveryMethod);
                                    break;
                                }
                            }
                        }
                    }
                    else if (!string.IsNullOrEmpty(klarnaOrder.SelectedShippingOption?.Id))
                    {
                        var freight = klarnaOrder.SelectedShippingOption;

                        foreach (Freight item in Domain.Configuration.Freights)
                        {
                            if (string.Equals(item.ProductNo, freight.Id, StringComparison.OrdinalIgnoreCase))
                            {
                                evvilixOrder.bdSetValue((int)EvvilixOrderFields.DeliveryMethod, item.DeliveryMethod);
                                break;
                            }
                        }
                    }

                    // Saves the fully built order before any redirect or ERP submission, so the
                    // session handover and the ERP save both see the stored state.
                    evvilixOrder.bdSaveRecord();

                    // Called again to obtain the terminal configuration id. A redirect value that
                    // is not an integer counts as no redirect and falls through to the Klarna
                    // status checks.
                    if (IsRedirectRequest(out var terminalConfiguration))
                    {
                        terminalPaymentRedirect = true;

                        // paymentmethod was selected on the order page, check if it is a terminalmethod
                        var methods = TerminalContext.Current.GetTerminalPaymentMethods(klarnaOrder.PurchaseCurrency);
                        // The redirect value must match the id of a terminal payment method
                        // offered for the purchase currency; otherwise the buyer is sent back.
                        var paymentMethod = methods.FirstOrDefault(x => x.Id == terminalConfiguration);

                        if (paymentMethod != null)
                        {
                            // chabge paymentmethod
                            evvilixOrder.bdPostValue("PaymentTypeNo", "43", string.Empty);
                            evvilixOrder.bdSetValue((int)EvvilixOrderFields.PaymentMethod, paymentMethod.Id);
                            evvilixOrder.bdSaveRecord();

                            // Puts the built order and its lines into the same session slots that
                            // PrepareEvvilixOrderForState clears, before redirecting to order step
                            // 3 with terminal=req.
                            Domain.MainClass.SetDataClass("session", "zpiderorder", evvilixOrder);
                            Domain.MainClass.SetDataClass("session", "zpiderorderline", evvilixOrder.EvvilixOrderLine);

                            try
                            {
                                // Stores where the terminal flow returns to on cancel before
                                // redirecting.
                                Session["TerminalCancelUrl"] = Domain.GetApplicationPath("klarna/checkout");
                                Response.Redirect(Domain.GetApplicationPath("main.aspx?page=orderstep3&terminal=req"));

                            }
                            catch (Exception) { }
                        }
                        else
                        {
                            try
                            {
                                // With no matching terminal method, the buyer goes back to the
                                // referring page, or to the Klarna checkout page when there is no
                                // referrer.
                                Response.Redirect(Request.UrlReferrer?.AbsoluteUri ?? Domain.GetApplicationPath("klarna/checkout"));
                            }
                            catch (Exception) { }
                        }
                    }
                    else if (klarnaOrder.Status == "checkout_incomplete")
                    {
                        // Klarna has not finished the checkout yet, so the buyer is sent back to
                        // the checkout page.
                        terminalPaymentRedirect = true;
                        Response.Redirect(Domain.GetApplicationPath("klarna/checkout"));
                    }
                    else if (klarnaOrder.Status == "checkout_complete")
                    {
                        object evvilixOrderNo;
                        // Only a complete checkout is submitted to the ERP server; the out value
                        // carries the ERP order number.
                        var status = Main.ErpServer.SaveOrder(evvilixOrder, out evvilixOrderNo);

                        // On success the ERP number and the Sent state are saved locally before
                        // Klarna is told, so the local order already reflects the submission when
                        // Klarna is acknowledged.
                        if (status == ErrorCodes.OK)
                        {
                            // Regjustrer webordernummeret på ordren i Klarna slik at ordren kan slåes opp i Klarnas administrasjonsportal
                            evvilixOrder.bdSetValue((int)EvvilixOrderFields.ErpOrderNo, evvilixOrderNo);

                            evvilixOrder.bdSetValue((int)EvvilixOrderFields.OrderState, (int)EvvilixOrderState.Sent);
                            evvilixOrder.bdSaveRecord();

                            // Acknowledging and updating merchant references are blocking waits;
                            // an exception here reaches the inner catch after the ERP order
                            // already exists.
                            klarnaClient.OrderManagement.AcknowledgeOrder(klarnaOrder.OrderId).Wait();

                            // Reference 1 is the ERP order number, or the local order number when
                            // the ERP returned none; reference 2 is always the local order number.
                            klarnaClient.OrderManagement.UpdateMerchantReferences(klarnaOrder.OrderId, new OrderManagementMerchantReferences()
                            {
                                MerchantReference1 = evvilixOrderNo?.ToString() ?? evvilixOrder.bdGetString((int)EvvilixOrderFields.EvvilixOrderNo),
                                MerchantReference2 = evvilixOrder.bdGetString((int)EvvilixOrderFields.EvvilixOrderNo)
                            }).Wait();

                            // Mail failures are caught and logged inside SendEmailForOrder, so
                            // they do not undo or fail the completed order.
                            SendEmailForOrder(evvilixOrder, billingAddress, contactName);

                            Logging.LogInfo("KLARNA PUSH: Ordre {0} ble opprettet.", evvilixOrderNo);
                        }
                        else
                        {
                            // On a failed ERP save the order is not acknowledged in Klarna; the
                            // failure is logged and mailed to the admin with the Klarna order
                            // attached.
                            Logging.LogError(Severity.Error, "KLARNA PUSH: Creating order {0} failed with status {1}", Request.QueryString["klarna_order_id"], status);
                            SendErrorMessageEmail(status.ToString(), klarnaOrder);
                        }                      
                    }
                }
                catch (Exception ex) when (!terminalPaymentRedirect)
                {
                    Logging.Log(LogContent.Debug, "KLARNA PUSH FAILED: " + ex.Message, JsonConvert.SerializeObject(klarnaOrder, Formatting.Indented), Severity.Warning, new StackFrame(0));

                    // For administrators the exception is rethrown. The outer filter excludes
                    // administrators too, so the error reaches the page. Other users trigger the
                    // admin email instead.
                    if (Domain.MainClass.Library.eShopSession.User.IsMemberOfGroup("Administrators"))
                    {
                        throw;
                    }
                    else
                    {
                        SendErrorMessageEmail(ex.Message, klarnaOrder);
                    }
                }
            }
            catch (Exception ex) when (!Domain.MainClass.Library.eShopSession.User.IsMemberOfGroup("Administrators") && !terminalPaymentRedirect)
            {
                Logging.Log(LogContent.Debug, "KLARNA PUSH FAILED: " + ex.Message, ex, Severity.Warning, new StackFrame(0));
                SendErrorMessageEmail(ex.Message, null);
            }
        }

        /// <summary>
        /// Returns true only when the redirect request value is present and parses as an integer,
        /// with that integer as the terminal configuration id. For example, "7" gives true and 7,
        /// while "abc" gives false and 0.
        /// </summary>
        private bool IsRedirectRequest(out int terminalConfiguration)
        {
            terminalConfiguration = 0;

            return !string.IsNullOrEmpty(Request["redirect"]) && Int32.TryParse(Request["redirect"], out terminalConfiguration);
        }

        /// <summary>
        /// Writes the billing address both to the invoice fields and to the order's main address
        /// fields. The contact name is the organization when there is one, otherwise the person.
        /// </summary>
        private static void SetInvoiceAddressInfo(EvvilixOrderDataClass evvilixOrder, CheckoutAddressInfo billingAddress, string contactName)
        {
            evvilixOrder.bdSetValue((int)EvvilixOrderFields.InvoiceCountry, billingAddress.Country);
            evvilixOrder.bdSetValue((int)EvvilixOrderFields.InvoicePhone, billingAddress.Phone);

            // The email fields are written only when Klarna supplied a non-empty email; otherwise
            // they keep whatever value the record already has.
            if (!string.IsNullOrEmpty(billingAddress.Email))
            {
                evvilixOrder.bdSetValue((int)EvvilixOrderFields.Email, billingAddress.Email);
                evvilixOrder.bdSetValue((int)EvvilixOrderFields.InvoiceEmail, billingAddress.Email);
            }

            evvilixOrder.bdSetValue((int)EvvilixOrderFields.InvoiceAddress1, billingAddress.StreetAddress);
            evvilixOrder.bdSetValue((int)EvvilixOrderFields.InvoiceAddress2, billingAddress.StreetAddress2);
            evvilixOrder.bdSetValue((int)EvvilixOrderFields.InvoiceZipCode, billingAddress.PostalCode);
            evvilixOrder.bdSetValue((int)EvvilixOrderFields.InvoiceCity, billingAddress.City);

            if (!string.IsNullOrEmpty(billingAddress?.OrganizationName))
            {
                evvilixOrder.bdSetValue((int)EvvilixOrderFields.ContactName, billingAddress?.OrganizationName);
            }
            else
            {
                evvilixOrder.bdSetValue((int)EvvilixOrderFields.ContactName, contactName);
            }

            evvilixOrder.bdSetValue((int)EvvilixOrderFields.Address1, billingAddress.StreetAddress);
            evvilixOrder.bdSetValue((int)EvvilixOrderFields.Address2, billingAddress.StreetAddress2);
            evvilixOrder.bdSetValue((int)EvvilixOrderFields.ZipCode, billingAddress.PostalCode);
            evvilixOrder.bdSetValue((int)EvvilixOrderFields.City, billingAddress.City);
            evvilixOrder.bdSetValue((int)EvvilixOrderFields.Country, billingAddress.Country);
            evvilixOrder.bdSetValue((int)EvvilixOrderFields.Phone, billingAddress.Phone);
        }

        /// <summary>
        /// Fills the delivery fields from the shipping address, naming the organization when
        /// present and otherwise the contact person. Delivery email is set only when non-empty.
        /// </summary>
        private static void SetDeliveryAddress(EvvilixOrderDataClass evvilixOrder, string contactName, CheckoutAddressInfo shippingAddress)
        {
            if (!string.IsNullOrEmpty(shippingAddress.OrganizationName))
            {
                evvilixOrder.bdSetValue((int)EvvilixOrderFields.DeliveryName, shippingAddress.OrganizationName);
            }
            else
            {
                evvilixOrder.bdSetValue((int)EvvilixOrderFields.DeliveryName, contactName);
            }

            evvilixOrder.bdSetValue((int)EvvilixOrderFields.DeliveryAddress1, shippingAddress.StreetAddress);
            evvilixOrder.bdSetValue((int)EvvilixOrderFields.DeliveryAddress2, shippingAddress.StreetAddress2);
            evvilixOrder.bdSetValue((int)EvvilixOrderFields.DeliveryZipCode, shippingAddress.PostalCode);
            evvilixOrder.bdSetValue((int)EvvilixOrderFields.DeliveryCity, shippingAddress.City);
            evvilixOrder.bdSetValue((int)EvvilixOrderFields.DeliveryCountry, shippingAddress.Country);
            evvilixOrder.bdSetValue((int)EvvilixOrderFields.DeliveryPhone, shippingAddress.Phone);

            if (!string.IsNullOrEmpty(shippingAddress.Email))
            {
                evvilixOrder.bdSetValue((int)EvvilixOrderFields.DeliveryEmail, shippingAddress.Email);
            }
        }

        /// <summary>
        /// Adds one saved order line per Klarna cart line, linked by the order number. A line that
        /// fails to save is logged and the loop continues, so the caller gets no failure signal.
        /// </summary>
        private static void CreateOrderLines(EvvilixOrderDataClass evvilixOrder, ICollection<OrderLine> cart, string currency)
        {
            var orderLine = evvilixOrder.EvvilixOrderLine;

            Logging.LogInfo($"Adding lines to order {evvilixOrder.bdGetInt((int)EvvilixOrderFields.EvvilixOrderNo)}");

            foreach (var item in cart)
            {
                orderLine.bdInitNewRecord();
                orderLine.bdSetValue((int)EvvilixOrderLineFields.EvvilixOrderNo, evvilixOrder.bdGetInt((int)EvvilixOrderFields.EvvilixOrderNo));
                orderLine.bdSetValue((int)EvvilixOrderLineFields.ArticleNumber, item.Reference);
                orderLine.bdSetValue((int)EvvilixOrderLineFields.Name, item.Name);
                orderLine.bdSetValue((int)EvvilixOrderLineFields.Amount, item.Quantity);
                orderLine.bdSetValue((int)EvvilixOrderLineFields.Currency, currency);

                // TEMP PRICE FIX

                if (item.TaxRate > 0)
                {
                    // Klarna TaxRate is in hundredths of a percent and UnitPrice in minor units.
                    // For example, TaxRate 2500 gives (25 + 100) / 100 = 1.25, and UnitPrice 12500
                    // gives 125.00 / 1.25 = 100.00 stored as both prices.
                    var vatPercentAsDecimal = ((decimal)item.TaxRate / 100 + 100) / 100;
                    var unitPriceINVAT = (decimal)item.UnitPrice / 100 / (decimal)vatPercentAsDecimal;

                    orderLine.bdSetValue((int)EvvilixOrderLineFields.CustomerPrice, unitPriceINVAT);
                    orderLine.bdSetValue((int)EvvilixOrderLineFields.Price, unitPriceINVAT);
                }
                else
                {
                    // With no tax rate, the unit price is only converted from minor units. For
                    // example, 12500 becomes 125.00.
                    orderLine.bdSetValue((int)EvvilixOrderLineFields.CustomerPrice, (Convert.ToDecimal(item.UnitPrice) / 100));
                    orderLine.bdSetValue((int)EvvilixOrderLineFields.Price, (Convert.ToDecimal(item.UnitPrice) / 100));
                }
                
                // The gross prices always receive the unconverted Klarna unit price divided by
                // 100, whatever the tax rate.
                orderLine.bdSetValue((int)EvvilixOrderLineFields.CustomerGrossPrice, (Convert.ToDecimal(item.UnitPrice) / 100));
                orderLine.bdSetValue((int)EvvilixOrderLineFields.GrossPrice,(Convert.ToDecimal(item.UnitPrice) / 100));
                // END TEMP PRICE FIX

                orderLine.bdSetValue((int)EvvilixOrderLineFields.ProductHandlingID, 2);

                // The buyer note comes from the line's merchant data JSON. Any failure to read it,
                // including absent merchant data, is ignored and leaves the note unset.
                try
                {
                    var merchantData = JsonConvert.DeserializeObject<JObject>(item.MerchantData);
                    orderLine.bdSetValue((int)EvvilixOrderLineFields.BuyerNote, merchantData.Value<string>("BuyerNote"));
                }
                catch (Exception) { }

                if (Domain.Configuration.GeneralConfiguration.ClientType == ErpClientType.Crm4)
                {
                    // For the Crm4 client type, each line takes the order's warehouse number when
                    // the order has one.
                    if (!string.IsNullOrEmpty(evvilixOrder["WareHouseNo"]?.ToString()))
                    {
                        orderLine.bdPostValue("WareHouseNo", evvilixOrder["WareHouseNo"]?.ToString(), string.Empty);
                    }
                }

                var status = orderLine.bdSaveRecord();
                if (status != ErrorCodes.OK)
                {
                    Logging.LogError(Severity.Error, $"Unable to add line. Error {status}.");
                }
            }
        }

        /// <summary>
        /// Adds and removes a zero-priced custom freight to force a recalculation of the order
        /// totals. A fresh GUID key keeps the temporary entry apart from real freight ids.
        /// </summary>
        private static void UpdateTotalValuesOnOrder(EvvilixOrderDataClass evvilixOrder)
        {
            // NOTE! HACKS: recalculate totals of order to get refrshed freight on the order
            var key = Guid.NewGuid().ToString();
            evvilixOrder.AddCustomFreight(key, 0, 0, 1, "");
            evvilixOrder.RemoveCustomFreight(key);
        }

        /// <summary>
        /// Sends the order confirmation to the billing email through the shop's message client.
        /// Every exception is caught and logged as a warning, so the caller continues.
        /// </summary>
        private void SendEmailForOrder(EvvilixOrderDataClass evvilixOrder, CheckoutAddressInfo billingAddress, string              contactName)
        {
            try
            {
                // The order and its lines are placed in the session slots before the MAILORDERHTML
                // script is processed into the body below.
                Domain.MainClass.SetDataClass("session", "zpiderorder", evvilixOrder);
                Domain.MainClass.SetDataClass("session", "zpiderorderline", evvilixOrder.EvvilixOrderLine);

                var fromAddress = new MailAddress(Domain.Configuration.GeneralConfiguration.SenderEmail, Domain.Configuration.GeneralConfiguration.SenderName);
                var toAddress = new MailAddress(billingAddress.Email, contactName);

                var message = new MailMessage(fromAddress, toAddress)
                {
                    Subject = Domain.Configuration.GeneralConfiguration.OrderSubject
                };

                if (Domain.Configuration.GeneralConfiguration.OrderCopy && !string.IsNullOrEmpty(Domain.Configuration.GeneralConfiguration.OrderCopyEmail))
                {
                    string[] copyRecipients = Domain.Configuration.GeneralConfiguration.OrderCopyEmail.Split(new[] { ' ', ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string copy in copyRecipients)
                    {
                        message.Bcc.Add(copy);
                    }
                }

                message.Body = Domain.MainClass.ProcessScript("MAILORDERHTML");
                message.IsBodyHtml = true;
                message.BodyEncoding = Encoding.Default;

                try
                {
                    // Every file in the attachments folder is attached. A missing folder adds
                    // nothing, and an error while attaching is ignored so the mail still goes out.
                    var directory = HostingEnvironment.MapPath("~/OrderConfirmationAttachments");
                    if (Directory.Exists(directory))
                    {
                        string[] files = Directory.GetFiles(directory);

                        if (files.Length > 0)
                        {
                            Array.ForEach(files, delegate (string file)
                            {
                                message.Attachments.Add(new Attachment(file));
                            });
                        }
                    }
                }
                catch (Exception) { }

                // The message is wrapped in a serializable form and handed to the "Fusion.Mail"
                // service's SendMail action, not sent over SMTP here.
                var body = new MessageBody();
                body["Message"] = new SerializableMailMessage(message);

                Domain.eShopClient.SendMessage(body, "Fusion.Mail", "SendMail", null);
            }
            catch (Exception ex)
            {
                Logging.LogError(Severity.Warning, "KLARNA: Kunne ikke sende epost. {0}", ex.Message);
            }
        }

        /// <summary>
        /// Mails the admin the failure message together with the Klarna order id from the query
        /// string and the serialized order, or a placeholder when the order is null. A fixed
        /// support address is copied.
        /// </summary>
        private void SendErrorMessageEmail(string message, CheckoutOrder order)
        {
            var body = "Ordren med ID " + Request.QueryString["klarna_order_id"] + " kunne ikke importeres til ERP (" + message + "). Klarna vil prøve igjen snart, men du må fikse feilen. Kan " +
                " Se detaljer:"
                + Environment.NewLine + Environment.NewLine + (order != null ? JsonConvert.SerializeObject(order, Formatting.Indented) : "ORDRE ER [NULL]");

            var msg = new MailMessage(Domain.Configuration.GeneralConfiguration.SenderEmail, Domain.Configuration.GeneralConfiguration.AdminEmail)
            {
                Subject = "["+Domain.MainClass.GetText("TXT_EVVILIX_TITLE").Localized(false, Domain.Configuration.GeneralConfiguration.SenderName)  + "] Ordre fra Klarna ble ikke importert!",
                Body = body,
                IsBodyHtml = false,
            };

            msg.CC.Add("support@vendor.example");

            var args = new MessageBody();
            args["Message"] = new SerializableMailMessage(msg);

            Domain.eShopClient.SendMessage(args, "Fusion.Mail", "SendMail", null);
        }

        /// <summary>
        /// Looks up the user by the given customer number, or by login id equal to the billing
        /// email when there is none. Only a first match with a positive CustomerNo is returned;
        /// otherwise a new user is created. Any exception is logged and yields null.
        /// </summary>
        private WebUserDataClass GetWebUser(CheckoutAddressInfo billingAddress, string customerNo, Module module)
        {
            try
            {
                var email = billingAddress.Email;
                var givenName = billingAddress.GivenName;
                var familyName = billingAddress.FamilyName;

                var webUser = (WebUserDataClass)MainClass.CreateDataClass("webuser");

                if (!string.IsNullOrEmpty(customerNo))
                {
                    webUser.bdSetFilterCondition(WebUserFields.CustomerNo, customerNo);
                }
                else
                {
                    webUser.bdSetFilterCondition(WebUserFields.LoginID, email);
                }

                if (webUser.bdRequeryFilterCondition() == ErrorCodes.OK)
                {
                    if (webUser.bdFetchFirst() == ErrorCodes.OK)
                    {
                        if (webUser.bdGetInt((int)WebUserFields.CustomerNo) > 0)
                        {
                            Logging.LogInfo("Found " + webUser.bdGetString((int)WebUserFields.Name));
                            return webUser;
                        }
                    }
                }

                Logging.LogInfo("No user found for {0} <{1}>. Creating new.", givenName + " " + familyName, email);
                return CreateWebUser(billingAddress, module);
            }
            catch (Exception e)
            {
                Logging.LogError(Severity.Warning, "KLARNA: Could not get webuser. {0}.", e.Message);
            }

            return null;
        }

        /// <summary>
        /// Creates a user from the billing address, copying owner group, user groups and payment
        /// terms from a template user. It then reloads the user by email, so the returned record is
        /// the first user stored with that email, or null when none is found.
        /// </summary>
        private WebUserDataClass CreateWebUser(CheckoutAddressInfo billingAddress, Module module)
        {
            var currentUser = (WebUserDataClass)MainClass.Library.WebUser;

            var webUser = (WebUserDataClass)MainClass.CreateDataClass("webuser");
            var status = webUser.bdInitNewRecord();

            if (status != ErrorCodes.OK || webUser.ErrorValue != 0)
            {
                Logging.LogError(Severity.Warning, $"Cannot create new user {status} {webUser.ErrorValue}");
                return null;
            }

            // SPECIAL TEMPLATE HANDLING:
            // NOTE: different templates are used depending on the currents eShopClient.NewUserTemplate as webuser.wu_paymentterms only stores a string
            // but uses this instead as the actual stored payment terms is a set of coherenced numbers

            var createUserFromUser = currentUser;
            // Template priority: a positive module NewUserTemplate setting, then the client's
            // NewUserTemplate, then the current user when both are 0.
            var templateUserNo = (Domain.eShopClient.NewUserTemplate).Convert(0);

            if (module.GetProperty<int>("NewUserTemplate", 0) > 0)
            {
                templateUserNo = module.GetProperty<int>("NewUserTemplate", 0);
            }

            if (templateUserNo == 0)
            {
                templateUserNo = currentUser.bdGetInt((int)WebUserFields.WebuserNo);
            }

            var tmpSearchStatus = ErrorCodes.OK;
            // A template other than the current user is loaded by number; if that lookup fails, no
            // user is created and null is returned.
            if (templateUserNo != currentUser.bdGetInt((int)WebUserFields.WebuserNo))
            {
                createUserFromUser = (WebUserDataClass)MainClass.PrepareDataClassForTable("webuser");
                createUserFromUser.bdResetFilterCondition();
                createUserFromUser.bdSetFilterCondition(WebUserFields.WebuserNo, templateUserNo);
                tmpSearchStatus = createUserFromUser.bdRequeryFilterCondition();

                if (tmpSearchStatus == ErrorCodes.OK)
                {
                    tmpSearchStatus = createUserFromUser.bdFetchFirst();
                }
            }

            if (tmpSearchStatus != ErrorCodes.OK)
            {
                return null;
            }

            int agreementNo = 0;
            int customerNo = 0;

            // hack to setup default agreement and ownergroups relationships
            if(!Domain.Configuration.GeneralConfiguration.CreateCustomerYesNo)
            {
                var parent = currentUser.WebUserParent ?? currentUser;

                agreementNo = parent.bdGetInt((int)WebUserFields.IntAgreementNo);
                customerNo = parent.bdGetInt((int)WebUserFields.WebuserNo);
            }

            webUser.bdSetValue((int)WebUserFields.EmailAddress, billingAddress.Email);
            webUser.bdSetValue((int)WebUserFields.Name, billingAddress.GivenName + " " + billingAddress.FamilyName);
            webUser.bdSetValue((int)WebUserFields.Address1, billingAddress.StreetAddress);
            webUser.bdSetValue((int)WebUserFields.Address2, billingAddress.StreetAddress2);

            webUser.bdSetValue((int)WebUserFields.ZipCode, billingAddress.PostalCode);
            webUser.bdSetValue((int)WebUserFields.Place, billingAddress.City);
            webUser.bdSetValue((int)WebUserFields.Country, billingAddress.Country);
            webUser.bdSetValue((int)WebUserFields.Phone, billingAddress.Phone);
            webUser.bdSetValue((int)WebUserFields.MobilePhone, billingAddress.Phone);
            webUser.bdSetValue((int)WebUserFields.LoginID, billingAddress.Email);

            webUser.bdSetValue((int)WebUserFields.IntParentAgreementNo, agreementNo);
            webUser.bdSetValue((int)WebUserFields.ParentWebuserNo, customerNo);

            // WebuserNo 0 marks a new record; the real number is read back by the email lookup
            // after the save.
            webUser.bdSetValue((int)WebUserFields.WebuserNo, 0);
            webUser.bdSetValue((int)WebUserFields.IntCurrencyID, 0);
            webUser.bdSetValue((int)WebUserFields.BitFirmUser, 0);

            webUser.bdSetValue((int)WebUserFields.IntWebOwnerGrp, createUserFromUser.bdGetValue((int)WebUserFields.IntWebOwnerGrp));
            webUser.bdSetValue((int)WebUserFields.UserGroups, createUserFromUser.bdGetValue((int)WebUserFields.UserGroups));

            webUser.bdSetValue((int)WebUserFields.StrPaymentTerms, createUserFromUser.bdGetString((int)WebUserFields.StrPaymentTerms));

            webUser.bdSetValue((int)WebUserFields.ImportProfile, Domain.eShopClient.NewUserImportProfile);
            // A random GUID serves as the initial password.
            webUser.bdSetValue((int)WebUserFields.Password, Guid.NewGuid().ToString());

            // The currency comes from the module's Currency setting and is posted only when it
            // resolves to a positive currency number, under "CurrencyNo" for Crm4 and "Cur"
            // otherwise.
            var currency = Main.ErpServer.GetCurrencyInfo(module.GetProperty<string>("Currency", null));
            if (Domain.Configuration.GeneralConfiguration.ClientType == ErpClientType.Crm4)
            {
                webUser.bdPostValue("TermsOfPayCustNo", "1", string.Empty);

                if (currency?.CurrencyNumber > 0)
                {
                    webUser.bdPostValue("CurrencyNo", currency.CurrencyNumber.ToString(), string.Empty);
                }
            }
            else
            {
                if (currency?.CurrencyNumber > 0)
                {
                    webUser.bdPostValue("Cur", currency.CurrencyNumber.ToString(), string.Empty);
                }
            }

            if (webUser.bdSaveRecord() == ErrorCodes.OK)
            {
                Logging.LogInfo("KLARNA: Created " + webUser.bdGetString((int)WebUserFields.Name) + " with username " + webUser.bdGetString((int)WebUserFields.EmailAddress));
                webUser.ErrorValue = 0;
            }

            // Re-queries by email to return a freshly loaded record instead of the one used for
            // saving.
            var createdUser = (WebUserDataClass)MainClass.CreateDataClass("webuser");
            createdUser.bdSetFilterCondition(WebUserFields.EmailAddress, webUser.bdGetString((int)WebUserFields.EmailAddress));

            if (createdUser.bdRequeryFilterCondition() == ErrorCodes.OK)
            {
                if (createdUser.bdFetchFirst() == ErrorCodes.OK)
                {
                    Logging.LogInfo("KLARNA: Found newly created " + createdUser.bdGetString((int)WebUserFields.Name));
                    return createdUser;
                }
            }

            return null;
        }

        /// <summary>
        /// Clears the session order slots and creates, initialises and saves a new order for the
        /// user in the given state, so it has a number before lines are added. Init and save
        /// failures are only logged; null is returned only when the data class cannot be created.
        /// </summary>
        private EvvilixOrderDataClass PrepareEvvilixOrderForState(EvvilixOrderState orderState, int webUserNo)
        {
            MainClass.RemoveDataClass("session", "zpiderorder");
            MainClass.RemoveDataClass("session", "zpiderorderline");

            var evvilixOrder = (EvvilixOrderDataClass)MainClass.CreateDataClass("zpiderorder");
            if (evvilixOrder == null)
            {
                return null;
            }

            var err = evvilixOrder.bdInitNewRecord();
            if (err != ErrorCodes.OK)
            {
                Logging.LogError(Severity.Error, string.Format("Klarna: Kunne ikke bdInitNewRecord zpiderorder ({0})", err));
            }

            evvilixOrder.bdSetValue((int)EvvilixOrderFields.WebUserNo, webUserNo);
            evvilixOrder.bdSetValue((int)EvvilixOrderFields.OrderState, (int)orderState);

            err = evvilixOrder.bdSaveRecord();
            if (err != ErrorCodes.OK)
            {
                Logging.LogError(Severity.Error, string.Format("Klarna: Kunne ikke bdSaveRecord zpiderorder ({0})", err));
            }

            return evvilixOrder;
        }
    }
}
