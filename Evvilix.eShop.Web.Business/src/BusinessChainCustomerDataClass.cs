/*
 * Lists the chain customers for an actor from the business server and exposes their columns under
 * ChainCustomerFields names. It also exposes a CheckID hash that is computed on each read and
 * never stored in the table. Filter keys become body entries or conditions, and a sort by customer
 * name is used when no sort order is given.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Evvilix.eShop.Web.Base;
using Evvilix.Sys.Lib.Cryptography;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Messaging;

namespace Evvilix.eShop.Web.Business
{
	[ClassInterface(ClassInterfaceType.AutoDual)]
    public class BusinessChainCustomerDataClass : BusinessBaseDataClass
	{
		public BusinessChainCustomerDataClass(BaseServer baseserver, ComponentID compId) : base(baseserver, compId)
		{
		}

        public override Type KeywordEnum
        {
            get { return typeof(ChainCustomerFields); }
        }

        public override int GetObjectIdFromKeyword(string keyword)
        {
            ChainCustomerFields value;
            if (Enum.TryParse(keyword, true, out value))
                return (int)value;
            return 0;
        }

        /// <summary>
        /// Returns NoArticles when the base requery fails or the request fails, and NoError only
        /// after BrowseTable has been filled.
        /// </summary>
        public override ErrorCodes bdRequeryFilterCondition()
        {
            if (base.bdRequeryFilterCondition() == ErrorCodes.NoError)
            {
                IMessageBody body = new MessageBody();
                FilterElements conditions = new FilterElements();
                body["Conditions"] = conditions;

                foreach (KeyValuePair<string, object> pair in FilterTable)
                {
                    switch (pair.Key)
                    {
                        // The actor number goes into the body as its own entry rather than as a
                        // filter condition.
                        case "actorno":
                            body["ActorNo"] = pair.Value;
                            break;
                        case "filter":
                            // The filter value is cast to string without a blank check, so an
                            // empty expression is still added.
                            conditions.Add(new FilterExpression((string)pair.Value));
                            break;
                        default:
                            conditions.Add(new FilterCondition(pair.Key, pair.Value));
                            break;
                    }
                }

                if (string.IsNullOrEmpty(this.SortOrder))
                {
                    conditions.Add(new SortCondition("CustomerName"));
                }
                else
                {
                    conditions.Add(new SortCondition(this.SortOrder));
                }

                if (this.ExecuteRequest(body, "Business.Customer", "GetChainCustomer", 10000) == ErrorCodes.NoError)
                {
                    return ErrorCodes.NoError;
                }
            }
            return ErrorCodes.NoArticles;
        }

		public override object bdGetValue(int objectId)
		{
			if (objectId == (int)ChainCustomerFields.CheckID)
			{
				// CheckID is the SHA-1 hash of the customer number joined with the main class
				// security token; it is worked out again on every read.
				return Crypto.ComputeHash(base.bdGetString((int)ChainCustomerFields.CustomerNo) + base.MainClass.SecurityToken, DigestAlgorithm.SHA1);
			}
			return base.bdGetValue(objectId);
		}

        /// <summary>
        /// Maps chain-customer fields to business column names, with DisplayString2 shown as
        /// CustomerName and DisplayString as Description; other ids go to the base mapping.
        /// </summary>
        public override string GetFieldObjectName(int objectId)
        {
            switch (objectId)
            {
                case (int)ChainCustomerFields.ActorNo:
                    return "ActorNo";
                case (int)ChainCustomerFields.CustomerNo:
                    return "CustomerNo";
                case (int)ChainCustomerFields.SupplierNo:
                    return "SupplierNo";
                case (int)ChainCustomerFields.EmployeeNo:
                    return "EmployeeNo";
                case (int)ChainCustomerFields.DisplayString2:
                    return "CustomerName";
                case (int)ChainCustomerFields.DisplayString:
                    return "Description";
                default:
                    return base.GetFieldObjectName(objectId);
            }
        }
    }
}
