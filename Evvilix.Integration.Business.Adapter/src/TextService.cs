using System;
using System.Data;
using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;

namespace Evvilix.Integration.Business.Adapter
{
	/// <summary>
	/// Reads and writes rows of the ERP's text table (Txt), e.g. the import profile names (TxtTp 181).
	/// </summary>
	public class TextService : AdapterService
	{
		public TextService(IFusionServer server, BusinessAdapter parent) : base("Business.Texts", server)
		{
			AddMethod("GetTexts", "BusinessReader", typeof(IMessageBody), (request, response, adapterService, session) => GetTexts(request, response, adapterService, session), true);
			AddMethod("SaveTexts", "BusinessWriter", typeof(IMessageBody), (request, response, adapterService, session) => SaveTexts(request, response, adapterService, session), true);
			AddMethod("DeleteTexts", "BusinessWriter", typeof(IMessageBody), (request, response, adapterService, session) => DeleteTexts(request, response, adapterService, session), true);
		}

		/// <summary>
		/// Gets the Txt rows matching the column/value pairs in "params", e.g. { "TxtTp", "181" }.
		/// </summary>
		private static void GetTexts(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
		{
			var database = BusinessAdapter.GetDatabase(session);
			if (database == null)
			{
				throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);
			}

			var parameters = request.Body["params"] as object[];

			using (var reader = database.GetReader("Txt", parameters))
			{
				if (reader != null)
				{
					response.Head.ErrorCode = 0;
					response.Body["Data"] = reader.GetDataTable("Txt");
				}
				else
				{
					throw new QueryExecutionException(database.LastError);
				}
			}
		}

		/// <summary>
		/// Inserts the added rows of "Data" into Txt and updates the changed ones.
		/// </summary>
		private static void SaveTexts(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
		{
			var texts = GetTextRows(request, session, out var database);

			foreach (DataRow row in texts.Select(null, null, DataViewRowState.Added | DataViewRowState.ModifiedCurrent))
			{
				var writer = database.GetWriter(row);
				bool saved = row.RowState == DataRowState.Added ? writer.Insert() : writer.Update();
				if (!saved)
				{
					Logging.Log(LogContent.Error, "Unable to save the text " + row["TxtTp"] + "/" + row["TxtNo"], database.LastError);
					throw new QueryExecutionException(database.LastError);
				}
			}
			response.Head.ErrorCode = 0;
		}

		/// <summary>
		/// Deletes the rows of "Data" from Txt.
		/// </summary>
		private static void DeleteTexts(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
		{
			var texts = GetTextRows(request, session, out var database);

			foreach (DataRow row in texts.Select())
			{
				if (!database.GetWriter(row).Delete())
				{
					Logging.Log(LogContent.Error, "Unable to delete the text " + row["TxtTp"] + "/" + row["TxtNo"], database.LastError);
					throw new QueryExecutionException(database.LastError);
				}
			}
			response.Head.ErrorCode = 0;
		}

		/// <summary>
		/// The session's database and the Txt rows in "Data" of the request.
		/// </summary>
		private static DataTable GetTextRows(IMessage request, IFusionSession session, out Database database)
		{
			database = BusinessAdapter.GetDatabase(session);
			if (database == null)
			{
				throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);
			}

			var texts = request.Body["Data"] as DataTable;
			if (texts == null)
			{
				throw new ParameterNullException("Data", typeof(DataTable));
			}

			if (database.Model.GetTable("Txt") == null)
			{
				throw new BusinessAdapterException(ErrorMessages.DatabaseModelTableMissing, "Txt");
			}
			return texts;
		}
	}
}
