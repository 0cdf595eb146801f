/*
 * Base for data classes whose rows come from business-server messages. ExecuteRequest adds paging
 * from PageControl, sends the body through ExecuteDataRequest and wraps the returned DataTable in
 * a BrowseDataTable. Subclasses supply KeywordEnum, GetObjectIdFromKeyword and GetFieldObjectName;
 * the indexer, bdGetValue and the two Map* methods use these to turn a keyword into a column name.
 * A keyword that starts with "vbus" skips the mapping and names a column directly.
 */
namespace Evvilix.eShop.Web.Business
{
    using System.Data;
    using Evvilix.eShop.Web.Base;
    using Evvilix.Sys.Lib.Collection;
    using Evvilix.Sys.Lib.Data;
    using Evvilix.Sys.Lib.Data.Sql;
    using Evvilix.Sys.Lib.Log;
    using Evvilix.Sys.Lib.Messaging;

    /// <summary>
    /// Utility class to handle business server communication
    /// </summary>
	public class BusinessBaseDataClass : BaseTableDataClass
    {
        public BusinessBaseDataClass(BaseServer baseserver, ComponentID compId) : base(baseserver, compId)
        {
        }

        /// <summary>
        /// Resolves a keyword in three steps. "vbusEANITMNO" reads the column EANITMNO. A keyword
        /// that maps to an id above 0 goes through bdGetValue, so subclass overrides such as price
        /// filling run. Anything else reads the column with the keyword as its name.
        /// </summary>
        public override object this[string keyword]
        {
            get
            {
                if (keyword != null)
                {
                    // Indicates a native data field from business
                    if (keyword.StartsWith("vbus"))
                        return base.BrowseTable.GetValue(keyword.Substring(4));
                }

                // Get the objectid from the field based upon its type
                int objectId = GetObjectIdFromKeyword(keyword);

                // Handle actor data fields
                if (objectId > 0)
                    return this.bdGetValue(objectId);

                // Return native value
                return base.BrowseTable.GetValue(keyword);
            }
            set
            {
                // The indexer is read-only; any assignment throws.
                throw new System.NotSupportedException("This class does not support this operation");
            }
        }

        /// <summary>
        /// Execute a request using query paging
        /// </summary>
        public ErrorCodes ExecuteRequest(IMessageBody body, string service, string method, int timeout)
        {
            // Cleared first, so a failed request leaves no rows from the previous query visible.
            base.BrowseTable = null;

            // Without a PageControl both values stay null and ExecuteDataRequest sends no paging
            // keys, so the whole result is requested.
            int? startRecord = null, maxRecords = null;
            if (base.PageControl != null)
            {
                startRecord = base.PageControl.StartRecord;
                maxRecords = base.PageControl.MaxRows;
            }

            DataTable dataTable = ExecuteDataRequest(body, service, method, timeout, startRecord, maxRecords);

            // Every failure reported by ExecuteDataRequest becomes NoArticles, even for
            // non-article services.
            if (dataTable == null)
            {
                return ErrorCodes.NoArticles;
            }

            base.BrowseTable = new BrowseDataTable(dataTable) { Culture = base.MainClass.Library.CultureInfo };
            base.BrowseTable.AcceptChanges();

            return ErrorCodes.NoError;
        }

        /// <summary>
        /// Execute a request using query paging
        /// </summary>
        public static DataTable ExecuteDataRequest(IMessageBody body, string service, string method, int timeout, int? startRecord, int? maxRecords)
        {
            // A null body is replaced so paging keys can still be added.
            if (body == null)
                body = new MessageBody();

            if (startRecord != null)
            {
                body["StartRecord"] = startRecord.Value;
            }

            if (maxRecords != null)
            {
                body["MaxRecords"] = maxRecords.Value;
            }

            // Returns null, logging a warning, when there is no response or the error code is not
            // zero; it also returns null when the body is missing or its Data entry is not a
            // DataTable.
            IMessage response = Domain.eShopClient.SendRequestMessage(body, service, method, timeout);
            if (response == null)
            {
                Logging.Log(LogContent.Warning, "No response from " + service + "." + method);
                return null;
            }

            if (response.Head.ErrorCode != 0)
            {
                Logging.Log(LogContent.Warning, "Error received from " + service + "." + method + ", error code: " + response.Head.ErrorCode, response.Head.ErrorMessage);
                return null;
            }

            if (response.Body == null)
                return null;

            var Data = response.Body["Data"];

            return Data as DataTable;
        }

        /// <summary>
        /// Returns null for ids of 0 or less or when no table is loaded; otherwise it reads the
        /// column named by GetFieldObjectName.
        /// </summary>
        public override object bdGetValue(int objectId)
        {
            // If the user has asked for a object id, we return it from the
            // base.BrowseTable class
            if (objectId > 0 && BrowseTable != null)
            {
                string value = this.GetFieldObjectName(objectId);
                return base.BrowseTable.GetValue(value);
            }

            return null;
        }

        /// <summary>
        /// Maps eshop filters to business
        /// </summary>
        public override string MapFilterField(string keyword)
        {
            // The "$" prefix marks the result as a business column name: "vbusNWGTU" becomes
            // "$NWGTU", and a mapped keyword becomes "$" plus its column name.
            if (keyword.StartsWith("vbus"))
                return "$" + keyword.Substring(4);
            else if (this.KeywordEnum != null)
            {
                int objectId = GetObjectIdFromKeyword(keyword);
                if (objectId > 0)
                {
                    string field = GetFieldObjectName(objectId);
                    if (field != null)
                        return "$" + field;
                }
            }

            // No mapped... use as is
            return null;
        }

        /// <summary>
        /// Same resolution as MapFilterField but without the "$" prefix, as sort conditions use
        /// bare column names.
        /// </summary>
        public override string MapSortOrderField(string keyword)
        {
            if (keyword.StartsWith("vbus"))
                return keyword.Substring(4);
            else if (this.KeywordEnum != null)
            {
                int objectId = GetObjectIdFromKeyword(keyword);
                if (objectId > 0)
                {
                    string field = GetFieldObjectName(objectId);
                    if (field != null)
                        return field;
                }
            }

            // No mapped... use as is
            return null;
        }
    }
}
