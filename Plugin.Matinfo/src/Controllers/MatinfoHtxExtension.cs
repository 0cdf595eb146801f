/*
 * A template extension named "matinfo" loads product data for a GTIN and then answers entity
 * lookups from it. Execute must run first, because it stores the parsed JSON in MatInfoData and
 * GetEntity reads only that property. Downloads go through a persistent cache. A success is kept
 * with a one-day sliding expiry. A failure is kept as an empty entry for a fixed seven days, so
 * the remote service is not asked again meanwhile. GetEntity handles "exists", nutrient and
 * allergen lookups by code prefix, and any other specifier as a JSON path.
 */
namespace Plugin.Matinfo.Controllers
{
    using System;
    using System.Collections;
    using System.Linq;
    using System.Net;
    using System.Text;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Evvilix.eShop.Lib.Configuration;
    using Evvilix.eShop.Web.Base.Plugins;
    using Evvilix.Sys.Lib.Collection.Cache;
    using Evvilix.Sys.Lib.Convert;
    using Evvilix.Sys.Lib.Log;
    using Evvilix.Sys.Lib.Template;

    [HtxExtensionAttribute(Name = "matinfo")]
    public class MatinfoHtxExtension : HtxExtension
    {
        private readonly Module module;
        private readonly PersistentCache cache;

        public MatinfoHtxExtension(eShopConfiguration eShopConfiguration, PersistentCache cache)
        {
            module = eShopConfiguration.Modules[MatinfoPlugin.ModuleName] as Module;
            this.cache = cache;
        }

        /// <summary>
        /// Execute sets this after a successful cache read or download, and GetEntity reads it.
        /// </summary>
        private JObject MatInfoData { get; set; }

        public override ProviderRetval Execute(IDictionary attributes, ScriptRunContext context)
        {
            var gtin = attributes.Get<string>("gtin");
            if (string.IsNullOrWhiteSpace(gtin))
            {
                // A blank or whitespace-only "gtin" attribute falls back to the "epd" attribute.
                gtin = attributes.Get<string>("epd");
            }
            if (string.IsNullOrEmpty(gtin))
            {
                return ProviderRetval.Failed;
            }
            string cacheKey = @"MatInfo\" + gtin;
            try
            {
                var content = cache.GetContent(cacheKey, out string contentType);
                if (content != null)
                {
                    // A zero-length entry is the failure marker written at the end of this method.
                    if (content.Length == 0)
                    {
                        // Existed but failed before
                        return ProviderRetval.Failed;
                    }
                    MatInfoData = JsonConvert.DeserializeObject<JObject>(Encoding.UTF8.GetString(content));
                    return ProviderRetval.Found;
                }

                var api_key = module.GetProperty<string>(MatinfoPlugin.ApiKeyPropertyName);
                var url = module.GetProperty(MatinfoPlugin.ApiUrlPropertyName, MatinfoPlugin.DefaultApiUrl) + "product/gtin/" + Uri.EscapeDataString(gtin) + "?api_key=" + Uri.EscapeDataString(api_key ?? string.Empty);
                var json = new WebClient().DownloadString(url);
                var data = Encoding.UTF8.GetBytes(json);
                // There is no absolute expiry, so the entry lives as long as it is read again
                // within each day.
                cache.Add(cacheKey, data, gtin + ".json", cache.NoAbsoluteExpiration, TimeSpan.FromDays(1));
                MatInfoData = JsonConvert.DeserializeObject<JObject>(Encoding.UTF8.GetString(data));
                return ProviderRetval.Found;
            }
            catch (Exception e)
            {
                // Download errors, HTTP errors raised by WebClient and JSON parse errors all land
                // here, including a cached entry that cannot be parsed. That entry is then
                // overwritten by the failure marker below.
                Logging.Log(LogContent.Warning, e.Message, e.ToString());
            }
            // Error. Add to cache anyway that we failed to find it. Retry in a week...
            cache.Add(cacheKey, new byte[0], gtin + ".json", DateTime.Now.AddDays(7), cache.NoSlideExpiration);
            return ProviderRetval.Failed;
        }

        public override ProviderRetval GetEntity(EntityItem item, ScriptRunContext runContext)
        {
            // "exists" in either specifier always yields "T" or "F" and returns Found, even when
            // no data was loaded.
            if (string.Equals(item.LeftSpecifier, "exists") || string.Equals(item.Specifier, "exists"))
            {
                runContext.Result = MatInfoData == null ? "F" : "T";
            }
            else if (MatInfoData == null)
            {
                return ProviderRetval.Failed;
            }
            else if (string.Equals(item.LeftSpecifier, "nutrients"))
            {
                // The specifier has the form "nutrients.<code prefix>[.<field>]". split[0] is
                // ignored. split[1] is matched case-insensitively as a prefix of each item's
                // "code", and the first match wins. The field defaults to "measurement", so
                // "nutrients.fat" returns the measurement of the first nutrient whose code starts
                // with "fat". With no dot, Result is left unset but Found is still returned.
                var split = item.Specifier.Split('.');
                if (split.Length >= 3)
                {
                    runContext.Result = MatInfoData?["nutrients"]?.FirstOrDefault(x => x.Value<string>("code").ToLower().StartsWith(split[1]?.ToLower()))?.Value<object>(split[2]);
                }
                else if (split.Length == 2)
                {
                    runContext.Result = MatInfoData?["nutrients"]?.FirstOrDefault(x => x.Value<string>("code").ToLower().StartsWith(split[1]?.ToLower()))?.Value<object>("measurement");
                }
            }
            else if (string.Equals(item.LeftSpecifier, "allergens") || string.Equals(item.Specifier, "allergens"))
            {
                var split = item.Specifier.Split('.');
                if (split.Length >= 3)
                {
                    runContext.Result = MatInfoData?["allergens"]?.FirstOrDefault(x => x.Value<string>("code").ToLower().StartsWith(split[1]?.ToLower()))?.Value<object>(split[2]);
                }
                else if (split.Length == 2)
                {
                    // Without a field, the allergen's "level" is returned.
                    runContext.Result = MatInfoData?["allergens"]?.FirstOrDefault(x => x.Value<string>("code").ToLower().StartsWith(split[1]?.ToLower()))?.Value<object>("level");
                }
                else
                {
                    // With no code given, the names of all allergens whose level is not
                    // "FREE_FROM" are joined with ", ". When there are none, Result is not set.
                    var allergens = MatInfoData?["allergens"]?.Where(x => x.Value<string>("level") != "FREE_FROM").Select(x => x.Value<string>("name"))?.ToList();
                    if (allergens?.Count > 0)
                    {
                        runContext.Result = string.Join(", ", allergens).Trim(',', ' ');
                    }
                }
            }
            else
            {
                // Any other specifier is evaluated as a JSON path with SelectToken, and a path
                // that matches nothing yields null.
                runContext.Result = MatInfoData?.SelectToken(item.Specifier)?.Value<object>();
            }
            return ProviderRetval.Found;
        }
    }
}
