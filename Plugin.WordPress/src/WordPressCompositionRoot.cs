/*
 * Registers WordPressContentService as a singleton, so every resolve shares one instance and its
 * cache.
 */
using LightInject;

namespace Plugin.WordPress
{
    public class WordPressCompositionRoot : ICompositionRoot
    {
        public void Compose(IServiceRegistry serviceRegistry)
        {
            serviceRegistry.RegisterSingleton<WordPressContentService>();
        }
    }
}
