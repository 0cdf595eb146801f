/*
 * Card brands with fixed numbers 0 to 10; None is 0, and Unknown stands apart at 99.
 */
using System.Runtime.InteropServices;

namespace Evvilix.eShop.Web.Base
{
	#region Enums
	#region CreditCardType Enum
	[ComVisible(true)]
	public enum CreditCardType
	{
		None = 0,
		Visa = 1,
		MasterCard = 2,
		Dankort = 3,
		AmericanExpress = 4,
		DinnersClub = 5,
		VisaElectron = 6,
		Maestro = 7,
		Discover = 8,
		JCB = 9,
		EDankort = 10,
		Unknown = 99
	}
	#endregion
	#endregion
}
