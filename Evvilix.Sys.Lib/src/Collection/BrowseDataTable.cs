/*
 * Wraps a DataTable with a cursor: m_position selects the current row, the Fetch methods move it,
 * and GetValue, SetValue, RemoveCurrent and IsColumnChanged act on that row only, with -1 meaning
 * no row is selected. SetValue normalises each value before writing it: null becomes a base value,
 * mismatched types are converted under the table locale, and strings are trimmed and clipped. It
 * reports an int status code instead of throwing. Serialization writes a single "DataTable" entry
 * whose rows depend on SerializationMode, and the serialization constructor reads that entry back.
 */
using System;
using System.Data;
using System.Globalization;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Evvilix.Sys.Lib.Data.Sql;

namespace Evvilix.Sys.Lib.Collection
{
	[Serializable]
    public class BrowseDataTable : ISerializable, IDisposable
    {
		/// <summary>
		/// GetObjectData writes only the table, so none of these settings travel; the serialization
		/// constructor still runs the field initializers, so trimming and clipping come back on and
		/// the position comes back as -1.
		/// </summary>
		[NonSerialized]
        private bool m_disposed;

		[NonSerialized]
        private DataSerializationMode m_serializationMode;

		[NonSerialized]
        private DataTable m_table;

		[NonSerialized]
        private bool m_clipValues = true;

		/// <summary>
		/// Index into Rows of the current row, or -1 for none; readers go through Position, which
		/// reports -1 once rows have been removed below the index.
		/// </summary>
		[NonSerialized]
        private int m_position = -1;

		[NonSerialized]
        private bool m_trimValues = true;

        // constructors
		public BrowseDataTable()
		{
			m_table = new DataTable();
			m_table.MinimumCapacity = 10;
		}

		public BrowseDataTable(CultureInfo culture)
		{
			m_table = new DataTable();
			// SetValue passes this locale to Convert.ChangeType when a value's type differs from
			// its column's type.
			m_table.Locale = culture;
		}
		
		public BrowseDataTable(string tableName)
		{
			m_table = new DataTable(tableName);
		}
		
		public BrowseDataTable(DataTable table)
		{
			// The table is kept by reference, so changes through SourceTable and this wrapper are
			// shared, and Dispose disposes it too.
			m_table = table;
		}

		// properties
		public bool TrimValues
		{
			set
			{
				m_trimValues = value;
			}
			get
			{
				return m_trimValues;
			}
		}

		public bool ClipValues
		{
			set
			{
				m_clipValues = value;
			}
			get
			{
				return m_clipValues;
			}
		}

		public int Position
		{
			get
			{
				// Covers rows removed directly through Rows or SourceTable after the index was
				// set; for example, position 4 with 3 rows reads as -1.
				if (m_position < Rows.Count)
				{
					return m_position;
				}

				return -1;
			}
			set
			{
				m_position = value;
			}
		}

		public DataSerializationMode SerializationMode
		{
			set
			{
				m_serializationMode = value;
			}
			get
			{
				return m_serializationMode;
			}
		}

		public DataTable SourceTable => m_table;

		public DataRowCollection Rows => m_table.Rows;

		public DataColumnCollection Columns => m_table.Columns;

		public PropertyCollection ExtendedProperties => m_table.ExtendedProperties;

		public CultureInfo Culture
		{
			set
			{
				m_table.Locale = value;
			}
			get
			{
				return m_table.Locale;
			}
		}

		public DataColumn[] PrimaryKey
		{
			set
			{
				m_table.PrimaryKey = value;
			}
			get
			{
				return m_table.PrimaryKey;
			}
		}

		public string TableName
		{
			set
			{
				m_table.TableName = value;
			}
			get
			{
				return m_table.TableName;
			}
		}

		public DataRow Current => GetCurrent();

		// fetching rows
		public bool FetchAt(int position)
		{
			// Any out-of-range position, negative ones included, clears the selection rather than
			// keeping the old row.
			if (position >= 0 && position < m_table.Rows.Count)
			{
				m_position = position;
				return true;
			}

			m_position = -1;
			return false;
		}

		public bool FetchAt(DataRow row)
		{
			// Linear scan by reference; a null row or a row of another table clears the selection.
			if (row != null && row.Table == m_table)
			{
				DataRowCollection rows = Rows;
				for (int i = 0, len = rows.Count; i < len; i++)
				{
					if (rows[i] == row)
					{
						m_position = i;
						return true;
					}
				}
			}

			m_position = -1;
			return false;
		}

		public void FetchNone()
		{
			m_position = -1;
		}

		public bool FetchFirst()
		{
			if (m_table.Rows.Count > 0)
			{
				m_position = 0;
				return true;
			}

			m_position = -1;
			return false;
		}

		public bool FetchLast()
		{
			m_position = m_table.Rows.Count - 1;
			return m_position >= 0;
		}

		public bool FetchNext()
		{
			// From -1 this moves to row 0 when the table has rows, so FetchNext alone can walk the
			// table from the start; stepping past the last row leaves -1.
			if (m_position < Rows.Count - 1)
			{
				m_position++;
				return true;
			}

			m_position = -1;
			return false;
		}

		public bool FetchPrevious()
		{
			// Stepping back from row 0, or from no selection, ends at -1 rather than staying put.
			if (m_position > 0)
			{
				m_position--;
				return true;
			}

			m_position = -1;
			return false;
		}

		// getting current values
		public DataRow GetCurrent()
		{
			if (Position > -1)
			{
				return m_table.Rows[m_position];
			}

			return null;
		}

		public bool RemoveCurrent()
		{
			if (Position > -1)
			{
				m_table.Rows.RemoveAt(m_position);
				// RemoveAt drops the row outright instead of marking it Deleted, so the Deleted
				// serialization mode never sees it. The next row slides into the same index; only
				// when the last row was removed does the cursor step back. For example, 3 rows at
				// position 2 leave position 1, and removing the only row leaves -1.
				if (m_position == m_table.Rows.Count)
				{
					m_position--;
				}

				return true;
			}

			return false;
		}

		public int IndexOf(string columnName)
		{
			if (columnName != null)
			{
				return m_table.Columns.IndexOf(columnName);
			}

			return -1;
		}

		public int SetValue(string columnName, object value)
		{
			if (columnName != null)
			{
				return SetValue(m_table.Columns.IndexOf(columnName), value);
			}

			return -3; // SQL_BAD_PARAMETER
		}

		public int SetValue(Enum columnName, object value)
		{
			if (columnName != null)
			{
				return SetValue(m_table.Columns.IndexOf(columnName.ToString()), value);
			}

			return -3; // SQL_BAD_PARAMETER
		}

		public int SetValue(string columnName, object value, bool createColumn)
		{
			if (columnName != null)
			{
				int columnIndex = m_table.Columns.IndexOf(columnName);
				if ((columnIndex == -1) & createColumn)
				{
					// A new column takes the value's runtime type, or string for null and DBNull,
					// and is flagged "UserDefined" in its extended properties.
					DataColumn column = m_table.Columns.Add(columnName, ((value == null) || (value == DBNull.Value)) ? typeof(string) : value.GetType());
					columnIndex = column.Ordinal;
					Columns[columnIndex].ExtendedProperties["UserDefined"] = true;
				}

				return SetValue(columnIndex, value);
			}

			return -3; // SQL_BAD_PARAMETER
		}

		public int SetValue(Enum columnName, object value, bool createColumn)
		{
			if (columnName != null)
			{
				int columnIndex = m_table.Columns.IndexOf(columnName.ToString());
				if ((columnIndex == -1) & createColumn)
				{
					// Here only null falls back to string, and the new column gets no
					// "UserDefined" flag.
					DataColumn column = m_table.Columns.Add(columnName.ToString(), value?.GetType() ?? typeof(string));
					columnIndex = column.Ordinal;
				}

				return SetValue(columnIndex, value);
			}

			return -3; // SQL_BAD_PARAMETER
		}

		/// <summary>
		/// -3 means a bad column, -2 that no row is selected and -1 that the value was refused or
		/// failed to convert; 1 means the value was written and 0 that the row already held it.
		/// </summary>
		public int SetValue(int columnIndex, object value)
		{
			if (columnIndex < 0)
			{
				return -3; // SQL_BAD_PARAMETER
			}

			DataRow row = GetCurrent();
			if (row == null)
			{
				return -2; // SQL_NO_DATA_FOUND
			}

			try
			{
				DataColumn column = m_table.Columns[columnIndex];
				Type dataType = column.DataType;
				object oldValue = row[columnIndex];

				// GetDbBaseValue chooses the replacement from the column type and AllowDBNull; a
				// null result means the column cannot take an empty value.
				if ((value == null) || (value == DBNull.Value))
				{
					value = dataType.GetDbBaseValue(column.AllowDBNull);
					if (value == null)
					{
						// value type and DB not allow null
						return -1; // SQL_ERROR
					}
				}
				else
				{
					Type valueType = value.GetType();
					// A value that cannot be converted throws into the catch and yields -1.
					if ((dataType != null) && (dataType != valueType))
					{
						// value type is incorrect, convert it
						value = System.Convert.ChangeType(value, dataType, m_table.Locale);
					}

					if (dataType == typeof(string))
					{
						if (m_trimValues)
						{
							value = ((string)value).Trim();
						}

						// Trimming runs before clipping, so with MaxLength 5 the input " abcdefg "
						// becomes "abcdefg" and then "abcde"; a MaxLength of -1 skips clipping.
						if ((m_clipValues) &&
						    (column.MaxLength > 0) &&
						    (((string)value).Length > column.MaxLength))
						{
							value = ((string)value).Substring(0, column.MaxLength);
						}
					}
				}

				// Equal values are not written, which lets callers tell a real change (1) from a
				// no-op (0).
				if (!(oldValue.Equals(value)))
				{
					row[columnIndex] = value;
					return 1; // SQL_SUCCESS
				}

				return 0; // SQL_SUCCESS_WITH_INFO
			}
			catch
			{
				return -1; // SQL_ERROR
			}
		}

		public int SetColumnProperty(string columnName, object propertyKey, object propertyValue)
		{
			if (columnName != null)
			{
				return SetColumnProperty(m_table.Columns.IndexOf(columnName), propertyKey, propertyValue);
			}

			return -3; // SQL_BAD_PARAMETER
		}

		/// <summary>
		/// A null key is ignored but still returns 0, the code a successful set returns; an index
		/// past the end throws inside the try and gives -1.
		/// </summary>
		public int SetColumnProperty(int columnIndex, object propertyKey, object propertyValue)
		{
			if (columnIndex < 0)
			{
				return -3; // SQL_BAD_PARAMETER
			}

			if (propertyKey == null)
			{
				return 0;
			}

			try
			{
				DataColumn column = m_table.Columns[columnIndex];
				column.ExtendedProperties[propertyKey] = propertyValue;
				return 0; // SQL_SUCCESS_WITH_INFO
			}
			catch
			{
				return -1; // SQL_ERROR
			}
		}

		public object GetValue(string columnName)
		{
			if (columnName != null)
			{
				return GetValue(m_table.Columns.IndexOf(columnName));
			}

			return null;
		}

		public object GetValue(Enum columnName)
		{
			if (columnName != null)
			{
				return GetValue(m_table.Columns.IndexOf(columnName.ToString()));
			}

			return null;
		}

		/// <summary>
		/// Returns null for a negative index, no current row or a failed read; a stored null or
		/// DBNull comes back as GetBaseValue of the column type instead.
		/// </summary>
		public object GetValue(int columnIndex)
		{
			if (columnIndex < 0)
			{
				return null;
			}

			DataRow row = GetCurrent();
			if (row == null)
			{
				return null;
			}

			try
			{
				object value = row[columnIndex];
				if ((value == DBNull.Value) || (value == null))
				{
					Type dataType = Columns[columnIndex].DataType;
					value = dataType.GetBaseValue();
				}

				return value;
			}
			catch
			{
				// invalid value or column
			}

			return null;
		}

		public bool IsColumnChanged(string columnName)
		{
			return (columnName != null) && IsColumnChanged(m_table.Columns.IndexOf(columnName));
		}

		public bool IsColumnChanged(Enum columnName)
		{
			return (columnName != null) && IsColumnChanged(m_table.Columns.IndexOf(columnName.ToString()));
		}

		/// <summary>
		/// A row with an Original version is compared against it; a row without one, such as a
		/// newly added row, is compared against the column's DefaultValue. Without a current row
		/// the result is false.
		/// </summary>
		public bool IsColumnChanged(int index)
		{
			DataRow row = GetCurrent();
			if (row != null)
			{
				if (row.HasVersion(DataRowVersion.Original))
				{
					if (!row[index, DataRowVersion.Original].Equals(row[index, DataRowVersion.Current]))
					{
						return true;
					}
				}
				else
				{
					DataColumn column = m_table.Columns[index];
					if (!row[index].Equals(column.DefaultValue))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// With no row selected this returns null, not an empty array.
		/// </summary>
		public DataColumn[] GetChangedColumns()
		{
			DataRow row = GetCurrent();
			if (row == null)
			{
				return null;
			}

			return row.GetChangedColumns();
		}

		public BrowseDataTable Clone()
		{
			// Copies the schema only; the new wrapper starts with no rows, no selection and the
			// field defaults.
			return new BrowseDataTable(m_table.Clone());
		}

		public void Clear()
		{
			m_position = -1;
			m_table.Rows.Clear();
		}

		// editing rows
		public DataRow AddNewRow()
		{
			DataRow row = m_table.NewRow();
			m_table.Rows.Add(row);
			// The appended row becomes the current one, so SetValue calls that follow fill it in.
			FetchLast();
			return row;
		}

		public void ImportRow(DataRow row)
		{
			m_table.ImportRow(row);
		}

		/// <summary>
		/// Copies the reader's current record into the current row and adds a row only when none is
		/// selected, so repeated calls without a fetch between them overwrite the same row. Fields
		/// are matched to columns by name, and a name with no column is skipped through SetValue's
		/// -3 result. This method never calls Read.
		/// </summary>
		public DataRow ImportRow(IDataReader reader)
		{
			if ((reader != null) && (!reader.IsClosed))
			{
				int fieldCount = reader.FieldCount;
				if (fieldCount > 0)
				{
					if (GetCurrent() == null)
					{
						AddNewRow();
					}

					for (int i = 0; i < fieldCount; i++)
					{
						SetValue(reader.GetName(i), reader.GetValue(i));
					}

					return Current;
				}
			}

			return null;
		}

		public void AcceptChanges()
		{
			// Once changes are accepted, rows carry no pending state, so the change-based
			// serialization modes export nothing and IsColumnChanged compares against the accepted
			// values.
			m_table.AcceptChanges();
		}

		// rejects all changes made to the table since AcceptChanges was last called
		public void RejectChanges()
		{
			m_table.RejectChanges();
		}
		// IDisposable

		public void Dispose()
		{
			Dispose(true);

			// Take yourself off the Finalization queue 
			// to prevent finalization code for this object
			// from executing a second time.
			GC.SuppressFinalize(this);
		}

		// serialization constructor
		protected BrowseDataTable(SerializationInfo info, StreamingContext context)
		{
			m_table = (DataTable)info.GetValue("DataTable", typeof(DataTable));
		}

		// GetObjectData - custom serialization
		[SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Records this wrapper as the type to rebuild, so the protected constructor reads the
			// "DataTable" entry back.
			info.SetType(typeof(BrowseDataTable));

			DataTable table = null;
			switch (m_serializationMode)
			{
				case DataSerializationMode.Complete:
				{
					table = m_table;
					break;
				}
				// ImportRow keeps each row's state and versions, so the copies still read as
				// deleted.
				case DataSerializationMode.Deleted:
				{
					// deleted rows
					table = m_table.Clone();
					for (int i = 0, len = m_table.Rows.Count; i < len; i++)
					{
						DataRow row = m_table.Rows[i];
						if (row.RowState == DataRowState.Deleted)
						{
							table.ImportRow(row);
						}
					}

					break;
				}
				case DataSerializationMode.Modified:
				{
					// inserted, modified
					table = m_table.Clone();
					for (int i = 0, len = m_table.Rows.Count; i < len; i++)
					{
						DataRow row = m_table.Rows[i];
						if ((row.RowState == DataRowState.Modified) || (row.RowState == DataRowState.Added))
						{
							table.ImportRow(row);
						}
					}

					break;
				}
				case DataSerializationMode.FullyChanged:
				{
					// GetChanges returns null when nothing changed; the empty schema copy keeps
					// the entry from being null.
					table = m_table.GetChanges() ?? m_table.Clone();
					break;
				}
				case DataSerializationMode.CurrentPosition:
				{
					// only current row
					if (Position > -1)
					{
						table = m_table.Clone();
						table.ImportRow(GetCurrent());
					}
					else
					{
						table = m_table.Clone();
					}

					break;
				}
				// Any other mode writes the schema with no rows.
				default:
				{
					// datatable clone
					table = m_table.Clone();
					break;
				}
			}

			info.AddValue("DataTable", table);
		}

		~BrowseDataTable()
		{
			Dispose(false);
		}

		/// <summary>
		/// The finalizer path only sets the flag; the table is released and nulled only from
		/// Dispose().
		/// </summary>
		private void Dispose(bool disposing)
		{
			// Check to see if Dispose has already been called. 
			if (!m_disposed)
			{
				if (disposing)
				{
					// Release managed resources.
					m_table?.Dispose();
					m_table = null;
				}

				// Note disposing has been done.
				m_disposed = true;
			}
		}
    }
}
