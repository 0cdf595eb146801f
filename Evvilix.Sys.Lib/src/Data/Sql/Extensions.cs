/*
 * Extension helpers that move data between ADO.NET readers, DataTables and DataRows, map the
 * library's DatabaseType values to CLR and DbType types, and build SQL text. Fill appends a
 * reader's schema as new columns and loads rows into them. The column defaults Fill sets come from
 * GetDbBaseValue, which SetValue also uses to replace null input, while GetValue substitutes
 * GetBaseValue for null cells. The SetValue overloads resolve a column name to an ordinal and pass
 * it to the int overload, which returns a status code. GetChangedColumns reports which columns of
 * an added or modified row differ, and CreateMemoryTableStatement turns a collection into a script
 * that fills a table variable.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Data.DbModel;
using System.Collections;

namespace Evvilix.Sys.Lib.Data.Sql
{
    public static class Extensions
    {
        /// <summary>
        /// Appends one column per reader result column after any columns the table already has,
        /// then loads up to maxRecords rows after skipping startRecord rows; a null table or
        /// reader, or a closed reader, leaves everything untouched.
        /// </summary>
        public static void Fill(this DataTable dataTable, IDataReader reader, int startRecord, int maxRecords)
        {
            if (reader == null || dataTable == null || (reader.IsClosed == true))
            {
                return;
            }
            DataColumnCollection columns = dataTable.Columns;
            DataTable schemeTable = reader.GetSchemaTable();
            // Existing columns keep their places and reader values are copied starting at this
            // ordinal, so a table with 2 columns and a 3-column reader gets values in ordinals 2
            // to 4.
            int firstColumn = columns.Count;

            // let tables have same Locale
            dataTable.Locale = schemeTable.Locale;

            foreach (DataRow dataRow in schemeTable.Rows)
            {
                string columnName = dataRow["ColumnName"] as string;
                if (string.IsNullOrEmpty(columnName))
                {
                    columnName = "Column";
                }

                string realName = columnName;
                int currentName = 1;

                // A name already in the table gets the lowest free numeric suffix: if "Name" and
                // "Name1" exist, an incoming "Name" becomes "Name2"; unnamed columns start from
                // "Column".
                while (columns.Contains(realName) == true)
                {
                    realName = columnName + currentName;
                    currentName++;
                }

                // keep the same scheme for the new table

                var poConnectColumn = new DataColumn()
                                          {
                                              ColumnName = realName,
                                              Namespace = dataTable.Namespace,
                                              DataType = dataRow["DataType"] as Type,
                                              Unique = (bool)dataRow["IsUnique"],
                                              AllowDBNull = (bool)dataRow["AllowDBNull"],
                                          };

                // Non-nullable columns get a type-specific zero or empty string as default and
                // nullable ones get DBNull; types GetDbBaseValue does not list, such as byte[],
                // get null.
                poConnectColumn.DefaultValue = poConnectColumn.DataType.GetDbBaseValue(poConnectColumn.AllowDBNull);

                if (poConnectColumn.DataType == typeof(string))
                {
                    // Only string columns carry a length limit, taken from the size the schema
                    // reports.
                    poConnectColumn.MaxLength = (int)dataRow["ColumnSize"];
                }

                columns.Add(poConnectColumn);
            }

            // read records an put them into datatable

            object[] row = new object[dataTable.Columns.Count];
            // Sized for the reader alone, while row spans the whole table, so the first
            // firstColumn slots of row stay null.
            object[] values = new object[reader.FieldCount];

            // quickly move to the desired result
            for (; startRecord > 0; startRecord--)
            {
                // Skipping works by reading and discarding rows, since a data reader only moves
                // forward.
                reader.Read();
            }

            // Zero means no limit; a negative maxRecords loads nothing because the loop needs a
            // positive count.
            if (maxRecords == 0)
                maxRecords = int.MaxValue;

            while (maxRecords > 0 && reader.Read())
            {
                reader.GetValues(values);
                Array.Copy(values, 0, row, firstColumn, values.Length);
                // Passing true marks each loaded row as unchanged, so GetChangedColumns ignores it
                // until it is edited.
                dataTable.LoadDataRow(row, true);
                maxRecords--;
            }
        }

        /// <summary>
        /// Resolves the enum to a CLR type with GetType first, so members it does not map, such as
        /// Text, fall back to string and get string.Empty when nulls are disallowed.
        /// </summary>
        public static object GetDbBaseValue(this DatabaseType type, bool allowNull)
        {
            return GetDbBaseValue(GetType(type), allowNull);
        }

        public static object GetDbBaseValue(this Type type, bool allowNull)
        {
            object baseValue = null;
            // With nulls allowed every type, even a null one, yields DBNull; otherwise an unlisted
            // or null type yields null, which SetValue treats as failure.
            if (allowNull)
            {
                baseValue = DBNull.Value;
            }
            else if (type != null)
            {
                if (type == typeof(string))
                    baseValue = string.Empty;
                else if (type == typeof(int))
                    baseValue = 0;
                else if (type == typeof(long))
                    baseValue = 0L;
                else if (type == typeof(Int16))
                    baseValue = (Int16)0;
                else if (type == typeof(bool))
                    baseValue = false;
                else if (type == typeof(char))
                    baseValue = (char)'\0';
                else if (type == typeof(DateTime))
                    baseValue = new DateTime(1970, 1, 1);
                else if (type == typeof(decimal))
                    baseValue = 0.0M;
                else if (type == typeof(double))
                    baseValue = 0.0;
                else if (type == typeof(byte))
                    baseValue = (byte)0;
                else if (type == typeof(sbyte))
                    baseValue = (sbyte)0;
                else if (type == typeof(float))
                    baseValue = 0.0f;
                else if (type == typeof(UInt32))
                    baseValue = 0u;
                else if (type == typeof(UInt64))
                    baseValue = 0uL;
                else if (type == typeof(UInt16))
                    baseValue = (UInt16)0;
                else if (type == typeof(Guid))
                    baseValue = Guid.Empty;
            }
            return baseValue;
        }

        /// <summary>
        /// Gives the same zero values as GetDbBaseValue with nulls disallowed, except that strings
        /// yield null instead of string.Empty and DBNull is never returned; GetValue uses it so
        /// null cells read as plain CLR values.
        /// </summary>
        public static object GetBaseValue(this Type type)
        {
            object baseValue = null;
            if (type != null)
            {
                if (type == typeof(string))
                    baseValue = null;
                else if (type == typeof(int))
                    baseValue = 0;
                else if (type == typeof(DateTime))
                    baseValue = new DateTime(1970, 1, 1);
                else if (type == typeof(decimal))
                    baseValue = 0.0M;
                else if (type == typeof(double))
                    baseValue = 0.0;
                else if (type == typeof(long))
                    baseValue = 0L;
                else if (type == typeof(Int16))
                    baseValue = (Int16)0;
                else if (type == typeof(bool))
                    baseValue = false;
                else if (type == typeof(char))
                    baseValue = (char)'\0';
                else if (type == typeof(byte))
                    baseValue = (byte)0;
                else if (type == typeof(sbyte))
                    baseValue = (sbyte)0;
                else if (type == typeof(float))
                    baseValue = 0.0f;
                else if (type == typeof(UInt32))
                    baseValue = 0u;
                else if (type == typeof(UInt64))
                    baseValue = 0uL;
                else if (type == typeof(UInt16))
                    baseValue = (UInt16)0;
                else if (type == typeof(Guid))
                    baseValue = Guid.Empty;
            }
            return baseValue;
        }

        /// <summary>
        /// Text and Unknown (99, -99) are no DbType; their values are strings (GetType), so they go as strings.
        /// </summary>
        public static DbType GetDbType(this DatabaseType type)
        {
            // The cast keeps the enum's number, so this depends on every other DatabaseType member
            // sharing its number with the DbType member of the same meaning.
            return type == DatabaseType.Text || type == DatabaseType.Unknown ? DbType.String : (DbType)type;
        }

        public static Type GetType(DatabaseType dbType)
        {
            // Any member without a case below, such as Text or Unknown, maps to string.
            Type type = typeof(string);
            switch (dbType)
            {
                case DatabaseType.Int32:
                    type = typeof(int);
                    break;

                case DatabaseType.String:
                    type = typeof(string);
                    break;

                case DatabaseType.Double:
                    type = typeof(double);
                    break;

                case DatabaseType.DateTime:
                    type = typeof(DateTime);
                    break;

                case DatabaseType.Decimal:
                    type = typeof(decimal);
                    break;

                case DatabaseType.Single:
                    type = typeof(float);
                    break;

                case DatabaseType.Boolean:
                    type = typeof(bool);
                    break;

                case DatabaseType.Byte:
                    type = typeof(byte);
                    break;

                case DatabaseType.Binary:
                    type = typeof(byte[]);
                    break;

                case DatabaseType.Guid:
                    type = typeof(Guid);
                    break;

                case DatabaseType.Int16:
                    type = typeof(short);
                    break;

                case DatabaseType.Int64:
                    type = typeof(long);
                    break;

                case DatabaseType.UInt16:
                    type = typeof(ushort);
                    break;

                case DatabaseType.UInt32:
                    type = typeof(uint);
                    break;

                case DatabaseType.UInt64:
                    type = typeof(ulong);
                    break;

                case DatabaseType.Time:
                    type = typeof(TimeSpan);
                    break;
            }
            return type;
        }

        public static object GetValue(this DataRow row, int columnIndex)
        {
            // -1 is what the name overloads get from IndexOf for a missing column, so a missing
            // column reads as null.
            if (columnIndex == -1)
                return null;

            object value;
            try
            {
                value = row[columnIndex];

                // Null and DBNull cells are replaced by the column type's base value: an int
                // column reads 0, a string column reads null.
                if (value == DBNull.Value || value == null)
                {
                    var dataType = row.Table.Columns[columnIndex].DataType;
                    value = dataType.GetBaseValue();
                }
            }
            catch
            {
                // Any failure, such as an ordinal beyond the column count, also yields null, so
                // callers cannot tell it apart from a null string cell.
                value = null;
            }

            return value;
        }

        public static object GetValue(this DataRow row, string columnName)
        {
            // An unknown name gives -1 from IndexOf and so reads as null.
            return columnName == null ? null
                : GetValue(row, row.Table.Columns.IndexOf(columnName));
        }

        public static object GetValue(this DataRow row, Enum columnName)
        {
            // The enum member's name is used as the column name.
            return columnName == null ? null
                : GetValue(row, row.Table.Columns.IndexOf(columnName.ToString()));
        }

        /// <summary>
        /// Returns the code of the int overload, or -3 when columnName is null or when the column
        /// is missing and createColumn is false.
        /// </summary>
        public static int SetValue(this DataRow row, string columnName, object value, bool createColumn)
        {
            if (columnName != null)
            {
                // resolves ordinal
                var index = row.Table.Columns.IndexOf(columnName);
                // A missing column is created only on request, typed from the value's runtime type
                // or as string when the value is null, so the following write needs no conversion.
                if (index == -1 & createColumn)
                {
                    var column = row.Table.Columns.Add(columnName, value != null ? value.GetType() : typeof(string));
                    index = column.Ordinal;
                }
                return SetValue(row, index, value);
            }
            return -3;
        }

        /// <summary>
        /// Same as the string variant, with the column named after the enum member's name.
        /// </summary>
        public static int SetValue(this DataRow row, Enum columnName, object value, bool createColumn)
        {
            if (columnName != null)
            {
                // resolves ordinal
                var index = row.Table.Columns.IndexOf(columnName.ToString());
                if (index == -1 & createColumn)
                {
                    var column = row.Table.Columns.Add(columnName.ToString(), value != null ? value.GetType() : typeof(string));
                    index = column.Ordinal;
                }
                return SetValue(row, index, value);
            }
            return -3;
        }

        public static int SetValue(this DataRow row, string columnName, object value)
        {
            if (columnName != null)
            {
                // resolves ordinal
                var index = row.Table.Columns.IndexOf(columnName);
                // A missing name gives -1, which the int overload reports as -3.
                return SetValue(row, index, value);
            }
            return -3;
        }

        public static int SetValue(this DataRow row, Enum columnName, object value)
        {
            if (columnName != null)
            {
                // resolves ordinal
                var index = row.Table.Columns.IndexOf(columnName.ToString());
                return SetValue(row, index, value);
            }
            return -3;
        }

        /// <summary>
        /// Codes: -3 for a negative ordinal, -2 for a null row, -1 when no default value exists or
        /// an exception occurs, 1 when the value was written, 0 when it was already equal and
        /// nothing was written.
        /// </summary>
        public static int SetValue(this DataRow row, int columnIndex, object value)
        {
            if (columnIndex < 0)
                return -3;
            if (row == null)
                return -2;
            try
            {

                var column = row.Table.Columns[columnIndex];
                var dataType = column.DataType;
                var currentValue = row[columnIndex];

                if (value == null || value == DBNull.Value)
                {
                    // Null input becomes DBNull for nullable columns or the type's zero value
                    // otherwise; a non-nullable column whose type has no listed zero, such as
                    // byte[], cannot take null and returns -1.
                    value = dataType.GetDbBaseValue(column.AllowDBNull);
                    if (value == null)
                    {
                        return -1;
                    }
                }
                else if (dataType != null && dataType != value.GetType())
                {
                    // Converts using the table's Locale as format provider: the string "42"
                    // written to an int column becomes 42, while "abc" throws and the catch
                    // returns -1.
                    value = System.Convert.ChangeType(value, dataType, row.Table.Locale);
                }

                // Equals on boxed values compares content, so writing 5 over an existing 5 returns
                // 0 and the row is not touched.
                if (currentValue.Equals(value) == false)
                {
                    row[columnIndex] = value;
                    return 1;
                }
            }
            catch
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Returns the columns to send for an added or modified row, or null when nothing differs
        /// or the row is in any other state.
        /// </summary>
        internal static DataColumn[] GetChangedColumns(this DataRow row)
        {
            if (row.RowState == DataRowState.Modified || row.RowState == DataRowState.Added)
            {
                var table = row.Table;
                var columns = table.Columns;

                var changed = new System.Collections.Generic.List<DataColumn>();

                // Modified rows keep an Original version to compare against; newly added rows have
                // none and are compared with the column defaults instead.
                if (row.HasVersion(DataRowVersion.Original))
                {
                    for (var i = 0; i < columns.Count; i++)
                    {
                        var column = table.Columns[i];
                        // Columns flagged with a "UserDefined" extended property and holding a
                        // value type are reported even when unchanged.
                        if (row[i, DataRowVersion.Original].Equals(row[i, DataRowVersion.Current]) == false
                            || column.ExtendedProperties["UserDefined"] != null && column.DataType.IsValueType)
                        {
                            changed.Add(column);
                        }
                    }
                }
                else
                {
                    for (var i = 0; i < columns.Count; i++)
                    {
                        var column = table.Columns[i];
                        // A cell still holding the column's DefaultValue, as a new row gets it,
                        // counts as unchanged; columns whose name contains "Ad" followed by a
                        // digit, such as "Ad1", are always reported for new rows.
                        if (row[i].Equals(column.DefaultValue) == false
                            || (((column.ExtendedProperties["UserDefined"] != null) && column.DataType.IsValueType)
                                || Regex.IsMatch(column.ColumnName, @"Ad\d")))
                        {
                            changed.Add(column);
                        }
                    }
                }

                if (changed.Count > 0)
                {
                    return changed.ToArray();
                }
                else
                {
                    // With nothing to report the row is accepted, turning it Unchanged so later
                    // calls skip it, and null is returned.
                    row.AcceptChanges();
                }
            }
            return null;
        }

        /// <summary>
        /// Builds a T-SQL script that declares a table variable and fills it with the collection's
        /// distinct values; an empty collection gives only the declaration and the NOCOUNT lines.
        /// </summary>
        public static string CreateMemoryTableStatement(this ICollection collection, string tableName = "@temp")
        {
            var statement = new StringBuilder("DECLARE " + tableName);
            // One string anywhere switches the column to nvarchar, and then every value, string or
            // not, is quoted.
            var hasString = collection.OfType<string>().Any();
            statement.AppendLine(hasString
                ? " TABLE (Value nvarchar(1000) COLLATE DATABASE_DEFAULT PRIMARY KEY)"
                : " TABLE (Value int PRIMARY KEY)");
            var i = 0;
            statement.AppendLine("SET NOCOUNT ON");
            // Distinct matters because the column is a primary key and separate INSERT batches
            // would otherwise clash on repeated values; with string values, null and DBNull are
            // dropped.
            foreach (var item in collection.Cast<object>().Where(o => !hasString || (o != null && o != DBNull.Value)).Distinct())
            {
                // Every 100 values start a new INSERT whose rows are joined by UNION: 250 values
                // give batches of 100, 100 and 50 rows.
                if (i % 100 == 0)
                {
                    statement.AppendLine();
                    statement.Append("INSERT " + tableName);
                }
                else
                {
                    statement.Append(" UNION");
                }
                if (hasString)
                {
                    if (item == null || item == DBNull.Value)
                    {
                        statement.Append(" SELECT (NULL)");
                    }
                    else
                    {
                        statement.Append(" SELECT '");
                        // Doubling single quotes keeps a value such as it's inside the literal as
                        // 'it''s'.
                        statement.Append(item.Convert<string>().Replace("'", "''")); 
                        statement.Append("'");
                    }
                }
                else
                {
                    statement.Append(" SELECT ");
                    // Non-string values are written unquoted in their string form, so 1 and 2 give
                    // "INSERT @temp SELECT 1 UNION SELECT 2".
                    statement.Append(item);
                }
                i++;
            }
            statement.AppendLine();
            statement.AppendLine("SET NOCOUNT OFF");
            return statement.ToString();
        }

        public static bool IsDuplicateKey(this SqlException exception)
        {
            // True only for a non-null exception whose Number is 2601; a null exception gives
            // false.
            return exception != null && exception.Number == 2601;
        }
    }
}
