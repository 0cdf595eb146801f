/*
 * Reads order headers from the Business.Order service's GetOrder request and adds a StatusName
 * column filled from the configured order statuses. A requery maps the filter table to conditions
 * and asks for the document order copy when listing order history. After a successful request it
 * adds an empty StatusName column to BrowseTable. Status names are written for all rows at once
 * when the sort order names that column, or one row at a time when field 6063 is read through
 * bdGetValue. Both paths go through _FillStatusName.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using static Evvilix.eShop.Web.Base.Domain;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Data.Sql;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.eShop.Web.Business
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class BusinessOrderDataClass : BusinessBaseDataClass
    {
        public BusinessOrderDataClass(BaseServer baseserver, ComponentID compId) : base(baseserver, compId) { }

        public override Type KeywordEnum
        {
            get { return typeof(OrderFields); }
        }

        /// <summary>
        /// Set on each successful requery that has a sort order: true when that sort order mentions
        /// statusname, in which case every row was filled right after the request.
        /// </summary>
        bool m_fillStatusAtOnce = false;

        public override int GetObjectIdFromKeyword(string keyword)
        {
            OrderFields temp;
            if(Enum.TryParse(keyword, true, out temp))
                return (int)temp;
            return 0;
        }

        public override ErrorCodes bdRequeryFilterCondition()
        {
            if(base.bdRequeryFilterCondition() == ErrorCodes.Succeeded)
            {
                FilterElements conditions = new FilterElements();
                IMessageBody request = new MessageBody();
                request["Conditions"] = conditions;

                // Orderno and ordernumber both filter OrdNo, and number and customernumber both
                // filter CustNo. Matching is case-sensitive, and any other key is passed through
                // as a column name.
                foreach(KeyValuePair<string, object> pair in FilterTable)
                {
                    switch(pair.Key)
                    {
                        case "orderno":
                        case "ordernumber":
                            conditions.Add(new FilterCondition("OrdNo", pair.Value));
                            break;

                        case "number":
                        case "customernumber":
                            conditions.Add(new FilterCondition("CustNo", pair.Value));
                            break;

                        case "filter":
                            // The filter value must be a string, or the cast throws.
                            conditions.Add(new FilterExpression((string)pair.Value));
                            break;

                        default:
                            conditions.Add(new FilterCondition(pair.Key, pair.Value));
                            break;
                    }
                }

                string requestType = GetProperty("TYPE");
                // True only when the TYPE property is OrderHistory, in any letter case, and
                // UseDocumentOrderCopy is switched on in the configuration.
                request["UseDocumentOrder"] = string.Equals(requestType, "OrderHistory", StringComparison.OrdinalIgnoreCase) && Configuration.BusinessIntegration.UseDocumentOrderCopy;

                if(ExecuteRequest(request, "Business.Order", "GetOrder", 30000) == ErrorCodes.Succeeded)
                {
                    if(BrowseTable != null)
                    {
                        // Added only after a successful request and before any status lookup,
                        // because _FillStatusName reads and writes this column on every row it
                        // touches.
                        BrowseTable.Columns.Add("StatusName", typeof(string));
                        if(HasSortOrder())
                        {
                            // This is a plain substring match that ignores case. A sort order such
                            // as "OrdDt, StatusName DESC" turns on the eager fill, while one
                            // naming only other columns leaves the names to be filled row by row
                            // on read.
                            m_fillStatusAtOnce = System.Text.RegularExpressions.Regex.IsMatch(SortOrder, "statusname", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                            if(m_fillStatusAtOnce)
                            {
                                // Passing null fills every row, so each row already holds its name
                                // when the sort refers to that column.
                                _FillStatusName(null);
                            }
                        }
                    }

                    return ErrorCodes.Succeeded;
                }
            }

            // Reached when the base requery or the request fails; StatusName is then not added.
            return ErrorCodes.BusinessClassNotFound;
        }

        public override string GetFieldObjectName(int objectId)
        {
            // 6063 names the StatusName column added after the request; the other ids name columns
            // of the fetched rows, and unlisted ids go to the base class.
            switch(objectId)
            {
                case 6011:
                    return "AD1";
                case 6012:
                    return "AD2";
                case 6013:
                    return "AD3";
                case 6014:
                    return "AD4";
                case 6005:
                    return "CurISO";
                case 6050:
                    return "CFDELDT";
                case 6016:
                    return "AREA";
                case 6043:
                    return "YRREF";
                case 6076:
                    return "INVOIF";
                case 6068:
                    return "DUEDT";
                case 6078:
                    return "CONSNO";
                case 6073:
                    return "PACKAGE";

                case 6002:
                    return "NORDSUM";
                case 6003:
                    return "TotalGrossPrice";
                case 6004:
                    return "VATAM";
                case 6065:
                    return "NWGT";
                case 6072:
                    return "DTYFRAM";
                case 6064:
                    return "GWGTTOT";

                case 6075:
                    return "INVOSF";
                case 6009:
                    return "CUSTNO";
                case 6017:
                    return "CTRY";

                case 6022:
                    return "DELAD1";
                case 6023:
                    return "DELAD2";
                case 6024:
                    return "DELAD3";
                case 6025:
                    return "DELAD4";

                case 6028:
                    return "DELCTRY";
                case 6021:
                    return "DELNM";
                case 6027:
                    return "DELPAREA";
                case 6026:
                    return "DELPNO";

                case 6010:
                    return "NM";
                case 6001:
                    return "ORDDT";
                case 6000:
                    return "ORDNO";
                case 6007:
                    return "ORDTP";
                case 6015:
                    return "PNO";
                case 6052:
                    return "RLDELDT";
                case 6067:
                    return "TARE";
                case 6008:
                    return "TRTP";
                case 6071:
                    return "PSTAM";

                case 6044:
                    return "OURREF";
                case 6049:
                    return "DELDT";
                case 6019:
                    return "CUSTEMAILADDRESS";

                case 6032:
                    return "INVNAME";
                case 6033:
                    return "INVAD1";
                case 6034:
                    return "INVAD2";
                case 6035:
                    return "INVAD3";
                case 6036:
                    return "INVAD4";
                case 6037:
                    return "INVZIPCODE";
                case 6038:
                    return "INVCITY";
                case 6039:
                    return "INVCOUNTRY";
                case 6040:
                    return "INVPHONE";
                case 6041:
                    return "INVEMAILADDRESS";
                case 6042:
                    return "INVFAX";

                case 6029:
                    return "DELPHONE";
                case 6030:
                    return "DELEMAILADDRESS";
                case 6031:
                    return "DELFAX";
                case 6085:
                    return "DELIVERYTERMTEXT";
                case 6086:
                    return "DELIVERYMETHODTEXT";
                case 6088:
                    return "PAYMENTMETHODTEXT";
                case 6087:
                    return "PAYMENTTERMTEXT";
                case 6057:
                    return "INVONO";
                case 6058:
                    return "LSTINVDT";
                case 6063:
                    return "StatusName";
                case 6089:
                    return "ContactNo";
                default:
                    return base.GetFieldObjectName(objectId);
            }
        }

        public override object bdGetValue(int objectId)
        {
            // Reading the status name fills it for the current row first, so the base read finds
            // text instead of DBNull.
            if(objectId == 6063)
            {
                _FillStatusName(BrowseTable.Current);
            }
            return base.bdGetValue(objectId);
        }

        /// <summary>
        /// With null, writes a name into every row of BrowseTable, overwriting any earlier one.
        /// With a row, fills only that row, and only while its StatusName is still null or DBNull,
        /// so repeated reads of the same row do the lookup once.
        /// </summary>
        private void _FillStatusName(DataRow row)
        {
            if(BrowseTable == null)
                return;

            System.Collections.ICollection filledRows;

            if(row != null)
            {
                object tempValue = row["StatusName"];
                if(!((tempValue == System.DBNull.Value) || (tempValue == null)))
                    return;
            }

            if(row == null)
            {
                filledRows = BrowseTable.Rows;
            }
            else
                filledRows = new DataRow[] { row };

            foreach(DataRow current in filledRows)
            {
                // An empty string, not DBNull, is written when no status matches, so such a row
                // counts as filled and is not looked up again.
                string statusName = string.Empty;
                int statusNo = current.GetValue("OrdPrSt").Convert<int>();
                // Statuses are looked up by the configured client type and the row's OrdPrSt value
                // converted to int.
                OrderStatus status = Configuration.OrderStatuses.GetOrderStatus(Configuration.GeneralConfiguration.ClientType, statusNo);
                if(status != null)
                {
                    // Prefers the title text for the current culture and the user's groups, and
                    // falls back to the status's Name when that gives null.
                    statusName = status.Title.TextValues.GetText(MainClass.Library.CurrentCulture, MainClass.Library.eShopSession.User.UserGroups) ?? status.Name;
                }
                current["StatusName"] = statusName;
            }
        }
    }
}
