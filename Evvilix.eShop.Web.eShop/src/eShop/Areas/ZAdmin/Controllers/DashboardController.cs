/*
 * Builds the admin dashboard from two status reports: one requested from "eShop.System" over the
 * injected client, and one read locally through SystemStatus.GetSystemStatus.
 */
using System.Web.Mvc;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Common;
using Evvilix.eShop.Web.eShop.Areas.ZAdmin.Models;
using Evvilix.eShop.Web.Base.Services;
using Evvilix.Sys.Lib.Messaging;


namespace Evvilix.eShop.Web.eShop.Areas.ZAdmin.Controllers
{
    [RouteArea("ZAdmin", AreaPrefix = "z-admin")]
    [RoutePrefix("")]
    public class DashboardController : AdminController
    {
        private readonly eShopClient eShopClient;

        public DashboardController(eShopClientAccessor eShopClientAccessor)
        {
            eShopClient = eShopClientAccessor.eShopClient;
        }

        [Route("")]
        public ActionResult Index()
        {
            // Waits up to 20000 ms; a null reply leaves the remote status null, so the view must
            // handle its absence.
            var msg = eShopClient.SendRequestMessage(new MessageBody(), "eShop.System", "SystemStatus", 20000);

            return View(new DashboardModel
            {
                FusionStatus = msg != null ? msg.Body["Status"] as SystemStatus : null,
                WebStatus = SystemStatus.GetSystemStatus()
            });
        }
    }
}
