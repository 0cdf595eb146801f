/*
 * Forwards a product lookup by GTIN to the remote product API and returns the remote JSON body
 * unchanged, or a small JSON error object. The API key and base address come from the plugin's
 * module settings, which the constructor resolves once. A missing key stops the request before any
 * network call.
 */
namespace Plugin.Matinfo.Controllers
{
    using System;
    using System.Net.Http;
    using System.Threading.Tasks;
    using System.Web.Mvc;
    using Evvilix.eShop.Lib.Configuration;

    [RoutePrefix("matinfo")]
    public class MatinfoController : Controller
    {
        /// <summary>
        /// One static client is shared by every controller instance and request, so connections are
        /// reused instead of opening a new client per call.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient();

        private readonly Module module;

        public MatinfoController(eShopConfiguration eShopConfiguration)
        {
            module = eShopConfiguration.Modules[MatinfoPlugin.ModuleName] as Module;
        }

        [Route("{gtin}")]
        public async Task<ActionResult> Index(string gtin)
        {
            var api_key = module.GetProperty<string>(MatinfoPlugin.ApiKeyPropertyName);
            if (string.IsNullOrEmpty(api_key))
            {
                return Json(new { Error = "api_key_missing" }, JsonRequestBehavior.AllowGet);
            }
            // Segments are appended directly, so the base address must end with a slash: base
            // ".../v2/" and gtin "123" give ".../v2/product/gtin/123?api_key=...". Escaping keeps
            // a '/' or '&' in either value from changing the path or query.
            var url = module.GetProperty(MatinfoPlugin.ApiUrlPropertyName, MatinfoPlugin.DefaultApiUrl) + "product/gtin/" + Uri.EscapeDataString(gtin) + "?api_key=" + Uri.EscapeDataString(api_key);
            var response = await httpClient.GetAsync(url);
            if (!response.IsSuccessStatusCode)
            {
                // Every non-success status, not only 404, is reported as "not_found", with the
                // remote status code included.
                return Json(new { Error = "not_found", response.StatusCode }, JsonRequestBehavior.AllowGet);
            }
            var responseStream = await response.Content.ReadAsStreamAsync();
            // The response stream is handed to File, so the body is streamed to the client without
            // being parsed.
            return File(responseStream, "application/json");
        }
    }
}
