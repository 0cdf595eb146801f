using Galbemex.Payment.Terminal.Eu.Auriga.Service;

namespace Galbemex.Payment.Terminal.Psp.Posten
{
   /// <summary>
   /// Posten Terminal common methods and constants.
   /// </summary>
   internal static class Common
   {
      /// <summary>
      /// The current followup URl.
      /// </summary>
      public const string CurrentFollowupUri = "https://epayment.auriganet.eu:443/2009/09/23/admin/AdminService";

      /// <summary>
      /// The current terminal URl.
      /// </summary>
      public const string CurrentTerminalUri = "https://epayment.auriganet.eu/paypagegw";

      /// <summary>
      /// The current version of the terminal.
      /// </summary>
      public const int CurrentVersion = 3;

      /// <summary>
      /// Get a new webservice client.
      /// </summary>
      /// <param name="context">The terminal context.</param>
      /// <returns>A configured webservice client.</returns>
      public static AdminPortTypeClient GetWebServiceClient(TerminalContext context)
      {
         AdminPortTypeClient client = new AdminPortTypeClient();

         // The endpoint from configuration wins. The stored followup URL is used only when that
         // endpoint is empty.
         string endPoint = client.Endpoint.Address.Uri.ToString();
         if (string.IsNullOrEmpty(endPoint))
         {
            endPoint = context.TerminalPaymentMethodDetails.FollowupUrl;
         }

         // Demo mode rewrites production hosts to their test counterparts. Live mode does the
         // reverse, so one stored URL serves both modes.
         if (context.GeneralDetails.DemoMode)
         {
            endPoint = endPoint.Replace("https://pbv", "https://test.pbv").Replace("https://epayment", "https://test-epayment");
         }
         else
         {
            endPoint = endPoint.Replace("https://test.pbv", "https://pbv").Replace("https://test-epayment", "https://epayment");
         }

         client.Endpoint.Address = new System.ServiceModel.EndpointAddress(endPoint);
         return client;
      }

      /// <summary>
      /// Gets the request Url of the terminal.
      /// </summary>
      /// <param name="context">The terminal context.</param>
      /// <returns>Request Url.</returns>
      public static string GetTerminalUrl(TerminalContext context)
      {
         // An empty stored request URL falls back to the current terminal URL.
         string requestUrl = context.TerminalPaymentMethodDetails.RequestUrl;
         if (string.IsNullOrEmpty(requestUrl))
         {
            requestUrl = CurrentTerminalUri;
         }

         // This uses the same host swap as the web-service endpoint, so a live URL is switched to
         // test in demo mode and back again.
         if (context.GeneralDetails.DemoMode)
         {
            requestUrl = requestUrl.Replace("https://pbv", "https://test.pbv").Replace("https://epayment", "https://test-epayment");
         }
         else
         {
            requestUrl = requestUrl.Replace("https://test.pbv", "https://pbv").Replace("https://test-epayment", "https://epayment");
         }

         return requestUrl;
      }

      /// <summary>
      /// Gets the selected version of the terminal.
      /// </summary>
      /// <param name="context">The terminal context.</param>
      /// <returns>A version string.</returns>
      public static string GetTerminalVersion(TerminalContext context)
      {
         int version = context.TerminalPaymentMethodDetails.Version;
         // Stored versions below the current one are raised to it, so the provider never receives
         // an outdated protocol version. Higher values pass through unchanged.
         if (version < CurrentVersion)
         {
            version = CurrentVersion;
         }

         return version.ToString();
      }
   }
}
