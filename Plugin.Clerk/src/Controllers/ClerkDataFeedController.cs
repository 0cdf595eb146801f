/*
 * Serves a JSON data feed of product groups and products for the CLERK module. Index builds a Feed
 * from Categories and Products. Categories reads the configured product group tree. Products reads
 * an article table that GetAllProducts fetches from the ERP through ExecuteDataRequest. Each row
 * is mapped to group ids by GetProductCategoryNumber, rows with no allowed group are dropped, and
 * price and image are added according to module flags.
 */
#region
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web.Mvc;
using Newtonsoft.Json;
using Plugin.Clerk.Models;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Base.Extensions;
using Evvilix.eShop.Web.Base.Plugins.Providers;
using Evvilix.eShop.Web.Config;
using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;
using Module = Evvilix.eShop.Lib.Configuration.Module;
#endregion

namespace Plugin.Clerk.Controllers;

[RoutePrefix("ClerkDataFeed")]
public class ClerkDataFeedController(
    eShopConfiguration eShopConfiguration,
    IUrlProvider urlProvider,
    eShopClient eShopClient) : Controller
{
    /// <summary>
    /// The as cast yields null when the entry is not a Module, and the ?. checks below then treat
    /// both feed flags as off.
    /// </summary>
    private readonly Module module =
        ((SmartCollection)eShopConfiguration.Modules)["CLERK"] as Module;

    [Route]
    public ActionResult Index(string salt = null, string hash = null)
    {
        // Both sequences are materialized before serializing, so the ERP request and all
        // per-product price lookups run here.
        var feed = new Feed
        {
            categories = Categories().ToList(),
            products = Products().ToList()
        };

        return Content(Serialize(feed), "application/json", Encoding.UTF8);
    }

    private IEnumerable<Category> Categories()
    {
        // Only ids above zero are exported. When Children is null, subcategories stays null and
        // Serialize omits it.
        foreach (var pgi in eShopConfiguration.ProductGroup.GetAllProductGroupItems().Where(x => x.Id > 0))
            yield return new Category
            {
                id = pgi.Id,
                name = pgi.Name,
                subcategories = pgi.Children?.Select(x => x.Id).ToList(),
                url = urlProvider.GetUri(null, null, pgi.Id, "group")
            };
    }

    private IEnumerable<Models.Product> Products()
    {
        var dt = GetAllProducts();
        if (dt == null || dt.Rows == null) yield break;
        var isBusiness = eShopConfiguration.GeneralConfiguration.ClientType == ErpClientType.GalbemexBusiness;
        // Business clients take category ids from PrCatNo* columns, other clients from *GroupNo
        // columns. The column order here fixes the order of each product's categories list.
        var categoryColumns = isBusiness
            ? dt.Columns.Cast<DataColumn>()
                .Where(x => x.ColumnName.StartsWith("PrCatNo", StringComparison.InvariantCultureIgnoreCase))
                .Select(x => x.ColumnName).ToList()
            : dt.Columns.Cast<DataColumn>()
                .Where(x => x.ColumnName.EndsWith("GroupNo", StringComparison.InvariantCultureIgnoreCase))
                .Select(x => x.ColumnName).ToList();

        // This query is deferred, so the group list is enumerated again for every Contains check
        // in the loop.
        var allowedProductGroups = eShopConfiguration.ProductGroup.GetAllProductGroupItems()
            .Where(x => x.Id > 0).Select(x => x.Id);

        foreach (DataRow row in dt.Rows)
        {
            var product = new Models.Product
            {
                id = row["Number"].Convert<string>(),
                sku = row["Number"].Convert<string>(),
                name = row["Name"].Convert<string>(),
                categories = categoryColumns
                    .Select(column => GetProductCategoryNumber(column, row))
                    .Where(x => x > 0 && allowedProductGroups.Contains(x)).ToList()
            };

            // The highest group id becomes the URL category, so categories [5, 1012] give 1012.
            // Rows with no remaining category get 0 and are never yielded.
            var categoryId = product.categories.Count > 0 ? product.categories.Max() : 0;

            if (categoryId != 0)
            {
                // Scheme and host come from the current request, so the port is not included.
                product.url = Request.Url.Scheme + "://" + Request.Url.Host +
                              urlProvider.GetUri(product.name, product.id, categoryId, "product");

                if (module?.GetProperty("DATAFEED_PRICE", false) == true)
                {
                    // The gross price is for a quantity of one. If conversion fails, the price
                    // falls back to 0.
                    var ap = ErpServerCommon.GetAgreedPrice(product.id, decimal.One, false);
                    product.price = ap.GrossPrice.Convert(0d);
                }

                if (module?.GetProperty("DATAFEED_IMAGEUPLOAD", false) == true)
                {
                    product.image = Request.Url.Scheme + "://" + Request.Url.Host + "/ErpImages/fff/200/" + product.id;
                }
                else
                {
                    // For business clients PictNo may be empty, and then no image is set. Other
                    // clients always get id.jpg.
                    var pictureFilename =
                        isBusiness
                            ? row["PictNo"].Convert<string>()
                            : $"{product.id}.jpg";

                    if (!string.IsNullOrEmpty(pictureFilename))
                        product.image = EvvilixScriptProvider.ImageTag(null, eShopConfiguration.GetErpFilePath(),
                            "thumbnails", pictureFilename);
                }


                yield return product;
            }
        }
    }

    private int GetProductCategoryNumber(string column, DataRow row)
    {
        // Business columns and MainGroupNo are used unchanged. Intermediate and sub group numbers
        // are shifted by configured offsets into the shared id space: with SubGroupAdd 1000, sub
        // group 3 becomes 1003.
        if (eShopConfiguration.GeneralConfiguration.ClientType == ErpClientType.GalbemexBusiness ||
            column.Equals("MainGroupNo", StringComparison.InvariantCultureIgnoreCase))
            return row[column].Convert(0);

        if (column.StartsWith("inter", StringComparison.InvariantCultureIgnoreCase))
            return row[column].Convert(0) + eShopConfiguration.ProductGroup.IntermediateGroupAdd;

        return row[column].Convert(0) + eShopConfiguration.ProductGroup.SubGroupAdd;
    }

    public DataTable GetAllProducts()
    {
        try
        {
            var body = new MessageBody();

            // Only the service name depends on the client type. The body is empty, so no paging is
            // requested.
            if (eShopClient.Configuration.GeneralConfiguration.ClientType == ErpClientType.GalbemexBusiness)
                return ExecuteDataRequest(body, "Business.Article", "GetArticles", 120000);

            return ExecuteDataRequest(body, "Global.Article", "GetArticles", 120000);
        }
        catch (Exception ex)
        {
            // The exception is logged and rethrown, so Index fails rather than returning an empty
            // feed.
            Logging.Log(LogContent.Development, "LuceneSearch::GetAllProducts Error " + ex.Message, ex.ToString());
            throw;
        }
    }

    public DataTable ExecuteDataRequest(IMessageBody body, string service, string method, int timeout,
        int? startRecord = null, int? maxRecords = null)
    {
        // Paging keys are written only when given, so callers can omit them to request everything.
        if (body == null) body = new MessageBody();
        if (startRecord != null) body["StartRecord"] = startRecord.Value;
        if (maxRecords != null) body["MaxRecords"] = maxRecords.Value;

        using (var response = ((FusionClient)eShopClient).SendRequestMessage(body, service, method, timeout))
        {
            // A missing response or a nonzero error code is logged and returns null, which makes
            // Products yield nothing.
            if (response == null)
            {
                Logging.Log(LogContent.Data, "No response from " + service + "." + method);
                return null;
            }

            if (response.Head.ErrorCode != 0)
            {
                Logging.Log(LogContent.Data,
                    "Error received from " + service + "." + method + ", error code: " + response.Head.ErrorCode,
                    response.Head.ErrorMessage);
                return null;
            }

            // Returns null when the body is absent or Data is not a DataTable.
            return response.Body?["Data"] as DataTable;
        }
    }

    private string Serialize(object obj)
    {
        // Null-valued properties such as a missing price, image or url are left out of the
        // indented JSON.
        return JsonConvert.SerializeObject(obj, Formatting.Indented,
            new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
    }
}
