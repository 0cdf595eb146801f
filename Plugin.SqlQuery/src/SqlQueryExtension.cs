/*
 * Runs a SQL query from a template tag. Execute reads the tag attributes, and the query comes from
 * the query attribute or, when that is missing, from the enclosed content handed to ExecuteClose.
 * ExecuteQuery sends the query, the row limit and the parameters as a request message to a
 * database server group, then takes a DataTable from the reply. That table can be written as JSON
 * into the run context's result, registered as a page data class under an alias, or both. Each
 * Execute call resets the per-tag properties, so settings from one tag don't leak into the next.
 */
using System.Collections.Generic;
using System.Data;

using Newtonsoft.Json;

using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using static Evvilix.eShop.Web.Base.Domain;
using Evvilix.eShop.Web.Base.Extensions;
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.eShop.Web.Base.Services;
using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Sys.Lib.Template;

namespace Plugin.SqlQuery;

[HtxExtension(Name="SqlQuery")]
public class SqlQueryExtension:HtxExtension
{
    private readonly eShopClientAccessor eShopClientAccessor;

    /// <summary>
    /// Starts as a closing tag so the query can come from the enclosed content; Execute sets it
    /// for each tag (the object lives for the request): off when a query attribute is given.
    /// </summary>
    public override bool IsClosingFunction { get; set; } = true;
    public string? Query { get; set; } = null;
    public List<object> Parameters { get; set; } = [];
    public int MaxRows { get; set; } = 0;
    public string? Alias { get; set; } = null;
    public bool Json { get; set; } = false;
    public bool Single { get; set; } = false;
    public int Timeout { get; set; } = 0;
    public bool JsonParse { get; set; } = false;

    public SqlQueryExtension(eShopClientAccessor eShopClientAccessor)
    {
        this.eShopClientAccessor = eShopClientAccessor;
    }

    public override ProviderRetval Execute(System.Collections.IDictionary attributes, ScriptRunContext context)
    {
        Query = attributes.Get<string>("query");
        Alias = attributes.Get<string>("alias");
        Json = attributes.Get("json",false);
        Timeout = attributes.Get("timeout",0);
        Single = attributes.Get("single",false);
        JsonParse = attributes.Get("jsonparse",false);
        // Attributes whose names start with '@' become flat name/value pairs in order. For
        // example, @id=5 adds "@id" and then 5.
        Parameters = [];

        foreach (string key in attributes.Keys)
        {
            if(key[0] == '@')
            {
                Parameters.Add(key);
                Parameters.Add(attributes[key]);
            }
        }

        MaxRows = attributes.Get<int>("maxrows");
        
        // Without a query attribute, the tag is treated as closing and its body becomes the query
        // in ExecuteClose.
        IsClosingFunction = string.IsNullOrEmpty(Query);
        if(!string.IsNullOrEmpty(Query))
        {
            ExecuteQuery(context);
        }
        return ProviderRetval.Done;
    }

    private void ExecuteQuery(ScriptRunContext runContext)
    {
        // Single forces a limit of 1. Otherwise MaxRows is sent as the limit.
        var requestMessage = new MessageBody
        {
            ["Query"] = Query,
            ["Limit"] = Single?1:MaxRows,
            ["Parameters"] = Parameters,
        };
        // The server group is chosen by the configured client type.
        string serverGroup = Configuration.GeneralConfiguration.ClientType == ErpClientType.GalbemexBusiness ? "Business.Database":"Global.Database";
        // Timeout is given in seconds and converted to milliseconds, so timeout=30 gives 30000.
        // Zero or a negative value falls back to 10000.
        var retval = eShopClientAccessor.eShopClient.SendRequestMessage(requestMessage,serverGroup,"ExecuteQuery",Timeout > 0?(Timeout*1000):10000);

        // If the reply's Result is not a DataTable, neither JSON nor an alias is produced.
        if(retval.Body["Result"] is DataTable table)
        {
            if(Json)
            {
                var settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    Converters = { new DataRowConverter() }
                };

                // Single serializes only the first row, or JSON null when the table is empty.
                // Otherwise the whole table is serialized.
                var json = Single?JsonConvert.SerializeObject(table.Rows.Count>0?table.Rows[0]:null, settings):JsonConvert.SerializeObject(table, settings);
                if(JsonParse)
                {
                    // The JSON text is encoded again as a JSON string literal, so {"a":1} becomes
                    // "{\"a\":1}".
                    json = JsonConvert.SerializeObject(json);
                }
                runContext.Result = json;
            }

            if(!string.IsNullOrEmpty(Alias))
            {
                var dataFetcher = new DataTableDataClass(table);
                dataFetcher.bdFetchFirst();
                // The table is registered in the "page" group under the alias so later template
                // code can read its values.
                MainClass.SetDataClass("page",Alias,dataFetcher);
            }
        }
    }

    public override void ExecuteClose(string content, ClosingTagItem item, ScriptRunContext runContext)
    {
        // The enclosed content replaces Query. All other settings stay as Execute left them.
        Query = content;
        ExecuteQuery(runContext);
    }
}
