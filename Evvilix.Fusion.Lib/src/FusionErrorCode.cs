namespace Evvilix.Fusion.Lib
{
    /// <summary>
    ///     The exception codes
    ///     Evvilix specific errors are below -1000
    /// </summary>
    public enum FusionErrorCode
    {
        /// <summary>
        ///     No error exist. Function sucessfull
        /// </summary>
        OK = 0,

        /// <summary>
        ///     Wrong number of parameters has been passed to a function
        /// </summary>
        ErrorInParamters = -1,


        /// <summary>
        ///     Wrong user or unknown user has tried to login
        /// </summary>
        AuthenticationFailed = -1001,

        /// <summary>
        ///     A message body expected but not passed from client
        /// </summary>
        MissingBody = -1002,

        /// <summary>
        ///     Unknown method has been called
        /// </summary>
        MethodNotSupported = -1003,

        /// <summary>
        ///     Session identification has not been passed in the request
        /// </summary>
        MissingSessionId = -1004,

        /// <summary>
        ///     Session identification has been passed but no session exist at the server with the passed id
        ///     This may happen if the session has expired or a wrong id has been passed to the server
        /// </summary>
        InvalidSessionId = -1005,

        /// <summary>
        ///     Connection to a database has failed. Connection could not be opened or no connection definition exist
        /// </summary>
        ConnectionFailed = -1006,

        /// <summary>
        ///     Function need administrators access. Connected user does not have administrator permission
        /// </summary>
        NotAdministrator = -1007,

        /// <summary>
        ///     Wrong number or type of parameters passed to the method
        /// </summary>
        ErrorInParameters = -1008,

        /// <summary>
        ///     Creating a DBMS database failed
        /// </summary>
        DocsCreate = -1009,

        /// <summary>
        ///     Opening a DBMS database failed
        /// </summary>
        DocsOpen = -1010,

        /// <summary>
        ///     Delete a DBMS database failed
        /// </summary>
        DocsDelete = -1011,

        /// <summary>
        ///     The body passed to the server is not the expected type
        /// </summary>
        WrongBodyType = -1012,

        /// <summary>
        ///     Authorization failed because the user may not access to the resource
        /// </summary>
        AuthorizationFailed = -1013,

        /// <summary>
        ///     An exception has been thrown in a method
        /// </summary>
        MethodExceptionThrown = -1014,

        /// <summary>
        ///     Data not found in the request
        /// </summary>
        NotFound = -1015,

        /// <summary>
        ///     Creating data failed
        /// </summary>
        Create = -1016,

        /// <summary>
        ///     Loading a configuration or a property failed
        /// </summary>
        LoadConfigError = -1017,

        /// <summary>
        ///     Hang up/TimedOut.
        /// </summary>
        TimedOut = -1018,

        /// <summary>
        ///     Function not supported.
        /// </summary>
        NotSupported = -1019,

        /// <summary>
        ///     Only a request message can start a session
        /// </summary>
        RequiresRequest = -1020,

        /// <summary>
        ///     As a requeast. But there is no "METHOD" field/property defined.
        /// </summary>
        MissingMethod = -1021,


        /// <summary>
        /// Values are explicit and returned to clients, so new codes take the next free number
        /// instead of reusing one. -1 and -1008 both mean a parameter error; match on the exact
        /// value.
        /// </summary>
        SmtpError = -1022,
        SetupConnectionFailed = -1023,

        /// <summary>
        ///     A failure with no closer code
        /// </summary>
        Unknown = -1024,

        /// <summary>
        ///     Logon succeeded but one or more of the user's connections failed
        /// </summary>
        ExternalAdaptorFailure = -1025,

        /// <summary>
        ///     Reading, writing or copying a file or folder failed
        /// </summary>
        IOException = -1026,

        // Other names the callers use for the codes above.
        ConnectFailed = ConnectionFailed,
        ConnectToServiceFailed = ConnectionFailed,
        InvalidLogin = AuthenticationFailed,
        InvalidLoginProperties = MissingBody,
        NoBody = MissingBody,
        InvalidRequest = MissingSessionId,
        InvalidSession = InvalidSessionId,
        UnsupportedMethod = MethodNotSupported,
        MissingParameter = ErrorInParameters,
        PROT_INV_PARAM = ErrorInParameters,
        RequiredFieldIsMissing = ErrorInParameters,
        MissingInputParameter = ErrorInParameters,
        MissingOptionalParameters = ErrorInParameters,
        TagNotFound = ErrorInParameters,
        ConnectionNoObject = ErrorInParameters,
        OP_INSUFFICIENT_PRIV = NotAdministrator,
        RepositoryAlreadyExists = DocsCreate,
        RepositoryCreationFailed = DocsCreate,
        DeleteFailed = DocsDelete,
        ItemNotFound = NotFound,
        DB_ENTRY_NOT_FOUND = NotFound,
        CouldNotFindConnection = NotFound,
        DirectoryDoesNotExist = NotFound,
        BodyNoObject = NotFound,
        CreateFailed = Create,
        DeserializeFailed = LoadConfigError,
        CouldNotLoadFile = LoadConfigError,
        TimeOut = TimedOut,
        TimedOutError = TimedOut,
        NoResponse = TimedOut,
        NoAnswerFromAddress = TimedOut,
        InvalidDatabaseProvider = NotSupported,
        SmtpException = SmtpError,
        MailFailure = SmtpError,
        SetupConnectionError = SetupConnectionFailed,
        GENERAL = Unknown,
        APP_GENERAL = Unknown,

    }
}
