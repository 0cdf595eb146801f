namespace Evvilix.eShop.Web.Base.Plugins
{
	/// <summary>
	/// Marks a class as an event that <see cref="IEventPublisher"/> hands to its <see cref="IEventListener{T}"/>s.
	/// </summary>
	public interface IEvvilixEvent
	{
	}
}
