/*
 * Loads delivery addresses from the business service for a data-bound component, and never for
 * guest sessions. After the base requery succeeds, the filter table's DeliveryAddressNo and
 * ActorNo values go into a GetDeliveryAddress request. Field keywords and ids map both ways
 * through the DeliveryAddressFields enum.
 */
using System;
using System.Runtime.InteropServices;
using Evvilix.eShop.Web.Base;
using static Evvilix.eShop.Web.Base.Domain;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Sys.Lib.Utils;
using Evvilix.Sys.Lib.Data;

namespace Evvilix.eShop.Web.Business
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class BusinessDeliveryAddressDataClass : BusinessBaseDataClass
    {
        public BusinessDeliveryAddressDataClass(BaseServer baseserver, ComponentID compId) : base(baseserver, compId) { }

        public override Type KeywordEnum
        {
            get { return typeof(DeliveryAddressFields); }
        }

        public override int GetObjectIdFromKeyword(string keyword)
        {
            DeliveryAddressFields temp;
            // The parse ignores case, and a numeric string also parses to its number; an unknown
            // keyword gives 0.
            if(Enum.TryParse(keyword, true, out temp))
                return (int)temp;
            return 0;
        }

        public override ErrorCodes bdRequeryFilterCondition()
        {
            if(Evvilix.eShop.Web.Base.Domain.MainClass.Library.IsGuest)
            {
                return ErrorCodes.BusinessClassNotFound;
            }

            if(base.bdRequeryFilterCondition() == ErrorCodes.Succeeded)
            {
                IMessageBody request = new MessageBody();
                int tempDAID = FilterTable.Get("DeliveryAddressNo", 0);
                int tempCID;

                // A missing or non-positive address number leaves the key out of the request.
                if(tempDAID > 0)
                {
                    request["DeliveryAddressNo"] = tempDAID;
                }

                tempCID = FilterTable.Get("ActorNo", 0);

                if(tempCID > 0)
                {
                    request["ActorNo"] = tempCID;
                }
                else
                    request["ActorNo"] = MainClass.Library.Customer.bdGetInt(5001);

                if(ExecuteRequest(request, "Business.Customer", "GetDeliveryAddress", 10000) == ErrorCodes.Succeeded)
                    return ErrorCodes.Succeeded;
            }
            return ErrorCodes.BusinessClassNotFound;
        }

        public override string GetFieldObjectName(int objectId)
        {
            // Enum.GetName gives null for an id that is not a DeliveryAddressFields value.
            return Enum.GetName(KeywordEnum, objectId);
        }
    }
}
