using System.Collections.Generic;

using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.eShop.Web.Base;


namespace Evvilix.eShop.Web.Erp;


/// <summary>
/// Represents the ERP system "ErpContactDataClass" class.
/// </summary>
[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
	public class ErpContactDataClass : ErpBaseDataClass
	{
        /// <summary>
        /// Initializes a new instance of the <see cref="ErpContactDataClass"/> class.
        /// </summary>
        /// <param name="baseserver">The base server.</param>
        /// <param name="compId">The comp id.</param>
        public ErpContactDataClass(BaseServer baseserver, ComponentID compId) : base(baseserver, compId)
		{
		}

        /// <summary>
        /// Gets the type of the KeywordEnum.
        /// </summary>
        /// <value>The type of the keyword.</value>
        public override System.Type KeywordEnum => typeof(ContactFields);

        /// <summary>
        /// Gets the object id from keyword.
        /// </summary>
        /// <param name="keyword">The keyword.</param>
        /// <returns></returns>
        public override int GetObjectIdFromKeyword(string keyword)
        {
            if (System.Enum.TryParse(keyword, true, out ContactFields x))
            {
                return (int)x;
            }

            return 0;
        }

        /// <summary>
        /// Requeries for filter condition result.
        /// Using non-async method call in MessageBody.
        /// </summary>
        /// <returns></returns>
        public override ErrorCodes bdRequeryFilterCondition()
		{
			//
			//Overriden method. Do not throw any exceptions (return Result enumeration instead).
			//

			if (base.bdRequeryFilterCondition() == ErrorCodes.Succeeded)
			{
                var conditions = new FilterElements();
                var body = new MessageBody();
                body["Conditions"] = conditions;

                foreach (KeyValuePair<string, object> filter in FilterTable)
				{
					var key = filter.Key;

					switch (key)
					{
						case "emailaddress":
							conditions.Add(new FilterCondition("Email", filter.Value));
							break;
						case "name":
							// search with wildcard
							var matchCategory = "%" + filter.Value + "%";
							conditions.Add(new FilterCondition("Name", (string)"LIKE", matchCategory));
							break;
						case "number":
							conditions.Add(new FilterCondition("ContactNo", filter.Value));
							break;
                        case "filter":
                            // The value is cast straight to string, so a non-string value throws
                            // here.
                            conditions.Add(new FilterExpression((string)filter.Value));
                            break;
                        default:
                            conditions.Add(new FilterCondition(filter.Key, filter.Value));
                            break;
                    }
				}
                
                //
                //Request.
                //

                if (ExecuteRequest(body, "Global.Customer", "GetContact", 10_000) == ErrorCodes.Succeeded)
                {
                    return ErrorCodes.Succeeded;
                }
            }

			// This is returned both when the base requery fails and when the request fails.
			return ErrorCodes.OperationFailed;
		}

        /// <summary>
        /// GetFieldObjectName override.
        /// </summary>
        /// <param name="objectId">keyword id number</param>
        /// <returns>Field name or null</returns>
        public override string GetFieldObjectName(int objectId)
		{
            switch (objectId)
			{
				//
				//Below mapping is used for sorting GalbemexGlobal Erp
				//

				case (int)ContactFields.Number:
					return "ContactNo";

				case (int)ContactFields.Country:
					return "CountryNo";
                
				case (int)ContactFields.PostCode:
					return "ZipCode";

				case (int)ContactFields.City:
					return "City";

				case (int)ContactFields.EmployeeIdNo:
					return "EmployeeNo";

				case (int)ContactFields.Name:
					return "Name";

				case (int)ContactFields.Address1:
					return "Address1";

				case (int)ContactFields.Address2:
					return "Address2";

				case (int)ContactFields.Address3:
					return "Address3";

				case (int)ContactFields.Area:
					// Area has no matching column and maps to an empty name.
					return "";

				case (int)ContactFields.Mr:
					return "Title";

				case (int)ContactFields.InternalTelephone:
					return "InternalTelephone";

				case (int)ContactFields.Telephone1:
					return "Phone";

				case (int)ContactFields.MobilePhone:
					return "MobilePhone";

				case (int)ContactFields.Fax:
					return "Fax";

				case (int)ContactFields.EmailAddress:
					return "Email";

				case (int)ContactFields.InActive:
					return "InActiveYesNo";

				case (int)ContactFields.CustomerIdNo:
					return "CustomerNo";

				case (int)ContactFields.BuyerPersonalEmailAddress:
					return "PrivateEmailAddress";

				case (int)ContactFields.Password:
					return "Password";

				case (int)ContactFields.DateModified:
					return "LastUpdate";

				case (int)ContactFields.Utilities:
					return "UtilityBits";
				
				case (int)ContactFields.SupplierNo:
					return "SupplierNo";

				default:
					return base.GetFieldObjectName(objectId);
			}
		}
	}
