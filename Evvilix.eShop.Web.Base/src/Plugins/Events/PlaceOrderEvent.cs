/*
 * Event carrying the order data object given to its constructor.
 */
namespace Evvilix.eShop.Web.Base.Plugins.Events
{
	public class PlaceOrderEvent : IEvvilixEvent
	{
		public PlaceOrderEvent(BaseDataClass evvilixOrder)
		{
			EvvilixOrder = evvilixOrder;
		}

		public BaseDataClass EvvilixOrder { get; }
	}
}
