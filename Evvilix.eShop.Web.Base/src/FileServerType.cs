using System;
using System.Runtime.InteropServices;

namespace Evvilix.eShop.Web.Base
{
	#region Enums
	#region FileServerType Enum
	[Serializable]
	[ComVisible(true)]
	public enum FileServerType
	{
		/// <summary>
		/// Values are set explicitly.
		/// </summary>
		Config = 0,
		File = 1,
		Http = 2,
		// Names the plug-ins use for a path of the file system (the ERP's file server, a local or UNC path)
		ErpFileServer = File, LocalOrUNC = File
	}
	#endregion
	#endregion
}
