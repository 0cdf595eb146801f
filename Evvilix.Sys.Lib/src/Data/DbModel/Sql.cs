using System;
using System.Data.SqlClient;
using System.Data.OleDb;
using Evvilix.Sys.Lib.Collection;

namespace Evvilix.Sys.Lib.Data.DbModel
{
    /// <summary>
    /// Database back ends the model can target.
    /// </summary>
    public enum DatabaseProvider
    {
        MSSQL,
        Oracle,
        DB2,
        // Other spellings of MSSQL used by the callers
        SqlServer = MSSQL, MsSQL = MSSQL, MSSql = MSSQL, SqlClient = MSSQL, Microsoft = MSSQL,
        // No provider named (045 falls back to it): the one Database connects to
        None = MSSQL
    }

    public enum DatabaseType
    {
        /// <summary>
        /// Negative so it cannot collide with a real type; Text is set apart at 99.
        /// </summary>
        Unknown = -99,
        AnsiString = 0,
        Binary = 1,
        Byte = 2,
        Boolean = 3,
        Currency = 4,
        Date = 5,
        DateTime = 6,
        Decimal = 7,
        Double = 8,
        Guid = 9,
        Int16 = 10,
        Int32 = 11,
        Int64 = 12,
        Object = 13,
        SByte = 14,
        Single = 15,
        String = 16,
        Time = 17,
        UInt16 = 18,
        UInt32 = 19,
        UInt64 = 20,
        VarNumeric = 21,
        AnsiStringFixedLength = 22,
        StringFixedLength = 23,
        Text = 99
    }
}
