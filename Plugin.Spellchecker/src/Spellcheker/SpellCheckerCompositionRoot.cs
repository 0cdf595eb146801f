/*
 * Registers SpellCheckerService as a single shared ISpellCheckerService, so its dictionary is
 * built only once.
 */
using LightInject;

namespace Plugin.Spellcheker
{
    public class SpellCheckerCompositionRoot : ICompositionRoot
    {
        public void Compose(IServiceRegistry serviceRegistry)
        {
            serviceRegistry.RegisterSingleton<ISpellCheckerService, SpellCheckerService>();
        }
    }
}
