/*
 * Customer data class with three jobs. It turns a customer keyword into a numeric field id, turns
 * the filter table into conditions for a GetCustomer request to the Business.Customer service, and
 * maps numeric field ids to the field names that service uses. Keywords are parsed against
 * CustomerFields, while GetFieldObjectName answers for a fixed set of ids and hands every other id
 * to the base class. The requery runs only after the base requery has succeeded, and it reports
 * any failure as BusinessClassNotFound.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Evvilix.eShop.Web.Base;
using static Evvilix.eShop.Web.Base.Domain;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.eShop.Web.Business
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class BusinessCustomerDataClass : BusinessBaseDataClass
    {
        public BusinessCustomerDataClass(BaseServer baseserver, ComponentID compId) : base(baseserver, compId) { }

        public override Type KeywordEnum
        {
            get { return typeof(CustomerFields); }
        }

        /// <summary>
        /// Matches the keyword to a CustomerFields name, ignoring case. An unknown keyword gives 0,
        /// and a numeric string such as "5000" parses to that number even if no member has it.
        /// </summary>
        public override int GetObjectIdFromKeyword(string keyword)
        {
            CustomerFields temp;
            if(Enum.TryParse(keyword, true, out temp))
                return (int)temp;
            return 0;
        }

        public override ErrorCodes bdRequeryFilterCondition()
        {
            if(base.bdRequeryFilterCondition() == ErrorCodes.Succeeded)
            {
                FilterElements tempConditions = new FilterElements();
                IMessageBody request = new MessageBody();
                request["Conditions"] = tempConditions;

                // Keys are matched case-sensitively against the lower-case names below; any other
                // key is passed through unchanged as the field name.
                foreach(KeyValuePair<string, object> pair in FilterTable)
                {
                    switch(pair.Key)
                    {
                        case "emailaddress":
                            tempConditions.Add(new FilterCondition("Email", pair.Value));
                            break;

                        case "name":
                            // Wraps the value for a contains match: "Ann" becomes "%Ann%".
                            string tempName = string.Concat('%', pair.Value, '%');
                            tempConditions.Add(new FilterCondition("Name", "LIKE", tempName));
                            break;

                        case "number":
                            tempConditions.Add(new FilterCondition("CustomerNo", pair.Value));
                            break;

                        case "filter":
                            // The value must be a string here; it is added as a raw filter
                            // expression.
                            tempConditions.Add(new FilterExpression((string)pair.Value));
                            break;

                        default:
                            tempConditions.Add(new FilterCondition(pair.Key, pair.Value));
                            break;
                    }
                }

                // Sets the InvoiceAddress and DeliveryAddress flags on every request, whatever the
                // filter.
                request["InvoiceAddress"] = true;
                request["DeliveryAddress"] = true;

                if(ExecuteRequest(request, "Business.Customer", "GetCustomer", 10000) == ErrorCodes.Succeeded)
                    return ErrorCodes.Succeeded;
            }

            // Reached both when the base requery fails and when the request fails, so callers
            // cannot tell the two apart by the code returned.
            return ErrorCodes.BusinessClassNotFound;
        }

        /// <summary>
        /// Maps a numeric field id to the name the customer service uses, for example 5043 to
        /// "DelName" and 5063 to "InvName". The ids are listed out of order, and unlisted ones fall
        /// back to the base class.
        /// </summary>
        public override string GetFieldObjectName(int objectId)
        {
            switch(objectId)
            {
                case 5000:
                    return "CustomerNo";
                case 5066:
                    return "MobilePhone";
                case 5024:
                    return "CurrencyNo";
                case 5047:
                    return "Email";
                case 5016:
                    return "ParentActorNo";
                case 5043:
                    return "DelName";
                case 5032:
                    return "DelAddress1";
                case 5033:
                    return "DelAddress2";
                case 5034:
                    return "DelAddress3";
                case 5035:
                    return "DelAddress4";
                case 5045:
                    return "DelZipCode";
                case 5036:
                    return "DelCity";
                case 5038:
                    return "DelCountryNo";
                case 5040:
                    return "DelLanguage";
                case 5044:
                    return "DelPhone";
                case 5041:
                    return "DelEmail";
                case 5037:
                    return "DeliveryTerm";
                case 5071:
                    return "PaymentTerm";
                case 5070:
                    return "PaymentTermDescr";
                case 5069:
                    return "EPSW";
                case 5083:
                    return "ExVat";
                case 5063:
                    return "InvName";
                case 5053:
                    return "InvAddress1";
                case 5054:
                    return "InvAddress2";
                case 5055:
                    return "InvAddress3";
                case 5056:
                    return "InvAddress4";
                case 5065:
                    return "InvZipCode";
                case 5057:
                    return "InvCity";
                case 5058:
                    return "InvCountryNo";
                case 5060:
                    return "InvLanguage";
                case 5064:
                    return "InvPhone";
                case 5062:
                    return "InvEmail";
                case 5068:
                    return "CompanyNo";

                // A second group of ids, returned the same way; any id not listed, such as 5001,
                // reaches the default branch.
                case 5021:
                    return "CustomerCountry";
                case 5025:
                    return "CurrencyISO";
                case 5028:
                    return "CustPrGr";
                case 5029:
                    return "Gr2";
                case 5030:
                    return "Gr3";
                case 5085:
                    return "YourRef";
                case 5082:
                    return "WWWAddress";
                case 5007:
                    return "BankAccount";
                case 5080:
                    return "Trade";
                case 5061:
                    return "InvoiceCustomer";
                case 5031:
                    return "DeliverToActor";
                default:
                    return base.GetFieldObjectName(objectId);
            }
        }
    }
}
