/*
 * Registers one ExecuteQuery message handler, which runs a caller-supplied SQL query against the
 * session's database and returns the rows as a table named Result. The caller may also send
 * positional parameters and a row limit.
 */
using System;
using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Utils;
using Evvilix.Sys.Lib.Globalization;

namespace Evvilix.Integration.Business.Adapter
{
	public class DatabaseService : AdapterService
	{
		public DatabaseService(IFusionServer server, BusinessAdapter parent) : base("Business.Database", server)
		{
			AddMethod("ExecuteQuery", null, typeof(IMessageBody), (request, response, adapterService, session) => ExecuteQuery(request, response, adapterService, session));
		}

		private static void ExecuteQuery(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
		{
			var database = BusinessAdapter.GetDatabase(session);
			string query = request.Body["Query"].Convert<string>();

			// An empty or missing query is reported through error code 1 in the response head
			// rather than by an exception, and the body gets no Result.
			if (string.IsNullOrEmpty(query))
			{
				response.Head.ErrorCode = 1;
				response.Head.ErrorMessage = "Query is missing";
				return;
			}

			// Parameters must arrive as a List<object>; any other type yields null, so the query
			// then runs without parameters.
			var parameters = request.Body["Parameters"] as System.Collections.Generic.List<object>;
			// Only a positive Limit is passed on; for example, a Limit of 0 or -5 becomes null,
			// meaning no limit.
			int? limit = request.Body["Limit"] != null && request.Body["Limit"].Convert<int>() > 0 ? request.Body["Limit"]?.Convert<int>() : null;

			using (var reader = database.GetReader(limit, query, parameters?.ToArray()))
			{
				if (reader != null)
				{
					response.Body["Result"] = reader.GetDataTable("Result");
				}
				else
				{
					// A null reader means the query failed, so the database's last error travels
					// in the exception.
					throw new QueryExecutionException(database.LastError);
				}
			}
		}
	}
}
