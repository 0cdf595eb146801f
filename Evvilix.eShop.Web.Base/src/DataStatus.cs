using System.Runtime.InteropServices;

namespace Evvilix.eShop.Web.Base
{
	/// <summary>
	/// Outcome of a data class call (its <see cref="ErrorCodes"/> value) as the template language reads it:
	/// OK when the call gave no error.
	/// </summary>
	[ComVisible(true)]
	public enum DataStatus
	{
		OK = ErrorCodes.None,
	}
}
