/*
 * Per-field validation codes with explicit values; None is 0, and each other member, from 1 to 12,
 * names a reason a field is rejected.
 */
using System.Runtime.InteropServices;

namespace Evvilix.eShop.Web.Base
{
	#region Enums
	#region FieldErrorCodes Enum
	[ComVisible(true)]
	public enum FieldErrorCodes
	{
		None = 0,
		Mandatory = 1,
		InputFormat = 2,
		PasswordsDontMatch = 3,
		DataLengthTooShort = 4,
		AlreadyExist = 5,
		NotFound = 6,
		InvalidDateTime = 7,
		NotAllowedChars = 8,
		DataLengthTooLarge = 9,
		InvalidEMailFormat = 10,
		InvalidDateTimeFormat = 11,
		MustChangePassword = 12,
	}
	#endregion
	#endregion
}
