/*
 * Turns one DataRow into parameterized INSERT, UPDATE or DELETE statements for the table a
 * TableDef describes and runs them on a command from the Database. Each public operation clears
 * LastError, builds the SQL, executes it and hands the command back through EndCommand in a
 * finally block; Insert and Update first fill automatic values. On success the row's change state
 * is updated to match. Save tries an update first and falls back to an insert. A row must be set
 * through the first constructor or Row before any of these run.
 */
using System;
using System.Data;
using System.Text;
using Evvilix.Sys.Lib.Data.DbModel;
using Evvilix.Sys.Lib.Data.Sql;
using System.Data.SqlClient;

namespace Evvilix.Sys.Lib.Data
{
    /// <summary>
    /// 编写语句
    /// </summary>
    public class Writer
    {
        private readonly TableDef m_tableDef;
        private readonly Database m_db;
        /// <summary>
        /// Taken from the row and kept in step with it by the Row setter; all column lookups use
        /// this table.
        /// </summary>
        private DataTable m_dataTable;
        private DataRow m_dataRow;
        /// <summary>
        /// Cache of key columns, filled on first use by GetPrimaryKeys.
        /// </summary>
        private DataColumn[] m_primaryKeys;

        internal Writer(Database db, TableDef tableDef, DataRow row)
        {
            this.m_db = db;
            this.m_dataRow = row;
            this.m_dataTable = row.Table;
            this.m_tableDef = tableDef;
        }

        internal Writer(Database db, TableDef tableDef)
        {
            this.m_db = db;
            this.m_tableDef = tableDef;
        }
        public DataRow Row
        {
            get { return this.m_dataRow; }
            // A null value is ignored, so the current row and table stay in place.
            set
            {
                if (value != null)
                {
                    this.m_dataRow = value;
                    this.m_dataTable = this.m_dataRow.Table;
                }
            }
        }

        /// <summary>
        /// 保留数据改动
        /// </summary>
        /// <returns></returns>
        public bool Insert()
        {
            // Returns true only when the insert affects at least one row, after which
            // AcceptChanges marks the row Unchanged. A SqlException is kept in LastError and any
            // other exception is only logged; both give false.
            IDbCommand command = this.m_db.GetCommand();
            if (command != null)
            {
                try
                {
                    this.m_db.LastError = null;
                    // Sequence keys and timestamps must be in the row before BuildInsert reads it,
                    // because BuildInsert skips DBNull columns and an unassigned key would be left
                    // out.
                    this.AutoValuesInsert();
                    this.BuildInsert(command);
                    
                    Evvilix.Sys.Lib.Log.Logging.Log(Evvilix.Sys.Lib.Log.LogContent.SqlTrace, "Insert Command", command);
                    int result = command.ExecuteNonQuery();
                    if (result > 0)
                    {
                        this.m_dataRow.AcceptChanges();
                        return true;
                    }
                }
                catch (SqlException ex)
                {
                    this.m_db.LastError = ex;
                    Evvilix.Sys.Lib.Log.Logging.Log(Evvilix.Sys.Lib.Log.LogContent.SqlTrace, "Insert failed.", ex);
                }
                catch (Exception ex)
                {
                    Evvilix.Sys.Lib.Log.Logging.Log(Evvilix.Sys.Lib.Log.LogContent.Error, "Insert failed.", ex);
                }
                finally
                {
                    this.m_db.EndCommand(command);
                }
            }    
            return false;
        }

        public bool Update()
        {
            return _Update(true);
        }
        /// <summary>
        /// Runs an update only when BuildUpdate returns 0; -1 (no changed columns) and 1 (no usable
        /// key) fall through to false without touching the database. log picks the level: Save
        /// passes false, so a failed attempt before its insert fallback is logged at Info level or
        /// not at all.
        /// </summary>
        private bool _Update(bool log)
        {
            IDbCommand command = this.m_db.GetCommand();
            if (command != null)
            {
                try
                {
                    this.m_db.LastError = null;
                    // LastUpdate is stamped before BuildUpdate collects the changed columns.
                    this.AutoValuesUpdate();
                    int result = this.BuildUpdate(command);
                    if (result == 0)
                    {
                        Evvilix.Sys.Lib.Log.Logging.Log(Evvilix.Sys.Lib.Log.LogContent.SqlTrace, "Update command", command);
                        result = command.ExecuteNonQuery();
                        if (result > 0)
                        {
                            this.m_dataRow.AcceptChanges();
                            return true;
                        }
                    }
                }
                catch (SqlException ex)
                {
                    Evvilix.Sys.Lib.Log.Logging.Log(log ? Evvilix.Sys.Lib.Log.LogContent.SqlTrace : Evvilix.Sys.Lib.Log.LogContent.Info, "Update failed", ex);
                    this.m_db.LastError = ex;
                }
                catch (Exception ex)
                {
                    if (log)
                    {
                        Evvilix.Sys.Lib.Log.Logging.Log(Evvilix.Sys.Lib.Log.LogContent.Error, "Update failed", ex);
                    }
                }
                finally
                {
                    this.m_db.EndCommand(command);
                }
            }
            return false;
        }

        /// <summary>
        /// Falls back to Insert whenever the update is not built or affects no rows. Example: a new
        /// row whose key still equals the column default makes BuildUpdate return 1, so Insert runs
        /// and AutoValuesInsert assigns a sequence key.
        /// </summary>
        public bool Save()
        {
            return this._Update(false) || this.Insert();
        }
       
        public bool Delete()
        {
            IDbCommand command = this.m_db.GetCommand();
            if (command != null)
            {
                try
                {
                    this.m_db.LastError = null;
                    // Reading current values of a row in the Deleted state throws, so the deletion
                    // is undone first to let BuildDelete read the key.
                    if(this.m_dataRow.RowState == DataRowState.Deleted)
                    {
                        this.m_dataRow.RejectChanges();
                    }
                    if (this.BuildDelete(command))
                    {
                        Evvilix.Sys.Lib.Log.Logging.Log(Evvilix.Sys.Lib.Log.LogContent.SqlTrace, "Delete command", command);
                        int result = command.ExecuteNonQuery();
                        if (result > 0)
                        {
                             // Mirrors the database delete on the row; a row in the Added state is
                             // removed from its table instead.
                             this.m_dataRow.Delete();
                            return true;
                        }
                    }
                }
                catch (SqlException ex)
                {
                    this.m_db.LastError = ex;
                    Evvilix.Sys.Lib.Log.Logging.Log(Evvilix.Sys.Lib.Log.LogContent.Error, "Delete failed", ex);
                }
                catch (Exception ex)
                {
                    Evvilix.Sys.Lib.Log.Logging.Log(Evvilix.Sys.Lib.Log.LogContent.Error, "Delete failed", ex);
                }
                finally
                {
                    this.m_db.EndCommand(command);
                }
            }
            return false;
        }

        #region private method
        /// <summary>
        /// Fills int or long sequence columns with a key from the Database. It also stamps
        /// LastUpdate and Created with local time, for whichever of those DateTime columns the
        /// table has.
        /// </summary>
        public void AutoValuesInsert()
        {
            if (this.m_tableDef != null && this.m_tableDef.ColumnCount > 0)
            {
                DataColumn column;
                foreach (ColumnDef col in this.m_tableDef.Columns)
                {
                    if (col.Sequence != null)
                    {
                        column = this.m_dataTable.Columns[col.Name];
                        if (column != null)
                        {
                            // Both int and long columns are compared as long here; an empty value always takes a key.
                            if (column.DataType == typeof(int) || column.DataType == typeof(long))
                            {
                                object current = this.m_dataRow[column.Ordinal];
                                // A value at or below a non-null column default counts as
                                // unassigned: with default 0, a current 0 gets a new key, while a
                                // current 15 is kept.
                                if (current == DBNull.Value || (column.DefaultValue != DBNull.Value && System.Convert.ToInt64(column.DefaultValue) >= System.Convert.ToInt64(current)))
                                {
                                    this.m_dataRow[column.Ordinal] = this.m_db.GetKey(col.Sequence);
                                }
                            }
                        }
                    }
                }
            }
            DataColumn colTime = this.m_dataTable.Columns["LastUpdate"];
            //自动更新时间
            if (colTime != null && colTime.DataType == typeof(DateTime))
            {
                this.m_dataRow[colTime.Ordinal] = DateTime.Now;
            }
            colTime = this.m_dataTable.Columns["Created"];
            if (colTime != null && colTime.DataType == typeof(DateTime))
            {
                this.m_dataRow[colTime.Ordinal] = DateTime.Now;
            }
        }

        /// <summary>
        /// Only LastUpdate is stamped on update, so Created keeps its inserted value.
        /// </summary>
        public void AutoValuesUpdate()
        {
            DataColumn colTime = this.m_dataTable.Columns["LastUpdate"];
            //自动更新时间
            if (colTime != null && colTime.DataType == typeof(DateTime))
            {
                this.m_dataRow[colTime.Ordinal] = DateTime.Now;
            }
        }

        /// <summary>
        /// Returns the row to its original values by discarding pending changes.
        /// </summary>
        public void Restore()
        {
            if (this.m_dataRow != null)
            {
                this.m_dataRow.RejectChanges();
            }
        }

        /// <summary>
        /// Maps the TableDef primary key column names to columns of the current table. An empty
        /// result is rebuilt on each call; a non-empty one is reused.
        /// </summary>
        private DataColumn[] GetPrimaryKeys()
        {
            if (this.m_primaryKeys == null || this.m_primaryKeys.Length == 0)
            {
                this.m_primaryKeys = new DataColumn[0];
                Key primaryKey = this.m_tableDef.PrimaryKey;
                if (primaryKey != null)
                {
                    string[] cols = primaryKey.ColArray;
                    if (cols != null)
                    {
                        this.m_primaryKeys = new DataColumn[cols.Length];
                        for (int i = 0; i < cols.Length; i++)
                        {
                            // A key name absent from the table leaves a null entry here.
                            this.m_primaryKeys[i] = this.m_dataTable.Columns[cols[i]];
                        }
                    }
                }
            }
            return this.m_primaryKeys;
        }

        /// <summary>
        ///创建SQL语句
        /// </summary>
        private bool BuildInsert(IDbCommand command)
        {
            // Only columns that have a value and a definition in TableDef are included, each as a
            // @name placeholder with a matching parameter. Example: Id=5, Name="a", Note=DBNull
            // gives INSERT INTO [T], then (Id,Name), then VALUES (@Id,@Name) on separate lines.
            int colsNum = 0;

            StringBuilder sql = new StringBuilder();
            StringBuilder sqlValues = new StringBuilder();
            sql.AppendFormat("INSERT INTO [{0}]\r\n (", this.m_tableDef.Name);
            sqlValues.Append("VALUES (");
            DataColumnCollection cols = this.m_dataTable.Columns;
            for (int i = 0; i < cols.Count; i++)
            {
                DataColumn column = cols[i];
                object value = this.m_dataRow[i];
                string name = column.ColumnName;
                if (value != null && value != DBNull.Value && this.m_tableDef.GetColumnDef(name) != null)
                {
                    //去掉非定义的字段,之前新加了字段保存的时候会出错
                    //多做一步判断
                    sql.Append(name);
                    sql.Append(',');
                    sqlValues.Append('@');
                    sqlValues.Append(name);
                    sqlValues.Append(',');
                    AddParameter(command, column, value);
                    colsNum++;
                }
            }
            // The trailing commas are removed only when something was added; with no columns,
            // CommandText is left as it was and false is returned.
            if (colsNum > 0)
            {
                sql.Remove(sql.Length - 1, 1);
                sqlValues.Remove(sqlValues.Length - 1, 1);
                sql.Append(")\r\n");
                sqlValues.Append(')');
                sql.Append(sqlValues);
                command.CommandText = sql.ToString();

                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns 0 when the command is ready and -1 when the row reports no changed columns. It
        /// returns 1 when no primary key is defined or any key value still equals its column
        /// default, which marks the row as never saved.
        /// </summary>
        private int BuildUpdate(IDbCommand command)
        {
            DataColumn[] changedColumns = this.m_dataRow == null ? null : this.m_dataRow.GetChangedColumns();
            if (changedColumns == null)
            {
                //未改动过的不需要了
                return -1;
            }
            DataColumn[] primaryKeys = this.GetPrimaryKeys();
            if (primaryKeys == null || primaryKeys.Length == 0)
            {
                return 1;
            }
            StringBuilder sql = new StringBuilder();
            StringBuilder sqlWhere = new StringBuilder();
            sql.AppendFormat("UPDATE [{0}] SET", this.m_tableDef.Name);
            sqlWhere.Append("WHERE");
            foreach (DataColumn column in primaryKeys)
            {
                object value = this.m_dataRow[column.Ordinal];
                object orginalValue = column.DefaultValue;
                string name = column.ColumnName;
                if (!orginalValue.Equals(value))
                {
                    // Key parameters carry a PK_ prefix so they cannot collide with a SET
                    // parameter for the same column.
                    sqlWhere.AppendFormat(" {0}=@PK_{0} AND", name);
                    AddParameter(command, "PK_" + name, value, column.DataType);
                }
                else
                {
                    return 1;
                }
            }
            foreach (DataColumn column in changedColumns)
            {
                string name = column.ColumnName;
                if (this.m_tableDef.GetColumnDef(name) != null)
                {
                    //去掉非定义的字段
                    sql.AppendFormat("\r\n{0}=@{0},", name);
                    AddParameter(command, column, this.m_dataRow[column.Ordinal]);
                }
            }
            // Drops the comma after the last SET item, and the final ToString cuts the trailing "
            // AND". If Name changed on key Id, this gives UPDATE [T] SET, Name=@Name and WHERE
            // Id=@PK_Id on separate lines.
            sql.Remove(sql.Length - 1, 1);
            sql.Append("\r\n");
            sql.Append(sqlWhere);
            command.CommandText = sql.ToString(0, sql.Length - 4);

            return 0;
        }

        /// <summary>
        /// 把当前行数据标记为删除
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        private bool BuildDelete(IDbCommand command)
        {
            // Builds a WHERE clause on the key columns only. A missing key, a key equal to its
            // default, or any provider other than MsSQL leaves the command unbuilt and returns
            // false.
            DataColumn[] primaryKeys = this.GetPrimaryKeys();
            if (primaryKeys == null || primaryKeys.Length == 0)
            {
                return false;
            }
            StringBuilder sql = new StringBuilder();
            if (this.m_db.Provider == DatabaseProvider.MsSQL)
            {
                sql.Append("DELETE FROM [");
                sql.Append(this.m_tableDef.Name);
                sql.Append("]\r\nWHERE");
                foreach (DataColumn column in primaryKeys)
                {
                    string name = column.ColumnName;
                    object value = this.m_dataRow[column.Ordinal];
                    object original = column.DefaultValue;
                    if (!original.Equals(value))
                    {
                        sql.AppendFormat(" {0}=@{0} AND", name);
                        AddParameter(command, column, value);
                    }
                    else
                    {
                        return false;
                    }
                }
                command.CommandText = sql.ToString(0, sql.Length - 4);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Names the parameter "@" plus the column name so it matches the placeholders built above,
        /// with DbType taken from Database.TypeToDbType for the column's .NET type.
        /// </summary>
        private static void AddParameter(IDbCommand command, DataColumn column, object value)
        {
            IDbDataParameter dbPara = command.CreateParameter();
            dbPara.DbType = Database.TypeToDbType(column.DataType);
            dbPara.ParameterName = "@" + column.ColumnName;
            dbPara.Value = value;

            command.Parameters.Add(dbPara);
        }
        /// <summary>
        /// Works like the overload above but takes an explicit name and type; it is used for the
        /// PK_ key parameters.
        /// </summary>
        private static void AddParameter(IDbCommand command, string name, object value, Type type)
        {
            IDbDataParameter dbPara = command.CreateParameter();
            dbPara.DbType = Database.TypeToDbType(type);
            dbPara.ParameterName = "@" + name;
            dbPara.Value = value;

            command.Parameters.Add(dbPara);
        }
        #endregion
    }
}
