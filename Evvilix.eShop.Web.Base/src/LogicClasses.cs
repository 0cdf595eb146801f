/*
 * The only member is ShoppingCartLogic, with value 0, exposed to COM.
 */
using System.Runtime.InteropServices;

namespace Evvilix.eShop.Web.Base
{
	#region Enums
	#region LogicClasses Enum
	[ComVisible(true)]
	public enum LogicClasses
	{
		ShoppingCartLogic = 0
	}
	#endregion
	#endregion
}
