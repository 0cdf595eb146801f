/*
 * A script-callable method that restores purchase cart list listno into a new ShoppingCartLogic
 * for the current Main, then adds amount of article to that cart.
 */
using System.Web.Services;
using System.Web.UI;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Config;

namespace Evvilix.eShop.Web.eShop.Pages;

public class PurchaseCartActions : Page
{
    [WebMethod(EnableSession = true)]
    public static void Add(int listno, string article, int amount)
    {
        var logic = new ShoppingCartLogic
        {
            MainClass = Domain.MainClass,
        };

        logic.RestorePurchaseCart(listno);
        logic.AddToCart(CartTypes.PurchaseCart, article, amount, false);
    }
}
