/*
 * Wraps an order-line table for the web layer. It loads lines via eShop.Order requests, saves the
 * current line, deletes marked lines and derives per-line and overall totals. Requery and
 * new-record setup both go through _AddComputationColumns before rows are used, so the TotalLine*
 * columns that the Total* properties sum exist on the table. bdPostValue marks columns it creates
 * as "UserDefined", and UserDefinedColumns reads that marker back. Most members read or change the
 * shared BrowseTable from the base class. Many of them return null, zero or an empty result when
 * that table is absent.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Data.Sql;

namespace Evvilix.eShop.Web.Config
{
    public class EvvilixOrderLineDataClass : Evvilix.eShop.Web.Base.BaseTableDataClass
    {
        #region Properties
        public override Type KeywordEnum
        {
            get { return typeof(Evvilix.eShop.Lib.EvvilixOrderLineFields); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Parses the keyword case-insensitively against EvvilixOrderLineFields and returns 0 when
        /// parsing fails. Enum.TryParse also accepts numeric text, so "5" yields 5 even if no field
        /// has that value.
        /// </summary>
        public override int GetObjectIdFromKeyword(string keyword)
        {
            Evvilix.eShop.Lib.EvvilixOrderLineFields id;
            if (Enum.TryParse(keyword, true, out id))
                return (int)id;
            return 0;
        }
        #endregion

        #region Constructors
        public EvvilixOrderLineDataClass(Evvilix.eShop.Web.Base.BaseServer baseServer, Evvilix.eShop.Web.Base.ComponentID componentId)
            : base(baseServer, componentId)
        {
        }
        #endregion

        #region Indexers
        /// <summary>
        /// The getter returns null when there is no table or the keyword is null. The setter writes
        /// straight to BrowseTable.
        /// </summary>
        public override object this[string keyword]
        {
            get { return BrowseTable == null || keyword == null ? null : BrowseTable.GetValue(keyword); }
            set { BrowseTable.SetValue(keyword, value); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// The base requery runs first, and any error it reports is returned before a request is
        /// built.
        /// </summary>
        public override Evvilix.eShop.Web.Base.ErrorCodes bdRequeryFilterCondition()
        {
            Evvilix.eShop.Web.Base.ErrorCodes res = base.bdRequeryFilterCondition();
            if (res != Evvilix.eShop.Web.Base.ErrorCodes.NoError)
                return res;

            #region Helpers
            Evvilix.Sys.Lib.Data.FilterElements filter = new Evvilix.Sys.Lib.Data.FilterElements();
            // A "filter" key holds a ready-made expression string, and its value is cast to
            // string. Every other key becomes a condition that compares the column named by the
            // key with the entry's value.
            foreach (KeyValuePair<string, object> el in FilterTable)
            {
                switch (el.Key)
                {
                    case "filter" :
                        filter.Add(new Evvilix.Sys.Lib.Data.FilterExpression((string) el.Value));
                        break;
                    default:
                        filter.Add(new Evvilix.Sys.Lib.Data.FilterCondition(el.Key, el.Value));
                        break;
                }
            }

            Evvilix.Sys.Lib.Messaging.IMessageBody requestBody = new Evvilix.Sys.Lib.Messaging.MessageBody();
            requestBody["Conditions"] = filter;
            // The sort condition is appended to the filter after the filter has been stored under
            // "Conditions" in the request body.
            if (HasSortOrder())
                filter.Add(new Evvilix.Sys.Lib.Data.SortCondition(SortOrder));

            #endregion
            res = ExecuteDataRequest(requestBody, "eShop.Order", "GetOrderLines", 10000);

            // BrowseTable is checked again after the request, so computed columns are only added
            // when a table is present. AcceptChanges then commits the loaded state before any edit
            // is made.
            if(BrowseTable != null)
            {
                _AddComputationColumns(BrowseTable.SourceTable);
                BrowseTable.AcceptChanges();
            }
            return res;
        }

        public override object bdGetValue(int field)
        {
            return BrowseTable == null ? null : BrowseTable.GetValue((Evvilix.eShop.Lib.EvvilixOrderLineFields) field);
        }

        public override void bdSetValue(int objectId, object value)
        {
            BrowseTable.SetValue((Evvilix.eShop.Lib.EvvilixOrderLineFields) objectId, value);
        }

        /// <summary>
        /// Nothing to save counts as success, with no request sent. This covers a missing table or
        /// no changed columns.
        /// </summary>
        public override Evvilix.eShop.Web.Base.ErrorCodes bdSaveRecord()
        {
            if (BrowseTable == null || BrowseTable.GetChangedColumns() == null)
            {
                ErrorValue = (int) Evvilix.eShop.Web.Base.DataError.NoError;
                return Evvilix.eShop.Web.Base.ErrorCodes.NoError;
            }

            // CurrentRow mode limits the serialized data to the row being edited.
            BrowseTable.SerializationMode = Evvilix.Sys.Lib.Collection.DataSerializationMode.CurrentRow;

            Evvilix.Sys.Lib.Messaging.IMessageBody requestBody = new Evvilix.Sys.Lib.Messaging.MessageBody();
            requestBody["Data"] = BrowseTable;

            Evvilix.Sys.Lib.Messaging.IMessage response = Evvilix.eShop.Web.Base.Domain.eShopClient.SendRequestMessage(requestBody, "eShop.Order", "SaveOrderLine", 10000);
            if (response == null)
            {
                ErrorValue = 3;
                return Evvilix.eShop.Web.Base.ErrorCodes.SystemError;
            }

            if (response.Head.ErrorCode != (int) Evvilix.eShop.Web.Base.DataError.NoError)
            {
                Evvilix.Sys.Lib.Log.Logging.Log(Evvilix.Sys.Lib.Log.LogContent.Internal, "Error in response. ErrorCode: " + response.Head.ErrorCode, response.Head.ErrorMessage);
                ErrorValue = 3;
                return Evvilix.eShop.Web.Base.ErrorCodes.SaveNotPermitted;
            }

            // After a successful save, the EvvilixOrderLineNo from the response is written into
            // the current row. That row is then accepted, so it no longer shows as changed.
            BrowseTable.SetValue(Evvilix.eShop.Lib.EvvilixOrderLineFields.EvvilixOrderLineNo, response.Body["EvvilixOrderLineNo"]);
            BrowseTable.Current.AcceptChanges();

            ErrorValue = (int) Evvilix.eShop.Web.Base.DataError.NoError;
            return Evvilix.eShop.Web.Base.ErrorCodes.NoError;
        }
        
        /// <summary>
        /// The base result is ignored. If no table exists yet, one is fetched with
        /// GetOrderLineTable.
        /// </summary>
        public override Evvilix.eShop.Web.Base.ErrorCodes bdInitNewRecord()
        {
            base.bdInitNewRecord();

            Evvilix.eShop.Web.Base.ErrorCodes res = Evvilix.eShop.Web.Base.ErrorCodes.NoError;
            if(BrowseTable == null)
                res = ExecuteDataRequest(null, "eShop.Order", "GetOrderLineTable", 1000);

            // A blank row is appended only after the computed columns exist and the table is
            // committed. A missing table or a failed fetch yields SaveNotPermitted.
            if (BrowseTable != null && res == Evvilix.eShop.Web.Base.ErrorCodes.NoError)
            {
                _AddComputationColumns(BrowseTable.SourceTable);
                BrowseTable.AcceptChanges();
                BrowseTable.AddNewRow();
                return Evvilix.eShop.Web.Base.ErrorCodes.NoError;
            }
            return Evvilix.eShop.Web.Base.ErrorCodes.SaveNotPermitted;
        }

        /// <summary>
        /// Sends the table to DeleteOrderLines in FullyChanged mode. The rows sent are the ones
        /// already marked deleted, for example by bdDeleteAll or bdDeleteRecord.
        /// </summary>
        public override Evvilix.eShop.Web.Base.ErrorCodes bdDeleteSelection()
        {
            if (BrowseTable != null)
            {
                Evvilix.eShop.Web.Base.ErrorCodes res = Evvilix.eShop.Web.Base.ErrorCodes.NoError;
                BrowseTable.SerializationMode = Evvilix.Sys.Lib.Collection.DataSerializationMode.FullyChanged;

                Evvilix.Sys.Lib.Messaging.IMessageBody requestBody = new Evvilix.Sys.Lib.Messaging.MessageBody();
                requestBody["Data"] = BrowseTable;

                Evvilix.Sys.Lib.Messaging.IMessage response = Evvilix.eShop.Web.Base.Domain.eShopClient.SendRequestMessage(requestBody, "eShop.Order", "DeleteOrderLines", 5000);
                if (response == null)
                {
                    ErrorValue = 1;
                    res = Evvilix.eShop.Web.Base.ErrorCodes.SystemError;
                }
                else if (response.Head.ErrorCode != (int) Evvilix.eShop.Web.Base.DataError.NoError)
                {
                    Evvilix.Sys.Lib.Log.Logging.Log(Evvilix.Sys.Lib.Log.LogContent.Internal, "Error in response. ErrorCode: " + response.Head.ErrorCode, response.Head.ErrorMessage);
                    ErrorValue = 2;
                    res = Evvilix.eShop.Web.Base.ErrorCodes.SaveNotPermitted;
                }

                // On success, deleted rows are accepted, which removes them from the table. On
                // failure they are rejected, which restores them. Accepting a deleted row changes
                // Rows, so the loop walks a copy.
                foreach (System.Data.DataRow row in new System.Collections.ArrayList(BrowseTable.Rows)) // the list gets modified in the loop
                {
                    if (row.RowState == System.Data.DataRowState.Deleted)
                    {
                        if (res == Evvilix.eShop.Web.Base.ErrorCodes.NoError)
                            row.AcceptChanges();
                        else
                            row.RejectChanges();
                    }
                }
                BrowseTable.FetchNone();

                return res;
            }

            ErrorValue = (int) Evvilix.eShop.Web.Base.DataError.NoError;
            return base.bdDeleteSelection();
        }
        
        /// <summary>
        /// Marks every row as deleted, then lets bdDeleteSelection send them. Deleting a row in the
        /// Added state removes it at once, so the loop walks a copy of Rows.
        /// </summary>
        public override Evvilix.eShop.Web.Base.ErrorCodes bdDeleteAll()
        {
            if (BrowseTable != null)
            {
                foreach (System.Data.DataRow row in new System.Collections.ArrayList(BrowseTable.Rows)) // the list gets modified in the loop
                    row.Delete();
            }
            return bdDeleteSelection();
        }

        /// <summary>
        /// Only marks the current row deleted before calling the base.
        /// </summary>
        public override Evvilix.eShop.Web.Base.ErrorCodes bdDeleteRecord()
        {
            if(BrowseTable != null && BrowseTable.Current != null)
                BrowseTable.Current.Delete();
            return base.bdDeleteRecord();
        }

        /// <summary>
        /// When a module is named, an empty value is replaced by the default of the module's web
        /// attribute for the current user's groups. A missing module or attribute leaves the value
        /// unchanged.
        /// </summary>
        public override void bdPostValue(string key, string value, string moduleName)
        {
            if (moduleName != null)
            {
                var module = (Evvilix.eShop.Lib.Configuration.Module) Evvilix.eShop.Web.Base.Domain.Configuration.Modules[moduleName];
                if (module != null)
                {
                    var userGroups = MainClass.Library.eShopSession.User.UserGroups;
                    var attribute = module.WebAttributes.GetAttribute(key, userGroups);
                    if (attribute != null && string.IsNullOrEmpty(value))
                        value = attribute.DefaultValue;
                }
            }

            // Known columns take the value directly. Otherwise SetValue is passed whether a module
            // was named, and a column present afterwards is tagged "UserDefined" in its
            // ExtendedProperties.
            if (BrowseTable.Columns.Contains(key))
                BrowseTable.SetValue(key, value);
            else
            {
                BrowseTable.SetValue(key, value, moduleName != null);
                if (BrowseTable.Columns.Contains(key))
                    BrowseTable.Columns[key].ExtendedProperties["UserDefined"] = true;
            }
        }
        
        /// <summary>
        /// Lists the names of columns tagged "UserDefined" by bdPostValue. It returns an empty
        /// list, never null, when there is no table.
        /// </summary>
        public IList<string> UserDefinedColumns
        {
            get
            {
                List<string> userCols = new List<string>();
                if (BrowseTable != null && BrowseTable.Columns != null)
                {
                    userCols.AddRange(BrowseTable.Columns.Cast<DataColumn>().Where(column =>
                        column.ExtendedProperties["UserDefined"] != null).Select(column => column.ColumnName));
                }
                return userCols;
            }
        }

        /// <summary>
        /// Adds decimal expression columns, each only if absent, so repeated calls are harmless.
        /// ADO.NET recomputes expression columns whenever their inputs change. With
        /// SupportUnitAmount, GrossPrice 10, UnitAmount 2 and Amount 3 give a TotalLineGrossPrice
        /// of 60. Without it, the same row gives 30.
        /// </summary>
        private static void _AddComputationColumns(System.Data.DataTable table)
        {
            if (Evvilix.eShop.Web.Base.Domain.Configuration.GeneralConfiguration.SupportUnitAmount)
            {
                if (!table.Columns.Contains("TotalLineGrossPrice"))
                    table.Columns.Add("TotalLineGrossPrice", typeof (decimal), "GrossPrice * UnitAmount * Amount");
                if (!table.Columns.Contains("TotalLinePrice"))
                    table.Columns.Add("TotalLinePrice", typeof(decimal), "Price * UnitAmount * Amount");

                if (!table.Columns.Contains("TotalCustomerLineGrossPrice"))
                    table.Columns.Add("TotalCustomerLineGrossPrice", typeof(decimal), "CustomerGrossPrice * UnitAmount * Amount");
                if (!table.Columns.Contains("TotalCustomerLinePrice"))
                    table.Columns.Add("TotalCustomerLinePrice", typeof(decimal), "CustomerPrice * UnitAmount * Amount");

                if (!table.Columns.Contains("TotalLineGrossWeight"))
                    table.Columns.Add("TotalLineGrossWeight", typeof(decimal), "GrossWeight * UnitAmount * Amount");
                if (!table.Columns.Contains("TotalLineVolume"))
                    table.Columns.Add("TotalLineVolume", typeof(decimal), "Volume * UnitAmount * Amount");
            }
            else
            {
                if (!table.Columns.Contains("TotalLineGrossPrice"))
                    table.Columns.Add("TotalLineGrossPrice", typeof(decimal), "GrossPrice * Amount");
                if (!table.Columns.Contains("TotalLinePrice"))
                    table.Columns.Add("TotalLinePrice", typeof(decimal), "Price * Amount");

                if (!table.Columns.Contains("TotalCustomerLineGrossPrice"))
                    table.Columns.Add("TotalCustomerLineGrossPrice", typeof(decimal), "CustomerGrossPrice * Amount");
                if (!table.Columns.Contains("TotalCustomerLinePrice"))
                    table.Columns.Add("TotalCustomerLinePrice", typeof(decimal), "CustomerPrice * Amount");

                if (!table.Columns.Contains("TotalLineGrossWeight"))
                    table.Columns.Add("TotalLineGrossWeight", typeof(decimal), "GrossWeight * Amount");
                if (!table.Columns.Contains("TotalLineVolume"))
                    table.Columns.Add("TotalLineVolume", typeof(decimal), "Volume * Amount");
            }
        }

        /// <summary>
        /// A row counts toward totals when its EvvilixOrderLineProperty is Item or Attendance, or
        /// when its ShowOnWeb value converts to 1.
        /// </summary>
        private bool IncludeFieldInTotal(DataRow r)
        {
            return r.GetValue(Evvilix.eShop.Lib.EvvilixOrderLineFields.EvvilixOrderLineProperty).Convert(0) == (int)Evvilix.eShop.Lib.EvvilixOrderLinePropertyEnum.Item ||
                   r.GetValue(Evvilix.eShop.Lib.EvvilixOrderLineFields.EvvilixOrderLineProperty).Convert(0) == (int)Evvilix.eShop.Lib.EvvilixOrderLinePropertyEnum.Attendance ||
                   r.GetValue("ShowOnWeb").Convert(0) == 1;
        }

        /// <summary>
        /// Sums TotalLinePrice over rows accepted by IncludeFieldInTotal. It is 0 when there is no
        /// table.
        /// </summary>
        public decimal TotalPrice
        {
            get { return BrowseTable == null ? 0 : BrowseTable.Rows.Cast<DataRow>().Where(IncludeFieldInTotal).Sum(row => row.GetValue("TotalLinePrice").Convert(0M)); }
        }

        public decimal TotalGrossPrice
        {
            get { return BrowseTable == null ? 0 : BrowseTable.Rows.Cast<DataRow>().Where(IncludeFieldInTotal).Sum(row => row.GetValue("TotalLineGrossPrice").Convert(0M)); }
        }

        public decimal TotalCustomerPrice
        {
            get { return BrowseTable == null ? 0 : BrowseTable.Rows.Cast<DataRow>().Where(IncludeFieldInTotal).Sum(row => row.GetValue("TotalCustomerLinePrice").Convert(0M)); }
        }

        public decimal TotalCustomerGrossPrice
        {
            get { return BrowseTable == null ? 0 : BrowseTable.Rows.Cast<DataRow>().Where(IncludeFieldInTotal).Sum(row => row.GetValue("TotalCustomerLineGrossPrice").Convert(0M)); }
        }

        /// <summary>
        /// Sums the raw Amount column of the included rows, not the UnitAmount-scaled quantity.
        /// </summary>
        public decimal TotalAmount
        {
            get { return BrowseTable == null ? 0 : BrowseTable.Rows.Cast<DataRow>().Where(IncludeFieldInTotal).Sum(row => row.GetValue("Amount").Convert(0M)); }
        }

        /// <summary>
        /// Any stops at the first row whose Currency is a non-empty string, and the assignment
        /// inside the lambda keeps that value. If no row has one, the last row read decides the
        /// result, which is null or an empty string.
        /// </summary>
        public string Currency
        {
            get
            {
                string currency = null;
                if (BrowseTable != null && Count > 0)
                    BrowseTable.Rows.Cast<DataRow>().Any(row => !string.IsNullOrEmpty(currency = row.GetValue(Evvilix.eShop.Lib.EvvilixOrderLineFields.Currency) as string));
                return currency;
            }
        }
        #endregion
    }
}
