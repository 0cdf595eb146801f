/*
 * Event carrying the order data object through a get-only property.
 */
namespace Evvilix.eShop.Web.Base.Plugins.Events
{
	public class OrderStep2Event : IEvvilixEvent
	{
		public OrderStep2Event(BaseDataClass evvilixOrder)
		{
			EvvilixOrder = evvilixOrder;
		}

		public BaseDataClass EvvilixOrder { get; }
	}
}
