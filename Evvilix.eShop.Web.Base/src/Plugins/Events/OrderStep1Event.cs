/*
 * Event carrying the order data object, set once by the constructor.
 */
namespace Evvilix.eShop.Web.Base.Plugins.Events
{
	public class OrderStep1Event : IEvvilixEvent
	{
		public OrderStep1Event(BaseDataClass evvilixOrder)
		{
			EvvilixOrder = evvilixOrder;
		}
		public BaseDataClass EvvilixOrder { get; }
	}
}
