/*
 * Three enumerations list layout choices for the content area, info area and main frame; each
 * begins with Blank, value zero.
 */
namespace Evvilix.eShop.Web.Admin.Controls
{
	public enum ContentAreaType
	{
		Blank,
		Cells1,
		Cells2Vertical,
		Cells2Horizontal,
		Cells3Top,
		Cells3Bottom,
		Cells3Left,
		Cells3Right,
		Cells4,
		Cells6Vertical,
		Cells6Horizontal,
	}
	public enum InfoAreaType
	{
		Blank,
		Cells1,
		Cells2BigTop,
		Cells2BigBottom
	}
	public enum MainFrameType
	{
		Blank,
		StandardInfoTop,
		StandardInfoBottom
	}
}
