/*
 * Reads order lines from the Business.Order service's GetOrderLine request for a data-bound
 * component. A requery turns the filter table into conditions: ordernumber and orderno both filter
 * the OrdNo column, filter is taken as a raw expression, and other keys are passed as column
 * names. It asks for the document order copy under the same TYPE and UseDocumentOrderCopy rule as
 * BusinessOrderDataClass. Field ids map to the line column names, and several ids map to no column
 * at all.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Evvilix.eShop.Web.Base;
using static Evvilix.eShop.Web.Base.Domain;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Messaging;

namespace Evvilix.eShop.Web.Business
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class BusinessOrderLineDataClass : BusinessBaseDataClass
    {
        public BusinessOrderLineDataClass(BaseServer baseserver, ComponentID compId) : base(baseserver, compId) { }

        public override Type KeywordEnum
        {
            get { return typeof(OrderLineFields); }
        }

        public override int GetObjectIdFromKeyword(string keyword)
        {
            OrderLineFields temp;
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

                // Key matching is case-sensitive; OrdNo is reached only through the lower-case
                // keys ordernumber and orderno.
                foreach(KeyValuePair<string, object> pair in FilterTable)
                {
                    switch(pair.Key)
                    {
                        case "ordernumber":
                        case "orderno":
                            conditions.Add(new FilterCondition("OrdNo", pair.Value));
                            break;

                        case "filter":
                            // The filter value must be a string, or the cast throws
                            // InvalidCastException.
                            conditions.Add(new FilterExpression((string)pair.Value));
                            break;

                        default:
                            conditions.Add(new FilterCondition(pair.Key, pair.Value));
                            break;
                    }
                }
                string requestType = GetProperty("TYPE");
                // True only when TYPE equals OrderHistory ignoring case and the configuration
                // enables UseDocumentOrderCopy.
                request["UseDocumentOrder"] = string.Equals(requestType, "OrderHistory", StringComparison.OrdinalIgnoreCase) && Configuration.BusinessIntegration.UseDocumentOrderCopy;
                // A failed base requery and a failed request both end in BusinessClassNotFound;
                // nothing is added to the rows after success.
                if(ExecuteRequest(request, "Business.Order", "GetOrderLine", 60000) == ErrorCodes.Succeeded)
                    return ErrorCodes.Succeeded;
            }

            return ErrorCodes.BusinessClassNotFound;
        }

        public override string GetFieldObjectName(int objectId)
        {
            // Ids map to the line columns of the fetched rows; 7014 and 7028 have no case and go
            // to the base class, as does any other unlisted id.
            switch(objectId)
            {
                case 7000:
                    return "NOINVOAB";
                case 7002:
                    return "ArticleGrossPrice";
                case 7001:
                    return "PRICE";
                case 7003:
                    return "DESCR";
                case 7004:
                    return "PRODNO";
                case 7005:
                    return "TRINF1";
                case 7006:
                    // 7006, 7016, 7018, 7019, 7021, 7024 and 7035 return null directly instead of
                    // asking the base class, so this class gives no column name for them.
                    return null;
                case 7007:
                    return "CURRENCY";
                case 7008:
                    return "NOINVO";
                case 7009:
                    return "DELDT";
                case 7010:
                    return "DELMETHODTEXT";
                case 7011:
                    return "DELTERMTEXT";
                case 7012:
                    return "DC1P";
                case 7013:
                    return "DC2P";
                case 7015:
                    return "INVOSF";
                case 7016:
                    return null;
                case 7017:
                    return "LNNO";
                case 7018:
                    return null;
                case 7019:
                    return null;
                case 7020:
                    return "ORDNO";
                case 7021:
                    return null;
                case 7022:
                    return "TRINF2";
                case 7023:
                    return "RLDELDT";
                case 7024:
                    return null;
                case 7025:
                    return "WAREHOUSE";
                case 7026:
                    return "DC1AM";
                case 7027:
                    return "DC2AM";
                case 7032:
                    // The total and VAT ids 7029 to 7032, 7038 and 7039 each name their own
                    // column; none of them is computed in this class.
                    return "TotalGrossWeight";
                case 7030:
                    return "TotalLineGrossPrice";
                case 7029:
                    return "AM";
                case 7031:
                    return "TotalLineVatAmount";
                case 7033:
                    return "NWGTL";
                case 7034:
                    return "TAREL";
                case 7035:
                    return null;
                case 7036:
                    return "STUNRT";
                case 7037:
                    return "UN";
                case 7039:
                    return "VatAmount";
                case 7038:
                    return "VatPercent";
                case 7040:
                    return "VOLL";
                case 7041:
                    return "INVOREF";
                default:
                    return base.GetFieldObjectName(objectId);
            }
        }
    }
}
