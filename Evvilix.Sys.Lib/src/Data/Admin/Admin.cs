/*
 * Builds, upgrades and drops a SQL Server database from a Model by sending T-SQL text over
 * non-pooled SqlConnections. CreateDatabase works on master to create the database and, for a
 * non-dbo owner, its login, then reconnects to the new database to add the user, schema and role
 * membership before running _CreateObjects. CreateOrUpgradeDatabase falls back to CreateDatabase
 * when the database cannot be opened; otherwise it reruns _CreateObjects with every object
 * category forced on. _CreateObjects always works in this order: tables, then foreign keys once
 * every table exists, then functions, views and procedures. Every statement goes through _Execute,
 * which turns a SqlException into an AdminException, and every name goes through _Quote.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text;
using Evvilix.Sys.Lib.Data.DbModel;
using Evvilix.Sys.Lib.Log;

namespace Evvilix.Sys.Lib.Data.Admin
{
    /// <summary>
    /// Creates, upgrades and drops the database that a <see cref="Model"/> describes (SQL Server).
    /// The database objects are created in the schema of the owner login, which the database
    /// classes name as [database].[owner].[object].
    /// </summary>
    public class Admin
    {
        /// <summary>
        /// Called before a view, function or stored procedure is created or replaced; returning
        /// false leaves that object as it is.
        /// </summary>
        public delegate bool DatabaseStartOperationHandler(object sender, DatabaseEventArgs e);

        /// <summary>
        /// Raised for each view, function or procedure that is about to be created or replaced.
        /// With several handlers attached, only the last handler's return value counts, because
        /// invoking a multicast delegate returns the last result.
        /// </summary>
        public event DatabaseStartOperationHandler OnUpdatingObject;

        /// <summary>
        /// Used by the parameterless CreateOrUpgradeDatabase: every category, plus adding missing
        /// columns and replacing all existing views, functions and procedures.
        /// </summary>
        private const CreateOptions UpgradeAll = CreateOptions.All | CreateOptions.UpgradeTables |
            CreateOptions.EnsureLatestFunctions | CreateOptions.EnsureLatestViews | CreateOptions.EnsureLatestStoredProcedures;

        public Admin(Model model, string server, string database, string saPassword, string ownerPassword)
        {
            // The model is required because Owner and every object come from it; server, database
            // and passwords are not checked here.
            if (model == null)
            {
                throw new AdminException(ErrorMessages.MODEL_IS_NULL);
            }
            Model = model;
            Server = server;
            Database = database;
            // Defaults to "sa" but can be replaced through the setter before any operation is
            // called.
            SaLogin = "sa";
            SaPassword = saPassword;
            OwnerPassword = ownerPassword;
            // Copied once, so later changes to model.Owner are not seen; null or empty becomes
            // "dbo" in _CheckOwner.
            Owner = model.Owner;
            // _CheckOwner accepts an empty Provider or one that parses, ignoring case, to
            // DatabaseProvider.SqlServer; any other value makes every public operation throw.
            Provider = "MSSQL";
        }

        public Model Model { get; private set; }

        public string Server { get; private set; }

        public string Database { get; private set; }

        /// <summary>
        /// Login used to create, upgrade and drop; without a password the connection uses
        /// integrated security.
        /// </summary>
        public string SaLogin { get; set; }

        public string SaPassword { get; set; }

        /// <summary>
        /// Login that owns the database objects; "dbo" when not set.
        /// </summary>
        public string Owner { get; set; }

        public string OwnerPassword { get; set; }

        public string Provider { get; set; }

        /// <summary>
        /// Creates the database, the owner login and user, and every object of the model.
        /// </summary>
        public void CreateDatabase()
        {
            // Checked before any connection, so a bad provider or an owner name longer than 128
            // characters fails without changing anything.
            string owner = _CheckOwner();
            if (_DatabaseExists())
            {
                // An existing database stops creation with an error; it is never reused.
                throw new AdminException(string.Format(ErrorMessages.DATABASE_ALREADY_EXISTS, Database, Server));
            }
            // This master connection is disposed before the new database is opened below.
            using (SqlConnection master = _Open("master"))
            {
                _Execute(master, "CREATE DATABASE " + _Quote(Database));
                // For dbo, no login, user or schema is created, and the objects go into the new
                // database's dbo schema.
                if (!_IsDbo(owner))
                {
                    try
                    {
                        // CREATE LOGIN takes no parameters; the password goes in as a quoted literal.
                        _Execute(master, "CREATE LOGIN " + _Quote(owner) + " WITH PASSWORD = N'" + (OwnerPassword ?? string.Empty).Replace("'", "''") + "'");
                    }
                    catch (AdminException ex)
                    {
                        // A login that already exists is used as it is.
                        Logging.Log(LogContent.Warning, ex.Message, ex);
                    }
                }
            }
            // Opening by name only works because CREATE DATABASE has already run on master above.
            using (SqlConnection db = _Open(Database))
            {
                if (!_IsDbo(owner))
                {
                    // The user must exist before the schema because AUTHORIZATION names it.
                    // Together with db_owner membership, this gives the owner login the [owner]
                    // schema that every quoted object name below uses.
                    _Execute(db, "CREATE USER " + _Quote(owner) + " FOR LOGIN " + _Quote(owner) + " WITH DEFAULT_SCHEMA = " + _Quote(owner));
                    _Execute(db, "CREATE SCHEMA " + _Quote(owner) + " AUTHORIZATION " + _Quote(owner));
                    _Execute(db, "EXEC sp_addrolemember 'db_owner', N'" + owner.Replace("'", "''") + "'");
                }
                // In a new database every _GetColumns call returns null, so each table is created
                // whole and UpgradeTables has no effect.
                _CreateObjects(db, owner, CreateOptions.All);
            }
        }

        /// <summary>
        /// Creates the database when it does not exist; otherwise adds the missing tables, columns
        /// and objects and replaces the views, functions and stored procedures.
        /// </summary>
        public void CreateOrUpgradeDatabase()
        {
            CreateOrUpgradeDatabase(UpgradeAll);
        }

        /// <summary>
        /// Creates the database when it does not exist. Otherwise the missing objects are created;
        /// UpgradeTables adds missing columns, the EnsureLatest options replace the existing views,
        /// functions or stored procedures, and UpgradeSystemData runs the model's InsertOrUpdate
        /// data batches.
        /// </summary>
        public void CreateOrUpgradeDatabase(CreateOptions options)
        {
            string owner = _CheckOwner();
            if (!_DatabaseExists())
            {
                // Returns right after creating, so the UpgradeSystemData batches never run on a
                // freshly created database, whatever options says.
                CreateDatabase();
                return;
            }
            using (SqlConnection db = _Open(Database))
            {
                // The four category flags are always added, so options only controls upgrade
                // behaviour. For example, passing UpgradeTables alone still creates missing
                // tables, views, functions and procedures, and also adds missing columns.
                _CreateObjects(db, owner, options | CreateOptions.Tables | CreateOptions.Views | CreateOptions.Functions | CreateOptions.StoredProcedures);
            }
            if ((options & CreateOptions.UpgradeSystemData) != 0)
            {
                // The batches run through a Database object built with the same server, database,
                // owner and admin login.
                var database = new Database(Model, Server, Database, owner, SaLogin, SaPassword, DatabaseProvider.SqlServer);
                // Only InsertOrUpdate batches run, in the order they appear in Model.Batches.
                foreach (DataBatch batch in Model.Batches.Where(b => b.Action == DataAction.InsertOrUpdate))
                {
                    database.ExecuteDataBatch(batch);
                }
            }
        }

        /// <summary>
        /// Drops the database and the owner login.
        /// </summary>
        public bool DropDatabase()
        {
            // There is no existence check; if the database is missing, DROP DATABASE throws an
            // AdminException before the login is touched.
            string owner = _CheckOwner();
            using (SqlConnection master = _Open("master"))
            {
                _Execute(master, "DROP DATABASE " + _Quote(Database));
                // The login is kept when it is dbo or the admin login itself (compared ignoring
                // case), so the connected login is never dropped.
                if (!_IsDbo(owner) && !string.Equals(owner, SaLogin, StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        _Execute(master, "DROP LOGIN " + _Quote(owner));
                    }
                    catch (AdminException ex)
                    {
                        // The database is already gone at this point, so failing to drop the login
                        // is only logged.
                        Logging.Log(LogContent.Warning, ex.Message, ex);
                    }
                }
            }
            // Always true when it returns; failures arrive as AdminException.
            return true;
        }

        private void _CreateObjects(SqlConnection db, string owner, CreateOptions options)
        {
            // A missing table is created whole. With UpgradeTables, an existing table only gains
            // the model columns it lacks; existing columns are never altered or dropped.
            if ((options & CreateOptions.Tables) != 0)
            {
                foreach (TableDef table in Model.Tables)
                {
                    List<string> columns = _GetColumns(db, owner, table);
                    if (columns == null)
                    {
                        _CreateTable(db, owner, table);
                    }
                    else if ((options & CreateOptions.UpgradeTables) != 0)
                    {
                        // Names are compared ignoring case, so a column whose name differs only by
                        // case counts as present and is not added.
                        foreach (ColumnDef col in table.Columns.Where(c => !columns.Contains(c.Name, StringComparer.OrdinalIgnoreCase)))
                        {
                            string sql = "ALTER TABLE " + _Quote(owner) + "." + _Quote(table.Name) + " ADD " + _ColumnSql(col, true);
                            _Execute(db, sql, string.Format(ErrorMessages.UPGRADE_SQL_TABLE_COLUMN_ADD_UPDATE, col.Name, table.Name));
                        }
                    }
                }
                // Foreign keys are added in a second pass, so a key may reference a table that
                // comes later in Model.Tables.
                foreach (TableDef table in Model.Tables)
                {
                    foreach (ForeignKey fk in table.ForeignKeys)
                    {
                        _CreateForeignKey(db, owner, table, fk);
                    }
                }
            }
            if ((options & CreateOptions.Functions) != 0)
            {
                foreach (Function function in Model.Functions)
                {
                    _CreateObject(db, owner, DatabaseObjectType.Function, function, function.Name, "FUNCTION", function.GetContent(Provider),
                        (options & CreateOptions.EnsureLatestFunctions) != 0);
                }
            }
            if ((options & CreateOptions.Views) != 0)
            {
                foreach (View view in Model.Views)
                {
                    _CreateObject(db, owner, DatabaseObjectType.View, view, view.Name, "VIEW", view.GetContent(Provider),
                        (options & CreateOptions.EnsureLatestViews) != 0);
                }
            }
            if ((options & CreateOptions.StoredProcedures) != 0)
            {
                foreach (StoredProcedure procedure in Model.StoredProcedures)
                {
                    _CreateObject(db, owner, DatabaseObjectType.StoredProcedure, procedure, procedure.Name, "PROCEDURE", procedure.GetContent(Provider),
                        (options & CreateOptions.EnsureLatestStoredProcedures) != 0);
                }
            }
        }

        private void _CreateTable(SqlConnection db, string owner, TableDef table)
        {
            var sql = new StringBuilder();
            sql.Append("CREATE TABLE ").Append(_Quote(owner)).Append('.').Append(_Quote(table.Name)).Append(" (");
            sql.Append(string.Join(", ", table.Columns.Select(c => _ColumnSql(c, false))));
            // Primary and unique keys become constraints inside CREATE TABLE. Index keys are
            // created separately once the table exists.
            foreach (Key key in table.Keys.Where(k => k.Type != KeyType.Index))
            {
                sql.Append(", CONSTRAINT ").Append(_Quote(key.Name));
                sql.Append(key.Type == KeyType.Primary ? " PRIMARY KEY" : " UNIQUE");
                sql.Append(key.Clustered ? " CLUSTERED" : " NONCLUSTERED");
                // For example, ColArray {"Id", " Name"} becomes ([Id], [Name]), because _QuoteList
                // trims each name.
                sql.Append(" (").Append(_QuoteList(key.ColArray)).Append(')');
            }
            sql.Append(')');
            _Execute(db, sql.ToString(), string.Format(ErrorMessages.CREATE_SQL_TABLE_FAILED, table.Name));

            foreach (Key key in table.Keys.Where(k => k.Type == KeyType.Index))
            {
                _Execute(db, "CREATE INDEX " + _Quote(key.Name) + " ON " + _Quote(owner) + "." + _Quote(table.Name) + " (" + _QuoteList(key.ColArray) + ")",
                    string.Format(ErrorMessages.CREATE_SQL_INDEX_FAILED, key.Name, table.Name));
            }
        }

        private void _CreateForeignKey(SqlConnection db, string owner, TableDef table, ForeignKey fk)
        {
            // Skips the key when any object of that name exists in sysobjects, whatever its type
            // or owner.
            if (_ObjectExists(db, fk.Name))
            {
                return;
            }
            // The referenced table and key come from the model, not the database; if either is
            // missing, the method throws before any SQL runs.
            TableDef refTable = Model.GetTable(fk.Reftable);
            Key refKey = refTable?.GetKey(fk.Refkey);
            string message = string.Format(ErrorMessages.CREATE_FOREIGN_KEY_FAILED, fk.Name, table.Name, fk.Reftable);
            if (refKey == null)
            {
                throw new AdminException(message);
            }
            // fk.Cols is a comma-separated string, for example "CustomerId, CompanyId" gives
            // [CustomerId], [CompanyId]. The referenced columns come from the referenced key, so
            // their count and order must line up with Cols.
            string sql = "ALTER TABLE " + _Quote(owner) + "." + _Quote(table.Name) + " ADD CONSTRAINT " + _Quote(fk.Name) +
                " FOREIGN KEY (" + _QuoteList(fk.Cols.Split(',')) + ") REFERENCES " + _Quote(owner) + "." + _Quote(refTable.Name) +
                " (" + _QuoteList(refKey.ColArray) + ")" + (fk.DeleteCascade ? " ON DELETE CASCADE" : "") + (fk.UpdateCascade ? " ON UPDATE CASCADE" : "");
            _Execute(db, sql, message);
        }

        /// <summary>
        /// The model holds the whole CREATE statement of a view, function or procedure.
        /// </summary>
        private void _CreateObject(SqlConnection db, string owner, DatabaseObjectType type, object obj, string name, string kind, string body, bool replace)
        {
            // An object with no content for this provider is skipped entirely: it is neither
            // created nor dropped.
            if (string.IsNullOrEmpty(body))
            {
                return;
            }
            bool exists = _ObjectExists(db, name);
            // An existing object is kept unless the matching EnsureLatest option asked for
            // replacement.
            if (exists && !replace)
            {
                return;
            }
            // The handler runs before any drop, and also for objects that do not exist yet;
            // returning false leaves the database as it is.
            if (OnUpdatingObject != null && !OnUpdatingObject(this, new DatabaseEventArgs(type, obj)))
            {
                return;
            }
            if (exists)
            {
                // Replacement is a drop followed by the body. If the body then fails, the object
                // stays dropped and an AdminException is raised.
                _Execute(db, "DROP " + kind + " " + _Quote(owner) + "." + _Quote(name));
            }
            // The body is executed as given, so its own CREATE text decides the object's name and
            // schema.
            _Execute(db, body, string.Format(ErrorMessages.GENERIC_EXCEPTION_CREATE_OR_UPGRADE, "create " + kind.ToLowerInvariant() + " " + name + " in", Database, Server));
        }

        /// <summary>
        /// Examples: a String column with SqlType nvarchar and Size 50 gives nvarchar(50), and with
        /// Size 0 it gives nvarchar(max). A Decimal column with Precision 18 and Scale 2 gives
        /// decimal(18,2), ignoring SqlType.
        /// </summary>
        private static string _ColumnSql(ColumnDef col, bool adding)
        {
            string type;
            switch (col.DbType)
            {
                case DatabaseType.AnsiString:
                case DatabaseType.String:
                    type = col.SqlType + "(" + (col.Size > 0 ? col.Size.ToString(CultureInfo.InvariantCulture) : "max") + ")";
                    break;
                case DatabaseType.Decimal:
                    type = string.Format(CultureInfo.InvariantCulture, "decimal({0},{1})", col.Precision, col.Scale);
                    break;
                default:
                    type = col.SqlType;
                    break;
            }
            string sql = _Quote(col.Name) + " " + type;
            if (col.Collate != null)
            {
                // The collation name is inserted as it stands, without quoting.
                sql += " COLLATE " + col.Collate;
            }
            if (col.AllowNull)
            {
                // A nullable column gets no default, even when it is added to an existing table.
                return sql + " NULL";
            }
            // For example, adding a NOT NULL int column Qty gives "[Qty] int NOT NULL DEFAULT 0";
            // the same column in CREATE TABLE gets no default.
            sql += " NOT NULL";
            if (adding)
            {
                // Rows that are already there need a value for a new NOT NULL column.
                sql += col.Type == typeof(string) ? " DEFAULT ''" : col.Type == typeof(DateTime) ? " DEFAULT GETDATE()" : " DEFAULT 0";
            }
            return sql;
        }

        /// <summary>
        /// The table's column names, or null when the table does not exist.
        /// </summary>
        private List<string> _GetColumns(SqlConnection db, string owner, TableDef table)
        {
            try
            {
                // Existence is checked first, so a missing table returns null instead of causing a
                // query error.
                if (!_ObjectExists(db, table.Name))
                {
                    return null;
                }
                // TOP 0 returns no rows, but the reader still reports each column's name.
                using (var command = new SqlCommand("SELECT TOP 0 * FROM " + _Quote(owner) + "." + _Quote(table.Name), db))
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    var columns = new List<string>();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        columns.Add(reader.GetName(i));
                    }
                    return columns;
                }
            }
            catch (SqlException ex)
            {
                // Any SqlException from the check or the read becomes an AdminException that names
                // the table, server and database.
                throw new AdminException(string.Format(ErrorMessages.CANNOT_DETERMINE_IF_TABLE_EXISTS, table.Name, Server, Database), ex);
            }
        }

        private static bool _ObjectExists(SqlConnection db, string name)
        {
            // Matches by name in any schema and of any object type; the name is passed as a
            // parameter.
            using (var command = new SqlCommand("SELECT COUNT(*) FROM sysobjects WHERE name = @name", db))
            {
                command.Parameters.AddWithValue("@name", name);
                return System.Convert.ToInt32(command.ExecuteScalar(), CultureInfo.InvariantCulture) > 0;
            }
        }

        /// <summary>
        /// A database that refuses the connection with error 4060 does not exist.
        /// </summary>
        private bool _DatabaseExists()
        {
            try
            {
                // Connects with Database as the initial catalog. Only errors 4060 and 911 count as
                // a missing database; any other failure throws instead of returning false, so no
                // create is attempted.
                using (var connection = new SqlConnection(_ConnectionString(Database)))
                {
                    connection.Open();
                }
                return true;
            }
            catch (SqlException ex) when (ex.Number == 4060 || ex.Number == 911)
            {
                return false;
            }
            catch (Exception ex)
            {
                throw new AdminException(string.Format(ErrorMessages.CANNOT_DETERMINE_IF_DB_EXISTS, Server, Database), ex);
            }
        }

        /// <summary>
        /// The caller owns the returned connection and must dispose it.
        /// </summary>
        private SqlConnection _Open(string database)
        {
            string connectionString = _ConnectionString(database);
            try
            {
                var connection = new SqlConnection(connectionString);
                connection.Open();
                return connection;
            }
            catch (Exception ex)
            {
                // The password is blanked so the error message can show the connection string
                // without it.
                var builder = new SqlConnectionStringBuilder(connectionString) { Password = string.Empty };
                throw new AdminException(string.Format(ErrorMessages.CREATE_CONNECTION, builder.ConnectionString), ex);
            }
        }

        private string _ConnectionString(string database)
        {
            // With Pooling off, disposing a connection closes it on the server rather than
            // returning it to a pool. Connects wait up to 60 seconds.
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = Server,
                InitialCatalog = database,
                ConnectTimeout = 60,
                Pooling = false
            };
            // With no password, Windows integrated security is used and SaLogin is ignored.
            if (string.IsNullOrEmpty(SaPassword))
            {
                builder.IntegratedSecurity = true;
            }
            else
            {
                builder.UserID = SaLogin;
                builder.Password = SaPassword;
            }
            return builder.ConnectionString;
        }

        /// <summary>
        /// Commands may run for up to 300 seconds. Only a SqlException is wrapped; the message
        /// defaults to the server's own, and the failing SQL is passed into the exception.
        /// </summary>
        private static void _Execute(SqlConnection connection, string sql, string message = null)
        {
            try
            {
                using (var command = new SqlCommand(sql, connection))
                {
                    command.CommandTimeout = 300;
                    command.ExecuteNonQuery();
                }
            }
            catch (SqlException ex)
            {
                throw new AdminException(message ?? ex.Message, sql, ex);
            }
        }

        private string _CheckOwner()
        {
            DatabaseProvider provider;
            // An empty Provider is accepted, as is any text that parses, ignoring case, to
            // SqlServer.
            if (!string.IsNullOrEmpty(Provider) && (!Enum.TryParse(Provider, true, out provider) || provider != DatabaseProvider.SqlServer))
            {
                throw new AdminException(string.Format(ErrorMessages.NOT_IMPLEMENTED_PROVIDER, "Admin", Provider));
            }
            string owner = string.IsNullOrEmpty(Owner) ? "dbo" : Owner;
            // 128 characters is the SQL Server limit for identifier length.
            if (owner.Length > 128)
            {
                throw new AdminException(string.Format(ErrorMessages.OWNER_TOO_LONG, owner));
            }
            return owner;
        }

        private static bool _IsDbo(string owner)
        {
            return string.Equals(owner, "dbo", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Only closing brackets are doubled, so "a]b" becomes "[a]]b]" and the name cannot end the
        /// bracketed identifier early.
        /// </summary>
        private static string _Quote(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        private static string _QuoteList(IEnumerable<string> names)
        {
            return string.Join(", ", names.Select(n => _Quote(n.Trim())));
        }
    }
}
