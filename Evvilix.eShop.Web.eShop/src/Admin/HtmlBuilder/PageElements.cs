/*
 * Builds the page title by handing it to HtmlContent.BuildParam.
 */
namespace Evvilix.eShop.Web.Admin.HtmlBuilder
{
    public class PageElements
    {
        public static string BuildPageTitle(string title)
        {
            return HtmlContent.BuildParam(title);
        }
    }
}
