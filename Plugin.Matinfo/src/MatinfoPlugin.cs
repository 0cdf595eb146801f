/*
 * Registers the plugin with the shop. On install it makes sure the module entry exists with its
 * API key and base-address properties, and it supplies the client-side script. The constant names
 * here are the keys the controller and template extension use to read those settings.
 */
namespace Plugin.Matinfo
{
    using System;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Evvilix.eShop.Lib.Configuration;
    using Evvilix.eShop.Web.Base.Plugins;
    using Evvilix.eShop.Web.Base.Services;
    using Evvilix.Sys.Lib.Template;

    public class MatinfoPlugin : EvvilixPlugin
    {
        public const string ModuleName = "MATINFO";

        public const string ApiKeyPropertyName = "api_key";

        /// <summary>Module property with the service's base address (the public service when not set).</summary>
        public const string ApiUrlPropertyName = "api_url";

        public const string DefaultApiUrl = "https://api.matinfo.no/v2/";

        /// <summary>
        /// A factory is stored, so each Install call obtains its own installer.
        /// </summary>
        private readonly Func<IPluginInstaller> installer;

        public MatinfoPlugin(Func<IPluginInstaller> installer)
        {
            this.installer = installer;
        }

        public override Task Install()
        {
            // Each property is set to its current value, so reinstalling keeps configured
            // settings. A key that was never set stays empty, and the URL falls back to the
            // default. Commit applies the changes.
            this.installer().Module(
                ModuleName,
                module => module.SetProperty(ApiKeyPropertyName, module.GetProperty<string>(ApiKeyPropertyName))
                    .SetProperty(ApiUrlPropertyName, module.GetProperty(ApiUrlPropertyName, DefaultApiUrl)))
                .Commit();

            return base.Install();
        }

        public override T GetProperty<T>(string name)
        {
            // Delegates unchanged to the base implementation.
            return base.GetProperty<T>(name);
        }

        public override string[] GetScriptParts()
        {
            // The script path is resolved from the application root with MapPath.
            return new string[]
            {
                MapPath("~/matinfo.js")
            };
        }
    }
}
