/*
 * A flag set that chooses which database objects to create or bring up to date, plus an enum that
 * names one kind of database object. All combines the five creation bits only.
 */
using System;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Data.DbModel;

namespace Evvilix.Sys.Lib.Data.Admin
{
    [Serializable]
    [Flags]
    public enum CreateOptions
    {
        None = 0x00,
        Tables = 0x01,
        Views = 0x02,
        Functions = 0x04,
        StoredProcedures = 0x08,
        Database = 0x10,
        All = Tables | Views | Functions | StoredProcedures | Database,
        /// <summary>
        /// The upgrade and ensure-latest bits lie outside All and must be added to it, for example
        /// All | UpgradeTables gives 0x3F.
        /// </summary>
        UpgradeTables = 0x20,
        UpgradeSystemData = 0x40,
        EnsureLatestFunctions = 0x80,
        EnsureLatestViews = 0x100,
        EnsureLatestStoredProcedures = 0x200
    }

    [Serializable]
    public enum DatabaseObjectType
    {
        None,
        StoredProcedure,
        View,
        Function,
        Table,
        Database
    }
}
