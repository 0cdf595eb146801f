// A stand-in for the Microsoft.AspNet.Web.Optimization package (System.Web.Optimization), because NuGet here
// does not serve it. Only the members the shop calls are here: bundles of script and style files (with the
// "{version}" wildcard), their orderers and transforms, the CSS minifier, Scripts/Styles.Render, and a module
// that serves each bundle's combined content at the bundle's own URL.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Hosting;

namespace System.Web.Optimization
{
    /// <summary>
    /// A file of a bundle.
    /// </summary>
    public class BundleFile
    {
        public BundleFile(string includedVirtualPath, string physicalPath)
        {
            IncludedVirtualPath = includedVirtualPath;
            PhysicalPath = physicalPath;
        }

        public string IncludedVirtualPath { get; }

        public string PhysicalPath { get; }
    }

    /// <summary>
    /// Orders the files of a bundle.
    /// </summary>
    public interface IBundleOrderer
    {
        IEnumerable<BundleFile> OrderFiles(BundleContext context, IEnumerable<BundleFile> files);
    }

    /// <summary>
    /// Changes the combined content of a bundle (minifying it, setting its content type).
    /// </summary>
    public interface IBundleTransform
    {
        void Process(BundleContext context, BundleResponse response);
    }

    /// <summary>
    /// What a bundle is built for: the request and the bundle collection.
    /// </summary>
    public class BundleContext
    {
        public BundleContext(HttpContextBase context, BundleCollection collection, string bundleVirtualPath)
        {
            HttpContext = context;
            BundleCollection = collection;
            BundleVirtualPath = bundleVirtualPath;
        }

        public HttpContextBase HttpContext { get; }

        public BundleCollection BundleCollection { get; }

        public string BundleVirtualPath { get; }

        /// <summary>When set, transforms leave the content as it is (no minification).</summary>
        public bool EnableInstrumentation { get; set; }
    }

    /// <summary>
    /// The built content of a bundle.
    /// </summary>
    public class BundleResponse
    {
        public BundleResponse(string content, IEnumerable<BundleFile> files)
        {
            Content = content;
            Files = files;
        }

        public string Content { get; set; }

        public string ContentType { get; set; }

        public IEnumerable<BundleFile> Files { get; set; }
    }

    /// <summary>
    /// Keeps the files in include order.
    /// </summary>
    public class DefaultBundleOrderer : IBundleOrderer
    {
        public IEnumerable<BundleFile> OrderFiles(BundleContext context, IEnumerable<BundleFile> files)
        {
            return files;
        }
    }

    /// <summary>
    /// Files served together under one virtual path.
    /// </summary>
    public class Bundle
    {
        private readonly List<string> includes = new List<string>();

        public Bundle(string virtualPath, params IBundleTransform[] transforms)
            : this(virtualPath, null, transforms)
        {
        }

        public Bundle(string virtualPath, string cdnPath, params IBundleTransform[] transforms)
        {
            Path = virtualPath;
            CdnPath = cdnPath;
            Transforms = new List<IBundleTransform>(transforms ?? new IBundleTransform[0]);
            Orderer = new DefaultBundleOrderer();
        }

        public string Path { get; }

        public string CdnPath { get; set; }

        public IList<IBundleTransform> Transforms { get; }

        public IBundleOrderer Orderer { get; set; }

        /// <summary>Text put between two files of the bundle.</summary>
        protected virtual string ConcatenationToken => Environment.NewLine;

        /// <summary>
        /// Adds files by virtual path; "{version}" in a file name stands for a version number (e.g. jquery-3.7.1.js).
        /// </summary>
        public virtual Bundle Include(params string[] virtualPaths)
        {
            includes.AddRange(virtualPaths.Where(p => !string.IsNullOrEmpty(p)));
            return this;
        }

        /// <summary>
        /// The files of the bundle that exist, in include order, each once.
        /// </summary>
        public virtual IEnumerable<BundleFile> EnumerateFiles(BundleContext context)
        {
            var seen = new HashSet<string>(StringComparer.Ordinal);
            foreach (var include in includes)
            {
                foreach (var file in Resolve(include))
                {
                    if (seen.Add(file.PhysicalPath))
                        yield return file;
                }
            }
        }

        private static IEnumerable<BundleFile> Resolve(string virtualPath)
        {
            string physical = HostingEnvironment.MapPath(virtualPath);
            if (physical == null)
                yield break;
            if (!virtualPath.Contains("{version}"))
            {
                if (File.Exists(physical))
                    yield return new BundleFile(virtualPath, physical);
                yield break;
            }
            string directory = System.IO.Path.GetDirectoryName(physical);
            if (!Directory.Exists(directory))
                yield break;
            string name = System.IO.Path.GetFileName(physical);
            var pattern = new Regex("^" + Regex.Escape(name).Replace(Regex.Escape("{version}"), @"(\d+(?:\.\d+){1,3}(?:-[A-Za-z0-9]+)?)") + "$", RegexOptions.IgnoreCase);
            string virtualDirectory = virtualPath.Substring(0, virtualPath.LastIndexOf('/') + 1);
            foreach (var file in Directory.GetFiles(directory).Select(System.IO.Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal))
            {
                if (pattern.IsMatch(file) && !file.Contains(".min.") && !file.Contains("-vsdoc"))
                {
                    yield return new BundleFile(virtualDirectory + file, System.IO.Path.Combine(directory, file));
                    yield break;
                }
            }
        }

        /// <summary>
        /// Reads, orders and joins the files, then runs the transforms.
        /// </summary>
        public virtual BundleResponse GenerateBundleResponse(BundleContext context)
        {
            var files = (Orderer ?? new DefaultBundleOrderer()).OrderFiles(context, EnumerateFiles(context)).ToList();
            var content = new StringBuilder();
            foreach (var file in files)
            {
                if (content.Length > 0)
                    content.Append(ConcatenationToken);
                content.Append(File.ReadAllText(file.PhysicalPath));
            }
            var response = new BundleResponse(content.ToString(), files);
            foreach (var transform in Transforms)
                transform.Process(context, response);
            return response;
        }
    }

    /// <summary>
    /// A bundle of script files, joined with ";" between files.
    /// </summary>
    public class ScriptBundle : Bundle
    {
        public ScriptBundle(string virtualPath)
            : this(virtualPath, null)
        {
        }

        public ScriptBundle(string virtualPath, string cdnPath)
            : base(virtualPath, cdnPath, new JsContentType())
        {
        }

        protected override string ConcatenationToken => ";" + Environment.NewLine;

        private class JsContentType : IBundleTransform
        {
            public void Process(BundleContext context, BundleResponse response)
            {
                response.ContentType = "text/javascript";
            }
        }
    }

    /// <summary>
    /// Minifies CSS with WebGrease's minifier and sets the content type.
    /// </summary>
    public class CssMinify : IBundleTransform
    {
        public virtual void Process(BundleContext context, BundleResponse response)
        {
            if (!context.EnableInstrumentation)
                response.Content = new Microsoft.Ajax.Utilities.Minifier().MinifyStyleSheet(response.Content, new Microsoft.Ajax.Utilities.CssSettings());
            response.ContentType = "text/css";
        }
    }
}
