using System.CodeDom.Compiler;
using System.Configuration;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Evvilix.Integration.Business.Adapter.Properties
{
    [CompilerGenerated]
    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)ApplicationSettingsBase.Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [SpecialSetting(SpecialSetting.WebServiceUrl)]
        [DefaultSettingValue("http://localhost:2001/UtilityService")]
        public string Evvilix_Integration_Business_Adapter_Service_UtilityService => (string)this["Evvilix_Integration_Business_Adapter_Service_UtilityService"];

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [SpecialSetting(SpecialSetting.WebServiceUrl)]
        [DefaultSettingValue("http://localhost:8080/UtilityService")]
        public string Evvilix_Integration_Business_Adapter_Service510_UtilityService => (string)this["Evvilix_Integration_Business_Adapter_Service510_UtilityService"];
    }
}
