/*
 * Numeric ids for culture fields, COM-visible.
 */
using System;
using System.Runtime.InteropServices;

namespace Evvilix.eShop.Web.Base
{
	#region Enums
	#region CultureFields Enum
	[Serializable]
	[ComVisible(true)]
	public enum CultureFields
	{
		/// <summary>
		/// Values are set explicitly.
		/// </summary>
		Name = 4500,
		FullName = 4501,
		PhoneCode = 4502,
		Country = 4503,
		Enabled = 4504,
		/// <summary>
		/// DisplayName has no value of its own and follows Enabled as 4505; the next three take
		/// 4506 to 4508.
		/// </summary>
		DisplayName,
		EnableState,
		LanguageCode,
		RegionCode,
	}
	#endregion
	#endregion
}
