/*
 * A theme whose name, style parts, script parts and named properties are filled from the JSON
 * members "name", "css", "scripts" and "props". Each override reads one of these members and
 * returns an empty array or default(T) when it is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Evvilix.Sys.Lib.Convert;
using Evvilix.eShop.Web.Base.Plugins;

namespace Evvilix.eShop.Web.eShop.Themes
{
    public class JsonDefinedTheme : EvvilixTheme
    {
            [JsonProperty("scripts")]
            public List<string> Scripts { get; set; }

            [JsonProperty("css")]
            public List<string> Styles { get; set; }

            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("props")]
            public Dictionary<string, object> Properties { get; set; }

            public override string GetThemeName()
            {
                return Name;
            }

            public override T GetProperty<T>(string name)
            {
                // A null table or an unknown name gives default(T). A found value goes through the
                // library's Convert extension, with default(T) and a null format provider as
                // arguments.
                if (Properties != null && Properties.TryGetValue(name, out object value))
                    return value.Convert<T>(default(T), (IFormatProvider)null);
                return default(T);
            }

            /// <summary>
            /// Each call builds a new array. A missing "css" list gives an empty array, not null.
            /// </summary>
            public override string[] GetStyleParts()
            {
                return Styles?.ToArray() ?? new string[0];
            }

            public override string[] GetScriptParts()
            {
                return Scripts?.ToArray() ?? new string[0];
            }
        }
    }
