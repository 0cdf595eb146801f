/*
 * Describes one plugin: display metadata, supported list, loaded assembly, install state,
 * directory, type and sort order. The internal setters can only be assigned from within this
 * assembly. The two license fields are set at runtime and left out of Newtonsoft.Json
 * serialization.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;

namespace Evvilix.eShop.Web.Base.Plugins
{
	public class PluginStatement
	{
		public string Name { get; set; }

        public string ShortName { get; set; }

        public string Assembly { get; set; }

        public string Description { get; set; }

        public bool DescriptionIsHtml { get; set; }

        public string[] Supported { get; set; }

        public Assembly Reference { get; set; }

        public bool IsInstalled { get; set; }

        public string SystemName { get; internal set; }

        public string PluginDirectory { get; internal set; }

        public PluginType Type { get; set; }

        public string PluginName { get; internal set; }

        public int SortOrder { get; set; }

        [JsonIgnore]
        public LicenseStatus LicenseState { get; set; }

        [JsonIgnore]
        public bool LicenseRequired { get; set; }
    }
}
