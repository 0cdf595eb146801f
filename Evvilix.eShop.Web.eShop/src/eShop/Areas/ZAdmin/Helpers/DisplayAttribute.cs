/*
 * Declares an empty internal class, so code in this namespace must write the DataAnnotations
 * DisplayAttribute in full.
 */
namespace Evvilix.eShop.Web.eShop.Areas.ZAdmin.Helpers
{
    internal class DisplayAttribute
    {
    }
}
