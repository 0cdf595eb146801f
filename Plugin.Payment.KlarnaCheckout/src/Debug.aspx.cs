/*
 * Shows a Klarna checkout order as indented JSON, and only to local requests or to members of the
 * Administrators group. It picks the KLARNA_<currency> module, falling back to KLARNA, and builds
 * a client from its credentials and environment. The order id comes from the query or from
 * CheckOut.KlarnaCheckoutId. Data holds the text the page renders.
 */
using System.Web;
using Klarna.Rest.Core;
using Klarna.Rest.Core.Common;
using Klarna.Rest.Core.Model;
using Newtonsoft.Json;
using Evvilix.eShop.Web.eShop.Pages;
using Evvilix.eShop.Web.Base;

namespace Plugin.Payment.KlarnaCheckout
{
	public class Debug : BaseContentPage
	{
		public string Data { get; set; }

		protected void Page_Load(object sender, System.EventArgs e)
		{
			if (Request.IsLocal || Library.eShopSession.User.IsMemberOfGroup("Administrators"))
			{
				// Without a currency parameter, the lookup becomes "KLARNA_" and then falls back
				// to "KLARNA".
				var module = (Domain.Configuration.Modules["KLARNA_" + Request["currency"]] as Evvilix.eShop.Lib.Configuration.Module
					?? Domain.Configuration.Modules["KLARNA"] as Evvilix.eShop.Lib.Configuration.Module);

				var environment = module.GetProperty<string>("Environment", null);

				var klarna = new Klarna.Rest.Core.Klarna(
					module.GetProperty<string>("Username", null),
					module.GetProperty<string>("Password", null),
					(KlarnaEnvironment)System.Enum.Parse(typeof(KlarnaEnvironment), environment),
					"");

				// Result blocks the request thread until Klarna answers.
				CheckoutOrder order = klarna.Checkout.GetOrder(Request.QueryString["klarna_order_id"] ?? CheckOut.KlarnaCheckoutId).Result;
				Data = JsonConvert.SerializeObject(order, Formatting.Indented);
			}
			else
			{
				// Every other visitor gets a fixed refusal text, and Klarna is not called.
				Data = "INGEN TILGANG!";
			}
		}
	}
}
