/*
 * Empties the shopping cart once per punch-out session, so a shopper arriving from OCI login
 * starts with an empty cart.
 */
using System;
using Evvilix.eShop.Web.Base;
using static Evvilix.eShop.Web.Base.Domain;
using Evvilix.eShop.Web.Config;
using Evvilix.eShop.Web.eShop.Controls;

namespace Plugin.OciPunchOut;

public class empty_cart : BaseControl
{
    protected void Page_Load(object sender, EventArgs e)
    {
        string hookUrl = Session["HOOK_URL"] as string;
        if (string.IsNullOrEmpty(hookUrl))
        {
            return;
        }

        // The "cart-is-empty" session flag is set after the first deletion, so later loads in the
        // same session leave the cart alone.
        if (string.IsNullOrEmpty(Domain.MainClass.GetAttribute<string>("session", "cart-is-empty", null, null)))
        {
            var lo = new ShoppingCartLogic { MainClass = Domain.MainClass };
            lo.DeleteCart(Evvilix.eShop.Web.Base.CartTypes.ShoppingCart);
            Domain.MainClass.SetAttribute("session", "cart-is-empty", "1");
        }
    }
}
