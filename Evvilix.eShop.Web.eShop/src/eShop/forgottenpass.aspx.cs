/*
 * Handles the forgotten password page. When the kuemail parameter is present, it asks the
 * eShop.WebUser service to generate a password for that address. The reply is mapped to a
 * WebErrorCodes value, which is passed to the template as the request errorcode attribute. The
 * page itself comes from running a named script on the main instance and writing its text to the
 * response.
 */
using System;

using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Extensions;

using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;

namespace Evvilix.eShop.Web.eShop
{
    public class ForgottenPass : Pages.BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Main main = Domain.MainClass;
            // Creates a main instance for this request when none exists, using the culture from
            // the cookie or host.
            if (main == null)
            {
                main = Main.Create();
                main.SetCulture(Utility.GetCultureFromCookieOrHost(Request));
            }

            WebErrorCodes error = WebErrorCodes.None;

            string template = "forgottenpass";

            string ver = Context.Request.Params["ver"];
            string email = Context.Request.Params["kuemail"];

            // Without an email address, the plain form template is rendered with error code None.
            if (!string.IsNullOrEmpty(email))
            {
                IMessageBody request = new MessageBody();
                request["Email"] = email.Trim();
                request["Culture"] = Domain.MainClass.Library.CurrentCulture;
                // GeneratePassword is sent as the text form of true, and the request passes 30000
                // as its timeout.
                request["GeneratePassword"] = true.ToString();

                IMessage message = Domain.eShopClient.SendRequestMessage(request, "eShop.WebUser", "ForgottenPassword", 30000);
                if (message == null)
                {
                    Logging.Log(LogContent.Warning, "No response from Application Server");
                    error = WebErrorCodes.NoResponse;
                }
                else if (message.Head.ErrorCode == -9130)
                {
                    // ErrorCode -9130 is handled as an unregistered address and reported as
                    // NoSuchEmail; any other nonzero code becomes MessageQueueError.
                    Logging.Assert(true, "No such email address registered", email);
                    error = WebErrorCodes.NoSuchEmail;
                }
                else if (message.Head.ErrorCode != 0)
                {
                    Logging.Log(LogContent.Warning, "Error in response. ErrorCode: " + message.Head.ErrorCode, message.Head.ErrorMessage);
                    error = WebErrorCodes.MessageQueueError;
                }
                else
                {
                    main.SetAttribute("page", "statuscode", "sent");
                    // On success the page status becomes "sent". A ver of 200 or 10_00 keeps the
                    // forgottenpass template; any other ver, or none, switches to forgottenpassa.
                    if (!string.Equals(ver, "200", StringComparison.OrdinalIgnoreCase)
                        && !string.Equals(ver, "10_00", StringComparison.OrdinalIgnoreCase))
                    {
                        template = "forgottenpassa";
                    }
                }
            }

            main.SetAttribute("request", "errorcode", (int)error);

            string pageText = Domain.MainClass.ProcessScript(template);

            // An empty script result is logged as critical, and nothing is written.
            if (string.IsNullOrEmpty(pageText))
            {
                Logging.LogError(Severity.Critical, "Cannot generate a response. For more information check the log file");
                return;
            }

            Response.Write(pageText);
        }

        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
        }
    }
}
