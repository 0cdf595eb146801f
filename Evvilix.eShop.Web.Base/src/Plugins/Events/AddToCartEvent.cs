/*
 * Event carrying the shopping cart data object; the property cannot be reassigned after
 * construction.
 */
namespace Evvilix.eShop.Web.Base.Plugins.Events
{
	public class AddToCartEvent : IEvvilixEvent
	{
		public AddToCartEvent(BaseDataClass shoppingCart)
		{
			ShoppingCart = shoppingCart;
		}

		public BaseDataClass ShoppingCart { get; }
	}
}
