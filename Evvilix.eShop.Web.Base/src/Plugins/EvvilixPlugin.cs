/*
 * Base class for plugins. Every hook (install, uninstall, start-up, route registration, style and
 * script parts, named properties) does nothing or returns an empty or default value, so a subclass
 * overrides only what it needs. The static MapPath resolves a path against the folder of the
 * loaded plugin whose assembly made the call.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Hosting;
using System.Web.Routing;

namespace Evvilix.eShop.Web.Base.Plugins
{
    public abstract class EvvilixPlugin : IPlugin
    {
        /// <summary>
        /// 获取或设置与此插件关联的插件声明
        /// </summary>
        public PluginStatement PluginStatement { get; set; }

        /// <summary>
        /// 使用会话或数据访问对象来初始化插件中需要的外部数据
        /// </summary>
        public virtual Task Install()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// 重置插件回到初始状态
        /// </summary>
        public virtual Task Uninstall()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// 当应用程序启动时执行的代码
        /// </summary>
        public virtual void OnApplicationStart() { }

        /// <summary>
        /// 应用程序启动之前执行的代码
        /// </summary>
        public virtual void PreApplicationStart() { }

        /// <summary>
        /// 获取插件持有的指定名称的属性
        /// </summary>
        /// <typeparam name="T">属性类型</typeparam>
        /// <param name="name">要获取的属性名</param>
        /// <returns>指定名称的属性值</returns>
        public virtual T GetProperty<T>( string name )
        {
            // Returns default(T), such as null or 0, for every name unless overridden.
            return default( T );
        }

        /// <summary>
        /// 计算出指定插件中指定的文件的绝对路径
        /// </summary>
        /// <param name="path">相对路径</param>
        /// <returns>绝对路径</returns>
        public static string MapPath( string path )
        {
            //获取引用此方法的程序集
            var assembly = Assembly.GetCallingAssembly();
            //由已加载的插件中查找对应的插件
            var plugin = PluginManager.LoadedPlugins.FirstOrDefault( x => x.Reference == assembly );
            // The plugin is matched by the calling assembly, so a call routed through code in
            // another assembly resolves against that assembly instead.
            if (plugin != null)
            {
                // A "~/" path stays app-relative: "~/Views/a.cshtml" becomes "~/" plus the plugin
                // folder's path relative to the site root, combined with "Views/a.cshtml".
                if (path.StartsWith( "~/" ))
                {
                    path = path.Substring( 2 );
                    var pluginUri = new Uri( plugin.PluginDirectory, UriKind.Absolute );
                    var siteRootUri = new Uri( HostingEnvironment.MapPath( "~/" ), UriKind.Absolute );

                    var relativeUri = siteRootUri.MakeRelativeUri( pluginUri ).ToString();

                    return "~/" + Path.Combine( relativeUri, path );
                }
                // Any other path is combined with the plugin's absolute directory.
                return Path.Combine( plugin.PluginDirectory, path );
            }
            // A caller that is not a loaded plugin gets the path back unchanged.
            return path;
        }

        public virtual string[] GetStyleParts()
        {
            return new string[]
                   {
                   };
        }

        public virtual string[] GetScriptParts()
        {
            return new string[]
                   {
                   };
        }

        public virtual string[] GetAdminScriptParts()
        {
            return new string[]
                   {
                   };
        }

        public virtual void RegisterRoutes( RouteCollection routes )
        {
        }
    }
}
