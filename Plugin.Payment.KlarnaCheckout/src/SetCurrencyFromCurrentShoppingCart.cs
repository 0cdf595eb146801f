/*
 * Before a new user is saved, copies the currency string stored under 1108 on the current shopping
 * cart into the user's "currency" value. A missing cart, a missing event or user, or an empty
 * string leaves the user unchanged.
 */
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.eShop.Web.Base.Plugins.Events;
using Evvilix.eShop.Web.Config;

namespace Plugin.Payment.KlarnaCheckout
{
    public class SetCurrencyFromCurrentShoppingCart : IEventListener<NewUserBeforeSaveEvent>
    {
        public int Priority { get { return 0; } }

        public void Handle(NewUserBeforeSaveEvent evvilixEvent)
        {
            var cart = new ShoppingCartLogic { MainClass = Domain.MainClass }.GetCart(CartTypes.ShoppingCart);
            if (cart != null)
            {
                if (evvilixEvent?.NewUser != null)
                {
                    var currency = cart.bdGetString(1108);
                    if (!string.IsNullOrEmpty(currency))
                    {
                        evvilixEvent.NewUser.bdSetValue("currency", currency);
                    }
                }
            }

        }

    }
}
