/*
 * Numbers result codes in bands: system errors from 0 to 34, SMTP from 500, web service from 600,
 * and data classes and components from 700 to 731. Many names are aliases that share one value, so
 * they compare equal, and a switch cannot list two of them as separate cases.
 */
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
		// Other names of no error
		NoError = None,
		NoErrors = None,
		NOERROR = None,
		NO_ERROR = None,
		OK = None,
		Ok = None,
		ERROR_SUCCESS = None,
		SUCCESS = None,
		Succeeded = None,
		Success = None,
		Successful = None,
		// Other names of the end of the data
		EndOfFile = EOF,
		EndOfTable = EOF,
		EOF_SOF = EOF,
		// Other names of no record
		NoRecordsFound = NoRecord,
		ERROR_NO_SUCH_ITEM = NoRecord,
		// Other names of a database error
		SQLError = DatabaseError,
		SqlError = DatabaseError,
		// Data classes and components
		NoData = 700,
		NotFound = 701,
		NotAvailable = 702,
		InvalidValue = 703,
		InvalidFieldName = 704,
		InvalidFieldId = 705,
		InvalidEmailAddress = 706,
		InvalidSyncLevel = 707,
		UniqueKeyViolation = 708,
		FieldValueMismatch = 709,
		DataFieldValueMissing = 710,
		PasswordNeededForChangingLoginId = 711,
		MissingFilterCondition = 712,
		IllegalDataRequest = 713,
		ERROR_INVALID_REQUEST = 714,
		SaveNotPermitted = 715,
		DataClassNull = 716,
		ComponentIoError = 717,
		DataAccessError = 718,
		SQLIO_ERROR = 719,
		IO_Error = 720,
		SystemError = 721,
		UnknownProblem = 722,
		InternalGeneralFailure = 723,
		OperationFailed = 724,
		TransactionError = 725,
		TransactionFailed = 726,
		NotValidMemberForGroups = 727,
		NoArticles = 728,
		NoProductGroups = 729,
		BusinessClassNotFound = 730,
		BusinessClassDefaultOpenSet = 731,
	}
	#endregion
	#endregion
}
