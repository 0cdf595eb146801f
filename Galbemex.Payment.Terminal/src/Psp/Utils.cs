using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Web;

namespace Galbemex.Payment.Terminal.Psp
{
   /// <summary>
   /// This class is containing helper methods.
   /// </summary>
   public static class Utils
   {
      /// <summary>
      /// Build a response Uri.
      /// </summary>
      /// <remarks>
      /// <para> A response Uri is peviously defined (by system admin).</para>
      /// <para> The PSP may redirect to a modified view of the request to redirect.aspx</para>
      /// </remarks>
      /// <param name="httpContext">The actual HttpContext. Use this.Context</param>
      /// <param name="terminalContext">Actuall TerminalContext</param>
      /// <param name="replacement">response, cancel, reactivate</param>
      /// <returns>A new Uri.</returns>
      public static string BuildResponseUri(HttpContext httpContext, TerminalContext terminalContext, string replacement)
      {
         // Cutting off what ever subpath is there (VDAPaper)
         int pos = httpContext.Request.CurrentExecutionFilePath.LastIndexOf('/');
         // The slice keeps the leading slash, so for "/app/terminal/request.aspx" str is
         // "/request.aspx".
         string str = httpContext.Request.CurrentExecutionFilePath.Substring(pos);

         // Replace swaps every occurrence of the last segment, not only the final one, so a folder
         // with the same name would also change. Replacement values therefore carry their own
         // leading slash.
         string path = httpContext.Request.CurrentExecutionFilePath.Replace(str, replacement);

         string rootUrl = terminalContext.GeneralDetails.RootURL;
         if (!string.IsNullOrEmpty(rootUrl))
         {
            rootUrl = rootUrl.TrimEnd(new char[] { '/', ' ', '\\' });
            if (rootUrl.EndsWith(httpContext.Request.ApplicationPath, StringComparison.OrdinalIgnoreCase))
            {
               path = path.Substring(httpContext.Request.ApplicationPath.Length);
            }

            return rootUrl + path;
         }

         // With no configured root, the host and query of the current request are kept and only
         // its absolute path is swapped.
         return httpContext.Request.Url.AbsoluteUri.Replace(httpContext.Request.Url.AbsolutePath, path);
      }

      /// <summary>
      /// Create a HTML POST form using supplied action url and using the values of supplied collection to create hidden input fields with random names.
      /// </summary>
      /// <param name="values">Collection of input fields.</param>
      /// <param name="actionUrl">Action url to use.</param>
      /// <returns>HTML POST form as string.</returns>
      public static string CreateHtmlPostRequest(ICollection<string> values, string actionUrl)
      {
         // With no names, every value is written as raw markup rather than as an encoded hidden
         // field.
         return CreateHtmlPostRequest(null, values, actionUrl);
      }

      /// <summary>
      /// Create a HTML POST form using supplied action url and using the values and names of supplied collections to create hidden input fields.
      /// </summary>
      /// <param name="names">Collection of input names for the input fields. If this is null or count is less the 'values' count, remaning names are generated as random strings.</param>
      /// <param name="values">Collection of input fields.</param>
      /// <param name="actionUrl">Action url to use.</param>
      /// <returns>HTML POST form as string.</returns>
      public static string CreateHtmlPostRequest(IEnumerable<string> names, IEnumerable<string> values, string actionUrl)
      {
         StringBuilder result = new StringBuilder();
         result.AppendLine("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">");
         result.AppendLine("<html xmlns=\"http://www.w3.org/1999/xhtml\">");
         result.AppendLine("<head>");
         result.AppendLine("   <meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" />");
         result.AppendLine("   <meta http-equiv=\"Cache-Control\" content=\"no-cache\">");
         result.AppendLine("   <meta http-equiv=\"Pragma\" content=\"no-cache\">");
         result.AppendLine("   <meta http-equiv=\"Expires\" content=\"-1\">");
         result.AppendLine("   <title>Payment Terminal Initialization</title>");
         result.AppendLine("</head>");
         // Submission is automatic on load. The visible button below is the fallback when
         // scripting is off or the submit throws.
         result.AppendLine("<body id=\"body\" onload=\"try { document.terminalForm.submit(); } catch (e) {}\">");
         result.AppendFormat("<form id=\"terminalForm\" name=\"terminalForm\" method=\"post\" action=\"{0}\">\n", actionUrl);

         // A null names list is treated as empty, so each value goes through the raw branch below.
         if (names == null) { names = Enumerable.Empty<string>(); }
         IEnumerator<string> nameEnumerator = names.GetEnumerator();
         foreach (string value in values)
         {
            // Names are paired with values by position. A missing or empty name makes the value
            // count as ready-made markup, so callers must pass only trusted HTML that way.
            if (nameEnumerator.MoveNext() && !string.IsNullOrEmpty(nameEnumerator.Current))
            {
               result.AppendFormat("<input type=\"hidden\" name=\"{0}\" value=\"{1}\" />\r\n", HttpUtility.HtmlAttributeEncode(nameEnumerator.Current), HttpUtility.HtmlAttributeEncode(value));
            }
            else
            {
               // This is written without encoding, unlike the hidden-field branch above.
               result.AppendFormat("{0}\n", value);
            }
         }

         result.AppendLine("<div style=\"text-align: center; margin: 50px auto 0 auto\">");
         result.AppendLine("  <p>You are being forwarded to the payment terminal...</p>");
         result.AppendLine("  <p><input type=\"submit\" value=\"Continue &gt;&gt;\" /></p>");
         result.AppendLine("</div>");

         result.AppendLine("</form>");
         result.AppendLine("</body>");
         result.AppendLine("</html>");
         return result.ToString();
      }

      /// <summary>
      /// Prevents any browsing caching of the page.
      /// </summary>
      /// <param name="context">The current http context.</param>
      public static void DisableCache(HttpContext context)
      {
         // Expiring in the past together with NoCache keeps browsers and proxies from reusing a
         // payment page on Back or refresh.
         context.Response.Cache.SetExpires(DateTime.MinValue);
         context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
         context.Response.Cache.SetValidUntilExpires(false);
      }

      /// <summary>
      /// Migrate any payment methods to the current terminal version.
      /// </summary>
      /// <param name="configuration">The terminal configuration.</param>
      internal static void UpgradeConfiguration(TerminalConfiguration configuration)
      {
         // A configuration without payment methods has nothing to migrate.
         if (configuration.TerminalPaymentMethod == null) return;

         foreach (var paymentMethod in configuration.TerminalPaymentMethod)
         {
            // Only entries older than the current version are touched, so running this again
            // leaves upgraded entries alone.
            if (paymentMethod.Uid == "posten" && paymentMethod.Version < Posten.Common.CurrentVersion)
            {
#pragma warning disable 618
               paymentMethod.FollowupUrl = Posten.Common.CurrentFollowupUri;
               paymentMethod.Version = Posten.Common.CurrentVersion;
#pragma warning restore 618
            }
            else if (paymentMethod.Uid == "bbs" && paymentMethod.Version < Bbs.Common.CurrentVersion)
            {
#pragma warning disable 618
               paymentMethod.RequestUrl = Bbs.Common.CurrentTerminalUri;
               paymentMethod.FollowupUrl = Bbs.Common.CurrentFollowupUri;
               paymentMethod.Version = Bbs.Common.CurrentVersion;
#pragma warning restore 618
            }
            else if (paymentMethod.Uid == "paynet" || paymentMethod.Uid == "pbs")
            {
               // These identifiers are removed outright instead of migrated.
               paymentMethod.Delete();
            }
         }
      }
   }
}
