/*
 * Routes order-related page requests for a web shop session: shopping, purchase-list and
 * attestation carts, the multi-step checkout, and quick-order or bonus-product entry.
 * ProcessRequest first checks guest access and then dispatches on the page name to one private
 * handler. The handlers read request attributes through MainClass and change the session data
 * classes "zpiderorder", "quickorder" and "bonusproducts", or the carts held by ShoppingCartLogic.
 * Checkout runs in order: step 1 builds the session order from the cart, step 2 fills in delivery
 * and form data, and step 3 either hands off to the payment terminal or saves the order to the ERP
 * server. After a successful save it sends the confirmation mail and publishes events.
 */
namespace Evvilix.eShop.Web.Config
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Net.Mail;
    using System.Text.RegularExpressions;
    using System.Web;
    using System.Web.UI;

    using Evvilix.eShop.Lib;
    using Evvilix.eShop.Lib.Configuration;
    using Evvilix.eShop.Web.Base;
    using Evvilix.eShop.Web.Base.Plugins;
    using Evvilix.eShop.Web.Base.Plugins.Events;
    using Evvilix.Fusion.Lib;
    using Evvilix.Sys.Lib.Convert;
    using Evvilix.Sys.Lib.Log;
    using Evvilix.Sys.Lib.Mail;
    using Evvilix.Sys.Lib.Messaging;

    using Galbemex.Payment.Terminal;

    /// <summary>
    /// Class handles the routines for orders
    /// </summary>
    public class OrderRoutineClass : BaseRoutineClass
    {
        /// <summary>
        /// Cart logic shared by every handler in this class. It is created once in the constructor
        /// and bound to the same MainClass, so carts restored or recalculated here are the ones the
        /// page reads later in the request.
        /// </summary>
        public ShoppingCartLogic ShoppingCartLogic
        {
            get;
            private set;
        }

        /// <summary>
        /// Initializes a new instance of the OrderRoutineClass class.
        /// </summary>
        public OrderRoutineClass(BaseServer server) : base(server)
        {
            // The cart logic needs MainClass to reach request and session data. That is why it is
            // built after the base constructor has set MainClass up.
            this.ShoppingCartLogic = new ShoppingCartLogic { MainClass = this.MainClass };
        }

        /// <summary>
        /// Method is called after the user has logged on.
        /// </summary>
        public override void OnLogonUser()
        {
            // Restoring before recalculating means totals are computed over the cart as loaded for
            // the user who just logged on.
            this.ShoppingCartLogic.RestoreShoppingCart();
            this.ShoppingCartLogic.RecalculateCart(CartTypes.ShoppingCart);
        }

        /// <summary>
        /// Method to handle page calls
        /// </summary>
        /// <returns>true if ok to show page, false if redirected to another page.</returns>
        public override bool ProcessRequest(string pageName, ref ErrorCodes errorCode, ref string errorMessage)
        {
            // The base result is what is returned for pages that are denied or not in the switch,
            // and for branches that do not assign result (orderstep1, orderstep2/1a/1b/1c, the
            // quick-order pages).
            bool result = base.ProcessRequest(pageName, ref errorCode, ref errorMessage);

            // A denied guest page is still shown, because the method returns true, but none of its
            // actions are processed. For example, a guest posting zaction=deleteall to
            // purchasecart changes nothing.
            if (!_IsPageAccessGranted(pageName))
            {
                return true;
            }

            string httpMethod = MainClass.GetAttribute<string>("request", "httpmethod");

            // Only orderstep3 and the branches that call a cart-action handler overwrite result.
            // Of those, addtocart and an orderstep3 terminal request ("terminal" = "req") are the
            // cases that come back true.
            switch (pageName)
            {
                case "shoppingcartdetails":
                    result = _ProcessShoppingCartActions(pageName);
                    // The request actions run first, then a POST posts the cart form, and restore
                    // and recalculate run last. This order lets totals reflect both the action and
                    // the posted quantities.
                    if (String.Equals(httpMethod, "post", StringComparison.OrdinalIgnoreCase))
                    {
                        ShoppingCartLogic.PostCart(CartTypes.ShoppingCart);
                    }
                    ShoppingCartLogic.RestoreShoppingCart();
                    ShoppingCartLogic.RecalculateCart(CartTypes.ShoppingCart);
                    break;
                case "saveaspurchase":
                case "shoppingcart":
                case "addtocart":
                    result = _ProcessShoppingCartActions(pageName);
                    break;
                case "purchaselist":
                case "purchasecart":
                    result = _ProcessPurchaseCartActions(pageName);
                    break;
                case "attestcart":
                case "attestlist":
                    result = _ProcessAttestCartActions(pageName);
                    break;
                case "orderstep1":
                    _ProcessOrderStep1();
                    break;
                case "orderstep2":
                // The step 1a/1b/1c pages share the step 2 handler, so each of them clears any
                // stored card transaction id and accepts posted order data.
                case "orderstep1c":
                case "orderstep1b":
                case "orderstep1a":
                    _ProcessOrderStep2(httpMethod);
                    break;
                case "orderstep3":
                    result = _ProcessOrderStep3(httpMethod);
                    break;
                case "updatequickorder":
                    // The flag picks the session data class: false uses "quickorder" and true uses
                    // "bonusproducts". Both quick-order handlers use the same convention.
                    _ProcessUpdateQuickOrder(false);
                    break;
                case "updatebonusproducts":
                    _ProcessUpdateQuickOrder(true);
                    break;
                case "quickorder":
                    _ProcessQuickOrderActions(false);
                    break;
                case "bonusproducts":
                    _ProcessQuickOrderActions(true);
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Processes the OrderStep3 page
        /// </summary>
        private bool _ProcessOrderStep3(string httpMethod)
        {
            // Step 3 relies on the session order that step 1 built. Without it, for example after
            // the session expires, nothing further happens and the page gets the invalid_order
            // error.
            EvvilixOrderDataClass evvilixOrder = (EvvilixOrderDataClass)MainClass.GetDataClass("session", "zpiderorder");
            if (evvilixOrder == null)
            {
                MainClass.SetAttribute("page", "error", "invalid_order");
                return false;
            }

            // Posted order-line edits are applied before any other check, so quantities changed on
            // this page are saved even when the order is then sent for attestation or rejected.
            if (String.Equals(httpMethod, "post", StringComparison.OrdinalIgnoreCase))
            {
                _PostEvvilixOrderLines(evvilixOrder.EvvilixOrderLine);
            }

            // Order for attestation if needed
            if (evvilixOrder.bdGetBool((int)EvvilixOrderFields.RequireAttestation))
            {
                // Attestation orders never go to the ERP server here. The method returns false
                // whether or not the attestation request succeeded, and a confirmation mail goes
                // out only when it did.
                if (_SendOrderForAttestation(evvilixOrder))
                {
                    SendConfirmationEmail(evvilixOrder, Domain.Configuration.GeneralConfiguration.OrderConfirmationDisableUserControlIncludes);
                    MainClass.SetAttribute("page", "disposeorder", true);
                }

                return false;
            }

            // Dispose if order already placed
            using (BaseDataClass dc = Domain.MainClass.CreateDataClass("zpiderorder"))
            {
                // A fresh data class re-reads the stored order by number, so an order already
                // marked Sent, for example after a resubmitted form, is disposed instead of being
                // saved a second time.
                dc.bdSetFilterCondition(EvvilixOrderFields.EvvilixOrderNo, evvilixOrder.bdGetInt((int)EvvilixOrderFields.EvvilixOrderNo));
                if (dc.bdRequeryFilterCondition() == ErrorCodes.NoError && dc.bdFetchFirst() == ErrorCodes.NoError &&
                    dc.bdGetInt((int)EvvilixOrderFields.OrderState) == (int)EvvilixOrderState.Sent)
                {
                    MainClass.SetAttribute("page", "disposeorder", true);
                    return false;
                }
            }

            // A guest placing a direct order has no customer record, so a customer-name form value
            // is posted from the delivery name, or from the contact name when the delivery name is
            // null. The field name posted depends on the configured client type.
            if (Domain.MainClass.Library.IsGuest && Domain.Configuration.GeneralConfiguration.DirectOrder)
            {
                if (Domain.Configuration.GeneralConfiguration.ClientType == ErpClientType.GalbemexBusiness)
                {
                    // Bylanda
                    evvilixOrder.bdPostValue("Nm", evvilixOrder.bdGetString((int)EvvilixOrderFields.DeliveryName) ??
                        evvilixOrder.bdGetString((int)EvvilixOrderFields.ContactName), string.Empty);
                }
                else
                {
                    // Axapta
                    evvilixOrder.bdPostValue("CustomerName", evvilixOrder.bdGetString((int)EvvilixOrderFields.DeliveryName) ??
                        evvilixOrder.bdGetString((int)EvvilixOrderFields.ContactName), string.Empty);
                }
            }

            // Both values are read before the terminal branches, because the request, the response
            // and the log messages all need them.
            int selectedPaymentMethod = evvilixOrder.bdGetInt((int)EvvilixOrderFields.PaymentMethod);
            int orderNo = evvilixOrder.bdGetInt((int)EvvilixOrderFields.EvvilixOrderNo);

            // The request attribute "terminal" drives a round trip: "req" starts a terminal
            // payment and returns, then a later request with "res" handles the terminal's answer
            // and goes on to the ERP save below. Any other value takes the non-terminal route.
            if (MainClass.GetAttribute<string>("request", "terminal") == "res")
            {
                // Handle payment terminal response
                PaymentResponse transaction = TerminalContext.Current.PaymentResponse;
                // TerminalContext.Current holds the response from the earlier terminal call. When
                // it is missing, no card data is written and the order is not saved.
                if (transaction == null)
                {
                    MainClass.SetAttribute("page", "error", "transaction_noresponse");
                    return false;
                }
                string logMsg = String.Format("Payment terminal, order: {0}, transactionId: {1}, status: {2}.", orderNo, transaction.TransactionId, transaction.TransactionStatus);

                // The card details and the ERP payment fields are stored only when the transaction
                // is both Approved and Validated. The ERP fields come from the DataRow of the
                // selected terminal payment method. The order then goes on to the ERP save with
                // this data.
                if (transaction.TransactionStatus == TransactionStatus.Approved && transaction.Validated)
                {
                    evvilixOrder.bdSetValue((int)EvvilixOrderFields.CreditCardType, transaction.CreditCardType.ToString().ToUpperInvariant());
                    evvilixOrder.bdSetValue((int)EvvilixOrderFields.CreditCardVisibleNo, transaction.CreditCardVisibleNumber);
                    evvilixOrder.bdSetValue((int)EvvilixOrderFields.CreditCardTransactionStatus, (int)transaction.TransactionStatus);
                    evvilixOrder.bdSetValue((int)EvvilixOrderFields.CreditCardTransactionId, transaction.TransactionId);
                    evvilixOrder.bdSetValue((int)EvvilixOrderFields.ErpPaymentMethod, ((DataRow)TerminalContext.Current.TerminalPaymentMethodDetails)["ErpPaymentMethod"]);
                    evvilixOrder.bdSetValue((int)EvvilixOrderFields.PaymentTerm, ((DataRow)TerminalContext.Current.TerminalPaymentMethodDetails)["ErpPaymentTerms"]);
                    evvilixOrder.bdSetValue((int)EvvilixOrderFields.InvoiceCustomerNo, ((DataRow)TerminalContext.Current.TerminalPaymentMethodDetails)["InvoiceCustomerNo"]);
                    evvilixOrder.bdSaveRecord();
                    Logging.Assert(true, logMsg, transaction.StatusMessage);
                }
                else
                {
                    // A declined or unvalidated transaction exposes its status code and message to
                    // the page. The stored transaction id is cleared so the next attempt starts
                    // from an empty id.
                    MainClass.SetAttribute("page", "error", "transaction_failed");
                    MainClass.SetAttribute("page", "transaction_statuscode", transaction.StatusCode);
                    MainClass.SetAttribute("page", "transaction_statusmessage", transaction.StatusMessage);
                    evvilixOrder.bdSetValue((int)EvvilixOrderFields.CreditCardTransactionId, null);
                    evvilixOrder.bdSaveRecord();
                    Logging.Log(LogContent.Critical, logMsg + transaction.StatusMessage, TerminalContext.Current.Error, Severity.Error);

                    return false;
                }
            }
            else
            {
                // Orders whose customer invoice type is OnAccount are rejected before the license
                // check and before any terminal request is made.
                int currentCustomerInvoiceType = evvilixOrder.bdGetInt((int)EvvilixOrderFields.CurrentCustomerInvoiceType);
                if (currentCustomerInvoiceType == (int)InvoiceType.OnAccount)
                {
                    MainClass.SetAttribute("page", "error", "credit_control_unauthorized");
                    return false;
                }

                // The read-only license check (CheckAuthorization = true) runs before any payment
                // or save. The committing call with false comes only after a successful ERP save.
                if (!_LicenseValidation(true))
                {
                    return false;
                }

                if (MainClass.GetAttribute<string>("request", "terminal") == "req")
                {
                    Logging.Assert(true, string.Format("Payment terminal activated, order id: {0}, selected method: {1}", orderNo, selectedPaymentMethod));
                    // Net and gross totals give the VAT part of the payment request. For example,
                    // gross 125.00 and net 100.00 give Amount 125.00 and Vat 25.00.
                    decimal netAmount = evvilixOrder.bdGetDecimal((int)EvvilixOrderFields.TotalNetAmount);
                    decimal grossAmount = evvilixOrder.bdGetDecimal((int)EvvilixOrderFields.TotalGrossAmount);
                    Customer customer = new Customer()
                    {
                        Email = evvilixOrder.bdGetString((int)EvvilixOrderFields.ContactEmail),
                        Name = evvilixOrder.bdGetString((int)EvvilixOrderFields.CustomerName),
                        Number = evvilixOrder.bdGetString((int)EvvilixOrderFields.ErpCustomerNo),
                        Phone = evvilixOrder.bdGetString((int)EvvilixOrderFields.ContactMobilephone),
                    };

                    // The mobile number is preferred and the ordinary contact phone is the
                    // fallback. The chosen number is then reduced to digits and '+' only, so "(08)
                    // 123-45" becomes "0812345".
                    if (String.IsNullOrEmpty(customer.Phone))
                    {
                        customer.Phone = evvilixOrder.bdGetString((int)EvvilixOrderFields.ContactPhone);
                    }

                    if (!String.IsNullOrEmpty(customer.Phone))
                    {
                        try
                        {
                            customer.Phone = Regex.Replace(customer.Phone, @"[^0-9+]", String.Empty);
                        }
                        catch
                        {
                            // Ignore
                        }
                    }

                    // InternalRef is the order number in invariant culture, so it has no group
                    // separators: order 12345 gives "12345" in every site culture.
                    PaymentRequest p = new PaymentRequest()
                    {
                        Amount = grossAmount,
                        Vat = grossAmount - netAmount,
                        Currency = evvilixOrder.bdGetString((int)EvvilixOrderFields.Currency),
                        InternalRef = orderNo.ToString(CultureInfo.InvariantCulture),
                        Language = MainClass.Library.CurrentCulture,
                        Customer = customer,
                    };

                    // The transaction id is the hex hash of the current UTC tick count followed by
                    // the hex hash of InternalRef. Each part is one to eight hex digits, for
                    // example a hash of -1 formats as "ffffffff", so the id is at most sixteen
                    // characters.
                    string tmp = p.InternalRef.GetHashCode().ToString("x");

                    string tmp2 = DateTime.UtcNow.Ticks.GetHashCode().ToString("x");

                    p.TransactionId = tmp2 + tmp;

                    // The id is saved on the order before the terminal is called, so the "res"
                    // request and the void logic after a failed save can work with the same stored
                    // transaction.
                    evvilixOrder.bdSetValue((int)EvvilixOrderFields.CreditCardTransactionId, p.TransactionId);
                    evvilixOrder.bdSaveRecord();

                    // The payment method must be selected before Execute, because the "res" branch
                    // later reads that method's ERP payment fields from
                    // TerminalPaymentMethodDetails.
                    TerminalContext.Current.SelectTerminalPaymentMethod(selectedPaymentMethod);
                    TerminalContext.Current.Execute(p);

                    return true;
                }
                else
                {
                    // On the non-terminal route any stale card transaction id from an earlier
                    // attempt is cleared before the order is saved.
                    evvilixOrder.bdSetValue((int)EvvilixOrderFields.CreditCardTransactionId, null);
                    evvilixOrder.bdSaveRecord();

                    // Methods from 1000 to 1100 inclusive skip the checks below. Outside that
                    // range, the Delivery invoice type is refused. Any other nonzero method is
                    // refused as unknown, while method 0 with a non-Delivery invoice type goes on
                    // to the save.
                    if ((selectedPaymentMethod < 1000) || (selectedPaymentMethod > 1100))
                    {
                        if (currentCustomerInvoiceType == (int)InvoiceType.Delivery)
                        {
                            MainClass.SetAttribute("page", "error", "only_credit_card_as_payment");
                            return false;
                        }
                        else if (selectedPaymentMethod != 0)
                        {
                            MainClass.SetAttribute("page", "error", "missing_payment_method");
                            Logging.Log(LogContent.Critical, "Cannot process request due to unknown payment method, " + selectedPaymentMethod, Severity.Warning);
                            return false;
                        }
                    }
                }
            }

            // Subscribers get the order before the ERP save, so changes they make to it are part
            // of what SaveOrder sends.
            Domain.Resolve<IEventPublisher>().Publish(new PlaceOrderBeforeSaveEvent(evvilixOrder));

            object orderNoResults;
            // SaveOrder returns the web order number through an out object. It is converted to int
            // with 0 as the default, so a missing or non-numeric result stores WebOrder 0.
            ErrorCodes result = Main.ErpServer.SaveOrder(evvilixOrder, out orderNoResults);
            if (result == ErrorCodes.NoError)
            {
                MainClass.SetAttribute("page", "disposeorder", true);

                // The committing license call runs only after a successful save. Its result is
                // ignored because the order has already been accepted.
                _LicenseValidation(false);

                int webOrder = orderNoResults.Convert<int>(0);
                evvilixOrder.bdSetValue((int)EvvilixOrderFields.WebOrder, webOrder);
                evvilixOrder.bdSetValue((int)EvvilixOrderFields.OrderState, EvvilixOrderState.Sent);
                evvilixOrder.bdSaveRecord();

                // The order is marked Sent and saved before the mail goes out, so a second step 3
                // request hits the Sent check above even if sending the mail fails.
                SendConfirmationEmail(evvilixOrder, Domain.Configuration.GeneralConfiguration.OrderConfirmationDisableUserControlIncludes);

                Domain.Resolve<IEventPublisher>().Publish(new PlaceOrderEvent(evvilixOrder));
            }
            else
            {
                // When the ERP save fails after an approved card payment in this request, the
                // payment is voided so the customer is not charged for an order that was never
                // saved.
                TerminalContext currentContext = TerminalContext.Current;
                if ((currentContext != null) && (currentContext.PaymentResponse != null))
                {
                    PaymentRequest transactionRequest = currentContext.PaymentRequest;
                    PaymentResponse transactionResponse = currentContext.PaymentResponse;

                    if (transactionResponse.TransactionStatus == TransactionStatus.Approved && transactionResponse.Validated)
                    {
                        try
                        {
                            transactionResponse = currentContext.VoidTransaction();
                            // The void result is stored on the order only when it is Voided and
                            // Validated. Any other outcome, or an exception, is only logged, and
                            // the page still gets invalid_order.
                            if (transactionResponse.TransactionStatus == TransactionStatus.Voided && transactionResponse.Validated)
                            {
                                evvilixOrder.bdSetValue((int)EvvilixOrderFields.CreditCardTransactionStatus, (int)transactionResponse.TransactionStatus);
                                evvilixOrder.bdSetValue((int)EvvilixOrderFields.CreditCardTransactionId, transactionResponse.TransactionId);
                                evvilixOrder.bdSaveRecord();
                            }
                            else
                            {
                                Logging.Log(LogContent.Critical, "Unable to void the credit card transaction #" + transactionRequest.TransactionId, string.Format("code: {0}, message: {1}", transactionResponse.StatusCode, transactionResponse.StatusMessage));
                            }
                        }
                        catch (Exception ex)
                        {
                            Logging.Log(LogContent.Critical, "Unable to void the credit card transaction #" + transactionRequest.TransactionId, ex);
                        }
                    }
                }

                MainClass.SetAttribute("page", "error", "invalid_order");
                Logging.Log(LogContent.Error, "Save order to erp returned with errorcode: " + result);
            }

            // Except for the terminal request, which returns true earlier, every path ends here
            // with false, including a successful save.
            return false;
        }

        /// <summary>
        /// Processes the OrderStep2 page
        /// </summary>
        private void _ProcessOrderStep2(string httpMethod)
        {
            // Step 2 does nothing without the session order from step 1. No error is set in that
            // case, unlike step 3.
            EvvilixOrderDataClass evvilixOrder = (EvvilixOrderDataClass)MainClass.GetDataClass("session", "zpiderorder");

            if (evvilixOrder != null)
            {
                // Every visit to a step 2 page clears any stored card transaction id, so a payment
                // that was started and then abandoned cannot carry over to step 3.
                evvilixOrder.bdSetValue((int)EvvilixOrderFields.CreditCardTransactionId, null);
                evvilixOrder.bdSaveRecord();

                // A positive "dadr" selects one saved delivery address whose fields are copied
                // onto the order. Zero or a missing value leaves the order's delivery fields as
                // they are.
                int deliveryAddress = MainClass.GetAttribute<int>("request", "dadr");
                if (deliveryAddress > 0)
                {
                    BaseDataClass daData = MainClass.CreateDataClass("deliveryaddress");
                    if (daData != null)
                    {
                        daData.bdSetFilterCondition(DeliveryAddressFields.DeliveryAddressNo, deliveryAddress);
                        daData.bdRequeryFilterCondition();
                        if (daData.bdFetchFirst() == ErrorCodes.NoError)
                        {
                            // Copy relevant fields
                            evvilixOrder.bdSetValue((int)EvvilixOrderFields.DeliveryAddressNo, daData.bdGetString((int)DeliveryAddressFields.DeliveryAddressNo));
                            evvilixOrder.bdSetValue((int)EvvilixOrderFields.DeliveryAddress1, daData.bdGetValue((int)DeliveryAddressFields.DeliveryAddress1));
                            evvilixOrder.bdSetValue((int)EvvilixOrderFields.DeliveryAddress2, daData.bdGetValue((int)DeliveryAddressFields.DeliveryAddress2));
                            evvilixOrder.bdSetValue((int)EvvilixOrderFields.DeliveryAddress3, daData.bdGetValue((int)DeliveryAddressFields.DeliveryAddress3));
                            evvilixOrder.bdSetValue((int)EvvilixOrderFields.DeliveryName3, daData.bdGetValue((int)DeliveryAddressFields.DeliveryName3));
                            evvilixOrder.bdSetValue((int)EvvilixOrderFields.DeliveryName2, daData.bdGetValue((int)DeliveryAddressFields.DeliveryName2));
                            evvilixOrder.bdSetValue((int)EvvilixOrderFields.DeliveryName, daData.bdGetValue((int)DeliveryAddressFields.DeliveryName));
                            // The address's DeliveryName_2 value is what goes into the order's
                            // CompanyEmail field. That field is the fallback recipient used by
                            // SendConfirmationEmail.
                            evvilixOrder.bdSetValue((int)EvvilixOrderFields.CompanyEmail, daData.bdGetValue((int)DeliveryAddressFields.DeliveryName_2));
                            evvilixOrder.bdSetValue((int)EvvilixOrderFields.DeliveryCity, daData.bdGetValue((int)DeliveryAddressFields.DeliveryCity));
                            evvilixOrder.bdSetValue((int)EvvilixOrderFields.DeliveryZipCode, daData.bdGetValue((int)DeliveryAddressFields.DeliveryPostcode));
                            evvilixOrder.bdSetValue((int)EvvilixOrderFields.DeliveryCountry, daData.bdGetValue((int)DeliveryAddressFields.DeliveryCountry));
                        }
                    }
                }

                // Form values are posted only on a POST whose "refresh" attribute is not "false",
                // case-insensitively. They are saved only when posting left ErrorValue at 0, so an
                // invalid form keeps the earlier stored values.
                if (String.Equals(httpMethod, "post", StringComparison.OrdinalIgnoreCase) &&
                    !String.Equals(MainClass.GetAttribute<string>("request", "refresh"), "false", StringComparison.OrdinalIgnoreCase))
                {
                    PostFormValuesToDataClass(evvilixOrder);
                    if (evvilixOrder.ErrorValue == 0)
                    {
                        evvilixOrder.bdSaveRecord();
                    }
                }

                // Order lines are posted on every POST, including refresh=false. Quantity edits
                // therefore survive a partial page refresh that skips the header form.
                if (String.Equals(httpMethod, "post", StringComparison.OrdinalIgnoreCase))
                {
                    _PostEvvilixOrderLines(evvilixOrder.EvvilixOrderLine);
                }

                Domain.Resolve<IEventPublisher>().Publish(new OrderStep2Event(evvilixOrder));
            }
        }

        /// <summary>
        /// Processes the OrderStep1 page
        /// </summary>
        private void _ProcessOrderStep1()
        {
            // An empty or missing cart stops step 1 before the cart is posted or any order is
            // built.
            BaseDataClass cartDataClass = ShoppingCartLogic.GetCart(CartTypes.ShoppingCart);
            if (cartDataClass is null || cartDataClass.Count == 0)
            {
                MainClass.SetAttribute("page", "error", "no_articles_in_cart");
                return;
            }

            // The cart form is posted first, so quantities edited on the cart page count in the
            // order built below.
            ShoppingCartLogic.PostCart(CartTypes.ShoppingCart);

            // On an open shop without direct ordering, a guest must log on first. The step 1 URL
            // is stored so the site returns here after authentication, and no order is built yet.
            if (MainClass.Library.IsGuest && Domain.Configuration.GeneralConfiguration.OpenWebShop &&
                !Domain.Configuration.GeneralConfiguration.DirectOrder)
            {
                MainClass.Library.TransferableAttributes["TransferToUrlAfterAuthentication"] = Domain.GetApplicationPath("main.aspx?mpage=orderstep1");
            }
            else if (!String.Equals(MainClass.GetAttribute<string>("request", "refresh"), "false", StringComparison.OrdinalIgnoreCase))
            {
                // Both session entries are dropped so that PrepareEvvilixOrderForState loads the
                // order and its lines afresh instead of reusing the last checkout's data. A
                // refresh=false request skips this and keeps the current order.
                MainClass.RemoveDataClass("session", "zpiderorder");
                MainClass.RemoveDataClass("session", "zpiderorderline");

                // The event is published even when no matching order was found (dc is null). In
                // that case _AttestPurchaseLimit returns false and the page shows
                // purchase_limit_exceeded.
                BaseDataClass dc = PrepareEvvilixOrderForState(EvvilixOrderState.ShoppingCart);
                Domain.Resolve<IEventPublisher>().Publish(new OrderStep1Event(dc));

                if (!_AttestPurchaseLimit(dc))
                {
                    MainClass.SetAttribute("page", "error", "purchase_limit_exceeded");
                    return;
                }
            }

            // The cart is recalculated at the end on every path past the empty-cart check,
            // including the guest redirect and the limit error.
            ShoppingCartLogic.RecalculateCart(CartTypes.ShoppingCart);
        }

        /// <summary>
        /// Returns true when the order was marked AttestPending and the order service accepted the
        /// AttestOrder request. It returns false, with a page error set, when the limit check fails
        /// or the service gives no response or a nonzero error code.
        /// </summary>
        private bool _SendOrderForAttestation(BaseDataClass evvilixOrder)
        {
            if (_AttestPurchaseLimit(evvilixOrder))
            {
                // Send to be attested
                WebUserDataClass webUser = (WebUserDataClass)MainClass.Library.WebUser;

                // The label joins the order number and the user's name, for example "1042 - <user
                // name>", so the attester can tell pending orders apart.
                string orderNo = evvilixOrder.bdGetString((int)EvvilixOrderFields.EvvilixOrderNo);
                string attestLabel = webUser.bdGetString((int)WebUserFields.Name);

                evvilixOrder.bdSetValue((int)EvvilixOrderFields.OrderState, EvvilixOrderState.AttestPending);
                evvilixOrder.bdSetValue((int)EvvilixOrderFields.Label, orderNo + " - " + attestLabel);

                IMessageBody attestRequest = new MessageBody();
                attestRequest["EvvilixOrderNo"] = evvilixOrder.bdGetValue((int)EvvilixOrderFields.EvvilixOrderNo);
                attestRequest["Label"] = evvilixOrder.bdGetValue((int)EvvilixOrderFields.Label);
                // The attester number in this request comes from the user's EmployeeNo field, and
                // the OrderState is AttestPending.
                attestRequest["AttesterNo"] = MainClass.Library.WebUser.bdGetInt((int)WebUserFields.EmployeeNo);
                attestRequest["OrderState"] = EvvilixOrderState.AttestPending;
                attestRequest["Culture"] = MainClass.Library.CurrentCulture;

                // The order service is called synchronously with a wait value of 5000. A null
                // reply counts as no response, and both failure cases set attest_status_error and
                // log critically.
                IMessage attestResponse = ((FusionClient)Domain.eShopClient).SendRequestMessage(
                    attestRequest, "eShop.Order", "AttestOrder", 5000);

                if (attestResponse == null)
                {
                    MainClass.SetAttribute("page", "error", "attest_status_error");
                    Logging.Log(LogContent.Critical, "Update status to attestation pending failed. No response from server");
                    return false;
                }

                if (attestResponse.Head.ErrorCode != 0)
                {
                    MainClass.SetAttribute("page", "error", "attest_status_error");
                    Logging.Log(LogContent.Critical, "Update status to attestation pending failed. Code: " + attestResponse.Head.ErrorCode, attestResponse.Head.ErrorMessage);
                    return false;
                }
            }
            else
            {
                // When the order total is over the user's purchase limit, nothing is sent and the
                // order state stays as it was.
                MainClass.SetAttribute("page", "error", "purchase_limit_exceeded");
                return false;
            }

            return true;
        }

        /// <summary>
        /// With readOnly true the license service only checks that a transaction is allowed. With
        /// false it is told that one took place, which is why callers pass false only after a
        /// successful save. Any missing reply or nonzero error code returns false and sets a
        /// license error on the page.
        /// </summary>
        private bool _LicenseValidation(bool readOnly)
        {
            IMessageBody message = new MessageBody();
            message["CheckAuthorization"] = readOnly;

            IMessage licResponse = ((FusionClient)Domain.eShopClient).SendRequestMessage(
                message, "eShop.License", "AuthorizeTransaction", 10000);

            if (licResponse == null)
            {
                MainClass.SetAttribute("page", "error", "license_auth_trans_no_resp");
                Logging.Log(LogContent.Critical, "Unauthorized order. No response from server");
                return false;
            }

            if (licResponse.Head.ErrorCode != 0)
            {
                MainClass.SetAttribute("page", "error", "license_auth_trans_unauthorized");
                Logging.Log(LogContent.Critical, "Unauthorized order. Code: " + licResponse.Head.ErrorCode, licResponse.Head.ErrorMessage);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Processes a AttestCart page
        /// </summary>
        /// <param name="page">The module</param>
        private bool _ProcessAttestCartActions(string page)
        {
            // The action is lowercased so the comparisons below match any casing. A null action
            // falls through to the plain cart post.
            string action = MainClass.GetAttribute<string>("request", "zaction");
            if (action != null)
            {
                action = action.ToLower();
            }

            if (page == "attestcart")
            {
                // A positive "order" attribute loads that order into the attest cart and ignores
                // any zaction in the same request.
                int orderNo = MainClass.GetAttribute<int>("request", "order");
                if (orderNo > 0)
                {
                    ShoppingCartLogic.RestoreAttestCart(orderNo);
                    ShoppingCartLogic.RecalculateCart(CartTypes.AttestCart);
                }
                else if (action == "deleteline")
                {
                    int lineNo = MainClass.GetAttribute<int>("request", "lineno");
                    ShoppingCartLogic.DeleteCartLine(CartTypes.AttestCart, lineNo);
                }
                else
                {
                    // The attest cart form is posted before reject or attest, so line edits the
                    // attester made are part of the decision.
                    ShoppingCartLogic.PostCart(CartTypes.AttestCart);

                    if (action == "reject")
                    {
                        // Rejection sends AttestRejected with the order number taken from the
                        // "orderno" attribute and the attester's WebuserNo. The page error is then
                        // set to attest_failed, or cleared to null on success.
                        IMessageBody orderStatus = new MessageBody();
                        orderStatus["OrderState"] = EvvilixOrderState.AttestRejected;
                        orderStatus["AttesterNo"] = MainClass.Library.WebUser.bdGetInt((int)WebUserFields.WebuserNo);
                        orderStatus["EvvilixOrderNo"] = MainClass.GetAttribute("request", "orderno");
                        orderStatus["AttestationNote"] = MainClass.GetAttribute("request", "attestationnote");

                        IMessage response = ((FusionClient)Domain.eShopClient).SendRequestMessage(
                            orderStatus, "eShop.Order", "AttestOrder", 5000);

                        if (response == null || response.Head.ErrorCode != 0)
                        {
                            MainClass.SetAttribute("page", "error", "attest_failed");
                        }
                        else
                        {
                            MainClass.SetAttribute("page", "error", null);
                        }
                    }
                    else if (action == "attest")
                    {
                        // For attestation the order number is taken from the attest cart's order
                        // rather than from the request, so the checks and the save below all act
                        // on the loaded order.
                        ShoppingCartDataClass shoppingCart = (ShoppingCartDataClass)ShoppingCartLogic.GetCart(CartTypes.AttestCart);
                        BaseDataClass order = shoppingCart.EvvilixOrder;
                        orderNo = order.bdGetInt((int)EvvilixOrderFields.EvvilixOrderNo);

                        // Validate that the order can be attested by the current user
                        IMessageBody orderStatus = new MessageBody();
                        // This request carries only the attester and the order number, without an
                        // OrderState. A failed reply is treated as the user not being allowed to
                        // attest this order.
                        orderStatus["AttesterNo"] = MainClass.Library.WebUser.bdGetInt((int)WebUserFields.WebuserNo);
                        orderStatus["EvvilixOrderNo"] = orderNo;

                        IMessage response = ((FusionClient)Domain.eShopClient).SendRequestMessage(
                            orderStatus, "eShop.Order", "AttestOrder", 5000);

                        if (response == null || response.Head.ErrorCode != 0)
                        {
                            MainClass.SetAttribute("page", "error", "access_denied");
                            return false;
                        }

                        // The credit-control and license checks match those in step 3 and run
                        // before the order is changed.
                        int currentCustomerInvoiceType = order.bdGetInt((int)EvvilixOrderFields.CurrentCustomerInvoiceType);
                        if (currentCustomerInvoiceType == (int)InvoiceType.OnAccount)
                        {
                            MainClass.SetAttribute("page", "error", "credit_control_unauthorized");
                            Logging.Log(LogContent.Critical, "Unauthorized order. Invalid credit control state.", CreditControlCodes.Unknown);
                            return false;
                        }

                        if (!_LicenseValidation(true))
                        {
                            return false;
                        }

                        // The order is set to Confirmed before the before-save event and the ERP
                        // save, so both see the confirmed state.
                        order.bdSetValue((int)EvvilixOrderFields.OrderState, EvvilixOrderState.Confirmed);

                        Domain.Resolve<IEventPublisher>().Publish(new PlaceOrderBeforeSaveEvent(order));

                        object orderNoResults;
                        ErrorCodes result = Main.ErpServer.SaveOrder(order, out orderNoResults);
                        if (result == ErrorCodes.NoError)
                        {
                            // Update WebOrderNo
                            int webOrder = orderNoResults.Convert<int>(0);
                            // WebOrder is updated only for a positive number. A result that
                            // converts to 0 leaves the stored value unchanged.
                            if (webOrder > 0)
                            {
                                // Update order with new WebOrderNo
                                order.bdSetValue((int)EvvilixOrderFields.WebOrder, webOrder);
                                order.bdSaveRecord();
                            }

                            // Send OrderStatus message
                            orderStatus = new MessageBody();
                            // The Sent status message is sent, but its reply is not checked. The
                            // order is already saved in the ERP at this point.
                            orderStatus["EvvilixOrderNo"] = orderNo;
                            orderStatus["OrderState"] = EvvilixOrderState.Sent;
                            orderStatus["AttesterNo"] = MainClass.Library.WebUser.bdGetInt((int)WebUserFields.WebuserNo);
                            ((FusionClient)Domain.eShopClient).SendRequestMessage(
                                orderStatus, "eShop.Order", "AttestOrder", 5000);

                            _LicenseValidation(false);

                            Domain.Resolve<IEventPublisher>().Publish(new PlaceOrderEvent(order));
                        }
                        else
                        {
                            // A failed ERP save is only logged here. No page error is set, and the
                            // order stays Confirmed in memory.
                            Logging.Log(LogContent.Error, "Save order to erp returned with errorcode: " + result);
                        }
                    }
                }
            }

            // Every path returns false, whatever the outcome.
            return false;
        }

        /// <summary>
        /// Processes a PurchaseCart page
        /// </summary>
        /// <param name="page">The module</param>
        private bool _ProcessPurchaseCartActions(string page)
        {
            string action = MainClass.GetAttribute<string>("request", "zaction");
            int listNo = MainClass.GetAttribute<int>("request", "listno");

            // A positive "listno" restores that purchase list into the purchase cart and takes
            // priority over any zaction.
            if (listNo > 0)
            {
                ShoppingCartLogic.RestorePurchaseCart(listNo);
                ShoppingCartLogic.RecalculateCart(CartTypes.PurchaseCart);
            }
            else if (String.Equals(action, "deletepurchase", StringComparison.OrdinalIgnoreCase))
            {
                int orderNo = MainClass.GetAttribute<int>("request", "order");
                int webUser = MainClass.Library.WebUser.bdGetInt((int)WebUserFields.WebuserNo);

                // Filtering on both the current web user and the order number limits the delete to
                // the user's own lists. An order number of another user, or 0, matches nothing.
                using (BaseDataClass purchaseList = MainClass.CreateDataClass("zpiderorder"))
                {
                    purchaseList.bdSetFilterCondition(EvvilixOrderFields.WebUserNo, webUser);
                    purchaseList.bdSetFilterCondition(EvvilixOrderFields.EvvilixOrderNo, orderNo);

                    purchaseList.bdRequeryFilterCondition();
                    purchaseList.bdDeleteAll();
                }
            }
            else if (String.Equals(action, "addline", StringComparison.OrdinalIgnoreCase))
            {
                // The purchase cart is posted before a line is copied, so the copied quantity
                // reflects any unsaved edits on the page. The "amount" attribute is parsed with
                // the site culture and defaults to 0.
                ShoppingCartLogic.PostCart(CartTypes.PurchaseCart);
                decimal amount = MainClass.GetAttribute<decimal>("request", "amount", 0, MainClass.Library.CultureInfo);
                int lineNo = MainClass.GetAttribute<int>("request", "cartlineno");
                ShoppingCartLogic.AddPurchaseToShoppingCart(lineNo, amount);
            }
            else if (String.Equals(action, "addall", StringComparison.OrdinalIgnoreCase))
            {
                ShoppingCartLogic.PostCart(CartTypes.PurchaseCart);
                ShoppingCartLogic.AddPurchaseToShoppingCart();
            }
            else if (String.Equals(action, "deleteall", StringComparison.OrdinalIgnoreCase))
            {
                // Guests cannot clear a purchase cart. The method returns before DeleteCart is
                // called.
                if (MainClass.Library.IsGuest)
                {
                    return false;
                }

                ShoppingCartLogic.DeleteCart(CartTypes.PurchaseCart);
            }
            else if (String.Equals(action, "deleteline", StringComparison.OrdinalIgnoreCase))
            {
                int lineNo = MainClass.GetAttribute<int>("request", "cartlineno");
                ShoppingCartLogic.DeleteCartLine(CartTypes.PurchaseCart, lineNo);
            }
            else if (String.Equals(action, "add", StringComparison.OrdinalIgnoreCase) ||
                String.Equals(action, "edit", StringComparison.OrdinalIgnoreCase))
            {
                // The article number is trimmed before it is added, so " A100 " and "A100" refer
                // to the same article.
                string artNo = MainClass.GetAttribute<string>("request", "artno");
                decimal amount = MainClass.GetAttribute<decimal>("request", "amount", 0, MainClass.Library.CultureInfo);

                ShoppingCartLogic.AddToCart(CartTypes.PurchaseCart, artNo.Trim(), amount, false);
            }
            else
            {
                // An unknown or missing action only posts the cart form.
                ShoppingCartLogic.PostCart(CartTypes.PurchaseCart);
            }

            return false;
        }

        /// <summary>
        /// Processes a ShoppingCart page
        /// </summary>
        /// <param name="page">The module</param>
        /// <returns>Indicating redirect</returns>
        private bool _ProcessShoppingCartActions(string page)
        {
            // The returned flag is true only for the addtocart page. Every action is still
            // processed before the page name is checked.
            bool ret = false;
            string action = MainClass.GetAttribute<string>("request", "zaction");

            if (action != null)
            {
                action = action.ToLower();

                if (action == "add" || action == "edit")
                {
                    string artNo = MainClass.GetAttribute<string>("request", "artno");
                    decimal amount = MainClass.GetAttribute<decimal>("request", "amount", 0, MainClass.Library.CultureInfo);

                    // Support floating unit amount from portal
                    if (Domain.Configuration.GeneralConfiguration.SupportUnitAmount &&
                        MainClass.GetAttribute("request", "unitno", 0) > 0 &&
                        MainClass.GetAttribute("request", "unitamount", decimal.Zero) > decimal.Zero)
                    {
                        // In unit-amount mode the cart line also stores the package amount and the
                        // unit number from the request. This mode applies only when the feature is
                        // enabled and both values are positive.
                        Dictionary<ShoppingCartFields, object> field = new Dictionary<ShoppingCartFields, object>();
                        field.Add(ShoppingCartFields.PackageAmount, MainClass.GetAttribute("request", "unitamount", decimal.Zero));
                        field.Add(ShoppingCartFields.UnitNo, MainClass.GetAttribute("request", "unitno", 0));

                        if (!String.IsNullOrEmpty(MainClass.GetAttribute<string>("request", "unittext")))
                        {
                            // The unit text is URL-decoded and then HTML-encoded before it is
                            // stored, so "pack%20of%20%3C6%3E" is stored as "pack of &lt;6&gt;".
                            field[ShoppingCartFields.UnitText] = HttpUtility.HtmlEncode(
                                HttpUtility.UrlDecode(MainClass.GetAttribute<string>("request", "unittext")));
                        }

                        ShoppingCartLogic.AddToCart(CartTypes.ShoppingCart, artNo.Trim(), amount, false, null, field);
                    }
                    else
                    {
                        ShoppingCartLogic.AddToCart(CartTypes.ShoppingCart, artNo.Trim(), amount, false);
                    }
                }
                else if (action == "deleteall")
                {
                    ShoppingCartLogic.DeleteCart(CartTypes.ShoppingCart);
                }
                else if (action == "deleteline")
                {
                    int lineNo = MainClass.GetAttribute<int>("request", "cartlineno");
                    ShoppingCartLogic.DeleteCartLine(CartTypes.ShoppingCart, lineNo);
                }
            }

            if (page == "addtocart")
            {
                ret = true;
            }
            else if (page == "saveaspurchase")
            {
                // Saving as a purchase list happens only when "submit" equals "yes",
                // case-insensitively, and the posted cart has no error.
                string doSave = MainClass.GetAttribute<string>("request", "submit");

                if (doSave != null && doSave.ToLower() == "yes")
                {
                    ShoppingCartLogic.PostCart(CartTypes.ShoppingCart);

                    ShoppingCartDataClass shoppingCart = (ShoppingCartDataClass)ShoppingCartLogic.GetCart(CartTypes.ShoppingCart);

                    if (shoppingCart.ErrorValue == 0)
                    {
                        MessageBody msgBody = new MessageBody();

                        // Both branches ask about the PurchaseList state. WebUserNo is added to
                        // the OrderExists query only when the cart's Loaded value is 0.
                        if (shoppingCart.bdGetInt((int)ShoppingCartFields.Loaded) == 0)
                        {
                            msgBody["OrderState"] = (int)EvvilixOrderState.PurchaseList;
                            msgBody["WebUserNo"] = MainClass.Library.WebUser.bdGetInt((int)WebUserFields.WebuserNo);
                        }
                        else
                        {
                            msgBody["OrderState"] = (int)EvvilixOrderState.PurchaseList;
                        }
                        msgBody["Label"] = shoppingCart.bdGetString((int)ShoppingCartFields.Label);

                        // Check if a Purchase or saved have that name
                        bool isFound = true;
                        // isFound starts as true, so a missing reply or an error code counts as a
                        // name clash: the cart is not saved and label_not_unique is shown.
                        IMessage orderResponse = ((FusionClient)Domain.eShopClient).SendRequestMessage(
                            msgBody, "eShop.Order", "OrderExists", 3000);
                        if (orderResponse != null && orderResponse.Head.ErrorCode == 0)
                        {
                            isFound = orderResponse.Body.Get("OrderFound", false);
                        }

                        // SaveCart runs only when the service answered that no order with that
                        // label exists.
                        if (!isFound)
                        {
                            // Save as a Purchase in EvvilixOrder
                            ShoppingCartLogic.SaveCart(CartTypes.ShoppingCart, false);
                        }
                        else
                        {
                            MainClass.SetAttribute("page", "error", "label_not_unique");
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Method to prepare the EvvilixOrder for the given state.
        /// </summary>
        /// <param name="orderState">The tyoe of order needed.</param>
        /// <returns>The EvvilixOrder or null if none found</returns>
        private BaseDataClass PrepareEvvilixOrderForState(EvvilixOrderState orderState)
        {
            // Prepare active list
            EvvilixOrderDataClass evvilixOrderDataClass = (EvvilixOrderDataClass)MainClass.GetOrCreateSetDataClass("zpiderorder", "session", "zpiderorder");
            // The order is fetched from the session, or created and stored there, and its filter
            // is reset before new conditions are added. This removes conditions left over from
            // earlier use of the same data class.
            if (evvilixOrderDataClass != null)
            {
                int webUser = MainClass.Library.WebUser.bdGetInt((int)WebUserFields.WebuserNo);

                evvilixOrderDataClass.bdResetFilterCondition();
                evvilixOrderDataClass.bdSetFilterCondition(EvvilixOrderFields.WebUserNo, webUser);
                evvilixOrderDataClass.bdSetFilterCondition(EvvilixOrderFields.OrderState, (int)orderState);
                BaseDataClass cartDataClass = ShoppingCartLogic.GetCart(CartTypes.ShoppingCart);
                // When the cart records a positive LastSaveNo, the filter also matches that order
                // number, so the order tied to the cart is the one chosen. Otherwise the first
                // order in the requested state for this user is used.
                if (cartDataClass.bdGetInt((int)ShoppingCartFields.LastSaveNo) > 0)
                {
                    evvilixOrderDataClass.bdSetFilterCondition(
                        EvvilixOrderFields.EvvilixOrderNo, cartDataClass.bdGetInt((int)ShoppingCartFields.LastSaveNo));
                }

                if (evvilixOrderDataClass.bdRequeryFilterCondition() == ErrorCodes.NoError && evvilixOrderDataClass.bdFetchFirst() == ErrorCodes.NoError)
                {
                    return evvilixOrderDataClass;
                }
            }

            // Null is returned when no data class is available or when the filter matches no
            // order.
            return null;
        }

        /// <summary>
        /// Method to post EvvilixOrderLine data
        /// </summary>
        private void _PostEvvilixOrderLines(BaseDataClass evvilixOrderLine)
        {
            // Request keys look like "zpiderorderline.<field>[<row>].<view>". They are split on
            // '.' or the currency sign into at most five parts: part 1 is the field with its row
            // specifier and part 2, if present, is the view number.
            if (evvilixOrderLine != null)
            {
                foreach (KeyValuePair<string, object> kv in MainClass.Library.RequestAttributes)
                {
                    if (kv.Key.StartsWith("zpiderorderline.", StringComparison.OrdinalIgnoreCase))
                    {
                        // Only string values are posted, so other values under matching keys are
                        // skipped.
                        string value = kv.Value as string;
                        if (value != null)
                        {
                            string fieldName = null;
                            string viewNumber = null;
                            string[] names = kv.Key.Split(new char[] { '.', '\xa4' }, 5);
                            if (names.Length > 1)
                            {
                                fieldName = names[1];
                            }

                            if (names.Length > 2)
                            {
                                viewNumber = names[2];
                            }

                            string oneFieldName = Utility.GetNameOfArrayField(fieldName);
                            // A row specifier that cannot be converted becomes Int32.MinValue.
                            // Together with the rowNumber >= 0 test, such keys are ignored rather
                            // than written to a line.
                            int rowNumber = Utility.GetSpecifierOfArrayField(fieldName).Convert(Int32.MinValue);
                            if (!String.IsNullOrEmpty(oneFieldName) && rowNumber >= 0 && evvilixOrderLine.bdFetchFirst() == ErrorCodes.NoError)
                            {
                                do
                                {
                                    // Lines are searched from the first record for a matching
                                    // EvvilixOrderLineRowNo. Only the first match is edited, and
                                    // the scan repeats for every key.
                                    if (evvilixOrderLine.bdGetInt((int)EvvilixOrderLineFields.EvvilixOrderLineRowNo) == rowNumber)
                                    {
                                        evvilixOrderLine.bdEditRecord();
                                        evvilixOrderLine.bdPostValue(oneFieldName, value, viewNumber);
                                        break;
                                    }
                                }
                                while (evvilixOrderLine.bdFetchNext() == ErrorCodes.NoError);
                            }
                        }
                    }
                }

                // After all values are posted, every line is saved in a second pass, including
                // lines no key touched.
                if (evvilixOrderLine.bdFetchFirst() == ErrorCodes.NoError)
                {
                    do
                    {
                        evvilixOrderLine.bdSaveRecord();
                    }
                    while (evvilixOrderLine.bdFetchNext() == ErrorCodes.NoError);
                }
            }
        }

        /// <summary>
        /// Processes the UpdateQuickOrder / UpdateBonusProducts page
        /// </summary>
        private void _ProcessUpdateQuickOrder(bool bonus)
        {
            QuickOrderDataClass quickOrder;
            quickOrder = bonus ?
                (QuickOrderDataClass)MainClass.GetDataClass("session", "bonusproducts") :
                (QuickOrderDataClass)MainClass.GetDataClass("session", "quickorder");

            if (quickOrder != null)
            {
                // Request values are merged into the quick-order rows first, so the rows added
                // below are the priced, merged ones.
                _PostQuickOrderLines(quickOrder, bonus);

                // "check=false" adds every row. "check=true" adds only if posting flagged no error
                // (ErrorValue 0). Any other value leaves the rows in place and adds nothing.
                string check = MainClass.GetAttribute<string>("request", "check");
                if (check == "false" || (check == "true" && quickOrder.ErrorValue == 0))
                {
                    quickOrder.bdResetFilterCondition();

                    if (quickOrder.bdFetchFirst() == ErrorCodes.NoError)
                    {
                        do
                        {
                            string artNo = quickOrder.bdGetString((int)QuickOrderFields.Artno);
                            decimal amount = quickOrder.bdGetDecimal((int)QuickOrderFields.Amount);
                            string buyerNote = quickOrder.bdGetString((int)QuickOrderFields.BuyerNote);
                            bool bonusProduct = quickOrder.bdGetBool((int)QuickOrderFields.IsBonusYesNo);
                            // Rows without an article number are skipped. A row that AddToCart
                            // rejects sets ErrorValue 3 and does not stop the loop.
                            if (!String.IsNullOrEmpty(artNo))
                            {
                                if (!ShoppingCartLogic.AddToCart(CartTypes.ShoppingCart, artNo, amount, bonusProduct, buyerNote, null))
                                {
                                    quickOrder.ErrorValue = 3;
                                }
                            }
                        }
                        while (quickOrder.bdFetchNext() == ErrorCodes.NoError);
                    }

                    // After transfer to the cart, all quick-order rows are deleted and requeried,
                    // so the form starts empty.
                    quickOrder.bdDeleteAll();
                    quickOrder.bdRequeryFilterCondition();
                }
            }
        }

        /// <summary>
        /// Processes the QuickOrder / BonusProducts page
        /// </summary>
        private void _ProcessQuickOrderActions(bool bonus)
        {
            QuickOrderDataClass quickOrder;
            quickOrder = bonus ?
                (QuickOrderDataClass)MainClass.GetDataClass("session", "bonusproducts") :
                (QuickOrderDataClass)MainClass.GetDataClass("session", "quickorder");
            string action = MainClass.GetAttribute<string>("request", "zaction");

            // The comparisons ignore case. A null action matches neither string and falls to the
            // refresh branch.
            if (String.Compare(action, "deleteline", true) == 0)
            {
                int artLineNo = MainClass.GetAttribute<int>("request", "lineno");
                if (quickOrder.bdFetchFirst() == ErrorCodes.NoError)
                {
                    do
                    {
                        // The row is matched on QuickOrderNo, the same number used in the request
                        // keys. Only the first match is deleted, and a new record is started in
                        // its place.
                        if (quickOrder.bdGetInt((int)QuickOrderFields.QuickOrderNo) == artLineNo)
                        {
                            quickOrder.bdDeleteRecord();

                            // Start a new record
                            quickOrder.bdInitNewRecord();

                            break;
                        }
                    }
                    while (quickOrder.bdFetchNext() == ErrorCodes.NoError);
                }
            }
            else if (String.Compare(action, "deleteall", true) == 0)
            {
                quickOrder.bdDeleteAll();
                quickOrder.bdRequeryFilterCondition();
            }
            else
            {
                // Without "refresh=true", a plain request changes nothing on the quick-order rows.
                if (MainClass.GetAttribute<string>("request", "refresh") == "true")
                {
                    _PostQuickOrderLines(quickOrder, bonus);
                }
            }
        }

        /// <summary>
        /// Method to post QuickOrder data
        /// </summary>
        private void _PostQuickOrderLines(BaseDataClass quickOrder, bool bonus)
        {
            if (quickOrder != null)
            {
                // Each entry is an array of article number, amount and buyer note, kept in the
                // order the articles first appear.
                List<object[]> orderlines = new List<object[]>();

                // Read order data from the request
                if (quickOrder.bdFetchFirst() == ErrorCodes.NoError)
                {
                    do
                    {
                        int lineNo = quickOrder.bdGetInt((int)QuickOrderFields.QuickOrderNo);

                        // Request keys are indexed by the row's QuickOrderNo, so row 4 reads
                        // "quickorder.artno[4]", "quickorder.amount[4]" and
                        // "quickorder.buyernote[4]". The amount is parsed with the site culture
                        // and defaults to 0.
                        string artNo = MainClass.GetAttribute<string>("request", "quickorder.artno[" + lineNo.ToString() + "]");
                        decimal amount = MainClass.GetAttribute<decimal>("request", "quickorder.amount[" + lineNo.ToString() + "]", 0, MainClass.Library.CultureInfo);
                        string buyerNote = MainClass.GetAttribute<string>("request", "quickorder.buyernote[" + lineNo.ToString() + "]");
                        // Rows with a zero or negative amount, or without an article number, are
                        // dropped.
                        if (amount > decimal.Zero && !String.IsNullOrEmpty(artNo))
                        {
                            // Add or merge in list
                            bool found = false;
                            foreach (object[] ol in orderlines)
                            {
                                if (String.Equals((string)ol[0], artNo, StringComparison.OrdinalIgnoreCase))
                                {
                                    found = true;
                                    // Rows for the same article, compared without case, are summed
                                    // into the first entry, which keeps that entry's buyer note
                                    // and spelling. For example, "a1" x2 (note "x") and "A1" x3
                                    // become one "a1" line x5 with note "x".
                                    ol[1] = (decimal)ol[1] + amount;
                                }
                            }

                            if (!found)
                            {
                                orderlines.Add(new object[] { artNo, amount, buyerNote });
                            }
                        }
                    }
                    while (quickOrder.bdFetchNext() == ErrorCodes.NoError);
                }

                // Update quickOrder
                quickOrder.bdDeleteAll();
                // The old rows are removed and requeried. The merged lines are then written in
                // turn, starting at the first record and advancing with bdFetchNext after each
                // one.
                quickOrder.bdRequeryFilterCondition();
                quickOrder.bdFetchFirst();

                foreach (object[] ol in orderlines)
                {
                    string artNo = (string)ol[0];
                    decimal amount = (decimal)ol[1];
                    string buyerNote = ol[2] as string;

                    // Each line is priced for its merged amount, using bonus prices when the bonus
                    // flag is set. The article name is looked up separately.
                    ArticlePrice artPrice = ErpServerCommon.GetAgreedPrice(artNo, amount, bonus);
                    object artName = ErpServerCommon.GetArticleValue("ArticleName", artNo, true);

                    // A line counts as valid only if both a price and a name were found. The price
                    // fields are filled from the agreed price, and RowError is reset to 0.
                    if (artPrice != null && artName != null)
                    {
                        quickOrder.bdSetValue((int)QuickOrderFields.BuyerNote, buyerNote);
                        quickOrder.bdSetValue((int)QuickOrderFields.Name, artName);
                        quickOrder.bdSetValue((int)QuickOrderFields.Price, artPrice.Price);
                        quickOrder.bdSetValue((int)QuickOrderFields.GrossPrice, artPrice.GrossPrice);
                        quickOrder.bdSetValue((int)QuickOrderFields.CustomerPrice, artPrice.CustomerPrice);
                        quickOrder.bdSetValue((int)QuickOrderFields.CustomerGrossPrice, artPrice.CustomerGrossPrice);
                        quickOrder.bdSetValue((int)QuickOrderFields.Artno, artNo);
                        quickOrder.bdSetValue((int)QuickOrderFields.Amount, amount);
                        quickOrder.bdSetValue((int)QuickOrderFields.IsBonusYesNo, bonus);
                        quickOrder.bdSetValue((int)QuickOrderFields.RowError, 0);
                    }
                    else
                    {
                        // An unknown article keeps the user's input with RowError 1 and sets
                        // ErrorValue 1 for the whole set. This is the state that blocks
                        // "check=true" in _ProcessUpdateQuickOrder.
                        quickOrder.bdSetValue((int)QuickOrderFields.BuyerNote, buyerNote);
                        quickOrder.bdSetValue((int)QuickOrderFields.Artno, artNo);
                        quickOrder.bdSetValue((int)QuickOrderFields.Amount, amount);
                        quickOrder.bdSetValue((int)QuickOrderFields.RowError, 1);
                        quickOrder.ErrorValue = 1;
                    }

                    quickOrder.bdFetchNext();
                }
            }
        }

        /// <summary>
        /// Check page access granted for active user
        /// </summary>
        private bool _IsPageAccessGranted(string page)
        {
            //Check if user has not logon
            if (MainClass.Library.IsGuest && page != null)
            {
                // Logged-on users and a null page always pass. Guests are judged by the two
                // configuration flags below.
                bool directOrder = Domain.Configuration.GeneralConfiguration.DirectOrder;
                bool openWebShop = Domain.Configuration.GeneralConfiguration.OpenWebShop;

                //Page denial for cart pages and orderstep1 when both directorder and openwebshop = False
                if (page.IndexOf("cart") > -1 || page == "orderstep1")
                {
                    if (!openWebShop && !directOrder)
                    {
                        return false;
                    }
                }
                //Page denial for orderstep1a, orderstep1b, orderstep2, orderstep2a, orderstep3 when directorder = False
                if (page == "orderstep1a" || page == "orderstep1b" || page == "orderstep2" ||
                    page == "orderstep2a" || page == "orderstep3")
                {
                    // The later checkout steps need direct ordering. An open shop alone still
                    // sends guests only as far as step 1 and the login redirect.
                    if (!directOrder)
                    {
                        return false;
                    }
                }
                //Page denial for OrderStatus, OrderHistory, ERPOrderstatus, ERPOrderHistory, Purchases and attestation
                if (page == "orderstatus" || page == "orderhistory" ||
                    page == "erporderstatus" || page == "erporderhistory" ||
                    page == "purchaselist" || page == "purchasecart" || page == "saveaspurchase" ||
                    page == "attestlist" || page == "attestcart")
                {
                    // Order history, purchase-list and attestation pages are never allowed for
                    // guests, whatever the configuration.
                    return false;
                }
                //Page denial for quickorder, bonusproducts, updatequickorder, updatebonusproducts when both directorder and openwebshop = False
                if (page == "quickorder" || page == "bonusproducts" || page == "updatequickorder" || page == "updatebonusproducts")
                {
                    if (!openWebShop && !directOrder)
                    {
                        return false;
                    }
                }
            }

            // Pages not listed above are allowed for guests.
            return true;
        }

        /// <summary>
        /// Send order confirmation to user
        /// </summary>
        public static void SendConfirmationEmail(BaseDataClass evvilixOrder, bool disableUserControlIncludes = false)
        {
            // The mail is built in memory, then serialized and handed to the messaging client, so
            // no SMTP connection is opened here.
            GeneralConfiguration cfg = Domain.Configuration.GeneralConfiguration;
            MailMessage mail = new MailMessage();

            try
            {
                // Optional e-mail copy action
                if (cfg.OrderCopy && !String.IsNullOrEmpty(cfg.OrderCopyEmail))
                {
                    foreach (string email in cfg.OrderCopyEmail.Split(new char[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        mail.Bcc.Add(email);
                    }
                }
            }
            catch (Exception e)
            {
                Logging.Log(LogContent.Critical, "Unable to add OrdeCopyEmail '" + cfg.OrderCopyEmail + "' to order confirmation e-mail.", e.ToString());
            }

            // CustomerName is used as the display name. CompanyEmail is used only when
            // ContactEmail is null, and an empty ContactEmail ends the method below.
            string contactName = evvilixOrder.bdGetString((int)EvvilixOrderFields.CustomerName);
            string contactEmail = evvilixOrder.bdGetString((int)EvvilixOrderFields.ContactEmail) ??
                evvilixOrder.bdGetString((int)EvvilixOrderFields.CompanyEmail);

            // Without a recipient the method logs and returns without sending, and callers get no
            // signal of this.
            if (String.IsNullOrEmpty(contactEmail))
            {
                Logging.LogError(Severity.Error, String.Format("Cannot send order confirmation for order {0}. Email is missing.", evvilixOrder.bdGetInt((int)EvvilixOrderFields.EvvilixOrderNo)));
                return;
            }

            // Sender and recipients
            mail.To.Add(new MailAddress(contactEmail, contactName));

            // The configured sender is used both as the From address and as part of the default
            // subject.
            mail.From = new MailAddress(cfg.SenderEmail, cfg.SenderName);

            string orderNo = evvilixOrder.bdGetString((int)EvvilixOrderFields.EvvilixOrderNo);

            // Subject
            if (String.IsNullOrEmpty(cfg.OrderSubject))
            {
                // Without a configured subject, the subject joins language text, the order number,
                // more language text and the sender address, in the form "<subject text> 1042
                // <from text> <sender>".
                mail.Subject = String.Format("{0} {1} {2} {3}",
                    Domain.MainClass.GetLanguageText("TXT_EMAIL_CONFIRMATION_SUBJECT"), orderNo,
                    Domain.MainClass.GetLanguageText("TXT_EMAIL_CONFIRMATION_FROM"), cfg.SenderEmail);
            }
            else
            {
                mail.Subject = cfg.OrderSubject;
            }

            // Body encoding
            mail.BodyEncoding = System.Text.Encoding.UTF8;

            // The flag picks how the bodies are rendered: through the MAILORDERTEXT and
            // MAILORDERHTML scripts, or by running the mailordertext and mailorderhtml modules of
            // main.aspx in the current request.
            if (disableUserControlIncludes)
            {
                // Text
                string mailOrderText = Domain.MainClass.ProcessScript("MAILORDERTEXT");

                // HTML
                string mailOrderHtml = Domain.MainClass.ProcessScript("MAILORDERHTML");

                // Text
                mail.AlternateViews.Add(AlternateView.CreateAlternateViewFromString(mailOrderText, System.Text.Encoding.UTF8, "text/plain"));

                // HTML
                mail.AlternateViews.Add(AlternateView.CreateAlternateViewFromString(mailOrderHtml, System.Text.Encoding.UTF8, "text/html"));

                // Attachments
                mail.Attachments.Add(Attachment.CreateAttachmentFromString(mailOrderHtml, String.Format("order_{0}_{1}.html", orderNo, contactName), System.Text.Encoding.UTF8, "text/html"));
            }
            else
            {
                // Text
                using (System.IO.StringWriter strWrtText = new System.IO.StringWriter())
                {
                    // Server.Execute writes the module's output into the writer. The output is
                    // copied out before the writer is disposed.
                    Domain.Server.Execute("~/main.aspx?module=mailordertext", strWrtText);
                    mail.AlternateViews.Add(AlternateView.CreateAlternateViewFromString(strWrtText.ToString(), System.Text.Encoding.UTF8, "text/plain"));
                }

                // HTML
                using (System.IO.StringWriter strWrtHtml = new System.IO.StringWriter())
                {
                    // The HTML output is used twice, as the HTML alternate view and as an
                    // attachment named "order_<no>_<name>.html", so it is buffered into a string
                    // once.
                    Domain.Server.Execute("~/main.aspx?module=mailorderhtml", strWrtHtml);

                    string orderHtml = strWrtHtml.ToString();

                    mail.AlternateViews.Add(AlternateView.CreateAlternateViewFromString(orderHtml, System.Text.Encoding.UTF8, "text/html"));

                    // Attachments
                    mail.Attachments.Add(Attachment.CreateAttachmentFromString(orderHtml, String.Format("order_{0}_{1}.html", orderNo, contactName), System.Text.Encoding.UTF8, "text/html"));
                }
            }

            // The mail is wrapped for serialization and sent with SendMessage, so no reply is
            // awaited or checked here.
            IMessageBody body = new MessageBody();
            body["Message"] = new SerializableMailMessage(mail);
            ((FusionClient)Domain.eShopClient).SendMessage(body, "Fusion.Mail", "SendMail");
        }

        /// <summary>
        /// Returns false for a null order, true when the order needs no attestation or the user has
        /// no positive limit, and otherwise compares the order's net total with the user's limit.
        /// </summary>
        private bool _AttestPurchaseLimit(BaseDataClass order)
        {
            if (order == null)
            {
                return false;
            }

            if (!order.bdGetBool((int)EvvilixOrderFields.RequireAttestation))
            {
                return true;
            }

            double userMaxLimit = MainClass.Library.WebUser.bdGetDouble((int)WebUserFields.PurchaseLimit);
            // A zero or negative PurchaseLimit means no limit applies.
            if (userMaxLimit <= 0)
            {
                return true;
            }

            double orderValue = order.bdGetDouble((int)EvvilixOrderFields.TotalNetAmount);

            // The limit is inclusive: with a limit of 5000, a net total of 5000 passes and 5000.01
            // fails.
            return (orderValue <= userMaxLimit);
        }
    }
}
