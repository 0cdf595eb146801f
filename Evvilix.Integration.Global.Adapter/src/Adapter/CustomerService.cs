/*
 * Exposes customer and contact operations as named message handlers that read from the session's
 * database and write through a component created from the COM server stored on the session. Read
 * handlers put their results into response body keys such as "Data", "DataReader", "Exists" and
 * "DataValue", or throw when the database is missing or a query fails. Write handlers check their
 * prerequisites in order, create and bind a component, and pass the first request row to a static
 * helper. That helper either fetches an existing record or creates one with an incremented key,
 * copies the mapped columns, and then adds or saves the record. The import-profile handlers only
 * work when the database version is above 3.20.
 */
using System;
using System.Data;
using Evvilix.Fusion.Lib;
using Evvilix.Fusion.Lib.Utils;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Data.DbModel;
using Evvilix.Sys.Lib.Data.Sql;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.Integration.Global.Adapter
{
    /// <summary>
    /// eShop Customers.
    /// </summary>
    public class CustomerService : AdapterService
    {
        /// <summary>
        /// Constructor. Enlists all the functions this service provides.
        /// </summary>
        /// <param name="server">The Kernel.</param>
        public CustomerService(IFusionServer server, GlobalAdapter parent) : base("Global.Customer", server)
        {
            // Each registration binds a message name to a handler, with "GlobalReader" given for
            // reads and "GlobalWriter" for writes. All pass true as the last argument except
            // ProfileUpdate, which leaves it to AddMethod's default. SupportImportProfile passes
            // null as the body type.
            AddMethod("GetCustomer", "GlobalReader", typeof(IMessageBody), GetCustomer, true);

            AddMethod("GetContact", "GlobalReader", typeof(IMessageBody), GetContact, true);

            AddMethod("VerifyCustomer", "GlobalReader", typeof(IMessageBody), VerifyCustomer, true);

            AddMethod("VerifyContact", "GlobalReader", typeof(IMessageBody), VerifyContact, true);

            // The anonymous delegate forwards to the instance overload that has the handler
            // signature, not to the static row helper that shares the name SaveCustomer.
            AddMethod("SaveCustomer", "GlobalWriter", typeof(IMessageBody),
                delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
                {
                    SaveCustomer(request, response, adapterService, session);
                }, true);

            AddMethod("SaveContact", "GlobalWriter", typeof(IMessageBody),
                delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
                {
                    SaveContact(request, response, adapterService, session);
                }, true);

            AddMethod("ProfileUpdate", "GlobalWriter", typeof(IMessageBody), ProfileUpdate);

            AddMethod("SupportImportProfile", "GlobalReader", null, SupportImportProfile, true);

            AddMethod("GetDeliveryAddress", "GlobalReader", typeof(IMessageBody), GetDeliveryAddress, true);

            AddMethod("GetActorValue", "GlobalReader", typeof(IMessageBody), GetActorValue, true);
        }

        #region Private methods

        /// <summary>
        /// Counts Customer rows with the requested CustomerNo and returns Exists = count &gt; 0. A
        /// missing or non-numeric CustomerNo converts to 0, so the lookup runs with number 0. A
        /// null result or -1 counts as a failed query and throws with db.LastError.
        /// </summary>
        private static void VerifyCustomer(IMessage request, IMessage response, AdapterService adapterService,
            IFusionSession session)
        {
            var db = GlobalAdapter.GetDatabase(session);
            if (db == null)
                throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);

            var sql =
                new QueryBuilder("SELECT COUNT(CustomerNo) AS Counter FROM Customer WHERE CustomerNo = @CustomerNo");

            // When WithImportProfile is true, only customers with EvvilixImportProfileNo > 0 are
            // counted, so a customer without an import profile reports Exists = false.
            if (request.Body.Get("WithImportProfile", false))
                sql.AddFilter("[EvvilixImportProfileNo] > 0");

            var count = db.ExecuteScalar(sql.ToString(), "@CustomerNo", request.Body["CustomerNo"].Convert(0));
            if (count != null && (int) count != -1)
                response.Body["Exists"] = ((int) count > 0);
            else
                throw new QueryExecutionException(db.LastError);
        }

        /// <summary>
        /// Runs the model query "qry_Customer", rendered for the current provider, with the
        /// request's Conditions added as parameters. It returns either the open reader or a paged
        /// DataTable named "Result".
        /// </summary>
        private static void GetCustomer(IMessage request, IMessage response, AdapterService adapterService,
            IFusionSession session)
        {
            var db = GlobalAdapter.GetDatabase(session);
            if (db == null)
                throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);
            // These casts from object only accept a boxed int or null. A long or string value
            // throws InvalidCastException before any query runs.
            var startRecord = (int?) request.Body["StartRecord"];
            var maxRecords = (int?) request.Body["MaxRecords"];
            var filters = request.Body["Conditions"] as FilterElements;

            var queryDef = db.Model.GetQuery("qry_Customer");
            var queryBuilder = new QueryBuilder(queryDef.GetQuery(db.Provider));
            // AddConditions extends the SQL text and returns the parameter values that GetReader
            // needs. A null Conditions value comes from the "as" cast when the key holds another
            // type.
            var args = queryBuilder.AddConditions(filters);
            var read = db.GetReader(queryBuilder.ToString(), args.ToArray());
            if (read != null)
            {
                var returnReader = (bool?) request.Body["ReturnReader"];
                // In the reader path only StartRecord is applied, by skipping rows. MaxRecords is
                // ignored, and the caller receives a reader that is still open.
                if (returnReader.HasValue && returnReader.Value)
                {
                    read.Skip(startRecord);
                    response.Body["DataReader"] = read;
                }
                else
                    response.Body["Data"] = read.GetDataTable("Result", startRecord, maxRecords);

                response.Head.ErrorCode = (int) ErrorCodes.NoError;
            }
            else
                throw new QueryExecutionException(db.LastError);
        }

        /// <summary>
        /// Checks its prerequisites in a fixed order: database, model table "Customer", then the
        /// COM server stored under session user property "VafConnection". Only Rows[0] of the Data
        /// table is saved, and any further rows are ignored. A missing or empty table throws
        /// ParameterNullException.
        /// </summary>
        private void SaveCustomer(IMessage request, IMessage response, AdapterService adapterService,
            IFusionSession session)
        {
            var db = GlobalAdapter.GetDatabase(session);
            if (db == null)
                throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);

            var table = db.Model.GetTable(GlobalTables.Customer.ToString());
            if (table == null)
                throw new GlobalAdapterException(ErrorMessages.DatabaseModelTableMissing, "Customer");

            var comServer = session.GetUserProperty("VafConnection") as ComServer;
            if (comServer == null)
                throw new ComServerException(ErrorMessages.NoCOMServer);

            var dataTable = request.Body["Data"] as DataTable;
            if (dataTable != null && dataTable.Rows.Count > 0)
            {
                var component = comServer.CreateComponent(bcSessionConstants.bcCustomer);
                if (component == null)
                    throw new GlobalAdapterException(ErrorMessages.UnableToCreateServerComponent, "BC_Customer");

                try
                {
                    // The component must have its data established and bound before the helper
                    // sets keys or fetches, so these two calls come first.
                    component.bcEstablishData();
                    component.bcBindData();
                    var customerNo =
                        (int)
                            SaveCustomer(session, component, table,
                                dataTable.Rows[0]);

                    // The helper returns -1 on any failure, so any value that is not positive
                    // becomes a SaveCustomerFailed exception carrying that value.
                    if (customerNo > 0)
                    {
                        response.Head.ErrorCode = (int) ErrorCodes.NoError;
                        response.Body["CustomerNo"] = customerNo;
                    }
                    else
                        throw new GlobalAdapterException(ErrorMessages.SaveCustomerFailed, customerNo);
                }
                finally
                {
                    // The finally block disposes the component even when the helper or the failure
                    // check throws.
                    Utilities.DisposeObject(component);
                }
            }
            else
                throw new ParameterNullException("Data", "DataTable");
        }

        /// <summary>
        /// Decides between updating and inserting by the row's CustomerNo. Example: a row with
        /// CustomerNo 0 enables defaults and increments the key. If the component then reports key
        /// 1045, that value is written back into the row, the columns are set, bcAddNew returns 0
        /// and the method returns 1045. With CustomerNo 17 and bcFetchEqual returning 0, the record
        /// is updated through bcSaveRecord and 17 is returned.
        /// </summary>
        private static int SaveCustomer(IFusionSession session, dynamic comCustomer, TableDef customer,
            DataRow row)
        {
            var numbCol = customer.GetColumnDefByName("CustomerNo");
            var columns = row.Table.Columns;
            // Starting at 0 lets an existing record skip the creation steps and go straight to the
            // column update.
            VafReturnCodes retCode = 0;

            // The number column is looked up first by its alternate name and then by its model
            // name. A row with neither returns -1 before the component is touched.
            var numbIx = columns.IndexOf(numbCol.AltName);
            if (numbIx < 0)
                numbIx = columns.IndexOf(numbCol.Name);
            if (numbIx < 0)
                return -1;

            var cusNumber = row.GetValue(numbIx).Convert(0);
            var exists = false;
            if (cusNumber > 0)
            {
                comCustomer.bcSetInt(numbCol.ColumnId.Convert(0), cusNumber);
                // If a positive number is not found, exists stays false and the record is created
                // with a new key. The number supplied in the row is then replaced.
                if (comCustomer.bcFetchEqual() == 0)
                    exists = true;
            }

            if (!exists)
            {
                retCode = (VafReturnCodes) comCustomer.bcSetDefaultValuesActive(1);
                if (retCode == 0)
                {
                    retCode = (VafReturnCodes) comCustomer.bcIncrementPrimaryKey();
                }
            }

            if (retCode == 0)
            {
                if (!exists)
                {
                    cusNumber = comCustomer.bcGetInt(comCustomer.bcGetKeyField());

                    // Writing the generated key back into the DataRow changes the caller's
                    // DataTable, so the caller can see the number assigned to the new record.
                    row.SetValue(numbIx, cusNumber);
                }

                var langMapping = GlobalAdapter.GetLanguageMappings(session);

                foreach (DataColumn col in columns)
                {
                    // The alternate name takes precedence over the model name. Columns that match
                    // neither are skipped, as is the number column, because its key is already
                    // set.
                    var cdef = customer.GetColumnDefByAltName(col.ColumnName) ??
                               customer.GetColumnDefByName(col.ColumnName);
                
                    if (cdef != null && cdef != numbCol)
                    {
                        var value = row.GetValue(col.ColumnName);

                        // A string CountryNo holds an ISO code and is replaced by the country code
                        // from the session's language mappings before it is set.
                        if (value is string && string.Equals(cdef.Name, "CountryNo", StringComparison.OrdinalIgnoreCase))
                            value = langMapping.GetCountryCodeByCountryIso(value as string);

                        //We do not update password.

                        if (!string.Equals(cdef.Name, "Password", StringComparison.OrdinalIgnoreCase))
                        {
                            // A failed column set is only logged and the loop continues. retCode
                            // is then overwritten by the add or save result, so column failures
                            // alone never make the method return -1.
                            retCode = ComServer.SetValue(comCustomer,
                                cdef.ColumnId,
                                cdef.Type, value);
                            if (retCode != 0)
                                Logging.Log(LogContent.Error,
                                    "Cannot set value '" + value + "' to column '" + cdef.Name + "'.",
                                    "Error code: " + retCode + ", Error message: " +
                                    ComServer.GetErrorMessage(comCustomer, retCode));
                        }
                    }
                }

                if (!exists)
                    retCode = (VafReturnCodes) comCustomer.bcAddNew();
                else
                    retCode = (VafReturnCodes) comCustomer.bcSaveRecord();

                if (retCode == 0)
                    return cusNumber;
            }

            // This line is reached when setting defaults, incrementing the key, or adding or
            // saving fails. The component's message text for that code is logged, and -1 signals
            // the failure to the caller.
            if (retCode != 0)
                Logging.Log(LogContent.Error, "The following error occurred while saving customer to component",
                    "Error code: " + retCode + ", Error message: " + comCustomer.bcGetMessageText((int) retCode));

            return -1;
        }

        /// <summary>
        /// Works like VerifyCustomer but on the Contact table and ContactNo, with the same
        /// WithImportProfile filter and the same failure rule.
        /// </summary>
        private static void VerifyContact(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            var db = GlobalAdapter.GetDatabase(session);
            if (db == null)
                throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);

            var sql = new QueryBuilder("SELECT COUNT(ContactNo) AS Counter FROM Contact WHERE ContactNo = @ContactNo");
            
            if (request.Body.Get("WithImportProfile", false))
                sql.AddFilter("[EvvilixImportProfileNo] > 0");
            
            var count = db.ExecuteScalar(sql.ToString(), "@ContactNo", request.Body["ContactNo"].Convert(0));
            if (count != null && (int)count != -1)
                response.Body["Exists"] = ((int)count > 0);
            else
                throw new QueryExecutionException(db.LastError);
        }

        /// <summary>
        /// Same flow as GetCustomer, using the model query "qry_Contact". In the reader path it
        /// skips rows and ignores MaxRecords in the same way.
        /// </summary>
        private static void GetContact(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            var db = GlobalAdapter.GetDatabase(session);
            if (db == null)
                throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);
            var startRecord = (int ?) request.Body["StartRecord"];
            var maxRecords = (int?)request.Body["MaxRecords"];
            var filters = request.Body["Conditions"] as FilterElements;

            var queryDef = db.Model.GetQuery("qry_Contact");
            var queryBuilder = new QueryBuilder(queryDef.GetQuery(db.Provider));
            var args = queryBuilder.AddConditions(filters);
            var read = db.GetReader(queryBuilder.ToString(), args.ToArray());
            if (read != null)
            {
                var returnReader = (bool?) request.Body["ReturnReader"];
                if (returnReader.HasValue && returnReader.Value)
                {
                    read.Skip(startRecord);
                    response.Body["DataReader"] = read;
                }
                else
                    response.Body["Data"] = read.GetDataTable("Result", startRecord, maxRecords);

                response.Head.ErrorCode = (int) ErrorCodes.NoError;
            }
            else
                throw new QueryExecutionException(db.LastError);
        }

        /// <summary>
        /// Same prerequisite order as SaveCustomer, with the Contact table and component. On
        /// success it sets only ContactNo and does not assign ErrorCode itself.
        /// </summary>
        private void SaveContact(IMessage request, IMessage response, AdapterService adapterService,
            IFusionSession session)
        {
            var db = GlobalAdapter.GetDatabase(session);
            if (db == null)
                throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);

            var table = db.Model.GetTable(GlobalTables.Contact.ToString());
            if (table == null)
                throw new GlobalAdapterException(ErrorMessages.DatabaseModelTableMissing, "Contact");

            var comServer = session.GetUserProperty("VafConnection") as ComServer;
            if (comServer == null)
                throw new ComServerException(ErrorMessages.NoCOMServer);

            var dataTable = request.Body["Data"] as DataTable;
            if (dataTable != null && dataTable.Rows.Count > 0)
            {
                var component = comServer.CreateComponent(bcSessionConstants.bcContact);
                if (component == null)
                    throw new GlobalAdapterException(ErrorMessages.UnableToCreateServerComponent, "BC_Contact");

                try
                {
                    component.bcEstablishData();
                    component.bcBindData();
                    var contactNo =
                        (int)
                            SaveContact(session, component, table,
                                dataTable.Rows[0]);

                    if (contactNo > 0)
                    {
                        response.Body["ContactNo"] = contactNo;
                    }
                    else
                        throw new GlobalAdapterException(ErrorMessages.SaveContactFailed, contactNo);
                }
                finally
                {
                    Utilities.DisposeObject(component);
                }
            }
            else
                throw new ParameterNullException("Data", typeof(DataTable).ToString());
        }

        /// <summary>
        /// Mirrors the customer row helper, using ContactNo as the key column. It has the same
        /// existing-or-new decision, the same key write-back into the row, the same CountryNo
        /// mapping and Password skip, and the same -1 result on failure.
        /// </summary>
        private static int SaveContact(IFusionSession session, dynamic comContact, TableDef contact,
            DataRow row)
        {
            var numbCol = contact.GetColumnDefByName("ContactNo");
            var columns = row.Table.Columns;
            VafReturnCodes resVafReturnCode = 0;
            
            var numbIx = columns.IndexOf(numbCol.AltName);
            if (numbIx < 0)
                numbIx = columns.IndexOf(numbCol.Name);
            if (numbIx < 0)
                return -1;

            var conNumber = row.GetValue(numbIx).Convert(0);
            var exists = false;
            if (conNumber > 0)
            {
                comContact.bcSetInt(numbCol.ColumnId.Convert(0), conNumber);
                // As with customers, a positive ContactNo that is not found leads to a new record,
                // and the supplied number in the row is replaced.
                if (comContact.bcFetchEqual() == 0)
                    exists = true;
            }

            if (!exists)
            {
                resVafReturnCode = (VafReturnCodes) comContact.bcSetDefaultValuesActive(1);
                if (resVafReturnCode == 0)
                {
                    resVafReturnCode = (VafReturnCodes) comContact.bcIncrementPrimaryKey();
                }
            }

            if (resVafReturnCode == 0)
            {
                if (!exists)
                {
                    conNumber = comContact.bcGetInt(comContact.bcGetKeyField());

                    row.SetValue(numbIx, conNumber);
                }

                var langMapping = GlobalAdapter.GetLanguageMappings(session);

                foreach (DataColumn col in columns)
                {
                    var cdef = contact.GetColumnDefByAltName(col.ColumnName) ??
                               contact.GetColumnDefByName(col.ColumnName);
                    if (cdef != null && cdef != numbCol)
                    {
                        var value = row.GetValue(col.ColumnName);

                        if (value is string && string.Equals(cdef.Name, "CountryNo", StringComparison.OrdinalIgnoreCase))
                            value = langMapping.GetCountryCodeByCountryIso(value as string);

                        //We do not update password.
                        if (!string.Equals(cdef.Name, "Password", StringComparison.OrdinalIgnoreCase))
                        {
                            resVafReturnCode = ComServer.SetValue(comContact,
                                cdef.ColumnId,
                                cdef.Type, value);
                            // Column set failures are logged and then superseded by the add or
                            // save return code below.
                            if (resVafReturnCode != 0)
                                Logging.Log(LogContent.Error,
                                    "Cannot set value '" + value + "' to column '" + cdef.Name + "'.",
                                    "Error code: " + resVafReturnCode + ", Error message: " +
                                    ComServer.GetErrorMessage(comContact, resVafReturnCode));
                        }
                    }
                }

                if (!exists)
                    resVafReturnCode = (VafReturnCodes) comContact.bcAddNew();
                else
                    resVafReturnCode = (VafReturnCodes) comContact.bcSaveRecord();

                if (resVafReturnCode == 0)
                    return conNumber;
            }

            if (resVafReturnCode != 0)
                Logging.Log(LogContent.Error, "The following error occurred while saving contact to component",
                    "Error code: " + resVafReturnCode + ", Error message: " + comContact.bcGetMessageText(
                        (int) resVafReturnCode));

            return -1;
        }

        /// <summary>
        /// Each of DeliveryAddressNo, CustomerNo and ContactNo is optional. A key that is present
        /// but does not hold a boxed int, including null, throws ParameterException naming that
        /// key. If none of the three is positive, the query runs with no filter.
        /// </summary>
        private static void GetDeliveryAddress(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            var db = GlobalAdapter.GetDatabase(session);
            if (db == null)
                throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);
            var startRecord = (int?)request.Body["StartRecord"];
            var maxRecords = (int?)request.Body["MaxRecords"];

            var contactNo = 0;
            var customerNo = 0;
            var deliveryAddressNo = 0;

            try
            {
                if (request.Body.ContainsKey("DeliveryAddressNo"))
                    deliveryAddressNo = (int) request.Body["DeliveryAddressNo"];
            }
            catch
            {
                throw new ParameterException(string.Format(ErrorMessages.InvalidParamType, typeof(int)),
                    "DeliveryAddressNo");
            }

            try
            {
                if (request.Body.ContainsKey("CustomerNo"))
                    customerNo = (int) request.Body["CustomerNo"];
            }
            catch
            {
                throw new ParameterException(string.Format(ErrorMessages.InvalidParamType, typeof (int)), "CustomerNo");
            }
            
            try
            {
                if (request.Body.ContainsKey("ContactNo"))
                    contactNo = (int)request.Body["ContactNo"];
            }
            catch
            {
                throw new ParameterException(string.Format(ErrorMessages.InvalidParamType, typeof(int)), "ContactNo");
            }
            
            var queryDef = db.Model.GetQuery("qry_DeliveryAddress");
            var builder = new QueryBuilder(queryDef.GetQuery(db.Provider));

            // Only positive int values are added as filters, so the text built into the SQL
            // contains digits only. Each filter given narrows the result further.
            if(customerNo > 0)
                builder.AddFilter("CDA.CustomerNo = " + customerNo);
            if (contactNo > 0)
                builder.AddFilter("CDA.ContactNo = " + contactNo);
            if (deliveryAddressNo > 0)
                builder.AddFilter("CDA.DeliveryAddressNo = " + deliveryAddressNo);

            var read = db.GetReader(builder.ToString());
            if (read != null)
                response.Body["Data"] = read.GetDataTable("CustomerDeliveryAddresses", startRecord, maxRecords);
            else
                throw new QueryExecutionException(db.LastError);
        }

        /// <summary>
        /// Reads one column value from Customer when CustomerNo is positive, otherwise from Contact
        /// when ContactNo is positive. If neither is positive, DataValue is set to null without any
        /// query.
        /// </summary>
        private static void GetActorValue(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            var requestBody = request.Body;

            var db = GlobalAdapter.GetDatabase(session);
            if (db == null)
                throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);

            object res = null;
            var columnName = requestBody["ColumnName"].Convert<string>(null);
            // Only word characters, dots and square brackets are allowed. For example, "Name" and
            // "[Customer].Name" pass, while "Name; x" fails because of the space and semicolon. A
            // null or empty name skips the check.
            if (!string.IsNullOrEmpty(columnName) && !System.Text.RegularExpressions.Regex.IsMatch(columnName, @"^[\w.\[\]]+$"))
                throw new ArgumentException("ColumnName is not a valid column name");
            var customerNo = requestBody["CustomerNo"].Convert(0);
            // CustomerNo takes precedence, so ContactNo is read only when CustomerNo is missing or
            // not positive.
            if (customerNo > 0)
            {
                res = db.ExecuteScalar("Customer", 
                    "@cols", columnName, 
                    "CustomerNo", customerNo);
            }
            else
            {
                var contactNo = requestBody["ContactNo"].Convert(0);

                if (contactNo > 0)
                {
                    res = db.ExecuteScalar("Contact", 
                        "@cols", columnName,
                        "ContactNo", contactNo);
                }
            }
            response.Body["DataValue"] = res;
        }

       /// <summary>
       /// For each id in Profiles, runs both the customer and the contact import-profile update,
       /// using Value (default 0) and the current local time. A missing or empty collection throws
       /// the same ImportProfileUpdateError as a failed update.
       /// </summary>
       private static void ProfileUpdate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            var db = GlobalAdapter.GetDatabase(session);
            if (db == null)
                throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);
            
            // Requires a version above 3.20. For example, 3.20 and 2.99 are rejected, while 3.21
            // and 4.0 are accepted. SupportImportProfile uses the same threshold.
            if (db.MajorVersion < 3 || (db.MajorVersion == 3 && db.MinorVersion <= 20))
                throw new GlobalAdapterException(ErrorMessages.ImportProfileNotSupported);

            var profiles = request.Body["Profiles"] as System.Collections.ICollection;
            if (profiles != null && profiles.Count > 0)
            {
                var success = true;
                var profileValue = request.Body["Value"].Convert(0); 
                // The foreach loop casts each element to int, so a collection holding other types
                // throws InvalidCastException partway through, after earlier profiles were already
                // updated.
                foreach (int profile in profiles)
                {
                    var ret = db.ExecuteNonQuery("qry_Update_Customer_Import_Profile",
                        "@Profile", profile, 
                        "@EvvilixImportProfileNo", profileValue, 
                        "@LastUpdate", DateTime.Now);

                    var ret2 = db.ExecuteNonQuery("qry_Update_Contact_Import_Profile",
                        "@Profile", profile, 
                        "@EvvilixImportProfileNo", profileValue, 
                        "@LastUpdate", DateTime.Now);

                    // A negative result from either update marks the call as failed, but the loop
                    // still updates the remaining profiles before the exception is thrown.
                    if (ret < 0 || ret2 < 0)
                        success = false;
                }

                if (success)
                    return;
            }

            throw new GlobalAdapterException(ErrorMessages.ImportProfileUpdateError);
        }

        /// <summary>
        /// Reports import-profile support through the response ErrorCode instead of throwing. It
        /// uses the same version threshold as ProfileUpdate and sets NoError when supported,
        /// otherwise 2730.
        /// </summary>
        private static void SupportImportProfile(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            var db = GlobalAdapter.GetDatabase(session);
            if (db == null)
                throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);

            response.Head.ErrorCode = db.MajorVersion > 3 || (db.MajorVersion == 3 && db.MinorVersion > 20) ? 
                (int) ErrorCodes.NoError:
                2730;
        }
        #endregion
    }
}
