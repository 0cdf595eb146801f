using System;
using System.Security.Cryptography;
using Evvilix.Sys.Lib.Exceptions;

namespace Evvilix.Sys.Lib.Log
{
    #region Severity

	/// <summary>
	/// Ordered scale from 0 to 0x63; Normal is 16 and Critical is 20.
	/// </summary>
	public enum Severity
	{
		Minimum  = 0,
		Normal   = 0x0010,
		Critical = 0x0014,
		Maximum  = 0x0063
    }

    #endregion

    #region LogContent

    /// <summary>
    /// Flags for filtering log content; Verbose is 0xFF and covers all eight bits, SqlTrace
    /// included.
    /// </summary>
    [Serializable]
    [Flags]
	public enum LogContent
	{
		None	 = 0x00,
		Audit    = 0x01,
		Info     = 0x02,
		Warning  = 0x04,
		Error    = 0x08,
		Trace    = 0x10,
		Custom   = 0x20,
		Assert   = 0x40,
        SqlTrace = 0x80,
		Verbose  = 0xFF
    }

    #endregion
}
