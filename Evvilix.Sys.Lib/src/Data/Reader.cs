/*
 * Wraps the reader that a Database command produces and ties its lifetime to that command. Execute
 * runs the command once and can rewrite a SELECT to cap its rows; for a stored procedure it closes
 * the reader at once and keeps the parameter values for the string indexer. Read, NextResult,
 * HasRows, IsClosed and GetDataTable close everything themselves when data runs out. Close
 * disposes the reader and hands the command back through EndCommand. Once closed, the typed
 * getters return default values instead of throwing.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Evvilix.Sys.Lib.Data.DbModel;
using Evvilix.Sys.Lib.Data.Sql;
using System.Data.SqlClient;

namespace Evvilix.Sys.Lib.Data
{
    /// <summary>
    /// 数据读取器
    /// </summary>
    public class Reader : IDataReader, IDataRecord
    {
        //模式：读取器, 存储过程, 命令文本
        private IDataReader m_reader;
        /// <summary>
        /// Set to null once Close has passed it to EndCommand, which also makes a later Execute
        /// return false.
        /// </summary>
        private IDbCommand m_command;
        private readonly Database m_db;
        /// <summary>
        /// Output and return values of a stored procedure, keyed by parameter name ignoring case;
        /// null for any other command type.
        /// </summary>
        private Dictionary<string, object> m_procedureParameters;
        internal Reader(Database db, IDbCommand command)
        {
            this.m_db = db;
            this.m_command = command;
        }

        /// <summary>
        /// Only answers for the MsSQL provider; any other provider, or no open reader, gives false.
        /// A reader without rows is closed on the spot, so asking HasRows releases the command in
        /// that case.
        /// </summary>
        public bool HasRows
        {
            get
            {
                if (m_reader != null)
                {
                    if(DatabaseProvider.MsSQL == m_db.Provider)
                    {
                        if (((SqlDataReader)m_reader).HasRows)
                        {
                            return true;
                        }
                        this.Close();
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Advances past the given number of rows and closes the reader if it runs out first.
        /// Skip(3) on a two-row result reads twice, hits the end and returns false; Skip(0) returns
        /// true without reading, and null returns false.
        /// </summary>
        public bool Skip(int? rows)
        {
            if (rows == null) return false;
            for (int i = 0; i < rows; i++)
            {
                if (!this.Read())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs the held command and reports success. On any exception the reader and command are
        /// released and false is returned; only a SqlException is recorded in LastError for the
        /// caller.
        /// </summary>
        internal bool Execute(int? maxRows)
        {
            if (m_command == null)
            {
                return false;
            }
            try
            {
                // Cleared first so that a LastError left by an earlier call is not mistaken for
                // this call's.
                m_db.LastError = null;
                Log.Logging.Log(Log.LogContent.SqlTrace, "Execute reader command", m_command);
                // Row limits are applied by rewriting the text into SELECT TOP n, only when it
                // starts with SELECT and has no TOP yet. Example: maxRows 10 turns "SELECT * FROM
                // T" into "SELECT TOP 10 * FROM T"; a leading DISTINCT is kept before the TOP.
                if (maxRows != null && maxRows > 0 && Regex.IsMatch(m_command.CommandText, @"^SELECT\s(?!\s*(DISTINCT\s+)?TOP\s)", RegexOptions.IgnoreCase))
                {
                    m_command.CommandText = Regex.Replace(m_command.CommandText, @"^SELECT(\s+DISTINCT)?\s", "SELECT$1 TOP " + maxRows + " ", RegexOptions.IgnoreCase);
                }

                m_reader = m_command.ExecuteReader();

                // Parameter values are copied after the reader is closed so output values stay readable
                // through the indexer once the reader is closed.
                bool storeProcedure = m_command.CommandType == CommandType.StoredProcedure && m_command.Parameters != null;
                // Only a stored procedure with a parameter collection takes this path; a plain
                // SELECT keeps its reader open for Read.
                if (storeProcedure)
                {
                    m_reader.Close();
                    // Sized to the parameter count and case-insensitive, so a lookup that differs
                    // only in letter case still finds the value.
                    this.m_procedureParameters = new Dictionary<string, object>(m_command.Parameters.Count, System.StringComparer.OrdinalIgnoreCase);
                    foreach (IDataParameter para in m_command.Parameters)
                    {
                        if (para != null && para.ParameterName != null)
                        {
                            this.m_procedureParameters[para.ParameterName] = para.Value;
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                this.Close();
                m_db.LastError = ex;
                Log.Logging.Log(Log.LogContent.Error, "Execute reader failed.", ex);
                return false;
            }
            catch(Exception ex)
            {
                this.Close();
                Log.Logging.Log(Log.LogContent.Error, "Execute reader failed.", ex);
                return false;
            }
            // The stored-procedure reader is already closed; this also ends the command, leaving
            // only the copied values.
            if (m_procedureParameters != null)//存储过程
            {
                this.Close();
            }
            return true;
        }

        public DataTable GetDataTable(string name)
        {
            return this.GetDataTable(name, null, null);
        }

        /// <summary>
        /// Copies rows into a new DataTable named after name, or "DataTable" when name is null, and
        /// passes 0 for a missing start row or row cap. The finally block closes the reader and
        /// ends the command whether or not the fill succeeds, so the Reader is spent afterwards.
        /// With no open reader the result is null.
        /// </summary>
        public DataTable GetDataTable(string name, int? startRow, int? maxRecords)
        {
            DataTable dt = null;
            if (m_reader != null)
            {
                try
                {
                    int startRec = startRow != null ? (int)startRow : 0;
                    int maxRec = maxRecords != null ? (int)maxRecords : 0;
                    if (name != null)
                    {
                        dt = new DataTable(name);

                    }
                    else
                    {
                        dt = new DataTable("DataTable");
                    }
                    dt.Fill(m_reader, startRec, maxRec);
                }
                finally
                {

                    this.Close();
                }
            }
            return dt;
        }

        #region IDataReader 成员

        public int RecordsAffected
        {
            get
            {
                if (m_reader == null)
                {
                    return 0;
                }
                return m_reader.RecordsAffected;
            }
        }

        /// <summary>
        /// Reports true when no reader is held. It also reports true when the inner reader was
        /// closed elsewhere, in which case Close runs to release the command.
        /// </summary>
        public bool IsClosed
        {
            get
            {
                if (m_reader != null)
                {
                    if(m_reader.IsClosed)
                    {
                        this.Close();
                    }
                    else
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public int Depth
        {
            get
            {
                if (m_reader == null)
                {
                    return 0;
                }
                return m_reader.Depth;
            }
        }

        /// <summary>
        /// Moves to the next result set. When none remains, or the call throws, result is still
        /// false in the finally block, so the reader is closed and the command ended.
        /// </summary>
        public bool NextResult()
        {
            bool result = false;
            if (m_reader != null)
            {
                try
                {
                    result = m_reader.NextResult();
                }
                finally
                {
                    if (!result)
                    {
                        this.Close();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Can be called repeatedly: each field is checked and then nulled even when Dispose or
        /// EndCommand throws, so the command is handed back at most once. Exceptions from either
        /// step are swallowed.
        /// </summary>
        public void Close()
        {
            if (m_reader != null)
            {
                try
                {
                    m_reader.Dispose();
                    m_reader = null;
                }
                catch
                {
                    m_reader = null;
                }
            }
            if (m_db != null && m_command != null)
            {
                try
                {
                    m_db.EndCommand(m_command);
                    m_command = null;
                }
                catch
                {
                    m_command = null;
                }
            }
        }

        /// <summary>
        /// Returns false and closes the reader at the end of the data or when the inner Read
        /// throws; the exception still propagates, because finally only releases resources.
        /// </summary>
        public bool Read()
        {
            bool ok = false;
            if (m_reader != null)
            {
                try
                {
                    ok = m_reader.Read();
                }
                finally
                {
                    if (!ok)
                    {
                        this.Close();
                    }
                }
            }
            return ok;
        }

        public DataTable GetSchemaTable()
        {
            if (m_reader == null)
            {
                return null;
            }
            return m_reader.GetSchemaTable();
        }

        #endregion

        #region IDisposable 成员

        /// <summary>
        /// Guards Dispose(bool) so that Close runs through it only once.
        /// </summary>
        private bool m_disposed;

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            this.Dispose(true);
        }

        protected void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                //释放非托管资源
                this.Close();

                m_disposed = true;
            }
        }

        #endregion

        /// <summary>
        /// The runtime calls this only if Dispose was not called, since Dispose suppresses
        /// finalization.
        /// </summary>
        ~Reader()
        {
            this.Dispose(false);
        }

        #region IDataRecord 成员
        /// <summary>
        /// Looks up a column by name on the open reader, or, once the reader is gone, among the
        /// stored-procedure values. An unknown name gives null, and any other failure is logged as
        /// a warning and also gives null.
        /// </summary>
        public object this[string name]
        {
            get
            {
                object val = null;
                try
                {
                    if (m_reader != null)
                    {
                        val = m_reader[name];
                    }
                    else if (m_procedureParameters != null)
                    {
                        // TryGetValue leaves val null for a name that was not a parameter.
                        this.m_procedureParameters.TryGetValue(name, out val);
                    }
                }
                catch (IndexOutOfRangeException)
                {
                    val = null;
                }
                catch (SqlException ex)
                {
                    Log.Logging.Log(Log.LogContent.Warning, "Reader.getItem failed", ex);
                }
                catch (Exception ex)
                {
                    Log.Logging.Log(Log.LogContent.Warning, "Reader.getItem failed", ex);
                }
                return val;
            }
        }

        /// <summary>
        /// Reachable only through an IDataRecord reference. Unlike the name indexer, it never
        /// consults the stored-procedure values and it logs failures at Info level.
        /// </summary>
        object IDataRecord.this[int i]
        {
            get
            {
                object val = null;
                try
                {
                    if (m_reader != null)
                    {
                        val = m_reader[i];
                    }
                }
                catch (IndexOutOfRangeException)
                {
                    val = null;
                }
                catch (SqlException ex)
                {
                    Log.Logging.Log(Log.LogContent.Info, "Reader.getItem failed", ex);
                }
                catch (Exception ex)
                {
                    Log.Logging.Log(Log.LogContent.Info, "Reader.getItem failed", ex);
                }
                return val;
            }
        }

        public object this[Enum enumCol]
        {
            // Uses the enum member's name as the column name, so Cols.Title reads column "Title".
            get { return this[enumCol.ToString()]; }
        }

        /// <summary>
        /// Zero both when no reader is held and when the result has no columns.
        /// </summary>
        public int FieldCount
        {
            get
            {
                if (m_reader == null)
                {
                    return 0;
                }
                return m_reader.FieldCount;
            }
        }

        /// <summary>
        /// This getter and the ones below forward to the inner reader. Once the reader has been
        /// closed they return a type default (0, null, false, an empty Guid, DateTime.MinValue),
        /// and they never check the stored-procedure values.
        /// </summary>
        public int GetInt32(int i)
        {
            if (m_reader == null)
            {
                return 0;
            }
            return m_reader.GetInt32(i);
        }

        public object GetValue(int i)
        {
            if (m_reader == null)
            {
                return null;
            }
            return m_reader.GetValue(i);
        }

        /// <summary>
        /// With no reader, every column counts as DB null.
        /// </summary>
        public bool IsDBNull(int i)
        {
            if (m_reader == null)
            {
                return true;
            }
            return m_reader.IsDBNull(i);
        }

        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            if (m_reader == null)
            {
                return 0;
            }
            return m_reader.GetBytes(i, fieldOffset, buffer, bufferoffset, length);
        }

        public byte GetByte(int i)
        {
            if (m_reader == null)
            {
                return 0;
            }
            return m_reader.GetByte(i);
        }

        public Type GetFieldType(int i)
        {
            if (m_reader == null)
            {
                return null;
            }
            return m_reader.GetFieldType(i);
        }

        public decimal GetDecimal(int i)
        {
            if (m_reader == null)
            {
                return 0M;
            }
            return m_reader.GetDecimal(i);
        }

        public int GetValues(object[] values)
        {
            if (m_reader == null)
            {
                return 0;
            }
            return m_reader.GetValues(values);
        }

        public string GetName(int i)
        {
            if (m_reader == null)
            {
                return null;
            }
            return m_reader.GetName(i);
        }

        public long GetInt64(int i)
        {
            if (m_reader == null)
            {
                return 0;
            }
            return m_reader.GetInt64(i);
        }

        public double GetDouble(int i)
        {
            if (m_reader == null)
            {
                return 0;
            }
            return m_reader.GetDouble(i);
        }

        public bool GetBoolean(int i)
        {
            if (m_reader == null)
            {
                return false;
            }
            return m_reader.GetBoolean(i);
        }

        public Guid GetGuid(int i)
        {
            if (m_reader == null)
            {
                return new Guid();
            }
            return m_reader.GetGuid(i);
        }

        public DateTime GetDateTime(int i)
        {
            if (m_reader == null)
            {
                return new DateTime();
            }
            return m_reader.GetDateTime(i);
        }

        public int GetOrdinal(string name)
        {
            if (m_reader == null)
            {
                return 0;
            }
            return m_reader.GetOrdinal(name);
        }

        public string GetDataTypeName(int i)
        {
            if (m_reader == null)
            {
                return null;
            }
            return m_reader.GetDataTypeName(i);
        }

        public float GetFloat(int i)
        {
            if (m_reader == null)
            {
                return 0;
            }
            return m_reader.GetFloat(i);
        }

        public IDataReader GetData(int i)
        {
            if (m_reader == null)
            {
                return null;
            }
            return m_reader.GetData(i);
        }

        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
        {
            if (m_reader == null)
            {
                return 0;
            }
            return m_reader.GetChars(i, fieldoffset, buffer, bufferoffset, length);
        }

        public string GetString(int i)
        {
            if (m_reader == null)
            {
                return null;
            }
            return m_reader.GetString(i);
        }

        public char GetChar(int i)
        {
            if (m_reader == null)
            {
                return (char)0;
            }
            return m_reader.GetChar(i);
        }

        public short GetInt16(int i)
        {
            if (m_reader == null)
            {
                return 0;
            }
            return m_reader.GetInt16(i);
        }

        #endregion

    }
}
