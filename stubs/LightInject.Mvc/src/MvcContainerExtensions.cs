// A stand-in for the LightInject.Mvc package (with the per-web-request scoping of LightInject.Web),
// because NuGet here does not serve either. Only the members the shop calls are here:
// RegisterControllers, EnableMvc, and the web request scope they need.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Mvc;
using LightInject.Web;

namespace LightInject.Mvc
{
    /// <summary>
    /// Registers MVC controllers in a LightInject container and makes it MVC's dependency resolver.
    /// </summary>
    public static class MvcContainerExtensions
    {
        /// <summary>
        /// Registers every concrete <see cref="IController"/> of the calling assembly.
        /// </summary>
        public static void RegisterControllers(this IServiceRegistry serviceRegistry)
        {
            serviceRegistry.RegisterControllers(Assembly.GetCallingAssembly());
        }

        /// <summary>
        /// Registers every concrete <see cref="IController"/> of the given assemblies, one instance a request.
        /// </summary>
        public static void RegisterControllers(this IServiceRegistry serviceRegistry, params Assembly[] assemblies)
        {
            foreach (var assembly in assemblies)
            {
                foreach (var type in GetLoadableTypes(assembly).Where(t => t.IsClass && !t.IsAbstract && typeof(IController).IsAssignableFrom(t)))
                {
                    serviceRegistry.Register(type, new PerRequestLifeTime());
                }
            }
        }

        /// <summary>
        /// Scopes the container to each web request and sets it as MVC's dependency resolver.
        /// </summary>
        public static void EnableMvc(this IServiceContainer serviceContainer)
        {
            serviceContainer.EnablePerWebRequestScope();
            DependencyResolver.SetResolver(new LightInjectMvcDependencyResolver(serviceContainer));
        }

        internal static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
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
    }

    /// <summary>
    /// MVC dependency resolver answering from a LightInject container.
    /// </summary>
    public class LightInjectMvcDependencyResolver : IDependencyResolver
    {
        private readonly IServiceContainer serviceContainer;

        public LightInjectMvcDependencyResolver(IServiceContainer serviceContainer)
        {
            this.serviceContainer = serviceContainer;
        }

        public object GetService(Type serviceType)
        {
            return serviceContainer.TryGetInstance(serviceType);
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            return serviceContainer.GetAllInstances(serviceType);
        }
    }
}
