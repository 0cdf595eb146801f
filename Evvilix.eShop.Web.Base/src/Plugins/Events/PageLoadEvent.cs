/*
 * Marker event with no data; handlers react to its type alone.
 */
namespace Evvilix.eShop.Web.Base.Plugins.Events
{
	public class PageLoadEvent : IEvvilixEvent
	{
	}
}
