/*
 * Registers the precompiled Razor views of this assembly as the first view engine and as a virtual
 * path factory. With PreemptPhysicalFiles on and UsePhysicalViewsIfNewer off, the compiled views
 * are used even when a newer .cshtml exists on disk.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;
using RazorGenerator.Mvc;

namespace Evvilix.eShop.Web.eShop
{
    public static class RazorGeneratorMvcStart
    {
        public static void Start()
        {
            var engine = new PrecompiledMvcEngine(typeof(RazorGeneratorMvcStart).Assembly)
            {
                UsePhysicalViewsIfNewer = false,
                PreemptPhysicalFiles = true
            };
            
            ViewEngines.Engines.Insert(0, engine);

            VirtualPathFactoryManager.RegisterVirtualPathFactory(engine);
        }
    }
}
