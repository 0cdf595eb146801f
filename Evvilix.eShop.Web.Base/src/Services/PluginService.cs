/*
 * Installs, uninstalls and reinstalls plugins by system name through PluginManager's plugin lists
 * and the IPlugin resolved from Domain, and restarts the ASP.NET application domain. Each
 * operation returns false when no matching plugin in the right state is found.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.Hosting;
using Evvilix.eShop.Web.Base.Plugins;

namespace Evvilix.eShop.Web.Base.Services
{
    public class PluginService : IPluginService
    {
        private readonly ILicenseService licenseService;

        public PluginService(ILicenseService licenseService)
        {
            this.licenseService = licenseService;
        }
        public async Task<bool> Install(string systemName)
        {
            // Only loaded plugins not yet installed qualify. The plugin is marked installed after
            // its Install completes, so an exception from Install leaves it unmarked.
            PluginStatement valgt = PluginManager.LoadedPlugins.FirstOrDefault(x => x.SystemName == systemName);
            if (valgt != null && !valgt.IsInstalled)
            {
                if (Domain.LoadPluginFromStatement(valgt))
                {
                    await Domain.Resolve<IPlugin>(valgt.SystemName).Install();
                    // Returns false as well when Domain fails to load the plugin.
                    PluginManager.MarkPluginAsInstalled(valgt);
                    return true;
                }
            }

            return false;
        }

        public async Task<bool> Uninstall(string systemName)
        {
            PluginStatement valgt = PluginManager.InstalledPlugins.FirstOrDefault(x => x.SystemName == systemName);
            if (valgt != null && valgt.IsInstalled)
            {
                await Domain.Resolve<IPlugin>(valgt.SystemName).Uninstall();
                PluginManager.MarkPluginAsUninstalled(valgt);
                return true;
            }

            return false;
        }

        public async Task<bool> Reinstall(string systemName)
        {
            PluginStatement valgt = PluginManager.InstalledPlugins.FirstOrDefault(x => x.SystemName == systemName);
            if (valgt != null && valgt.IsInstalled)
            {
                // Install runs again, and the installed mark is left unchanged.
                await Domain.Resolve<IPlugin>(valgt.SystemName).Install();
                return true;
            }

            return false;
        }

        public void RestartAppDomain()
        {
            try
            {
                HttpRuntime.UnloadAppDomain();
            }
            catch (System.Exception)
            {
                // Changing web.config's write time makes ASP.NET restart the application, which
                // serves as a fallback when unloading throws.
                System.IO.File.SetLastWriteTimeUtc(HostingEnvironment.MapPath("~/web.config"), System.DateTime.UtcNow);
            }
        }
    }
}
