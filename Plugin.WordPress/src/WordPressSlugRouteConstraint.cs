/*
 * Lets the catch-all WordPress route match only slugs that WordPressContentService accepts, and
 * always when the request is a WordPress preview.
 */
using System.Web;
using System.Web.Routing;
using Evvilix.eShop.Web.Base;

namespace Plugin.WordPress
{

    public class WordPressSlugRouteConstraint : IRouteConstraint
    {
        WordPressContentService ContentService
        {
            // Resolved on every access, so the registered singleton is used.
            get { return Domain.Resolve<WordPressContentService>(); }
        }

        public bool Match(HttpContextBase httpContext, Route route, string parameterName, RouteValueDictionary values, RouteDirection routeDirection)
        {
            // ignore this constraint when request was made from a WP preview button.
            if (ContentService.IsPreviewPost)
                return true;

            if (!values.ContainsKey("slug"))
                return false;

            // Slug values that are not strings, such as null, never match.
            if (values["slug"] is string slug)
                return ContentService.IsValidSlug(slug);
            return false;
        }
    }
}
