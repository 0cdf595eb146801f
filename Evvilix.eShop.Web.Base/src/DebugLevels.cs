/*
 * Flags meant to be combined, e.g. ClearCache | RefreshConfiguration is 0x0A; no member uses bit
 * 0x01.
 */
using System;

namespace Evvilix.eShop.Web.Base
{
	#region Enums
	#region DebugLevels Enum
	[Serializable, Flags]
	public enum DebugLevels
	{
		None = 0x00,
		ClearCache = 0x02,
		ClearPersistentCache = 0x04,
		RefreshConfiguration = 0x08
	}
	#endregion
	#endregion
}
