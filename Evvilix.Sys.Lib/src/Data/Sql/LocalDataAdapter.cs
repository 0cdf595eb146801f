/*
 * Exposes the protected DbDataAdapter Fill and FillSchema overloads that take an IDataReader, so
 * callers can load tables and their source schema directly from an open reader.
 */
using System.Data;
using System.Data.Common;

namespace Evvilix.Sys.Lib.Data.Sql
{
	internal class LocalDataAdapter : DbDataAdapter
	{
		public int FillFromReader(DataTable[] dataTables, IDataReader dataReader, int startRecord, int maxRecords)
		{
			return Fill(dataTables, dataReader, startRecord, maxRecords);
		}

		public int FillFromReader(DataTable dataTable, IDataReader dataReader)
		{
			return Fill(dataTable, dataReader);
		}

		public DataTable FillSchemaFromReader(DataTable dataTable, IDataReader dataReader)
		{
			return FillSchema(dataTable, SchemaType.Source, dataReader);
		}
	}
}
