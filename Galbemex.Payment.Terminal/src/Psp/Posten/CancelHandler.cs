using System;
using System.Collections.Specialized;
using System.Text;
using System.Web;
using System.Web.SessionState;

namespace Galbemex.Payment.Terminal.Psp.Posten
{
   /// <summary>
   /// Session state is required because TerminalContext.Current is read from it.
   /// </summary>
   public class CancelHandler : IHttpHandler, IRequiresSessionState
   {
      /// <summary>
      /// Set up the return to merchant webshop without any MAC checking
      /// </summary>
      /// <param name="httpContext">The current http context.</param>
      public void ProcessRequest(HttpContext httpContext)
      {
         Utils.DisableCache(httpContext);

         // The echo path writes the query string back as plain text. The nosniff header keeps
         // browsers from treating that reflected text as HTML or script.
         if (httpContext.Request.CurrentExecutionFilePath.EndsWith("echo.aspx", StringComparison.OrdinalIgnoreCase))
         {
            httpContext.Response.ContentType = "text/plain";
            httpContext.Response.AppendHeader("X-Content-Type-Options", "nosniff");
            httpContext.Response.Write(ProcessEchoPage(httpContext.Request.QueryString));
         }
         else
         {
            TerminalContext terminalContext = TerminalContext.Current;

            // Passing false skips ending the response, so no ThreadAbortException is raised here.
            httpContext.Response.Redirect(terminalContext.GeneralDetails.CancelURL, false);
         }
      }

      /// <summary>
      /// Process the echo page.
      /// Generates a new response page from all request parameters (querystring only).
      /// </summary>
      /// <param name="requestParams">The request parameters.</param>
      /// <returns>The parameters joined as a query string.</returns>
      public static string ProcessEchoPage(NameValueCollection requestParams)
      {
         StringBuilder result = new StringBuilder();
         if (requestParams != null)
         {
            for (int i = 0; i < requestParams.Count; i++)
            {
               // Keys and values are joined unencoded, in their original order. A key with no name
               // appends as empty before the '='.
               if (result.Length > 0)
               {
                  result.Append("&");
               }
               result.Append(requestParams.GetKey(i));
               result.Append('=');
               result.Append(requestParams.Get(i));
            }
         }
         return result.ToString();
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
