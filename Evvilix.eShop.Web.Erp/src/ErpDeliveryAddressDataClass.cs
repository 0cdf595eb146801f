using System;
using System.Runtime.InteropServices;
using Evvilix.eShop.Web.Base;
using static Evvilix.eShop.Web.Base.Domain;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Messaging;

namespace Evvilix.eShop.Web.Erp
{

    /// <summary>
    /// <b>ErpDeliveryAddressDataClass</b><br />
    /// _______________________________________________<br />
    /// <br />
    /// Gets delivery addresses for customer.<br />
    /// <br />
    /// COMPONENT COMMANDS:<br />
    /// _______________________________________________<br />
    /// <br />
    /// CMD_Get (Default)<br />
    /// <br />
    /// REQUEST VALUES<br />
    /// _______________________________________________<br />
    /// <br />
    /// REQVAL_TYPE (Required)<br />
    /// VALUE(VAL_STR) = COMPONENT_NAME<br />
    /// <br />
    /// REQVAL_DELIVERYADDRESSNO (Optional)<br />
    /// VALUE(VAL_INT)     = DELIVERY ADDRESS NUMBER<br />
    /// <br />
    /// REQVAL_FIELD (Optional)<br />
    /// VALUE(VAL_ARRAY_INT) = FIELD IDs<br />
    /// <br />
    /// <br />
    /// RESPONSE VALUES:<br />
    /// _______________________________________________<br />
    /// <br />
    /// <br />
    /// RESVAL_CUSTOMERNO (NOT IMPLEMENTED):<br />
    /// VALUE(VAL_INT) = CUSTOMER NUMBER<br />
    /// <br />
    /// RESVAL_NAME:<br />
    /// VALUE(VAL_STR) = CUSTOMER NAME<br />
    /// <br />
    /// RESVAL_ADDRESS1 (Optional):<br />
    /// VALUE(VAL_STR) = ADDRESS (LINE 1)<br />
    /// <br />
    /// RESVAL_ADDRESS2 (Optional):<br />
    /// VALUE(VAL_STR) = ADDRESS (LINE 2)<br />
    /// <br />
    /// RESVAL_ADDRESS3 (Optional):<br />
    /// VALUE(VAL_STR) = ADDRESS (LINE 3)<br />
    /// <br />
    /// RESVAL_ADDRESS4 (Optional):<br />
    /// VALUE(VAL_STR) = ADDRESS (LINE 4)<br />
    /// RESVAL_ZIPCODE (Optional):<br />
    /// VALUE(VAL_STR) = ZIP CODE<br />
    /// <br />
    /// RESVAL_CITY (Optional):<br />
    /// VALUE(VAL_STR) = CITY<br />
    /// <br />
    /// RESVAL_COUNTRYISO (Optional):<br />
    /// VALUE(VAL_STR) = COUNTRY ISO<br />
    /// <br />
    /// RESVAL_COUNTRYNO (Optional):<br />
    /// VALUE(VAL_INT) = COUNTRY NUMBER<br />
    /// <br />
    /// RESVAL_PHONE (Optional):<br />
    /// VALUE(VAL_STR) = PHONE<br />
    /// <br />
    /// RESVAL_FAX (Optional):<br />
    /// VALUE(VAL_STR) = FAX<br />
    /// <br />
    /// RESVAL_CURRENCYNO (Optional):<br />
    /// VALUE(VAL_INT) = CURRENCY NUMBER<br />
    /// <br />
    /// RESVAL_EMAIL (Optional):<br />
    /// VALUE(VAL_STR) = CNUSTOMER E-MAIL<br />
    /// <br />
    /// RESVAL_EMPLOYEENO (Optional):<br />
    /// VALUE(VAL_INT) = EMPLOYEE NUMBER<br />
    /// <br />
    /// RESVAl_ACCOUNTNUMBER (NOT IMPLEMENTED):<br />
    /// VALUE(VAL_INT) = ACCOUNT NUMBER<br />
    /// <br />
    /// RESVAL_CONTACTNOINVOICE (Optional):<br />
    /// VALUE(VAL_INT) - INVOICE CONTACT PERSON NUMBER<br />
    /// <br />
    /// RESVAL_NAMECONTACTNOINVOICE (Optional):<br />
    /// VALUE(VAL_INT) - NAME OF THE INVOICE CONTACT PERSON<br />
    /// <br />
    /// RESVAL_DELNAME (Optional):<br />
    /// VALUE(VAL_STR) = DELIVERY ADDRESS NAME<br />
    /// <br />
    /// RESVAL_DELADDRESS1 (Optional):<br />
    /// VALUE(VAL_STR) = DELIVERY ADDRESS (LINE 1)<br />
    /// <br />
    /// RESVAL_DELADDRESS2 (Optional):<br />
    /// VALUE(VAL_STR) = DELIVERY ADDRESS (LINE 2)<br />
    /// <br />
    /// RESVAL_DELADDRESS3 (Optional):<br />
    /// VALUE(VAL_STR) = DELIVERY ADDRESS (LINE 3)<br />
    /// <br />
    /// RESVAL_DELADDRESS4 (Optional):<br />
    /// VALUE(VAL_STR) = DELIVERY ADDRESS (LINE 4)<br />
    /// <br />
    /// RESVAL_DELZIPCODE (Optional):<br />
    /// VALUE(VAL_STR) = DELIVERY ZIP CODE<br />
    /// <br />
    /// RESVAL_DELCITY (Optional):<br />
    /// VALUE(VAL_STR) = DELIVERY ADDRESS CITY<br />
    /// <br />
    /// RESVAL_DELCOUNTRYISO (Optional):<br />
    /// VALUE(VAL_STR) = DELIVERY ADDRESS COUNTRY ISO<br />
    /// <br />
    /// RESVAL_DELCOUNTRYNO (Optional):<br />
    /// VALUE(VAL_STR) = DELIVERY ADDRESS COUNTRY NUMBER<br />
    /// <br />
    /// RESVAL_DELEMAIL (Optional):<br />
    /// VALUE(VAL_STR) = DELIVERY ADDRESS E-MAIL<br />
    /// <br />
    /// RESVAL_DELIVERYTERMTEXT (NOT IMPLEMENTED):<br />
    /// VALUE(VAL_STR) = DELIVERY TERM<br />
    /// <br />
    /// RESVAL_DELIVERYMETHODTEXT (NOT IMPLEMENTED):<br />
    /// VALUE(VAL_STR) = DELIVERY METHOD<br />
    /// <br />
    /// RESVAL_CREDITLIMIT (NOT IMPLEMENTED):<br />
    /// VALUE(VAL_INT) = CREDIT LIMIT OF CUSTOMER<br />
    /// <br />
    /// RESVAL_DISCGRPCUSTNO (NOT IMPLEMENTED):<br />
    /// VALUE(VAL_INT) = DISCOUNT GROUP OF CUSTOMER<br />
    /// <br />
    /// RESVAL_CHAINNO (NOT IMPLEMENTED):<br />
    /// VALUE(VAL_INT) = CHAIN NUMBER OF CUSTOMER<br />
    /// <br />
    /// RESVAL_FRAMEWORKAGRNO (NOT IMPLEMENTED):<br />
    /// VALUE(VAL_INT) = FRAMEWORK AGREEMENT NUMBER<br />
    /// </summary>
    [ClassInterface( ClassInterfaceType.AutoDual )]
    public class ErpDeliveryAddressDataClass : ErpBaseDataClass
    {
        /// <summary>
        /// Constructor: sets baseserver property.
        /// </summary>
        public ErpDeliveryAddressDataClass( BaseServer baseserver, ComponentID compId )
            : base( baseserver, compId )
        {
        }



        /// <summary>
        /// Indicates the enumerator type used for keywords.
        /// </summary>
        public override Type KeywordEnum { get { return typeof( DeliveryAddressFields ); } }



        /// <summary>
        /// Gets field id corresponding to the specified keyword.
        /// </summary>
        /// <param name="keyword">A keyword.</param>
        /// <returns>The keyword's corresponding id; or zero if no id is found.</returns>
        public override int GetObjectIdFromKeyword( string keyword )
        {
            DeliveryAddressFields field;
            if( Enum.TryParse( keyword, true, out field ) )
                return (int)field;
            else
                return 0;
        }



        /// <summary>
        /// Re-queries the delivery addresses from the server.
        /// </summary>
        /// <returns> ErrorCodes.None  Success<br />
        ///           ErrorCodes.SqlError    Otherwise.</returns>
        public override ErrorCodes bdRequeryFilterCondition()
        {
            if( Base.Domain.MainClass.Library.IsGuest )
                return ErrorCodes.SQLError;

            ErrorCodes retValue = base.bdRequeryFilterCondition();
            if( retValue == ErrorCodes.None )
            {
                IMessageBody requestValues = new Sys.Lib.Messaging.MessageBody();


                int deliveryAddressNo = FilterTable.Get<int>( "DeliveryAddressNo", 0 );
                if( deliveryAddressNo > 0 )
                    requestValues["DeliveryAddressNo"] = deliveryAddressNo;


                int customerNo = FilterTable.Get<int>( "CustomerNo", 0 );
                if( customerNo > 0 )
                {
                    requestValues["CustomerNo"] = customerNo;
                }
                else
                {
                    //set default value to query only for the current customer, if no specified customer number.
                    requestValues["CustomerNo"] = MainClass.Library.WebUser.bdGetInt( 1313 );
                }


                if( ExecuteRequest( requestValues, "Global.Customer", "GetDeliveryAddress", 10000 ) == ErrorCodes.None )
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
            string field = Enum.GetName( KeywordEnum, objectId );
            return field;
        }
    }
}
