using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.UI;
using LightInject;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.eShop.Web.Base.Services;
using Evvilix.Sys.Lib.Collection.Cache;
using Evvilix.Sys.Lib.Globalization;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Sys.Lib.Utils;
using static System.String;
using Module = Evvilix.eShop.Lib.Configuration.Module;
using Page = System.Web.UI.Page;

namespace Evvilix.eShop.Web.Base
{
    /// <summary>
    /// This class provides easy accessors to resources in the eShop web application.
    /// </summary>
    public static class Domain
    {
        /// <summary>
        /// The dependency injection service container.
        /// </summary>
        public static readonly ServiceContainer ServiceContainer = ServiceConfiguration.CreateServiceContainer();

        static bool _initialized;
        static LanguageMappings _languageMappings;

        /// <summary>
        /// Gets the current Configuration reference for this eShop web application.
        /// </summary>
        public static eShopConfiguration Configuration
        {
            get
            {
                // Prefers the configuration attached to the session's eShopSession; falls back to
                // the client-wide configuration when there is no session, no Main object or no
                // admin configuration.
                if (MainClass is { Library.eShopSession.WebAdminConfiguration: {} so })
                    return so;

                return eShopClient.Configuration;
            }
        }

        /// <summary>
        /// Gets the site configuration of the current session, or of the eShop client when the session has none.
        /// </summary>
        public static Site Site
        {
            get
            {
                // Same precedence as Configuration: session site first, then the eShop client's
                // site.
                if (MainClass is { Library.eShopSession.Site: { } sessionSite })
                    return sessionSite;

                return eShopClient.Site;
            }
        }

        /// <summary>
        /// Gets a reference to the persistent cache, for fast access to storage and such.
        /// </summary>
#pragma warning disable CS0618 // Type or member is obsolete
        public static PersistentCache PersistentCache
        {
            get { return ServiceContainer.GetInstance<PersistentCache>(); }
        }
#pragma warning restore CS0618 // Type or member is obsolete

        /// <summary>
        /// Gets a Evvilix web application cache instance.
        /// </summary>
        public static ZCache Cache => ServiceContainer.GetInstance<ZCache>();

        /// <summary>
        /// Virtual directory for current request.
        /// </summary>
        public static string VirtualDirectory
        {
            get
            {
                var result = HttpRuntime.AppDomainAppVirtualPath;
                // Drops only the leading slash, so "/shop" becomes "shop" and the root "/" becomes
                // an empty string; null passes through unchanged.
                return result != null && result.StartsWith("/") ? result.Substring(1) : result;
            }
        }

        /// <summary>
        /// Gets HostName the current Request came from
        /// </summary>
        public static string HostName => Context.Request.Url.Host;

        /// <summary>
        /// Provides access to the global eShopClient instance.
        /// </summary>
        public static eShopClient eShopClient => ServiceContainer.GetInstance<Services.eShopClientAccessor>()?.eShopClient;

        /// <summary>
        /// Gets the http context associated with the current request.
        /// </summary>
        public static HttpContext Context => HttpContext.Current;

        /// <summary>
        /// Gets a reference to the apsx page which has been found as remap-handler for this http request.
        /// </summary>
        public static Page HandlerPage => HttpContext.Current.Handler as Page;

        /// <summary>
        /// Gets a reference to srver utility instance.
        /// </summary>
        public static HttpServerUtility Server
        {
            get
            {
                if (Context == null)
                {
                    return null;
                }
                return Context.Server;
            }
        }

        /// <summary>
        /// Gets a reference to the main eShop resource manager instance.
        /// </summary>
        public static ResXResourceManager ResourceManager => ServiceContainer.GetInstance<ResXResourceManager>();

        /// <summary>
        /// Gets the currently valid eShop main class, the eShop session object.
        /// </summary>
        public static Main MainClass
        {
            get
            {
                var context = HttpContext.Current;

                // Null outside a request or where session state is unavailable, for example in
                // handlers without session access; callers must handle a null Main.
                return context?.Session?["evvilix.main"] as Main;
            }
        }

        /// <summary>
        /// The path to the folder containing the current theme.
        /// </summary>
        public static String ThemeFolderPath
        {
            get
            {
                var m = MainClass;

                if (m?.Library.eShopSession != null)
                {
                    var user = m.Library.eShopSession.User;
                    if (user != null && !IsNullOrEmpty(user.Design))
                    {
                        return "Themes/" + user.Design + "/";
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Gets a list of 2 letter language id codes and their matching language id.
        /// </summary>
        public static LanguageMappings LanguageMappings
        {
            get
            {
                // Lazily loaded once per AppDomain with no locking, so concurrent first calls may
                // each build and save their own instance; the last assignment wins.
                if (_languageMappings == null)
                {
                    try
                    {
                        var path = AppDomain.CurrentDomain.BaseDirectory;
                        path = Path.Combine(path, @"Config\languagemap.config");
                        // When the file is missing, default mappings are created and written out
                        // so later starts load the same file.
                        if (!File.Exists(path))
                        {
                            _languageMappings = new LanguageMappings(true);
                            _languageMappings.SaveToFile(path);
                        }
                        else
                        {
                            _languageMappings = new LanguageMappings();
                            _languageMappings.LoadFromFile(path);
                        }
                    }
                    catch
                    {
                        // Any read, parse or write failure falls back to in-memory defaults
                        // without logging and is not retried, because the field is now non-null.
                        _languageMappings = new LanguageMappings(true);
                    }
                }
                return _languageMappings;
            }
        }

        /// <summary>
        /// Resolves a service of given type using configured DI container.
        /// </summary>
        /// <typeparam name="T">Name of the service type.</typeparam>
        /// <returns>Name of the resolved service</returns>
        public static T Resolve<T>()
        {
            return ServiceContainer.GetInstance<T>();
        }

        /// <summary>
        /// Resolves all service of given type using configured DI container.
        /// </summary>
        /// <typeparam name="T">Name of the service type.</typeparam>
        /// <returns>Name of the resolved service</returns>
        public static IEnumerable<T> ResolveAll<T>()
        {
            return ServiceContainer.GetAllInstances<T>();
        }

        /// <summary>
        /// Calls method on every registered T; an exception from one service is logged and does not
        /// stop the rest. The ToList snapshot resolves all instances before any call.
        /// </summary>
        public static void InvokeForAll<T>(Action<T> method)
        {
            ResolveAll<T>().ToList().ForEach(o =>
            {
                try
                {
                    method.Invoke(o);
                }
                catch (Exception ex)
                {
                    Logging.LogError(Severity.Error, ex.Message);
                }
            });
        }

        /// <summary>
        /// Resolves a service of given type using configured DI container.
        /// </summary>
        /// <typeparam name="T">Name of the service type.</typeparam>
        /// <param name="serviceName">Name of the service</param>
        /// <returns>Name of the resolved service</returns>
        public static T Resolve<T>(String serviceName)
        {
            // A missing or failing named registration yields default(T) (null for reference types)
            // rather than an exception.
            try
            {
                return ServiceContainer.GetInstance<T>(serviceName);
            }
            catch
            {
                return default(T);
            }
        }

        /// <summary>
        /// Returns name of the current page based on information in current application context.
        /// </summary>
        /// <remarks>This implementation works well when invoked under one of the known usecases:
        /// - Within .aspx handler such as "Contacts/Addresses.aspx" => returns "contacts/addresses".
        /// - Performed through single web/main.aspx entrypoint where additional query parameters exist
        /// such that "main.aspx?page=addresses" etc.
        /// </remarks>
        public static string GetCurrentPageName()
        {
            var context = HttpContext.Current;
            // Throws when there is no current HttpContext; this must be called during a request.
            var requestPath = Path.GetFileName(context.Request.PhysicalPath);

            // if request for main.aspx make sure that we have page set by parameters, which is can happen in case of
            // not using arp/asp.net routes - for example on IIS older versions.

            if (context.Request.RequestContext.RouteData.Values.TryGetValue("page", out var page))
            {
                return page.ToString();
            }

            if (requestPath.Equals("main.aspx", StringComparison.OrdinalIgnoreCase))
            {
                var m = context.Request["page"];
                // Falls back from "page" to "module"; with neither present, main.aspx is treated
                // as the front page.
                if (IsNullOrWhiteSpace(m))
                {
                    m = context.Request["module"];
                }

                if (IsNullOrWhiteSpace(m))
                {
                    return "front";
                }

                // Only query-string names are lowercased; route values and file names keep their
                // case.
                return m.ToLower();
            }

            // remove request extension from given physical url which is essentially a page name as well
            requestPath = Path.GetFileNameWithoutExtension(requestPath);

            return requestPath;
        }

        /// <summary>
        /// Loads plugin statement from skin configuration file and optionally instantiates plugin.
        /// </summary>
        /// <param name="statement">The plugin statement to instantiate.</param>
        /// <param name="container">Reference to dependency injection service container.</param>
        /// <returns>Returns true whenever given plugin has been loaded already, otherwise false.</returns>
        internal static bool LoadPluginFromStatement(PluginStatement statement, ServiceContainer container = null)
        {
            return ServiceConfiguration.LoadPluginFromStatement(statement, container);
        }

        /// <summary>
        /// Hooks the critical logging handler into the custom log element, once.
        /// </summary>
        /// <returns>Always true.</returns>
        public static bool Initiate()
        {
            // Not thread-safe: two concurrent first calls could both subscribe, so CriticalLogging
            // would run twice per message.
            if (!_initialized)
            {
                // The direct cast throws InvalidCastException if the "Custom" element exists but
                // is some other type.
                CustomElement element = (CustomElement)Logging.GetElement("Custom");
                if (element != null)
                {
                    element.OnCustomLogging += CriticalLogging;
                }
                _initialized = true;
            }
            return true;
        }

        /// <summary>
        /// The pause gives pending log writes time to finish before the container and transport are
        /// disposed; shortening it may lose final log entries.
        /// </summary>
        public static void Dispose()
        {
            // wait for all logging events.
            Thread.Sleep(1000);

            ServiceContainer.Dispose();
            Transport.Dispose();
        }

        public static bool IsSupportedCulture(String culture)
        {
            if (Site != null && Site.Cultures != null && !IsNullOrEmpty(culture))
            {
                // Cultures is indexed by culture name and must return null for unknown names for
                // this check to work.
                Culture c = (Culture)Site.Cultures[culture];

                return c != null && c.Enabled;
            }

            return false;
        }

        private static void CriticalLogging(LogMessageBody body)
        {
            var context = HttpContext.Current;
            // Log messages raised outside a request, such as from background threads, are not
            // turned into exceptions.
            if (context == null)
            {
                return;
            }

            Exception inner = null;
            if (body.Detail != null)
            {
                // Non-exception detail is wrapped so that its text survives as the inner
                // exception.
                inner = (body.Detail as Exception) ?? new Exception(body.Detail.ToString());
            }

            var exception = new eShopException(body.Message, inner);
            if (body.CallingMethodInfo != null)
            {
                exception.Source = body.CallingMethodInfo.ToString();
            }

            // No throw while rendering the error page itself, which would otherwise recurse into
            // another error.
            if (!context.Request.Path.EndsWith("error.aspx", StringComparison.OrdinalIgnoreCase))
            {
                throw exception;
            }
        }

        /// <summary>
        ///     Converts the specified application-relative or absolute URL path into its absolute URL equivalent.
        /// </summary>
        public static string GetApplicationPath(string relativePath)
        {
            if (!IsNullOrEmpty(relativePath))
                relativePath = relativePath.TrimStart('/');
            // Always has exactly one slash between parts: ApplicationPath "/shop" with
            // "/cart.aspx" gives "/shop/cart.aspx"; at the site root it gives "/cart.aspx", and
            // null or empty gives a trailing "/".
            return ApplicationPath + '/' + relativePath;
        }

        /// <summary>
        ///     Gets the application path part of the request url, without protocol or domain name.
        /// </summary>
        /// <value>The application path.</value>
        public static string ApplicationPath => HttpContext.Current.Request.ApplicationPath?.TrimEnd('/') ?? Empty;

        /// <summary>
        ///     Gets the full application path (including protocol), without file name.
        /// </summary>
        /// <value>The full application path.</value>
        public static string FullApplicationPath
        {
            get
            {
                var request = HttpContext.Current.Request;
                return new Uri(request.Url, request.ApplicationPath ?? "").ToString().TrimEnd('/');
            }
        }

        public static void EstablishServerConnection()
        {
        }
    }
}
