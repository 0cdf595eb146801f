/*
 * Starts a BBS payment and redirects the browser to the gateway's payment form. ProcessRequest
 * reads TerminalContext.Current and picks sale or authorize from the AutoCapture setting. It
 * stores the response URL in the request's user data, then calls Setup. Setup uses
 * CreateRegisterRequest to register the transaction with the Netaxept client and returns the
 * terminal URL. Delivered is set only after registration succeeds. Service faults and other errors
 * become an Error and a PaymentResponse on the context, and the browser is then sent to the return
 * URL.
 */
using System;
using System.Web;
using System.Web.SessionState;
using Galbemex.Payment.Terminal.No.Bbs.Service;
using Galbemex.Payment.Terminal.Exceptions;
using Galbemex.Payment.Terminal.Resources;
using Service = Galbemex.Payment.Terminal.No.Bbs.Service;

namespace Galbemex.Payment.Terminal.Psp.Bbs
{
    /// <summary>
    /// Creates a request to BBS and redirects customer
    /// to the payment form
    /// </summary>
	public class RequestHandler : IHttpHandler, IRequiresSessionState
	{
        #region IHttpHandler Members

		/// <summary>
		/// The class holds no fields, and all per-request data goes through
		/// TerminalContext.Current, so one instance can serve many requests.
		/// </summary>
		public bool IsReusable {
			get { return true; }
		}

		public void ProcessRequest(HttpContext httpContext) {
            Utils.DisableCache(httpContext);
            TerminalContext terminalContext = TerminalContext.Current;
            try {
                // A request that is already delivered but has no response has already been
                // registered with the gateway. The error is recorded and the customer goes to the
                // cancel URL instead of registering a second time.
                if (terminalContext.PaymentRequest.Delivered && terminalContext.PaymentResponse == null) {
                    terminalContext.Error = new PaymentException(Errors.TransactionAlreadyInitialized);
                    httpContext.Response.Redirect(terminalContext.GeneralDetails.CancelURL, false);
                    return;
                }

                // Sale is set here, and the response handler later sends it as operation "SALE".
                // Authorize becomes "AUTH".
                if (terminalContext.TerminalPaymentMethodDetails.AutoCapture) {
                    terminalContext.PaymentRequest.TransactionType = TransactionTypes.CreditCard | TransactionTypes.Sale;
                } else {
                    terminalContext.PaymentRequest.TransactionType = TransactionTypes.CreditCard | TransactionTypes.Authorize;
                }

                // NullParameterException is caught by the final general catch below, so it ends
                // with status code TerminalGenericExceptionCode + "-REQ" and a redirect to the
                // return URL.
                if (string.IsNullOrEmpty(terminalContext.TerminalPaymentMethodDetails.MerchantId)) {
                    throw new NullParameterException("MerchantId", "Merchant id cannot be null or empty");
                }

                // This must run before Setup, because CreateRegisterRequest reads this entry as
                // the terminal RedirectUrl, where the gateway sends the customer back.
                terminalContext.PaymentRequest.UserData["ResponseURL"] = Utils.BuildResponseUri(httpContext, terminalContext, "/response.aspx");

                string url = Setup(terminalContext);
                // Delivered is set only after Setup returns. If Setup throws, Delivered stays
                // false.
                terminalContext.PaymentRequest.Delivered = true;
                // Redirect with endResponse false does not stop the request, so the return below
                // is needed to skip the redirect to ReturnURL at the end.
                httpContext.Response.Redirect(url, false);

                return;
            }
            catch (System.ServiceModel.FaultException<Service.AuthenticationException> e) {
                terminalContext.Error = new Exceptions.AuthenticationException(e.Message, e);
                terminalContext.PaymentResponse = new PaymentResponse() { StatusMessage = e.Message, StatusCode = Errors.BbsAuthenticationExceptionCode };
            }
            catch (System.ServiceModel.FaultException<Service.SecurityException> e) {
                terminalContext.Error = new Exceptions.SecurityException(e.Message, e);
                terminalContext.PaymentResponse = new PaymentResponse() { StatusMessage = e.Message, StatusCode = Errors.BbsSecurityExceptionCode };
            }
            catch (System.ServiceModel.FaultException<ValidationException> e) {
                terminalContext.Error = new Exceptions.ParameterException(e.Message, e);
                terminalContext.PaymentResponse = new PaymentResponse() { StatusMessage = e.Message, StatusCode = Errors.BbsValidationExceptionCode };
            }
            catch (System.ServiceModel.FaultException<BBSException> e) {
                terminalContext.Error = new Exceptions.PaymentGatewayException(e.Message, e);
                // The status code joins the generic BBS code, the gateway's response code and the
                // response source with '-'.
                terminalContext.PaymentResponse = new PaymentResponse() { StatusMessage = e.Message, StatusCode = Errors.BbsGenericExceptionCode + '-' + e.Detail.Result.ResponseCode + '-' + e.Detail.Result.ResponseSource };
            }
            catch (System.ServiceModel.FaultException e) {
                // FaultException<T> derives from FaultException, so this untyped catch has to come
                // after the typed ones.
                terminalContext.Error = new Exceptions.PaymentGatewayException(e.Message, e);
                terminalContext.PaymentResponse = new PaymentResponse() { StatusMessage = e.Message, StatusCode = Errors.BbsGenericExceptionCode + "-REQ-FAULT" };
            }
            catch (Exception e) {
                terminalContext.Error = new PaymentException("Bbs.RequestHandler[SetupRequest], " + e.Message, e);
                terminalContext.PaymentResponse = new PaymentResponse() { StatusMessage = e.Message, StatusCode = Errors.TerminalGenericExceptionCode + "-REQ" };
            }

            // Every caught failure ends here. The Error and PaymentResponse just set on the
            // context carry the outcome to the return page.
            httpContext.Response.Redirect(terminalContext.GeneralDetails.ReturnURL, false);
        }

        #endregion IHttpHandler Members

        #region Init Routine

        /// <summary>
        /// Registers the transaction and returns the gateway terminal URL. A
        /// UniqueTransactionIdException clears TransactionId and calls Setup again, so
        /// CreateRegisterRequest generates a new id. There is no retry limit: it repeats for as
        /// long as the service reports a duplicate. Other faults go to the caller.
        /// </summary>
        public static string Setup(TerminalContext terminalContext) {
            NetaxeptClient client = Common.GetWebService(terminalContext);
            RegisterRequest request = CreateRegisterRequest(terminalContext);
            try {

                string merchantId = terminalContext.TerminalPaymentMethodDetails.MerchantId;
                string merchantSecret = terminalContext.TerminalPaymentMethodDetails.MerchantSecret;

                var response = client.Register(merchantId, merchantSecret, request);
                // The id returned by the service is stored, and ResponseHandler.ExecuteTransaction
                // later compares it with the queried transaction.
                terminalContext.PaymentRequest.TransactionId = response.TransactionId;
                return Common.GetTerminalUrl(terminalContext, merchantId, response.TransactionId);
            }
            catch (System.ServiceModel.FaultException<UniqueTransactionIdException>) {

                // retry with different transaction id
                terminalContext.PaymentRequest.TransactionId = null;
                return Setup(terminalContext);
            }
        }

        /// <summary>
        /// Creates Bbs API  request object
        /// </summary>
        private static RegisterRequest CreateRegisterRequest(TerminalContext terminalContext) {

            // Amounts are sent in minor units: Amount × 100 is rounded to a whole number with
            // banker's rounding and formatted invariantly. For example, 12.50 becomes "1250" and
            // 12.345 becomes "1234".
            PaymentRequest paymentRequest = terminalContext.PaymentRequest;
            // Any language ending in "no" in any case, such as "nb-NO", becomes "no_NO". Other
            // languages only swap '-' for '_', so "en-US" becomes "en_US".
            string language = paymentRequest.Language.EndsWith("no", StringComparison.OrdinalIgnoreCase) ? "no_NO" : paymentRequest.Language.Replace('-', '_'); 
            // An empty or missing ServiceType becomes "B" in the request below.
            string serviceType = terminalContext.TerminalPaymentMethodDetails["ServiceType"] as string;

            // special handling for transaction id, when null
            // generate hex id from transaction ref and current time ticks
            if (string.IsNullOrWhiteSpace(paymentRequest.TransactionId)) {
                // The generated id is the hex hash of the tick count followed by the hex hash of
                // InternalRef. A negative hash prints as eight hex digits, for example -1 becomes
                // "ffffffff".
                var tref = paymentRequest.InternalRef.GetHashCode().ToString("x");
                // The tick part changes between calls, so a retry after a duplicate-id fault gets
                // a different id.
                var ttick = DateTime.UtcNow.Ticks.GetHashCode().ToString("x");
                paymentRequest.TransactionId = ttick + tref;
            }

            // build request
            RegisterRequest request = new RegisterRequest() {
                Description = paymentRequest.Description,
                ServiceType = (string.IsNullOrEmpty(serviceType) ? "B" : serviceType),
                TransactionId = paymentRequest.TransactionId,
                TransactionReconRef = paymentRequest.InternalRef,
                Order = new Service.Order() {
                    Amount = Math.Round(paymentRequest.Amount * 100M, 0).ToString(System.Globalization.CultureInfo.InvariantCulture),
                    CurrencyCode = paymentRequest.Currency,
                    OrderNumber = paymentRequest.InternalRef
                },
                Terminal = new Service.Terminal() {
                    OrderDescription = paymentRequest.Description,
                    Language = language,
                    RedirectUrl = paymentRequest.UserData["ResponseURL"] as string,
                    PaymentMethodList = terminalContext.TerminalPaymentMethodDetails.SupportedPaymentMethod
                },
                Environment = new Service.Environment() {
                    WebServicePlatform = "WCF",
                    Language = "C#"
                },
                Customer = new Service.Customer() {
                    Email = paymentRequest.Customer.Email,
                    PhoneNumber = paymentRequest.Customer.Phone,
                    CustomerNumber = paymentRequest.Customer.Number,
                    LastName = paymentRequest.Customer.Name,
                    Country = paymentRequest.Customer.DeliveryCountry
                }
            };

            // The request's RedirectUrl is the ResponseURL that ProcessRequest stored before
            // calling Setup.
            return request;
        }

        #endregion Init Routine
    }

}
