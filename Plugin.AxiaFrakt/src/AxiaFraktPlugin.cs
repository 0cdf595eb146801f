/*
 * Registers the AXIAFRAKT plugin module and tells the host where its consignment user control
 * lives. Install builds the module through an injected installer, fills in its group, usage
 * description, API key and service address, commits, and only then runs the base install.
 */
using System;
using System.Threading.Tasks;
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.eShop.Web.Base.Services;
using Evvilix.Sys.Lib.Convert;

namespace Plugin.AxiaFrakt
{
    public class AxiaFraktPlugin : EvvilixPlugin
    {
        public const string ModuleName = "AXIAFRAKT";
        public const string ApiKeyPropertyName = "ApiKey";
        /// <summary>Module property with the address of the freight service (the public service when not set).</summary>
        public const string ServiceUrlPropertyName = "ServiceUrl";
        public const string DefaultServiceUrl = "https://axiafrakt.axia.no/wsaxiafrakt/AxiafraktPublic.asmx";
        /// <summary>
        /// A factory rather than an instance, so a fresh installer is created each time Install
        /// runs.
        /// </summary>
        readonly Func<IPluginInstaller> installer;

        public AxiaFraktPlugin(Func<IPluginInstaller> installer) => 
            this.installer = installer;

        public override T GetProperty<T>(string name)
        {
            string str = name.ToLower();
            // The name is lower-cased, so "Control" and "CONTROL" also resolve to the mapped path
            // of consignment.ascx; any other name goes to the base lookup.
            return str == "control" ? MapPath("~/consignment.ascx").Convert(default (T), null) : base.GetProperty<T>(name);
        }


        public override Task Install()
        {
            installer().Module(ModuleName, module =>
            {
                module.ModuleGroup = "Plugins";
                module.Description = $"Axia Frakt Consignment List.{Environment.NewLine}{Environment.NewLine}" +
                "<z:include control=$z:plugin[axiafrakt.control] SendersRef=34092 />";
                // Writes back the value already stored, so a reinstall keeps an existing API key
                // instead of clearing it.
                module.SetProperty(ApiKeyPropertyName, module.GetProperty<string>(ApiKeyPropertyName));
                // Keeps a configured address, and stores DefaultServiceUrl only when none is set.
                module.SetProperty(ServiceUrlPropertyName, module.GetProperty(ServiceUrlPropertyName, DefaultServiceUrl));
            }).Commit();
            return base.Install();
        }
    }
}
