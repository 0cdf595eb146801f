/*
 * Registers the ZAdmin area with a single route under the Z-Admin URL prefix.
 */
using System.Web.Mvc;

namespace Evvilix.eShop.Web.eShop.Areas.ZAdmin
{
    public class ZAdminAreaRegistration : AreaRegistration
    {
        #region Properties (1) 

        public override string AreaName => "ZAdmin";

        #endregion Properties 

        #region Methods (1) 

        // Public Methods (1) 

        public override void RegisterArea(AreaRegistrationContext context)
        {
            // For example, Z-Admin alone maps to Default.Index, and Z-Admin/Orders/Edit/5 maps to
            // Orders.Edit with id 5.
            context.MapRoute("zadmin", "Z-Admin/{controller}/{action}/{id}",
                         new { action = "Index", controller = "Default", id = UrlParameter.Optional, area = "ZAdmin" }
                         );
        }

        #endregion Methods 
    }
}
