using System.Data.OleDb;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Constants;
using Evvilix.Sys.Lib.Exceptions;

namespace Evvilix.Sys.Lib.Data.DbModel
{
    /// <summary>
    /// Write action to run against a modelled table.
    /// </summary>
    public enum DataAction
    {
        Insert,
        InsertOrUpdate,
        Update,
        Delete
    }
}
