// A stand-in for the Microsoft.AspNet.Web.Optimization package (System.Web.Optimization), because NuGet here
// does not serve it: the bundle table, the tags that Scripts/Styles.Render write, and the module that serves
// a bundle's content (built once, kept in HttpRuntime.Cache under "System.Web.Optimization.Bundle:" + path).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Caching;
using Microsoft.Web.Infrastructure.DynamicModuleHelper;

[assembly: PreApplicationStartMethod(typeof(System.Web.Optimization.BundleModule), "Register")]

namespace System.Web.Optimization
{
    /// <summary>
    /// The bundles of the application, by virtual path (case-insensitive, as URLs are on IIS).
    /// </summary>
    public class BundleCollection : IEnumerable<Bundle>
    {
        private readonly List<Bundle> bundles = new List<Bundle>();

        public void Add(Bundle bundle)
        {
            lock (bundles)
            {
                bundles.RemoveAll(b => string.Equals(b.Path, bundle.Path, StringComparison.OrdinalIgnoreCase));
                bundles.Add(bundle);
            }
        }

        public Bundle GetBundleFor(string virtualPath)
        {
            lock (bundles)
                return bundles.FirstOrDefault(b => string.Equals(b.Path, virtualPath, StringComparison.OrdinalIgnoreCase));
        }

        public void Clear()
        {
            lock (bundles)
                bundles.Clear();
        }

        public IEnumerator<Bundle> GetEnumerator()
        {
            lock (bundles)
                return bundles.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class BundleTable
    {
        public static BundleCollection Bundles { get; } = new BundleCollection();

        internal const string CacheKeyPrefix = "System.Web.Optimization.Bundle:";

        /// <summary>
        /// The built response of a bundle, from the cache or built now.
        /// </summary>
        internal static BundleResponse GetResponse(HttpContextBase context, Bundle bundle)
        {
            string key = CacheKeyPrefix + bundle.Path;
            if (HttpRuntime.Cache[key] is BundleResponse cached)
                return cached;
            var response = bundle.GenerateBundleResponse(new BundleContext(context, Bundles, bundle.Path));
            // No expiry or file dependency, so edits to bundled files are not picked up while the
            // application runs; the library's entry depends on those files.
            HttpRuntime.Cache.Insert(key, response, null, Cache.NoAbsoluteExpiration, Cache.NoSlidingExpiration);
            return response;
        }

        internal static string VersionOf(BundleResponse response)
        {
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(response.Content ?? string.Empty));
                return HttpServerUtility.UrlTokenEncode(hash);
            }
        }
    }

    /// <summary>
    /// Serves a bundle at its virtual path.
    /// </summary>
    public class BundleModule : IHttpModule
    {
        private static bool registered;

        public static void Register()
        {
            if (registered)
                return;
            registered = true;
            DynamicModuleUtility.RegisterModule(typeof(BundleModule));
        }

        public void Init(HttpApplication application)
        {
            application.PostResolveRequestCache += (sender, e) =>
            {
                var context = ((HttpApplication)sender).Context;
                var bundle = BundleTable.Bundles.GetBundleFor(context.Request.AppRelativeCurrentExecutionFilePath);
                if (bundle != null)
                    context.RemapHandler(new BundleHandler(bundle));
            };
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Writes a bundle's content.
    /// </summary>
    public class BundleHandler : IHttpHandler
    {
        private readonly Bundle bundle;

        public BundleHandler(Bundle bundle)
        {
            this.bundle = bundle;
        }

        public bool IsReusable => false;

        public void ProcessRequest(HttpContext context)
        {
            var response = BundleTable.GetResponse(new HttpContextWrapper(context), bundle);
            context.Response.ContentType = response.ContentType ?? "text/plain";
            context.Response.Cache.SetCacheability(HttpCacheability.Public);
            context.Response.Write(response.Content);
        }
    }

    /// <summary>
    /// Writes the tags that load bundles or files.
    /// </summary>
    internal static class BundleTags
    {
        /// <summary>
        /// Always writes the bundle URL; the library instead writes one tag per bundled file when
        /// optimizations are off, as in a debug build.
        /// </summary>
        internal static IHtmlString Render(string format, string[] paths)
        {
            var tags = new StringBuilder();
            foreach (var path in paths)
            {
                var bundle = BundleTable.Bundles.GetBundleFor(path);
                string url;
                if (bundle != null)
                {
                    var context = HttpContext.Current;
                    var response = BundleTable.GetResponse(context != null ? new HttpContextWrapper(context) : null, bundle);
                    url = VirtualPathUtility.ToAbsolute(bundle.Path) + "?v=" + BundleTable.VersionOf(response);
                }
                else
                {
                    url = path.StartsWith("~/", StringComparison.Ordinal) ? VirtualPathUtility.ToAbsolute(path) : path;
                }
                tags.AppendFormat(format, HttpUtility.HtmlAttributeEncode(url)).Append(Environment.NewLine);
            }
            return new HtmlString(tags.ToString());
        }
    }

    public static class Scripts
    {
        public static IHtmlString Render(params string[] paths)
        {
            return BundleTags.Render("<script src=\"{0}\"></script>", paths);
        }
    }

    public static class Styles
    {
        public static IHtmlString Render(params string[] paths)
        {
            return BundleTags.Render("<link href=\"{0}\" rel=\"stylesheet\"/>", paths);
        }
    }
}
