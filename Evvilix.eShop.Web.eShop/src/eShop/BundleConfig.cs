/*
 * Defines a style bundle and its CSS minifying transform, and registers every script and style
 * bundle at startup. RegisterBundles creates the shared core and plugin bundles, then walks each
 * resolved plugin. Themes get their own js, js-admin and style bundles under ~/Themes/<name>/, and
 * other plugins add to the shared ~/Plugins bundles. Every bundle uses a non-ordering orderer, so
 * files come out in include order, and missing files are logged and skipped. EvvilixHeader and
 * EvvilixFooter render these bundles by the same virtual paths, so a path renamed here must change
 * there too.
 */
using System;
using System.Linq;
using System.Web;

using System.IO;

using System.Net.Mime;
using System.Diagnostics;
using System.Collections.Concurrent;

using System.Web.Optimization;
using System.Web.Hosting;

using Microsoft.Ajax.Utilities;

using Evvilix.Sys.Lib.Log;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Plugins;

namespace Evvilix.eShop.Web.eShop
{
    /// <summary>
    /// A style bundle that keeps files in the order they were included and minifies with
    /// EvvilixCssMinify.
    /// </summary>
    public class EvvilixStyleBundle : Bundle
    {
        /// <summary>
        /// Replacing the default orderer matters for CSS, where later files override earlier ones,
        /// for example a theme's site.css coming after its style parts.
        /// </summary>
        public EvvilixStyleBundle(string virtualPath)
            : base(virtualPath, new IBundleTransform[] { new EvvilixCssMinify() })
        {
            Orderer = new NonOrderingBundleOrderer();
        }

        public EvvilixStyleBundle(string virtualPath, string cdnPath)
            : base(virtualPath, cdnPath, new IBundleTransform[] { new EvvilixCssMinify() })
        {
            Orderer = new NonOrderingBundleOrderer();
        }
    }

    /// <summary>
    /// The transform used by every EvvilixStyleBundle. It minifies only when instrumentation is off
    /// and sets the content type in both cases.
    /// </summary>
    public class EvvilixCssMinify : IBundleTransform
    {
        internal static readonly CssMinify Instance = new CssMinify();

        internal static string CssContentType = "text/css";

        public virtual void Process(BundleContext context, BundleResponse response)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            if (response == null)
            {
                throw new ArgumentNullException("response");
            }

            // With instrumentation on, the bundled content passes through unchanged, which leaves
            // the individual files readable.
            if (!context.EnableInstrumentation)
            {
                Minifier minifier = new Minifier();
                var content = response.Content;

                // CommentMode None strips every comment, and IgnoreAllErrors lets the minifier
                // keep going on stylesheets it cannot fully parse instead of reporting errors.
                CssSettings settings = new CssSettings { CommentMode = CssComment.None };
                settings.IgnoreAllErrors = true;

                var minify = minifier.MinifyStyleSheet(content, settings);

                response.Content = minify;
            }
            response.ContentType = CssContentType;
        }
    }

    public static class BundleConfig
    {
        /// <summary>
        /// The admin template editor bundles: knockout-ace.js sits between knockout and editor.js,
        /// and that order holds because of the non-ordering orderer. {version} matches a
        /// version-numbered file name.
        /// </summary>
        public static void RegisterZAdminBundles(BundleCollection bundles)
        {
            bundles.Add(new ScriptBundle("~/Scripts/templateEditor") { Orderer = new NonOrderingBundleOrderer() }.Include(
                        "~/Scripts/knockout-{version}.js").Include(
                        "~/scripts/jquery.cookie.js").Include(
                        "~/Areas/ZAdmin/Scripts/Templates/knockout-ace.js").Include(
                        "~/Areas/ZAdmin/Scripts/Templates/editor.js"));


            bundles.Add(new EvvilixStyleBundle("~/z-admin/css").Include(
                       "~/Areas/ZAdmin/Content/Templates/editor.css").Include(
                       "~/Areas/ZAdmin/Content/admin-style.css"));
        }
        public static void RegisterBundles(BundleCollection bundles)
        {
            // The shared bundles are added to the collection before they are filled; the
            // collection holds the same objects, so the Include calls below still reach the
            // registered bundles.
            var core = new ScriptBundle("~/Scripts/core") { Orderer = new NonOrderingBundleOrderer() };

            var pluginsjs = new ScriptBundle("~/Plugins/js") { Orderer = new NonOrderingBundleOrderer() };
            var pluginsjsadmin = new ScriptBundle("~/Plugins/js-admin") { Orderer = new NonOrderingBundleOrderer() };

            var pluginsStyleBundle = new EvvilixStyleBundle("~/Plugins/style");

            bundles.Add(core);
            bundles.Add(pluginsjs);
            bundles.Add(pluginsStyleBundle);
            bundles.Add(pluginsjsadmin);

            // jQuery comes first and Evvilix Core.js last in the core bundle, because the orderer
            // keeps this order.
            core.Include("~/scripts/jquery-{version}.js")
                .Include("~/scripts/shahash.js")
                .Include("~/scripts/jquery.cookie.js")
                .Include("~/scripts/queryString.js");

            core.Include("~/scripts/Evvilix/Core.js");

            foreach (var plugin in Domain.ResolveAll<IPlugin>())
            {
                // A plugin that is an EvvilixTheme never contributes to the shared plugin bundles.
                // A theme with an empty name gets no bundles at all, so its parts are not included
                // anywhere.
                if (plugin is EvvilixTheme zeroTheme)
                {
                    if (!string.IsNullOrEmpty(zeroTheme.GetThemeName()))
                    {
                        var smartScripts = new ScriptBundle("~/Themes/" + zeroTheme.GetThemeName() + "/js") { Orderer = new NonOrderingBundleOrderer() };
                        var smartScriptsAdmin = new ScriptBundle("~/Themes/" + zeroTheme.GetThemeName() + "/js-admin") { Orderer = new NonOrderingBundleOrderer() };

                        var smartStyles = new EvvilixStyleBundle("~/Themes/" + zeroTheme.GetThemeName() + "/style");

                        // The core stylesheet goes first so that theme parts and site.css come
                        // after it.
                        smartStyles.Include("~/styles/Evvilix.Core.css");

                        var scripts = zeroTheme.GetScriptParts().Where(script => !string.IsNullOrEmpty(script));

                        foreach (var script in scripts)
                        {
                            // Each part is checked on disk through MapPath. A missing file is
                            // logged as critical and left out, so one wrong path does not stop the
                            // other parts or themes from registering.
                            if (File.Exists(HostingEnvironment.MapPath(script)))
                            {
                                smartScripts.Include(script);
                            }
                            else
                            {
                                Logging.LogError(Severity.Critical, "Theme Script Bundle Error: The path {0} does not exist.", script);
                            }
                        }

                        var themeFilePath = Path.Combine("~/Themes/", zeroTheme.GetThemeName(), "site.js");

                        if (!File.Exists(HostingEnvironment.MapPath(themeFilePath)))
                        {
                            // An empty site.js is created when absent, so the theme bundle can
                            // always include it. This needs write access to the theme folder at
                            // startup.
                            File.WriteAllBytes(HostingEnvironment.MapPath(themeFilePath), new byte[0]);
                        }

                        smartScripts.Include(themeFilePath);

                        var adminScripts = zeroTheme.GetAdminScriptParts().Where(script => !string.IsNullOrEmpty(script));

                        foreach (var script in adminScripts)
                        {
                            if (File.Exists(HostingEnvironment.MapPath(script)))
                            {
                                smartScriptsAdmin.Include(script);
                            }
                            else
                            {
                                Logging.LogError(Severity.Critical, "Theme Admin Script Bundle Error: The path {0} does not exist.", script);
                            }
                        }

                        // Admin.js is appended after all of the theme's admin parts.
                        smartScriptsAdmin.Include("~/Scripts/Evvilix/Admin.js");

                        var styles = zeroTheme.GetStyleParts().Where(style => !string.IsNullOrEmpty(style));

                        foreach (var style in styles)
                        {
                            if (File.Exists(HostingEnvironment.MapPath(style)))
                            {
                                smartStyles.Include(style);
                            }
                            else
                            {
                                Logging.LogError(Severity.Critical, "Theme Style Bundle Error: The path {0} does not exist.", style);
                            }
                        }
                        
                        var themeStyleFilePath = Path.Combine("~/Themes/", zeroTheme.GetThemeName(), "site.css");

                        if (!File.Exists(HostingEnvironment.MapPath(themeStyleFilePath)))
                        {
                            // site.min.css is created only together with a missing site.css, so an
                            // existing site.css without a min file gets none from this code.
                            File.WriteAllBytes(HostingEnvironment.MapPath(themeStyleFilePath), new byte[0]);
                            File.WriteAllBytes(HostingEnvironment.MapPath(Path.Combine("~/Themes/", zeroTheme.GetThemeName(), "site.min.css")), new byte[0]);
                        }

                        smartStyles.Include(themeStyleFilePath);

                        // Each theme's bundles are added only after they are filled, as
                        // ~/Themes/<name>/js, /style and /js-admin. The header and footer build
                        // the same paths from the user's design.
                        bundles.Add(smartScripts);
                        bundles.Add(smartStyles);
                        bundles.Add(smartScriptsAdmin);
                    }
                }
                else
                {
                    // For plugins that are not themes, files within each shared bundle follow the
                    // order in which plugins are resolved. Admin scripts go to their own bundle,
                    // which the footer renders only for administrators.
                    var adminScripts = plugin.GetAdminScriptParts().Where(script => !string.IsNullOrEmpty(script));

                    foreach (var script in adminScripts)
                    {
                        if (File.Exists(HostingEnvironment.MapPath(script)))
                        {
                            pluginsjsadmin.Include(script);
                        }
                        else
                        {
                            Logging.LogError(Severity.Critical, "Plugin Admin Script Bundle Error: The path {0} does not exist.", script);
                        }
                    }

                    var scripts = plugin.GetScriptParts().Where(script => !string.IsNullOrEmpty(script));

                    foreach (var script in scripts)
                    {
                        if (File.Exists(HostingEnvironment.MapPath(script)))
                        {
                            pluginsjs.Include(script);
                        }
                        else
                        {
                            Logging.LogError(Severity.Critical, "Plugin Script Bundle Error: The path {0} does not exist.", script);
                        }
                    }

                    var styles = plugin.GetStyleParts().Where(style => !string.IsNullOrEmpty(style));

                    foreach (var style in styles)
                    {
                        if (File.Exists(HostingEnvironment.MapPath(style)))
                        {
                            pluginsStyleBundle.Include(style);
                        }
                        else
                        {
                            Logging.LogError(Severity.Critical, "Plugin Style Bundle Error: The path {0} does not exist.", style);
                        }
                    }
                }
            }

            //Bundle ZAdmin Bundles
            RegisterZAdminBundles(bundles);
        }
    }
}
