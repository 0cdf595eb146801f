/*
 * Queries contacts by turning the shop's filter table into a GetContact request and maps contact
 * field ids to the column names of the returned rows. bdRequeryFilterCondition first lets the base
 * requery run, then builds the conditions and sends the request through ExecuteRequest.
 * GetFieldObjectName supplies the column name for each ContactFields id. KeywordEnum and
 * GetObjectIdFromKeyword let keywords resolve to those ids.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Evvilix.eShop.Web.Base;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Messaging;

namespace Evvilix.eShop.Web.Business
{
	/// <summary>
	/// AutoDual exposes this class to COM clients through a generated class interface that supports
	/// both late and early binding.
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
    public class BusinessContactDataClass : BusinessBaseDataClass
	{
		public BusinessContactDataClass(BaseServer baseserver, ComponentID compId) : base(baseserver, compId)
		{
		}

        /// <summary>
        /// Names ContactFields as the enum that keywords and field ids for this class come from.
        /// </summary>
        public override Type KeywordEnum
        {
            get { return typeof(ContactFields); }
        }

        /// <summary>
        /// Parsing ignores case, so "email" and "EMAIL" both match. A numeric string such as "7"
        /// also parses, even if no member has that value. An unknown name yields 0.
        /// </summary>
        public override int GetObjectIdFromKeyword(string keyword)
        {
            ContactFields value;
            if (Enum.TryParse(keyword, true, out value))
                return (int)value;
            return 0;
        }

        /// <summary>
        /// Name filters match anywhere in the name, e.g. "ann" becomes "%ann%". Invoice and
        /// delivery addresses are always requested so the address fields below have columns to
        /// read.
        /// </summary>
        public override ErrorCodes bdRequeryFilterCondition()
        {
            // If the base requery fails, no request is sent and NoArticles is returned.
            if (base.bdRequeryFilterCondition() == ErrorCodes.NoError)
            {
                FilterElements conditions = new FilterElements();
                IMessageBody body = new MessageBody();
                body["Conditions"] = conditions;

                foreach (KeyValuePair<string, object> pair in FilterTable)
                {
                    switch (pair.Key)
                    {
                        case "emailaddress":
                            {
                                // Shop field names are translated here to the ERP column names
                                // used by GetContact.
                                conditions.Add(new FilterCondition("Email", pair.Value));
                                break;
                            }
                        case "name":
                            {
                                // A null value concatenates as an empty string, giving "%%", which
                                // matches every name.
                                string s = "%" + pair.Value + "%";
                                conditions.Add(new FilterCondition("Name", "LIKE", s));
                                break;
                            }
                        case "number":
                            {
                                conditions.Add(new FilterCondition("ActorNo", pair.Value));
                                break;
                            }
                        // The value is sent as a raw expression and must be a string or null, or
                        // the cast throws. Blank values are not skipped here.
                        case "filter":
                            conditions.Add(new FilterExpression((string)pair.Value));
                            break;
                        // Any other key becomes a condition on a column of the same name, with no
                        // translation.
                        default:
                            conditions.Add(new FilterCondition(pair.Key, pair.Value));
                            break;
                    }
                }

                body["InvoiceAddress"] = true;
                body["DeliveryAddress"] = true;

                // Only a successful request returns NoError. The fetched rows are then read
                // through the column names from GetFieldObjectName.
                if (this.ExecuteRequest(body, "Business.Customer", "GetContact", 10000) == ErrorCodes.NoError)
                {
                    return ErrorCodes.NoError;
                }
            }
            // A failed base requery and a failed request both end here, so callers cannot tell the
            // two apart.
            return ErrorCodes.NoArticles;
        }

        /// <summary>
        /// The Del* and Inv* columns are present because bdRequeryFilterCondition always asks for
        /// delivery and invoice addresses.
        /// </summary>
        public override string GetFieldObjectName(int objectId)
        {
            switch (objectId)
            {
                case (int)ContactFields.ActorNo:
                    return "ActorNo";
                // Country reads the CustomerCountry column, while CountryCode keeps its own
                // column.
                case (int)ContactFields.Country:
                    return "CustomerCountry";
                case (int)ContactFields.CountryCode:
                    return "CountryCode";
                case (int)ContactFields.Phone:
                    return "Phone";
                case (int)ContactFields.Email:
                    return "Email";
                case (int)ContactFields.DeliveryName:
                    return "DelName";
                case (int)ContactFields.DeliveryAddress1:
                    return "DelAddress1";
                case (int)ContactFields.DeliveryAddress2:
                    return "DelAddress2";
                case (int)ContactFields.DeliveryAddress3:
                    return "DelAddress3";
                case (int)ContactFields.DeliveryAddress4:
                    return "DelAddress4";
                case (int)ContactFields.DeliveryZip:
                    return "DelZipCode";
                case (int)ContactFields.DeliveryCity:
                    return "DelCity";
                case (int)ContactFields.DeliveryCountry:
                    return "DelCountryNo";
                case (int)ContactFields.DeliveryCulture:
                    return "DelLanguage";
                case (int)ContactFields.DeliveryPhone:
                    return "DelPhone";
                case (int)ContactFields.DeliveryEmail:
                    return "DelEmail";
                case (int)ContactFields.DeliveryTerm:
                    return "DeliveryTerm";
                case (int)ContactFields.DeliveryMethod:
                    return "DeliveryMethod";
                case (int)ContactFields.InvoiceName:
                    return "InvName";
                case (int)ContactFields.InvoiceAddress1:
                    return "InvAddress1";
                case (int)ContactFields.InvoiceAddress2:
                    return "InvAddress2";
                case (int)ContactFields.InvoiceAddress3:
                    return "InvAddress3";
                case (int)ContactFields.InvoiceAddress4:
                    return "InvAddress4";
                case (int)ContactFields.InvoiceZip:
                    return "InvZipCode";
                case (int)ContactFields.InvoiceCity:
                    return "InvCity";
                case (int)ContactFields.InvoiceCountry:
                    return "InvCountryNo";
                case (int)ContactFields.InvoiceCulture:
                    return "InvLanguage";
                case (int)ContactFields.InvoicePhone:
                    return "InvPhone";
                case (int)ContactFields.InvoiceEmail:
                    return "InvEmail";
                case (int)ContactFields.InvoiceCustomer:
                    return "InvoiceCustomer";
                case (int)ContactFields.DeliverToActor:
                    return "DeliverToActor";
                // Ids not listed here, including the shared ones, fall back to the base class
                // mapping.
                default:
                    return base.GetFieldObjectName(objectId);
            }
        }
    }
}
