/*
 * Looks up article discounts and prices for one product and customer through the Business.Article
 * service's GetArticleDiscount request. A requery reads the lower-case productno and customerno
 * keys from the filter table and falls back to the current customer when no customer is given. It
 * then adds today's date, the configured service URL, a zero-quantity flag and a price method
 * chosen by guest status. Field ids map to the service's column names, and several ids share one
 * column.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using static Evvilix.eShop.Web.Base.Domain;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;

namespace Evvilix.eShop.Web.Business
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class BusinessDiscountDataClass : BusinessBaseDataClass
    {
        public BusinessDiscountDataClass(BaseServer baseserver, ComponentID compId) : base(baseserver, compId) { }

        public override Type KeywordEnum
        {
            get { return typeof(ArticleDiscountFields); }
        }

        public override int GetObjectIdFromKeyword(string keyword)
        {
            ArticleDiscountFields temp;
            if(Enum.TryParse(keyword, true, out temp))
                return (int)temp;
            return 0;
        }

        public override ErrorCodes bdRequeryFilterCondition()
        {
            if(base.bdRequeryFilterCondition() == ErrorCodes.Succeeded)
            {
                int customerNo = 0;
                string productNo = null;
                // The switch is case-sensitive, so only the exact keys "productno" and
                // "customerno" are read; other filter keys are ignored and never reach the
                // request.
                foreach(KeyValuePair<string, object> pair in FilterTable)
                {
                    switch(pair.Key)
                    {
                        case "productno":
                            productNo = pair.Value.Convert<string>();
                            break;

                        case "customerno":
                            customerNo = pair.Value.Convert<int>();
                            break;
                    }
                }

                // A missing customer, or one given as 0, falls back to the current customer's
                // value for id 5000.
                if(customerNo == 0)
                {
                    customerNo = MainClass.Library.Customer.bdGetInt(5000);
                }

                string reduceQuantityProperty = GetProperty("ZEROQUANTITY");

                IMessageBody request = new MessageBody();
                request["CustomerNo"] = customerNo;
                request["ProductNo"] = productNo;
                request["Date"] = System.DateTime.Now.ToBusinessDate();
                request["ServiceUrl"] = Configuration.BusinessIntegration.ServiceUrl;
                // True only when the ZEROQUANTITY property is "no" in any letter case; an unset
                // property or any other text sends false.
                request["ZeroQuantity"] = string.Equals(reduceQuantityProperty, "no", StringComparison.OrdinalIgnoreCase);
                // Guests price with the configured guest method, while signed-in customers always
                // use TotalClassDiscount.
                if(Evvilix.eShop.Web.Base.Domain.MainClass.Library.IsGuest)
                {
                    request["PriceMethod"] = Configuration.GeneralConfiguration.GuestUserPriceMethod;
                }
                else
                {
                    request["PriceMethod"] = PriceCalculationMethod.TotalClassDiscount;
                }

                if(ExecuteRequest(request, "Business.Article", "GetArticleDiscount", 10000) == ErrorCodes.Succeeded)
                    return ErrorCodes.Succeeded;
            }
            return ErrorCodes.BusinessClassNotFound;
        }

        public override string GetFieldObjectName(int objectId)
        {
            // 4402 and 4403 both read SalePr, and 4404 and 4405 both read SaleGrossPrice; any id
            // not listed is left to the base class.
            switch(objectId)
            {
                case 4400:
                    return "ProdNo";
                case 4401:
                    return "CustNo";
                case 4402:
                case 4403:
                    return "SalePr";
                case 4406:
                    return "FrDt";
                case 4407:
                    return "ToDt";
                case 4408:
                    return "Quantity";
                case 4404:
                case 4405:
                    return "SaleGrossPrice";
                case 4409:
                    return "VatPercent";
                default:
                    return base.GetFieldObjectName(objectId);
            }
        }
    }
}
