/*
 * Loads, caches and saves the plugin's JSON field-mapping configuration. Current serves the copy
 * held in the ASP.NET cache. When the entry is missing, it reads the file, or writes a default
 * file if none exists, then caches the result with a file dependency. Editing the file on disk
 * therefore evicts the cached copy, and the next access reloads it. All access goes through
 * HttpContext.Current, so it only works inside a request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Caching;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Evvilix.eShop.Lib.Configuration;
using static Evvilix.eShop.Web.Base.Domain;
using Evvilix.Sys.Lib.Log;

namespace Plugin.OciPunchOut;

[Serializable]
public class OciConfig
{
    const string ConfigName = @"Config\Plugin.PunchOut.json";
    /// <summary>
    /// Resolved against the application's physical root on every call, for example a root of
    /// C:\site\ gives C:\site\Config\Plugin.PunchOut.json.
    /// </summary>
    public static string ConfigFileFullPath => Path.Combine(HttpContext.Current.Request.PhysicalApplicationPath, ConfigName);
    /// <summary>
    /// A cache miss happens on first use and after the file dependency evicts the entry; either way
    /// a fresh object is loaded and re-cached.
    /// </summary>
    public static OciConfig Current => (HttpContext.Current.Cache[ConfigCacheName] as OciConfig) ?? LoadFromFile();

    /// <summary>
    /// Keyed by the ERP user id as a string; each list overrides global entries with the same Key.
    /// </summary>
    public Dictionary<string, List<EvvilixFields>> CustomerSpecific { get; set; }
    public List<EvvilixFields> OciKeyValue { get; set; }

    /// <summary>
    /// A new Guid is drawn once per application domain, so the cache key cannot collide with other
    /// cache users.
    /// </summary>
    static string ConfigCacheName { get; } = $"oci_config_{Guid.NewGuid()}";

    static readonly JsonSerializerSettings jsonSerializerSettings = new() { ReferenceLoopHandling = ReferenceLoopHandling.Ignore };

    static OciConfig()
    {
        // Enum targets are read and written by name, such as "Article", rather than by number.
        jsonSerializerSettings.Converters.Add(new StringEnumConverter());
        // Every deserialization error is logged at severe level with its message.
        jsonSerializerSettings.Error = (sender, args) => { Logging.LogError(Severity.Severe, "Plugin.OciPunchOut error: {0}", args?.ErrorContext?.Error?.Message); };
    }

    public static OciConfig LoadFromFile()
    {
        if (File.Exists(ConfigFileFullPath))
        {
            // The dependency is created before the read, so a change made after this point still
            // evicts the cached object.
            var cacheDep = new CacheDependency(ConfigFileFullPath);
            var obj = JsonConvert.DeserializeObject<OciConfig>(File.ReadAllText(ConfigFileFullPath, Encoding.Default), jsonSerializerSettings);
            HttpContext.Current.Cache.Insert(ConfigCacheName, obj, cacheDep);
            return obj;
        }
        else
        {
            // With no file present, defaults are written to disk and returned.
            return CreateNewConfigFile();
        }
    }

    public static void SaveConfig(OciConfig saveThis)
    {
        try
        {
            string newJson = JsonConvert.SerializeObject(saveThis, Formatting.Indented, jsonSerializerSettings);
            File.WriteAllText(ConfigFileFullPath, newJson);
        }
        catch (Exception ex)
        {
            // A failed write is only logged and the caller is not told.
            Logging.LogError(Severity.Severe, ex.Message);
        }
    }

    static OciConfig CreateNewConfigFile()
    {
        // The material-group field reads a different article column depending on the ERP client
        // type.
        var eustatFieldName = Configuration.GeneralConfiguration.ClientType == ErpClientType.GalbemexBusiness ? "EuStatNo" : "UNSPSC";
        OciConfig createme = new()
        {
            OciKeyValue = new()
            {
                new("NEW_ITEM-DESCRIPTION", "name") { MaxLength = 70 },
                new("NEW_ITEM-UNIT", "unittext"),
                new("NEW_ITEM-PRICE", "customerprice"),
                new("NEW_ITEM-CURRENCY", "currency"),
                new("NEW_ITEM-VENDORMAT", "number") { Target = EvvilixFieldTarget.Article },
                new("NEW_ITEM-MATGROUP", eustatFieldName) { Target = EvvilixFieldTarget.Article },
                new("NEW_ITEM-VENDOR", "vendor") { Target = EvvilixFieldTarget.Article },
                new("NEW_ITEM-QUANTITY", "amount"),
                new("NEW_ITEM-LEADTIME", "1") { Target = EvvilixFieldTarget.Static },
                new("NEW_ITEM-CUST_FIELD1", "CUSTOMMVA"),
            }
        };
        // The file is written before the dependency is created, so later edits to it evict these
        // cached defaults.
        SaveConfig(createme);
        var newDepend = new CacheDependency(ConfigFileFullPath);
        HttpContext.Current.Cache.Insert(ConfigCacheName, createme, newDepend);
        return createme;
    }
}
