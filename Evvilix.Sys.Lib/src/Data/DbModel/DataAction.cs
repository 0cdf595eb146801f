/*
 * Names the kind of write: insert, insert-or-update, update or delete.
 */
using System.Data.OleDb;
using Evvilix.Sys.Lib.Collection;

namespace Evvilix.Sys.Lib.Data.DbModel
{
    public enum DataAction
    {
        Insert,
        InsertOrUpdate,
        Update,
        Delete
    }
}
