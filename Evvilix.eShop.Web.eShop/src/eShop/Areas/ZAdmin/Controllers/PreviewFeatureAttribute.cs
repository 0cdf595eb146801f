/*
 * Action filter that redirects to Dashboard/Index when EvvilixHelper.EnablePreviewFeatures is
 * false, so marked actions run only for members of "PreviewFeatures".
 */
using System.Web.Mvc;
using Evvilix.eShop.Web.eShop.Areas.ZAdmin.Helpers;

namespace Evvilix.eShop.Web.eShop.Areas.ZAdmin.Controllers
{
    public class PreviewFeatureAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            if (!EvvilixHelper.EnablePreviewFeatures)
            {
                // Setting Result stops the action from running; the base call still follows.
                filterContext.Result = new RedirectToRouteResult(
                    new System.Web.Routing.RouteValueDictionary
                    {
                        {"controller", "Dashboard"},
                        {"action", "Index"}
                    });
            }

            base.OnActionExecuting(filterContext);
        }
    }
}
