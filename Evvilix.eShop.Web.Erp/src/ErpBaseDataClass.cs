using System;
using System.Data;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.eShop.Web.Base;


namespace Evvilix.eShop.Web.Erp;


/// <summary>
/// Base class for ERP related classes.
/// </summary>
public class ErpBaseDataClass : BaseTableDataClass
	{
        /// <summary>
        /// Initializes a new instance of the <see cref="ErpBaseDataClass"/> class.
        /// </summary>
        /// <param name="baseserver">The base server.</param>
        /// <param name="compId">The comp id.</param>
        public ErpBaseDataClass(BaseServer baseserver, ComponentID compId) : base(baseserver, compId)
		{
		}

        /// <summary>
        /// Gets the object ID from the keyword.
        /// </summary>
        /// <param name="keyword">The keyword.</param>
        /// <returns>Object ID.</returns>
        public virtual int GetObjectIdFromKeyword(string keyword)
        {
            try
            {
                // Enum.Parse throws on unknown names and on a null KeywordEnum. Both cases map to
                // 0.
                return (int)System.Enum.Parse(KeywordEnum, keyword, true);
            }
            catch
            {
                return 0;
            }
        }

		/// <summary>
		/// Gets the value of the associated keyword.
		/// </summary>
		/// <value></value>
		public override object this[string keyword]
		{
			get
			{
                var objectId = GetObjectIdFromKeyword(keyword);

                // Ids of 0 or less are not enum fields, so the keyword is read directly as a
                // column name.
                if (objectId <= 0)
                {
                    return BrowseTable?.GetValue(keyword);
                }
                
                return bdGetValue(objectId);
            }
            set
			{
				throw new System.NotSupportedException("This class does not support this operation");
			}
		}

        /// <summary>
        /// Execute the main request for a trade request
        /// Using non-async method call in MessageBody.
        /// </summary>
        /// <param name="body">The body.</param>
        /// <param name="service">The service.</param>
        /// <param name="method">The method.</param>
        /// <param name="timeout">The timeout.</param>
        /// <returns></returns>
        public ErrorCodes ExecuteRequest(IMessageBody body, string service, string method, int timeout)
        {
            // The table is cleared first so that a failed request leaves no stale rows behind.
            BrowseTable = null;
            
            int? startRecord = null;
            int? maxRecords = null;
            
            if (PageControl != null)
            {
                startRecord = PageControl.StartRecord;
                maxRecords = PageControl.MaxRows;
            }
            
            // Paging is sent only when a PageControl exists; otherwise the server decides how many
            // rows to return.
            var result = ExecuteDataRequest(body, service, method, timeout, startRecord, maxRecords);
            if (result == null)
                return ErrorCodes.OperationFailed;
            
            BrowseTable = new BrowseDataTable(result) { Culture = MainClass.Library.CultureInfo };
            BrowseTable.AcceptChanges();
            return ErrorCodes.Succeeded;
        }

        /// <summary>
        /// Execute data request for a dotnet request.
        /// Using non-async method call in MessageBody.
        /// </summary>
        /// <returns>Data table</returns>
        public static DataTable ExecuteDataRequest(IMessageBody body, string service, string method, int timeout,
            int? startRecord, int? maxRecords)
        {
            // A null body is replaced with an empty one so that the paging values can still be
            // added.
            if (body == null)
            {
                body = new MessageBody();
            }

            if (startRecord != null)
            {
                body["StartRecord"] = startRecord.Value;
            }
            if (maxRecords != null)
            {
                body["MaxRecords"] = maxRecords.Value;
            }

            // This throws if eShopClient is not a FusionClient.
            var msg = ((Evvilix.Fusion.Lib.FusionClient)Domain.eShopClient).SendRequestMessage(body, service, method, timeout);

            if (msg == null)
            {
                Logging.Log(LogContent.Error, "No response from " + service + "." + method);
                return null;
            }
            
            // Any nonzero error code is logged along with the server's message and is treated as
            // no data.
            if (msg.Head.ErrorCode != 0)
            {
                Logging.Log(LogContent.Error, "Error received from " + service + "." + method + ", error code: " + msg.Head.ErrorCode, msg.Head.ErrorMessage);
                return null;
            }
            
            if (msg.Body == null)
                return null;
            
            // A missing Data entry, or one that is not a DataTable, gives null.
            var result = msg.Body["Data"] as DataTable;
            return result;
        }

        /// <summary>
        /// Get value of keyword field.
        /// </summary>
        /// <param name="objectId">data id</param>
        /// <returns>Value of keyword</returns>
        public override object bdGetValue(int objectId)
		{
			// With no table loaded, or an id of 0 or less, this returns null.
			if (objectId > 0 && BrowseTable != null)
			{
				var keyword = GetFieldObjectName(objectId);
                return BrowseTable.GetValue(keyword);
            }
			
			return null;
		}

        /// <summary>
        /// Map FilterField to actual field for DataSqlQuery.
        /// </summary>
        public override string MapFilterField(string keyword)
        {
            if (KeywordEnum != null)
            {
                int objectId = GetObjectIdFromKeyword(keyword);
                if (objectId > 0)
                {
                    var fieldName = GetFieldObjectName(objectId);
                    // The '$' prefix marks the result as a field reference for the query; unmapped
                    // keywords give null.
                    if (fieldName != null)
                        return '$' + fieldName;
                }
            }
            return null;
        }

        /// <summary>
        /// Map SortOrder field to actual field for DataSqlQuery.
        /// </summary>
        public override string MapSortOrderField(string keyword)
        {
            if (KeywordEnum != null)
            {
                int objectId = GetObjectIdFromKeyword(keyword);
                if (objectId > 0)
                {
                    var fieldName = GetFieldObjectName(objectId);
                    if (fieldName != null)
                        return fieldName;
                }
            }
            return null;
        }
    }
