/*
 * Three cart kinds with fixed values 0 to 2, visible to COM.
 */
using System.Runtime.InteropServices;

namespace Evvilix.eShop.Web.Base
{
	#region Enums
	#region CartTypes Enum
	[ComVisible(true)]
	public enum CartTypes
	{
		ShoppingCart = 0,
		PurchaseCart = 1,
		AttestCart = 2
	}
	#endregion
	#endregion
}
