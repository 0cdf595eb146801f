/*
 * Sends e-mail over SMTP for the SendMail method of the "Fusion.Mail" endpoint. The request body
 * may give a port and a server; missing values fall back to the configuration, and the configured
 * SSL flag and credentials are applied where allowed. Delivery is started asynchronously, so the
 * response reports only errors raised before sending begins, while delivery failures are logged
 * from the completion handler.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Net;
using System.Net.Mail;
using System.Threading;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Mail;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Fusion.Lib;

namespace Evvilix.Fusion.Server
{
   /// <summary>
   /// Mail service for SMTP
   /// </summary>
   public class MailService : AdapterService
   {
      #region Constructors and Destructors
      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="server">Instance of IServer</param>
      public MailService(IFusionServer server)
         :
            base("Fusion.Mail", server)
      {
         // Registers SendMail as the only method of this endpoint; the static handler receives the
         // request, response, service and caller session.
         this.AddMethod(
            "SendMail", null,
            typeof(IMessageBody),
            delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
            {
               MailService.SendMail(request, response, adapterService, session);
            },
            false);
      }
      #endregion

      #region Private Static methods
      /// <summary>
      /// Sends mail.
      /// </summary>
      /// <param name="request">Request message</param>
      /// <param name="response">Response message</param>
      /// <param name="adapterService">Adapter service</param>
      /// <param name="session">The session of the request</param>
      private static void SendMail(
         IMessage request,
         IMessage response,
         AdapterService adapterService,
         IFusionSession session)
      {
         // Must use invariant culture because attachment uses invariant culture for filename and mime type conversions.
         CultureInfo oldCulture = Thread.CurrentThread.CurrentCulture;
         // Everything after reading the old culture runs inside try, so the finally block restores
         // the thread culture on every path, including the early return for a missing message.
         try
         {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            // An absent Port entry unboxes to null and falls back to MailServerPort; a value that
            // is not a boxed int throws and is reported as MailFailure by the catch below. If
            // neither is set, SmtpClient keeps its default port.
            int? port = (int?)request.Body["Port"];
            if (!port.HasValue)
            {
               if (FusionContext.FusionConfiguration.MailServerPort.HasValue)
               {
                  port = FusionContext.FusionConfiguration.MailServerPort.Value;
               }
            }

            string mailServer = request.Body["MailServer"] as string;
            // Computed before the fallback below: true when no server was requested or when the
            // requested name equals the configured one, ignoring case. Only then are the
            // configured credentials attached, so a different server never receives them.
            bool isConfiguredServer = string.IsNullOrEmpty(mailServer)
               || string.Equals(
                  mailServer,
                  FusionContext.FusionConfiguration.MailServer,
                  StringComparison.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(mailServer))
            {
               mailServer = FusionContext.FusionConfiguration.MailServer;
            }

            // Accepts either a MailMessage or a SerializableMailMessage, which is converted;
            // anything else, or nothing, ends the call with RequiredFieldIsMissing naming the
            // Message field.
            MailMessage message = request.Body["Message"] as MailMessage;
            if (message == null)
            {
               SerializableMailMessage smessage = request.Body["Message"] as SerializableMailMessage;
               if (smessage == null)
               {
                  FusionTexts.SetError(response, FusionErrorCode.RequiredFieldIsMissing, "Message");
                  return;
               }

               message = smessage.GetMailMessage();
            }

            SmtpClient mailer = new SmtpClient(mailServer);
            mailer.DeliveryMethod = SmtpDeliveryMethod.Network;

            if (port.HasValue)
            {
               mailer.Port = port.Value;
            }

            // EnableSsl is set only when configured; otherwise SmtpClient's default applies.
            if (FusionContext.FusionConfiguration.MailServerEnableSsl.HasValue)
            {
               mailer.EnableSsl = FusionContext.FusionConfiguration.MailServerEnableSsl.Value;
            }

            if (isConfiguredServer && !string.IsNullOrEmpty(FusionContext.FusionConfiguration.MailServerUserName))
            {
               //  Sets up SMTP credentials for the configured mail server
               mailer.UseDefaultCredentials = false;
               mailer.Credentials = new NetworkCredential(
                  FusionContext.FusionConfiguration.MailServerUserName,
                  FusionContext.FusionConfiguration.MailServerUserPassword);
            }

            // The completion handler disposes both the message and the client, since the send is
            // still running when SendAsync returns.
            mailer.SendCompleted +=
               delegate(object obj, AsyncCompletedEventArgs arg)
               {
                  if (arg.Error != null)
                  {
                     Logging.Log(LogContent.SmtpClientAdapterError, "E-mail sending failed (SMTP Error).", arg.Error);
                  }

                  message.Dispose();
                  mailer.Dispose();
               };
            // Returns before delivery completes; a later SMTP failure is only logged and leaves
            // the response without an error.
            mailer.SendAsync(message, null);
         }
         catch (Exception e)
         {
            // Covers failures before the send starts, such as the Port cast or SendAsync throwing;
            // the error text goes into the response and is logged instead of being rethrown.
            FusionTexts.SetError(response, FusionErrorCode.MailFailure, e.Message);
            // Consistent with server behavior, don't throw
            Logging.Log(LogContent.SmtpClientAdapterError, "E-mail sending failed (SMTP Error).", e);
         }
         finally
         {
            Thread.CurrentThread.CurrentCulture = oldCulture;
         }
      }
      #endregion
   }
}
