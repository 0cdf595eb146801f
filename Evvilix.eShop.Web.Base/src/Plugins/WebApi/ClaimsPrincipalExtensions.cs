/*
 * Extension methods that read identity values from a principal's claims. The numeric ones return 0
 * and the string ones return null when the principal is not a ClaimsPrincipal or the claim is
 * absent.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using Evvilix.Sys.Lib.Convert;

namespace Evvilix.eShop.Web.Base.Plugins.WebApi
{
    public static class ClaimsPrincipalExtensions
    {
        public static int CustomerNo( this IPrincipal principal )
        {
            // Only the first claim of this type is read, and its text is turned into an int by the
            // Convert<int> extension.
            return ( principal as ClaimsPrincipal )?.FindFirst( "CustomerNo" )?.Value?.Convert<int>() ?? 0;
        }

        public static int ContactNo( this IPrincipal principal )
        {
            return ( principal as ClaimsPrincipal )?.FindFirst( "ContactNo" )?.Value?.Convert<int>() ?? 0;
        }

        public static int WebUserNo( this IPrincipal principal )
        {
            return ( principal as ClaimsPrincipal )?.FindFirst( "WebUserNo" )?.Value?.Convert<int>() ?? 0;
        }

        public static int ActorNo( this IPrincipal principal )
        {
            return ( principal as ClaimsPrincipal )?.FindFirst( "ActorNo" )?.Value?.Convert<int>() ?? 0;
        }

        public static string Name( this IPrincipal principal )
        {
            // Identity.Name follows the identity's name claim type, which
            // EvvilixAuthorizeAttribute sets to "Name".
            return ( principal as ClaimsPrincipal )?.Identity?.Name;
        }

        public static string UserId( this IPrincipal principal )
        {
            return ( principal as ClaimsPrincipal )?.FindFirst( "UserId" )?.Value;
        }

        public static string UserGroupsHash( this IPrincipal principal )
        {
            return ( principal as ClaimsPrincipal )?.FindFirst( "UserGroupsHash" )?.Value;
        }

        public static List<string> UserGroups( this IPrincipal principal )
        {
            // Returns null for a non-claims principal but an empty list for one without UserGroups
            // claims, so callers can tell the two cases apart.
            if (!( principal is ClaimsPrincipal claimsPrincipal ))
            {
                return null;
            }
            return claimsPrincipal.Claims.Where( x => x.Type == "UserGroups" ).Select( x => x.Value ).ToList();
        }
    }
}
