/*
 * Implements a page for signed-in users that runs a single test payment operation and shows the
 * outcome as text. Page_Load sends anonymous visitors to the login page. ExecuteButton_Click
 * gathers the form fields, parses the amount and passes everything to TestTransaction, whose
 * returned string fills ResponseTextBox. TestTransaction looks up the client, connects a Followup
 * with the client name and password, dispatches on the chosen transaction name and assembles a log
 * of request and reply. The connection is closed in the finally block, but only if Connect
 * succeeded.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using Galbemex.Payment.Base;

namespace Galbemex.Payment.Admin
{
    public partial class DemoFollowup : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (Context.User == null || Context.User.Identity == null || !Context.User.Identity.IsAuthenticated)
            {
                // Response.End stops processing after the redirect, so no page code runs for an
                // unauthenticated request.
                FormsAuthentication.RedirectToLoginPage();
                Response.End();
            }
        }
        protected void ExecuteButton_Click(object sender, EventArgs e)
        {
            // Parsing uses the invariant culture, so "12.50" reads as twelve and a half. Text that
            // fails to parse, such as an empty box, leaves the amount at 0.00.
            decimal amount = 0.00M;
            try
            {
                amount = decimal.Parse(this.AmountTextBox.Text, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch // amount is 0.00M 
            { }
            string disconnected = null;
            // The text box is looked up in the clicked button's parent container; if it is not
            // found there, null is passed on.
            TextBox disconnectedTextBox = ((Button)sender).Parent.FindControl("DisconnectedTextBox") as TextBox;
            if (disconnectedTextBox != null)
            {
                disconnected = disconnectedTextBox.Text;
            }
            this.ResponseTextBox.Text = DemoFollowup.TestTransaction(
                this.ClientTextBox.Text,
                this.PasswordTextBox.Text,
                this.TransactionDropDownList.SelectedValue,
                this.CardNumberTextBox.Text,
                this.CardCodeTextBox.Text,
                this.CardExpireTextBox.Text,
                amount,
                this.CurrencyTextBox.Text,
                this.InternalRefTextBox.Text,
                this.TransactionIdTextBox.Text,
                disconnected);
        }
        private static string TestTransaction(
            string client,
            string password,
            string transaction,
            string cardNumber,
            string cardCode,
            string cardExpire,
            decimal amount,
            string currency,
            string internalRef,
            string transactionId,
            string disconnected
            )
        {
            // AVS is always requested and pending is always off; both reach only the Authorize
            // call.
            bool avs = true;
            bool pending = false;
            string log = null;
            Config.GetConfig().GetConfig(true);
            Client clientConfig = Utilities.GetClient(client);
            if (clientConfig == null)
            {
                return "Config not available for client '" + client + "'";
            }
            if (String.IsNullOrEmpty(clientConfig.Psp))
            {
                return "Psp not set for client '" + client + "'";
            }
            // The flag is cleared before connecting so that the later checks report only a
            // disconnection that happens during this call.
            clientConfig.Disconnected = false; 
            disconnected = "";
            bool connected = false;
            Galbemex.Payment.Interfaces.IFollowup followup = new Galbemex.Payment.Transactions.Followup();
            try
            {
                // A false Connect returns the authorization-failure message. Because connected
                // stays false, the finally block skips Disconnect.
                if (followup.Connect(client, password))
                {
                    string result = null;
                    connected = true;
                    // An unrecognised transaction name leaves result null, which is logged as
                    // "result OK". transactionId is passed by ref, so the value logged afterwards
                    // is whatever the call left in it.
                    switch (transaction)
                    {
                        case "Ping":
                            result = followup.Ping();
                            break;
                        case "Authorize":
                            result = followup.Authorize(
                                cardNumber, cardCode, cardExpire, 
                                amount, currency, avs, pending, internalRef, ref transactionId);
                            break;
                        case "Refund":
                            result = followup.Refund(amount, currency, internalRef, ref transactionId);
                            break;
                        case "Sale":
                            result = followup.Sale(amount, currency, internalRef, ref transactionId);
                            break;
                        case "VoidAuthorize":
                            result = followup.VoidAuthorize(amount, currency, internalRef, ref transactionId);
                            break;
                        case "VoidRefund":
                            result = followup.VoidRefund(amount, currency, internalRef, ref transactionId);
                            break;
                        case "VoidSale":
                            result = followup.VoidSale(amount, currency, internalRef, ref transactionId);
                            break;
                    }
                    // log starts as null; concatenating onto null in C# yields just the appended
                    // text.
                    log += "\r\n>>>>>\r\n";
                    log += "provider=" + clientConfig.Psp + "\r\n";
                    log += "transaction=" + transaction + "\r\n";
                    if (!transaction.Equals("Ping")) { log += "transactionId=" + transactionId + "\r\n"; }
                    if (clientConfig.Disconnected) { log += "connected=false\r\n"; }
                    log += "<----\r\n";
                    if (result != null)
                    {
                        // The reply is split on commas into one line each, so "code=00,text=ok"
                        // becomes two log lines.
                        foreach (string line in result.Split(new char[] { ',' }))
                        {
                            log += line + "\r\n";
                        }
                    }
                    else
                    {
                        log += "result OK\r\n";
                    }
                }
                else
                {
                    return " [PSP=" + clientConfig.Psp + "] Client authorization failed";
                }
            }
            catch (Exceptions.PspException e)
            {
                // PSP errors are prefixed with the provider and, if the client became
                // disconnected, a marker. Any other exception returns its message alone.
                return " [PSP=" + clientConfig.Psp + (clientConfig.Disconnected ? " =>disconnected" : "") + "] " + e.Message;
            }
            catch (Exception e)
            {
                return e.Message;
            }
            finally
            {
                // The finally block also runs for the early returns inside try, so a successful
                // connection is always closed.
                if (connected)
                {
                    followup.Disconnect();
                }
            }
            return log;
        }
    }
}
