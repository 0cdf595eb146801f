/*
 * Runs SQL Server work for a data model: named query definitions, generated table SELECTs, stored
 * procedures and literal SQL, returning readers, writers, affected-row counts or scalar values.
 * Each operation gets a command from GetCommand, which either borrows the open transaction
 * connection set up by BeginTransaction or opens a new SqlConnection through CreateConnection.
 * EndCommand later disposes the command and closes only connections that are not the
 * transaction's. A name is looked up in the model as a query definition, then a table, then a
 * stored procedure, and is otherwise run as literal SQL text. Parameters arrive as a flat array of
 * alternating names and values. Most methods log SqlClient failures, keep them in LastError and
 * return null, false or -1 instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Evvilix.Sys.Lib.Data.DbModel;
using Evvilix.Sys.Lib.Data.Sql;
using Evvilix.Sys.Lib.Log;


namespace Evvilix.Sys.Lib.Data
{
    /// <summary>
    /// 定义数据模型及数据访问
    /// </summary>
    public class Database : IDisposable
    {
        #region Constructors
        /// <summary>
        /// Initialize the class with given database model.
        /// </summary>
        public Database(Model model, string server, string databaseName, string owner, DatabaseProvider provider)
            : this(model, server, databaseName, owner, null, null, provider)
        {
            // The flag is set after the chained constructor has run, so CreateConnection uses
            // integrated authentication and the null login id and password are never read.
            m_integratedSecurity = true;
        }

        /// <summary>
        /// This overload passes the owner name as the login id as well, so the connection uses SQL
        /// Server authentication with that name and the given password.
        /// </summary>
        public Database(Model model, string server, string databaseName, string owner, string password, DatabaseProvider provider)
            : this(model, server, databaseName, owner, owner, password, provider)
        {
        }
        /// <summary>
        /// Initialize the class with given database model.
        /// </summary>
        public Database(Model model, string server, string databaseName, string owner, string loginId, string password, DatabaseProvider provider)
        {
            PoolingEnabled = true;
            Model = model;
            LoginId = loginId;

            // For SqlClient
            Server = server;
            DatabaseName = databaseName;
            Owner = owner;
            // The password is kept only in a private field; CreateConnection reads it when
            // integrated security is off, and GetDatabaseCopy copies it.
            m_password = password;

            Provider = provider;
        }

        /// <summary>
        /// Used by GetDatabaseCopy, which then assigns every setting itself; the transaction fields
        /// stay null.
        /// </summary>
        private Database()
        {
            PoolingEnabled = true;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the database model object.
        /// </summary>
        public Model Model { get; set; }

        /// <summary>
        /// Determines if database connection pooling is enabled. Default value is <code>true</code>
        /// </summary>
        public bool PoolingEnabled { get; set; }

        public int MajorVersion { get; set; }

        public int MinorVersion { get; set; }

        public int Tag { get; set; }

        /// <summary>
        /// Gets or sets a custom user data object.
        /// </summary>
        public object UserData { get; set; }

        /// <summary>
        /// Selects the SQL text a model query produces and the parameter DbTypes; connections and
        /// commands are created only for SqlServer, so with any other value GetCommand returns null
        /// and every operation fails.
        /// </summary>
        public DatabaseProvider Provider { get; private set; }

        [SuppressMessage("Microsoft.Naming", "CA1720:PropertyNamesShouldNotMatchGetMethods", MessageId = "server")]
        public string Server { get; private set; }

        [SuppressMessage("Microsoft.Naming", "CA1720:PropertyNamesShouldNotMatchGetMethods", MessageId = "database")]
        public string DatabaseName { get; private set; }

        [SuppressMessage("Microsoft.Naming", "CA1720:PropertyNamesShouldNotMatchGetMethods", MessageId = "owner")]
        public string Owner { get; private set; }

        /// <summary>
        /// Gets login id of the database.
        /// </summary>
        public string LoginId { get; private set; }

        /// <summary>
        /// Most operations set this to null when they start and store any SqlException they catch,
        /// so it describes only the latest call; other exception types are logged but leave it
        /// null.
        /// </summary>
        public SqlException LastError { get; internal set; }
        #endregion

        /// <summary>
        /// The copy shares the Model and UserData references but gets no transaction fields, so it
        /// opens its own connections and its commands are not enlisted in a transaction this
        /// instance has open.
        /// </summary>
        public Database GetDatabaseCopy()
        {
            Database database = new Database();
            database.Model = this.Model;
            database.Owner = this.Owner;
            database.Provider = this.Provider;
            database.Server = this.Server;
            database.LoginId = this.LoginId;
            database.m_password = this.m_password;
            database.PoolingEnabled = this.PoolingEnabled;
            database.DatabaseName = this.DatabaseName;
            database.m_integratedSecurity = this.m_integratedSecurity;
            database.Tag = this.Tag;
            database.UserData = this.UserData;
            database.MajorVersion = this.MajorVersion;
            database.MinorVersion = this.MinorVersion;
            return database;
        }

        [SuppressMessage("Microsoft.Security", "CA2100:ReviewSqlQueriesForSecurityVulnerabilities")]
        public int GetKey(string seqName)
        {
            // The name goes through GetReader, so it is resolved as a model query, table or stored
            // procedure before being tried as literal SQL; the pairs request one key (@Cnt = 1)
            // from sequence @Seqn.
            using (Reader reader = GetReader("GetKey", new object[] {
                "@Seqn", seqName, 
                "@Cnt", 1  }))
            {
                try
                {
                    // If GetReader returned null, this access throws a NullReferenceException, and
                    // a value that is not a boxed int throws on the cast; the catch turns every
                    // such failure into -1.
                    return (int)reader["@NewKey"];
                }
                catch
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// Resolves the name in the model as a query definition, then a table, then a stored
        /// procedure, and otherwise runs it as literal SQL; maxRows is handed to Reader.Execute,
        /// and null means no limit is passed.
        /// </summary>
        public Reader GetReader(int? maxRows, string query, params object[] parameters)
        {
            if (query != null)
            {
                // Check if it is a definition in the database model.
                if (Model != null)
                {
                    // A query definition wins over a table or procedure of the same name, because
                    // its branch returns before the other lookups run.
                    QueryDef queryDef = Model.GetQuery(query);
                    if (queryDef != null)
                    {
                        IDbCommand command = GetCommand();
                        if (command != null)
                        {
                            // Command text is the query string.
                            command.CommandText = queryDef.GetQuery(this.Provider).Trim();

                            // Create command parameters
                            if (parameters != null)
                            {
                                // Parameters come from the definition first and values are matched
                                // to them by name, so values for undeclared names are ignored;
                                // with a null array no parameters are created even if the query
                                // declares some.
                                CreateQueryCommandParameters(command, queryDef.QueryParams);
                                SetQueryCommandParameterValues(command, parameters);
                            }

                            // Let the reader object take ownership of the command object.
                            Reader reader = new Reader(this, command);
                            // Ownership of the command passes to the reader; the reader is
                            // returned only when execution succeeds, otherwise the method ends
                            // with null.
                            if (reader.Execute(maxRows))
                            {
                                return reader;
                            }
                        }
                        // Once a query definition matched, any failure returns null here without
                        // falling through to the table, procedure or literal-SQL paths.
                        return null;
                    }
                    TableDef tableDef = Model.GetTable(query);
                    if (tableDef != null)
                    {
                        IDbCommand command = GetCommand();
                        if (command != null)
                        {
                            // CreateTableCommand builds the SELECT from the pairs and returns
                            // false for a non-SqlServer provider or a null name entry, which leads
                            // to the null below.
                            if (CreateTableCommand(command, tableDef, parameters))
                            {
                                // Let the reader object take ownership of the command object.
                                Reader reader = new Reader(this, command);
                                if (reader.Execute(maxRows))
                                {
                                    return reader;
                                }
                            }
                        }
                        return null;
                    }
                    StoredProcedure storedProc = Model.GetStoredProcedure(query);
                    if (storedProc != null)
                    {
                        IDbCommand command = GetCommand();
                        if (command != null)
                        {
                            // The procedure name is the command text and the command type makes
                            // the provider call it directly rather than parse it as a batch.
                            command.CommandText = storedProc.Name;
                            command.CommandType = CommandType.StoredProcedure;
                            if (parameters != null)
                            {
                                // Parameter objects, with their direction and size, come from the
                                // procedure definition, and the caller's pairs then only set
                                // values by name.
                                CreateProcCommandParameters(command, storedProc);
                                SetQueryCommandParameterValues(command, parameters);
                            }
                            Reader reader = new Reader(this, command);
                            if (reader.Execute(maxRows))
                            {
                                return reader;
                            }
                        }
                        return null;
                    }
                }

                // Go get the query
                IDbCommand sqlCommand = GetCommand();
                if (sqlCommand != null)
                {
                    sqlCommand.CommandText = query;

                    // Add command parameters
                    if (parameters != null)
                    {
                        // Pairs are read as name then value; stopping at Length - 1 drops a
                        // trailing name with no value, e.g. {"@a", 1, "@b"} adds only @a, because
                        // i goes 0 to 2 and 2 < 2 fails.
                        for (int i = 0; i < parameters.Length - 1; i++)
                        {
                            // A null name aborts the call; EndCommand releases the connection
                            // before null is returned.
                            if (parameters[i] == null)
                            {
                                EndCommand(sqlCommand);
                                return null;
                            }
                            string paramName = parameters[i].ToString();
                            i++;
                            AddParameter(sqlCommand, paramName, parameters[i]);
                        }
                    }

                    // Let the reader object to take ownership of the command object.
                    Reader reader = new Reader(this, sqlCommand);
                    if (reader.Execute(maxRows))
                    {
                        return reader;
                    }
                }
            }
            // Reached for a null query, or when no command could be created or the literal SQL
            // failed to execute.
            return null;
        }

        /// <param name="parameters">查询参数值列表，按参数声明顺序给出</param>
        public Reader GetReader(string query, params object[] parameters)
        {
            // Delegates with a null row limit, so no maximum is passed to the reader.
            return GetReader(null, query, parameters);
        }

        /// <summary>
        /// Returns null when there is no model or the table name is not defined in it.
        /// </summary>
        public Writer GetWriter(string tableName)
        {
            if (Model != null)
            {
                TableDef tableDef = Model.GetTable(tableName);
                if (tableDef != null)
                {
                    return new Writer(this, tableDef);
                }
            }
            return null;
        }

        public Writer GetWriter(DataRow row)
        {
            TableDef tableDef = null;
            if (Model != null)
            {
                // The table definition is found through the DataTable's name; with no model or no
                // match the Writer is still created, with a null definition.
                tableDef = Model.GetTable(row.Table.TableName);
            }
            return new Writer(this, tableDef, row);
        }

        public bool ExecuteDataBatch(DataBatch batch)
        {
            if (batch != null)
            {
                // The batch executor gets this instance, so its commands come from the same
                // GetCommand path and join any open transaction.
                DataBatchExec dataBatchExec = new DataBatchExec(this);
                return dataBatchExec.ExecuteBatch(batch);
            }
            return false;
        }

        /// <summary>
        /// Execute a data batch bransaction which contains a collection of update tables.
        /// </summary>
        /// <param name="batchName">Name of the predefined data batch bransaction.</param>
        /// <returns>
        /// <code>True</code> if operation succeeded, <code>False</code> otherwise.
        /// </returns>
        public bool ExecuteDataBatch(string batchName)
        {
            if (Model != null)
            {
                // An unknown batch name yields a null batch, which the overload turns into false.
                DataBatch batch = Model.GetDataBatch(batchName);
                return ExecuteDataBatch(batch);
            }
            return false;
        }

        /// <returns>返回被影响的行数</returns>
        [SuppressMessage("Microsoft.Security", "CA2100:ReviewSqlQueriesForSecurityVulnerabilities")]
        public int ExecuteNonQuery(string query, params object[] parameters)
        {
            if (!string.IsNullOrEmpty(query))
            {
                IDbCommand command = GetCommand();
                if (command != null)
                {
                    try
                    {
                        LastError = null;
                        if (Model != null)
                        {
                            // Only query definitions are checked here, not tables or procedures,
                            // so any other name is sent to the server as literal SQL.
                            QueryDef queryDef = Model.GetQuery(query);
                            if (queryDef != null)
                            {
                                // Command text is the query string.
                                command.CommandText = queryDef.GetQuery(this.Provider);

                                // Create command parameters
                                if (parameters != null)
                                {
                                    CreateQueryCommandParameters(command, queryDef.QueryParams);
                                    SetQueryCommandParameterValues(command, parameters);
                                }
                                Logging.Log(LogContent.SqlTrace, "Execute nonquery command", command);
                                return command.ExecuteNonQuery();
                            }
                        }

                        command.CommandText = query;

                        // Create query command parameters
                        if (parameters != null)
                        {
                            for (int i = 0; i < parameters.Length - 1; i++)
                            {
                                if (parameters[i] == null)
                                {
                                    // A null parameter name returns -1 at once, and the finally
                                    // block still releases the connection.
                                    return -1;
                                }
                                string paramName = parameters[i].ToString();
                                i++;
                                AddParameter(command, paramName, parameters[i]);
                            }
                        }
                        Logging.Log(LogContent.SqlTrace, "Execute nonquery command", command);
                        // Returns the provider's affected-row count for the statement.
                        return command.ExecuteNonQuery();
                    }
                    catch (SqlException ex)
                    {
                        // Failures are logged and end in the -1 below, after EndCommand has run.
                        LastError = ex;
                        Logging.Log(LogContent.Error, "Execute nonquery failed.", ex);
                    }
                    catch (Exception ex)
                    {
                        Logging.Log(LogContent.Error, "Execute nonquery failed.", ex);
                    }
                    finally
                    {
                        // Runs on every path once a command exists, including the returns inside
                        // the try block, so each non-transaction connection is closed.
                        EndCommand(command);
                    }
                }
            }
            return -1;
        }

        [SuppressMessage("Microsoft.Security", "CA2100:ReviewSqlQueriesForSecurityVulnerabilities")]
        public object ExecuteScalar(string query, params object[] parameters)
        {
            // Resolves query definitions and tables, but not stored procedures, before literal
            // SQL; on any failure it returns a boxed int -1 rather than null.
            if (!string.IsNullOrEmpty(query))
            {
                IDbCommand command = GetCommand();
                if (command != null)
                {
                    try
                    {
                        LastError = null;
                        if (Model != null)
                        {
                            QueryDef queryDef = Model.GetQuery(query);
                            if (queryDef != null)
                            {
                                // Command text is the query string.
                                command.CommandText = queryDef.GetQuery(this.Provider);

                                // Create command parameters
                                if (parameters != null)
                                {
                                    CreateQueryCommandParameters(command, queryDef.QueryParams);
                                    SetQueryCommandParameterValues(command, parameters);
                                }
                                Logging.Log(LogContent.SqlTrace, "Execute scalar command", command);
                                return command.ExecuteScalar();
                            }
                            // A table name produces a generated SELECT, and the scalar is the
                            // first column of the first row it returns.
                            TableDef tableDef = Model.GetTable(query);
                            // If the table command cannot be built, control falls through and the
                            // table name itself is run as literal SQL.
                            if (tableDef != null && CreateTableCommand(command, tableDef, parameters))
                            {
                                Logging.Log(LogContent.SqlTrace, "Execute scalar command", command);
                                return command.ExecuteScalar();
                            }
                        }

                        command.CommandText = query;

                        // Create query command parameters
                        if (parameters != null)
                        {
                            for (int i = 0; i < parameters.Length - 1; i++)
                            {
                                if (parameters[i] == null)
                                {
                                    return -1;
                                }
                                string paramName = parameters[i].ToString();
                                i++;
                                AddParameter(command, paramName, parameters[i]);
                            }
                        }
                        Logging.Log(LogContent.SqlTrace, "Execute scalar command", command);
                        return command.ExecuteScalar();
                    }
                    catch (SqlException ex)
                    {
                        LastError = ex;
                        // The command is logged together with the exception, so the failing SQL
                        // text and parameters are recorded.
                        Logging.Log(LogContent.Error, "Execute scalar failed.", new object[] {ex, command});
                    }
                    catch (Exception ex)
                    {
                        Logging.Log(LogContent.Error, "Execute scalar failed.", ex);
                    }
                    finally
                    {
                        EndCommand(command);
                    }
                }
            }
            return -1;
        }

        public bool BeginTransaction()
        {
            bool success = false;
            // Only one transaction can be open per instance; a second call while one is open
            // returns false and leaves the existing transaction alone.
            if (m_transConnection == null && m_transaction == null)
            {
                // The transaction gets a dedicated connection that stays open until
                // EndTransaction, and GetCommand attaches every command to it in the meantime.
                m_transConnection = CreateConnection();
                if (m_transConnection != null)
                {
                    try
                    {
                        LastError = null;
                        m_transaction = m_transConnection.BeginTransaction();
                    }
                    catch (SqlException ex)
                    {
                        LastError = ex;
                        Logging.Log(LogContent.Error, "BeginTransaction failed.", ex);
                    }
                    catch (Exception ex)
                    {
                        Logging.Log(LogContent.Error, "BeginTransaction failed.", ex);
                    }
                    finally
                    {
                        // When starting the transaction failed, the connection is closed and both
                        // fields stay null, so a later call can try again.
                        if (m_transaction == null)
                        {
                            m_transConnection.Close();
                            m_transConnection = null;
                        }
                        else
                        {
                            success = true;
                        }
                    }
                }
            }
            return success;
        }

        public void EndTransaction(bool commit)
        {
            // Does nothing when no transaction is open, which lets Dispose call it
            // unconditionally.
            if (m_transaction != null)
            {
                try
                {
                    LastError = null;
                    if (commit)
                    {
                        m_transaction.Commit();
                    }
                    else
                    {
                        m_transaction.Rollback();
                    }
                }
                catch (SqlException ex)
                {
                    LastError = ex;
                    Logging.Log(LogContent.Error, "EndTransaction failed.", ex);
                }
                catch (Exception ex)
                {
                    Logging.Log(LogContent.Error, "EndTransaction failed.", ex);
                }
                finally
                {
                    // The transaction and its connection are always disposed and cleared, whether
                    // commit or rollback succeeded, so the next BeginTransaction starts fresh.
                    try
                    {
                        m_transaction.Dispose();
                    }
                    catch { }
                    m_transaction = null;
                    m_transConnection.Dispose();
                    m_transConnection = null;
                }
            }
        }

        /// <summary>
        /// Unlike the query methods, this throws: InvalidOperationException without a model and
        /// ArgumentException for an unknown table.
        /// </summary>
        public DataTable CreateDataTable(string tableName)
        {
            if (null == Model)
            {
                throw new InvalidOperationException("No database model assigned to the database object");
            }
            TableDef tableDef = Model.GetTable(tableName);
            if (null == tableDef)
            {
                throw new ArgumentException("The table " + tableName + " is not defined in model", "tableName");
            }
            DataTable dataTable = new DataTable(tableDef.Name);
            // Column and value comparisons on the table ignore case.
            dataTable.CaseSensitive = false;
            ColumnDef[] columns = tableDef.Columns;
            if (columns != null)
            {
                foreach (ColumnDef coldef in columns)
                {
                    DataColumn column = new DataColumn(coldef.Name);
                    column.AllowDBNull = coldef.AllowNull;
                    column.DataType = coldef.Type;

                    // Try to create a default value.
                    object defaultValue = coldef.DefaultValue;
                    // A missing or DBNull default is replaced by the value GetDbBaseValue gives
                    // for the column type and nullability; a default of another type is converted
                    // with the invariant culture.
                    if (defaultValue == null || defaultValue == DBNull.Value)
                    {
                        column.DefaultValue = column.DataType.GetDbBaseValue(column.AllowDBNull);
                    }
                    else if (column.DataType != defaultValue.GetType())
                    {
                        // Convert it to the column type
                        column.DefaultValue = System.Convert.ChangeType(defaultValue, column.DataType, CultureInfo.InvariantCulture);
                    }
                    // A length limit is applied only to string columns, taken from the column
                    // definition's size.
                    if (column.DataType == typeof(string))
                    {
                        column.MaxLength = coldef.Size;
                    }
                    dataTable.Columns.Add(column);
                }
            }
            return dataTable;
        }

        /// <summary>
        /// Returns an opened connection, or null for a non-SqlServer provider or when opening
        /// fails; a SqlException is also kept in LastError.
        /// </summary>
        private IDbConnection CreateConnection()
        {
            try
            {
                LastError = null;

                // For SQL Server
                if (DatabaseProvider.SqlServer == Provider)
                {
                    SqlConnectionStringBuilder cb = new SqlConnectionStringBuilder();
                    cb.InitialCatalog = DatabaseName;
                    cb.DataSource = Server;
                    // The connection attempt waits up to 60 seconds, and the pool for this
                    // connection string can hold at most 200 connections.
                    cb.ConnectTimeout = 60;
                    cb.MaxPoolSize = 200;

                    // Integrated Secure Login Connection or SQL Server Login with password
                    if (m_integratedSecurity)
                    {
                        cb.IntegratedSecurity = true;
                    }
                    else
                    {
                        cb.UserID = LoginId;
                        cb.Password = m_password;
                    }

                    SqlConnection connection = new SqlConnection(cb.ToString());
                    // The connection is opened before it is returned, so callers can run commands
                    // on it at once.
                    connection.Open();
                    return connection;
                }
            }
            catch (SqlException ex)
            {
                LastError = ex;
                Logging.Log(LogContent.Error, "Create connection failed.", ex);
            }
            catch (Exception ex)
            {
                Logging.Log(LogContent.Error, "Create connection failed.", ex);
            }
            return null;
        }

        /// <summary>
        /// Returns a SqlCommand bound to a connection, or null for a non-SqlServer provider or when
        /// an exception is thrown.
        /// </summary>
        internal IDbCommand GetCommand()
        {
            try
            {
                LastError = null;
                // For SQL Server
                if (DatabaseProvider.SqlServer == Provider)
                {
                    SqlCommand command = new SqlCommand();
                    // While a transaction is open, every command shares its connection and
                    // transaction, so EndCommand must not close that connection.
                    if (m_transConnection != null)
                    {
                        command.Connection = (SqlConnection)m_transConnection;
                        command.Transaction = (SqlTransaction)m_transaction;
                    }
                    else
                    {
                        // If CreateConnection failed, the command is still returned with a null
                        // connection, and running it throws inside the caller's try block.
                        command.Connection = (SqlConnection)CreateConnection();
                    }
                    return command;
                }
            }
            catch (SqlException ex)
            {
                LastError = ex;
                Logging.Log(LogContent.Error, "GetCommand failed.", ex);
            }
            catch (Exception ex)
            {
                Logging.Log(LogContent.Error, "GetCommand failed.", ex);
            }
            return null;
        }

        /// <summary>
        /// Releases a command from GetCommand: its own connection is disposed, while the shared
        /// transaction connection stays open.
        /// </summary>
        internal void EndCommand(IDbCommand command)
        {
            if (command != null && command.Connection != null)
            {
                // The comparison is by reference, so only the exact transaction connection object
                // is spared.
                if (command.Connection != m_transConnection)
                {
                    try
                    {
                        command.Connection.Dispose();
                        command.Connection = null;
                    }
                    catch { }
                }
            }
            try
            {
                // Disposal errors are swallowed so cleanup never throws out of a finally block.
                command.Dispose();
            }
            catch { }
        }

        private void CreateQueryCommandParameters(IDbCommand command, IEnumerable<QueryParam> paramArray)
        {
            if (paramArray == null)
            {
                return;
            }
            // Only definition names starting with '@' become parameters; their values are left
            // unset until SetQueryCommandParameterValues assigns them.
            foreach (QueryParam param in paramArray)
            {
                // Only create those parameters whose names are starting with '@'
                if (param.Name.StartsWith("@"))
                {
                    IDbDataParameter parameter = command.CreateParameter();
                    parameter.DbType = param.GetDbType(Provider);
                    parameter.ParameterName = param.Name;
                    command.Parameters.Add(parameter);
                }
            }
        }

        /// <summary>
        /// Every procedure parameter is created with its type, direction and size, including output
        /// parameters.
        /// </summary>
        private void CreateProcCommandParameters(IDbCommand command, StoredProcedure proc)
        {
            if (proc.Params == null)
            {
                return;
            }
            foreach (ProcedureParam param in proc.Params)
            {
                IDbDataParameter parameter = command.CreateParameter();
                parameter.DbType = param.GetDbType(this.Provider);
                parameter.ParameterName = param.Name;
                parameter.Direction = param.Direction;
                parameter.Size = param.Size;
                command.Parameters.Add(parameter);
            }
        }

        /// <summary>
        /// The owner comes from the object itself, then from the database's Owner, then from a
        /// provider default; e.g. an empty table owner with Owner "sales" gives "sales", and with
        /// both empty on SqlServer gives "dbo".
        /// </summary>
        internal string GetOwner(string objOwner)
        {
            if (!string.IsNullOrEmpty(objOwner))
            {
                return objOwner;
            }
            if (!string.IsNullOrEmpty(Owner))
            {
                return Owner;
            }
            if (DatabaseProvider.SqlServer == Provider)
            {
                return "dbo";
            }
            if (DatabaseProvider.Oracle == Provider)
            {
                return "sys";
            }
            if (DatabaseProvider.DB2 == Provider)
            {
                return "???";
            }
            return null;
        }

        private bool CreateTableCommand(IDbCommand command, TableDef tabledef, params object[] parameters)
        {
            StringBuilder colBuilder = new StringBuilder();
            StringBuilder filterBuilder = new StringBuilder();
            StringBuilder sortOrderBuilder = new StringBuilder();

            // For SQL Server
            if (DatabaseProvider.SqlServer == Provider)
            {
                if (parameters != null)
                {
                    for (int i = 0; i < parameters.Length - 1; i++)
                    {
                        if (parameters[i] == null)
                        {
                            return false;
                        }
                        string paramName = parameters[i].ToString();
                        i++;
                        object paramValue = parameters[i];
                        string filter = null;

                        // The reserved names are matched without regard to case and the invariant
                        // culture, so "@COLS" works too.
                        if (0 == string.Compare(paramName, "@cols", true, CultureInfo.InvariantCulture))
                        {
                            AddColNames(colBuilder, paramValue);
                        }
                        else if (0 == string.Compare(paramName, "@sort", true, CultureInfo.InvariantCulture))
                        {
                            AddSortOrder(sortOrderBuilder, paramValue);
                        }
                        else if (0 == string.Compare(paramName, "@filter", true, CultureInfo.InvariantCulture))
                        {
                            // The filter text is used verbatim as one WHERE condition; any @names
                            // it contains must be supplied as other '@' pairs.
                            filter = (string)paramValue;
                        }
                        else if (paramName.StartsWith("@"))
                        {
                            // These parameters add no condition of their own; they serve names
                            // used in the @filter text.
                            AddParameter(command, paramName, paramValue);
                        }
                        else if (paramValue == null)
                        {
                            // A bare column name with a null value becomes an IS NULL test, since
                            // "= NULL" would match no rows.
                            filter = "[" + paramName + "] IS NULL";
                        }
                        else if (paramValue is ICollection)
                        {
                            // A collection value becomes an IN list of literals; an empty
                            // collection yields null, so no condition is added for that column.
                            string inFilter = GetInFilter(paramValue);
                            if (!string.IsNullOrEmpty(inFilter))
                            {
                                filter = "[" + paramName + "] IN (" + inFilter + ")";
                            }
                        }
                        else
                        {
                            // A single value becomes an equality test against a parameter named
                            // after the column, e.g. "Status" with 1 gives [Status] = @Status with
                            // @Status = 1.
                            filter = "[" + paramName + "] = @" + paramName;
                            AddParameter(command, "@" + paramName, paramValue);
                        }

                        if (filter != null)
                        {
                            // Conditions are each wrapped in parentheses and joined with AND; e.g.
                            // {"Status", 1, "Region", new[]{"N","S"}} gives ([Status] = @Status)
                            // AND ([Region] IN ('N','S')).
                            if (filterBuilder.Length > 0)
                            {
                                filterBuilder.Append(" AND (" + filter + ")");
                            }
                            else
                            {
                                filterBuilder.Append("(" + filter + ")");
                            }
                        }
                    }
                }

                string cols = colBuilder.ToString();
                if (string.IsNullOrEmpty(cols))
                {
                    // Without an @cols entry every column is selected.
                    cols = "*";
                }
                if (filterBuilder.Length > 0)
                {
                    // The table is named with three parts, database, owner and table, each in
                    // brackets.
                    command.CommandText = string.Format(
                        "SELECT {0}\n" +
                        "FROM\n" +
                        "[{1}].[{2}].[{3}]\n" +
                        "WHERE {4}", cols, DatabaseName, GetOwner(tabledef.Owner), tabledef.Name, filterBuilder);
                }
                else
                {
                    command.CommandText = string.Format(
                        "SELECT {0}\n" +
                        "FROM [{1}].[{2}].[{3}]",
                        cols, DatabaseName, GetOwner(tabledef.Owner), tabledef.Name);
                }

                // Sort order
                if (sortOrderBuilder.Length > 0)
                {
                    // ORDER BY is appended last, after the optional WHERE clause.
                    command.CommandText += "\nORDER BY " + sortOrderBuilder;
                }
                return true;
            }
            // Other providers get no command text, and the callers treat false as failure.
            return false;
        }

        /// <summary>
        /// Flattens nested collections into a comma-separated column list; strings and enum names
        /// are appended, a DictionaryEntry contributes its key, and nulls, empty strings and other
        /// types are skipped.
        /// </summary>
        internal static void AddColNames(StringBuilder sb, object obj)
        {
            ICollection names = obj as ICollection;
            if (names != null)
            {
                foreach (object name in names)
                {
                    AddColNames(sb, name);
                }
                return;
            }
            string strName = null;
            if (obj is string)
            {
                strName = (string)obj;
            }
            else if (obj is Enum)
            {
                strName = obj.ToString();
            }
            else if (obj is DictionaryEntry)
            {
                AddColNames(sb, ((DictionaryEntry)obj).Key);
                return;
            }
            if (string.IsNullOrEmpty(strName))
            {
                return;
            }
            if (sb.Length > 0)
            {
                sb.Append(",");
            }
            sb.Append(strName);
        }

        /// <summary>
        /// Follows the same rules as AddColNames, so entries such as "Name DESC" pass through
        /// verbatim into the ORDER BY list.
        /// </summary>
        internal static void AddSortOrder(StringBuilder sb, object obj)
        {
            ICollection names = obj as ICollection;
            if (names != null)
            {
                foreach (object name in names)
                {
                    AddSortOrder(sb, name);
                }
                return;
            }
            string strName = null;
            if (obj is string)
            {
                strName = (string)obj;
            }
            else if (obj is Enum)
            {
                strName = obj.ToString();
            }
            else if (obj is DictionaryEntry)
            {
                AddSortOrder(sb, ((DictionaryEntry)obj).Key);
                return;
            }
            if (string.IsNullOrEmpty(strName))
            {
                return;
            }
            if (sb.Length > 0)
            {
                sb.Append(",");
            }
            sb.Append(strName);
        }

        /// <summary>
        /// Builds the IN list recursively: strings are quoted with embedded quotes doubled, other
        /// values use ToString, e.g. {"O'Neil", 5} gives 'O''Neil',5; an empty collection returns
        /// null.
        /// </summary>
        internal static string GetInFilter(object obj)
        {
            string strList = null;
            ICollection list = obj as ICollection;
            if (list != null)
            {
                foreach (object item in list)
                {
                    // The first item is added without a leading comma; later items are prefixed
                    // with one.
                    strList += strList == null ? GetInFilter(item) : "," + GetInFilter(item);
                }
            }
            else
            {
                string strValue = obj as string;
                strList = strValue != null ? "'" + strValue.Replace("'", "''") + "'" : obj.ToString();
            }
            return strList;
        }

        /// <summary>
        /// Matches '@' followed by one or more word characters, i.e. the parameter names inside
        /// filter text.
        /// </summary>
        static readonly Regex m_sqlParamExpression = new Regex(@"@[\w]+", RegexOptions.CultureInvariant | RegexOptions.Compiled);

        internal static string[] GetParamNames(string filter)
        {
            if (filter != null)
            {
                MatchCollection matches0 = m_sqlParamExpression.Matches(filter);
                int count = matches0.Count;
                string[] result = new string[count];
                for (int i = 0; i < count; i++)
                {
                    result[i] = matches0[i].Value;
                }
                return result;
            }
            return null;
        }

        /// <summary>
        /// Walks the array: a string or enum entry is a name that consumes the next element as its
        /// value, while an IDictionary entry supplies name/value pairs by key and consumes only
        /// itself.
        /// </summary>
        private static void SetQueryCommandParameterValues(IDbCommand command, params object[] parameters)
        {
            if (parameters != null)
            {
                int length = parameters.Length;
                for (int i = 0; i < length; i++)
                {
                    string paramName = parameters[i] as string;
                    // An entry that is neither string, enum nor dictionary leaves the name null
                    // but still consumes the following element as its value.
                    if (paramName == null)
                    {
                        Enum enumParam = parameters[i] as Enum;
                        if (enumParam != null)
                        {
                            paramName = enumParam.ToString();
                        }
                        else
                        {
                            IDictionary paramDict = parameters[i] as IDictionary;
                            if (paramDict != null)
                            {
                                foreach (DictionaryEntry item in paramDict)
                                {
                                    int index = command.Parameters.IndexOf(item.Key as string);
                                    if (index >= 0)
                                    {
                                        ((IDataParameter)command.Parameters[index]).Value = item.Value ?? DBNull.Value;
                                    }
                                }
                                continue;
                            }
                        }
                    }
                    // A trailing name with no value gets DBNull, e.g. {"@a", 1, "@b"} sets @a to 1
                    // and @b to DBNull.
                    object paramValue = (i < length - 1) ? parameters[++i] : null;
                    // Names not present in the command's parameter collection are ignored, and so
                    // are their values.
                    int index2 = command.Parameters.IndexOf(paramName);
                    if (index2 >= 0)
                    {
                        ((IDataParameter)command.Parameters[index2]).Value = paramValue ?? DBNull.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Reuses an existing parameter with the same name, so a repeated name overwrites the
        /// earlier value instead of adding a duplicate; the DbType is inferred from the value's
        /// runtime type.
        /// </summary>
        internal static void AddParameter(IDbCommand command, string name, object value)
        {
            if (name != null)
            {
                IDbDataParameter parameter;
                // Reuse the parameter object
                int index = command.Parameters.IndexOf(name);
                if (index > -1)
                {
                    parameter = (IDbDataParameter)command.Parameters[index];
                }
                else
                {
                    parameter = command.CreateParameter();
                    command.Parameters.Add(parameter);
                }
                if (parameter != null)
                {
                    // A null value gets DbType.Object and is stored as null, not DBNull.
                    parameter.DbType = value == null ? DbType.Object : TypeToDbType(value.GetType());
                    parameter.Value = value;
                    parameter.ParameterName = name;
                }
            }
        }

        /// <summary>
        /// Same reuse rule as the other overload, but the DbType comes from the given DatabaseType
        /// instead of the value's type.
        /// </summary>
        internal static void AddParameter(IDbCommand command, string name, object value, DatabaseType type)
        {
            if (name != null)
            {
                IDbDataParameter parameter;
                // Reuse the parameter object
                int index = command.Parameters.IndexOf(name);
                if (index > -1)
                {
                    parameter = (IDbDataParameter)command.Parameters[index];
                }
                else
                {
                    parameter = command.CreateParameter();
                    command.Parameters.Add(parameter);
                }
                if (parameter != null)
                {
                    parameter.Value = value;
                    parameter.DbType = type.GetDbType();
                    parameter.ParameterName = name;
                }
            }
        }

        /// <summary>
        /// Maps exact CLR types only; unlisted types such as char, uint, DateTimeOffset or any enum
        /// type fall back to DbType.String.
        /// </summary>
        internal static DbType TypeToDbType(Type type)
        {
            if (typeof(string) == type)
            { return DbType.String; }
            if (typeof(DateTime) == type)
            { return DbType.DateTime; }
            if (typeof(double) == type)
            { return DbType.Double; }
            if (typeof(Guid) == type)
            { return DbType.Guid; }
            if (typeof(decimal) == type)
            { return DbType.Decimal; }
            if (typeof(float) == type)
            { return DbType.Single; }
            if (typeof(byte) == type)
            { return DbType.Byte; }
            if (typeof(short) == type)
            { return DbType.Int16; }
            if (typeof(int) == type)
            { return DbType.Int32; }
            if (typeof(long) == type)
            { return DbType.Int64; }
            if (typeof(bool) == type)
            { return DbType.Boolean; }
            if (typeof(byte[]) == type)
            { return DbType.Binary; }
            return DbType.String;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The flag makes repeat calls no-ops; both the explicit and the finalizer path roll back
        /// any open transaction and release its connection.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                m_disposed = true;
                EndTransaction(false);
            }
        }

        /// <summary>
        /// The finalizer calls the same cleanup, so a transaction left open is rolled back even
        /// without an explicit Dispose.
        /// </summary>
        ~Database()
        {
            Dispose(false);
        }
        #endregion //IDisposable Members

        #region Private Members
        bool m_disposed;

        /// <summary>
        /// Set together with m_transConnection by BeginTransaction and cleared together by
        /// EndTransaction; a non-null value means a transaction is open.
        /// </summary>
        IDbTransaction m_transaction;

        /// <summary>
        /// The connection shared by all commands while a transaction is open; EndCommand compares
        /// against it to avoid closing it.
        /// </summary>
        IDbConnection m_transConnection;

        private string m_password;

        /// <summary>
        /// True only for instances built by the constructor without a password, or copied from one.
        /// </summary>
        private bool m_integratedSecurity;
        #endregion //Private Members
    }
}
