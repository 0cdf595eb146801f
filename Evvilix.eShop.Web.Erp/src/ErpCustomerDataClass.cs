using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Evvilix.eShop.Web.Base;
using static Evvilix.eShop.Web.Base.Domain;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;

namespace Evvilix.eShop.Web.Erp
{

    /// <summary>
    /// Gets the data for a customer.<br />
    /// XML input request parameters to this component are:<br />
    /// <br />
    /// FIELD:    Comma separated list of table fields that will be retrieved for the Customer<br />
    ///           Options are: NUMBER,NAME,NAMECONTACTNOINVOICE,EMAILADDRESS or simply %19.<br />
    ///           If omitted, let the components 'type' <br />
    ///           determine which fields that will be selected.<br />
    /// TYPE:     Component type; Customer<br />
    /// NUMBER:   (Optional) Customer number.<br />
    /// SEARCH:   (Optional) Search string to if customer number is omitted. Format is last.first.title 
    ///           where any of these fields maybe wild cards '*'. <br />
    ///           If neither NUMBER nor SEARCH is supplied, a new customer will be created.<br />
    /// <br />
    /// Output XML parameters from this component are:<br />
    /// <br />
    /// CUSTOMERNO:            Customer number.<br />
    /// NAME:                  Customer name.<br />
    /// ADDRESS1:              Customer address line 1.<br />
    /// ADDRESS2:              Customer address line 2.<br />
    /// ADDRESS3:              Customer address line 3.<br />
    /// ZIPCODE:               Customer zip code.<br />
    /// CITY:                  Customer city.<br />
    /// COUNTRYNO:             Customer country number.<br />
    /// PHONE:                 Customer phone number.<br />
    /// FAX:                   Customer fax number.<br />
    /// CURRENCYNO:            Currency number of the customers preferred currency.<br />
    /// CURRENCYISO:           Currency ISO code of the above.<br />
    /// EMAILADDRESS:          Customer e-mail addreess.<br />
    /// EMPLOYEENO:            Customer employee number.<br />
    /// CONTACTNOINVOICE:      Contact number of the customer contact person to whom the Invoice should be sent.<br />
    /// NAMECONTACTNOINVOICE:  Name of the contact to whom the Invoice should be sent.<br />
    /// DELNAME:               Name for the delivery destination.<br />
    /// DELADDRESS1:           Delivery address line 1.<br />
    /// DELADDRESS2:           Delivery address line 2.<br />
    /// DELADDRESS3:           Delivery address line 3.<br />
    /// DELZIPCODE:            Delivery zip code.<br />
    /// DELCITY:               Delivery city.<br />
    /// DELCOUNTRYNO:          Delivery country number.<br />
    /// DELEMAIL:              Delivery e-mail address, for the customer delivery destination.<br />
    /// DELIVERYTERMTEXT:      Components delivery term text.<br />
    /// DELIVERYMETHODTEXT:    Components delivery method text.<br />
    /// CREDITLIMIT:           Customer credit limit.<br />
    /// DISCGRPCUSTNO:         Customers discount group.<br />
    /// CHAINNO:               Customers chain number.<br />
    /// FRAMEWORKAGRNO:        The customers framework agreement number.<br />
    /// CLOSED:                Closed transactions. Closed = InActive?<br />
    /// PASSWORD:              Customers password.<br />
    /// PASSWORDREMINDER:      Customers password reminder.<br />
    /// ADDATTEMPTDATE:        Date when client attempted to add.<br />
    /// COMPANYNO:             Customers company number i.e. authorized import and export copmany.<br />
    /// INVNAME:               Name for the invoice address.<br />
    /// INVADDRESS1:           Invoice address line 1.<br />
    /// INVADDRESS2:           Invoice address line 2.<br />
    /// INVADDRESS3:           Invoice address line 3.<br />
    /// INVADDRESS4:           Invoice address line 4.<br />
    /// INVZIPCODE:            Invoice zip code.<br />
    /// INVCITY:               Invoice city.<br />
    /// INVCOUNTRYNO:          Invoice country number.<br />
    /// INVCOUNTRYISO:         Invoice country ISO code.<br />
    /// INVEMAIL:              Invoice e-mail address i.e. the e-mail address to invoices.<br />
    /// LANGUAGENO:            Language number.<br />
    /// PRICELISTNO:           Customers pricelist number.<br />
    /// DELIVERYADDRESSNO:     Customers delavery address number.<br />
    /// SUPPLIERNO:            Customer supplier number.<br />
    /// WWWADDRESS:            Customer WWW address.<br />
    /// BANKACCOUNT:           Customers bank account number.<br />
    /// WAREHOUSENO:           Default warehouse no.<br />
    /// CATALOGDISCCODENO:     Discount code number.<br />
    /// <br />
    /// </summary>
    [ClassInterface( ClassInterfaceType.AutoDual )]
    public class ErpCustomerDataClass : ErpBaseDataClass
    {
        /// <summary>
        /// Constructor: sets baseserver property.
        /// </summary>
        /// <param name="baseserver">Base server.</param>
        /// <param name="compId">Component id.</param>
        public ErpCustomerDataClass( BaseServer baseserver, ComponentID compId )
            : base( baseserver, compId )
        {
        }



        /// <summary>
        /// Indicates the enumerator type used for keywords.
        /// </summary>
        public override Type KeywordEnum { get { return typeof( CustomerFields ); } }



        /// <summary>
        /// Gets field id corresponding to the specified keyword.
        /// </summary>
        /// <param name="keyword">A keyword.</param>
        /// <returns>The keyword's corresponding id; or zero if no id is found.</returns>
        public override int GetObjectIdFromKeyword( string keyword )
        {
            CustomerFields field;
            if( Enum.TryParse( keyword, true, out field ) )
                return (int)field;
            else
                return 0;
        }



        /// <summary>
        /// Re-executes the filter condition for the query.
        /// </summary>
        /// <returns> ErrorCodes.None  Success<br />
        ///           ErrorCodes.SqlError    Otherwise.</returns>
        public override ErrorCodes bdRequeryFilterCondition()
        {
            ErrorCodes retValue = base.bdRequeryFilterCondition();
            if( retValue == ErrorCodes.None )
            {
                FilterElements filterElements = new FilterElements();
                IMessageBody requestValues = new Sys.Lib.Messaging.MessageBody();
                requestValues["Conditions"] = filterElements;

                foreach( KeyValuePair<string, object> kvp in FilterTable )
                {
                    string filter = kvp.Key;
                    switch( filter )
                    {
                        //_ _ _ _ _ _ _ _ _
                        case "emailaddress":
                            filterElements.Add( new FilterCondition( "Email", kvp.Value ) );
                            break; // Case Filter='EMAILADDRESS'
                                   //_ _ _ _ _ _ _ _ _
                        case "name":
                            string likeValue = string.Concat( '%', kvp.Value, '%' );
                            filterElements.Add( new FilterCondition( "Name", "LIKE", likeValue ) );
                            break; // Case Filter=Name
                                   //_ _ _ _ _ _ _ _ _
                        case "number":
                            filterElements.Add( new FilterCondition( "CustomerNo", kvp.Value ) );
                            break; // Case Filter='NUMBER'
                        //_ _ _ _ _ _ _ _ _
                        case "filter":
                            filterElements.Add( new FilterExpression( (string)kvp.Value ) );
                            break; // Case Filter='FILTER'
                                   //_ _ _ _ _ _ _ _ _
                        default:
                            filterElements.Add( new FilterCondition( kvp.Key, kvp.Value ) );
                            break;
                    }
                }


                if( ExecuteRequest( requestValues, "Global.Customer", "GetCustomer", 10000 ) == ErrorCodes.None )
                    return ErrorCodes.None;
            }
            return ErrorCodes.SQLError;
        }



        /// <summary>
        /// Gets object name for the specified object id.
        /// </summary>
        /// <param name="objectId">Object to get name for.</param>
        /// <returns>Object name for the specified object id.</returns>
        public override string GetFieldObjectName( int objectId )
        {
            switch( objectId )
            {
                //_ _ _ _ _ _ _ _ _ _ _
                case 5000: return /*"CUSTOMERNO"*/ "CustomerNo";
                case 5067: return /*"NAME"*/ "Name";
                case 5002: return /*"ADDRESS1"*/ "Address1";
                case 5003: return /*"ADDRESS2"*/ "Address2";
                case 5004: return /*"ADDRESS3"*/ "Address3";
                case 5086: return /*"ZIPCODE"*/ "ZipCode";
                case 5009: return /*"CITY"*/ "City";
                case 5022: return /*"COUNTRYNO"*/ "CountryNo";
                case 5073: return /*"PHONE"*/ "Phone";
                case 5049: return /*"FAX"*/ "Fax";
                case 5024: return /*"CURRENCYNO"*/ "CurrencyNo";
                case 5047: return /*"EMAILADDRESS"*/ "Email";
                case 5016: return /*"CONTACTNOINVOICE"*/ "ContactNoInvoice";
                case 5043: return /*"DELNAME"*/ "DelName";
                case 5032: return /*"DELADDRESS1"*/ "DelAddress1";
                case 5033: return /*"DELADDRESS2"*/ "DelAddress2";
                case 5034: return /*"DELADDRESS3"*/ "DelAddress3";
                case 5045: return /*"DELZIPCODE"*/ "DelZipCode";
                case 5036: return /*"DELCITY"*/ "DelCity";
                case 5038: return /*"DELCOUNTRYNO"*/ "DelCountryNo";
                case 5044: return /*"DELEMAIL"*/ null;
                case 5041: return /*"DELIVERYEMAILADDRESS"*/ "DelEmail";
                case 5037: return /*"DELIVERYTERMTEXT"*/ "DeliveryTermText";
                case 5042: return /*"DELIVERYMETHODTEXT"*/ "DeliveryMethodText";
                case 5023: return /*"CREDITLIMIT"*/ "CreditLimit";
                case 5071: return /*"PASSWORDREMINDER"*/ null;
                case 5070: return /*"PASSWORD"*/ null;
                case 5069: return /*"PASSWORD"*/ "Password";
                case 5083: return /*"ADDATTEMPTDATE"*/ null;
                case 5048: return /*"EMPLOYEENO"*/ "EmployeeNo";
                case 5063: return /*"INVNAME"*/ "InvName";
                case 5053: return /*"INVADDRESS1"*/ "InvAddress1";
                case 5054: return /*"INVADDRESS2"*/ "InvAddress2";
                case 5055: return /*"INVADDRESS3"*/ "InvAddress3";
                case 5056: return /*"INVADDRESS4"*/ null;
                case 5065: return /*"INVZIPCODE"*/ "InvZipCode";
                case 5057: return /*"INVCITY"*/ "InvCity";
                case 5058: return /*"INVCOUNTRYNO"*/ "InvCountryNo";
                case 5064: return /*"INVCOUNTRYISO"*/ null;
                case 5062: return /*"INVEMAIL"*/ "InvEmail";
                case 5068: return /*"COMPANYNO"*/ "CompanyNo";
                case 5021: return /*"COUNTRYISO"*/ "CountryNo";
                case 5025: return /*"CURRENCYISO"*/ "CurrencyISO";
                case 5028: return /*"CUSTOMERGRPNO"*/ "CustomerGrpNo";
                case 5029: return /*"CUSTOMERGRPNOISO"*/ null;
                case 5030: return /*"CUSTOMERGRPNOSTEXT"*/ null;
                case 5085: return /*"MODIFYSTAMP"*/ null;
                case 5082: return /*"WWWADDRESS"*/ "WWWAddress";
                case 5007: return /*"BANKACCOUNT"*/ "BankAccount";
                case 5080: return /*"FRAMEWORKAGRNOISO"*/ null;
                case 5081: return /*"FRAMEWORKAGRNOTEXT"*/ null;
                case 5014: return /*"NAMECONTACTNOINVOICE"*/ "NameContactNoInvoice";
                case 5019: return /*"STATUS"*/ null;
                case 5010: return /*"CLOSED"*/ null;
                case 5017: return /*"ADDRESSINVOICEFOOTER"*/ null;
                case 5012: return /*"PHONE"*/ null;
                case 5015: return /*"EMPLOYEENO"*/ null;
                case 5020: return /*"USED"*/ null;
                case 5011: return /*"FAX"*/ null;
                case 5018: return /*"ADDRESSINVOICETEXT"*/ null;
                case 5013: return /*"EMAILADDRESS"*/ null;
                case 5001: return /*"DELIVERYADDRESSNO"*/ null;
                case 5061: return /*"INVOICINGCUSTOMER"*/ "InvoiceCustomer";
                case 5031: return /*"INFOFIELD"*/ null;
                case 5075: return /*"PRICELISTNO"*/ "PriceListNo";
                case 5046: return /*"DISCOUNTGRPCUSTNO"*/ "DiscGrpCustNo";
                case 5008: return /*"CHAINNO"*/ "ChainNo";
                case 5084: return /*"WAREHOUSENO"*/ "WarehouseNo";
                case 5077: return /*"SUPPLIERNO"*/ "SupplierNo";
            }
            return base.GetFieldObjectName( objectId );
        }
    }
}
