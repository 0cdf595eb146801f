/*
 * Declares what a plug-in or theme offers its host: asynchronous install and uninstall, hooks for
 * before and at application start, route registration, style and script part lists for site and
 * admin pages, and a typed property lookup by name.
 */
using System.Threading.Tasks;
using System.Web.Mvc;
using System.Web.Routing;
using Evvilix.eShop.Lib.Configuration;

namespace Evvilix.eShop.Web.Base.Plugins
{
    public enum PluginType
    {
        Plugin,
        Theme
    }
    public interface IPlugin
    {
        PluginStatement PluginStatement { get; set; }
        Task Install();
        Task Uninstall();
        void OnApplicationStart();
        void PreApplicationStart();
        void RegisterRoutes(RouteCollection routes);
        
        string[] GetStyleParts();
        string[] GetScriptParts();
        string[] GetAdminScriptParts();

        T GetProperty<T>(string name);
    }


}
