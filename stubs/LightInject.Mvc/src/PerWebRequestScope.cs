// A stand-in for the per-web-request scoping of the LightInject.Web package, because NuGet here
// does not serve it. Each web request gets its own LightInject scope, begun when the request
// begins and disposed when it ends (LightInjectHttpModule, registered before the application starts).
using System;
using System.Web;
using Microsoft.Web.Infrastructure.DynamicModuleHelper;

[assembly: PreApplicationStartMethod(typeof(LightInject.Web.LightInjectHttpModuleInitializer), "Initialize")]

namespace LightInject.Web
{
    /// <summary>
    /// Registers <see cref="LightInjectHttpModule"/> with the ASP.NET pipeline.
    /// </summary>
    public static class LightInjectHttpModuleInitializer
    {
        private static bool isInitialized;

        public static void Initialize()
        {
            if (isInitialized)
                return;
            isInitialized = true;
            DynamicModuleUtility.RegisterModule(typeof(LightInjectHttpModule));
        }
    }

    /// <summary>
    /// Ends the request's scope (made on first use by PerWebRequestScopeManager) at the end of the request.
    /// </summary>
    public class LightInjectHttpModule : IHttpModule
    {
        public void Init(HttpApplication context)
        {
            context.EndRequest += (s, e) => EndScope(((HttpApplication)s).Context);
        }

        internal static void EndScope(HttpContext context)
        {
            if (context?.Items[PerWebRequestScopeManager.Key] is Scope scope)
            {
                scope.Dispose();
                context.Items.Remove(PerWebRequestScopeManager.Key);
            }
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Keeps the current scope in the items of the current request (or on the thread outside a request). Within a
    /// request the scope is made on first use (so code running before the module's BeginRequest, such as
    /// Application_Start, gets one too) and ended with the request.
    /// </summary>
    public class PerWebRequestScopeManager : ScopeManager
    {
        internal const string Key = "LightInject.Web.Scope";

        [ThreadStatic]
        private static Scope threadScope;

        public PerWebRequestScopeManager(IServiceFactory serviceFactory)
            : base(serviceFactory)
        {
        }

        public override Scope CurrentScope
        {
            get
            {
                var context = HttpContext.Current;
                if (context == null)
                    return threadScope;
                if (!(context.Items[Key] is Scope scope))
                {
                    scope = new Scope(this, null);
                    context.Items[Key] = scope;
                }
                return scope;
            }
            set
            {
                var context = HttpContext.Current;
                if (context != null)
                    context.Items[Key] = value;
                else
                    threadScope = value;
            }
        }
    }

    /// <summary>
    /// Provides the <see cref="PerWebRequestScopeManager"/>.
    /// </summary>
    public class PerWebRequestScopeManagerProvider : ScopeManagerProvider
    {
        protected override IScopeManager CreateScopeManager(IServiceFactory serviceFactory)
        {
            return new PerWebRequestScopeManager(serviceFactory);
        }
    }

    public static class PerWebRequestScopeExtensions
    {
        internal static IServiceContainer Container { get; private set; }

        /// <summary>
        /// Makes each web request its own scope of the container.
        /// </summary>
        public static void EnablePerWebRequestScope(this IServiceContainer serviceContainer)
        {
            if (serviceContainer is ServiceContainer container && !(container.ScopeManagerProvider is PerWebRequestScopeManagerProvider))
            {
                container.ScopeManagerProvider = new PerWebRequestScopeManagerProvider();
            }
            Container = serviceContainer;
        }
    }
}
