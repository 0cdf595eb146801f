/*
 * Browser property keys numbered from 600 in member order, so ActiveXControls is 614; the enum is
 * visible to COM.
 */
using System.Runtime.InteropServices;

namespace Evvilix.eShop.Web.Base
{
	#region Enums
	#region BrowserKeywords Enum
	[ComVisible(true)]
	public enum BrowserKeywords
	{
		MajorVersion = 600,
		MinorVersion,
		Name,
		Type,
		Version,
		Platform,
		Beta,
		Crawler,
		Frames,
		Tables,
		Cookies,
		VBScript,
		JavaScript,
		JavaApplets,
		ActiveXControls,
	}
	#endregion
	#endregion
}
