/*
 * Registers one ExecuteQuery operation on the adapter service and runs the SQL text from a request
 * against the session's database. The handler reads Query, optional Parameters and an optional
 * Limit from the request body, then returns the rows as a data table named Result. A missing or
 * empty query sets error code 1 on the response instead of throwing. A null reader counts as a
 * failure: each parameter is logged, then an exception carrying the database's last error is
 * thrown.
 */
using System;
using System.Collections.Generic;
using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;

namespace Evvilix.Integration.Global.Adapter.Services
{
	public class DatabaseService : AdapterService
	{
        public DatabaseService(IFusionServer server, GlobalAdapter parent) : base("Global.Database", server)
        {
            AddMethod("ExecuteQuery", (string)null, typeof(IMessageBody), (request, response, adapterService, session) => ExecuteQuery(request, response, adapterService, session), false);
        }
        private static void ExecuteQuery(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            Database database = GlobalAdapter.GetDatabase(session);
            string query = request.Body["Query"].Convert<string>();
            if (string.IsNullOrEmpty(query))
            {
                response.Head.ErrorCode = 1;
                response.Head.ErrorMessage = "Query is missing";
                return;
            }
            List<object> parameters = request.Body["Parameters"] as List<object>;
            // Only a positive Limit is passed on; zero, a negative value or no value means no row
            // limit.
            bool flag = (request.Body["Limit"] != null) && (request.Body["Limit"].Convert<int>() > 0);
            int? limit = flag ? new int?(request.Body["Limit"].Convert<int>()) : null;
            // A null parameter list stays null through the conditional ToArray call.
            using (Reader reader = database.GetReader(limit, query, parameters?.ToArray()))
            {
                if (reader != null)
                {
                    response.Body["Result"] = reader.GetDataTable("Result");
                    return;
                }
                if (parameters != null)
                {
                    foreach (object obj in parameters)
                    {
                        Logging.LogError(Severity.Error, string.Format("SQL Parameter {0}", obj), Array.Empty<object>());
                    }
                }
                throw new QueryExecutionException(database.LastError);
            }
        }
    }
}
