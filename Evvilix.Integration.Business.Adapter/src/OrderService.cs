/*
 * Serves three order messages over a database taken from the session: two read handlers run a
 * model query filtered by the request's conditions and return a paged DataTable, and a save
 * handler writes one order head and its lines to an XML file in an exchange directory. Saving runs
 * SaveOrder, then _SaveOrder for the first head row and _SaveOrderLines for every line row. Both
 * pass each column through the row-level _XmlWriteElm, which resolves the column definition, and
 * then the value-level _XmlWriteElm, which converts, trims and writes the value via _ToXmlString.
 * The file is written without an extension and renamed to .xml only when both parts succeed;
 * otherwise it is deleted.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Data.Sql;
using Evvilix.Sys.Lib.Data.DbModel;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Utils;
using System.Xml.Serialization;
using System.ServiceModel;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Sys.Lib.Globalization;

namespace Evvilix.Integration.Business.Adapter
{
	/// <summary>
	/// Holds no instance state; every handler is static and gets its database through the session.
	/// </summary>
	public class OrderService : AdapterService
	{
		/// <summary>
		/// Registers the handlers under the service name "Business.Order"; SaveOrder is tagged
		/// "BusinessWriter" and both getters "BusinessReader".
		/// </summary>
		public OrderService(IFusionServer server, BusinessAdapter parent) : base("Business.Order", server)
		{
			AddMethod("SaveOrder", "BusinessWriter", typeof(IMessageBody), (request, response, adapterService, session) => SaveOrder(request, response, adapterService, session));
			AddMethod("GetOrder", "BusinessReader", typeof(IMessageBody), (request, response, adapterService, session) => GetOrder(request, response, adapterService, session));
			AddMethod("GetOrderLine", "BusinessReader", typeof(IMessageBody), (request, response, adapterService, session) => GetOrderLine(request, response, adapterService, session));
		}

		/// <summary>
		/// Returns order heads as the "Data" DataTable; a missing database or a null reader both
		/// throw, so this handler sets ErrorCode only on success.
		/// </summary>
		private static void GetOrder(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
		{
			var database = BusinessAdapter.GetDatabase(session);

			if (database == null)
			{
				throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);
			}

			// StartRecord and MaxRecords may be null and are handed unchanged to GetDataTable for
			// paging; UseDocumentOrder must be present as a bool, or the unboxing cast fails.
			int? startRecord = (int?)request.Body["StartRecord"];
			int? maxRecord = (int?)request.Body["MaxRecords"];
			bool useDocumentOrder = (bool)request.Body["UseDocumentOrder"];
			var conditions = request.Body["Conditions"] as FilterElements;
			// UseDocumentOrder chooses between the two model queries; the chosen definition is
			// rendered for the current provider before conditions are appended.
			var queryDef = useDocumentOrder ? database.Model.GetQuery("qry_Order_Copy") : database.Model.GetQuery("qry_Order");
			var queryString = queryDef.GetQuery(database.Provider);
			var queryBuilder = new QueryBuilder(queryString);

			// AddConditions extends the query text and returns the matching parameters, which must
			// be passed together with exactly that text to GetReader.
			var extParam = queryBuilder.AddConditions(conditions);

			using (var reader = database.GetReader(queryBuilder.ToString(), extParam.ToArray()))
			{
				if (reader != null)
				{
					response.Head.ErrorCode = 0;
					response.Body["Data"] = reader.GetDataTable("Result", startRecord, maxRecord);
				}
				else
				{
					throw new QueryExecutionException(database.LastError);
				}
			}
		}

		/// <summary>
		/// Follows the same flow as GetOrder over the order-line queries, then adds computed
		/// columns to the result.
		/// </summary>
		private static void GetOrderLine(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
		{
			var database = BusinessAdapter.GetDatabase(session);

			if (database == null)
			{
				throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);
			}

			int? startRecord = (int?)request.Body["StartRecord"];
			int? maxRecord = (int?)request.Body["MaxRecords"];
			bool useDocumentOrder = (bool)request.Body["UseDocumentOrder"];
			var conditions = request.Body["Conditions"] as FilterElements;
			var queryDef = useDocumentOrder ? database.Model.GetQuery("qry_Order_Line_Copy") : database.Model.GetQuery("qry_Order_Line");
			var queryString = queryDef.GetQuery(database.Provider);
			var queryBuilder = new QueryBuilder(queryString);

			var extParam = queryBuilder.AddConditions(conditions);

			using (var reader = database.GetReader(queryBuilder.ToString(), extParam.ToArray()))
			{
				if (reader != null)
				{
					response.Head.ErrorCode = 0;
					var dataTable = reader.GetDataTable("Result", startRecord, maxRecord);

					// The added columns are DataColumn expressions that the DataTable evaluates
					// itself, so they follow later edits of their source columns; VatValue acts as
					// a factor, e.g. 1.25 gives VatPercent (1.25 - 1) * 100 = 25.
					if (useDocumentOrder)
					{
						// In the copy variant the line VAT is taken straight from VatAm, and no
						// per-article VatAmount column is added.
						dataTable.Columns.Add("TotalGrossWeight", typeof(double), "TAREL + NWGTL");
						dataTable.Columns.Add("ArticleGrossPrice", typeof(double), "PRICE * VatValue");
						dataTable.Columns.Add("TotalLineGrossPrice", typeof(double), "ArticleGrossPrice * NOINVOAB");
						dataTable.Columns.Add("TotalLineVatAmount", typeof(double), "VatAm");
						dataTable.Columns.Add("VatPercent", typeof(double), "(VatValue - 1) * 100");
					}
					else
					{
						// Columns that later expressions refer to are added first, since an
						// expression can only name columns that already exist.
						dataTable.Columns.Add("TotalGrossWeight", typeof(double), "TAREL + NWGTL");
						dataTable.Columns.Add("ArticleGrossPrice", typeof(double), "PRICE * VatValue");
						// Example: PRICE 80 and VatValue 1.25 give ArticleGrossPrice 100 and
						// VatAmount 20; with NOINVOAB 3, TotalLineGrossPrice is 300 and
						// TotalLineVatAmount 60.
						dataTable.Columns.Add("VatAmount", typeof(double), "PRICE * (VatValue - 1)");
						dataTable.Columns.Add("TotalLineGrossPrice", typeof(double), "ArticleGrossPrice * NOINVOAB");
						dataTable.Columns.Add("TotalLineVatAmount", typeof(double), "VatAmount * NOINVOAB");
						dataTable.Columns.Add("VatPercent", typeof(double), "(VatValue - 1) * 100");
					}

					response.Body["Data"] = dataTable;
				}
				else
				{
					throw new QueryExecutionException(database.LastError);
				}
			}
		}

		/// <summary>
		/// Writes the request's Order and OrderLines tables to one XML file; the OrderNo, EdiPath0
		/// and EdiPath1 body entries and the session's BusinessCompany decide where the file goes
		/// and what it is called.
		/// </summary>
		private static void SaveOrder(IMessage request, IMessage response, AdapterService adapterService, IFusionSession session)
		{
			var database = BusinessAdapter.GetDatabase(session);

			if (database == null)
			{
				throw new DatabaseConnectionException(ErrorMessages.NoDatabaseObject);
			}

			// The mappings translate country and culture values in the head row inside _SaveOrder.
			var languageMappings = BusinessAdapter.GetLanguageMappings(session);

			var orderBDT = new BrowseDataTable(request.Body["Order"] as DataTable);
			if (orderBDT == null && orderBDT.SourceTable == null)
			{
				throw new ParameterNullException("Order", typeof(DataTable));
			}

			var orderLinesBDT = new BrowseDataTable(request.Body["OrderLines"] as DataTable);
			if (orderLinesBDT == null && orderLinesBDT.SourceTable == null)
			{
				throw new ParameterNullException("OrderLines", typeof(DataTable));
			}

			// We need two ediPaths to choose from - one for client and one for server.
			var ediPath0 = request.Body["EdiPath0"] as string;
			var ediPath1 = request.Body["EdiPath1"] as string;
			// Both candidate roots get the same company-specific ORDERSR subfolder appended.
			var ediDir = $@"{session["BusinessCompany"]}\ORDERSR";

			// We first check if ediPath-0 (Server) is valid.
			ediPath0 = FileUtil.JoinPath(ediPath0, ediDir);
			// Only the current-directory fallback is ever created; the first two paths are used
			// only when they already exist, and a miss on both is logged as an error first.
			if (!Directory.Exists(ediPath0))
			{
				// We try with the second path = ediPath-1 (Client)
				ediPath1 = FileUtil.JoinPath(ediPath1, ediDir);
				if (!Directory.Exists(ediPath1))
				{
					Logging.Log(LogContent.Error, "Unable to find the following directories.", ediPath0 + "\n" + ediPath1);

					// Use current directory.
					ediPath1 = FileUtil.JoinPath(Directory.GetCurrentDirectory(), ediDir);
					Logging.Log(LogContent.Debug, "The order is created under " + ediPath1);

					// Create the specified directory.
					Directory.CreateDirectory(ediPath1);
				}

				// Use the second path.
				ediDir = ediPath1;
			}
			else
			{
				// Use the First path.
				ediDir = ediPath0;
			}

			// Get the key.
			var orderNo = request.Body["OrderNo"] as string;

			//if required create a orderno and create a guid as a orderno
			if (string.IsNullOrEmpty(orderNo))
			{
				// Without an order number, a new GUID keeps the file name unique.
				orderNo = Guid.NewGuid().ToString();
			}

			string orderPrefix = "evvilix-" + orderNo;

			// Order file path
			var orderEdi = FileUtil.JoinPath(ediDir, "order(" + orderPrefix + ")");
			// fileCreated and iSaved decide both which exception is thrown and whether finally
			// renames or deletes the file.
			bool iSaved = false, fileCreated = false;

			try
			{
				// The file has no extension until the finally block renames it, so only a complete
				// order ends up as a .xml file.
				using (var fs = File.Create(orderEdi, 1024))
				{
					fileCreated = true;

					// Declare an XmlTextWriter on the fly and remember to make the file human readable using indentation.
					XmlTextWriter orderWriter = new XmlTextWriter(fs, Encoding.UTF8) { Formatting = Formatting.Indented };

					// Remember to call startdocument as it fills in the <?xml version="1.0" standalone="no"?> header correctly.
					orderWriter.WriteStartDocument(false);

					// Start order root element.
					orderWriter.WriteStartElement("ORDERS");

					// Save the order
					iSaved = _SaveOrder(languageMappings, orderWriter, orderBDT, database.Model.GetTable("Ord"));

					// Lines are written only when a head row was found; either way the root
					// element is closed and the document is finished.
					if (iSaved)
					{
						// Save order lines
						iSaved = _SaveOrderLines(orderWriter, orderLinesBDT, database.Model.GetTable("OrdLn"));
					}

					// End order root element.
					orderWriter.WriteEndElement();

					// Wrap up the document and output the XML data.
					orderWriter.WriteEndDocument();
					orderWriter.Flush();
					// Closing the XmlTextWriter also closes fs, and the file must be closed before
					// File.Move or File.Delete runs in finally.
					orderWriter.Close();
				}

				// A false result becomes an exception so that it passes through the catch below
				// and the file is deleted.
				if (!iSaved)
				{
					throw new InvalidOperationException("The order contains no data to save.");
				}
			}
			catch (Exception ex)
			{
				// Failures before the file exists are reported with its path as an I/O failure;
				// later ones, including an order with no data, as a general save failure.
				if (!fileCreated)
				{
					throw new BusinessAdapterException(string.Format(ErrorMessages.SaveOrderFailedIO, orderEdi), ex);
				}
				else
				{
					throw new BusinessAdapterException(ErrorMessages.SaveOrderFailed, ex);
				}
			}
			finally
			{
				// Rename the file when saved otherwise delete it.
				try
				{
					// Rename and delete errors are only logged, so they never replace an exception
					// that is already being thrown.
					if (fileCreated && iSaved)
					{
						File.Move(orderEdi, orderEdi + ".xml");
					}
					else if (fileCreated)
					{
						File.Delete(orderEdi);
					}
				}
				catch (Exception ex)
				{
					Logging.Log(LogContent.Exception, "Couldn't rename/delete the following file " + orderEdi, ex);
				}
			}
		}

		/// <summary>
		/// Writes only the first row of the order table as one OrderHead element and returns false
		/// when there is no row; the finally still closes OrderHead, so an empty element is written
		/// before the caller deletes the file.
		/// </summary>
		private static bool _SaveOrder(LanguageMappings languageMappings, XmlWriter writer, BrowseDataTable order, TableDef defOrder)
		{
			try
			{
				writer.WriteStartElement(@"OrderHead");

				if (!order.FetchFirst())
				{
					return false;
				}

				// Mapped values are assigned back into this row, so the caller's Order table is
				// changed as well.
				var data = order.Current;

				foreach (DataColumn dataColumn in order.Columns)
				{
					//  We need to replace the Countryname with Countrycode
					if (dataColumn.ColumnName.EndsWith("Country", StringComparison.OrdinalIgnoreCase) || dataColumn.ColumnName.EndsWith("Ctry", StringComparison.OrdinalIgnoreCase))
					{
						// When no country code is found, the original value stays.
						var countryCode = languageMappings.GetCountryCodeByCountryIso(data[dataColumn] as string);
						if (!string.IsNullOrEmpty(countryCode)) data[dataColumn] = countryCode;
					}

					//  We need to replace the Culture with LanguageCode
					else if (dataColumn.ColumnName.EndsWith("Culture", StringComparison.OrdinalIgnoreCase) || dataColumn.ColumnName.EndsWith("Lang", StringComparison.OrdinalIgnoreCase))
					{
						var languageCode = languageMappings.GetLanguageCodeByLanguageIso(data[dataColumn] as string);
						if (!string.IsNullOrEmpty(languageCode)) data[dataColumn] = languageCode;
					}

					// InvoiceCustomerNo empty/null gives exception in WM.
					else if (dataColumn.ColumnName.Equals("InvoiceCustomerNo", StringComparison.OrdinalIgnoreCase) ||
						dataColumn.ColumnName.Equals("InvoCust", StringComparison.OrdinalIgnoreCase))
					{
						// Any value that is not a boxed int above zero becomes DBNull, which
						// _XmlWriteElm treats as empty, so the element is left out.
						var invoCust = data[dataColumn] as int?;
						if (invoCust == null || invoCust <= 0) data[dataColumn] = DBNull.Value;
					}

					// A column that can't be written only logs a warning; the head is still saved.
					if (!_XmlWriteElm(writer, defOrder, dataColumn.ColumnName, data))
					{
						Logging.Log(LogContent.Warning, "The order column '" + dataColumn.ColumnName + "' couldn't be exported.");
					}
				}

				return true;
			}
			finally
			{
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Writes one OrderLine element per row and always returns true, so an order without lines
		/// is still saved.
		/// </summary>
		private static bool _SaveOrderLines(XmlWriter writer, BrowseDataTable orderlines, TableDef defOrderlines)
		{
			orderlines.FetchNone();

			while (orderlines.FetchNext())
			{
				writer.WriteStartElement(@"OrderLine");

				var data = orderlines.Current;

				foreach (DataColumn dataColumn in orderlines.Columns)
				{
					if (!_XmlWriteElm(writer, defOrderlines, dataColumn.ColumnName, data))
					{
						Logging.Log(LogContent.Warning, "The orderline column " + dataColumn.ColumnName + " couldn't be exported.");
					}
				}

				writer.WriteEndElement();
			}

			return true;
		}

		/// <summary>
		/// Converts value to the field type, trims strings and cuts them to length, and writes the
		/// result as element name; conversion or write failures are logged and reported as false
		/// rather than thrown.
		/// </summary>
		private static bool _XmlWriteElm(XmlWriter writer, string name, Type fieldType, int length, object value)
		{
			// Null values are rejected before the try, so they throw instead of returning false;
			// the row-level overload filters them out first.
			if (value == null || value == DBNull.Value) throw new ArgumentException("Value cannot be null or DBNull.", "value");

			try
			{
				if (fieldType != null)
				{
					var valueType = value.GetType();

					// Only a differing runtime type is converted: a DateTime for an int field goes
					// through ToBusinessDate, and everything else through Convert.ChangeType with
					// the invariant culture, so "1.5" parses the same on every server culture.
					if (fieldType != valueType)
					{
						// First take care of any special cases.
						if (valueType == typeof(DateTime) && fieldType == typeof(int))
						{
							value = ((DateTime)value).ToBusinessDate(19700101);
						}
						// Last lets try a standard CLR conversion.
						else
						{
							value = Convert.ChangeType(value, fieldType, CultureInfo.InvariantCulture);
						}
					}

					var valueString = value as string;

					// Make sure the string isn't bigger then Business supports it to be.
					if (valueString != null)
					{
						valueString = valueString.Trim();
						// A length of zero or less means no limit; e.g. length 5 turns "  abcdefg
						// " into "abcdefg" and then into "abcde".
						if (length > 0 && valueString.Length > length) valueString = valueString.Substring(0, length);
						value = valueString;
					}
				}

				writer.WriteStartElement(name);
				writer.WriteString(_ToXmlString(value));
				writer.WriteEndElement();

				return true;
			}
			catch (Exception e)
			{
				Logging.Assert(true, $"Convert failure for column '{name}' with value '{value}'", e);
			}

			return false;
		}

		/// <summary>
		/// Finds the column definition by AltName, then by Name, reads the row's value under either
		/// name and writes it under a table-qualified element name; returns true without writing
		/// for null or DBNull, and false when no definition or no matching column exists.
		/// </summary>
		private static bool _XmlWriteElm(XmlWriter writer, TableDef tableDef, string name, DataRow row)
		{
			// Get table definition identified by column AltName or Name
			ColumnDef columnDef = tableDef.GetColumnDefByAltName(name) ?? tableDef.GetColumnDefByName(name);
			if (columnDef != null)
			{
				// Get ordinal start from 0
				int iDx = row.Table.Columns.IndexOf(columnDef.AltName);
				// The definition was found by the DataTable column name, but the value is read
				// under the definition's AltName first and its Name second.
				if (iDx < 0)
				{
					iDx = row.Table.Columns.IndexOf(columnDef.Name);
					if (iDx < 0)
					{
						return false;
					}
				}

				// Get value identified by ordinal position
				var value = row[iDx];
				if (value != null && value != DBNull.Value)
				{
					var orderPrefix = tableDef.Name + ".";

					// Example: table Ord and definition CustNo give the element Ord.CustNo; if the
					// definition's Name already starts with "Ord.", the caller's column name is
					// kept unchanged.
					if (!columnDef.Name.StartsWith(orderPrefix, StringComparison.OrdinalIgnoreCase))
					{
						name = orderPrefix + columnDef.Name;
					}

					try
					{
						// The definition's Size becomes the string length limit and its Type the
						// conversion target.
						return _XmlWriteElm(writer, name, columnDef.Type, columnDef.Size, value);
					}
					catch (Exception ex)
					{
						Logging.Log(LogContent.Exception, "Failed to write the column '" + name + "' to the XML file", ex);
						return false;
					}
				}

				// Ignore empty values
				return true;
			}

			// No column definition.
			return false;
		}

		/// <summary>
		/// Formats value with XmlConvert so that numbers, dates and booleans get culture-invariant
		/// XML forms, e.g. 1.5 stays "1.5" and true becomes "true"; other types fall back to
		/// ToString, and any formatting exception yields defaultValue.
		/// </summary>
		private static string _ToXmlString(object value, string defaultValue = null)
		{
			if (value == null) return defaultValue;

			try
			{
				string result;

				// DateTime values are serialized in UTC mode, so local times are converted before
				// formatting.
				if (value is Guid) result = XmlConvert.ToString((Guid)value);
				else if (value is int) result = XmlConvert.ToString((int)value);
				else if (value is long) result = XmlConvert.ToString((long)value);
				else if (value is short) result = XmlConvert.ToString((short)value);
				else if (value is DateTime) result = XmlConvert.ToString((DateTime)value, XmlDateTimeSerializationMode.Utc);
				else if (value is TimeSpan) result = XmlConvert.ToString((TimeSpan)value);
				else if (value is double) result = XmlConvert.ToString((double)value);
				else if (value is decimal) result = XmlConvert.ToString((decimal)value);
				else if (value is char) result = XmlConvert.ToString((char)value);
				else if (value is bool) result = XmlConvert.ToString((bool)value);
				else result = value.ToString();

				return result;
			}
			catch { }

			return defaultValue;
		}
	}
}
