/*
 * Handles actor requests for the customer service. Every handler gets the session database through
 * BusinessAdapter.GetDatabase and throws when the database, the Actor model table or a required
 * parameter is missing. Read handlers fill response.Body and set NoError. EdiSaveActor instead
 * writes one EDI import file per input row, built by GenerateEdi from the Actor column definitions
 * through _GetValue and _FormatForEdi. The static lock field serializes the ActNo allocation done
 * when contacts are inserted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;

using Evvilix.Fusion.Lib;
using Evvilix.Fusion.Lib.Configuration;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Data.DbModel;
using Evvilix.Sys.Lib.Data.Sql;
using Evvilix.Sys.Lib.Globalization;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.Integration.Business.Adapter
{
    ///<summary>
    /// This class implements eCommerce methods for handling customer and contact data.
    ///</summary>
    public partial class CustomerService : AdapterService
    {
        #region Methods

        #region Special methods
        /// <summary>
        /// Writes each row of Data to its own EDI file and throws only after all rows were tried,
        /// with one exception carrying every failed row's message. CreateNew must be a boxed bool;
        /// a null or any other type is reported as missing. The response is left untouched on
        /// success.
        /// </summary>
        private void EdiSaveActor(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            Database database = BusinessAdapter.GetDatabase(session);
            if (database == null)
            {
                throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);
            }

            TableDef actorDef = database.Model.GetTable("Actor");
            if (actorDef == null)
            {
                throw new BusinessAdapterException(ErrorMessages.DatabaseModelTableMissing, "Actor");
            }

            DataTable customerDataTable = request.Body["Data"] as DataTable;
            if (customerDataTable == null)
            {
                throw new ParameterNullException("Data", typeof(DataTable));
            }

            object createNew = request.Body["CreateNew"];
            if (createNew == null || createNew.GetType() != typeof(bool))
            {
                throw new ParameterNullException("CreateNew", typeof(bool));
            }

            // get Edi path 
            string path0 = request.Body["EdiPath0"] as string;
            string path1 = request.Body["EdiPath1"] as string;
            // The import folder is the company folder's IMPORTS subfolder under EdiPath0 if that
            // exists, else under EdiPath1, else under the current directory. Only that last
            // fallback is created here, so either configured path must already exist to be used.
            string path = string.Format("{0}\\IMPORTS", session["BusinessCompany"]);

            path0 = FileUtil.JoinPath(path0, path);
            if (!Directory.Exists(path0))
            {
                path1 = FileUtil.JoinPath(path1, path);
                if (!Directory.Exists(path1))
                {
                    Logging.Log(LogContent.Detail,
                        "Unable to find the following directories.",
                        path0 + "\n" + path1);
                    path1 = FileUtil.JoinPath(Directory.GetCurrentDirectory(), path);
                    Logging.Log(LogContent.Info,
                        "The import file is created under " + path1);
                    Directory.CreateDirectory(path1);
                }
                path = path1;
            }
            else
            {
                path = path0;
            }

            // The start tick count grows by one per row to keep file names unique within one call:
            // ticks 1000 gives import(1000).edi, then import(1001).edi and so on.
            long ticks = DateTime.Now.Ticks;
            // Stays true while every row succeeds. A null EDI result or any exception for a row
            // sets it false, which triggers the exception after the loop.
            bool error = true;
            StringBuilder errorMsg = new StringBuilder();
            foreach (DataRow customerDataRow in customerDataTable.Rows)
            {
                string fileName = FileUtil.JoinPath(path, "import(" + (ticks++) + ").edi");
                string ediContent = null;
                try
                {
                    // Any exception from GenerateEdi or from the file write lands in the catch
                    // below and skips only this row.
                    ediContent = GenerateEdi(customerDataRow,
                        session["BusinessCompany"] as string,
                        (bool)createNew,
                        actorDef);

                    if (ediContent != null)
                    {
                        using (StreamWriter sw = new StreamWriter(fileName, false, Encoding.Default, 1024))
                        {
                            sw.Write(ediContent);
                            sw.Flush();
                        }
                    }
                    else
                    {
                        string errorMessage = "Cannot generate edi content for " + customerDataRow;
                        Logging.Log(LogContent.Error, errorMessage);
                        errorMsg.Append(errorMessage + "\r\n");
                        error = false;
                    }
                }
                catch (Exception ex)
                {
                    string errorMessage = "Export failed. Unable to create the following file " + fileName;
                    Logging.Log(LogContent.Error, errorMessage, ex);
                    // ediContent is still null when GenerateEdi itself threw, so the dump then
                    // holds no EDI text.
                    Logging.Log(LogContent.Error, "Edi content dump:", ediContent);
                    errorMsg.Append(errorMessage + "\r\n");
                    error = false;
                }
            }

            if (!error)
            {
                throw new BusinessAdapterException(errorMsg.ToString());
            }
        }

        /// <summary>
        /// Returns an empty DataTable structured according to the Actor table of the database model.
        /// </summary>
        /// <param name="request">An <see cref="IMessage"/> instance that is not used</param>
        /// <param name="response">An <see cref="IMessage"/> instance the body of which is used to store the result</param>
        /// <param name="adapterService">The adapter service handling the call</param>
        /// <param name="session">An <see cref="IFusionSession"/> instance being used to get the database</param>
        private static void GetActorTable(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            Database database = BusinessAdapter.GetDatabase(session);
            if (database == null)
            {
                throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);
            }

            TableDef actorDef = database.Model.GetTable("Actor");
            if (actorDef == null)
            {
                throw new BusinessAdapterException(ErrorMessages.DatabaseModelTableMissing, "Actor");
            }

            BrowseDataTable actorTable = new BrowseDataTable(database.CreateDataTable("Actor"));
            // When SourceTable is null nothing is written, so the response's error code keeps its
            // earlier value.
            if (actorTable.SourceTable != null)
            {
                response.Body["Data"] = actorTable.SourceTable;
                response.Head.ErrorCode = FusionError.NoError;
            }
        }

        /// <summary>
        /// Sets the import export group of every listed profile to Value, stamping the change date,
        /// time and milliseconds. The same ImportProfileUpdateError is thrown when Profiles is
        /// missing or empty and when any update returns a negative count. All profiles are still
        /// tried after a failure, and earlier updates are not undone here.
        /// </summary>
        private static void ProfileUpdate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            Database database = BusinessAdapter.GetDatabase(session);
            if (database == null)
            {
                throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);
            }

            ICollection profiles = request.Body["Profiles"] as ICollection;
            if (profiles != null && profiles.Count > 0)
            {
                DateTime now = DateTime.Now;
                int value = request.Body["Value"].Convert<int>(0);

                int cdt = now.ToBusinessDate();
                int ctim = now.ToBusinessTime();
                // Milliseconds since midnight, truncated: 13:45:10.250 gives 46800000 + 2700000 +
                // 10250 = 49510250.
                int ctimms = (int)Math.Truncate(now.Subtract(now.Date).TotalMilliseconds);

                bool success = true;
                // Each element is unboxed to int, so a collection holding another type throws
                // InvalidCastException.
                foreach (int profile in profiles)
                {
                    if (database.ExecuteNonQuery("qry_Update_Actor_Import_Profile",
                            "@Profile", profile,
                            "@ExtExportGroup", value,
                            "@ChangedDate", cdt,
                            "@ChangedTime", ctim,
                            "@ChangedTimeMillisec", ctimms,
                            "@ChangedBy", "evvilix") < 0)
                    {
                        success = false;
                    }
                }

                if (success)
                    return;
            }

            throw new BusinessAdapterException(ErrorMessages.ImportProfileUpdateError);
        }

        /// <summary>
        /// Only reports success; the request is not read.
        /// </summary>
        private static void SupportImportProfile(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            response.Head.ErrorCode = FusionError.NoError;
        }
        #endregion

        #region Read
        /// <summary>
        /// Puts one Actor column value, chosen by ColumnName, into DataValue. It is looked up by
        /// CustomerNo when that is positive, else by ContactNo when that is positive, else
        /// DataValue is null.
        /// </summary>
        private static void GetActorValue(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            IMessageBody body = request.Body;
            Database database = BusinessAdapter.GetDatabase(session);
            if (database == null)
            {
                throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);
            }

            object dataValue = null;
            // A null ColumnName skips the pattern check below. The pattern accepts letters,
            // digits, underscores and dots, so Actor.Nm passes and a name containing a space or
            // semicolon throws.
            string colname = body["ColumnName"].Convert<string>(null);
            // The column name is placed in the SQL text, so only plain column names are allowed
            if (colname != null && !System.Text.RegularExpressions.Regex.IsMatch(colname, @"^[A-Za-z0-9_.]+$"))
                throw new ArgumentException("ColumnName is not a valid column name");

            int customerNo = body["CustomerNo"].Convert<int>(0);
            if (customerNo > 0)
            {
                // The customer number wins; ContactNo is read only when CustomerNo is missing or
                // not positive.
                dataValue = database.ExecuteScalar("Actor", "@cols", colname, "CustNo", customerNo);
            }
            else
            {
                int contactNo = body["ContactNo"].Convert<int>(0);
                if (contactNo > 0)
                {
                    dataValue = database.ExecuteScalar("Actor", "@cols", colname, "ActNo", contactNo);
                }
            }

            response.Body["DataValue"] = dataValue;
        }

        /// <summary>
        /// Reads delivery addresses through qry_DeliveryAddress, optionally narrowed to one actor
        /// and one delivery address, and pages them with StartRecord and MaxRecords. For each row
        /// it sets DeliveryCulture to the ISO code of the row's DeliveryLanguage.
        /// </summary>
        private static void GetDeliveryAddress(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            Database database = BusinessAdapter.GetDatabase(session);
            if (database == null)
            {
                throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);
            }

            LanguageMappings langMap = BusinessAdapter.GetLanguageMappings(session);

            int? startRecord = (int?)request.Body["StartRecord"];
            int? maxRecords = (int?)request.Body["MaxRecords"];
            int actorNo = 0;
            int delAdNo = 0;
            // A present but non-int DeliveryAddressNo fails the unboxing cast and is reported as a
            // ParameterException naming that parameter; ActorNo below works the same way.
            try
            {
                if (request.Body["DeliveryAddressNo"] != null)
                {
                    delAdNo = (int)request.Body["DeliveryAddressNo"];
                }
            }
            catch
            {
                throw new ParameterException(string.Format(ErrorMessages.InvalidParamType, typeof(int)), "DeliveryAddressNo");
            }

            try
            {
                if (request.Body["ActorNo"] != null)
                {
                    actorNo = (int)request.Body["ActorNo"];
                }
            }
            catch
            {
                throw new ParameterException(string.Format(ErrorMessages.InvalidParamType, typeof(int)), "ActorNo");
            }

            QueryDef queryDef = database.Model.GetQuery("qry_DeliveryAddress");
            QueryBuilder qb = new QueryBuilder(queryDef.GetQuery(database.Provider));
            // A zero or negative number adds no filter, so with neither given every delivery
            // address is read. The values are ints, so the concatenated filter text holds only
            // digits and a sign.
            if (actorNo > 0)
            {
                qb.AddFilter("DelAd.ActNo = " + actorNo);
            }
            if (delAdNo > 0)
            {
                qb.AddFilter("DelAd.DelActNo = " + delAdNo);
            }

            using (Reader reader = database.GetReader(qb.ToString()))
            {
                if (reader != null)
                {
                    DataTable dataTable = reader.GetDataTable("CustomerDeliveryAddresses", startRecord, maxRecords);
                    if (dataTable != null)
                    {
                        foreach (DataRow dataRow in dataTable.Rows)
                        {
                            object deliveryLanguageCode = dataRow.GetValue("DeliveryLanguage");
                            string deliveryLanguageISO = langMap.GetLanguageIsoByLanguageCode(deliveryLanguageCode);
                            dataRow.SetValue("DeliveryCulture", deliveryLanguageISO, true);
                        }
                    }

                    response.Body["Data"] = dataTable;
                    response.Head.ErrorCode = FusionError.NoError;
                }
                else
                {
                    // A null reader means the query failed, and the database's LastError is passed
                    // to the exception.
                    throw new QueryExecutionException(database.LastError);
                }
            }
        }
        #endregion

        #region Helper methods
        /// <summary>
        /// Builds the EDI text for one row: a header naming the company, a key list naming Actor
        /// columns, and a values line of quoted values in the same order. The first key identifies
        /// the actor. For a new actor it is LiaAct when that is positive, otherwise CustNo:Add with
        /// value 0. For an existing actor it is =CustNo when CustNo is positive or LiaAct is not,
        /// otherwise ActNo. A null row gives null.
        /// </summary>
        private string GenerateEdi(DataRow row, string company, bool newActor, TableDef actor)
        {
            // This function translates a row into EDI format.
            if (row == null) return null;
            StringBuilder keys = new StringBuilder();
            StringBuilder values = new StringBuilder();

            // Substring(1) drops the first character of the company, so X123 is written as 123. A
            // null or empty company throws here, and the caller's catch then reports the row.
            keys.AppendFormat("@FIRM_BEGIN ({0})\r\n@IMPORT_METHOD (1)\r\n@Actor(", company.Substring(1));

            int actNo = (int)_GetValue(row, actor.GetColumnDef("ActNo"));
            int liaAct = (int)_GetValue(row, actor.GetColumnDef("LiaAct"));
            int custNo = (int)_GetValue(row, actor.GetColumnDef("CustNo"));
            string check;

            if (newActor)
            {
                if (liaAct > 0)
                {
                    check = "LiaAct";
                    keys.Append("LiaAct");
                    values.Append(_FormatForEdi(liaAct));
                }
                else
                {
                    check = "CustNo";
                    keys.Append("CustNo:Add");
                    values.Append(_FormatForEdi(0));
                }
            }
            else if (custNo > 0 || liaAct <= 0)
            {
                check = "CustNo";
                keys.Append("=CustNo");
                values.Append(_FormatForEdi(custNo));
            }
            else if (liaAct > 0)
            {
                check = "ActNo";
                keys.Append("ActNo");
                values.Append(_FormatForEdi(actNo));
            }
            else
            {
                Logging.Log(LogContent.Detail, string.Format("Transaction Type \"EDIT\". The user with ActorNo={0}, ParentActorNo={1}, CustomerNo={2} cannot be exported to Business.", actNo, liaAct, custNo));
                return null;
            }

            keys.Append(", ");
            values.Append(" ");

            // Every input column known to the Actor model is written, except the column already
            // used as the first key, so no key appears twice. Columns unknown to the model are
            // dropped.
            foreach (DataColumn column in row.Table.Columns)
            {
                ColumnDef columnDef = actor.GetColumnDef(column.ColumnName);
                if (columnDef != null && columnDef.Name != check)
                {
                    string value = _FormatForEdi(_GetValue(row, columnDef));
                    keys.Append(columnDef.Name);
                    keys.Append(", ");
                    values.Append(value);
                    values.Append(" ");
                }
            }

            // Cuts the trailing comma and space from the keys before closing the list. With key
            // CustNo and input columns CustNo, ActNo and Nm, the result is @Actor(=CustNo, ActNo,
            // Nm) on one line, then the quoted values 5, 12 and Smith separated by spaces, with a
            // trailing space.
            return (keys.ToString(0, keys.Length - 2) + ")\r\n") + values;
        }

        /// <summary>
        /// Wraps a value in double quotes and escapes inner quotes with a backslash, so a"b becomes
        /// "a\"b". Null is converted with an empty-string default and so becomes a pair of empty
        /// quotes.
        /// </summary>
        private static string _FormatForEdi(object obj)
        {
            string str = obj.Convert<string>(string.Empty);
            if (str.Length > 0)
            {
                str = str.Replace("\"", "\\\"");
            }
            return "\"" + str + "\"";
        }

        /// <summary>
        /// Reads the row's value for a model column, looking first under the column's AltName and
        /// then under its Name. When neither column exists, or the value is null or DBNull, it uses
        /// the type's GetBaseValue result. Otherwise it converts the value to the column type with
        /// the invariant culture, and a failed conversion keeps the raw value. DateTime columns end
        /// as business dates. A null ColumnDef gives null.
        /// </summary>
        private static object _GetValue(DataRow row, ColumnDef column)
        {
            object value = null;
            if (column != null)
            {
                int targetIndex = row.Table.Columns.IndexOf(column.AltName);
                if (targetIndex < 0)
                {
                    targetIndex = row.Table.Columns.IndexOf(column.Name);
                }
                if (targetIndex >= 0)
                {
                    value = row[targetIndex];
                }
                Type type = column.Type;
                try
                {
                    if (value == null || value == DBNull.Value)
                        value = type.GetBaseValue();
                    else
                        if (type != null && type != value.GetType())
                            value = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                }
                catch { }

                // Convert DateTime to business date.
                if (type == typeof(DateTime))
                {
                    value = ((DateTime)value).ToBusinessDate();
                }
            }
            return value;
        }
        #endregion

        internal static BrowseDataTable GetEmptyActorTable(Database db)
        {
            // The table is built according to the Actor table of the database model.
            return new BrowseDataTable(db.CreateDataTable("Actor"));
        }

        /// <summary>
        /// Static, so shared by all instances and threads of the process. SaveContact holds it from
        /// reading the highest ActNo until its insert finishes, so two inserts here cannot take the
        /// same number in between.
        /// </summary>
        private static object _getMaxActNoCustNoLock = new object();
        #endregion
    }
}
