using System.Collections.Generic;
using System.Data;
using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Data.Sql;
using Evvilix.Sys.Lib.Messaging;

namespace Evvilix.Integration.Global.Adapter
{
    /// <summary>
    /// Document service for the <see cref="GlobalAdapter"/>.
    /// </summary>
    public class DocumentService : AdapterService
    {
        /// <summary>
        /// Constructor of the <see cref="DocumentService"/>.
        /// </summary>
        /// <param name="server">
        /// The reference to the <see cref="IFusionServer"/> object.
        /// </param>
        /// <param name="parent">
        /// The reference to the <see cref="GlobalAdapter"/>.
        /// </param>
        public DocumentService(IFusionServer server, GlobalAdapter parent) : base("Global.Document", server)
        {
            // GetLinkedDocuments is registered with no role name, unlike the import profile
            // methods, which name a reader or writer role.
            AddMethod("GetLinkedDocuments", null, typeof(IMessageBody), 
                delegate (IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
                { GetLinkedDocuments(request, response, adapterService, session); }
                , true);
        }

        /// <summary>
        /// Gets linked documents.
        /// </summary>
        /// <param name="request">
        /// The incoming <see cref="IMessage"/> object.
        /// </param>
        /// <param name="response">
        /// The outgoing <see cref="IMessage"/> object.
        /// </param>
        /// <param name="adapterService">
        /// The reference to the calling <see cref="AdapterService"/> object.
        /// </param>
        /// <param name="session">
        /// The reference to the <see cref="IFusionSession"/> object related to the external system connection.
        /// </param>
        private static void GetLinkedDocuments(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            FilterElements conditions;
            Database db = GlobalAdapter.GetDatabase(session);
            if (db == null)
            {
                throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);
            }
            // Both paging values may be absent; they stay nullable and are passed on unchanged.
            int? startRecord = (int?)request.Body["StartRecord"];
            int? maxRecords = (int?)request.Body["MaxRecords"];
            string documentPrefix = request.Body["DocumentPrefix"] as string;
            conditions = request.Body["Conditions"] as FilterElements;
            string qry = db.Model.GetQuery("qry_Document_Link", db.Provider);
            QueryBuilder queryBuilder = new QueryBuilder(qry);
            // Add document prefix to conditions.
            if (!string.IsNullOrEmpty(documentPrefix))
            {
                if (conditions == null)
                {
                    conditions = new FilterElements();
                }
                // The prefix becomes a LIKE pattern on Name, so "INV" matches "INV-001". It is
                // added after any conditions the caller sent, and a condition list is created when
                // none was sent.
                conditions.Add(new FilterCondition("Name", "LIKE", documentPrefix + "%"));
            }
            // Add conditions to query.
            List<object> conditionParams = queryBuilder.AddConditions(conditions);
            // Every "dbo." in the built query is replaced by the bracketed database owner, so the
            // stored query must qualify its tables with "dbo." for this to take effect.
            string finalQry = queryBuilder.ToString().Replace("dbo.", "[" + db.Owner + "].");
            // Execute query.
            Reader reader = db.GetReader(startRecord + maxRecords, finalQry, conditionParams.ToArray());
            if (reader != null)
            {
                DataTable dt = reader.GetDataTable("DocumentLink", startRecord, maxRecords);
                // table is null means no data available.
                if (dt != null && dt.Rows.Count > 0)
                {
                    // Only an explicit true turns on the file check. A null or false value keeps
                    // every row.
                    if ((bool?)request.Body["CheckExistFiles"] == true)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            string path = dr.GetValue("Path") as string;
                            if (!Evvilix.Sys.Lib.Utils.FileUtil.FileExist(path))
                            {
                                // Delete only marks the row. The AcceptChanges below removes
                                // marked rows from the table sent back.
                                dr.Delete();
                            }
                        }
                    }
                    dt.AcceptChanges();
                }
                response.Head.ErrorCode = 0;
                // Data may be null or empty when nothing matched, and this still counts as
                // success.
                response.Body["Data"] = dt;
            }
            else
            {
                throw new QueryExecutionException(db.LastError);
            }
        }
    }
}
