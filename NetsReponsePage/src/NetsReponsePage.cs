/*
 * Handles a JSON payment callback. It reads the transaction id from the request body and finds the
 * order holding that card transaction id, then logs on as the order's web user. It confirms the
 * transaction with the terminal service's Query and sends an AUTH Process request. On an OK
 * response it copies card and payment-method details onto the order, saves it to the ERP server
 * and stores the returned order number. It then refreshes the session data classes and sends the
 * confirmation email. Failures are only logged, and the outer catch still sets status 200.
 */
using System;
using System.Text;
using System.IO;
using Galbemex.Payment.Terminal;
using Galbemex.Payment.Terminal.No.Bbs.Service;
using Galbemex.Payment.Terminal.Psp.Bbs;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Config;
using Evvilix.eShop.Web.eShop.Pages;
using Evvilix.Sys.Lib.Log;
using Newtonsoft.Json.Linq;

namespace NetsReponsePage
{
	public class NetsReponsePage : BasePage
	{
		protected void Page_Load(Object sender, EventArgs e)
		{
			// Read before the try block, so a missing or non-JSON body gives null and the handler
			// writes no body text.
			string transactionId = ReadTransactionIdFromPOST(Request.InputStream);

			try
			{
				if (MainClass == null)
					Main.Create();

				// A guest logon comes first so the order lookup below has a session to work in.
				MainClass.LogonGuest();

				try
				{
					// Culture errors are swallowed so a bad site default cannot stop the callback.
					MainClass.SetCulture(Domain.Site.DefaultCulture);
				}
				catch(Exception) { }
				// Need to get authenticated user to get pricelist etc...

				if (!String.IsNullOrWhiteSpace(transactionId))
				{
					
					Response.AddHeader("content-type", "text/plain");

					var context = TerminalContext.Current;
					var evvilixOrder = LoadEvvilixOrder(transactionId);

					var webuser = MainClass.CreateDataClass("webuser");
					// Order field 2303 picks the web user to log on as; when no such user is
					// found, the response names that number and stops.
					webuser.bdSetFilterCondition(WebUserFields.WebuserNo, evvilixOrder.bdGetInt(2303));

					if (webuser.bdRequeryFilterCondition() != ErrorCodes.Ok || webuser.bdFetchFirst() != ErrorCodes.Ok)
					{
						Response.Write(string.Format("Unable to auth as {0}", evvilixOrder.bdGetInt(2303)));
						return;
					}

					MainClass.LogonUser(webuser.bdGetString(1307), webuser.bdGetString(1305), true);

					// Success sets field 2301 to 5, so a repeated callback for an already
					// processed order skips straight to answering OK.
					if (evvilixOrder != null && evvilixOrder.bdGetInt(2301) != 5)
					{
						// Field 2363 selects the terminal payment method that supplies the
						// merchant credentials and the ERP values written below.
						context.SelectTerminalPaymentMethod(evvilixOrder.bdGetInt(2363));

						var webservice = Common.GetWebService(context);
						var merchantId = context.TerminalPaymentMethodDetails.MerchantId;
						var merchantSecret = context.TerminalPaymentMethodDetails.MerchantSecret;

						// Query comes before Process so the returned transaction id can be checked
						// and the amount taken from the service's own record.
						PaymentInfo paymentInfo = (PaymentInfo) webservice.Query(merchantId, merchantSecret, new QueryRequest
						{
							TransactionId = transactionId
						});

						// The thrown exception lands in the outer catch, which logs it and still
						// answers 200.
						if (!transactionId.Equals(paymentInfo.TransactionId))
						{
							throw new Galbemex.Payment.Terminal.Exceptions.SecurityException(
								"Bbs.RequestHandler[ExecuteTransaction]. Transaction mismatch, Customer IP: " +
								paymentInfo.CustomerInformation.IP + "[" +
								paymentInfo.SecurityInformation.CustomerIPCountry + "], expected: " +
								transactionId + ", received: " + paymentInfo.TransactionId);
						}

						// Field 2300 of the order is sent as the reconciliation reference.
						var response = webservice.Process(merchantId, merchantSecret, new ProcessRequest
						{
							Operation = "AUTH",
							TransactionId = transactionId,
							TransactionReconRef = evvilixOrder.bdGetInt(2300).ToString(),
							TransactionAmount = paymentInfo.OrderInformation.Amount
						});

						if (String.Equals(response.ResponseCode, "OK", StringComparison.OrdinalIgnoreCase))
						{
							evvilixOrder.bdSetValue(2359, paymentInfo.CardInformation.PaymentMethod.ToUpper());
							evvilixOrder.bdSetValue(2361, paymentInfo.CardInformation.MaskedPAN);
							evvilixOrder.bdSetValue(2385, 1);
							evvilixOrder.bdSetValue(2362, transactionId);
							evvilixOrder.bdSetValue(2367, TerminalContext.Current.TerminalPaymentMethodDetails["ErpPaymentMethod"]);
							evvilixOrder.bdSetValue(2386, TerminalContext.Current.TerminalPaymentMethodDetails["ErpPaymentTerms"]);
							evvilixOrder.bdSetValue(2360, TerminalContext.Current.TerminalPaymentMethodDetails["InvoiceCustomerNo"]);

							Object orderNum;
							// The ERP order number comes back through the out parameter.
							var ret = Main.ErpServer.SaveOrder(evvilixOrder, out orderNum);
							if (ret == ErrorCodes.Ok)
							{
								evvilixOrder.bdSetValue(2365, orderNum);
								// Set only after the ERP save succeeds, so a failed save leaves
								// the order to be processed by a later callback.
								evvilixOrder.bdSetValue(2301, 5);
								evvilixOrder.bdSaveRecord();

								// As we got the session object the first time, we need to set it again for the class to refresh
								MainClass.SetDataClass("session", "zpiderorder", evvilixOrder);
								MainClass.SetDataClass("session", "zpiderorderline",
													   evvilixOrder.EvvilixOrderLine);

								// Normally sent after creating an order
								OrderRoutineClass.SendConfirmationEmail(evvilixOrder, true);

								Logging.LogInfo("Nets response: Order {0} created OK", orderNum);
								Response.Write("OK");
								Response.StatusCode = 200;
								return;
							}
							else
							{
								// After logging, execution falls through to the plain OK answer
								// below.
								Logging.LogError(Severity.Error, "Nets response: Creating order {0} failed with status {1}", transactionId, ret);
							}
						}
						else
						{
							Logging.Log(LogContent.TransactionLogRow, "Unable to process transaction " + transactionId + ". " + response.ResponseCode, response.ResponseText);
						}
					}

					// Reached for skipped, declined and failed-save paths alike.
					Response.Write("OK");
					Response.StatusCode = 200;
				}
			}
			catch (Exception ex)
			{
				Logging.Log(LogContent.TransactionLogRow, "Nets response: Unable to find order from transid " + transactionId, ex.ToString());
				Response.StatusCode = 200;
			}
		}

		/// <summary>
		/// Reads the whole body as UTF-8 JSON and returns its TransactionId property as a string;
		/// any read or parse error is logged and null is returned.
		/// </summary>
		private string ReadTransactionIdFromPOST(Stream inputStream)
		{
			try
			{
				using (StreamReader reader = new StreamReader(inputStream, Encoding.UTF8))
				{
					string inputString = reader.ReadToEnd();

					var jsonObject = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(inputString);
                	return jsonObject.Value<string>("TransactionId");
				}
			}
			catch (Exception ex)
			{
				Logging.Log(LogContent.TransactionLogRow, ex.Message, ex.ToString());
			}

			return null;
		}


		/// <summary>
		/// Returns the first order whose credit card transaction id matches, or null when the query
		/// or fetch does not return Ok.
		/// </summary>
		private EvvilixOrderDataClass LoadEvvilixOrder(string transactionId)
		{
			EvvilixOrderDataClass dclass = MainClass.CreateDataClass("zpiderorder") as EvvilixOrderDataClass;
			dclass.bdSetFilterCondition(EvvilixOrderFields.CreditCardTransactionId, transactionId);
			dclass.bdRequeryFilterCondition();
			if (dclass.bdRequeryFilterCondition() == ErrorCodes.Ok && dclass.bdFetchFirst() == ErrorCodes.Ok)
			{
				return dclass;
			}
			return null;
		}
	}
}
