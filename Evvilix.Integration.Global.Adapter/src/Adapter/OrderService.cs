/*
 * Serves three order requests under the "Global.Order" service name: two read handlers and one
 * save handler, each taking the session's database and failing at once if there is none. GetOrder
 * and GetOrderLine pick a model query, with a copy variant when the request flag is true, add the
 * request's filter conditions, page the rows into a "Result" table and append computed columns
 * before returning it as "Data". SaveOrder also needs the session's "VafConnection" COM server and
 * the "Order" and "OrderLines" tables. It builds an order component, starts a new order, lets the
 * helper SaveOrder write head fields and lines, and then saves and finishes or cancels, always
 * disposing the component at the end.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Evvilix.eShop.Lib;
using Evvilix.Fusion.Lib;
using Evvilix.Fusion.Lib.Utils;

using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Data.DbModel;
using Evvilix.Sys.Lib.Data.Sql;
using Evvilix.Sys.Lib.Globalization;
using Evvilix.Sys.Lib.Messaging;

namespace Evvilix.Integration.Global.Adapter
{
	/// <summary>
	/// Each handler is static and gets everything it needs from its arguments, so the class keeps
	/// no state between requests.
	/// </summary>
	public class OrderService : AdapterService
	{
		public OrderService(IFusionServer server, GlobalAdapter parent)
			: base("Global.Order", server)
		{
			// The two read handlers are registered with extra arguments that SaveOrder's
			// registration leaves out; the lambdas only forward to the private handlers.
			AddMethod("GetOrder", null, typeof(IMessageBody), (request, response, adapterService, session) => GetOrder(request, response, adapterService, session), true);
			AddMethod("GetOrderLine", null, typeof(IMessageBody), (request, response, adapterService, session) => GetOrderLine(request, response, adapterService, session), true);
			AddMethod("SaveOrder", (request, response, adapterService, session) => SaveOrder(request, response, adapterService, session));
		}

		#region Adapter methods


		/// <summary>
		/// Get Customer Order(s)
		/// </summary>
		private static void GetOrder(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
		{
			Database database = GlobalAdapter.GetDatabase(session);
			if(database == null)
				throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);

			// These casts unbox the body values, so each must be absent, null or a boxed value of
			// exactly that type, or the cast throws InvalidCastException.
			int? start = (int?)request.Body["StartRecord"];
			int? count = (int?)request.Body["MaxRecords"];
			bool? copy = (bool?)request.Body["OrderCopy"];
			FilterElements filter = request.Body["Conditions"] as FilterElements;

			// Only an explicit true selects the copy query; null and false both use qry_Order.
			QueryDef queryDef = copy.HasValue && copy.Value 
				? database.Model.GetQuery("qry_OrderCopy")
				: database.Model.GetQuery("qry_Order");

			QueryBuilder queryBuilder = new QueryBuilder(queryDef.GetQuery(database.Provider));
			// The returned values are passed with the built SQL text, so the condition list and
			// the parameters stay in step.
			List<object> parameters = queryBuilder.AddConditions(filter);
			Reader reader = database.GetReader(queryBuilder.ToString(), parameters.ToArray());
			if (reader != null)
			{
				response.Head.ErrorCode = 0;
				// start and count stay nullable and are passed on unchanged to the paging read.
				DataTable result = reader.GetDataTable("Result", start, count);
				if (result != null)
				{
					// These are DataColumn expression columns, worked out from other columns of
					// the same row, so the query must return the named source columns. Example:
					// InvoiceAmount 100 and TotalDelivery 40 give InvoAmountRemain 60.
					result.Columns.Add("InvoAmountRemain", typeof(double), "InvoiceAmount - TotalDelivery");
					result.Columns.Add("TotalPrice", typeof(double), "TotalGrossPrice - TotalVatAmount");
					result.Columns.Add("TotalDuty", typeof(double), "SpecialDuty + EnvironmentDuty");
				}
				// ErrorCode is already 0 here, so a null table is still returned as a successful
				// answer.
				response.Body["Data"] = result;
			}
			else
				throw new QueryExecutionException(database.LastError);
		}

		/// <summary>
		/// Get Customer Order Line(s)
		/// </summary>
		private static void GetOrderLine(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
		{
			Database database = GlobalAdapter.GetDatabase(session);
			if (database == null)
				throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);

			int? start = (int?)request.Body["StartRecord"];
			int? count = (int?)request.Body["MaxRecords"];
			// The copy flag has its own key, "OrderLineCopy", not the "OrderCopy" key that
			// GetOrder reads.
			bool? copy = (bool?)request.Body["OrderLineCopy"];
			FilterElements filter = request.Body["Conditions"] as FilterElements;

			QueryDef queryDef = copy.HasValue && copy.Value
				? database.Model.GetQuery("qry_OrderLineCopy")
				: database.Model.GetQuery("qry_OrderLine");

			QueryBuilder queryBuilder = new QueryBuilder(queryDef.GetQuery(database.Provider));
			List<object> parameters = queryBuilder.AddConditions(filter);
			Reader reader = database.GetReader(queryBuilder.ToString(), parameters.ToArray());
			if (reader != null)
			{
				response.Head.ErrorCode = 0;
				// As in GetOrder, a null table is returned without the computed columns.
				DataTable result = reader.GetDataTable("Result", start, count);
				if (result != null)
				{
					// Aggregate values
					result.Columns.Add("VatAmount", typeof(double), "GrossPrice - NetPrice");
					result.Columns.Add("TotalVolume", typeof(double), "Volume * Qnty");
					// Example: NetPrice 10, DiscountI 10 and Qnty 2 give 10 * 0.1 * 2 = 2.
					result.Columns.Add("TotalDiscountI", typeof(double), "NetPrice * (DiscountI / 100) * Qnty");
					// Discount II and III are taken from the line price left after the previous
					// discounts. Example: NetPrice 10, Qnty 2, TotalDiscountI 2 with DiscountII 10 gives 1.8.
					result.Columns.Add("TotalDiscountII", typeof(double), "(NetPrice * Qnty - TotalDiscountI) * (DiscountII / 100)");
					result.Columns.Add("TotalDiscountIII", typeof(double), "(NetPrice * Qnty - TotalDiscountI - TotalDiscountII) * (DiscountIII / 100)");
					// TotalLinePrice is not added here, so it has to come from the query itself.
					result.Columns.Add("TotalLineVatAmount", typeof(double), "GrossPrice * Qnty - TotalLinePrice");
					result.Columns.Add("TotalLineGrossPrice", typeof(double), "GrossPrice * Qnty");
				}


				response.Body["Data"] = result;
			}
			else
				throw new QueryExecutionException(database.LastError);
		}

		/// <summary>
		/// Save Customer Order
		/// </summary>
		private static void SaveOrder(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
		{
			Database database = GlobalAdapter.GetDatabase(session);
			if (database == null)
				throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);

			// The COM connection is read from a session user property, so the session must hold
			// one before an order can be saved.
			ComServer connection = session.GetUserProperty("VafConnection") as ComServer;
			if (connection == null)
				throw new ComServerException(ErrorMessages.NoCOMServer);

			DataTable order = request.Body["Order"] as DataTable;
			if (order == null)
				throw new ParameterNullException("Order", "DataTable");

			DataTable orderLines = request.Body["OrderLines"] as DataTable;
			if (orderLines == null)
				throw new ParameterNullException("OrderLines", "DataTable");

			dynamic component = CreateOrderComponent(connection);

			try
			{
				if (component == null)
					throw new ComServerException(ErrorMessages.NoCOMServer);

				// The empty number is passed to bcInitNewOrder; the real number is read back from
				// the component by the helper.
				string orderNo = string.Empty;

				// Turn on default values positioning - by default it's turned off
				component.bcSetDefaultValuesActive(1);

				// Create new order.
				if (component.bcInitNewOrder(orderNo) != 0)
					throw new GlobalAdapterException(ErrorMessages.SaveOrderFailedCreate);

				// Save Order, Order lines. Order no will be generated
				orderNo = SaveOrder(session, component, order, orderLines, database.Model);
				// Both a null and an empty result cancel the order, and this includes the case of
				// an empty head or line table.
				if (string.IsNullOrEmpty(orderNo))
				{
					// Cancel all and finish.
					component.bcCancelAndFinish();
					throw new GlobalAdapterException(ErrorMessages.SaveOrderFailed);
				}

				// Commit and finish - only in Order Function.
				var retValue = component.bcSaveAndFinish();

				// Any non-zero return from bcSaveAndFinish cancels the order, and the code goes
				// into the error message.
				if (retValue != 0)
				{
					component.bcCancelAndFinish();

					throw new GlobalAdapterException(string.Format(ErrorMessages.SaveOrderFailedCommit, retValue));
				}

				// Save Order success  return Order Ext. No in response
				response.Head.ErrorCode = 0;
				// orderNo is the value the helper read from the component before any field was
				// written.
				response.Body["OrderNo"] = orderNo;
			}
			finally
			{
				// Dispose the component.
				Evvilix.Sys.Lib.Utils.Utilities.DisposeObject(component);
			}
			
		}
		


		#endregion

		#region Private helper methods

		/// <summary>
		/// Writes the first head row and then every line row into the component and returns the
		/// number read from it, or null when either table is empty. Failed field writes are only
		/// logged, while a failed line change stops the writing early.
		/// </summary>
		private static string SaveOrder(IFusionSession session, dynamic component, DataTable order, DataTable orderlines, Model model)
		{
			string result = null;

			// Only the first row of the head table is used; any further rows are ignored.
			if (order.Rows.Count > 0 && orderlines.Rows.Count > 0)
			{
				// we need to use Language mappings to map query terms (fieldnames, fieldvalues) to UI terms.
				TableDef tableHead = model.GetTable(GlobalTables.CustomerOrder.ToString());
				TableDef tableLines = model.GetTable(GlobalTables.CustomerOrderLine.ToString());

				DataRow head = order.Rows[0];

				// OrderNo
				result = component.bcGetStr(2113);

				// Iterate Order head DataTable and make Binding Manager set the field values based on the column values/types.
				LanguageMappings mapping = GlobalAdapter.GetLanguageMappings(session);

				foreach (ColumnDef column in tableHead.Columns)
				{
					// A column is found by its AltName first, then by its Name, and a model column
					// found under neither is skipped.
					int colIndex = head.Table.Columns.IndexOf(column.AltName);
					if (colIndex < 0)
					{
						colIndex = head.Table.Columns.IndexOf(column.Name);
						if (colIndex < 0)
							continue;
					}

					// Head values are passed on as they are, DBNull included, unlike line values,
					// which skip null and DBNull.
					object value = head.GetValue(colIndex);

					if (column.Name.IsEqual("DeliveryCountryNo") || column.Name.IsEqual("InvoiceCountryNo"))
					{
						// we have to mape country ISO code to country code
						string isoCode = value as string;
						// Only string values are mapped; when the mapping has no code for the ISO
						// value, the ISO value itself is kept.
						if (isoCode != null)
							value = mapping.GetCountryCodeByCountryIso(isoCode) ?? isoCode;

					}

                    // Logging component
                    var msg = $"Order Head: {column.Name} => '{value}' ({column.Type}/{value?.GetType()})";
                    Evvilix.Sys.Lib.Log.Logging.Log(
                        Evvilix.Sys.Lib.Log.LogContent.Standard,
                        msg);

					// A non-zero code is logged with the component's message text, and the loop
					// goes on with the next column.
					var retValo = ComServer.SetValue(component, column.ColumnId, column.Type, value);
					if (retValo != 0)
					{
                        msg = $"Order Head: Unable to set {column.Name} to '{value}', error code " + retValo;
                        Evvilix.Sys.Lib.Log.Logging.Log(
                                Evvilix.Sys.Lib.Log.LogContent.Error,
                                msg,
                                component.bcGetMessageText(retValo));
					}
				}

				// set buyer note
				string buyerNote = head.GetValue("BuyerNote") as string;

				// numOfLines is the component line index the next write goes to; it starts at 0.
				int numOfLines = 0;

				component.bcChangeLine(numOfLines);
				if (!string.IsNullOrEmpty(buyerNote))
				{
					var retValue = component.bcChangeLine(numOfLines);
					if (retValue != 0)
					{
                        var msg = "Unable to change line. bcChangeLine returned with code " + retValue;
                        Evvilix.Sys.Lib.Log.Logging.Log(
                                Evvilix.Sys.Lib.Log.LogContent.Error,
                                msg,
                                component.bcGetMessageText(retValue));
						// Returning null here means no lines were written, so the caller
						// cancels the order.
						return null;
					}
					// Note = BuyerNote
					ColumnDef columnNote = tableLines.GetColumnDefByName("Name");

					// The buyer note is written to the line column named "Name".
					var retValo = ComServer.SetValue(component, columnNote.ColumnId, columnNote.Type, (string)buyerNote);
					if (retValo != 0)
					{
                        var msg = $"Unable to set buyerNote, error code {retValo}";
                        Evvilix.Sys.Lib.Log.Logging.Log(
                                Evvilix.Sys.Lib.Log.LogContent.Error,
                                msg,
                                component.bcGetMessageText(retValo));
					}
					numOfLines++;
				}
				// Set Customer Order Line details
				foreach (DataRow orderline in orderlines.Rows)
				{
					// Returning result here, not null, keeps the order number, so the caller still
					// saves and finishes with the lines written so far.
					var changeLineRetValue = component.bcChangeLine(numOfLines);
					if (changeLineRetValue != 0)
					{
                        Evvilix.Sys.Lib.Log.Logging.Log(
                                Evvilix.Sys.Lib.Log.LogContent.Error,
                                string.Format("Line {0}: Unable to change order line, error code ", numOfLines) + changeLineRetValue,
                                component.bcGetMessageText(changeLineRetValue));
						return result;
					}
					
					foreach (ColumnDef column in tableLines.Columns)
					{
						int colIndex = orderline.Table.Columns.IndexOf(column.AltName);
						if (colIndex < 0)
						{
							colIndex = orderline.Table.Columns.IndexOf(column.Name);
							if (colIndex < 0)
								continue;
						}
						// orderline[colIndex] returns DBNull.Value for an empty cell, so the check
						// below is what skips empty cells.
						object value = orderline[colIndex];

						// Empty cells are not sent, so the component keeps whatever value it
						// already holds for that field.
						if (value != null && value != DBNull.Value)
						{
                        	Evvilix.Sys.Lib.Log.Logging.Log(
                                Evvilix.Sys.Lib.Log.LogContent.Standard,
                                string.Format("Line {0}: {1} => '{2}' ({3}/{4})", numOfLines, column.Name, value,
                                              column.Type, value?.GetType()));
							// As for the head, a failed write is logged and the remaining columns
							// are still written.
							var SetValueRetValue = ComServer.SetValue(component, column.ColumnId, column.Type, value);
							if (SetValueRetValue != 0)
							{
                                var messageText = component.bcGetMessageText(SetValueRetValue);
                                Evvilix.Sys.Lib.Log.Logging.Log(
                                        Evvilix.Sys.Lib.Log.LogContent.Error,
                                        string.Format("Line: {0}: Unable to set value '{1}' in '{2}', error code {3}",
                                                      numOfLines, value, column.Name, SetValueRetValue),
                                        messageText);
							}
						}
					}

					// bcGetNoOfInsertedLines
					numOfLines += component.bcGetNoOfInsertedLines() + 1;

					// Set the Buyer Note for the individual Order rows
					buyerNote = orderline.GetValue("BuyerNote") as string;
					// A line's note goes on the index right after that line and any lines the
					// component inserted for it. Example: a line at index 1 with 2 inserted lines
					// moves numOfLines to 4, so its note takes index 4 and the next order line
					// takes 5.
					if (!string.IsNullOrEmpty(buyerNote))
					{
						var retValue = component.bcChangeLine(numOfLines);
						if (retValue != 0)
						{


                            Evvilix.Sys.Lib.Log.Logging.Log(
                                    Evvilix.Sys.Lib.Log.LogContent.Error,
                                    "Unable to change order line, error code " + retValue,
                                    component.bcGetMessageText(retValue));
							// As with a failed line change above, the order number is returned, so
							// the caller goes on to save and finish.
							return result;
						}
						// Note = BuyerNote
						ColumnDef columnNote = tableLines.GetColumnDefByName("Name");

						var SetValueRetValue = ComServer.SetValue(component, columnNote.ColumnId, columnNote.Type, (string)buyerNote);
						if (SetValueRetValue != 0)
						{



                            Evvilix.Sys.Lib.Log.Logging.Log(
                                    Evvilix.Sys.Lib.Log.LogContent.Error,
                                    string.Format("Line {0}: Unable to set value '{1}' in '{2}.', error code {3}",
                                                  numOfLines,buyerNote, columnNote.Name, SetValueRetValue),
                                    component.bcGetMessageText(SetValueRetValue));
						}

						// Only a note that was written moves the index on; with no note the next
						// order line uses the index that was just reached.
						numOfLines++;
					}
				}
			}

			// result is still null at this point only when either input table had no rows.
			return result;
		}
		/// <summary>
		/// Create a Customer order component instance of type Order.
		/// </summary>
		/// <param name="server">COM server connection</param>
		/// <returns></returns>
		private static dynamic CreateOrderComponent(ComServer server)
		{
			// When CreateComponent returns null, none of the set-up calls are made and null goes
			// back to SaveOrder, which throws NoCOMServer.
			dynamic component = server.CreateComponent(25);
			if (component != null)
			{
				// bcEstablishData
				component.bcEstablishData();
				// bcBindData
				component.bcBindData();
				// bcMinimumJoins(true)
				component.bcMinimumJoins(1);
			}

			// The caller owns the returned component and disposes it in its finally block.
			return component;
		}

		#endregion


	}
}
