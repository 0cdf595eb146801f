/*
 * Installs, uninstalls and reinstalls plug-ins by system name, each as a task giving a bool, and
 * restarts the application domain.
 */
using System.Runtime.Remoting.Messaging;
using System.Threading.Tasks;
using System.Web.Routing;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.Sys.Lib;

namespace Evvilix.eShop.Web.Base.Services
{
    public interface IPluginService
    {
        Task<bool> Install(string systemName);
        Task<bool> Uninstall(string systemName);
        void RestartAppDomain();
        Task<bool> Reinstall(string systemName);
    }

}
