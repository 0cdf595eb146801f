using Galbemex.Payment.Terminal.No.Bbs.Service;

namespace Galbemex.Payment.Terminal.Psp.Bbs
{
   /// <summary>
   /// Bbs Terminal common methods and constants.
   /// </summary>
   public static class Common
   {
      /// <summary>
      /// The current terminal URl.
      /// </summary>
      public const string CurrentTerminalUri = "https://epayment.bbs.no/epay/default.aspx";

      /// <summary>
      /// The current followup URl.
      /// </summary>
      public const string CurrentFollowupUri = "https://epayment.bbs.no/Netaxept.svc";

      /// <summary>
      /// The current version of the terminal.
      /// </summary>
      public const int CurrentVersion = 2;

      /// <summary>
      /// Get a new webservice client.
      /// </summary>
      /// <param name="context">The terminal context.</param>
      /// <returns>A configured webservice client.</returns>
      public static NetaxeptClient GetWebService(TerminalContext context)
      {
         NetaxeptClient client = new NetaxeptClient();

         // As with the other provider, the configured endpoint wins and the stored followup URL is
         // used only when it is empty.
         string endPoint = client.Endpoint.Address.Uri.ToString();
         if (string.IsNullOrEmpty(endPoint))
         {
            endPoint = context.TerminalPaymentMethodDetails.FollowupUrl;
         }

         // Demo mode switches to the test host, and live mode switches back. This swaps bare host
         // fragments, so any path or query containing the fragment changes too.
         endPoint = context.GeneralDetails.DemoMode ? endPoint.Replace("epayment.bbs", "epayment-test.bbs") : endPoint.Replace("epayment-test.bbs", "epayment.bbs");
         client.Endpoint.Address = new System.ServiceModel.EndpointAddress(endPoint);
         return client;
      }

      /// <summary>
      /// Gets the request Url of the terminal.
      /// </summary>
      /// <param name="context">The terminal context.</param>
      /// <param name="merchantId">The numeric part of the merchantId.</param>
      /// <param name="transactionId">The numeric part of the transactionId.</param>
      /// <returns>Request Url.</returns>
      public static string GetTerminalUrl(TerminalContext context, string merchantId, string transactionId)
      {
         string requestUrl = context.TerminalPaymentMethodDetails.RequestUrl;
         if (string.IsNullOrEmpty(requestUrl))
         {
            requestUrl = CurrentTerminalUri;
         }

         string url = context.GeneralDetails.DemoMode ? requestUrl.Replace("https://epayment.bbs", "https://epayment-test.bbs") : requestUrl.Replace("https://epayment-test.bbs", "https://epayment.bbs");

         // The ids are inserted without URL encoding, so they must already be safe for a query
         // string.
         return string.Format("{0}?merchantId={1}&transactionId={2}", url, merchantId, transactionId);
      }
   }
}
