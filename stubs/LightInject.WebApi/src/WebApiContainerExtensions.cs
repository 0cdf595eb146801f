// A stand-in for the LightInject.WebApi package, because NuGet here does not serve it.
// Only the members the shop calls are here: RegisterApiControllers and EnableWebApi.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dependencies;

namespace LightInject.WebApi
{
    /// <summary>
    /// Registers Web API controllers in a LightInject container and makes it Web API's dependency resolver.
    /// </summary>
    public static class WebApiContainerExtensions
    {
        /// <summary>
        /// Registers every concrete <see cref="IHttpController"/> of the given assemblies, one instance a request.
        /// </summary>
        public static void RegisterApiControllers(this IServiceRegistry serviceRegistry, params Assembly[] assemblies)
        {
            foreach (var assembly in assemblies)
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }

                foreach (var type in types.Where(t => t.IsClass && !t.IsAbstract && typeof(IHttpController).IsAssignableFrom(t)))
                {
                    serviceRegistry.Register(type, new PerRequestLifeTime());
                }
            }
        }

        /// <summary>
        /// Sets the container as the dependency resolver of the given Web API configuration.
        /// </summary>
        public static void EnableWebApi(this IServiceContainer serviceContainer, HttpConfiguration httpConfiguration)
        {
            httpConfiguration.DependencyResolver = new LightInjectWebApiDependencyResolver(serviceContainer);
        }
    }

    /// <summary>
    /// Web API dependency resolver answering from a LightInject container; each Web API scope is a
    /// LightInject scope.
    /// </summary>
    public class LightInjectWebApiDependencyResolver : IDependencyResolver
    {
        private readonly IServiceContainer serviceContainer;

        public LightInjectWebApiDependencyResolver(IServiceContainer serviceContainer)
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

        public IDependencyScope BeginScope()
        {
            return new LightInjectWebApiDependencyScope(serviceContainer, serviceContainer.BeginScope());
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A Web API dependency scope over one LightInject scope.
    /// </summary>
    public class LightInjectWebApiDependencyScope : IDependencyScope
    {
        private readonly IServiceContainer serviceContainer;
        private readonly Scope scope;

        public LightInjectWebApiDependencyScope(IServiceContainer serviceContainer, Scope scope)
        {
            this.serviceContainer = serviceContainer;
            this.scope = scope;
        }

        public object GetService(Type serviceType)
        {
            return serviceContainer.TryGetInstance(serviceType);
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            return serviceContainer.GetAllInstances(serviceType);
        }

        public void Dispose()
        {
            scope.Dispose();
        }
    }
}
