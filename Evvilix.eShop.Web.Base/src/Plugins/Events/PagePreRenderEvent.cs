/*
 * Marker event with no data; only its type tells handlers what happened.
 */
namespace Evvilix.eShop.Web.Base.Plugins.Events
{
	public class PagePreRenderEvent : IEvvilixEvent
	{
	}
}
