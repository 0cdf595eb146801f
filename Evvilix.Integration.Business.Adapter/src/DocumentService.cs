/*
 * Serves the GetLinkedDocuments message by loading the qry_Document_Link query from the session
 * database's model. It adds the caller's filters and an optional document-group restriction, then
 * reads one page of rows. When asked, it also drops rows whose file no longer exists.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Globalization;
using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Data.Sql;
using Evvilix.Sys.Lib.Data.DbModel;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.Integration.Business.Adapter
{
	public class DocumentService : AdapterService
	{
		public DocumentService(IFusionServer server, BusinessAdapter parent) : base("Business.Document", server)
		{
			AddMethod("GetLinkedDocuments", null, typeof(IMessageBody), (request, response, adapterService, session) => GetLinkedDocuments(request, response, adapterService, session));
		}

		private static void GetLinkedDocuments(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
		{
			var database = BusinessAdapter.GetDatabase(session);

			if (database == null)
			{
				throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);
			}

			// An absent StartRecord or MaxRecords stays null and is handed to GetDataTable as the
			// paging window.
			int? startRecord = (int?)request.Body["StartRecord"];
			int? maxRecord = (int?)request.Body["MaxRecords"];
			// A missing Conditions value, or one that is not a FilterElements, becomes an empty
			// filter list, so the group condition below can still be added.
			var conditions = request.Body["Conditions"] as FilterElements ?? new FilterElements();
			var queryString = database.Model.GetQuery("qry_Document_Link", database.Provider);
			var queryBuilder = new QueryBuilder(queryString);

			// If there are DocumentGroups that will define the user's access level.
			var documentGroups = request.Body["AccessDocumentGroups"] as string;

			if (!string.IsNullOrEmpty(documentGroups))
			{
				// The group list is written straight into the SQL text, but only after
				// _ToIntegerList has reduced it to invariant-culture integers.
				conditions.Add(new FilterExpression("Doc.DocGr IN (" + _ToIntegerList(documentGroups) + ")"));
			}

			// AddConditions returns the values the filters bind, and these go to GetReader with
			// the built query text in the same order.
			var extParam = queryBuilder.AddConditions(conditions);

			using (var reader = database.GetReader(queryBuilder.ToString(), extParam.ToArray()))
			{
				if (reader != null)
				{
					var totalTable = reader.GetDataTable("Result", startRecord, maxRecord);

					if (totalTable != null && totalTable.Rows.Count > 0)
					{
						if (request.Body.Get("CheckExistFiles", false))
						{
							foreach (DataRow dr in totalTable.Rows)
							{
								var filename = dr.GetValue("FileNm") as string;
								// Delete only marks the row; AcceptChanges below removes the
								// marked rows, so the response holds only rows whose FileNm
								// exists.
								if (!FileUtil.FileExist(filename)) dr.Delete();
							}
						}
						totalTable.AcceptChanges();
					}

					response.Head.ErrorCode = 0;
					response.Body["Data"] = totalTable;
				}
				else
				{
					throw new QueryExecutionException(database.LastError);
				}
			}
		}

		/// <summary>
		/// Splits on commas, keeps the entries that parse as integers and rejoins them; for
		/// example, " 3, x,12" gives "3,12". With no valid entry it returns NULL, so the IN list
		/// matches no row.
		/// </summary>
		private static string _ToIntegerList(string values)
		{
			var items = new List<string>();

			foreach (var item in values.Split(','))
			{
				int number;
				if (int.TryParse(item.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
				{
					items.Add(number.ToString(CultureInfo.InvariantCulture));
				}
			}

			// No valid group gives no access.
			return items.Count > 0 ? string.Join(",", items) : "NULL";
		}
	}
}
