/*
 * Builds the page that sends a shopper to the payment gateway for this provider. On the first call
 * in a session it records where the gateway must answer, picks a card or bank gateway from the
 * configured request URL, and signs the field set with a checksum that includes the merchant
 * secret. It then writes an auto-submitting HTML form aimed at that URL. The same context is later
 * read by the response and cancel handlers, which depend on the URLs, transaction type and
 * validation hook set here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web;
using System.Web.SessionState;
using Galbemex.Payment.Base;

namespace Galbemex.Payment.Terminal.Psp.Posten
{
   /// <summary>
   /// Holds no instance state and reads everything from TerminalContext.Current, so one instance
   /// can serve many requests.
   /// </summary>
   public class RequestHandler : IHttpHandler, IRequiresSessionState
   {
      /// <summary>
      /// Prepare the request for the authorization
      /// </summary>
      /// <param name="httpContext">The current http context.</param>
      public void ProcessRequest(HttpContext httpContext)
      {
         Utils.DisableCache(httpContext);

         TerminalContext terminalContext = TerminalContext.Current;

         try
         {
            // The form was already written for this request but no response has arrived yet, so a
            // reload or second visit is refused rather than starting a second payment.
            if (terminalContext.PaymentRequest.Delivered && terminalContext.PaymentResponse == null)
            {
               // Token is allready used
               terminalContext.Error = new ApplicationException(Resources.Errors.TransactionAlreadyInitialized);

               // Passing false leaves the response running instead of ending it at once, so later
               // code still executes.
               httpContext.Response.Redirect(terminalContext.GeneralDetails.CancelURL, false);
            }
            else
            {
               // Both URLs must be stored before ProcessRequestPage runs, because the parameter
               // builders read them back from UserData.
               terminalContext.PaymentRequest.UserData["ResponseURL"] = Utils.BuildResponseUri(httpContext, terminalContext, "/response.aspx");
               terminalContext.PaymentRequest.UserData["CancelURL"] = Utils.BuildResponseUri(httpContext, terminalContext, "/cancel.aspx");

               httpContext.Response.Write(ProcessRequestPage(terminalContext));

               // Set only after the form is written; if building it throws, Delivered stays false
               // and the page can be loaded again.
               terminalContext.PaymentRequest.Delivered = true;
            }
         }
         catch (Exception ex)
         {
            // Any failure is kept on the context for the return page to report, and the shopper
            // goes back to the shop instead of the gateway.
            terminalContext.Error = ex;

            httpContext.Response.Redirect(terminalContext.GeneralDetails.ReturnURL, false);
         }
      }

      /// <summary>
      /// Process the request page.
      /// Generates the request to the terminal side from the request parameters.
      /// </summary>
      /// <param name="terminalContext">The terminal context.</param>
      /// <returns>HTML POST form as string.</returns>
      public static string ProcessRequestPage(TerminalContext terminalContext)
      {
         // Registers the check that a later request names the same order reference as this
         // context.
         terminalContext.OnValidateContext = _IsContextValid;

         // The transaction type is stored on the request, so the response handler can later tell a
         // card payment from a bank payment.
         terminalContext.PaymentRequest.TransactionType = _DetermineTransactionType(terminalContext);

         Dictionary<string, string> requestParams;

         // Card is tested first, then bank payment; if neither gateway flag is set, the request
         // fails with no payment method.
         if (terminalContext.PaymentRequest.TransactionType.HasFlag(TransactionTypes.CreditCard))
         {
            requestParams = _PreparePayPageGwRequestParams(terminalContext);
         }
         else if (terminalContext.PaymentRequest.TransactionType.HasFlag(TransactionTypes.DirectBankPayment))
         {
            requestParams = _PreparePaymentGwRequestParams(terminalContext);
         }
         else
         {
            throw new HttpException(Galbemex.Payment.Terminal.Resources.Errors.NoPaymentMethodDefined);
         }

         // Keys and Values of one dictionary enumerate in matching order, so each value lands in
         // the hidden field named by its key.
         return Utils.CreateHtmlPostRequest(requestParams.Keys, requestParams.Values, Common.GetTerminalUrl(terminalContext));
      }

      private static Dictionary<string, string> _PreparePayPageGwRequestParams(TerminalContext terminalContext)
      {
         Dictionary<string, string> requestParams = new Dictionary<string, string>();

         // Converts to minor units with banker's rounding: an amount of 12.345 becomes 1234.5 and
         // rounds to the even 1234, sent as "1234".
         string amount = decimal.Round(terminalContext.PaymentRequest.Amount * 100M, 0).ToString(CultureInfo.InvariantCulture);
         string vat = decimal.Round(terminalContext.PaymentRequest.Vat * 100M, 0).ToString(CultureInfo.InvariantCulture);

         requestParams.Add("Merchant_id", terminalContext.TerminalPaymentMethodDetails.MerchantId);
         requestParams.Add("Version", Common.GetTerminalVersion(terminalContext));
         requestParams.Add("Customer_refno", terminalContext.PaymentRequest.InternalRef);
         requestParams.Add("Currency", terminalContext.PaymentRequest.Currency);
         requestParams.Add("Amount", amount);
         requestParams.Add("VAT", vat);
         requestParams.Add("Payment_method", terminalContext.TerminalPaymentMethodDetails.SupportedPaymentMethod);       // Supported: A2C_MC_AMEX, A2C_VISA
         // Local server time to the minute, as a 12-digit string.
         requestParams.Add("Purchase_date", DateTime.Now.ToString("yyyyMMddHHmm"));
         requestParams.Add("Response_URL", terminalContext.PaymentRequest.UserData["ResponseURL"] as string);
         requestParams.Add("Goods_description", terminalContext.PaymentRequest.Description);
         // The three-letter language name in upper case, for example "ENG" for an English culture.
         requestParams.Add("Language", terminalContext.PaymentRequest.LanguageCulture.ThreeLetterISOLanguageName.ToUpperInvariant());
         requestParams.Add("Comment", terminalContext.PaymentRequest.Comment);
         string country = terminalContext.PaymentRequest.Customer.DeliveryCountry;
         // Country is sent only when a delivery country is known, so the checksum covers it only
         // then.
         if (!string.IsNullOrEmpty(country))
         {
            requestParams.Add("Country", country);
         }
         requestParams.Add("Cancel_URL", terminalContext.PaymentRequest.UserData["CancelURL"] as string);

         // The secret is added under a placeholder key so it is part of the values the checksum
         // covers, after every field.
         requestParams.Add("", terminalContext.TerminalPaymentMethodDetails.MerchantSecret);
         requestParams.Add("MAC", Utilities.ComputeMd5CheckSum(requestParams.Values).ToLowerInvariant());
         // The secret is removed again so it never appears in the posted form; the MAC entry
         // stays.
         requestParams.Remove("");

         return requestParams;
      }

      /// <summary>
      /// Builds the bank gateway fields the same way as the card gateway, but without Country.
      /// </summary>
      private static Dictionary<string, string> _PreparePaymentGwRequestParams(TerminalContext terminalContext)
      {
         Dictionary<string, string> requestParams = new Dictionary<string, string>();

         string amount = decimal.Round(terminalContext.PaymentRequest.Amount * 100M, 0).ToString(CultureInfo.InvariantCulture);
         string vat = decimal.Round(terminalContext.PaymentRequest.Vat * 100M, 0).ToString(CultureInfo.InvariantCulture);

         requestParams.Add("Merchant_id", terminalContext.TerminalPaymentMethodDetails.MerchantId);
         requestParams.Add("Version", Common.GetTerminalVersion(terminalContext));
         requestParams.Add("Customer_refno", terminalContext.PaymentRequest.InternalRef);
         requestParams.Add("Currency", terminalContext.PaymentRequest.Currency);
         requestParams.Add("Amount", amount);
         requestParams.Add("VAT", vat);
         requestParams.Add("Payment_method", terminalContext.TerminalPaymentMethodDetails.SupportedPaymentMethod);       // Supported: NORDEA, DNB, HANDELSBANKEN, etc
         requestParams.Add("Purchase_date", DateTime.Now.ToString("yyyyMMddHHmm"));
         requestParams.Add("Response_URL", terminalContext.PaymentRequest.UserData["ResponseURL"] as string);
         requestParams.Add("Goods_description", terminalContext.PaymentRequest.Description);
         // Unlike the card gateway, the language name is sent as the culture gives it, for example
         // "eng".
         requestParams.Add("Language", terminalContext.PaymentRequest.LanguageCulture.ThreeLetterISOLanguageName);
         requestParams.Add("Comment", terminalContext.PaymentRequest.Comment);

         requestParams.Add("", terminalContext.TerminalPaymentMethodDetails.MerchantSecret);
         requestParams.Add("MAC", Utilities.ComputeMd5CheckSum(requestParams.Values).ToLowerInvariant());
         requestParams.Remove("");

         return requestParams;
      }

      /// <summary>
      /// Determine if this is a gateway or a payment transaction. Possible uri's are:
      /// https://epayment.auriganet.eu/paymentgw   -- Debit Card, supports 9 swedish banks.
      /// https://epayment.auriganet.eu/paypagegw   -- Credit Card, supports Amex, Mastercard, Visa and Diners.
      /// </summary>
      /// <remarks>
      /// This is currently unsupported: 
      /// https://epayment.auriganet.eu/paymentgw/mobilewallet  -- Mobile Wallet, Coinify and Bitcoin support.
      /// </remarks>
      /// <param name="context">The terminal context.</param>
      /// <returns>The transaction type flags.</returns>
      private static TransactionTypes _DetermineTransactionType(TerminalContext context)
      {
         // Starts with no flags, so a URL with neither gateway path yields only the capture flag
         // set below.
         TransactionTypes result = TransactionTypes.None;
         // The path must appear after the start of the URL; "/paymentgw" is tested before
         // "/paypagegw".
         if (Common.GetTerminalUrl(context).IndexOf("/paymentgw") > 0)
         {
            result = TransactionTypes.DirectBankPayment;
         }
         else if (Common.GetTerminalUrl(context).IndexOf("/paypagegw") > 0)
         {
            result = TransactionTypes.CreditCard;
         }

         // Determine all the flags. (sale and authorization) 
         if (context.TerminalPaymentMethodDetails.AutoCapture)
         {
            result |= TransactionTypes.Sale;
         }
         else
         {
            result |= TransactionTypes.Authorize;
         }

         return result;
      }

      /// <summary>
      /// Validate that the requested context is the valid context for our session.
      /// </summary>
      /// <param name="httpContext">The http context.</param>
      /// <param name="terminalContext">The requested terminal context.</param>
      /// <returns>True if the context is valid.</returns>
      private static bool _IsContextValid(HttpContext httpContext, TerminalContext terminalContext)
      {
         // A missing request or context counts as invalid rather than throwing.
         if (httpContext == null || httpContext.Request == null) return false;
         if (terminalContext == null || terminalContext.PaymentRequest == null) return false;

         // Matches the gateway's Customer_refno against the stored order reference, ignoring case.
         return string.Equals(httpContext.Request.Params["Customer_refno"], terminalContext.PaymentRequest.InternalRef, StringComparison.OrdinalIgnoreCase);
      }

      public bool IsReusable
      {
         get
         {
            return true;
         }
      }
   }
}
