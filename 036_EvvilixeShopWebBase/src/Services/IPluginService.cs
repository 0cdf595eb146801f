using System.Runtime.Remoting.Messaging;
using System.Threading.Tasks;
using System.Web.Routing;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Lib.Data.Cdn;
using Evvilix.eShop.Lib.Data.Evvilix;
using Evvilix.eShop.Lib.Web.Tracking;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Database;
using Evvilix.Sys.Lib.Enums;
using Evvilix.Sys.Lib.Helpers;
using Evvilix.Sys.Lib.Logging;
using Evvilix.Sys.Lib.Settings;
using Evvilix.Sys.Lib.UriTools;

namespace Evvilix.eShop.Web.Base.Services
{
    /// <summary>
    /// Operations are keyed by a plugin's system name and return whether they succeeded.
    /// </summary>
    public interface IPluginService
    {
        Task<bool> Install(string systemName);
        Task<bool> Uninstall(string systemName);
        /// <summary>
        /// Restarting the app domain unloads in-process state, so callers must not rely on memory
        /// state afterwards.
        /// </summary>
        void RestartAppDomain();
        Task<bool> Reinstall(string systemName);
    }

}
