using System.Data;
using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Data.Sql;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;

namespace Evvilix.Integration.Global.Adapter
{
    /// <summary>
    /// Import profile service for the <see cref="GlobalAdapter"/>.
    /// </summary>
    public class ImportProfileService : AdapterService
    {
        /// <summary>
        /// Constructor of the <see cref="ImportProfileService"/>.
        /// </summary>
        /// <param name="server">
        /// The reference to the <see cref="IFusionServer"/> object.
        /// </param>
        /// <param name="parent">
        /// The reference to the <see cref="GlobalAdapter"/>.
        /// </param>
        public ImportProfileService(IFusionServer server, GlobalAdapter parent)
            : base("Global.ImportProfile", server)
        {
            // Reading needs the GlobalReader role, while saving and deleting need GlobalWriter.
            AddMethod("GetImportProfiles", "GlobalReader", null,
                delegate (IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
                { GetImportProfiles(request, response, adapterService, session); }
                , true);
            AddMethod("SaveImportProfiles", "GlobalWriter", typeof(IMessageBody),
                delegate (IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
                { SaveImportProfiles(request, response, adapterService, session); }
                , true);
            AddMethod("DeleteImportProfiles", "GlobalWriter", typeof(IMessageBody),
                delegate (IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
                { DeleteImportProfiles(request, response, adapterService, session); }
                , true);
        }

        /// <summary>
        /// Gets the stored import profiles.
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
        private static void GetImportProfiles(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            Database db = GlobalAdapter.GetDatabase(session);
            if (db == null)
            {
                throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);
            }
            // Import profiles need a database version above 3.20, meaning 3.21 or any major
            // version from 4 on. Older versions raise ImportProfileNotSupported, and the same
            // check guards all three methods.
            if (db.MajorVersion > 3 || (db.MajorVersion == 3 && db.MinorVersion > 20))
            {
                int? startRecord = (int?)request.Body["StartRecord"];
                int? maxRecords = (int?)request.Body["MaxRecords"];
                // Optional "params" go to the reader unchanged. A value that is not an object
                // array becomes null.
                object[] conditionParams = request.Body["params"] as object[];
                Reader reader = db.GetReader("EvvilixImportProfile", conditionParams);
                if (reader != null)
                {
                    // Paging is applied when the table is built from the reader, not in the query
                    // itself.
                    response.Body["Data"] = reader.GetDataTable("EvvilixImportProfile", startRecord, maxRecords);
                    response.Head.ErrorCode = 0;
                }
                else
                {
                    throw new QueryExecutionException(db.LastError);
                }
            }
            else
            {
                throw new GlobalAdapterException(ErrorMessages.ImportProfileNotSupported);
            }
        }

        /// <summary>
        /// Saves import profiles stored in the data table defined in the message body.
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
        private void SaveImportProfiles(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            Database db = GlobalAdapter.GetDatabase(session);
            if (db == null)
            {
                throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);
            }
            if (db.MajorVersion > 3 || (db.MajorVersion == 3 && db.MinorVersion > 20))
            {
                // A value that is not a DataTable throws InvalidCastException. A null or empty
                // table leaves the response without Data and its error code unset.
                DataTable dt = (DataTable)request.Body["Data"];

                if (dt != null && dt.Rows.Count > 0)
                {
                    Writer writer = db.GetWriter("EvvilixImportProfile");

                    foreach (DataRow dr in dt.Rows)
                    {
                        // The column index is looked up for every row and is used both to read the
                        // key and to decide whether the row is processed.
                        int index = dt.Columns.IndexOf("EvvilixImportProfileNo");
						int profileNo = dr.GetValue(index).Convert<int>(int.MinValue, null);

						// Rows that fail this check are skipped, get a row error and are written
						// to the audit log with the converted key. The key is int.MinValue when
						// conversion fails.
						if (index < 0)
						{
							dr.RowError = "Primary key column 'EvvilixImportProfileNo' is missing or invalid";
							Logging.Log(Evvilix.Sys.Lib.Log.LogContent.Audit, dr.RowError, profileNo);
							continue;
						}

						writer.Row = dr;
						// Each row is saved on its own. A failure marks only that row and the loop
						// carries on, so the returned table reports the outcome row by row.
						if (writer.Save())
						{
							// Any error the row arrived with is cleared, so the caller sees only
							// the result of this save.
							dr.RowError = string.Empty;
						}
						else
						{
							dr.RowError = "INSERT/UPDATE failed";
						}
						
                    }

                    // The same table is returned with a RowError on each failed or skipped row.
                    // AcceptChanges is not called, so row states stay as they were sent.
                    response.Body["Data"] = dt;
                }
            }
            else
            {
                throw new GlobalAdapterException(ErrorMessages.ImportProfileNotSupported);
            }
        }

        /// <summary>
        /// Deletes import profiles defined in the data table in the message body.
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
        private void DeleteImportProfiles(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            Database db = GlobalAdapter.GetDatabase(session);
            if (db == null)
            {
                throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);
            }
            if (db.MajorVersion > 3 || (db.MajorVersion == 3 && db.MinorVersion > 20))
            {
                DataTable dt = (DataTable)request.Body["Data"];

                if (dt != null && dt.Rows.Count > 0)
                {
                    Writer writer = db.GetWriter("EvvilixImportProfile");

                    foreach (DataRow dr in dt.Rows)
                    {
                        // Despite its name, this holds the column position, not the profile
                        // number; the key value is read into id.
                        int profileNo = dt.Columns.IndexOf("EvvilixImportProfileNo");
						int id = dr.GetValue(profileNo).Convert<int>(int.MinValue, null);

						// Skipped rows keep their row state and get an error plus an audit entry,
						// as in SaveImportProfiles.
						if (profileNo < 0)
						{
							dr.RowError = "Primary key column 'EvvilixImportProfileNo' is missing or invalid";
							Logging.Log(Evvilix.Sys.Lib.Log.LogContent.Audit, dr.RowError, id);
							continue;
						}

						writer.Row = dr;
                        // A failed delete leaves the row in the table, marked, as in SaveImportProfiles.
                        if (!writer.Delete())
                        {
                            dr.RowError = "DELETE failed";
                        }
                    }

                    // AcceptChanges runs once, after every delete has been issued, and commits the
                    // row states of the table sent back; a failed row keeps its error.
                    dt.AcceptChanges();
                    response.Body["Data"] = dt;
                }
            }
            else
            {
                throw new GlobalAdapterException(ErrorMessages.ImportProfileNotSupported);
            }
        }
    }
}
