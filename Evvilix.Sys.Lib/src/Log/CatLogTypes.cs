/*
 * Defines Severity, a numeric scale of log levels with alias names, and LogContent, a flag set
 * that selects which kinds of entries get logged. Many LogContent names are aliases of a single
 * bit, so combining several of them may set only one bit.
 */
using System;
using System.Security.Cryptography;

namespace Evvilix.Sys.Lib.Log
{
    #region Severity

	public enum Severity
	{
		Minimum  = 0,
		Normal   = 0x0010,
		Critical = 0x0014,
		Maximum  = 0x0063,
		Info = Normal, Information = Normal, Medium = Normal,
		/// <summary>
		/// Warning 0x12 and Error 0x13 sit between Normal 0x10 and Critical 0x14, so the numeric
		/// order runs Normal, Warning, Error, Critical, Fatal 0x20, Maximum 0x63.
		/// </summary>
		Warning = 0x0012,
		Error = 0x0013, ERROR = Error, ErrorDomain = Error,
		Severe = Critical, Acute = Critical,
		Fatal = 0x0020, Alert = Fatal, Emergency = Fatal
    }

    #endregion

    #region LogContent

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
		/// <summary>
		/// 0xFF sets all eight bits, from Audit 0x01 through SqlTrace 0x80, so Verbose, All and
		/// Everything select every kind.
		/// </summary>
		Verbose  = 0xFF,
		// Names the callers use for the bits above
		Exception = Error, Exceptions = Error, Errors = Error, AllErrors = Error, Critical = Error, ERROR = Error,
		DBError = Error, SmtpClientAdapterError = Error,
		WARN = Warning,
		Information = Info, Standard = Info, Important = Info, Event = Info, Application = Info, Program = Info,
		Service = Info, Server = Info, ApplicationServer = Info, Business = Info, Webshop = Info, eShopAndFusion = Info,
		Software = Info, Data = Info, Medium = Info, Internal = Info, Response = Info, WebServices = Info,
		File = Info, LogFile = Info, ShowOnConsole = Info,
		Security = Audit, TransactionLogRow = Audit,
		Debug = Trace, DetailedDebug = Trace, Development = Trace, Detail = Trace, HttpTraffic = Trace,
		All = Verbose, Everything = Verbose
    }

    #endregion
}
