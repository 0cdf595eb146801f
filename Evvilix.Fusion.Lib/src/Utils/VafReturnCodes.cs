namespace Evvilix.Fusion.Lib.Utils
{
    /// <summary>
    /// Return codes from the backend. Only 0 means success. 9 and 47 are also not failures in
    /// themselves, so do not treat every nonzero value as an error.
    /// </summary>
    public enum VafReturnCodes
    {
        /// <summary>
        /// Compare with this value and not with ranges, because the informational codes sit among
        /// the error codes.
        /// </summary>
        Success = 0,   //            Success
        MemoryError = 1,   //                 Error in memory management
        IllegalDatabase = 2,   //                 Wrong id of database
        DatabaseError = 3,   //                 Generel database error
        NoDataFound = 4,   //                 Not found element in list
        LockFailure = 5,   //                 Failure in lock system or wrong method for locking
        RecordMismatch = 6,   //                 Record identification does not equal expected
        DllNotLoaded = 7,   //                 Needed Dll is not loaded
        DuplicateKey = 8,   //                 Key must be unique but it is not
        Message = 9,   //                 Message - not an error or failures
        DocumentFailure = 10,   //                 Failure in document server
        LogonFailure = 11,   //                 Failure in logon user
        InvalidLicense = 12,   //                 License error
        AccessDenied = 13,   //                 Access denied
        LogonPrivilegeMissing = 14,   //                 Operating system has denied access for used system privilege
        BackupInProgress = 15,   //                 Backup has been started
        DatabaseOpenFailure = 16,   //                 Database could not be opened
        DbmsVersionFailure = 17,   //                 Database version does not fit to application version
        /// <summary>
        /// The COM server could not be reached. It pairs with ComServerException, which is raised
        /// when COM calls fail.
        /// </summary>
        ComServerUnavailable = 18,   //                 VAF COM Server not found or Server-Export-Setting does not allow one
        ComServerError = 19,   //                 COM Error in COM communication
        LoadLibFailure = 20,   //                 Needed DLL or shared library could not be loaded
        LicenseConnLimit = 21,   //                 Connection limit of license has been reached.
        ChangedToAdmin = 22,   //                 Changed to "System" user
        CurrentClientConnExist = 23,   //                 Current client connection is existing
        FileOpenError = 24,   //                 Open a file for reading failed
        FileReadError = 25,   //                 Read content from file failed
        FileVersionError = 26,   //                 File version error
        LicenseExpiredStop = 27,   //	A license has been expired, Server does not start
        LicenseExpired = 28,   //	A license has been expired
        /// <summary>
        /// Names differ in tense ("Expires" against "Expired") but both are advance warnings, not
        /// expiry.
        /// </summary>
        LicenseExpiresIn10Days = 29,   //	A license will be expired in 10 days
        LicenseExpiredIn30Days = 30,   //	A license will be expired in 30 days
        /// <summary>
        /// Informational result of an Active Directory login, not a failure.
        /// </summary>
        ExtendedLogonInfo = 31,   //	Result form a login by Active Directory
        ADSIError = 32,   //	ADSI technology failure
        NoAdminUserDefined = 33,   //	No Administrator user is defined
        XmlTransformError = 34,   //	Transfering into or from XML failed
        FileWriteError = 35,   //	Write content to file failed
        LicenseNotFound = 36,   //	No license found
        NoPrinter = 37,   //	List of printers has no entries
        NoDefaultPrinter = 38,   //	No default printer defined
        RacInitError = 39,   //	No RAC Oracle connection can be established
        ErrorInParameters = 40,   //	Wrong amount or type of passed parameteres
        ErrorException = 41,   //	An error occured
        RacError = 42,   //	Failure during database timebased restore
        ImportInProgress = 43,   //	Other import in progress
        ExportInProgress = 44,   //	Other export in progress
        ErrorMessage = 45,   //	Error message
        AlreadyValidLogin = 46,   //	User has already logged using other access point (on the same server)
        ErrorMessageOk = 47, //	Error message - generic message box "OK"
        ErrorMessageYesNo = 48, //	Error message - generic message box "OK / Cancel"
        /// <summary>
        /// Values 49 to 97 are unused. 98 means the called operation did not handle the request, so
        /// the caller should fall back to its own handling instead of reporting an error.
        /// </summary>
        AoNotHandled = 98, //            Special return code returned from opearation if this is not handled by the called function.
        //                             Often onlu used during initiation of different objects
        Failure = 99   //                 Failure in ActiveServer
    }
}
