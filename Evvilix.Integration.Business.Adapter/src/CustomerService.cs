/*
 * Registers the request handlers of the "Business.Customer" service and implements several of them
 * against the Actor table. The handlers are a count-based existence check, a paged customer read
 * with optional invoice and delivery address joins, a chain lookup by actor number, and an
 * insert-or-update of a single actor row. Each handler first takes the session's Database from
 * BusinessAdapter and throws if there is none. Inputs and results travel as named entries in the
 * request and response Body. SaveCustomer works on a copy of the database, decides between insert
 * and update from ActNo and CustNo in the first data row, and retries the write up to three times
 * inside a transaction.
 */
using System;
using System.Collections.Generic;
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

namespace Evvilix.Integration.Business.Adapter
{
    /// <summary>
    /// Summary description for CustomerService.
    /// </summary>
    public partial class CustomerService : AdapterService
    {
        #region Methods

        ///<summary>
        /// Constructor
        /// </summary>
        public CustomerService(IFusionServer server, BusinessAdapter parent)
            : base("Business.Customer", server)
        {
            // Each AddMethod call binds a request name and a second string (BusinessWriter for the
            // saving methods, BusinessReader for the reading ones) to a delegate that forwards its
            // four arguments unchanged to the matching private method.
            AddMethod("EdiSaveActor", "BusinessWriter", typeof (IMessageBody), delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
            {
                EdiSaveActor(request, response, adapterService, session);
            }, true);

            AddMethod("SaveContact", "BusinessWriter", typeof (IMessageBody), delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
            {
                SaveContact(request, response, adapterService, session);
            }, true);

            AddMethod("SaveCustomer", "BusinessWriter", typeof (IMessageBody), delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
            {
                SaveCustomer(request, response, adapterService, session);
            }, true);

            AddMethod("GetCustomer", "BusinessReader", typeof (IMessageBody), delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
            {
                GetCustomer(request, response, adapterService, session);
            }, true);

            AddMethod("GetContact", "BusinessReader", typeof (IMessageBody), delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
            {
                GetContact(request, response, adapterService, session);
            }, true);

            AddMethod("VerifyCustomer", "BusinessReader", typeof (IMessageBody), delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
            {
                VerifyCustomer(request, response, adapterService, session);
            }, true);

            AddMethod("VerifyContact", "BusinessReader", typeof (IMessageBody), delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
            {
                VerifyContact(request, response, adapterService, session);
            }, true);

            // GetActorTable and SupportImportProfile pass null where most registrations pass
            // typeof(IMessageBody).
            AddMethod("GetActorTable", "BusinessReader", null, delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
            {
                GetActorTable(request, response, adapterService, session);
            }, true);

            // ProfileUpdate is the only registration here that uses the AddMethod form without the
            // trailing true argument.
            AddMethod("ProfileUpdate", "BusinessWriter", typeof (IMessageBody), delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
            {
                ProfileUpdate(request, response, adapterService, session);
            });

            AddMethod("SupportImportProfile", "BusinessReader", null, delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
            {
                SupportImportProfile(request, response, adapterService, session);
            }, true);

            AddMethod("GetChainCustomer", "BusinessReader", typeof (IMessageBody), delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
            {
                GetChainCustomer(request, response, adapterService, session);
            }, true);

            AddMethod("GetActorValue", "BusinessReader", typeof (IMessageBody), delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
            {
                GetActorValue(request, response, adapterService, session);
            }, true);

            AddMethod("GetDeliveryAddress", "BusinessReader", typeof (IMessageBody), delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
            {
                GetDeliveryAddress(request, response, adapterService, session);
            }, true);
        }

        #region Verify
        /// <summary>
        /// Answers whether a CustNo exists by counting matching Actor rows and writing the result
        /// to the response Body as "Exists"; optional flags narrow the count.
        /// </summary>
        private static void VerifyCustomer(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            Database database = BusinessAdapter.GetDatabase(session);
            if (database == null)
            {
                throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);
            }

            // Convert falls back to -1 when CustomerNo cannot be read as an int, and that -1 is
            // treated as missing, so a real CustomerNo of -1 is rejected as well.
            int customerNo = request.Body["CustomerNo"].Convert<int>(-1);
            if (customerNo == -1)
            {
                throw new ParameterNullException("CustomerNo", typeof(int));
            }

            QueryBuilder qb = new QueryBuilder("SELECT COUNT(CustNo) AS Counter FROM Actor WHERE CustNo = @CustomerNo");
            // AllowContact defaults to true; only an explicit false adds the LiaAct = 0 filter,
            // which leaves out rows whose LiaAct is nonzero.
            if (!request.Body.Get("AllowContact", true))
            {
                qb.AddFilter("[LiaAct] = 0");
            }
            // WithImportProfile defaults to false; when it is true, only rows with a positive
            // ExtExpGr are counted.
            if (request.Body.Get("WithImportProfile", false))
            {
                qb.AddFilter("[ExtExpGr] > 0");
            }

            object obj = database.ExecuteScalar(qb.ToString(), "@CustomerNo", customerNo);
            // A null scalar or a -1 result counts as a failed query and surfaces the database's
            // LastError instead of a count.
            if (obj != null && (int)obj != -1)
            {
                // A count of 2 gives Exists = true and a count of 0 gives Exists = false, so
                // duplicate customer numbers still report a plain true.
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
        /// Reads customers through the model query qry_Customer plus the caller's Conditions, and
        /// returns either an open reader or a paged DataTable with ISO culture and country values
        /// added.
        /// </summary>
        private static void GetCustomer(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            Database database = BusinessAdapter.GetDatabase(session);
            if (database == null)
            {
                throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);
            }

            // These are direct casts rather than Convert calls, so StartRecord and MaxRecords must
            // arrive as int values or null.
            int? startRecord = (int?)request.Body["StartRecord"];
            int? maxRecords = (int?)request.Body["MaxRecords"];
            FilterElements conditions = request.Body["Conditions"] as FilterElements;

            // The query text is taken from the database model and rendered for the current
            // provider before any columns or joins are appended.
            QueryDef queryDef = database.Model.GetQuery("qry_Customer");
            QueryBuilder qb = new QueryBuilder(queryDef.GetQuery(database.Provider));
            // InvoiceAddress adds Inv-prefixed columns from a second Actor row matched on
            // Actor.InvoCust = CustNo; the join requires InvoCust > 0, so a customer with InvoCust
            // 0 gets nulls in these columns.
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

                qb.AddToFrom(
                    " LEFT OUTER JOIN Actor [ActorInvoice] ON Actor.InvoCust = ActorInvoice.CustNo AND Actor.InvoCust > 0\r\n");
            }
            // The delivery join matches Actor.DelToAct against ActNo, not CustNo as the invoice
            // join does, and DelToAct must be positive for a row to match.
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

                qb.AddToFrom(
                    " LEFT OUTER JOIN Actor [ActorDelAd] ON Actor.DelToAct = ActorDelAd.ActNo AND Actor.DelToAct > 0\r\n");
            }

            // Add condition to skip contacts.
            if (!request.Body.Get("AllowContact", true))
            {
                // A FilterElements list is created when none was sent so that the contact filter
                // can still be applied; when the caller did send one, the condition is added to
                // that same object.
                if (conditions == null)
                    conditions = new FilterElements();
                conditions.Add(new FilterCondition("Actor.[LiaAct]", 0));
            }

            // AddConditions turns the filter elements into SQL on the builder and returns the
            // parameter values that GetReader needs for them.
            List<object> prms = qb.AddConditions(conditions);
            Reader reader = database.GetReader(qb.ToString(), prms.ToArray());
            if (reader != null)
            {
                LanguageMappings langMap = BusinessAdapter.GetLanguageMappings(session);

                bool? returnReader = (bool?)request.Body["ReturnReader"];
                // With ReturnReader true the reader is handed over open: StartRecord is applied by
                // skipping rows, MaxRecords is not applied, and the language mappings are returned
                // so the receiver can translate codes itself.
                if (returnReader.HasValue && returnReader.Value)
                {
                    reader.Skip(startRecord);
                    response.Body["DataReader"] = reader;
                    response.Body["LanguageMappings"] = langMap;
                }
                else
                {
                    // Otherwise the requested page is copied into a DataTable named "Result" and
                    // the reader is disposed straight away.
                    DataTable dataTable = reader.GetDataTable("Result", startRecord, maxRecords);
                    reader.Dispose();
                    if (dataTable != null)
                    {
                        // Each row gets four extra values: the invoice and delivery language codes
                        // are mapped to ISO culture values and the two country numbers to ISO
                        // country values.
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
                }
                response.Head.ErrorCode = FusionError.NoError;
            }
            else
            {
                throw new QueryExecutionException(database.LastError);
            }
        }

        /// <summary>
        /// Returns the rows of qry_CustomerChain for one ActorNo, paged and filtered by the
        /// optional Conditions.
        /// </summary>
        private static void GetChainCustomer(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            Database database = BusinessAdapter.GetDatabase(session);
            if (database == null)
            {
                throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);
            }

            int? startRecord = (int?)request.Body["StartRecord"];
            int? maxRecords = (int?)request.Body["MaxRecords"];
            object actorNo = request.Body["ActorNo"];
            FilterElements conditions = request.Body["Conditions"] as FilterElements;

            // Only a missing ActorNo is rejected; the value is passed on as received, without
            // conversion to int.
            if (actorNo == null)
            {
                throw new ParameterNullException("ActorNo", typeof(int));
            }

            QueryDef queryDef = database.Model.GetQuery("qry_CustomerChain");
            QueryBuilder qb = new QueryBuilder(queryDef.GetQuery(database.Provider));
            List<object> prms = qb.AddConditions(conditions);
            // @ActorNo is appended after the condition parameters as a name followed by its value,
            // the same name-value pairing used in the ExecuteScalar call above.
            prms.Add("@ActorNo");
            prms.Add(actorNo);

            // The using block disposes the reader once the page has been copied into the
            // DataTable; a null reader is allowed by using and is handled inside.
            using (Reader reader = database.GetReader(qb.ToString(), prms.ToArray()))
            {
                if (reader != null)
                {
                    response.Head.ErrorCode = FusionError.NoError;
                    response.Body["Data"] = reader.GetDataTable("Result", startRecord, maxRecords);
                }
                else
                {
                    throw new QueryExecutionException(database.LastError);
                }
            }
        }
        #endregion

        #region Save
        /// <summary>
        /// Inserts a new Actor row or updates an existing one from the first row of the Data table,
        /// and returns the resulting ActorNo and CustomerNo.
        /// </summary>
        private static void SaveCustomer(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            Database database = BusinessAdapter.GetDatabase(session);
            if (database == null)
            {
                throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);
            }

            // The session's database is replaced by a copy for the rest of the method, and all
            // transactions run on that copy, which is disposed when the using block ends.
            using (database = database.GetDatabaseCopy())
            {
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
                DataColumnCollection columns = customerDataTable.Columns;
                DataRowCollection rows = customerDataTable.Rows;
                // A table with no rows or no columns is rejected; beyond that, only rows[0] is
                // read and any further rows are ignored.
                if (rows.Count == 0 || columns.Count == 0)
                {
                    throw new ParameterException(ErrorMessages.EmptyInputDataTable, "Data");
                }

                ColumnDef actNoColDef = actorDef.GetColumnDef("ActNo");
                ColumnDef custNoColDef = actorDef.GetColumnDef("CustNo");

                int customerNo = 0;
                int actorNo = 0;
                // ActNo and CustNo are looked up first under the model's Name and then under its
                // AltName; if a column is absent or cannot be converted, the value stays 0.
                if (actNoColDef.Name != null && columns.IndexOf(actNoColDef.Name) != -1)
                {
                    actorNo = rows[0][actNoColDef.Name].Convert<int>(0);
                }
                else if (actNoColDef.AltName != null && columns.IndexOf(actNoColDef.AltName) != -1)
                {
                    actorNo = rows[0][actNoColDef.AltName].Convert<int>(0);
                }
                if (custNoColDef.Name != null && columns.IndexOf(custNoColDef.Name) != -1)
                {
                    customerNo = rows[0][custNoColDef.Name].Convert<int>(0);
                }
                else if (custNoColDef.AltName != null && columns.IndexOf(custNoColDef.AltName) != -1)
                {
                    customerNo = rows[0][custNoColDef.AltName].Convert<int>(0);
                }

                // If all columns listed both actorNo and customerNo to be zero or both to be positive, 
                // then we can determine what action to take.
                bool updateMode;
                // For example, ActNo 12 with CustNo 34 means update and both 0 means insert, while
                // ActNo 12 with CustNo 0, or any negative value, throws because the action cannot
                // be decided.
                if (customerNo > 0 && actorNo > 0)
                {
                    updateMode = true;
                }
                else if (customerNo == 0 && actorNo == 0)
                {
                    updateMode = false;
                }
                else
                {
                    throw new BusinessAdapterException(ErrorMessages.DetermineCustomerActionFailed);
                }

                BrowseDataTable recordsetView;
                int inheritCustomer = request.Body["InheritCustomer"].Convert<int>(0);
                // InheritCustomer is used only for inserts: the Actor row with that CustNo becomes
                // the template, so columns the request leaves out keep that customer's values.
                if (!updateMode && inheritCustomer > 0)
                {
                    using (Reader reader = database.GetReader("Actor", "CustNo", inheritCustomer))
                    {
                        if (reader == null)
                            throw new BusinessAdapterException(ErrorMessages.ErrorInitiateDefaultValues, inheritCustomer);

                        recordsetView = new BrowseDataTable(reader.GetDataTable("Actor", 0, 1));
                        if (recordsetView.Rows.Count == 0)
                            throw new BusinessAdapterException(ErrorMessages.ErrorInitiateDefaultValues2, inheritCustomer);

                        // We get hold of the actor record we should take default values from and resets ActNo/CustNo
                        recordsetView.FetchFirst();
                        // ActNo and CustNo are zeroed and AcceptChanges is called so that the
                        // copied template row takes new numbers later and starts with no pending
                        // changes.
                        recordsetView.SetValue("ActNo", 0);
                        recordsetView.SetValue("CustNo", 0);
                        recordsetView.AcceptChanges();
                    }
                }
                else
                {
                    // Updates, and inserts without a template, start from an empty Actor table
                    // with one new row, so only the columns set below carry values.
                    recordsetView = GetEmptyActorTable(database);
                    recordsetView.AddNewRow();
                }

                recordsetView.ClipValues = true;
                recordsetView.TrimValues = true;

                Writer writer = database.GetWriter("Actor");
                LanguageMappings langMap = BusinessAdapter.GetLanguageMappings(session);

                // Every column of the first input row is mapped onto the Actor row; names ending
                // in Country or Ctry (case-insensitive) go to Ctry, and names ending in Culture or
                // Lang go to Lang, after ISO-to-code translation.
                foreach (DataColumn dataColumn in columns)
                {
                    object value = rows[0][dataColumn];
                    string name = dataColumn.ColumnName;

                    // Look for special values (Culture, Country) and transform
                    // the values to the ones expected when saving to the ActorTable.
                    object special = null;
                    // Because several input columns can end in Country (for example InvoiceCountry
                    // and DeliveryCountry), they all land on Ctry, and the one that comes last in
                    // column order wins.
                    if (name.EndsWith("Country", StringComparison.OrdinalIgnoreCase) ||
                        name.EndsWith("Ctry", StringComparison.OrdinalIgnoreCase))
                    {
                        name = "Ctry";
                        special = langMap.GetCountryCodeByCountryIso(value as string);
                    }
                    else if (name.EndsWith("Culture", StringComparison.OrdinalIgnoreCase) ||
                        name.EndsWith("Lang", StringComparison.OrdinalIgnoreCase))
                    {
                        name = "Lang";
                        special = langMap.GetLanguageCodeByLanguageIso(value as string);
                    }
                    // When the mapping returns null, the original value is stored instead of the
                    // translated code.
                    value = special ?? value;

                    // Input columns that have no match in the Actor model are skipped without an
                    // error.
                    ColumnDef column = actorDef.GetColumnDef(name);
                    if (column != null)
                    {
                        // We need to convert DateTime to business date.
                        if (value != null &&
                            value != DBNull.Value &&
                            value is DateTime)
                        {
                            // DateTime values are converted to the business date format before
                            // storing; DBNull and other types pass through unchanged.
                            value = ((DateTime)value).ToBusinessDate();
                        }
                        recordsetView.SetValue(column.Name, value);

                        // Extended properties of the incoming column are copied onto the matching
                        // Actor column and overwrite keys that already exist there.
                        foreach (object key in dataColumn.ExtendedProperties.Keys)
                        {
                            recordsetView.Columns[column.Name].ExtendedProperties[key] = dataColumn.ExtendedProperties[key];
                        }
                    }
                }

                DateTime dateTimeNow = DateTime.Now;
                recordsetView.SetValue("ChDt", dateTimeNow.ToBusinessDate());
                recordsetView.SetValue("ChTm", dateTimeNow.ToBusinessTime());
                // ChTmms holds whole milliseconds since midnight: at 13:45:10.250 it is 49510250,
                // with any fractional millisecond dropped by Truncate.
                recordsetView.SetValue("ChTmms", Math.Truncate(dateTimeNow.Subtract(dateTimeNow.Date).TotalMilliseconds));

                // Don't update creation date and user, if set i Business, when updating an actor
                if (!updateMode)
                {
                    recordsetView.SetValue("CreDt", DateTime.Now.ToBusinessDate());
                    recordsetView.SetValue("CreUsr", request.Body["UserId"], true);
                }

                writer.Row = recordsetView.Current;

                // Added retry mechanism for handling deadlock. The original implementation made this retry mechanism on the framework level. 
                // This came to have limitations on attachments and files. Some of the data needs to be consumed only once. 
                Exception lastException = null;
                // Three attempts at most, with a 100 ms pause after each attempt that does not
                // return, including when BeginTransaction fails.
                for (int attempt = 1; attempt < 4; attempt++)
                {
                    if (database.BeginTransaction())
                    {
                        bool saveSuccess = false;
                        try
                        {
                            if (!updateMode)
                            {
                                // The shared lock serializes reading the current maxima and
                                // inserting, so two saves in this process cannot take the same
                                // numbers between those steps.
                                lock (_getMaxActNoCustNoLock)
                                {
                                    using (Reader idReader = database.GetReader("qry_Max_ActNo_CustNo"))
                                    {
                                        if (idReader != null && idReader.Read())
                                        {
                                            try
                                            {
                                                // Adding the attempt number moves past numbers that
                                                // may have been taken in the meantime: with MaxActNo
                                                // 500, the first attempt uses 501 and a retry uses
                                                // 502.
                                                int maxActNo = idReader.GetInt32(idReader.GetOrdinal("MaxActNo")) + attempt;
                                                int maxCustNo = idReader.GetInt32(idReader.GetOrdinal("MaxCustNo")) + attempt;

                                                recordsetView.SetValue("ActNo", maxActNo);
                                                recordsetView.SetValue("CustNo", maxCustNo);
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
                                // Before updating, the actor's LckSt is read; a nonzero value
                                // blocks the update for this attempt.
                                using (Reader reader = database.GetReader("qry_Actor_Lock_Status", "@ActorNo", actorNo))
                                {
                                    if (reader != null && reader.Read())
                                    {
                                        try
                                        {
                                            byte lockStatus = reader.GetByte(reader.GetOrdinal("LckSt"));
                                            if (lockStatus != 0)
                                            {
                                                lastException = new BusinessAdapterException(string.Format(ErrorMessages.CannotUpdateLockedActor, actorNo));
                                                // continue runs the reader's Close and the
                                                // EndTransaction(false) in the finally blocks, then
                                                // starts the next attempt without the 100 ms sleep;
                                                // after three locked attempts the locked-actor
                                                // exception is thrown.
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

                            // On success the numbers are read back from the row, including the
                            // newly allocated ones on insert, and the return causes the finally
                            // block to commit.
                            if (saveSuccess)
                            {
                                response.Body["ActorNo"] = (int)recordsetView.GetValue("ActNo");
                                response.Body["CustomerNo"] = (int)recordsetView.GetValue("CustNo");
                                return;
                            }
                            else
                            {
                                // Try again after a short pause.
                            }
                        }
                        catch (QueryExecutionException)
                        {
                            // Query failures end the retry loop at once; any other exception is
                            // wrapped and recorded, and the loop tries again.
                            throw;
                        }
                        catch (Exception ex)
                        {
                            lastException = new BusinessAdapterException(ErrorMessages.InsertUpdateInActorFailed, ex);
                        }
                        finally
                        {
                            // The transaction is committed only when the insert or update reported
                            // success; every other path ends it with false.
                            database.EndTransaction(saveSuccess);
                        }
                    }

                    System.Threading.Thread.Sleep(100);
                }

                // Only the most recent recorded failure is thrown; earlier ones are lost.
                if (lastException != null)
                {
                    throw lastException;
                }
            }
            // This is reached when no attempt recorded an exception, for example when every
            // BeginTransaction failed or every Insert or Update returned false.
            throw new BusinessAdapterException(ErrorMessages.UnknownError);
        }
        #endregion
        #endregion
    }
}
