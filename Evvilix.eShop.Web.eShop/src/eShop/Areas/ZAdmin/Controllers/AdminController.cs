/*
 * Base class for the admin controllers, which inherit its EvvilixAuthorize filter for
 * "Administrators".
 */
using System.Web.Mvc;

namespace Evvilix.eShop.Web.eShop.Areas.ZAdmin.Controllers
{
    [EvvilixAuthorize("Administrators")]
    public abstract class AdminController : Controller
    {
    } 
}
