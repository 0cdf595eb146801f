/*
 * Applies a DataBatch to the database one row at a time. Each table in the batch is copied into a
 * fresh table shaped by the model. Every copied row is then handed to a Writer that inserts,
 * saves, updates or deletes it, depending on the batch action. Database creates this class in
 * ExecuteDataBatch and supplies the model, the command factory and the table factory it relies on.
 */
using System;
using System.Globalization;
using System.Data;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Data.DbModel;


namespace Evvilix.Sys.Lib.Data
{
    internal class DataBatchExec
    {
        /// <summary>
        /// Supplies the model, commands and empty model-shaped tables for the executor's whole
        /// lifetime.
        /// </summary>
        Database m_Database;
        internal DataBatchExec(Database database)
        {
            m_Database = database;
        }

        internal bool ExecuteBatch(DataBatch batch)
        {
            bool success = true;
            // GetCommand returns null for providers other than SQL Server, or when building the
            // command throws; the batch is then refused before any row is written.
            IDbCommand command = m_Database.GetCommand();
            if (command == null)
            {
                return false;
            }
            if (batch.Action == DataAction.Insert)
            {
                foreach (DataTable table in batch.Tables)
                {
                    TableDef tableDef = m_Database.Model.GetTable(table.TableName);
                    // Writers work on the copy built by CreateCopy, so they see the model's column
                    // types and defaults rather than the caller's table; CreateDataTable throws if
                    // the table name is not defined in the model.
                    DataTable copy = CreateCopy(table, table.TableName);
                    foreach (DataRow row in copy.Rows)
                    {
                        Writer writer = new Writer(m_Database, tableDef, row);
                        writer.Insert();
                    }
                }
            }
            else if (batch.Action == DataAction.InsertOrUpdate)
            {
                foreach (DataTable table in batch.Tables)
                {
                    DataTable copy = CreateCopy(table, table.TableName);
                    TableDef tableDef = m_Database.Model.GetTable(table.TableName);
                    foreach (DataRow row in copy.Rows)
                    {
                        Writer writer = new Writer(m_Database, tableDef, row);
                        writer.Save();
                    }
                }
            }
            else if (batch.Action == DataAction.Update)
            {
                foreach (DataTable table in batch.Tables)
                {
                    TableDef tableDef = m_Database.Model.GetTable(table.TableName);
                    DataTable copy = CreateCopy(table, table.TableName);
                    foreach (DataRow row in copy.Rows)
                    {
                        Writer writer = new Writer(m_Database, tableDef, row);
                        writer.Update();
                    }
                }
            }
            else if (batch.Action == DataAction.Delete)
            {
                foreach (DataTable table in batch.Tables)
                {
                    DataTable copy = CreateCopy(table, table.TableName);
                    TableDef tableDef = m_Database.Model.GetTable(table.TableName);
                    foreach (DataRow row in copy.Rows)
                    {
                        Writer writer = new Writer(m_Database, tableDef, row);
                        writer.Delete();
                    }
                }
            }
            // Releases the command taken at the start: its connection is disposed unless it
            // belongs to an open transaction.
            m_Database.EndCommand(command);
            return success;
        }

        DataTable CreateCopy(DataTable source, string tableName)
        {
            DataTable dataTable = m_Database.CreateDataTable(tableName);
            BrowseDataTable browseTable = new BrowseDataTable(dataTable);
            if (browseTable != null && source != null)
            {
                // The invariant culture is set on the browse table before any value is assigned;
                // values are then copied column by column, by name, from each source row.
                browseTable.Culture = CultureInfo.InvariantCulture;
                foreach (DataRow row in source.Rows)
                {
                    browseTable.AddNewRow().AcceptChanges();
                    browseTable.FetchLast();
                    foreach (DataColumn col in source.Columns)
                    {
                        browseTable.SetValue(col.ColumnName, row[col]);
                    }
                }
                return browseTable.SourceTable;
            }
            // A null source yields null rather than an empty table.
            return null;
        }
    }
}
