using System.Web;
using Evvilix.eShop.Web.Base.Plugins;

// The plug-ins are found, shadow-copied and loaded before the application starts: only then may
// PluginManager add their assemblies to the build manager, and Domain registers the installed ones.
[assembly: PreApplicationStartMethod(typeof(PluginManager), nameof(PluginManager.Initialize))]
