/*
 * Manages plugins. It lists every loaded plugin with a freshly checked license state, shows one
 * plugin's details, and passes install, reinstall, uninstall, license refresh and app-domain
 * restart to the injected services. Plugins are found by SystemName in PluginManager's static
 * lists. Each changing action is a POST that redirects back to the list.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Mvc;
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.eShop.Web.Base.Services;

namespace Evvilix.eShop.Web.eShop.Areas.ZAdmin.Controllers
{
    [RouteArea("ZAdmin", AreaPrefix = "z-admin")]
    [RoutePrefix("Plugins")]
    public class PluginsController : AdminController
    {
        private readonly IPluginService pluginService;
        private readonly ILicenseService licenseService;

        public PluginsController(IPluginService pluginService, ILicenseService licenseService)
        {
            this.pluginService = pluginService;
            this.licenseService = licenseService;
        }


        [Route("")]
        public ActionResult Index()
        {
            // The query is deferred, so CheckLicense writes LicenseState onto each plugin only
            // when the view enumerates it, and every render repeats the checks. Installed plugins
            // come first, then plugins needing a license, then the rest by name.
            var lic = PluginManager.LoadedPlugins.Select(x =>
                {
                    x.LicenseState = licenseService.CheckLicense(x.Reference);
                    return x;
                })
                .OrderByDescending(x => x.IsInstalled)
                .ThenByDescending(x => x.LicenseState == LicenseStatus.LicenseRequired)
                .ThenBy(x => x.Name);
            return View(lic);
        }

        [Route("update-license")]
        [HttpPost]
        public ActionResult UpdateLicense()
        {
            licenseService.RefreshLicense();
            return RedirectToAction("Index");
        }

        [Route("{systemName}")]
        public ActionResult Details(string systemName)
        {
            // An unknown systemName yields 404.
            var plugin = PluginManager.LoadedPlugins.FirstOrDefault(x => x.SystemName == systemName);
            if (plugin == null)
                return HttpNotFound();
            return View(plugin);
        }

        [Route("{systemName}/install")]
        [HttpPost]
        public async Task<ActionResult> Install(string systemName)
        {
            await pluginService.Install(systemName);

            return RedirectToAction("Index");
        }

        [Route("{systemName}/reinstall")]
        [HttpPost]
        public async Task<ActionResult> Reinstall(string systemName)
        {
            await pluginService.Reinstall(systemName);

            return RedirectToAction("Index");
        }

        [Route("{systemName}/uninstall")]
        [HttpPost]
        public async Task<ActionResult> Uninstall(string systemName)
        {
            // Uninstall is passed on only for names found among installed plugins; Install and
            // Reinstall pass on any name.
            if (PluginManager.InstalledPlugins.FirstOrDefault(x => x.SystemName == systemName) != null)
            {
                await pluginService.Uninstall(systemName);
            }

            return RedirectToAction("Index");
        }

        [Route("system-reload")]
        [HttpPost]
        public ActionResult RestartAppDomain()
        {
            pluginService.RestartAppDomain();

            return RedirectToAction("Index");
        }
    }
}
