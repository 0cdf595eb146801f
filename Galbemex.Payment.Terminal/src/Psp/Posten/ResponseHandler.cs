/*
 * Receives the gateway's answer to a payment, turns its parameters into a PaymentResponse on the
 * session's terminal context, and sends the shopper back to the shop. The answer is trusted only
 * if its MAC, computed over a fixed list of fields plus the merchant secret, matches and the order
 * reference equals the one sent. Only then is the status set and a void callback registered on the
 * context. That callback queries the gateway and either credits a settled payment or annuls an
 * open one through the admin web service client.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using System.Web.SessionState;
using Galbemex.Payment.Base;
using Galbemex.Payment.Terminal.Eu.Auriga.Service;
using Galbemex.Payment.Terminal.Exceptions;
using Galbemex.Payment.Terminal.Resources;

namespace Galbemex.Payment.Terminal.Psp.Posten
{
   public class ResponseHandler : IHttpHandler, IRequiresSessionState
   {
      public bool IsReusable
      {
         get
         {
            return true;
         }
      }

      /// <summary>
      /// Every outcome, success or failure, ends in a trace and a return to the shop's ReturnURL.
      /// </summary>
      public void ProcessRequest(HttpContext httpContext)
      {
         Utils.DisableCache(httpContext);

         TerminalContext terminalContext = TerminalContext.Current;

         try
         {
            // Request.Params merges query string, form, cookies and server variables, so the
            // gateway may answer by GET or POST.
            ProcessResponsePage(terminalContext, httpContext.Request.Params);
         }
         catch (Exception ex)
         {
            // Errors are stored on the context instead of being shown; the return page reads them
            // from there.
            terminalContext.Error = ex;
         }
         finally
         {
            // Always make a last trace
            terminalContext.Trace(httpContext);

            // If the session was expiring and we reactivated the session
            // We are now on the tempory /RETy or /ERRy page instead and
            // needs to get directly to the asp:control internal page

            if (Equals(httpContext.Items["Session-Reactivated"], "1"))
            {
               // Transfer keeps the current request and its form data while running the return
               // page on the server.
               httpContext.Server.Transfer(terminalContext.GeneralDetails.ReturnURL, true);
            }
            else
            {
               httpContext.Response.Redirect(terminalContext.GeneralDetails.ReturnURL, false);
            }
         }
      }

      public static void ProcessResponsePage(TerminalContext terminalContext, NameValueCollection responseParams)
      {
         // Every field is read up front; a missing field gives null, which the checksum and
         // messages below must tolerate.
         string merchant_id = responseParams["Merchant_id"];
         string version = responseParams["Version"];
         string customerRefno = responseParams["Customer_refno"];
         string transactionId = responseParams["Transaction_id"];
         string status = responseParams["Status"];
         string statusCode = responseParams["Status_code"];
         string authCode = responseParams["AuthCode"];
         string additionalSecurityCheck = responseParams["3DSec"];
         string batchId = responseParams["Batch_id"];
         string currency = responseParams["Currency"];
         string paymentMethod = responseParams["Payment_method"];
         string cardNum = responseParams["Card_num"];
         string cardType = responseParams["Card_type"];
         string riskScore = responseParams["Risk_score"];
         string expDate = responseParams["Exp_date"];
         string issuingBank = responseParams["Issuing_bank"];
         string ipCountry = responseParams["IP_country"];
         string issuingCountry = responseParams["Issuing_country"];
         string authorizedAmount = responseParams["Authorized_amount"];
         string feeAmount = responseParams["Fee_amount"];
         string mac = responseParams["MAC"];

         // Without the request this context started, there is nothing to match the answer to, so
         // no response is created.
         if (terminalContext.PaymentRequest == null)
         {
            throw new PaymentException("Invalid response. No associated request");
         }

         terminalContext.PaymentResponse = new PaymentResponse()
         {
            CreditCardVisibleNumber = null
         };

         // Determine credit card type
         if (terminalContext.PaymentRequest.TransactionType.HasFlag(TransactionTypes.CreditCard))
         {
            // Parsing is case-insensitive; a missing or unknown card type falls back to Unknown
            // instead of failing.
            try
            {
               terminalContext.PaymentResponse.CreditCardType = (CreditCardType)Enum.Parse(typeof(CreditCardType), cardType, true);
            }
            catch
            {
               terminalContext.PaymentResponse.CreditCardType = CreditCardType.Unknown;
            }
         }
         else
         {
            // Bank payments carry no card, so the type is None.
            terminalContext.PaymentResponse.CreditCardType = CreditCardType.None;
         }

         terminalContext.PaymentResponse.CreditCardVisibleNumber = cardNum;
         terminalContext.PaymentResponse.CreditCardExpireDate = expDate;
         terminalContext.PaymentResponse.TransactionId = transactionId;

         // Determine status code
         terminalContext.PaymentResponse.StatusCode = status + statusCode;
         // Status and code are joined, for example "A" and "0" give "A0"; nulls join as empty, so
         // the lookup key is never null. A code with no localized text gets a message with the raw
         // code, AuthCode and 3DSec values.
         terminalContext.PaymentResponse.StatusMessage = Resources.PostenCodes.ResourceManager.GetString(terminalContext.PaymentResponse.StatusCode, terminalContext.PaymentRequest.LanguageCulture) ??
                                                       String.Format("Code: {0}, AuthCode: {1}, 3DSec: {2}.", terminalContext.PaymentResponse.StatusCode, authCode, additionalSecurityCheck);

         // Check parameter checksum
         string calculatedMac = Utilities.ComputeMd5CheckSum(merchant_id, version, customerRefno, transactionId, status,
                                                             statusCode, authCode, additionalSecurityCheck, batchId, currency,
                                                             paymentMethod, cardNum, expDate, cardType, riskScore,
                                                             issuingBank, ipCountry, issuingCountry, authorizedAmount, feeAmount,
                                                             terminalContext.TerminalPaymentMethodDetails.MerchantSecret);

         // The checksum is compared ignoring case, since the gateway's MAC may differ in case from
         // the computed one.
         terminalContext.PaymentResponse.Validated = calculatedMac.Equals(mac, StringComparison.OrdinalIgnoreCase);

         // On a bad MAC only the message changes; no transaction status is set and no void is
         // registered.
         if (!terminalContext.PaymentResponse.Validated)
         {
            terminalContext.PaymentResponse.StatusMessage += " MAC validation failed.";
         }
         else
         {
            // A valid MAC with another order's reference is also not accepted; the message records
            // both references.
            if (String.Compare(customerRefno, terminalContext.PaymentRequest.InternalRef, StringComparison.OrdinalIgnoreCase) != 0)
            {
               terminalContext.PaymentResponse.StatusMessage += String.Format(" orderid mismatch. Sent '{0}', received '{1}'.",
                                                           terminalContext.PaymentRequest.InternalRef, customerRefno);
            }
            else
            {
               // Voiding is only offered for an answer that passed both checks.
               terminalContext.OnVoidTransaction = _VoidTransaction;
               // The void names the provider's transaction, which it reads from the request.
               terminalContext.PaymentRequest.TransactionId = transactionId;

               // Only "A0" counts as approved; the approved amount is taken from the request, not
               // from Authorized_amount.
               if (String.Equals(terminalContext.PaymentResponse.StatusCode, "A0", StringComparison.OrdinalIgnoreCase))
               {
                  terminalContext.PaymentResponse.TransactionStatus = TransactionStatus.Approved;
                  terminalContext.PaymentResponse.AuthorizedAmount = terminalContext.PaymentRequest.Amount;
               }
               else
               {
                  // Any other valid answer, including codes without a localized message, is a
                  // rejection.
                  terminalContext.PaymentResponse.TransactionStatus = TransactionStatus.Rejected;
               }
            }
         }
      }

      /// <summary>
      /// Cancels the payment behind this context through the admin web service and returns the
      /// result; the shared context's PaymentResponse is replaced only when the gateway confirms
      /// with "A0".
      /// </summary>
      private static PaymentResponse _VoidTransaction(TerminalContext terminalContext)
      {
         // Only contexts of the payment method with uid "posten" are handled.
         if (!terminalContext.TerminalPaymentMethodDetails.Uid.Equals("posten", StringComparison.OrdinalIgnoreCase))
         {
            throw new ParameterException("Invalid terminalContext uid. Cannot handle this context");
         }

         PaymentRequest paymentRequest = terminalContext.PaymentRequest;
         // Starts as Rejected so every failure path returns a rejection.
         PaymentResponse paymentResponse = new PaymentResponse { TransactionStatus = TransactionStatus.Rejected };

         try
         {
            // These checks throw into the general catch below, which turns them into a WEBFAULT
            // result with the check's message.
            if (string.IsNullOrEmpty(terminalContext.TerminalPaymentMethodDetails.MerchantId))
            {
               throw new NullParameterException("MerchantId", "Merchant id cannot be null or empty");
            }

            long merchantId;
            if (!long.TryParse(terminalContext.TerminalPaymentMethodDetails.MerchantId, out merchantId))
            {
               throw new NullParameterException("MerchantId", "Merchant id must be an integer value");
            }

            if (string.IsNullOrEmpty(paymentRequest.TransactionId))
            {
               throw new NullParameterException("TransactionId", "Transaction id is missing in payment request");
            }

            long transactionId;
            if (!long.TryParse(paymentRequest.TransactionId, out transactionId))
            {
               throw new NullParameterException("TransactionId", "Transaction id must be an integer value");
            }

            // The client's endpoint is switched between test and live hosts from the context's
            // demo mode.
            AdminPortTypeClient client = Common.GetWebServiceClient(terminalContext);

            // Query if the transaction got the correct status.
            string mac = Utilities.ComputeMd5CheckSum(merchantId, paymentRequest.InternalRef, terminalContext.TerminalPaymentMethodDetails.MerchantSecret);
            // The query is keyed by the order reference, signed over merchant id, reference and
            // secret.
            AdminExtendedResponse queryResponse = client.query(merchantId, paymentRequest.InternalRef, mac.ToLowerInvariant());

            // A payment the gateway reports as "A0" is refunded with a credit; any other status is
            // annulled instead.
            if (String.Equals((queryResponse.Status + queryResponse.StatusCode), "A0", StringComparison.OrdinalIgnoreCase))
            {
               // ToInt64 drops the fraction: 10.999 becomes 1099.9 and then 1099 minor units.
               long amount = decimal.ToInt64(terminalContext.PaymentRequest.Amount * 100);
               long vat = decimal.ToInt64(terminalContext.PaymentRequest.Vat * 100);
               mac = Utilities.ComputeMd5CheckSum(merchantId, transactionId, amount, vat, terminalContext.TerminalPaymentMethodDetails.MerchantSecret);
               AdminResponse response = client.credit(merchantId, transactionId, amount, vat, mac.ToLowerInvariant());
               paymentResponse.StatusCode = response.Status + response.StatusCode;
            }
            else
            {
               mac = Utilities.ComputeMd5CheckSum(merchantId, transactionId, terminalContext.TerminalPaymentMethodDetails.MerchantSecret);
               AdminResponse response = client.annul(merchantId, transactionId, mac.ToLowerInvariant());
               paymentResponse.StatusCode = response.Status + response.StatusCode;
            }

            // Same lookup as for payment answers, with the raw code as fallback text.
            paymentResponse.StatusMessage = Resources.PostenCodes.ResourceManager.GetString(paymentResponse.StatusCode, terminalContext.PaymentRequest.LanguageCulture) ??
                                            String.Format("Code: {0}. ", paymentResponse.StatusCode);

            if (String.Equals(paymentResponse.StatusCode, "A0", StringComparison.OrdinalIgnoreCase))
            {
               paymentResponse.AuthorizedAmount = paymentRequest.Amount;
               paymentResponse.TransactionStatus = TransactionStatus.Voided;
               paymentResponse.Validated = true;

               // On any other code the context keeps its existing response, and the rejection is
               // only returned.
               terminalContext.PaymentResponse = paymentResponse;
            }
         }
         catch (System.ServiceModel.FaultException<Exception> ex)
         {
            // Faults whose detail is an Exception are caught first so their detail message is
            // reported; anything else falls to the general catch.
            terminalContext.Error = new PaymentException(ex.Detail.Message, ex.Detail);

            paymentResponse.StatusMessage = ex.Detail.Message;
            paymentResponse.StatusCode = "WEBFAULT";
         }
         catch (Exception ex)
         {
            terminalContext.Error = new PaymentException(ex.Message, ex);

            paymentResponse.StatusMessage = ex.Message;
            paymentResponse.StatusCode = "WEBFAULT";
         }

         // The result is returned in every case, including after a fault.
         return paymentResponse;
      }
   }
}
