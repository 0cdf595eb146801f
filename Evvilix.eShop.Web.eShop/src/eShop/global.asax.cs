/*
 * Sets up the web application and hooks into the ASP.NET request pipeline. Application_Start
 * initializes the domain and then registers Web API, filters, routes, areas, bundles and model
 * metadata, calling plugins before and after this setup. A request may be redirected to a
 * maintenance page, remapped to a page under /Pages when the requested .aspx is missing, and
 * transferred to a themed copy of the page when one exists. Errors are stored for error.aspx. When
 * the application ends, the runtime's shutdown reason is written to the Windows event log before
 * the domain is disposed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Optimization;
using System.Web.Routing;

using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Extensions;
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.eShop.Web.eShop.Areas.ZAdmin.Helpers;

using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.eShop.Web.eShop
{
    public class Global : System.Web.HttpApplication
    {
        public Global()
        {
            InitializeComponent();
        }

        protected void Application_Start(object sender, EventArgs e)
        {
            // TLS 1.2 is set as the ServicePointManager protocol first, before the domain is
            // initialized.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // A failed initialization is only logged; startup goes on with plugin and route
            // registration.
            if (Domain.Initiate())
            {
                Logging.Log(LogContent.Information, "Application started successfully.", "Domain Name: " + AppDomain.CurrentDomain.FriendlyName);
            }
            else
            {
                Logging.Log(LogContent.Error, "Cannot initialize the context for this application.");
            }
            PluginHelper.ExecuteForEachPlugin(plugin => plugin.PreApplicationStart());
            GlobalConfiguration.Configure(WebApiConfig.Register);
            FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
            // Plugin routes are added before the built-in ones, and the route table uses the first
            // match, so a plugin route wins over a later route for the same URL.
            PluginHelper.ExecuteForEachPlugin(plugin => plugin.RegisterRoutes(RouteTable.Routes));
            // "/search" goes to main.aspx with the articlelist page.
            RouteTable.Routes.MapPageRoute("default-search", "search", "~/main.aspx", checkPhysicalUrlAccess: false,
                defaults: new RouteValueDictionary(new { page = "articlelist" }));

            RouteConfig.RegisterRoutes(RouteTable.Routes);

            AreaRegistration.RegisterAllAreas();

            // Plugins' OnApplicationStart runs only after routes and areas are registered.
            PluginHelper.ExecuteForEachPlugin(plugin => plugin.OnApplicationStart());

            BundleConfig.RegisterBundles(BundleTable.Bundles);
            ModelMetadataProviders.Current = new HumanizerMetadataProvider();
            // The ZAdmin views compiled into this assembly (ASP/) come before the physical ones.
            RazorGeneratorMvcStart.Start();
        }

        protected void Session_Start(object sender, EventArgs e)
        {

        }

        protected void Application_BeginRequest(object sender, EventArgs e)
        {
            if (MaintenanceData.Instance.Enabled == true && !Request.IsLocalOrAdmin())
            {
                string maintenanceUrl = Domain.ApplicationPath + "/Pages/Maintenance.aspx";
                if (!Request.Path.Equals(maintenanceUrl, StringComparison.OrdinalIgnoreCase))
                {
                    // While maintenance is enabled, non-local, non-admin requests get a 307 with
                    // Retry-After 1800 seconds. The maintenance page itself is exempt, which
                    // avoids a redirect loop, and Response.End stops further processing.
                    Response.StatusCode = 307;
                    Response.StatusDescription = "Temporary redirect to maintenance page";
                    Response.RedirectLocation = maintenanceUrl;
                    Response.AppendHeader("Retry-After", "1800");
                    Response.End();
                    return;
                }
            }
            string url2 = Request.AppRelativeCurrentExecutionFilePath;
            if (url2.EndsWith(".aspx", StringComparison.OrdinalIgnoreCase) && !System.IO.File.Exists(Server.MapPath(url2)))
            {
                // If the .aspx does not exist, perhaps it was renamed in the website root directory.
                // In this case, try to find it in "/Pages"
                string pagesUrl = url2.Insert(1, "/Pages");
                // The rewrite happens only when the /Pages copy exists: ~/checkout.aspx is tried
                // as ~/Pages/checkout.aspx.
                if (System.IO.File.Exists(Server.MapPath(pagesUrl)))
                {
                    Context.RewritePath(pagesUrl, false);
                }
            }
        }

        protected void Application_PreRequestHandlerExecute(object sender, EventArgs e)
        {
            // Map a themed page
            string url = Request.AppRelativeCurrentExecutionFilePath;
            // Pages already under ~/Themes are skipped, so a transferred themed page is not mapped
            // again.
            if (!url.StartsWith("~/Themes", StringComparison.OrdinalIgnoreCase) && url.EndsWith(".aspx", StringComparison.OrdinalIgnoreCase))
            {
                string themeFolder = Domain.ThemeFolderPath;
                if (themeFolder != null)
                {
                    // The theme folder path is inserted right after "~/", so ~/main.aspx becomes
                    // "~/", then the theme folder path, then main.aspx.
                    string themeUrl = url.Insert(2, themeFolder);
                    if (System.IO.File.Exists(Server.MapPath(themeUrl)))
                    {
                        // Server.Transfer runs the themed page instead, keeping the form and query
                        // string, and ends the current handler.
                        Server.Transfer(themeUrl, true);
                    }
                }
            }
        }

        protected void Application_EndRequest(object sender, EventArgs e)
        {

        }

        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {
        }

        protected void Application_PostAuthorizeRequest()
        {
            // Enable session state for MVC
            HttpContext.Current.SetSessionStateBehavior(System.Web.SessionState.SessionStateBehavior.Required);
        }

        protected void Application_Error(object sender, EventArgs e)
        {
            Exception ex = Server.GetLastError();
            // Kept in application state for error.aspx, which displays the error and then clears
            // it.
            Application["LastApplicationError"] = ex;
        }

        protected void Session_End(object sender, EventArgs e)
        {
            Evvilix.Sys.Lib.Utils.Utilities.DisposeObject(Domain.MainClass);
        }

        protected void Application_End(object sender, EventArgs e)
        {
            try
            {
                // Any failure in this block, including the reflection reads below, is swallowed,
                // so Domain.Dispose still runs.
                if (!EventLog.SourceExists(".NETRuntime"))
                {
                    EventLog.CreateEventSource(".NETRuntime", "Application");
                }

                // Reads the private static runtime instance, then its shutdown message and stack,
                // and writes both to the event log as one error entry.
                object o = typeof(HttpRuntime).InvokeMember("_theRuntime",
                            BindingFlags.NonPublic
                              | BindingFlags.Static
                              | BindingFlags.GetField,
                              null, null, null);

                if (o != null)
                {
                    string shutDownMessage = (string)o.GetType().InvokeMember("_shutDownMessage",
                                                BindingFlags.NonPublic
                                                  | BindingFlags.Instance
                                                  | BindingFlags.GetField,
                                                  null, o, null);

                    string shutDownStack = (string)o.GetType().InvokeMember("_shutDownStack",
                                                BindingFlags.NonPublic
                                                  | BindingFlags.Instance
                                                  | BindingFlags.GetField,
                                                  null, o, null);
                    string msgText = string.Format("\r\n\r\n_shutDownMessage={0}\r\n\r\n_shutDownStack={1}", shutDownMessage, shutDownStack);
                    EventLog eventLog = new EventLog { Source = ".NET Runtime" };
                    eventLog.WriteEntry(msgText, EventLogEntryType.Error);
                }
            }
            // ReSharper disable once EmptyGeneralCatchClause
            catch
            {
            }

            Domain.Dispose();
        }

        public override string GetVaryByCustomString(System.Web.HttpContext context, string custom)
        {
            // For the "sessionid" key, output caching varies by the ASP.NET_SessionID cookie
            // value, giving each session its own cached copy. Without the cookie, or for any other
            // key, the base implementation decides.
            if (string.Equals(custom, "sessionid", StringComparison.OrdinalIgnoreCase))
            {
                HttpCookie cookie = context.Request.Cookies["ASP.NET_SessionID"];

                if (cookie != null)
                {
                    return cookie.Value;
                }
            }
            return base.GetVaryByCustomString(context, custom);
        }

        #region Web Form Designer generated code
        private void InitializeComponent()
        {
        }
        #endregion
    }
}
