/*
 * Verifies, reads and saves contacts, which are Actor rows with a positive LiaAct parent.
 * VerifyContact counts matching rows. GetContact extends qry_Contact with optional invoice and
 * delivery joins and returns either an open reader or a paged table with ISO culture and country
 * columns added. SaveContact maps the first input row onto an empty model-shaped Actor row and
 * converts culture, country and date values. It then inserts or updates the row in a transaction
 * on a copy of the session database, with up to three attempts.
 */
using System;
using System.Data;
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
using System.Collections.Generic;

namespace Evvilix.Integration.Business.Adapter
{
    /// <summary>
    /// Summary description for CustomerService.
    /// </summary>
    public partial class CustomerService : AdapterService
    {
        #region Methods

        #region Verify
        /// <summary>
        /// Sets Exists to whether a contact with ContactNo exists. AllowCustomer false limits the
        /// count to rows without a customer number, and WithImportProfile true limits it to rows
        /// with a positive ExtExpGr.
        /// </summary>
        private static void VerifyContact(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            Database database = BusinessAdapter.GetDatabase(session);
            if (database == null)
            {
                throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);
            }

            // -1 is the missing marker, so an explicit ContactNo of -1 is also rejected as
            // missing.
            int contactNo = request.Body["ContactNo"].Convert<int>(-1);
            if (contactNo == -1)
            {
                throw new ParameterNullException("ContactNo", typeof(int));
            }

            QueryBuilder qb = new QueryBuilder("SELECT COUNT(ActNo) AS Counter FROM Actor WHERE Actor.[LiaAct] > 0 AND Actor.[ActNo] = @ContactNo");
            if (!request.Body.Get("AllowCustomer", true))
            {
                qb.AddFilter("Actor.[CustNo] = 0");
            }
            if (request.Body.Get("WithImportProfile", false))
            {
                qb.AddFilter("[ExtExpGr] > 0");
            }

            object obj = database.ExecuteScalar(qb.ToString(), "@ContactNo", contactNo);
            // A null or -1 result is treated as a failed query. Otherwise the count is unboxed as
            // int, and any positive count means the contact exists.
            if (obj != null && (int)obj != -1)
            {
                response.Body["Exists"] = ((int)obj > 0);
            }
            else
            {
                throw new QueryExecutionException(database.LastError);
            }
        }
        #endregion

        #region Read
        /// <summary>
        /// Returns contacts matching the Conditions filter. InvoiceAddress and DeliveryAddress add
        /// columns from the invoice customer and the delivery actor through left joins, so contacts
        /// without them still appear, with nulls. AllowCustomer false excludes rows that have a
        /// customer number.
        /// </summary>
        private static void GetContact(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            Database database = BusinessAdapter.GetDatabase(session);
            if (database == null)
            {
                throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);
            }

            int? startRecord = (int?)request.Body["StartRecord"];
            int? maxRecords = (int?)request.Body["MaxRecords"];
            FilterElements conditions = request.Body["Conditions"] as FilterElements;

            QueryDef queryDef = database.Model.GetQuery("qry_Contact");
            QueryBuilder qb = new QueryBuilder(queryDef.GetQuery(database.Provider));
            if (request.Body.Get("InvoiceAddress", false))
            {
                qb.AddToSelect("ActorInvoice.Nm", "InvName");
                qb.AddToSelect("ActorInvoice.Ad1", "InvAddress1");
                qb.AddToSelect("ActorInvoice.Ad2", "InvAddress2");
                qb.AddToSelect("ActorInvoice.Ad3", "InvAddress3");
                qb.AddToSelect("ActorInvoice.Ad4", "InvAddress4");
                qb.AddToSelect("ActorInvoice.PNo", "InvZipCode");
                qb.AddToSelect("ActorInvoice.PArea", "InvCity");
                qb.AddToSelect("ActorInvoice.Ctry", "InvCountryNo");
                qb.AddToSelect("ActorInvoice.Phone", "InvPhone");
                qb.AddToSelect("ActorInvoice.MailAd", "InvEmail");
                qb.AddToSelect("ActorInvoice.Lang", "InvLanguage");

                // The > 0 condition keeps a zero InvoCust from matching actors whose CustNo is
                // also zero.
                qb.AddToFrom(
                    " LEFT OUTER JOIN Actor [ActorInvoice] ON Actor.InvoCust = ActorInvoice.CustNo AND Actor.InvoCust > 0\r\n");
            }
            if (request.Body.Get("DeliveryAddress", false))
            {
                qb.AddToSelect("ActorDelAd.Nm", "DelName");
                qb.AddToSelect("ActorDelAd.Ad1", "DelAddress1");
                qb.AddToSelect("ActorDelAd.Ad2", "DelAddress2");
                qb.AddToSelect("ActorDelAd.Ad3", "DelAddress3");
                qb.AddToSelect("ActorDelAd.Ad4", "DelAddress4");
                qb.AddToSelect("ActorDelAd.PNo", "DelZipCode");
                qb.AddToSelect("ActorDelAd.PArea", "DelCity");
                qb.AddToSelect("ActorDelAd.Ctry", "DelCountryNo");
                qb.AddToSelect("ActorDelAd.Phone", "DelPhone");
                qb.AddToSelect("ActorDelAd.MailAd", "DelEmail");
                qb.AddToSelect("ActorDelAd.Lang", "DelLanguage");

                // As above, a zero DelToAct matches no delivery actor.
                qb.AddToFrom(
                    " LEFT OUTER JOIN Actor [ActorDelAd] ON Actor.DelToAct = ActorDelAd.ActNo AND Actor.DelToAct > 0\r\n");
            }
            if (!request.Body.Get("AllowCustomer", true))
            {
                qb.AddFilter("Actor.[CustNo] = 0");
            }

            // Conditions become filters on the builder, and the returned list holds the parameter
            // values those filters use, passed with the query below.
            List<object> prms = qb.AddConditions(conditions);
            Reader reader = database.GetReader(qb.ToString(), prms.ToArray());
            if (reader != null)
            {
                LanguageMappings langMap = BusinessAdapter.GetLanguageMappings(session);

                bool? returnReader = (bool?)request.Body["ReturnReader"];
                // With ReturnReader the open reader belongs to the caller. It is only advanced
                // past StartRecord, MaxRecords is not applied, and the language mappings go with
                // it so the caller can convert codes itself.
                if (returnReader.HasValue && returnReader.Value)
                {
                    reader.Skip(startRecord);
                    response.Body["DataReader"] = reader;
                    response.Body["LanguageMappings"] = langMap;
                }
                else
                {
                    DataTable dataTable = reader.GetDataTable("Result", startRecord, maxRecords);
                    if (dataTable != null)
                    {
                        // Adds ISO culture and country columns. The invoice and delivery language
                        // and country columns come from the query only when the matching address
                        // option was requested.
                        foreach (DataRow dataRow in dataTable.Rows)
                        {
                            string invLanguage = langMap.GetLanguageIsoByLanguageCode(dataRow.GetValue("InvLanguage"));
                            string delLanguage = langMap.GetLanguageIsoByLanguageCode(dataRow.GetValue("DelLanguage"));
                            string invCountry = langMap.GetCountryIsoByCountryCode(dataRow.GetValue("InvCountryNo"));
                            string delCountry = langMap.GetCountryIsoByCountryCode(dataRow.GetValue("DelCountryNo"));

                            dataRow.SetValue("InvoiceCulture", invLanguage, true);
                            dataRow.SetValue("DeliveryCulture", delLanguage, true);
                            dataRow.SetValue("InvoiceCountry", invCountry, true);
                            dataRow.SetValue("DeliveryCountry", delCountry, true);
                        }
                    }

                    response.Body["Data"] = dataTable;
                    // Disposed only on this path; on the reader path above the response holds the
                    // open reader.
                    reader.Dispose();
                }
                response.Head.ErrorCode = FusionError.NoError;
            }
            else
            {
                throw new QueryExecutionException(database.LastError);
            }
        }
        #endregion

        #region Save
        /// <summary>
        /// Inserts or updates one contact from the first row of Data and returns its ActNo in
        /// ActorNo; later rows are ignored. An insert picks the next ActNo itself. An update is
        /// refused while the actor's lock status is non-zero.
        /// </summary>
        private static void SaveContact(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            Database database = BusinessAdapter.GetDatabase(session);
            if (database == null)
            {
                throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);
            }

            // The using block disposes the database copy on every exit, including the throws
            // inside it.
            using (database = database.GetDatabaseCopy())
            {
                // 1. make sure Actor table in database model exists
                // 2. make sure "Data" parameter exists
                // 3. make sure "Data" parameter has at least 1 column and contain at least 1 row
                TableDef actorDef = database.Model.GetTable("Actor");
                if (actorDef == null)
                {
                    throw new BusinessAdapterException(ErrorMessages.DatabaseModelTableMissing, "Actor");
                }
                DataTable contactDataTable = request.Body["Data"] as DataTable;
                if (contactDataTable == null)
                {
                    throw new ParameterNullException("Data", typeof(DataTable));
                }
                DataColumnCollection columns = contactDataTable.Columns;
                DataRowCollection rows = contactDataTable.Rows;
                if (rows.Count == 0 || columns.Count == 0)
                {
                    throw new ParameterException(ErrorMessages.EmptyInputDataTable, "Data");
                }

                // Initialize an empty BrowseDataTable with in-memory backup DataTable being structured according to the database model (i.e. structure of the Actor table
                // on SQL Server).
                BrowseDataTable recordsetView = GetEmptyActorTable(database);
                // Both options are set before any value is written, so they apply to every
                // SetValue below.
                recordsetView.ClipValues = true;
                recordsetView.TrimValues = true;

                LanguageMappings languageMappings = BusinessAdapter.GetLanguageMappings(session);

                // Create a Writer object used by Business framework to update the database
                Writer writer = database.GetWriter("Actor");

                recordsetView.AddNewRow();

                // Go through every column in the supplied input (Data parameter). Transform language/country and date values as needed.
                foreach (DataColumn dataColumn in columns)
                {
                    object value = rows[0][dataColumn];
                    string name = dataColumn.ColumnName;

                    // Look for special values (Culture, Country) and transform
                    // the values to the ones expected when saving to the ActorTable.
                    object special = null;
                    // Any column ending in Country or Ctry is written to Ctry, and any ending in
                    // Culture or Lang to Lang. InvoiceCountry and DeliveryCountry therefore both
                    // land in Ctry, and the later one in column order wins. The ISO input is
                    // mapped to the stored code, and when the mapping returns null the input value
                    // is kept.
                    if (name.EndsWith("Country", StringComparison.OrdinalIgnoreCase) ||
                        name.EndsWith("Ctry", StringComparison.OrdinalIgnoreCase))
                    {
                        name = "Ctry";
                        special = languageMappings.GetCountryCodeByCountryIso(value as string);
                    }
                    else if (name.EndsWith("Culture", StringComparison.OrdinalIgnoreCase) ||
                        name.EndsWith("Lang", StringComparison.OrdinalIgnoreCase))
                    {
                        name = "Lang";
                        special = languageMappings.GetLanguageCodeByLanguageIso(value as string);
                    }
                    value = special ?? value;

                    // Check if this column name exists in the database model and also stands in relation to the database model column 
                    // (i.e. same capitalization and so on). Finally some special values and their extensions properties are set.
                    ColumnDef column = actorDef.GetColumnDef(name);
                    if (column != null)
                    {
                        // We need to convert DateTime to business date.
                        if (value != null &&
                            value != DBNull.Value &&
                            value is DateTime)
                        {
                            value = ((DateTime)value).ToBusinessDate();
                        }
                        // Assign the value to the in-memory DataTable (i.e. defaults are loaded above and we now set the supplied values (input) to the in-memory
                        // DataTable being specific to the Contact save request.
                        recordsetView.SetValue(column.Name, value);

                        // Extended properties of the input column are copied onto the target
                        // column, overwriting entries with the same key.
                        foreach (object key in dataColumn.ExtendedProperties.Keys)
                        {
                            recordsetView.Columns[column.Name].ExtendedProperties[key] = dataColumn.ExtendedProperties[key];
                        }
                    }
                }

                // At this stage we have loaded the supplied values (with special values settings). We now set the current date and time.
                DateTime dateTimeNow = DateTime.Now;
                recordsetView.SetValue("ChDt", dateTimeNow.ToBusinessDate());
                recordsetView.SetValue("ChTm", dateTimeNow.ToBusinessTime());
                // Milliseconds since midnight, truncated but passed as a double: 08:00:00.125
                // gives 28800125.
                recordsetView.SetValue("ChTmms", Math.Truncate(dateTimeNow.Subtract(dateTimeNow.Date).TotalMilliseconds));

                // Before assigning the data to the Business write object (including parent actor), we need to specify CreateDate and CreateUser
                // (if applicable).

                // Validate the parent actor no; a missing or non-positive parent actor is invalid.
                int iLiaAct = recordsetView.GetValue("LiaAct").Convert<int>(int.MinValue);
                // LiaAct falls back to int.MinValue when missing, so missing, zero and negative
                // parents are all rejected before any database work.
                if (iLiaAct <= 0)
                {
                    throw new BusinessAdapterException(ErrorMessages.ParentActorInvalid);
                }

                // Check if we are about to update or insert the contact/actor.
                int actorNo = recordsetView.GetValue("ActNo").Convert<int>(int.MinValue);
                // A positive ActNo means update. A missing, zero or negative ActNo means insert,
                // and the insert branch then sets ActNo.
                bool updateMode = actorNo > 0;
                if (!updateMode)
                {
                    // In case we are about to insert the contact, we want to set the creation date and creation user.
                    recordsetView.SetValue("CreDt", DateTime.Now.ToBusinessDate());
                    recordsetView.SetValue("CreUsr", request.Body["UserId"], true);
                }
                // The writer is bound to the view's current row once, and every attempt below
                // reuses that binding.
                writer.Row = recordsetView.Current;

                // Holds the locked-actor error so that it is thrown only after the attempts run
                // out; other errors are thrown at once.
                Exception lastException = null;
                // At most three attempts. When a transaction cannot start, the loop waits 100 ms
                // and retries; a locked actor retries at once. A writer returning false stops the
                // loop and ends in UnknownError, and exceptions are never retried.
                for (int attempt = 1; attempt < 4; attempt++)
                {
                    if (database.BeginTransaction())
                    {
                        bool saveSuccess = false;
                        try
                        {
                            // Insert the actor/contact
                            if (!updateMode)
                            {
                                // The lock spans reading the highest ActNo and the insert, so
                                // inserts from this process never interleave between the two.
                                lock (_getMaxActNoCustNoLock)
                                {
                                    using (Reader idReader = database.GetReader("qry_Max_ActNo_CustNo"))
                                    {
                                        if (idReader != null && idReader.Read())
                                        {
                                            try
                                            {
                                                // The candidate is the highest ActNo plus the
                                                // attempt number: with MaxActNo 500, attempt 1 uses
                                                // 501 and attempt 3 uses 503.
                                                int maxActNo = idReader.GetInt32(idReader.GetOrdinal("MaxActNo")) + attempt;
                                                recordsetView.SetValue("ActNo", maxActNo);
                                            }
                                            finally
                                            {
                                                idReader.Close();
                                            }
                                        }
                                        else
                                        {
                                            throw new QueryExecutionException(string.Format(ErrorMessages.UnableToExecuteQuery, "qry_Max_ActNo_CustNo"));
                                        }
                                    }

                                    saveSuccess = writer.Insert();
                                }
                            }
                            else
                            {
                                using (Reader reader = database.GetReader("qry_Actor_Lock_Status", "@ActorNo", actorNo))
                                {
                                    if (reader != null && reader.Read())
                                    {
                                        try
                                        {
                                            // LckSt is read as a byte, and any non-zero value
                                            // counts as locked.
                                            byte lockStatus = reader.GetByte(reader.GetOrdinal("LckSt"));
                                            if (lockStatus != 0)
                                            {
                                                lastException = new BusinessAdapterException(string.Format(ErrorMessages.CannotUpdateLockedActor, actorNo));
                                                // continue still runs the finally, which ends the
                                                // transaction with false, and it skips the 100 ms
                                                // sleep, so the next lock check follows at once.
                                                continue;
                                            }
                                        }
                                        finally
                                        {
                                            reader.Close();
                                        }
                                    }
                                    else
                                    {
                                        throw new QueryExecutionException(string.Format(ErrorMessages.UnableToExecuteQuery, "qry_Actor_Lock_Status"));
                                    }
                                }

                                saveSuccess = writer.Update();
                            }

                            if (saveSuccess)
                            {
                                response.Body["ActorNo"] = (int)recordsetView.GetValue("ActNo");
                                response.Head.ErrorCode = FusionError.NoError;
                                // Returning inside the try still runs the finally, which ends the
                                // transaction with saveSuccess true.
                                return;
                            }
                            else
                            {
                                break;
                            }
                        }
                        catch (QueryExecutionException)
                        {
                            // Query failures pass through unchanged; anything else is wrapped as
                            // InsertUpdateInActorFailed.
                            throw;
                        }
                        catch (Exception ex)
                        {
                            throw new BusinessAdapterException(ErrorMessages.InsertUpdateInActorFailed, ex);
                        }
                        finally
                        {
                            database.EndTransaction(saveSuccess);
                        }
                    }

                    System.Threading.Thread.Sleep(100);
                }

                if (lastException != null)
                {
                    // Only a locked actor sets this, so after three locked checks the caller gets
                    // the locked-actor message.
                    throw lastException;
                }
            }
            // Reached when the writer returned false, or when no transaction could be started in
            // three attempts.
            throw new BusinessAdapterException(ErrorMessages.UnknownError);
        }

        #endregion
        #endregion
    }
}
