/*
 * Exposes order and order-line operations on the session's shop database as named message
 * handlers, plus a customer credit check and an order attestation step. Each handler first
 * resolves the database for the session and answers with an error code when there is none. Orders
 * and lines keep extra data packed as text in a few columns. The read handlers unpack that text
 * into flat columns, and the save handlers read those same columns back and repack them before
 * writing, so a table from a read or template call is the shape a save expects. Credit control
 * asks an external system endpoint for customer figures and maps them to a CreditControlCodes
 * value. Attestation updates the order state and may then build a mail from a template and hand it
 * to a mail endpoint.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using System.Text;

using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Data.Sql;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;

using Evvilix.Fusion.Lib;

using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;

using Evvilix.Sys.Lib.Convert;
using System.Reflection;

namespace Evvilix.eShop.Adapter
{
    /// <summary>
    /// Handlers that only touch the database are static; OrderCreditControl, AttestOrder and
    /// _SendAttestEmail are instance methods because they send messages through this instance's
    /// MyAddress and MyEndpoint.
    /// </summary>
    public sealed class OrderServices : AdapterService
    {
        /// <summary>
        /// Binds each public method name to its handler. Callers send these name strings, so
        /// changing a string changes the message interface, while renaming the private method
        /// behind it does not.
        /// </summary>
        public OrderServices(IFusionServer server, eShopAdapter parent)
            : base("eShop.Order", server)
        {
            // Each registration wraps its handler in an anonymous delegate with the shared
            // (request, response, service, session) signature. Handlers return nothing and report
            // only through response.Body and response.Head.
            AddMethod("GetOrderLines", null, typeof(IMessageBody), delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session) { OrderServices.GetOrderLines(request, response, adapterService, session); }, true);
            AddMethod("SaveOrderLine", null, typeof(IMessageBody), delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session) { OrderServices.SaveOrderLine(request, response, adapterService, session); }, true);
            // GetOrderLineTable and GetOrderTable read nothing from the request, and they are the
            // only registrations that pass null in the third slot instead of typeof(IMessageBody).
            AddMethod("GetOrderLineTable", null, null, delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session) { OrderServices.GetOrderLineTable(request, response, adapterService, session); }, true);
            AddMethod("DeleteOrderLines", null, typeof(IMessageBody), delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session) { OrderServices.DeleteOrderLines(request, response, adapterService, session); }, true);

            AddMethod("GetOrder", null, typeof(IMessageBody), delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session) { OrderServices.GetOrder(request, response, adapterService, session); }, true);
            AddMethod("SaveOrder", null, typeof(IMessageBody), delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session) { OrderServices.SaveOrder(request, response, adapterService, session); }, true);
            AddMethod("GetOrderTable", null, null, delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session) { OrderServices.GetOrderTable(request, response, adapterService, session); }, true);
            AddMethod("DeleteOrder", null, typeof(IMessageBody), delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session) { OrderServices.DeleteOrder(request, response, adapterService, session); }, true);

            // Called without the class prefix because it is an instance method that needs this
            // instance's address and endpoint to reach the credit system.
            AddMethod("OrderCreditControl", null, typeof(IMessageBody), delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session) { OrderCreditControl(request, response, adapterService, session); }, true);

            AddMethod("AttestOrder", null, typeof(IMessageBody), delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session) { AttestOrder(request, response, adapterService, session); }, true);
            AddMethod("OrderExists", null, typeof(IMessageBody), delegate(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session) { OrderServices.OrderExists(request, response, adapterService, session); }, true);
        }

        /// <summary>
        /// Reads order lines that match optional filter conditions and unpacks each row's
        /// MoreValues text into separate columns flagged UserDefined, which SaveOrderLine later
        /// packs back.
        /// </summary>
        private static void GetOrderLines(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            // Every handler starts like this: if the session has no database, the response gets
            // InvalidEShopInstance, the error is logged, and the handler stops before it reads the
            // request.
            Database database = eShopAdapter.GetDatabase(session);
            if (database == null)
            {
                string errorMessage = eShopError.SetError(response, eShopErrorCode.InvalidEShopInstance);
                Logging.Log(LogContent.Error, errorMessage);
                return;
            }

            QueryBuilder query = new QueryBuilder(@"SELECT * FROM EvvilixOrderLine");
            // Conditions may be absent or of another type, which makes the cast yield null.
            // AddConditions returns the argument values for the filter text it appends, and those
            // values go to GetReader together with the finished query.
            FilterElements conditions = request.Body["Conditions"] as FilterElements;
            List<object> queryParameters = query.AddConditions(conditions);

            Reader dataReader = database.GetReader(query.ToString(), queryParameters.ToArray());
            // A null reader is reported as UnableToPopulateBrowseDataTable, with the database's
            // last error message attached when one is present.
            if (dataReader != null)
            {
                DataTable table = dataReader.GetDataTable("EvvilixOrderLine");
                BrowseDataTable browseMessageTable = new BrowseDataTable(table);
                // On an empty result FetchFirst is false, so the loop and the column removal are
                // skipped and the caller gets an empty table that still has its MoreValues column.
                if (browseMessageTable.FetchFirst())
                {
                    do
                    {
                        string moreValues = browseMessageTable.GetValue(EvvilixOrderLineFields.MoreValues) as string;
                        // If the packed text yields no object, the row gets no user-defined
                        // columns. In a do-while, continue jumps to the FetchNext condition, so
                        // the loop still moves on to the next row.
                        OrderMoreValues orderMoreValues = OrderMoreValues.CreateOrderMoreValues(moreValues);
                        if (orderMoreValues == null)
                        {
                            continue;
                        }

                        // Each entry becomes a column named after its key. For example, an entry
                        // Color=Red sets column Color to Red on this row. The UserDefined property
                        // on that column is the marker SaveOrderLine looks for when it repacks
                        // values.
                        foreach (DictionaryEntry sal in orderMoreValues)
                        {
                            string key = sal.Key as string;
                            string value = sal.Value as string;
                            browseMessageTable.SetValue(key, value, true);
                            browseMessageTable.SetColumnProperty(key, "UserDefined", true);
                        }
                    }
                    while (browseMessageTable.FetchNext());
                    // Removed once, after every row has been unpacked, because SaveOrderLine
                    // rebuilds this column from the UserDefined columns.
                    browseMessageTable.Columns.Remove("MoreValues");
                }
                response.Body["Data"] = browseMessageTable;
                response.Head.ErrorCode = 0;
            }
            else
            {
                response.Head.ErrorCode = (int)eShopErrorCode.UnableToPopulateBrowseDataTable;
                if (database.LastError != null)
                {
                    response.Head.ErrorMessage = database.LastError.Message;
                }
            }
        }

        /// <summary>
        /// Returns an empty table with the order-line table's schema, so a caller can fill a new
        /// line and send it to SaveOrderLine. Unlike GetOrderTable, nothing is reshaped here:
        /// MoreValues stays and there are no UserDefined columns.
        /// </summary>
        private static void GetOrderLineTable(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            Database database = eShopAdapter.GetDatabase(session);

            if (database == null)
            {
                string errorMessage = eShopError.SetError(response, eShopErrorCode.InvalidEShopInstance);
                Logging.Log(LogContent.Error, errorMessage);
                return;
            }

            response.Body["Data"] = new BrowseDataTable(database.CreateDataTable("EvvilixOrderLine"));
            response.Head.ErrorCode = 0;
        }

        /// <summary>
        /// Saves only the row that FetchFirst moves to; any further rows in the sent table are
        /// ignored. User-defined columns are packed back into MoreValues before the write.
        /// </summary>
        private static void SaveOrderLine(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            Database database = eShopAdapter.GetDatabase(session);

            if (database == null)
            {
                string errorMessage = eShopError.SetError(response, eShopErrorCode.InvalidEShopInstance);
                Logging.Log(LogContent.Error, errorMessage);
                return;
            }

            BrowseDataTable table = request.Body["Data"] as BrowseDataTable;
            // A missing or wrongly typed Data entry makes the handler return without touching the
            // response head.
            if (table == null)
            {
                return;
            }

            if (table.FetchFirst())
            {
                // Built fresh on each call, so the stored MoreValues holds exactly the UserDefined
                // columns in the sent table. A user-defined value the caller left out is gone
                // after the save.
                OrderMoreValues orderMoreValues = new OrderMoreValues();

                // User-defined columns
                foreach (DataColumn column in table.Columns)
                {
                    // Only columns carrying the UserDefined extended property, as set by
                    // GetOrderLines, are packed. Convert<string> turns each cell into its string
                    // form under the column's name.
                    if (column.ExtendedProperties["UserDefined"] != null)
                    {
                        orderMoreValues[column.ColumnName] = table.GetValue(column.ColumnName).Convert<string>();
                    }
                }

                // Must run before GetWriter so that the row given to the writer already holds the
                // repacked text.
                table.SetValue(EvvilixOrderLineFields.MoreValues, orderMoreValues.GetXml(), true);

                // table.Current is the row selected by FetchFirst, so the writer saves that single
                // row.
                Writer writer = database.GetWriter(table.Current);
                if (writer.Save())
                {
                    // Read from the same row after Save, so the response carries the line number
                    // as the row holds it once the save has run.
                    response.Body["EvvilixOrderLineNo"] = table.GetValue(EvvilixOrderLineFields.EvvilixOrderLineNo);
                    response.Head.ErrorCode = 0;
                }
                else
                {
                    response.Head.ErrorCode = (int)eShopErrorCode.UnableToPopulateBrowseDataTable;
                    response.Head.ErrorMessage = "Error saving order lines in eShop database.";
                }
            }
            // The table taken from the request body is disposed whether a row was found and saved
            // or not. Only the early null return skips this step.
            table.Dispose(); table = null;
        }

        /// <summary>
        /// Deletes every row of the sent table through one writer bound to the order-line table,
        /// pointing writer.Row at each row in turn.
        /// </summary>
        private static void DeleteOrderLines(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            Database database = eShopAdapter.GetDatabase(session);

            if (database == null)
            {
                string errorMessage = eShopError.SetError(response, eShopErrorCode.InvalidEShopInstance);
                Logging.Log(LogContent.Error, errorMessage);
                return;
            }

            BrowseDataTable table = request.Body["Data"] as BrowseDataTable;
            if (table == null)
            {
                return;
            }

            bool result = true;
            Writer writer = database.GetWriter("EvvilixOrderLine");
            // The rows are copied to an array first, so the loop does not enumerate table.Rows
            // while deletes run; a delete that changes that collection leaves the array unchanged.
            DataRow[] rows = new DataRow[table.Rows.Count];
            table.Rows.CopyTo(rows, 0);
            foreach (DataRow row in rows)
            {
                writer.Row = row;
                // The non-short-circuit &= still calls Delete for every row after a failure. The
                // result is false if any single delete failed.
                result &= writer.Delete();
            }

            // A partial failure still reports ErrorCode 0; only ErrorMessage tells the caller. For
            // example, three rows where the second fails gives true & false & true = false, so the
            // message is set.
            response.Head.ErrorCode = 0;
            if (!result)
            {
                response.Head.ErrorMessage = "One or more rows couldn't be deleted.";
            }

            table.Dispose(); table = null;
        }

        /// <summary>
        /// Reads orders and flattens each row's three packed addresses and its MoreValues text into
        /// plain columns, the reverse of what SaveOrder does before writing.
        /// </summary>
        private static void GetOrder(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            Database database = eShopAdapter.GetDatabase(session);

            if (database == null)
            {
                string errorMessage = eShopError.SetError(response, eShopErrorCode.InvalidEShopInstance);
                Logging.Log(LogContent.Error, errorMessage);
                return;
            }

            Reader dataReader;
            // With FetchLastOrder set, the stored query qryLastOrder runs with WebUserNo only, and
            // any Conditions are ignored. The flag defaults to false when absent.
            bool fetchLastOrder = request.Body.Get(@"FetchLastOrder", false);
            if (fetchLastOrder)
            {
                dataReader = database.GetReader("qryLastOrder", @"@WebUserNo", request.Body[@"WebUserNo"]);
            }
            else
            {
                QueryBuilder query = new QueryBuilder(@"SELECT * FROM EvvilixOrder");
                FilterElements conditions = request.Body["Conditions"] as FilterElements;
                List<object> queryParameters = query.AddConditions(conditions);
                dataReader = database.GetReader(query.ToString(), queryParameters.ToArray());
            }

            if (dataReader != null)
            {
                DataTable table = dataReader.GetDataTable("EvvilixOrder");
                BrowseDataTable browseMessageTable = new BrowseDataTable(table);
                if (browseMessageTable.FetchFirst())
                {
                    do
                    {
                        string buyerAddressXml = browseMessageTable.GetValue(EvvilixOrderFields.BuyerAddress) as string;
                        // A missing or unreadable buyer address falls back to a new
                        // WebUserAddress, so the flat buyer columns are still written for every
                        // row and all rows end up with the same column set.
                        WebUserAddress buyerAddress = WebUserAddress.CreateWebUserAddress(buyerAddressXml) ?? new WebUserAddress();

                        browseMessageTable.SetValue(EvvilixOrderFields.BuyerName, buyerAddress.Name, true);
                        browseMessageTable.SetValue(EvvilixOrderFields.BuyerAddress1, buyerAddress.Address1, true);
                        browseMessageTable.SetValue(EvvilixOrderFields.BuyerAddress2, buyerAddress.Address2, true);
                        browseMessageTable.SetValue(EvvilixOrderFields.BuyerAddress3, buyerAddress.Address3, true);
                        browseMessageTable.SetValue(EvvilixOrderFields.BuyerAddress4, buyerAddress.Address4, true);
                        browseMessageTable.SetValue(EvvilixOrderFields.BuyerCountry, buyerAddress.Country, true);
                        browseMessageTable.SetValue(EvvilixOrderFields.BuyerZipCode, buyerAddress.ZipCode, true);
                        browseMessageTable.SetValue(EvvilixOrderFields.BuyerPlace, buyerAddress.Place, true);
                        browseMessageTable.SetValue(EvvilixOrderFields.BuyerPhone, buyerAddress.Phone, true);
                        browseMessageTable.SetValue(EvvilixOrderFields.BuyerEmail, buyerAddress.Email, true);
                        browseMessageTable.SetValue(EvvilixOrderFields.BuyerStateRegion, buyerAddress.StateRegion, true);

                        // Invoice and delivery addresses also carry Id and Culture, which the
                        // buyer columns lack. Their Place property is written to the City column,
                        // while the buyer's goes to BuyerPlace.
                        string invoiceAddressXml = browseMessageTable.GetValue(EvvilixOrderFields.InvoiceAddress) as string;
                        WebUserAddress invoiceAddress = WebUserAddress.CreateWebUserAddress(invoiceAddressXml) ?? new WebUserAddress();

                        browseMessageTable.SetValue(EvvilixOrderFields.InvoiceName, invoiceAddress.Name, true);
                        browseMessageTable.SetValue(EvvilixOrderFields.InvoiceId, invoiceAddress.Id, true);
                        browseMessageTable.SetValue(EvvilixOrderFields.InvoiceAddress1, invoiceAddress.Address1, true);
                        browseMessageTable.SetValue(EvvilixOrderFields.InvoiceAddress2, invoiceAddress.Address2, true);
                        browseMessageTable.SetValue(EvvilixOrderFields.InvoiceAddress3, invoiceAddress.Address3, true);
                        browseMessageTable.SetValue(EvvilixOrderFields.InvoiceAddress4, invoiceAddress.Address4, true);
                        browseMessageTable.SetValue(EvvilixOrderFields.InvoiceCountry, invoiceAddress.Country, true);
                        browseMessageTable.SetValue(EvvilixOrderFields.InvoiceZipCode, invoiceAddress.ZipCode, true);
                        browseMessageTable.SetValue(EvvilixOrderFields.InvoiceCity, invoiceAddress.Place, true);
                        browseMessageTable.SetValue(EvvilixOrderFields.InvoicePhone, invoiceAddress.Phone, true);
                        browseMessageTable.SetValue(EvvilixOrderFields.InvoiceEmail, invoiceAddress.Email, true);
                        browseMessageTable.SetValue(EvvilixOrderFields.InvoiceCulture, invoiceAddress.Culture, true);
                        browseMessageTable.SetValue(EvvilixOrderFields.InvoiceRegion, invoiceAddress.StateRegion, true);

                        string deliveryAddressXml = browseMessageTable.GetValue(EvvilixOrderFields.DeliveryAddress) as string;
                        WebUserAddress deliveryAddress = WebUserAddress.CreateWebUserAddress(deliveryAddressXml) ?? new WebUserAddress();

                        browseMessageTable.SetValue(EvvilixOrderFields.DeliveryName, deliveryAddress.Name, true);
                        browseMessageTable.SetValue(EvvilixOrderFields.DeliveryId, deliveryAddress.Id, true);
                        browseMessageTable.SetValue(EvvilixOrderFields.DeliveryAddress1, deliveryAddress.Address1, true);
                        browseMessageTable.SetValue(EvvilixOrderFields.DeliveryAddress2, deliveryAddress.Address2, true);
                        browseMessageTable.SetValue(EvvilixOrderFields.DeliveryAddress3, deliveryAddress.Address3, true);
                        browseMessageTable.SetValue(EvvilixOrderFields.DeliveryAddress4, deliveryAddress.Address4, true);
                        browseMessageTable.SetValue(EvvilixOrderFields.DeliveryCountry, deliveryAddress.Country, true);
                        browseMessageTable.SetValue(EvvilixOrderFields.DeliveryZipCode, deliveryAddress.ZipCode, true);
                        browseMessageTable.SetValue(EvvilixOrderFields.DeliveryCity, deliveryAddress.Place, true);
                        browseMessageTable.SetValue(EvvilixOrderFields.DeliveryPhone, deliveryAddress.Phone, true);
                        browseMessageTable.SetValue(EvvilixOrderFields.DeliveryEmail, deliveryAddress.Email, true);
                        browseMessageTable.SetValue(EvvilixOrderFields.DeliveryCulture, deliveryAddress.Culture, true);
                        browseMessageTable.SetValue(EvvilixOrderFields.DeliveryRegion, deliveryAddress.StateRegion, true);

                        // The address columns are already filled at this point, so a row whose
                        // MoreValues yields no object loses only its user-defined columns.
                        // Continue goes on to the FetchNext condition.
                        string moreValues = browseMessageTable.GetValue(EvvilixOrderFields.MoreValues) as string;
                        OrderMoreValues orderMoreValues = OrderMoreValues.CreateOrderMoreValues(moreValues);
                        if (orderMoreValues == null)
                        {
                            continue;
                        }

                        foreach (DictionaryEntry sal in orderMoreValues)
                        {
                            string key = sal.Key as string;
                            string value = sal.Value as string;
                            browseMessageTable.SetValue(key, value, true);
                            browseMessageTable.SetColumnProperty(key, "UserDefined", true);
                        }
                    }
                    while (browseMessageTable.FetchNext());
                    // The four packed columns are dropped only when at least one row was read. An
                    // empty result keeps the raw schema rather than the flat shape that
                    // GetOrderTable returns.
                    browseMessageTable.Columns.Remove("MoreValues");
                    browseMessageTable.Columns.Remove("BuyerAddress");
                    browseMessageTable.Columns.Remove("InvoiceAddress");
                    browseMessageTable.Columns.Remove("DeliveryAddress");
                }
                response.Body["Data"] = browseMessageTable;
                response.Head.ErrorCode = 0;
            }
            else
            {
                response.Head.ErrorCode = (int)eShopErrorCode.UnableToPopulateBrowseDataTable;
                if (database.LastError != null)
                {
                    response.Head.ErrorMessage = database.LastError.Message;
                }
            }
        }

        /// <summary>
        /// Builds an empty order table in the flat shape GetOrder produces. The four packed columns
        /// are dropped and each address part is added as a string column, so the table can be
        /// filled and passed to SaveOrder.
        /// </summary>
        private static void GetOrderTable(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            Database database = eShopAdapter.GetDatabase(session);

            if (database == null)
            {
                string errorMessage = eShopError.SetError(response, eShopErrorCode.InvalidEShopInstance);
                Logging.Log(LogContent.Error, errorMessage);
                return;
            }

            DataTable table = database.CreateDataTable("EvvilixOrder");
            // When no table can be created, nothing is placed in the response body.
            if (table != null)
            {
                Type stringType = typeof(string);
                table.Columns.Remove(EvvilixOrderFields.BuyerAddress.ToString());
                table.Columns.Remove(EvvilixOrderFields.InvoiceAddress.ToString());
                table.Columns.Remove(EvvilixOrderFields.DeliveryAddress.ToString());
                table.Columns.Remove(EvvilixOrderFields.MoreValues.ToString());
                table.Columns.Add(EvvilixOrderFields.BuyerName.ToString(), stringType);
                table.Columns.Add(EvvilixOrderFields.BuyerAddress1.ToString(), stringType);
                table.Columns.Add(EvvilixOrderFields.BuyerAddress2.ToString(), stringType);
                table.Columns.Add(EvvilixOrderFields.BuyerAddress3.ToString(), stringType);
                table.Columns.Add(EvvilixOrderFields.BuyerAddress4.ToString(), stringType);
                table.Columns.Add(EvvilixOrderFields.BuyerCountry.ToString(), stringType);
                table.Columns.Add(EvvilixOrderFields.BuyerZipCode.ToString(), stringType);
                table.Columns.Add(EvvilixOrderFields.BuyerPlace.ToString(), stringType);
                table.Columns.Add(EvvilixOrderFields.BuyerPhone.ToString(), stringType);
                table.Columns.Add(EvvilixOrderFields.BuyerEmail.ToString(), stringType);
                table.Columns.Add(EvvilixOrderFields.BuyerStateRegion.ToString(), stringType);

                table.Columns.Add(EvvilixOrderFields.DeliveryName.ToString(), stringType);
                table.Columns.Add(EvvilixOrderFields.DeliveryAddress1.ToString(), stringType);
                table.Columns.Add(EvvilixOrderFields.DeliveryAddress2.ToString(), stringType);
                table.Columns.Add(EvvilixOrderFields.DeliveryAddress3.ToString(), stringType);
                table.Columns.Add(EvvilixOrderFields.DeliveryAddress4.ToString(), stringType);
                table.Columns.Add(EvvilixOrderFields.DeliveryCountry.ToString(), stringType);
                table.Columns.Add(EvvilixOrderFields.DeliveryZipCode.ToString(), stringType);
                table.Columns.Add(EvvilixOrderFields.DeliveryCity.ToString(), stringType);
                table.Columns.Add(EvvilixOrderFields.DeliveryPhone.ToString(), stringType);
                table.Columns.Add(EvvilixOrderFields.DeliveryEmail.ToString(), stringType);
                table.Columns.Add(EvvilixOrderFields.DeliveryCulture.ToString(), stringType);
                table.Columns.Add(EvvilixOrderFields.DeliveryRegion.ToString(), stringType);

                table.Columns.Add(EvvilixOrderFields.InvoiceName.ToString(), stringType);
                table.Columns.Add(EvvilixOrderFields.InvoiceAddress1.ToString(), stringType);
                table.Columns.Add(EvvilixOrderFields.InvoiceAddress2.ToString(), stringType);
                table.Columns.Add(EvvilixOrderFields.InvoiceAddress3.ToString(), stringType);
                table.Columns.Add(EvvilixOrderFields.InvoiceAddress4.ToString(), stringType);
                table.Columns.Add(EvvilixOrderFields.InvoiceCountry.ToString(), stringType);
                table.Columns.Add(EvvilixOrderFields.InvoiceZipCode.ToString(), stringType);
                table.Columns.Add(EvvilixOrderFields.InvoiceCity.ToString(), stringType);
                table.Columns.Add(EvvilixOrderFields.InvoicePhone.ToString(), stringType);
                table.Columns.Add(EvvilixOrderFields.InvoiceEmail.ToString(), stringType);
                table.Columns.Add(EvvilixOrderFields.InvoiceCulture.ToString(), stringType);
                table.Columns.Add(EvvilixOrderFields.InvoiceRegion.ToString(), stringType);
                response.Body["Data"] = new BrowseDataTable(table);
                response.Head.ErrorCode = 0;
            }
        }

        /// <summary>
        /// Saves the first row of the sent order table. The flat address columns and UserDefined
        /// columns are packed into the four text columns, and then the row is written.
        /// </summary>
        private static void SaveOrder(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            Database database = eShopAdapter.GetDatabase(session);

            if (database == null)
            {
                string errorMessage = eShopError.SetError(response, eShopErrorCode.InvalidEShopInstance);
                Logging.Log(LogContent.Error, errorMessage);
                return;
            }

            BrowseDataTable table = request.Body["Data"] as BrowseDataTable;
            if (table == null)
            {
                return;
            }

            if (table.FetchFirst())
            {
                // All three addresses and the extra values are built from new objects, so the
                // stored packed text is replaced rather than merged. The as string casts give null
                // for non-string cells; for example, a numeric zip code value becomes null instead
                // of text.
                WebUserAddress buyerAddress = new WebUserAddress();
                WebUserAddress invoiceAddress = new WebUserAddress();
                WebUserAddress deliveryAddress = new WebUserAddress();
                OrderMoreValues orderMoreValues = new OrderMoreValues();

                buyerAddress.Name = table.GetValue(EvvilixOrderFields.BuyerName) as string;
                buyerAddress.Address1 = table.GetValue(EvvilixOrderFields.BuyerAddress1) as string;
                buyerAddress.Address2 = table.GetValue(EvvilixOrderFields.BuyerAddress2) as string;
                buyerAddress.Address3 = table.GetValue(EvvilixOrderFields.BuyerAddress3) as string;
                buyerAddress.Address4 = table.GetValue(EvvilixOrderFields.BuyerAddress4) as string;
                buyerAddress.Country = table.GetValue(EvvilixOrderFields.BuyerCountry) as string;
                buyerAddress.ZipCode = table.GetValue(EvvilixOrderFields.BuyerZipCode) as string;
                buyerAddress.Place = table.GetValue(EvvilixOrderFields.BuyerPlace) as string;
                buyerAddress.StateRegion = table.GetValue(EvvilixOrderFields.BuyerStateRegion) as string;
                buyerAddress.Phone = table.GetValue(EvvilixOrderFields.BuyerPhone) as string;
                buyerAddress.Email = table.GetValue(EvvilixOrderFields.BuyerEmail) as string;

                invoiceAddress.Name = table.GetValue(EvvilixOrderFields.InvoiceName) as string;
                invoiceAddress.Id = table.GetValue(EvvilixOrderFields.InvoiceId) as string;
                invoiceAddress.Address1 = table.GetValue(EvvilixOrderFields.InvoiceAddress1) as string;
                invoiceAddress.Address2 = table.GetValue(EvvilixOrderFields.InvoiceAddress2) as string;
                invoiceAddress.Address3 = table.GetValue(EvvilixOrderFields.InvoiceAddress3) as string;
                invoiceAddress.Address4 = table.GetValue(EvvilixOrderFields.InvoiceAddress4) as string;
                invoiceAddress.Country = table.GetValue(EvvilixOrderFields.InvoiceCountry) as string;
                invoiceAddress.ZipCode = table.GetValue(EvvilixOrderFields.InvoiceZipCode) as string;
                // For invoice and delivery, Place is read from the City columns, matching the
                // column names GetOrder writes; the buyer's Place comes from BuyerPlace.
                invoiceAddress.Place = table.GetValue(EvvilixOrderFields.InvoiceCity) as string;
                invoiceAddress.Culture = table.GetValue(EvvilixOrderFields.InvoiceCulture) as string;
                invoiceAddress.StateRegion = table.GetValue(EvvilixOrderFields.InvoiceRegion) as string;
                invoiceAddress.Phone = table.GetValue(EvvilixOrderFields.InvoicePhone) as string;
                invoiceAddress.Email = table.GetValue(EvvilixOrderFields.InvoiceEmail) as string;

                deliveryAddress.Name = table.GetValue(EvvilixOrderFields.DeliveryName) as string;
                deliveryAddress.Id = table.GetValue(EvvilixOrderFields.DeliveryId) as string;
                deliveryAddress.Address1 = table.GetValue(EvvilixOrderFields.DeliveryAddress1) as string;
                deliveryAddress.Address2 = table.GetValue(EvvilixOrderFields.DeliveryAddress2) as string;
                deliveryAddress.Address3 = table.GetValue(EvvilixOrderFields.DeliveryAddress3) as string;
                deliveryAddress.Address4 = table.GetValue(EvvilixOrderFields.DeliveryAddress4) as string;
                deliveryAddress.Country = table.GetValue(EvvilixOrderFields.DeliveryCountry) as string;
                deliveryAddress.ZipCode = table.GetValue(EvvilixOrderFields.DeliveryZipCode) as string;
                deliveryAddress.Place = table.GetValue(EvvilixOrderFields.DeliveryCity) as string;
                deliveryAddress.Culture = table.GetValue(EvvilixOrderFields.DeliveryCulture) as string;
                deliveryAddress.StateRegion = table.GetValue(EvvilixOrderFields.DeliveryRegion) as string;
                deliveryAddress.Phone = table.GetValue(EvvilixOrderFields.DeliveryPhone) as string;
                deliveryAddress.Email = table.GetValue(EvvilixOrderFields.DeliveryEmail) as string;

                // User-defined columns
                foreach (DataColumn column in table.Columns)
                {
                    // Same packing rule as in SaveOrderLine: only columns flagged UserDefined end
                    // up in MoreValues, each stored as its string form.
                    if (column.ExtendedProperties["UserDefined"] != null)
                    {
                        orderMoreValues[column.ColumnName] = table.GetValue(column.ColumnName).Convert<string>();
                    }
                }

                // These four values are written into the row before GetWriter takes table.Current,
                // so the writer sees the repacked text.
                table.SetValue(EvvilixOrderFields.BuyerAddress, buyerAddress.GetXml(), true);
                table.SetValue(EvvilixOrderFields.InvoiceAddress, invoiceAddress.GetXml(), true);
                table.SetValue(EvvilixOrderFields.DeliveryAddress, deliveryAddress.GetXml(), true);
                table.SetValue(EvvilixOrderFields.MoreValues, orderMoreValues.GetXml(), true);

                Writer writer = database.GetWriter(table.Current);
                if (writer.Save())
                {
                    // Read from the same row after the save, so the caller gets the order number
                    // as the row holds it once the save has run.
                    response.Body["EvvilixOrderNo"] = table.GetValue(EvvilixOrderFields.EvvilixOrderNo);
                    response.Head.ErrorCode = 0;
                }
                else
                {
                    response.Head.ErrorCode = (int)eShopErrorCode.UnableToPopulateBrowseDataTable;
                    response.Head.ErrorMessage = "Error saving order in eShop database.";
                }
            }
            // The request's table is disposed on every path past the null check, even when
            // FetchFirst found no row.
            table.Dispose(); table = null;
        }

        /// <summary>
        /// Deletes each row of the sent table through one writer bound to the order table, using
        /// the same copy-then-delete loop as DeleteOrderLines. This method does not remove any
        /// order lines.
        /// </summary>
        private static void DeleteOrder(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            Database database = eShopAdapter.GetDatabase(session);
            if (database == null)
            {
                string errorMessage = eShopError.SetError(response, eShopErrorCode.InvalidEShopInstance);
                Logging.Log(LogContent.Error, errorMessage);
                return;
            }

            BrowseDataTable table = request.Body["Data"] as BrowseDataTable;
            if (table == null)
            {
                return;
            }

            bool result = true;
            Writer writer = database.GetWriter("EvvilixOrder");
            // Copied to an array so that deletes cannot disturb the enumeration, as in
            // DeleteOrderLines.
            DataRow[] rows = new DataRow[table.Rows.Count];
            table.Rows.CopyTo(rows, 0);
            foreach (DataRow row in rows)
            {
                writer.Row = row;
                result &= writer.Delete();
            }

            // ErrorCode stays 0 even when some deletes fail; the message alone signals a partial
            // failure.
            response.Head.ErrorCode = 0;
            if (!result)
            {
                response.Head.ErrorMessage = "One or more rows couldn't be deleted.";
            }

            table.Dispose(); table = null;
        }

        /// <summary>
        /// Decides whether an order of a given total may proceed for a customer. It sets
        /// response.Body["CreditControl"] from the configured flags and from figures returned by
        /// the ERP system endpoint for the configured client type.
        /// </summary>
        private void OrderCreditControl(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            Database database = eShopAdapter.GetDatabase(session);
            if (database == null)
            {
                Logging.Log(LogContent.Error, eShopError.SetError(response, eShopErrorCode.InvalidEShopInstance));
                return;
            }

            // The three body values are unboxed directly, so each must be present with exactly
            // this type. For example, an int sent as OrderTotal throws instead of converting.
            int customerNo = (int)request.Body["CustomerNo"];
            decimal orderTotal = (decimal)request.Body["OrderTotal"];
            bool creditCardEnabled = (bool)request.Body["CreditCardEnabled"];

            eShopConfiguration configuration = ConfigurationServices.GetConfiguration(session, false);
            if (configuration == null)
            {
                eShopError.SetError(response, eShopErrorCode.InvalidEShopConfiguration);
                return;
            }
            CreditControl creditControl = configuration.GeneralConfiguration.CreditControlFlags;

            // With credit control disabled in the configuration, the answer is always Ok and no
            // message goes to the ERP endpoint.
            if ((creditControl & CreditControl.Enabled) != CreditControl.Enabled)
            {
                response.Body["CreditControl"] = CreditControlCodes.Ok;
                return;
            }

            // The client type picks which system address receives the credit request, and later
            // picks which decision rules are applied.
            string receivingAddress;
            if (configuration.GeneralConfiguration.ClientType == ErpClientType.GalbemexBusiness)
            {
                receivingAddress = "Business.System";
            }
            else
            {
                receivingAddress = "Global.System";
            }

            // The request carries only CustomerNo and the session id. The order total and card
            // flag stay local and are used only in the decision below.
            IMessage creditRequest = new Message(MessageType.ActionRequest, new MessageBody(), this.MyAddress, new Address(receivingAddress), "GetCreditControl", session.SessionId);
            creditRequest.Body["CustomerNo"] = customerNo;
            creditRequest.Head.SameThread = true;

            // SendMessage is given 10000 as its wait limit. A null reply is reported as
            // GetCreditInfoServiceTimeout, naming the address that was asked.
            IMessage creditResponse = this.MyEndpoint.SendMessage(creditRequest, 10000);
            if (creditResponse == null)
            {
                string errorMessage = eShopError.SetError(response, eShopErrorCode.GetCreditInfoServiceTimeout, "GetCreditInfo, " + receivingAddress);
                Logging.Log(LogContent.Error, errorMessage);
                return;
            }

            // A reply with a non-zero error code fails the check with CreditControlFailed and
            // passes the remote message on; no CreditControl value is set in that case.
            if (creditResponse.Head.ErrorCode != 0)
            {
                response.Head.ErrorCode = (int)eShopErrorCode.CreditControlFailed;
                response.Head.ErrorMessage = creditResponse.Head.ErrorMessage;
                Logging.Log(LogContent.Error, "Unable to complete credit control check.", creditResponse.Head.ErrorMessage);
                return;
            }

            // Reply fields that are missing default to false or zero. With every field at its
            // default, the zero limit passes the check and the denied flag is 0, so the result is
            // Ok.
            if (configuration.GeneralConfiguration.ClientType == ErpClientType.GalbemexBusiness)
            {
                bool customerCreditBlock = creditResponse.Body.Get<bool>("CustomerCreditBlock", false);
                decimal customerCreditLimit = creditResponse.Body.Get<decimal>("CustomerCreditLimit", 0);
                decimal customerOrderBalance = creditResponse.Body.Get<decimal>("CustomerOrderBalance", 0);
                decimal customerReceivables = creditResponse.Body.Get<decimal>("CustomerReceivable", 0);
                byte creditDeniedFlag = creditResponse.Body.Get<byte>("CreditDeniedFlag", 0);
                byte creditLimitFlag = creditResponse.Body.Get<byte>("CreditLimitFlag", 0);
                byte overdueInvoicesFlag = creditResponse.Body.Get<byte>("OverdueInvoicesFlag", 0);

                // (1) Check customer credit
                bool creditLimit = false;
                if (creditLimitFlag == 0)
                {
                    // Check credit limit in relation to the order value (NOT the saldo, which is checked in the next test)
                    if (customerCreditLimit == decimal.Zero || (orderTotal + customerReceivables < customerCreditLimit))
                    {
                        creditLimit = true;
                    }
                }
                else
                {
                    // Check saldo AND credit limit in relation to the order value
                    if (customerCreditLimit == decimal.Zero || (orderTotal + customerOrderBalance + customerReceivables < customerCreditLimit))
                    {
                        creditLimit = true;
                    }
                }

                // (2) Business logic
                if (creditLimit == true)
                {
                    // Only the combination of a non-zero denied flag and the block set stops the
                    // Ok path here; either one alone lets the order through.
                    if (creditDeniedFlag == 0 || !customerCreditBlock) // No credit <> Block order   OR NOT Block order status
                    {
                        // Just let the order through
                        response.Body["CreditControl"] = CreditControlCodes.Ok;
                    }
                    else
                    {
                        if (creditDeniedFlag == 1) // Status: Only allow credit card payments
                        {
                            // Test in the response message that we are paying with credit card, just tell customer to add a valid credit card
                            if ((creditControl & CreditControl.OnlyAllowAtCreditCarded) == CreditControl.OnlyAllowAtCreditCarded)
                            {
                                response.Body["CreditControl"] = CreditControlCodes.CreditCardRequired;
                            }
                            else
                            {
                                response.Body["CreditControl"] = CreditControlCodes.Warning;
                            }
                        }
                        else
                        {
                            response.Body["CreditControl"] = CreditControlCodes.OrderBlocked; // We have to block the order
                        }
                    }
                }
                else
                {
                    // We are paying with credit card!
                    if (creditCardEnabled && (creditControl & CreditControl.OnlyAllowAtCreditCarded) == CreditControl.OnlyAllowAtCreditCarded)
                    {
                        response.Body["CreditControl"] = CreditControlCodes.CreditCardRequired;
                    }
                    else
                    {
                        // Trace with the limit failed and no card: denied flag 0 with
                        // creditLimitFlag 0 maps overdue flag 0 to Ok, 2 to OrderBlocked and any
                        // other value to Warning. With a non-zero creditLimitFlag, only 2 blocks
                        // and other values warn.
                        if (creditDeniedFlag == 0 || !customerCreditBlock) // No credit <> Block order   OR   NOT Block order status
                        {
                            if (creditLimitFlag == 0)
                            {
                                if (overdueInvoicesFlag == 0)
                                {
                                    response.Body["CreditControl"] = CreditControlCodes.Ok;
                                }
                                else if (overdueInvoicesFlag == 2)
                                {
                                    response.Body["CreditControl"] = CreditControlCodes.OrderBlocked;
                                }
                                else
                                {
                                    response.Body["CreditControl"] = CreditControlCodes.Warning;
                                }
                            }
                            else
                            {
                                if (creditLimitFlag == 2)
                                {
                                    response.Body["CreditControl"] = CreditControlCodes.OrderBlocked;
                                }
                                else
                                {
                                    response.Body["CreditControl"] = CreditControlCodes.Warning;
                                }
                            }
                        }
                        else
                        {
                            // Denied and blocked: with flag 1, a creditLimitFlag of 2 still
                            // blocks, otherwise the result is CreditCardRequired or Warning
                            // depending on OnlyAllowAtCreditCarded. Any other denied value blocks
                            // the order.
                            if (creditDeniedFlag == 1) // Status: Only allow credit card payments
                            {
                                if (creditLimitFlag == 2) // Exceeded credit limit - cannot be bypassed
                                {
                                    response.Body["CreditControl"] = CreditControlCodes.OrderBlocked;
                                }
                                else
                                {
                                    // Test in the response message that we are paying with credit card, just tell customer to add a valid credit card
                                    if ((creditControl & CreditControl.OnlyAllowAtCreditCarded) == CreditControl.OnlyAllowAtCreditCarded)
                                    {
                                        response.Body["CreditControl"] = CreditControlCodes.CreditCardRequired;
                                    }
                                    else
                                    {
                                        response.Body["CreditControl"] = CreditControlCodes.Warning;
                                    }
                                }
                            }
                            else
                            {
                                response.Body["CreditControl"] = CreditControlCodes.OrderBlocked; // We have to block the order
                            }
                        }
                    }
                }
            }
            else if (configuration.GeneralConfiguration.ClientType == ErpClientType.GalbemexGlobal)
            {
                bool customerCreditBlock = creditResponse.Body.Get<bool>("CustomerCreditBlock", false);
                decimal customerCreditLimit = creditResponse.Body.Get<decimal>("CustomerCreditLimit", 0);
                decimal customerOrderBalance = creditResponse.Body.Get<decimal>("CustomerOrderBalance", 0);
                decimal customerReceivables = creditResponse.Body.Get<decimal>("CustomerReceivable", 0);

                // Personlig is much more simple
                if (orderTotal + customerOrderBalance + customerReceivables < customerCreditLimit)
                {
                    response.Body["CreditControl"] = CreditControlCodes.Ok;
                }
                else
                {
                    if (creditCardEnabled && (creditControl & CreditControl.OnlyAllowAtCreditCarded) == CreditControl.OnlyAllowAtCreditCarded)
                    {
                        response.Body["CreditControl"] = CreditControlCodes.CreditCardRequired;
                    }
                    else
                    {
                        // Without the card route, the customer is warned rather than blocked when
                        // not blocked in the reply, or when CustomerCreditOverrided is set in the
                        // configuration.
                        if (!customerCreditBlock || (creditControl & CreditControl.CustomerCreditOverrided) == CreditControl.CustomerCreditOverrided)
                        {
                            response.Body["CreditControl"] = CreditControlCodes.Warning;
                        }
                        else
                        {
                            response.Body["CreditControl"] = CreditControlCodes.OrderBlocked;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks that the attester may act on the order and, when a new state is given, stores the
        /// state with its note and optional label and then tries to send the matching mail.
        /// </summary>
        private void AttestOrder(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            Database database = eShopAdapter.GetDatabase(session);
            if (database == null)
            {
                string errorMessage = eShopError.SetError(response, eShopErrorCode.InvalidEShopInstance);
                Logging.Log(LogContent.Error, errorMessage);
                return;
            }

            // Missing or unconvertible numbers become 0; an order number of 0 is rejected below,
            // once the configuration has been checked.
            int orderNo = request.Body["EvvilixOrderNo"].Convert(0);
            int attesterNo = request.Body["AttesterNo"].Convert(0);
            EvvilixOrderState orderState = EvvilixOrderState.None;
            if (request.Body.ContainsKey("OrderState"))
            {
                // Cast directly, so the body value must be this enum or a boxed value of its exact
                // underlying type, or the cast throws.
                orderState = ((EvvilixOrderState)request.Body["OrderState"]);
            }

            eShopConfiguration configuration = ConfigurationServices.GetConfiguration(session, false);
            if (configuration == null)
            {
                eShopError.SetError(response, eShopErrorCode.InvalidEShopConfiguration);
                return;
            }


            if (orderNo == 0)
            {
                eShopError.SetError(response, eShopErrorCode.MissingParameter, "EvvilixOrderNo");
                return;
            }


            // The stored query decides whether attesterNo may attest this order. A null, DBNull or
            // zero result is refused with CanOnlyUpdateOwnRows. The result is unboxed as int, so
            // the query must return an int.
            object scalar = database.ExecuteScalar("qry_Order_Attest_Permission",
                "@EvvilixOrderNo", orderNo,
                "@AttestUser", attesterNo);

            if (scalar == null || scalar == DBNull.Value || ((int)scalar) == 0)
            {
                eShopError.SetError(response, eShopErrorCode.CanOnlyUpdateOwnRows, "EvvilixOrderNo: " + orderNo);
                return;
            }

            // Without an OrderState, or with None, the method stops after the permission check and
            // reports success, so such a call checks permission and changes nothing.
            if (orderState != EvvilixOrderState.None)
            {
                int affected = 0;
                // When Label is absent, the second statement runs and leaves the stored label
                // untouched. A missing note is stored as an empty string, not as null.
                string label = (string)request.Body["Label"];
                string note = (string)request.Body["AttestationNote"] ?? string.Empty;

                if (label != null)
                {
                    affected = database.ExecuteNonQuery("UPDATE EvvilixOrder SET AttestationNote = @Note, OrderState = @State, Label = @Label WHERE EvvilixOrderNo = @OrderNo",
                        "@Note", note, "@State", (int)orderState, "@OrderNo", orderNo, "@Label", label);
                }
                else
                {
                    affected = database.ExecuteNonQuery("UPDATE EvvilixOrder SET AttestationNote = @Note, OrderState = @State WHERE EvvilixOrderNo = @OrderNo",
                        "@Note", note, "@State", (int)orderState, "@OrderNo", orderNo);
                }

                // Zero affected rows means no order row matched. UpdateFailed is reported and no
                // mail is attempted.
                if (affected <= 0)
                {
                    eShopError.SetError(response, eShopErrorCode.UpdateFailed, "EvvilixOrder");
                    return;
                }

                // Runs only after a successful update and reads the stored state back, so it sees
                // the state just written. When it decides not to send a mail it returns quietly,
                // and the response still gets ErrorCode 0.
                _SendAttestEmail(session, request, response);
            }

            response.Head.ErrorCode = 0;
        }

        /// <summary>
        /// Builds the attest mail for the order's stored state from a configured template, the
        /// order row and the parsed buyer and attester addresses, then passes it to the mail
        /// endpoint. It returns without sending whenever a prerequisite or a confirmation flag is
        /// missing.
        /// </summary>
        private void _SendAttestEmail(IFusionSession session, IMessage request, IMessage response)
        {
            Database database = eShopAdapter.GetDatabase(session);
            if (database == null)
            {
                return;
            }

            eShopConfiguration configuration = ConfigurationServices.GetConfiguration(session, false);
            if (configuration == null)
            {
                return;
            }

            // Get request parameters
            int orderNo = request.Body["EvvilixOrderNo"].Convert(0);
            int attesterNo = request.Body["AttesterNo"].Convert(0);
            String culture = request.Body["Culture"].Convert<string>();

            // Parameters ok, now fetch the order, customer and mail template
            Reader r = database.GetReader("qry_Order_Attest_Info_Mail", "@AttestUser", attesterNo, "@EvvilixOrderNo", orderNo);
            if (r == null || r.Read() == false)
            {
                return;
            }

            System.Net.Mail.MailMessage mailMessage = new System.Net.Mail.MailMessage();
            // Every exit from here on, including the returns that decide not to send, passes
            // through finally and closes the reader. The reader must stay open because the
            // template loop reads columns from it.
            try
            {
                EvvilixOrderState state = EvvilixOrderState.None;
                StringBuilder buffer = new StringBuilder();
                string buyer = r["BuyerAddress"].Convert<string>();
                string attester = r["AttesterAddress"].Convert<string>();
                // Both addresses are parsed from their stored text, and the template lookups below
                // read properties from these objects.
                WebUserAddress buyerAddress = WebUserAddress.CreateWebUserAddress(buyer);
                WebUserAddress attesterAddress = WebUserAddress.CreateWebUserAddress(attester);

                // Common settings
                mailMessage.From = new System.Net.Mail.MailAddress(
                    configuration.GeneralConfiguration.SenderEmail,
                    configuration.GeneralConfiguration.SenderName);

                // Set the mail template for each new order state, etc. confirmation message to attester, denied/pending message to buyer
                int os = r["OrderState"].Convert(0);
                // A stored number outside the enum's defined values leaves state at None, which
                // sends no mail.
                if (Enum.IsDefined(typeof(EvvilixOrderState), os))
                {
                    state = (EvvilixOrderState)Enum.ToObject(typeof(EvvilixOrderState), os);
                }

                String mailTemplate = null;

                // The state chooses template, recipient and subject. AttestDenied goes to the
                // buyer when AttestConfirmationYesNo is non-zero. PendingAttest goes to the
                // attester when AttesterEmailConfirmation is non-zero. Quotation or Order goes to
                // the buyer with the confirmed template under the same flag as AttestDenied.
                if (state == EvvilixOrderState.AttestDenied)
                {
                    int yesno = r["AttestConfirmationYesNo"].Convert(0);
                    if (yesno != 0)
                    {
                        mailTemplate = configuration.GeneralConfiguration.MailAttestDeniedTemplate;
                        mailMessage.To.Add(new System.Net.Mail.MailAddress(
                            buyerAddress.Email,
                            buyerAddress.Name));
                        mailMessage.Subject = configuration.Texts.GetText("TXT_ORDER_ATTEST_REJECTED_SUBJECT", culture);
                    }
                    else
                    {
                        // do not send attest denied email, denial note else not visible for attestant
                        return;
                    }
                }
                else if (state == EvvilixOrderState.PendingAttest)
                {
                    int to_attester = r["AttesterEmailConfirmation"].Convert(0);
                    if (to_attester != 0)
                    {
                        mailTemplate = configuration.GeneralConfiguration.MailAttestPendingTemplate;
                        mailMessage.To.Add(new System.Net.Mail.MailAddress(
                            attesterAddress.Email,
                            attesterAddress.Name));
                        mailMessage.Subject = configuration.Texts.GetText("TXT_ORDER_ATTEST_PENDING_SUBJECT", culture);
                    } else
                    {
                        // do not send attest pending request thanks message, pending request message else not visible for sender
                        return;
                    }
                }
                else if (state == EvvilixOrderState.Quotation
                    || state == EvvilixOrderState.Order)
                {
                    int yesno = r["AttestConfirmationYesNo"].Convert(0);

                    if (yesno != 0)
                    {
                        mailTemplate = configuration.GeneralConfiguration.MailAttestConfirmedTemplate;
                        mailMessage.To.Add(new System.Net.Mail.MailAddress(
                            buyerAddress.Email,
                            buyerAddress.Name));
                        mailMessage.Subject = configuration.Texts.GetText("TXT_ORDER_ATTEST_CONFIRMED_SUBJECT", culture);
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    // state is none, incomplete or other, just save without email
                    return;
                }

                // Mailbody: Iterate over template and replace template texts and columns
                MatchCollection matches =
                    Regex.Matches(mailTemplate, "%(?<texts>TXT_[\\w-]+)%|%(?<columns>[\\w-]+)%|(?<fill>[\\s\\S])", RegexOptions.IgnoreCase);

                foreach (Match match in matches)
                {
                    // The specially handled names are tested before the prefix branches and the
                    // row lookup. Matching ignores case, so %orderstate% is treated like
                    // %OrderState%.
                    if (match.Groups["columns"].Success)
                    {
                        int ordinal = 0;
                        String columnName = match.Groups["columns"].Value;

                        // Specially handled
                        if (columnName.Equals("OrderState", StringComparison.OrdinalIgnoreCase))
                        {
                            // Appends the enum's name, not its number.
                            buffer.Append(state);
                        }
                        else if (columnName.Equals("EvvilixOrderNo", StringComparison.OrdinalIgnoreCase))
                        {
                            buffer.Append(orderNo);
                        }
                        else if (columnName.Equals("AttesterNo", StringComparison.OrdinalIgnoreCase))
                        {
                            // Checked ahead of the Attester prefix branch, which would otherwise
                            // take AttesterNo and look for a property named No.
                            buffer.Append(attesterNo);
                        }
                        else if (columnName.StartsWith("Attester", StringComparison.OrdinalIgnoreCase))
                        {
                            // %AttesterEmail% strips eight characters and reads the public Email
                            // property of attesterAddress by reflection. The lookup has no
                            // IgnoreCase flag, so the remainder must match the property's case. A
                            // name with no such property makes InvokeMember throw, and the finally
                            // block still runs.
                            object value = attesterAddress.GetType()
                                .InvokeMember(columnName.Substring(8), // strip "Attester" from column name
                                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty,
                                    null, // binder 
                                    attesterAddress,
                                    null // args
                                    );
                            buffer.Append(value);
                        }
                        else if (columnName.StartsWith("Buyer", StringComparison.OrdinalIgnoreCase))
                        {
                            // Same rule for the buyer after stripping five characters; for
                            // example, %BuyerZipCode% reads the ZipCode property of buyerAddress.
                            object value = buyerAddress.GetType()
                                .InvokeMember(columnName.Substring(5), // strip "Buyer" from column name
                                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty,
                                    null, // binder 
                                    buyerAddress,
                                    null // args
                                    );
                            buffer.Append(value);
                        }
                        else if ((ordinal = r.GetOrdinal(columnName)) > 0)
                        {
                            // Any other name is read from the query row at the ordinal returned by
                            // GetOrdinal.
                            buffer.Append(r.GetValue(ordinal));
                        }
                        else
                        {
                            // A name that matched nothing above is written as plain text without
                            // its percent signs; for example, %Foo% becomes Foo.
                            buffer.Append(columnName);
                        }
                    }
                    else if (match.Groups["texts"].Success)
                    {
                        // Texts come from the configuration in the request's culture. When GetText
                        // returns null, the key itself is written; for example, TXT_GREETING stays
                        // TXT_GREETING.
                        String key = match.Groups["texts"].Value;
                        string translated = configuration.Texts.GetText(key, culture);
                        buffer.Append(translated ?? key);
                    }
                    else
                    {
                        // Fill matches are single characters copied unchanged, so no template text
                        // is lost between tokens.
                        buffer.Append(match.Groups["fill"].Value);
                    }
                }

                // The configuration decides whether the body is sent as HTML. The body is always
                // encoded as UTF-8.
                mailMessage.IsBodyHtml = configuration.GeneralConfiguration.HtmlPart;
                mailMessage.Body = buffer.ToString();
                mailMessage.BodyEncoding = Encoding.UTF8;

            }
            finally
            {
                r.Close();
            }

            MessageBody messageBody = new MessageBody();
            // The finished mail goes to the mail endpoint as an Action message with the request's
            // session id. No reply is awaited or checked, so a mail failure never reaches the
            // attest response.
            IMessage message = new Message(MessageType.Action, messageBody, MyAddress, new Address("Fusion.Mail"), "SendMail", request.Head.SessionId);
            messageBody["Message"] = mailMessage;
            this.MyEndpoint.SendMessage(message);
        }

        /// <summary>
        /// Reports whether any order matches the given label, order number, state or web user. It
        /// counts rows with a query built from only the values the caller actually supplied.
        /// </summary>
        private static void OrderExists(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
        {
            Database database = eShopAdapter.GetDatabase(session);
            if (database == null)
            {
                string errorMessage = eShopError.SetError(response, eShopErrorCode.InvalidEShopInstance);
                Logging.Log(LogContent.Error, errorMessage);
                return;
            }

            QueryBuilder query = new QueryBuilder(@"SELECT COUNT(EvvilixOrderNo) FROM EvvilixOrder");
            ArrayList queryArgs = new ArrayList();

            // A label is used whenever it is present, even when empty.
            string label = request.Body["Label"].Convert<string>();
            if (label != null)
            {
                query.AddFilter("Label = @Label");
                queryArgs.Add("@Label");
                queryArgs.Add(label);
            }

            // Numbers default to -1 and only positive values add a filter, so an order number,
            // state or user of 0 is treated as not given.
            int orderNo = request.Body["OrderNo"].Convert(-1);
            if (orderNo > 0)
            {
                query.AddFilter("EvvilixOrderNo = @EvvilixOrderNo");
                queryArgs.Add("@EvvilixOrderNo");
                queryArgs.Add(orderNo);
            }

            int orderState = request.Body["OrderState"].Convert(-1);
            if (orderState > 0)
            {
                query.AddFilter("OrderState = @OrderState");
                queryArgs.Add("@OrderState");
                queryArgs.Add(orderState);
            }

            int webUserNo = request.Body["WebUserNo"].Convert(-1);
            if (webUserNo > 0)
            {
                query.AddFilter("WebUserNo = @WebUserNo");
                queryArgs.Add("@WebUserNo");
                queryArgs.Add(webUserNo);
            }

            // Without any filter the count would cover the whole table, so the call is refused
            // with MissingParameter.
            if (queryArgs.Count == 0)
            {
                string errorMessage = eShopError.SetError(response, eShopErrorCode.MissingParameter, "None of the body properties is valid in this context");
                Logging.Log(LogContent.Error, errorMessage);
                return;
            }

            // queryArgs holds flat name/value pairs. For example, Label A and WebUserNo 7 give
            // ["@Label", "A", "@WebUserNo", 7], matching the two filters added to the query.
            object scalar = database.ExecuteScalar(query.ToString(), (object[])queryArgs.ToArray(typeof(object)));
            if (scalar != null)
            {
                // The count is unboxed as int, so the database must return an int for COUNT. Any
                // count above zero sets OrderFound to true.
                response.Body["OrderFound"] = ((int)scalar > 0);
            }
            else
            {
                string errorMessage = eShopError.SetError(response, eShopErrorCode.UnableToPopulateBrowseDataTable);
                Logging.Log(LogContent.Error, errorMessage);
            }
        }
    }
}
