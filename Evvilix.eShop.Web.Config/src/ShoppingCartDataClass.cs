/*
 * Holds a shopping cart in memory as two BrowseDataTables: a line table and a one-row header
 * table. The line table has an auto-numbered key, price, weight and volume columns, and expression
 * columns for line totals. The header table holds the label, the read-only and shared flags, and a
 * linked order number. bdGetValue routes each field to the header, to ERP stock lookups, to cached
 * cart totals or to the current line. bdSetValue and bdPostValue write values back and clear
 * m_totalsCalculated, so _CalculateTotalPrices recomputes sums, customer discount and rounding on
 * the next total read. GetCartXml and SetCartXml serialize and restore both tables, and the linked
 * order is loaded lazily and dropped on init, restore and dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.IO;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Data.Sql;
using Evvilix.Sys.Lib.Utils;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Xml;

using Evvilix.eShop.Lib;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Lib.Configuration;

namespace Evvilix.eShop.Web.Config
{
    /// <summary>
    /// This class provides the underlying logic to support datafields from Shopping Cart data.
    /// </summary>
    public class ShoppingCartDataClass : BaseDataClass
    {
        /// <summary>
        /// Customer discount as a percentage, read once when the cart is built; it stays 0 when the
        /// library has no customer.
        /// </summary>
        private readonly decimal m_customerDiscount;


        /// <summary>
        /// Makes Dispose run its cleanup only once.
        /// </summary>
        private bool m_disposed = false;

        /// <summary>
        /// One row per cart line; the current row is the line that field reads and writes act on.
        /// </summary>
        private BrowseDataTable m_dataTable;
        /// <summary>
        /// Holds a single row once bdInitData has run.
        /// </summary>
        private BrowseDataTable m_headerTable;

        /// <summary>
        /// Cached order matching the header's EvvilixOrderNo; it stays null until the EvvilixOrder
        /// getter loads it successfully.
        /// </summary>
        private EvvilixOrderDataClass m_zpiderorder;

        #region Calculated variables
        /// <summary>
        /// When true, the cached totals below are returned as they stand; changes to lines or
        /// prices set it back to false.
        /// </summary>
        private bool m_totalsCalculated = false;
        private decimal m_totalPrice;
        private decimal m_totalGrossPrice;
        private decimal m_totalCustomerPrice;
        private decimal m_totalCustomerGrossPrice;
        private decimal m_totalCustomerDiscount;
        private decimal m_totalCustomerGrossDiscount;
        private decimal m_totalAmount;
        private decimal m_totalGrossWeight;
        private decimal m_totalVolume;
        private decimal m_totalVat;
        #endregion

        public override int Count
        {
            get
            {
                return m_dataTable.Rows.Count;
            }
        }


        public override Type KeywordEnum
        {
            get { return typeof(ShoppingCartFields); }
        }

        public override int GetObjectIdFromKeyword(string keyword)
        {
            ShoppingCartFields enu;
            if (Enum.TryParse(keyword, true, out enu))
            {
                return (int)enu;
            }
            return 0;
        }

        public DataRow CurrentRow
        {
            get
            {
                return m_dataTable.Current;
            }
        }

        /// <summary>
        /// Only the current row of each table is inspected. bdSaveRecord and bdAddNewRecord accept
        /// those rows, which returns this to false.
        /// </summary>
        public override bool HasChanges
        {
            get
            {
                bool changed = false;
                if (m_dataTable.Current != null)
                    changed = m_dataTable.Current.RowState != DataRowState.Unchanged;
                if (m_headerTable.Current != null)
                    changed = changed || m_headerTable.Current.RowState != DataRowState.Unchanged;
                return changed;
            }
        }

        /// <summary>
        /// On first access with a positive order number, creates the "zpiderorder" data class,
        /// filters it by number, requeries and fetches the first record. If either step fails, the
        /// instance is disposed and null is returned, so the next access tries again. A number of 0
        /// or less returns null without loading anything.
        /// </summary>
        public EvvilixOrderDataClass EvvilixOrder
        {
            get
            {
                if (m_zpiderorder == null)
                {
                    int orderNo = bdGetInt((int)ShoppingCartFields.EvvilixOrderNo);
                    if (orderNo > 0)
                    {
                        m_zpiderorder = (EvvilixOrderDataClass)MainClass.CreateDataClass("zpiderorder");
                        m_zpiderorder.bdSetFilterCondition(EvvilixOrderFields.EvvilixOrderNo, orderNo);
                        if (m_zpiderorder.bdRequeryFilterCondition() == ErrorCodes.NoError && m_zpiderorder.bdFetchFirst() == ErrorCodes.NoError)
                            return m_zpiderorder;

                        Utilities.DisposeObject(m_zpiderorder);
                        m_zpiderorder = null;
                    }
                }
                return m_zpiderorder;
            }
        }

        #region Constructors
        public ShoppingCartDataClass(BaseServer baseserver, ComponentID compID)
            : base(baseserver, compID)
        {
            //Create datatables
            m_dataTable = new BrowseDataTable("ShoppingCart");
            // Setting the locale makes sorting and string comparison in this table follow the
            // library culture.
            DataTable table = m_dataTable.SourceTable;
            table.Locale = MainClass.Library.CultureInfo;
            // Keys start at 1 and step by 1. The primary key lets bdRequeryFilterCondition find a
            // line with Rows.Find.
            DataColumn col = table.Columns.Add("ShoppingCartNo", typeof(int));
            col.AllowDBNull = false;
            col.AutoIncrement = true;
            col.AutoIncrementSeed = 1;
            col.AutoIncrementStep = 1;

            table.Constraints.Add(new UniqueConstraint(col));
            table.PrimaryKey = new DataColumn[] { col };

            table.Columns.Add("Number", typeof(string));
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("UnitText", typeof(string));
            table.Columns.Add("Price", typeof(decimal));
            table.Columns.Add("GrossPrice", typeof(decimal));
            table.Columns.Add("CustomerPrice", typeof(decimal));
            table.Columns.Add("CustomerGrossPrice", typeof(decimal));
            table.Columns.Add("GrossWeight", typeof(decimal));
            table.Columns.Add("Volume", typeof(decimal));
            table.Columns.Add("Discount1", typeof(decimal));
            table.Columns.Add("Discount2", typeof(decimal));
            table.Columns.Add("Currency", typeof(string));
            table.Columns.Add("vbusProdPrG3", typeof(int));
            table.Columns.Add("BonusProductYesNo", typeof(int));
            table.Columns.Add("AltNumber", typeof(string));
            table.Columns.Add("AltName", typeof(string));
            table.Columns.Add("Amount", typeof(decimal));
            table.Columns.Add("UnitAmount", typeof(decimal));
            table.Columns.Add("UnitNo", typeof(int));
            table.Columns.Add("EvvilixOrderLineNo", typeof(int));
            table.Columns.Add("BuyerNote", typeof(string));

            // With unit amounts enabled, each quantity counts as Amount × UnitAmount; for example,
            // Price 10, UnitAmount 6 and Amount 2 give TotalLinePrice 120, against 20 without unit
            // amounts. CustomerUnitPrice likewise becomes the price per unit pack.
            if (Domain.Configuration.GeneralConfiguration.SupportUnitAmount)
            {
                table.Columns.Add("TotalLineVolume", typeof(decimal), "Volume * UnitAmount * Amount");
                table.Columns.Add("TotalLineGrossWeight", typeof(decimal), "GrossWeight * UnitAmount *  Amount");
                table.Columns.Add("TotalLineGrossPrice", typeof(decimal), "GrossPrice * UnitAmount * Amount");
                table.Columns.Add("TotalLinePrice", typeof(decimal), "Price * UnitAmount * Amount");
                table.Columns.Add("TotalCustomerLineGrossPrice", typeof(decimal), "CustomerGrossPrice * UnitAmount *  Amount");
                table.Columns.Add("TotalCustomerLinePrice", typeof(decimal), "CustomerPrice * UnitAmount * Amount");
                table.Columns.Add("CustomerUnitPrice", typeof(decimal), "CustomerPrice * UnitAmount");
                table.Columns.Add("CustomerUnitGrossPrice", typeof(decimal), "CustomerGrossPrice * UnitAmount");
            }
            else
            {
                table.Columns.Add("TotalLineVolume", typeof(decimal), "Volume * Amount");
                table.Columns.Add("TotalLineGrossWeight", typeof(decimal), "GrossWeight * Amount");
                table.Columns.Add("TotalLineGrossPrice", typeof(decimal), "GrossPrice * Amount");
                table.Columns.Add("TotalLinePrice", typeof(decimal), "Price * Amount");
                table.Columns.Add("TotalCustomerLineGrossPrice", typeof(decimal), "CustomerGrossPrice * Amount");
                table.Columns.Add("TotalCustomerLinePrice", typeof(decimal), "CustomerPrice * Amount");
                table.Columns.Add("CustomerUnitPrice", typeof(decimal), "CustomerPrice");
                table.Columns.Add("CustomerUnitGrossPrice", typeof(decimal), "CustomerGrossPrice");
            }
            table.Columns.Add("ShowOnWeb", typeof(int));
            table.Columns.Add("FreightYesNo", typeof(int));

            //Header
            m_headerTable = new BrowseDataTable("ShoppingCartHeader");
            // The header columns are separate from the lines, so label and flags exist once per
            // cart rather than once per line.
            DataTable headerTable = m_headerTable.SourceTable;
            headerTable.Locale = MainClass.Library.CultureInfo;
            headerTable.Columns.Add("EvvilixOrderNo", typeof(int));
            headerTable.Columns.Add("Label", typeof(string));
            headerTable.Columns.Add("ReadOnly", typeof(int));
            headerTable.Columns.Add("Shared", typeof(int));


            //Get the discount
            BaseDataClass customer = MainClass.Library.Customer;
            if (customer != null)
            {
                m_customerDiscount = customer.bdGetDecimal((int)CustomerFields.CustomerDiscount);
            }

        }
        #endregion


        /// <summary>
        /// Disposes both tables and the linked order before the base class, and the flag stops a
        /// second call from repeating this.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    Utilities.DisposeObject(m_dataTable);
                    Utilities.DisposeObject(m_headerTable);
                    Utilities.DisposeObject(m_zpiderorder);
                    m_dataTable = null;
                    m_headerTable = null;
                    m_zpiderorder = null;
                }
                base.Dispose(disposing);
                m_disposed = true;
            }
        }

        /// <summary>
        /// The keyword "instockincchanges" is an alias for StockInChanges. Keywords without a
        /// positive field id are looked up as ERP article values for the current line's Number.
        /// Writing through the indexer always throws.
        /// </summary>
        public override object this[string keyword]
        {
            get
            {
                int objectid = GetObjectIdFromKeyword(keyword);
                if (String.Equals(keyword, "instockincchanges", StringComparison.OrdinalIgnoreCase))
                    objectid = (int)ShoppingCartFields.StockInChanges;

                if (objectid <= 0)
                {
                    return _GetValueFromErp(keyword);
                }
                return bdGetValue(objectid);
            }
            set
            {
                throw new NotSupportedException("This class does not support this operation");
            }
        }

        /// <summary>
        /// Empties lines and header and adds the one header row that later header reads and writes
        /// depend on. It also drops the linked order and marks the totals for recomputation.
        /// </summary>
        public override void bdInitData()
        {
            m_dataTable.Clear();
            m_headerTable.Clear();
            m_headerTable.AddNewRow();

            Utilities.DisposeObject(m_zpiderorder);
            m_zpiderorder = null;

            m_totalsCalculated = false;
            base.bdInitData();
        }

        /// <summary>
        /// Appends a blank line; its ShoppingCartNo is assigned by the auto-increment column.
        /// </summary>
        public override ErrorCodes bdInitNewRecord()
        {
            m_dataTable.AddNewRow();
            m_totalsCalculated = false;
            return base.bdInitNewRecord();
        }

        /// <summary>
        /// Only the lowercase "shoppingcartno" filter is used, and the other filters are ignored.
        /// The line with that key, or null when none matches, is passed to FetchAt. It always
        /// returns NoError.
        /// </summary>
        public override ErrorCodes bdRequeryFilterCondition()
        {
            foreach (KeyValuePair<string, object> kvp in FilterTable)
            {
                if (kvp.Key == "shoppingcartno" && kvp.Value != null)
                {
                    m_dataTable.FetchAt(m_dataTable.Rows.Find(kvp.Value));
                    break;
                }
            }
            return ErrorCodes.NoError;
        }



        public override object bdGetValue(int field)
        {
            ArticleStock stock;


            switch ((ShoppingCartFields)field)
            {
                // Each total case first makes sure the cache is current, so a read right after a
                // change already reflects it.
                case ShoppingCartFields.TotalGrossPrice:
                    _CalculateTotalPrices();
                    return m_totalGrossPrice;
                case ShoppingCartFields.TotalPrice:
                    _CalculateTotalPrices();
                    return m_totalPrice;

                case ShoppingCartFields.TotalCustomerGrossPrice:
                    _CalculateTotalPrices();
                    return m_totalCustomerGrossPrice;
                case ShoppingCartFields.TotalCustomerPrice:
                    _CalculateTotalPrices();
                    return m_totalCustomerPrice;

                case ShoppingCartFields.TotalAmount:
                    _CalculateTotalPrices();
                    return m_totalAmount;

                case ShoppingCartFields.TotalGrossWeight:
                    _CalculateTotalPrices();
                    return m_totalGrossWeight;
                case ShoppingCartFields.TotalVolume:
                    _CalculateTotalPrices();
                    return m_totalVolume;

                case ShoppingCartFields.CustomerDiscountPercent:
                    return m_customerDiscount;

                case ShoppingCartFields.TotalDiscount:
                    _CalculateTotalPrices();
                    return m_totalCustomerDiscount;
                case ShoppingCartFields.TotalGrossDiscount:
                    _CalculateTotalPrices();
                    return m_totalCustomerGrossDiscount;

                // This is the number of lines, not the summed quantity; TotalAmount gives that.
                case ShoppingCartFields.TotalLines:
                    return Count;

                case ShoppingCartFields.TotalVat:
                    _CalculateTotalPrices();
                    return m_totalVat;

                case ShoppingCartFields.AvailableInStock:
                    // Stock is fetched from the ERP for the current line's Number on every read,
                    // and a missing stock record yields null.
                    stock = ErpServerCommon.GetStock(m_dataTable.GetValue("Number") as string);
                    if (stock == null)
                        return null;
                    return stock.AvailableStock;

                case ShoppingCartFields.PhysicalInStock:
                    stock = ErpServerCommon.GetStock(m_dataTable.GetValue("Number") as string);
                    if (stock == null)
                        return null;
                    return stock.PhysicalStock;

                case ShoppingCartFields.StockInChanges:
                    stock = ErpServerCommon.GetStock(m_dataTable.GetValue("Number") as string);
                    if (stock == null)
                        return null;
                    return stock.StockInChanges;

                case ShoppingCartFields.Label:
                    return m_headerTable.GetValue("Label");
                case ShoppingCartFields.ReadOnly:
                    return m_headerTable.GetValue("ReadOnly");
                case ShoppingCartFields.EvvilixOrderNo:
                    return m_headerTable.GetValue("EvvilixOrderNo");
                case ShoppingCartFields.Shared:
                    return m_headerTable.GetValue("Shared");
                case ShoppingCartFields.CartOrderstockstatus:
                    // The second EvvilixOrder access reuses the instance cached by the first one.
                    if (EvvilixOrder == null)
                        return 0;
                    return EvvilixOrder.bdGetValue((int)EvvilixOrderFields.Orderstockstatus);
                case ShoppingCartFields.CartRequireTermCondition:
                    return _RequireCartAttestation();
                case ShoppingCartFields.ShowOnWeb:
                    return m_dataTable.GetValue("ShowOnWeb");


                default:
                    {
                        // Other fields are read from the line column named by GetFieldObjectName,
                        // so the column names must match those field names.
                        string field_name = GetFieldObjectName((int)field);
                        return m_dataTable.GetValue(field_name);
                    }
            }
        }

        /// <summary>
        /// The base class is called first. Header fields then go to the header row, and every other
        /// field goes to the current line and invalidates the totals. Exceptions are logged and
        /// swallowed, so the caller sees no error.
        /// </summary>
        public override void bdSetValue(int field, object objValue)
        {
            base.bdSetValue(field, objValue);

            try
            {
                switch ((ShoppingCartFields)field)
                {
                    case ShoppingCartFields.Label:
                        m_headerTable.SetValue("Label", objValue);
                        break;
                    case ShoppingCartFields.ReadOnly:
                        m_headerTable.SetValue("ReadOnly", objValue);
                        break;
                    case ShoppingCartFields.Shared:
                        m_headerTable.SetValue("Shared", objValue);
                        break;
                    case ShoppingCartFields.EvvilixOrderNo:
                        m_headerTable.SetValue("EvvilixOrderNo", objValue);
                        break;

                    default:
                        {
                            string field_name = GetFieldObjectName((int)field);
                            m_dataTable.SetValue(field_name, objValue);
                            m_totalsCalculated = false;
                            break;
                        }
                }

            }
            catch (Exception ex)
            {
                Logging.Log(LogContent.Exception, String.Format("Unable to set cart value {0} to {1}", (ShoppingCartFields)field, objValue), ex.ToString());
            }
        }

        public override ErrorCodes bdFetchFirst()
        {
            // A failed fetch is reported as EndOfFile.
            if (!m_dataTable.FetchFirst())
            {
                return ErrorCodes.EndOfFile;
            }
            return ErrorCodes.NoError;
        }

        public override ErrorCodes bdFetchNext()
        {
            if (!m_dataTable.FetchNext())
            {
                return ErrorCodes.EndOfFile;
            }
            return ErrorCodes.NoError;
        }

        /// <summary>
        /// The line is removed only if the base delete succeeds. AcceptChanges then commits the
        /// removal so it is not left pending in the table.
        /// </summary>
        public override ErrorCodes bdDeleteRecord()
        {
            ErrorCodes retcode = base.bdDeleteRecord();
            if (retcode == ErrorCodes.NoError)
            {
                m_dataTable.RemoveCurrent();
                m_dataTable.AcceptChanges();
                m_totalsCalculated = false;
            }
            return retcode;
        }


        public override ErrorCodes bdRequerySortCondition()
        {
            ErrorCodes retcode = base.bdRequerySortCondition();

            // Nothing is sorted for fewer than two lines or without a sort order.
            if (m_dataTable != null && m_dataTable.Rows.Count > 1 && HasSortOrder())
            {
                try
                {
                    // BeginLoadData turns off constraint checks, so each imported copy can share
                    // its key with the original until that original is removed. The finally block
                    // turns the checks back on even if sorting fails. For example, rows A (price
                    // 3) and B (price 1) sorted by price: Select returns B, A, and copying each to
                    // the end and removing the original leaves B, A.
                    m_dataTable.SourceTable.BeginLoadData();

                    DataRow[] rows = m_dataTable.SourceTable.Select(null, SortOrder);
                    foreach (DataRow dr in rows)
                    {
                        m_dataTable.SourceTable.ImportRow(dr);
                        m_dataTable.SourceTable.Rows.Remove(dr);
                    }
                }
                catch (Exception ex)
                {
                    Logging.Log(LogContent.Error, "Sorting " + GetType().Name + " on '" + SortOrder + "' failed.", ex);
                }
                finally
                {
                    m_dataTable.SourceTable.EndLoadData();
                }
            }

            return retcode;
        }

        /// <summary>
        /// Adds no row; new lines come from bdInitNewRecord. This only accepts the pending edits on
        /// the current line and header rows, which clears HasChanges.
        /// </summary>
        public override ErrorCodes bdAddNewRecord()
        {
            if (m_dataTable.Current != null)
                m_dataTable.Current.AcceptChanges();
            if (m_headerTable.Current != null)
                m_headerTable.Current.AcceptChanges();

            m_totalsCalculated = false;
            return ErrorCodes.NoError;
        }
        /// <summary>
        /// Like bdAddNewRecord but leaves the totals flag untouched.
        /// </summary>
        public override ErrorCodes bdSaveRecord()
        {
            if (m_dataTable.Current != null)
                m_dataTable.Current.AcceptChanges();
            if (m_headerTable.Current != null)
                m_headerTable.Current.AcceptChanges();


            return ErrorCodes.NoError;
        }


        /// <summary>
        /// Removes the lines only; the header row and linked order are kept.
        /// </summary>
        public override ErrorCodes bdDeleteAll()
        {
            m_dataTable.Clear();
            m_totalsCalculated = false;
            return ErrorCodes.NoError;
        }


        /// <summary>
        /// With a known module name, the value is validated against the module's web attribute for
        /// the user's groups, giving both the converted value and the field error code. Without
        /// one, the raw string is used and the error is None. Only the keys shared, label,
        /// buyernote and amount are handled, and any other key is ignored.
        /// </summary>
        public override void bdPostValue(string key, string keyValue, string moduleName)
        {
            object objValue = keyValue;

            // Default result
            int result = (int)FieldErrorCodes.None;



            //2-stage process. First we store non validated values that are within the context of the shoppingcart. Later When validating the 
            //shoppingcart the non valid values will be availabe through invalid rows.
            Evvilix.eShop.Lib.Configuration.Module m = null;
            if (moduleName != null)
            {
                m = (Evvilix.eShop.Lib.Configuration.Module)Domain.Configuration.Modules[moduleName];
            }

            if (m != null)
            {
                string[] groups = MainClass.Library.eShopSession.User.UserGroups;
                WebAttribute df = m.WebAttributes.GetAttribute(key, groups);

                result = (int)Utility.ValidateFieldValue(df, keyValue, out objValue);
            }


            // Set the value

            if (String.Equals(key, "shared", StringComparison.OrdinalIgnoreCase))
            {
                // The value is written only when it differs, so posting an unchanged value does
                // not mark the row modified. The field error is recorded either way.
                if ((string)objValue != bdGetString((int)ShoppingCartFields.Shared))
                {
                    bdSetValue((int)ShoppingCartFields.Shared, objValue);
                }
                SetFieldError((int)ShoppingCartFields.Shared, result);

                return;
            }
            if (String.Equals(key, "label", StringComparison.OrdinalIgnoreCase))
            {
                if ((string)objValue != bdGetString((int)ShoppingCartFields.Label))
                {
                    bdSetValue((int)ShoppingCartFields.Label, objValue);
                }
                SetFieldError((int)ShoppingCartFields.Label, result);

                return;
            }

            if (String.Equals(key, "buyernote", StringComparison.OrdinalIgnoreCase))
            {
                if ((string)objValue != bdGetString((int)ShoppingCartFields.BuyerNote))
                {
                    bdSetValue((int)ShoppingCartFields.BuyerNote, objValue);
                }
                SetFieldError((int)ShoppingCartFields.BuyerNote, result);

                return;
            }



            // The amount is parsed with the library culture, so "2,5" reads as 2.5 when comma is
            // the decimal separator. On a change, the agreed price for the line's Number at the
            // new quantity is fetched. The amount and all price fields are replaced together only
            // when a price comes back, and parse or lookup failures leave the line unchanged. The
            // field error is still set.
            if (String.Equals(key, "amount", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    decimal newAmount = Convert.ToDecimal(objValue, MainClass.Library.CultureInfo);


                    decimal oldAmount = bdGetDecimal((int)ShoppingCartFields.Amount);
                    if (newAmount != oldAmount)
                    {

                        // Any nonzero value counts as a bonus line when the agreed price is
                        // requested.
                        int bonus = bdGetInt((int)ShoppingCartFields.BonusProductYesNo);

                        ArticlePrice price = ErpServerCommon.GetAgreedPrice(bdGetString((int)ShoppingCartFields.Number), newAmount, bonus == 0 ? false : true);
                        if (price != null)
                        {
                            bdSetValue((int)ShoppingCartFields.Amount, newAmount);
                            bdSetValue((int)ShoppingCartFields.Price, price.Price);
                            bdSetValue((int)ShoppingCartFields.GrossPrice, price.GrossPrice);
                            bdSetValue((int)ShoppingCartFields.CustomerPrice, price.CustomerPrice);
                            bdSetValue((int)ShoppingCartFields.CustomerGrossPrice, price.CustomerGrossPrice);
                            bdSetValue((int)ShoppingCartFields.BonusProductYesNo, price.IsBonus ? 1 : 0);
                            bdSetValue((int)ShoppingCartFields.Currency, price.Currency);
                            bdSetValue((int)ShoppingCartFields.Discount1, price.Discount1);
                            bdSetValue((int)ShoppingCartFields.Discount2, price.Discount2);

                            m_totalsCalculated = false;
                        }
                    }
                }
                catch { }

                SetFieldError((int)ShoppingCartFields.Amount, result);
                return;
            }
        }

        /// <summary>
        /// Get an xml representation of the shopping cart
        /// </summary>
        /// <returns></returns>
        public string GetCartXml()
        {
            // Both tables are null after Dispose.
            if (m_dataTable == null || m_headerTable == null)
                return null;


            DataSet temp = new DataSet("myCart");
            try
            {
                //Add these tables to the new dataset
                temp.Tables.Add(m_dataTable.SourceTable);
                temp.Tables.Add(m_headerTable.SourceTable);

                //Serialize to xml
                StringWriter str = new StringWriter();
                temp.WriteXml(str, XmlWriteMode.WriteSchema);
                return str.ToString();
            }
            finally
            {
                temp.Tables.Clear();
            }
        }

        /// <summary>
        /// Set the shoppingcart from a Xml representation
        /// </summary>
        /// <param name="xmlRepresentation">The previously  serialized xml</param>
        public void SetCartXml(string xmlRepresentation)
        {
            // Existing order and table contents are discarded before parsing. Any exception is
            // swallowed, so a failed restore can leave the cart empty.
            if (xmlRepresentation == null)
                return;

            try
            {
                Utilities.DisposeObject(m_zpiderorder);
                m_zpiderorder = null;

                m_headerTable.Clear();
                m_dataTable.Clear();

                DataSet temp = new DataSet("myCart");
                StringReader str = new StringReader(xmlRepresentation);
                // Auto mode uses the schema written by GetCartXml, so column types are restored.
                temp.ReadXml(str, XmlReadMode.Auto);
                if (temp.Tables.Count > 0)
                {
                    //Replace the current tables with the incoming
                    m_dataTable = new BrowseDataTable(temp.Tables[0]);
                    m_headerTable = new BrowseDataTable(temp.Tables[1]);
                    m_headerTable.FetchFirst();

                    m_totalsCalculated = false;
                    temp.Tables.Clear();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Helper function used to get value for fields that is not in the Cart table.
        /// The data will be cached in the cart, for additional performance improvement. 
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        private object _GetValueFromErp(string columnName)
        {
            //Don't cache it in the cartTable if its already changed by the user
            object value;
            //Dont recache it if it has already been set (this could be done in the productdata)
            if (m_dataTable.IndexOf(columnName) == -1 || !m_dataTable.IsColumnChanged(columnName))
            {
                // The value is fetched from the ERP whenever the column does not exist yet or is
                // unchanged in the current row. Once the column has been changed, the stored value
                // is returned instead.
                value = ErpServerCommon.GetArticleValue(columnName, bdGetString((int)ShoppingCartFields.Number));
                m_dataTable.SetValue(columnName, value, true);
            }
            else
            {
                value = m_dataTable.GetValue(columnName);
            }

            return value;
        }

        private bool _RequireCartAttestation()
        {
            // Applies only when order attestation is enabled and the web user has cart attestation
            // set. The comparison is strictly greater, so with a threshold of 1000 a total of 1000
            // returns false and 1000.01 returns true.
            if (Domain.Configuration.GeneralConfiguration.OrderAttestation && MainClass.Library.WebUser.bdGetBool((int)CustomerFields.CartAttestation))
            {
                double minTotal = MainClass.Library.WebUser.bdGetDouble((int)CustomerFields.CartAttestationTotal);
                // The compared total is TotalCustomerPrice, which is already reduced by the
                // customer discount.
                return bdGetDouble((int)ShoppingCartFields.TotalCustomerPrice) > minTotal;
            }
            return false;
        }

        #region Calculated variables
        private void _CalculateTotalPrices()
        {
            if (m_totalsCalculated)
                return;


            // The per-row totals come from the expression columns, so the unit-amount setting
            // chosen in the constructor applies here as well.
            IEnumerable<DataRow> rows = Enumerable.Cast<DataRow>(m_dataTable.Rows);

            m_totalPrice = rows.Sum(row => row.GetValue("TotalLinePrice").Convert<decimal>());
            m_totalGrossPrice = rows.Sum(row => row.GetValue("TotalLineGrossPrice").Convert<decimal>());
            m_totalCustomerPrice = rows.Sum(row => row.GetValue("TotalCustomerLinePrice").Convert<decimal>());
            m_totalCustomerGrossPrice = rows.Sum(row => row.GetValue("TotalCustomerLineGrossPrice").Convert<decimal>());
            m_totalAmount = rows.Sum(row => row.GetValue("Amount").Convert<decimal>());
            m_totalGrossWeight = rows.Sum(row => row.GetValue("TotalLineGrossWeight").Convert<decimal>());
            m_totalVolume = rows.Sum(row => row.GetValue("TotalLineVolume").Convert<decimal>());

            //Vat is not applicable for discount
            m_totalCustomerDiscount = (Decimal.Truncate(m_totalCustomerPrice * m_customerDiscount)) / 100;
            m_totalCustomerGrossDiscount = (Decimal.Truncate(m_totalCustomerGrossPrice * m_customerDiscount)) / 100;



            m_totalCustomerPrice -= m_totalCustomerDiscount;
            m_totalCustomerGrossPrice -= m_totalCustomerGrossDiscount;

            // Always round the totals
            string totalCurrency = null;
            // Any stops at the first row whose Currency is non-empty, and because the lambda
            // assigns each visited row's value, that is what totalCurrency holds. With no such row
            // it holds the last row's value, or null for an empty cart.
            rows.Any(row => !String.IsNullOrEmpty(totalCurrency = row["Currency"] as string));

            // The ERP server rounds each price pair in the cart currency, and VAT is taken from
            // the rounded customer pair only.
            var roundNet = Main.ErpServer.RoundTotalPrices(m_totalPrice, m_totalGrossPrice, totalCurrency);
            var roundCustomer = Main.ErpServer.RoundTotalPrices(m_totalCustomerPrice, m_totalCustomerGrossPrice, totalCurrency);

            m_totalPrice = roundNet.Price;
            m_totalGrossPrice = roundNet.GrossPrice;

            m_totalCustomerPrice = roundCustomer.Price;
            m_totalCustomerGrossPrice = roundCustomer.GrossPrice;
            m_totalVat = roundCustomer.Vat;

            // The flag is set last, so if any step throws the next read recomputes everything.
            m_totalsCalculated = true;
        }
        #endregion
    }
}
