/*
 * Completes a BBS payment when the gateway sends the customer back. ProcessRequest reads
 * TransactionID and ResponseCode. "Cancel" or "99" marks a cancel. Otherwise ExecuteTransaction
 * queries the transaction, checks its id against the one stored at registration, maps the card
 * type, and runs a SALE or AUTH process call, writing into the context's PaymentResponse. On
 * approval the context's OnVoidTransaction is set to _VoidTransaction, which later annuls an
 * uncaptured authorization or credits a fully captured one. Every outcome of ProcessRequest ends
 * in its finally block, which traces and redirects.
 */
using System;
using System.Diagnostics;
using System.Web;
using System.Web.SessionState;
using Galbemex.Payment.Terminal.No.Bbs.Service;
using Galbemex.Payment.Terminal.Exceptions;
using Galbemex.Payment.Terminal.Resources;
using Service = Galbemex.Payment.Terminal.No.Bbs.Service;

namespace Galbemex.Payment.Terminal.Psp.Bbs
{
	
	public class ResponseHandler : IHttpHandler, IRequiresSessionState
	{

		#region IHttpHandler Members

		/// <summary>
		/// The class holds no fields, and per-request state lives on TerminalContext.Current, so
		/// one instance can be shared.
		/// </summary>
		public bool IsReusable {
            get { return true; }
        }

		public void ProcessRequest(HttpContext httpContext) {
            Utils.DisableCache(httpContext);
            TerminalContext terminalContext = TerminalContext.Current;

            // This is read in the finally block. It stays false when an exception is thrown, so
            // errors are redirected to the return URL and not to the cancel URL.
            bool isCanceled = false;
            try {
                // A fresh response is created first, so ExecuteTransaction and the catch blocks
                // below have something to write into.
                terminalContext.PaymentResponse = new PaymentResponse();

                // Request.Params searches the query string, form, cookies and server variables, so
                // these values can arrive by GET or POST.
                string transactionId = httpContext.Request.Params["TransactionID"];
                string returnCode = httpContext.Request.Params["ResponseCode"];
                // A cancel runs no query or process call, and the response stays as the empty
                // object created above.
                if (string.Equals(returnCode, "Cancel", StringComparison.OrdinalIgnoreCase) || string.Equals(returnCode, "99")) {
                    isCanceled = true;
                }
                else {
                    ExecuteTransaction(terminalContext, transactionId);
                }
            }
            catch (PaymentException) {
                // A PaymentException leaves the Error and status code as they are. The finally
                // block still traces and redirects.
                return;
            }
            catch (Exception e) {
                // The return below still runs the finally block, so this failure also goes to the
                // return URL.
                terminalContext.Error = new PaymentException("Bbs.RequestHandler[ProcessRequest], " + e.Message, e);
                terminalContext.PaymentResponse.StatusMessage = e.Message;
                terminalContext.PaymentResponse.StatusCode = Errors.TerminalGenericExceptionCode + "-PRES";
                return;
            }
            finally {
                // Tracing runs on success, cancel and error alike, before the redirect.
                terminalContext.Trace(httpContext);

                // redirect to return url or cancel url
			    string url = !isCanceled ? terminalContext.GeneralDetails.ReturnURL : (httpContext.Session["TerminalCancelUrl"] as string ?? terminalContext.GeneralDetails.CancelURL);
                // On cancel, the session value "TerminalCancelUrl" is used before
                // GeneralDetails.CancelURL.
                httpContext.Response.Redirect(url, false);
            }
		}

        #endregion IHttpHandler Members

        #region Transaction Routine

        /// <summary>
        /// Validates and settles the transaction the gateway reported back. Every exception is
        /// caught here. Only the approved path returns early, so every other outcome, including a
        /// non-OK process reply, ends with TransactionStatus Rejected at the end.
        /// </summary>
        public static void ExecuteTransaction(TerminalContext terminalContext, string transactionId) {
            var request = terminalContext.PaymentRequest;
            var response = terminalContext.PaymentResponse;
            try {
                // These are reset first, so a failure before the id check leaves Validated false
                // and the status Unknown until the final Rejected.
                response.Validated = false;
                response.TransactionStatus = TransactionStatus.Unknown;

                NetaxeptClient client = Common.GetWebService(terminalContext);
                string merchantId = terminalContext.TerminalPaymentMethodDetails.MerchantId;
                string merchantSecret = terminalContext.TerminalPaymentMethodDetails.MerchantSecret;

                // The query uses the id from the request parameters. The check below compares it
                // with the id stored at registration.
                var queryResponse = (PaymentInfo)client.Query(merchantId, merchantSecret, new QueryRequest() { TransactionId = transactionId });

                // check transaction id
                if (!request.TransactionId.Equals(queryResponse.TransactionId)) {
                    // Whichever catch below takes this exception, the status code ends in "-EXTRA"
                    // and the status is Rejected.
                    throw new Exceptions.SecurityException(
                        "Bbs.RequestHandler[ExecuteTransaction]. Transaction mismatch, Customer IP: " + queryResponse.CustomerInformation.IP + "[" + queryResponse.SecurityInformation.CustomerIPCountry + "]" +
                        ", expected: " + request.TransactionId + ", received: " + queryResponse.TransactionId);
                }

                // Validated stays true even if the process call below fails.
                response.Validated = true;
                // Unrecognised payment method names map to Unknown. BankAxess maps to None, which
                // switches the transaction type below.
                switch (queryResponse.CardInformation.PaymentMethod) {
                    // currently connector does not support getting back the used bank service, yet
                    case "BankAxess": response.CreditCardType = CreditCardType.None; break;

                    case "Visa": response.CreditCardType = CreditCardType.Visa; break;
                    case "MasterCard": response.CreditCardType = CreditCardType.MasterCard; break;
                    case "AmericanExpress": response.CreditCardType = CreditCardType.AmericanExpress; break;
                    case "DinersClubInternational": response.CreditCardType = CreditCardType.DinnersClub; break;
                    case "Maestro": response.CreditCardType = CreditCardType.Dankort; break;
                    case "Dankort": response.CreditCardType = CreditCardType.Dankort; break;
                    default: response.CreditCardType = CreditCardType.Unknown; break;
                }

                response.CreditCardVisibleNumber = queryResponse.CardInformation.MaskedPAN;
                response.CreditCardExpireDate = queryResponse.CardInformation.ExpiryDate;

                // None marks a bank payment: the CreditCard flag is swapped for DirectBankPayment
                // and Sale or Authorize is kept. For example, CreditCard|Sale (9) becomes
                // DirectBankPayment|Sale (10).
                if (response.CreditCardType == CreditCardType.None) {
                    request.TransactionType &= ~TransactionTypes.CreditCard;
                    request.TransactionType |= TransactionTypes.DirectBankPayment;
                }

                // The Sale flag comes from AutoCapture in RequestHandler. Without it the operation
                // is "AUTH".
                string operation = (request.TransactionType.HasFlag(TransactionTypes.Sale) ? "SALE" : "AUTH");

                // This uses the same validated transaction id and the same minor-unit amount
                // formula as registration.
                var processResponse = client.Process(merchantId, merchantSecret, new ProcessRequest() {
                    Operation = operation,
                    TransactionId = transactionId,
                    TransactionReconRef = request.InternalRef,
                    TransactionAmount = Math.Round(request.Amount * 100M, 0).ToString(System.Globalization.CultureInfo.InvariantCulture)
                });

                // Only "OK", in any case, approves. The early return skips the final Rejected, and
                // the status code holds the authorization id.
                if (string.Equals(processResponse.ResponseCode, "OK", StringComparison.OrdinalIgnoreCase)){
                    response.TransactionStatus = TransactionStatus.Approved;
                    response.StatusCode = processResponse.AuthorizationId;
                    response.StatusMessage = operation + "-OK. " + processResponse.ResponseText;
                    response.TransactionId = processResponse.TransactionId;
                    response.AuthorizedAmount = request.Amount;
                    // The void handler is installed only after an approved payment.
                    terminalContext.OnVoidTransaction = _VoidTransaction;
                    return;
                }

                // A non-OK reply falls through to the final line and is rejected.
                response.StatusCode = Errors.BbsGenericExceptionCode + '-' + processResponse.ResponseCode + '-' + processResponse.ResponseSource;
                response.StatusMessage = processResponse.ResponseText;

            }
            catch (System.ServiceModel.FaultException<Service.SecurityException> e) {
                // An authentication fault has no catch of its own here, so it reaches the general
                // catch and gets "-EXTRA".
                terminalContext.Error = new Exceptions.SecurityException(e.Message, e);
                response.StatusMessage = e.Message;
                response.StatusCode = Errors.BbsSecurityExceptionCode;
            }
            catch (System.ServiceModel.FaultException<BBSException> e) {
                terminalContext.Error = new PaymentGatewayException(e.Message, e);
                response.StatusMessage = e.Message;
                response.StatusCode = Errors.BbsGenericExceptionCode + '-' + e.Detail.Result.ResponseCode + '-' + e.Detail.Result.ResponseSource;
            }
            catch (PaymentException e) {
                // A PaymentException is stored as it is, not wrapped.
                terminalContext.Error = e;
                response.StatusMessage = e.Message;
                response.StatusCode = Errors.TerminalGenericExceptionCode + "-EXTRA";
            }
            catch (Exception e) {
                terminalContext.Error = new PaymentException("Bbs.RequestHandler[ExecuteTransaction], " + e.Message, e);
                response.StatusMessage = e.Message;
                response.StatusCode = Errors.TerminalGenericExceptionCode + "-EXTRA";
            }
            // Reached by every path except approval.
            response.TransactionStatus = TransactionStatus.Rejected;
        }

        #endregion Transaction Routine

        #region VoidTransaction Routine

        /// <summary>
        /// Reverses the stored transaction. If nothing is captured and the transaction is
        /// authorized and not annulled, the operation is ANNUL. If nothing is credited and the
        /// captured amount equals the order amount, the operation is CREDIT. The amounts are
        /// compared as strings, for example "10000" == "10000". When neither case holds, no process
        /// call is made but the result is still marked Voided.
        /// </summary>
        private static PaymentResponse _VoidTransaction(TerminalContext terminalContext) {
            // These two checks run outside the try, so their exceptions reach the caller instead
            // of being turned into a response.
            if (!terminalContext.TerminalPaymentMethodDetails.Uid.Equals("bbs", StringComparison.OrdinalIgnoreCase)) {
                throw new ParameterException("Invalid terminalContext uid. Cannot handle this context");
            }

            if (string.IsNullOrEmpty(terminalContext.TerminalPaymentMethodDetails.MerchantId)) {
                throw new NullParameterException("MerchantId", "Merchant id cannot be null or empty");
            }

            var request = terminalContext.PaymentRequest;
            // The response starts Rejected, so every failure path returns Rejected.
            var response = new PaymentResponse() {
                TransactionStatus = TransactionStatus.Rejected
            };
            try {

                NetaxeptClient client = Common.GetWebService(terminalContext);
                string merchantId = terminalContext.TerminalPaymentMethodDetails.MerchantId;
                string merchantSecret = terminalContext.TerminalPaymentMethodDetails.MerchantSecret;
                // This uses the id stored on the request from registration, not a value from the
                // browser.
                string transactionId = request.TransactionId;

                var queryResponse = (PaymentInfo)client.Query(merchantId, merchantSecret, new QueryRequest() { TransactionId = transactionId });
                string operation = null;
                if (queryResponse.Summary.AmountCaptured == "0" && queryResponse.Summary.Authorized && !queryResponse.Summary.Annulled) {
                    operation = "ANNUL";
                }
                else if (queryResponse.Summary.AmountCredited == "0" && queryResponse.Summary.AmountCaptured == queryResponse.OrderInformation.Amount) {
                    operation = "CREDIT";
                }

                // With no operation, for example when the transaction is already annulled, the
                // code goes straight to marking it Voided.
                if (operation != null) {
                    var processResponse = client.Process(merchantId, merchantSecret, new ProcessRequest() {
                        Operation = operation,
                        TransactionId = transactionId,
                        TransactionAmount = Math.Round(request.Amount * 100M, 0).ToString(System.Globalization.CultureInfo.InvariantCulture)
                    });
                    // A non-OK reply returns a Rejected response and leaves the context's
                    // PaymentResponse unchanged.
                    if (!string.Equals(processResponse.ResponseCode, "OK", StringComparison.OrdinalIgnoreCase)) {
                        response.StatusCode = Errors.BbsGenericExceptionCode + '-' + processResponse.ResponseCode + '-' + processResponse.ResponseSource;
                        response.StatusMessage = processResponse.ResponseText;
                        return response;
                    }
                    response.StatusCode = processResponse.AuthorizationId;
                    response.StatusMessage = operation + "-OK. " + processResponse.ResponseText;
                }

                response.TransactionId = transactionId;
                response.AuthorizedAmount = request.Amount;
                response.TransactionStatus = TransactionStatus.Voided;
                response.Validated = true;
                // The context's PaymentResponse is replaced only on this success path. Failures
                // return their response without storing it.
                terminalContext.PaymentResponse = response;

            }
            catch (System.ServiceModel.FaultException<Service.AuthenticationException> e) {
                terminalContext.Error = new Exceptions.AuthenticationException(e.Message, e);
                response.StatusMessage = e.Message;
                response.StatusCode = Errors.BbsAuthenticationExceptionCode;
            }
            catch (System.ServiceModel.FaultException<Service.SecurityException> e) {
                terminalContext.Error = new Exceptions.SecurityException(e.Message, e);
                response.StatusMessage = e.Message;
                response.StatusCode = Errors.BbsSecurityExceptionCode;
            }
            catch (System.ServiceModel.FaultException<BBSException> e) {
                terminalContext.Error = new PaymentGatewayException(e.Message, e);
                response.StatusMessage = e.Message;
                response.StatusCode = Errors.BbsGenericExceptionCode + '-' + e.Detail.Result.ResponseCode + '-' + e.Detail.Result.ResponseSource;
            }
            catch (Exception e) {
                terminalContext.Error = new PaymentException("Bbs.RequestHandler[VoidTransaction], " + e.Message, e);
                response.StatusMessage = e.Message;
                response.StatusCode = Errors.TerminalGenericExceptionCode + "-EXTRA";
            }
            return response;
        }

        #endregion VoidTransaction Routine

    }

}
