/*
 * Signs the visitor on as the guest customer identified by an "id" request or route value, without
 * losing the session's cart, security token, transferable attributes or culture, and then
 * redirects. Those values are read from the current MainClass, which is disposed and replaced by a
 * fresh one. The cart travels as XML inside TransferableAttributes, and after a successful guest
 * logon it is loaded into the new customer's cart and recalculated. The redirect goes to a
 * "return" URL or the referrer, but only if IsLocalUrl accepts it. Otherwise it goes to main.aspx.
 */
using System;
using System.Web;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Config;
using Evvilix.eShop.Web.eShop.Pages;
using Evvilix.Sys.Lib.Utils;

namespace Plugin.Payment.KlarnaCheckout
{
	public class ChangeGuestUser : BasePage
	{
		protected void Page_Load(object sender, EventArgs e)
		{
			// The Request indexer is tried first. The route value is used when the page is reached
			// through the "currency/{id}" route.
			var confirm_id = Request["id"] ?? RouteData.Values["id"] as string;
			if (!string.IsNullOrEmpty(confirm_id))
			{
				// The current cart has to be read before the swap, so a MainClass is created if
				// the page has none.
				if (MainClass == null)
				{
					MainClass = Main.Create();
				}
				// Save cart values
				var securityToken = MainClass.SecurityToken;
				var shoppingCart = (ShoppingCartDataClass)new ShoppingCartLogic { MainClass = MainClass }.GetCart(CartTypes.ShoppingCart);
				// The same dictionary instance is captured below and handed to the new MainClass,
				// which is how the cart XML survives the swap.
				MainClass.Library.TransferableAttributes["ShoppingCart"] = shoppingCart.GetCartXml();
				// Save transferable attributes to survive log on
				var transferableAttributes = MainClass.Library.TransferableAttributes;
				// Save current culture
				var currentCulture = MainClass?.Library.CurrentCulture;
				// Everything that must survive has to be read before this disposal.
				Utilities.DisposeObject(MainClass);
				MainClass = Main.Create();
				// Restore transferable attributes
				MainClass.Library.TransferableAttributes = transferableAttributes;
				// Restore current culture
				MainClass.Library.CurrentCulture = currentCulture;
				// Restore cart values
				MainClass.SetSecurityToken(securityToken);
				// Logon new customer
				var result = MainClass.LogonGuest(confirm_id);
				// If logon fails, the cart is not restored and the code falls through to the
				// main.aspx redirect.
				if (result == ErrorCodes.Successful)
				{
					MainClass.SetCulture(MainClass.Library.CurrentCulture);
					// Restore cart values
					var shopping = new ShoppingCartLogic { MainClass = MainClass };
					var shoppingCartNew = ((ShoppingCartDataClass)shopping.GetCart(CartTypes.ShoppingCart));
					Response.Write(MainClass.Library.TransferableAttributes["ShoppingCart"]);
					// The cart is only overwritten when XML was saved. Recalculation follows so
					// that totals are computed for the newly logged-on customer.
					if (!string.IsNullOrEmpty(MainClass.Library.TransferableAttributes["ShoppingCart"]))
					{
						shoppingCartNew.SetCartXml(MainClass.Library.TransferableAttributes["ShoppingCart"]);
						shopping.RecalculateCart(CartTypes.ShoppingCart);
					}
					// Clearing it stops the saved cart XML from being carried any further.
					MainClass.Library.TransferableAttributes.Clear();
					// An explicit "return" parameter takes precedence over the referrer.
					var url = Request["return"] ?? Request.UrlReferrer?.ToString();
					if (!string.IsNullOrEmpty(url) && IsLocalUrl(url))
					{
						Response.Redirect(url);
						return;
					}
				}
			}

			Response.Redirect(Domain.GetApplicationPath("main.aspx"));
		}

		private bool IsLocalUrl(string url)
		{
			// On Mono a rooted path such as "/main.aspx" also parses as an absolute file: URI; it is a relative path here.
			if (Uri.TryCreate(url, UriKind.Absolute, out var absolute) && !absolute.IsFile)
			{
				return (absolute.Scheme == Uri.UriSchemeHttp || absolute.Scheme == Uri.UriSchemeHttps)
					&& string.Equals(absolute.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase);
			}
			return !url.StartsWith("//") && !url.StartsWith("/\\") && !url.StartsWith("\\")
				&& Uri.TryCreate(url, UriKind.Relative, out _);
		}
	}
}
