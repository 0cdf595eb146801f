/*
 * Members have no start value, so they count from 0: Module is 0 and UseGallery is 13.
 */
using System.Runtime.InteropServices;

namespace Evvilix.eShop.Web.Base
{
	#region Enums
    #region ImageFields Enum
	public enum ImageFields
	{
        Module,
		Name,
        Async,
		Description,
        LinkUrl,
        LinkType,
        LinkTarget,
        Guid,
        Style,
		ErpArticleNumber,
		Src,
        MultimediaUrl,
        OutputFullPath,
        UseGallery,
	}
	#endregion
	#endregion
}
