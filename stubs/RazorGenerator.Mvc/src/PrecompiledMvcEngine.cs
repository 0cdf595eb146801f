// A stand-in for the RazorGenerator.Mvc package (PrecompiledMvcEngine), because NuGet here does not serve it.
// It finds the views compiled into an assembly (classes marked [PageVirtualPath]) and renders them as MVC views,
// start pages (_ViewStart) and layouts included; registered as a virtual path factory (VirtualPathFactoryManager),
// it lets WebPages create them too, and physical .cshtml files still come through the manager.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Mvc;
using System.Web.WebPages;

namespace RazorGenerator.Mvc
{
    /// <summary>
    /// A view engine (and WebPages virtual path factory) over the precompiled views of one assembly.
    /// </summary>
    public class PrecompiledMvcEngine : VirtualPathProviderViewEngine, IVirtualPathFactory
    {
        private static readonly string[] ViewStartExtensions = { "cshtml", "vbhtml" };

        private readonly IDictionary<string, Type> mappings;

        public PrecompiledMvcEngine(Assembly assembly)
        {
            mappings = GetLoadableTypes(assembly)
                .Where(t => typeof(WebPageRenderingBase).IsAssignableFrom(t))
                .Select(t => new { Type = t, Attribute = t.GetCustomAttribute<PageVirtualPathAttribute>() })
                .Where(x => x.Attribute != null)
                .ToDictionary(x => x.Attribute.VirtualPath, x => x.Type, StringComparer.OrdinalIgnoreCase);

            AreaViewLocationFormats = new[] { "~/Areas/{2}/Views/{1}/{0}.cshtml", "~/Areas/{2}/Views/Shared/{0}.cshtml" };
            AreaMasterLocationFormats = AreaViewLocationFormats;
            AreaPartialViewLocationFormats = AreaViewLocationFormats;
            ViewLocationFormats = new[] { "~/Views/{1}/{0}.cshtml", "~/Views/Shared/{0}.cshtml" };
            MasterLocationFormats = ViewLocationFormats;
            PartialViewLocationFormats = ViewLocationFormats;
            FileExtensions = new[] { "cshtml" };
        }

        /// <summary>When set, a physical view file newer than the assembly is left to the other engines.</summary>
        public bool UsePhysicalViewsIfNewer { get; set; }

        /// <summary>When set, a precompiled view is used even where a physical file of the same path exists.</summary>
        public bool PreemptPhysicalFiles { get; set; }

        protected override bool FileExists(ControllerContext controllerContext, string virtualPath)
        {
            return Exists(virtualPath);
        }

        protected override IView CreatePartialView(ControllerContext controllerContext, string partialPath)
        {
            return CreateViewInternal(partialPath, null, false);
        }

        protected override IView CreateView(ControllerContext controllerContext, string viewPath, string masterPath)
        {
            return CreateViewInternal(viewPath, masterPath, true);
        }

        private IView CreateViewInternal(string viewPath, string masterPath, bool runViewStartPages)
        {
            return mappings.TryGetValue(viewPath, out var type)
                ? new PrecompiledMvcView(viewPath, masterPath, type, runViewStartPages)
                : null;
        }

        public bool Exists(string virtualPath)
        {
            if (!mappings.TryGetValue(virtualPath, out var type))
                return false;
            if (PreemptPhysicalFiles)
                return true;
            string physical = HttpContext.Current?.Server.MapPath(virtualPath);
            if (physical == null || !File.Exists(physical))
                return true;
            return UsePhysicalViewsIfNewer && File.GetLastWriteTimeUtc(physical) <= File.GetLastWriteTimeUtc(type.Assembly.Location);
        }

        public object CreateInstance(string virtualPath)
        {
            return mappings.TryGetValue(virtualPath, out var type) ? Activator.CreateInstance(type) : null;
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        /// <summary>
        /// Renders one precompiled view.
        /// </summary>
        private class PrecompiledMvcView : IView
        {
            private readonly string virtualPath;
            private readonly string masterPath;
            private readonly Type type;
            private readonly bool runViewStartPages;

            public PrecompiledMvcView(string virtualPath, string masterPath, Type type, bool runViewStartPages)
            {
                this.virtualPath = virtualPath;
                this.masterPath = masterPath;
                this.type = type;
                this.runViewStartPages = runViewStartPages;
            }

            public void Render(ViewContext viewContext, TextWriter writer)
            {
                var page = (WebViewPage)Activator.CreateInstance(type);
                page.VirtualPath = virtualPath;
                page.ViewContext = viewContext;
                page.ViewData = viewContext.ViewData;
                page.InitHelpers();
                if (!string.IsNullOrEmpty(masterPath))
                    page.Layout = masterPath;

                WebPageRenderingBase startPage = runViewStartPages
                    ? StartPage.GetStartPage(page, "_ViewStart", ViewStartExtensions)
                    : null;
                page.ExecutePageHierarchy(new WebPageContext(viewContext.HttpContext, null, null), writer, startPage);
            }
        }
    }
}
