/*
 * Builds the LightInject container for the web application. It first registers controllers from
 * the installed plugin assemblies, shared instances, the application assemblies and the core
 * services. It then refreshes the license in a temporary scope and loads each installed plugin
 * through Domain.LoadPluginFromStatement, registers a theme plugin per theme.json, adds a fallback
 * IUrlProvider and enables MVC and Web API integration. ILicenseService must be registered before
 * plugins load, because both the refresh and the per-plugin license check resolve it from a scope.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Hosting;
using System.Web.Http;
using LightInject;
using LightInject.Mvc;
using LightInject.WebApi;
using Newtonsoft.Json;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.eShop.Web.Base.Plugins.Providers;
using Evvilix.eShop.Web.eShop.Themes;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Collection.Cache;
using Evvilix.Sys.Lib.Globalization;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Sys.Lib.Template;
using Evvilix.Sys.Lib.Utils;
using Evvilix.eShop.Web.Base.Plugins.Providers.Implementations;

namespace Evvilix.eShop.Web.Base.Services
{

	static class ServiceConfiguration
	{
		internal static ServiceContainer CreateServiceContainer()
		{
			var container = new ServiceContainer();

			//http://www.lightinject.net/#how-to-register-controllers-in-external-assemblies
			foreach (var assembly in PluginManager.InstalledPlugins.Select(x => x.Reference))
			{
				container.RegisterControllers(assembly);
				container.RegisterApiControllers(assembly);
			}

			// One client instance, created once when the class is first used, is shared by the
			// whole application.
			container.RegisterInstance(eShopClient);

			// LicenseService receives its client through this per-request accessor.
			container.Register<eShopClientAccessor>(new PerRequestLifeTime());
			container.Register<ZCache>(new PerContainerLifetime());
			// The cache folder name includes the virtual directory, so each virtual directory gets
			// its own cache.
			container.RegisterInstance(PersistentCache.Create("Cache/" + Domain.VirtualDirectory));

			var resourceDirectory = FileUtil.JoinPath(AppDomain.CurrentDomain.BaseDirectory, "Resources");
			container.RegisterInstance(new ResXResourceManager("resource", resourceDirectory));
			container.Register(context => Domain.Configuration, new PerScopeLifetime());
			// Resolves to null when MainClass or Library is null.
			container.Register(x => Domain.MainClass?.Library?.eShopSession);
			// Register assemblies
			container.RegisterAssembly("Evvilix.eShop.Web.Config.dll");
			container.RegisterAssembly("Evvilix.eShop.Web.Erp.dll");
			container.RegisterAssembly("Evvilix.eShop.Web.Business.dll");
			container.RegisterAssembly("Evvilix.eShop.Web.eShop.dll");

			// Register Services
			container.Register<IPluginService, PluginService>();
			container.Register<IPluginInstaller, PluginInstaller>();
			// Per scope because the LicenseService constructor sends a GetLicenseData request, so
			// every scope that resolves it queries the service once.
			container.Register<ILicenseService, LicenseService>(new PerScopeLifetime());
			container.Register<IPageBuilderService, PageBuilderService>(new PerScopeLifetime());
			container.Register<IEventPublisher, EventPublisher>(new PerScopeLifetime());

			container.Register(x => new ScriptProcessor
			{
				Namespaces = {new ScriptNameSpace("z", new EvvilixScriptProvider(Domain.MainClass))},
			}, new PerScopeLifetime());

			// Runs after the services above are registered, since plugin loading resolves
			// ILicenseService.
			LoadPlugins(container);
			LoadThemes(container);

			// Used only when no other IUrlProvider registration exists.
			container.RegisterFallback(
				(type, s) => type == typeof(IUrlProvider),
				request => new DefaultUrlProvider());


			container.EnableMvc();
			container.EnableWebApi(GlobalConfiguration.Configuration);
			return container;
		}

		private static void LoadThemes(ServiceContainer container)
		{
			// Every theme.json under ~/Themes, at any depth, becomes one theme. The name of its
			// containing folder is the theme name.
			foreach (var jsonFile in Directory.GetFiles(HostingEnvironment.MapPath("~/Themes"), "theme.json", SearchOption.AllDirectories))
			{
				var json = File.ReadAllText(jsonFile);
				// For example ~/Themes/Dark/theme.json gives themeName "Dark" and the registration
				// name "theme-dark".
				var themeName = Path.GetFileName(Path.GetDirectoryName(jsonFile));
				container.Register<IPlugin>(context => {
					// The file is read once at startup, but a new theme object is deserialized in
					// each scope.
					var t = JsonConvert.DeserializeObject<JsonDefinedTheme>(json);
					t.Name = themeName;
					return t;
				}, "theme-" + themeName.ToLower(), new PerScopeLifetime());
			}
		}

		/// <summary>
		/// If connecting fails, the exception is raised during type initialization, so no container
		/// can be created.
		/// </summary>
		static readonly eShopClient eShopClient = CreateEshopClient();

		private static eShopClient CreateEshopClient()
		{
			// Transport settings are assigned before the client is constructed.
			Transport.Name = HttpRuntime.AppDomainAppId;
			Transport.TemporaryFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data");

			var eShopClient = new eShopClient();
			if (eShopClient.ConnectAndAuthenticate())
			{
				return eShopClient;
			}

			Logging.LogError(Severity.Critical, "Failure in Connect, Authenticate or GetConfiguration");
			throw new Exception("Failure in Connect, Authenticate or GetConfiguration");
		}

		private static void LoadPlugins(ServiceContainer container)
		{
			// A failed refresh is only logged, and plugins are then checked against whatever
			// license data the service returns in each scope.
			RefreshEvvilixLicenseFile(container);

			// Only statements whose assembly was loaded are processed.
			foreach (var statement in PluginManager.InstalledPlugins.Where(x => x.Reference != null))
			{
				Domain.LoadPluginFromStatement(statement, container);
			}
		}

		private static void RefreshEvvilixLicenseFile(ServiceContainer container)
		{
			try
			{
				using (var scope = container.BeginScope())
				{
					var licenseService = scope.GetInstance<ILicenseService>();
					licenseService.RefreshLicense();
				}
			}
			catch(Exception e)
			{
				Logging.LogError(Severity.Error, "Unable to refresh Evvilix license. "+ e.Message);
			}
		}

		internal static bool LoadPluginFromStatement(PluginStatement statement, ServiceContainer container = null)
		{
			try
			{
				if (container == null)
					container = Domain.ServiceContainer;

				// The assembly may hold at most one concrete IPlugin type; with two,
				// SingleOrDefault throws an exception that the ReflectionTypeLoadException handler
				// does not catch.
				var pluginType = statement.Reference.GetTypes().Where(t => !t.IsAbstract && typeof(IPlugin).IsAssignableFrom(t)).SingleOrDefault();

				bool isLicenseAvailable;
				using (var scope = container.BeginScope())
				{
					var licenseService = scope.GetInstance<ILicenseService>();
					var licenseState = licenseService.CheckLicense(statement.Reference);

					// The enum's default value is accepted as well as Available.
					isLicenseAvailable = licenseState == LicenseStatus.Available || licenseState == default(LicenseStatus);
				}

				if (!isLicenseAvailable)
				{
					Logging.LogError(Severity.Error, "Could not activate plugin " + statement.Name + ". License issues.");
					// A plugin that fails the license check is marked uninstalled and nothing from
					// its assembly is registered.
					PluginManager.MarkPluginAsUninstalled(statement, true);
					return false;
				}

				// Without a plugin type or SystemName the method returns false and registers
				// nothing.
				if (pluginType != null && !string.IsNullOrEmpty(statement.SystemName))
				{
					container.Register(typeof(IPlugin), pluginType, statement.SystemName, new PerScopeLifetime());

                    //register custom functions
                    LoadCustomFunctions(statement, container);

					// Further services from the plugin assembly are registered per scope, limited
					// by IsValidPluginService.
					container.RegisterAssembly(statement.Reference, () => new PerScopeLifetime(), (serviceType, implementingType) =>
					{
                        if (IsValidPluginService(serviceType, implementingType))
                                return true;
						return false;
					});
					return true;
				}
			}
			catch (ReflectionTypeLoadException loadException)
			{
				// The log entry includes every loader exception, one per line, and the method
				// returns false.
				Logging.Log(LogContent.File, "Unable to load plugin " + statement.Name + ". " + loadException.Message, string.Join(Environment.NewLine, loadException.LoaderExceptions.Select(x => x.ToString())), Severity.Critical);
			}

			return false;
		}

		private static void LoadCustomFunctions(PluginStatement statement, ServiceContainer container)
		{
			// Only concrete HtxExtension subclasses that carry HtxExtensionAttribute are
			// collected.
			var htxExtentions = statement.Reference.GetTypes().Where(t => !t.IsAbstract && typeof(HtxExtension).IsAssignableFrom(t) && t.GetCustomAttribute<HtxExtensionAttribute>() != null).ToList();
			if (htxExtentions.Count > 0)
			{
				foreach (var t in htxExtentions)
				{
					var sigAtt = t.GetCustomAttribute<HtxExtensionAttribute>();
					// An attribute Name of "Sum" gives the registration name "function-sum".
					container.Register(typeof(HtxExtension), t, "function-" + sigAtt.Name.ToLower(), new PerScopeLifetime());
				}
			}
		}

		private static bool IsValidPluginService(Type serviceType, Type implementingType)
		{
			// The plugin type itself is excluded here because it is already registered under its
			// SystemName, and only interfaces whose full name starts with the Plugins namespace
			// qualify.
			return !typeof(IPlugin).IsAssignableFrom(implementingType) && serviceType.IsInterface && serviceType.FullName.StartsWith("Evvilix.eShop.Web.Base.Plugins");
		}
	}
}
