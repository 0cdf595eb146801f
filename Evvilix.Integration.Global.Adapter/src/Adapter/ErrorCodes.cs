/*
 * Numeric codes for adapter failures, from request and session problems to database and connection
 * errors. NoError is an alias of None, so both have the value 0.
 */
using Evvilix.Sys.Lib;

namespace Evvilix.Integration.Global.Adapter
{
    public enum ErrorCodes
    {
        None = 0,
        NoError = None,
        General = 1,
        InvalidOrUnknownFormat = 2,
        NullObjectReference = 3,
        ValueLargerThanExpected = 4,
        InvalidRequest = 5,
        UnknownError = 6,
        NotLoggedOn = 7,
        InvalidSessionId = 8,
        DbInsertFailed = 9,
        DbUpdateFailed = 10,
        DbSelectFailed = 11,
        ConnectionCreateError = 12,
        ConnectionOpenError = 13
    }
}
