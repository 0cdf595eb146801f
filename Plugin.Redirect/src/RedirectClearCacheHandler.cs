/*
 * Reloads all redirect rules from the config files whenever a cache-clear event is handled.
 */
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.eShop.Web.Base.Plugins.Events;

namespace Plugin.Redirect
{
    public class RedirectClearCacheHandler: IEventListener<ClearCacheEvent>
    {
        public int Priority => 0;

        public void Handle(ClearCacheEvent evvilixEvent)
        {
            Redirect.Rebuild();
        }
    }
}
