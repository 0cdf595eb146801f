/*
 * Event carrying the shopping cart data object given to its constructor, which cannot be replaced
 * afterwards.
 */
namespace Evvilix.eShop.Web.Base.Plugins.Events
{
	public class AddToCartBeforeSaveEvent : IEvvilixEvent
	{
		public AddToCartBeforeSaveEvent(BaseDataClass shoppingCart)
		{
			ShoppingCart = shoppingCart;
		}

		public BaseDataClass ShoppingCart { get; }
	}
}
