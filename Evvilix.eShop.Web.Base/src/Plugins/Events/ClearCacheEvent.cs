/*
 * Event with a read-only flag, false by default, telling handlers whether the persistent cache is
 * cleared too.
 */
namespace Evvilix.eShop.Web.Base.Plugins.Events
{
	public class ClearCacheEvent : IEvvilixEvent
	{
		public ClearCacheEvent(bool clearPersistentCache = false)
		{
			ClearPersistentCache = clearPersistentCache;
		}

		public bool ClearPersistentCache { get; }
	}
}
