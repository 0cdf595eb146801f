using System.Runtime.InteropServices;

namespace Evvilix.eShop.Web.Base
{
	/// <summary>
	/// Error value of a data class (its ErrorValue) after a call to the server.
	/// </summary>
	[ComVisible(true)]
	public enum DataError
	{
		NoError = 0,
		ServerTimeout = 1,
	}
}
