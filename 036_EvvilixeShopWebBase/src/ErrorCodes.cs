using System.Runtime.InteropServices;

namespace Evvilix.eShop.Web.Base
{
	#region Enums
	#region ErrorCodes Enum
	[ComVisible(true)]
	public enum ErrorCodes
	{
		// Sys Error
		None = 0,
		/// <summary>
		/// System errors use 1 to 34, SMTP errors use 500 and up, web service errors use 600 and
		/// up.
		/// </summary>
		Authentication = 1,
		AuthTooShort = 2,
		EOF = 3,
		FileNotFound = 4,
		NoRecord = 5,
		Locked = 6,
		InvalidHandle = 7,
		ClientConvert = 8,
		Warning = 9,
		NoView = 10,
		SizeError = 11,
		ApiNotAvail = 12,
		DataPath = 13,
		MultipleMatches = 14,
		General = 15,
		ServerNotStarted = 16,
		MemoryError = 17,
		IllegalDatabase = 18,
		DatabaseError = 19,
		LockFailure = 20,
		RecordMismatch = 21,
		DllNotLoaded = 22,
		DuplicateKey = 23,
		DocumentFailure = 24,
		LogonFailure = 25,
		InvalidLicence = 26,
		AccessDenied = 27,
		LogonPrivilegeMissing = 28,
		BackupInProgress = 29,
		DatabaseOpenFailure = 30,
		DatabaseVersionFailure = 31,
		IncorrectVersion = 32,
		ReadOnly = 33,
		NotImplemented = 34,
		// SMTP Error
		SendSmtpFailure = 500,
		SendMissingAddr = 501,
		// WebService
		RemoteObjectMissing = 600,
		RemoteNoResponse = 601,
		RemoteGeneralError = 602,
	}
	#endregion
	#endregion
}
