/*
 * Event data naming a database object and its kind, both fixed at construction and read-only;
 * handlers cast the untyped DatabaseObject according to DatabaseObjectType.
 */
using System;

namespace Evvilix.Sys.Lib.Data.Admin
{
    public class DatabaseEventArgs : EventArgs
    {
        private object _DatabaseObject;
        private DatabaseObjectType _DatabaseObjectType;

        public DatabaseEventArgs(DatabaseObjectType databaseObjectType, object databaseObject)
        {
            _DatabaseObjectType = databaseObjectType;
            _DatabaseObject = databaseObject;
        }

        public DatabaseObjectType DatabaseObjectType { get { return _DatabaseObjectType; } }
        public object DatabaseObject { get { return _DatabaseObject; } }
    }
}
