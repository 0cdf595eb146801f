using Microsoft.Win32.SafeHandles;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Evvilix.Sys.Lib.Security
{
	#region Enums

	/// <summary>
	/// http://msdn.microsoft.com/en-us/library/aa378184%28VS.85%29.aspx
	/// </summary>
	public enum SecurityLogonProvider
	{
		/// <summary>
		/// The provider value 0 lets the system choose the standard provider.
		/// </summary>
		Default = 0,
		/// <summary>
		/// Use this provider if you want to log on to server or domain controllers that are running Windows NT 3.51. 
		/// This provider does not support Windows NT logon types.
		/// </summary>
		WinNT35 = 1,
		/// <summary>
		/// Use this provider if you want to log on to server or domain controllers that are running Windows NT 4.0. 
		/// This provider does not support Windows NT logon types.
		/// </summary>
		WinNT40 = 2,
		/// <summary>
		/// Use this provider if you want to log on online, or if you want to log on to services (such as Microsoft Exchange) 
		/// which are running on a Windows 2000 or a later operating system. This provider does not support Windows NT logon types.
		/// </summary>
		WinNT50 = 3
	}

	/// <summary>
	/// http://msdn.microsoft.com/en-us/library/aa378184%28VS.85%29.aspx
	/// </summary>
	public enum SecurityLogonType
	{
		/// <summary>
		/// This logon type is intended for users who will be interactively using the computer, such as a user being logged 
		/// on by a terminal server, remote shell, or similar process. 
		/// This logon type has the additional expense of caching logon information for disconnected operations; 
		/// therefore, it is inappropriate for some client/server 
		/// applications, such as a mail server.
		/// </summary>
		Interactive = 2,
		/// <summary>
		/// This logon type is intended for high performance servers to authenticate plaintext passwords. 
		/// The LogonUser function does not cache credentials for this logon type.
		/// </summary>
		Network = 3,
		/// <summary>
		/// This logon type is intended for batch servers, where processes may be executing on behalf of a user without 
		/// their direct intervention. This type is also for higher performance servers that process many plaintext 
		/// authentication attempts at a time, such as mail or web servers. 
		/// The LogonUser function does not cache credentials for this logon type.
		/// </summary>
		Batch = 4,
		/// <summary>
		/// Indicates a service-type logon. The credentials provided must be for a user account that has been granted the 
		/// 'Log on as a service' right. Throughout this topic, this requirement is assumed for all services.
		/// </summary>
		Service = 5,
		/// <summary>
		/// This logon type is intended for GINA DLLs logging on users who are interactively using the computer. 
		/// This logon type can generate a unique audit record that shows when the workstation was unlocked.
		/// </summary>
		Unlock = 7,
		/// <summary>
		/// This logon type preserves the name and password in the authentication package, which allows the server to make 
		/// connections to other network servers while impersonating the client. A server can accept plaintext credentials 
		/// from a client, call LogonUser, verify that the user can access the system across the network, and still 
		/// communicate with other servers.
		/// </summary>
		NetworkClearText = 8,
		/// <summary>
		/// Value 9 clones the current token for local use but uses the new credentials for outbound
		/// network connections.
		/// </summary>
		NewCredentials = 9
	}

	#endregion
}
