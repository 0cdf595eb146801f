using System;
using System.Data;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Sys.Lib.Utils;


namespace Evvilix.eShop.Web.Base
{
    /// <summary>
    /// Base class for all tabled dataproviding classes.
    /// </summary>
    public class BaseTableDataClass : BaseDataClass
    {
        bool _disposed ;
        /// <summary>
        /// Constructor for TableDataClass
        /// </summary>
        /// <param name="baseserver">The BaseServer class for this component</param>
        /// <param name="componentId">The component id of the component</param>
        public BaseTableDataClass( BaseServer baseserver,  ComponentID componentId)
            : base(baseserver, componentId)
        {
        }

        /// <summary>
        /// get number of rows in the dataclass.
        /// </summary>
        public override int Count
        {
            get
            { 
                // Gives 0 when no data has been fetched yet, or after the last request failed.
                return BrowseTable?.Rows.Count ?? 0;
            }  
        }
        
        /// <summary>
        /// Holds the data rows of the dataclass.
        /// </summary>
        public BrowseDataTable BrowseTable
        {
            get;
            set;
        }

        protected override void Dispose(bool disposing)
        {
            // Shared instances never release their table or base state, so the object that owns
            // them keeps its data.
            if (SharedDataClass) return;
            if (!_disposed)
            {
                // Set before any cleanup, so a second call or a failure during cleanup cannot run
                // it twice.
                _disposed = true;

                if (disposing)
                {

                    BrowseTable?.DisposeObject();
                    BrowseTable = null;
                }
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Handles all the standard actions for fetching records from the WCF server and returning the results.
        /// </summary>
        /// <param name="body">The input parameters for the function to be executed on the server is set in the body parameter. The body can be null.</param>
        /// <param name="service">
        /// The name of the WCF service endpoint where the node service is being hosted.
        /// </param>
        /// <param name="method">
        /// The name of the method to be executed on the server
        /// </param>
        /// <param name="timeout">
        /// The max timeout of the operation where the dataclass is waiting for the result of the requested operation on the server.
        /// </param>
        /// <returns>
        /// Returns an ErrorCode if there is and error talking to the service fulfilling the request. If fetching is ok, None is returned.
        /// Errors found in the response from the server is logged and no error is returned to the caller of ExecuteRequest.<br/>
        /// The caller can check the success of the action by checking the properties of the dataclass such as Count > 0 and other flags related to error
        /// indicators like ErrorValue and GetFieldError.
        /// </returns>
        protected ErrorCodes ExecuteDataRequest( IMessageBody body,  String service,  String method,  Int32 timeout)
        {
            // Shared instances are read-only and never send requests.
            if(SharedDataClass)
            {
                return ErrorCodes.ReadOnly;
            }

            // Cleared first so that a failed request leaves Count at 0 and not the old rows.
            BrowseTable = null;

            if(body == null)
            {
                body = new MessageBody();
            }

            if(PageControl != null)
            {
                // Paging is sent only after InitPageControl has been called.
                body["StartRecord"] = PageControl.StartRecord;
                body["MaxRecords"] = PageControl.MaxRows;
            }

            IMessage response = Domain.eShopClient.SendRequestMessage(body, service, method, timeout);
            if(response == null)
            {
                Logging.Log(LogContent.Error,"No response from method " + method);
                // Both transport and server errors are logged and reported as NoRecord.
                return ErrorCodes.NoRecord;
            }
            if(response.Head.ErrorCode != 0)
            {
                Logging.Log(LogContent.Error, "Error in response. Method: "+ method + "ErrorCode: " + response.Head.ErrorCode, response.Head.ErrorMessage);
                return ErrorCodes.NoRecord;
            }

            if(response.Body != null)
            {
                if(response.Body["Data"] is DataTable data)
                {
                    BrowseTable = new BrowseDataTable(data) { Culture = MainClass.Library.CultureInfo };
                    // AcceptChanges marks the loaded rows as unchanged, so they do not show up as
                    // pending edits.
                    BrowseTable.AcceptChanges();
                }
                else
                {
                    if(response.Body["Data"] is BrowseDataTable table)
                    {
                        BrowseTable = table;
                        BrowseTable.Culture = MainClass.Library.CultureInfo;
                        BrowseTable.AcceptChanges();
                    }
                }
            }
            else
            {
                // A response with data of another type also leaves BrowseTable null, yet still
                // returns None.
                BrowseTable = null;
            }
            return ErrorCodes.None;
        }

        /// <summary>
        /// Rewinds to the first record in the dataclass.<br/>
        /// Overrides the base version.
        /// </summary>
        /// <returns> If fetching is ok, None is returned.</returns>
        public override ErrorCodes bdFetchFirst()
        {
            if(SharedDataClass)
            {
                return ErrorCodes.ReadOnly;
            }
            if(BrowseTable != null)
            {
                if(BrowseTable.FetchFirst())
                    return ErrorCodes.None;
            }
            return ErrorCodes.EOF;
        }

        /// <summary>
        /// Moves forwards one step in the dataclass. Can give EOF error.<br/>
        /// Overrides the base version.
        /// </summary>
        /// <returns> If fetching is ok, None is returned.</returns>
        public override ErrorCodes bdFetchNext()
        {
            if(SharedDataClass)
            {
                return ErrorCodes.ReadOnly;
            }
            if(BrowseTable != null)
            {
                if(BrowseTable.FetchNext())
                    return ErrorCodes.None;
            }
            return ErrorCodes.EOF;
        }

        /// <summary>
        /// Re-read and re-sort the dataclass based on a the current sortfilter in effect.<br/>
        /// Also resets any outstanding field errors and error values.
        /// Overrides the base version.
        /// </summary>
        /// <returns></returns>
        public override ErrorCodes bdRequerySortCondition()
        {
            if (SharedDataClass) return ErrorCodes.ReadOnly;
            var result = base.bdRequerySortCondition();

            // Fewer than two rows need no sorting.
            if (BrowseTable != null && BrowseTable.Rows.Count > 1 && HasSortOrder())
            {
                try
                {
                    BrowseTable.SourceTable.BeginLoadData();
                    var dataRows = BrowseTable.SourceTable.Select(null, SortOrder);
                    foreach (DataRow dataRow in dataRows)
                    {
                        // Rows are re-added in sorted order, each copy appended before its
                        // original is removed. The table ends with the same rows in the new order.
                        BrowseTable.SourceTable.ImportRow(dataRow);
                        BrowseTable.SourceTable.Rows.Remove(dataRow);
                    }
                }
                catch (Exception e)
                {
                    Logging.Log(LogContent.Warning, "Sorting " + GetType().Name + " on '" + SortOrder + "' failed.", e);
                }
                finally
                {
                    // Always called, even if sorting fails, so the table does not stay in load
                    // mode.
                    BrowseTable.SourceTable.EndLoadData();
                }
            }

            return result;
        }

        /// <summary>
        /// Sets the value of a column based on column name.<br/>
        /// Overrides the base version.
        /// </summary>
        /// <param name="columnName">Column name</param>
        /// <param name="value">Value of the column</param>
        public override void bdSetValue(string columnName, object value)
        {
            if(SharedDataClass)
            {
                return;
            }
            // Throws if no table has been loaded yet.
            BrowseTable.SetValue(columnName, value, true);
        }
    }
}
