/*
 * Carries the remote system status and the local web status to the dashboard view.
 */
using Evvilix.eShop.Lib.Common;

namespace Evvilix.eShop.Web.eShop.Areas.ZAdmin.Models
{
    public class DashboardModel
    {
        public SystemStatus FusionStatus { get; set; }

        public SystemStatus WebStatus { get; set; }
    }
}
