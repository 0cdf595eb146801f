/*
 * Event carrying the order data object, fixed when the event is constructed.
 */
namespace Evvilix.eShop.Web.Base.Plugins.Events
{
	public class PlaceOrderBeforeSaveEvent : IEvvilixEvent
	{
		public PlaceOrderBeforeSaveEvent(BaseDataClass evvilixOrder)
		{
			EvvilixOrder = evvilixOrder;
		}

		public BaseDataClass EvvilixOrder { get; }
	}
}
