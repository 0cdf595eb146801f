using System;
using System.Collections.Generic;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using static Evvilix.eShop.Web.Base.Domain;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;

namespace Evvilix.eShop.Web.Erp
{
    /// <summary>
    /// ErpOrderDataClass:<br />
    /// ______________________________________________________<br />
    /// Gets order data for the specified order number(s).<br />
    /// <br />
    /// INPUT XML ELETEMENTS:<br />
    /// ______________________________________________________<br />
    /// <br />
    /// Element(Msg/REQUEST):<br />
    /// Name: TYPE<br />
    /// Name: NUMBER (Optional)<br />
    /// Desc: No. of the order to relate the dataview to.<br />
    /// <br />
    /// Name: NUMBER0 (Optional)<br />
    /// Desc: First order number to relate the dataview to.<br />
    /// <br />
    /// Name: NUMBER1 (Optional)<br />
    /// Desc: Second order number to relate the dataview to.<br />
    /// <br />
    /// Name: CUSTOMERNO<br />
    /// Desc: Customer number.<br />
    /// <br />
    /// Name: FIELD (Optional)<br />
    /// Desc: Field numbers for fields requested in response.<br />
    /// <br />
    /// OUTPUT XML ELETEMENTS:<br />
    /// ______________________________________________________<br />
    /// <br />
    /// Element(Msg/RESPONSE):<br />
    /// Name: ORDERNO<br />
    /// Name: LINENO<br />
    /// Desc: No. of the orderline (always(?) 0).<br />
    /// <br />
    /// Name: ORDERVALUE<br />
    /// Desc: Value of the order (in the orders currency.)<br />
    /// <br />
    /// Name: CURRENCYISO<br />
    /// Desc: ISO code of the currency that ORDERVALUE is denoted in.<br />
    /// <br />
    /// Name: ORDERDATE<br />
    /// Desc: The date when the order was placed.<br />
    /// <br />
    /// Name: REQUIREDDELDATE<br />
    /// Desc: The date when the customer wishes to have the order delivered. <br />
    /// <br />
    /// Name: SENDOFFDATE<br />
    /// Desc: The date when the order is to be sendt off.<br />
    /// <br />
    /// Name: NAME<br />
    /// Desc: Name of the customer.<br />
    /// <br />
    /// Name: CUSTOMERNO<br />
    /// Desc: Numero of the customer.<br />
    /// <br />
    /// Name: ADDRESS1<br />
    /// Desc: Address (customer) - line 1.<br />
    /// <br />
    /// Name: ADDRESS2<br />
    /// Desc: Address (customer) - line 2.<br />
    /// <br />
    /// Name: ADDRESS3<br />
    /// Desc: Address (customer) - line 3.<br />
    /// <br />
    /// Name: ADDRESS4<br />
    /// Desc: Address (customer) - line 4.<br />
    /// <br />
    /// Name: ZIPCODE<br />
    /// Desc: Address (customer) - The zip code.<br />
    /// <br />
    /// Name: CITY<br />
    /// Desc: Address (customer) - The city.<br />
    /// <br />
    /// Name: COUNTRYISO<br />
    /// Desc: Country ISO code.<br />
    /// <br />
    /// Name: PHONE<br />
    /// Desc: Customer phone number.<br />
    /// <br />
    /// Name: FAX<br />
    /// Desc: Customer fax number.<br />
    /// <br />
    /// Name: PAYMENTNO<br />
    /// Desc: No. of the customers payment method.<br />
    /// <br />
    /// Name: DELIVERYTERMNO<br />
    /// Desc: No. of the customers delivery term.<br />
    /// <br />
    /// Name: DELIVERYMETHODNO<br />
    /// Desc: No. of the customers delivery method.<br />
    /// <br />
    /// Name: DELNAME<br />
    /// Desc: Delivery address - name.<br />
    /// <br />
    /// Name: DELADDRESS1<br />
    /// Desc: Delivery address - address (line 1).<br />
    /// <br />
    /// Name: DELADDRESS2<br />
    /// Desc: Delivery address - address (line 2).<br />
    /// <br />
    /// Name: DELADDRESS3<br />
    /// Desc: Delivery address - address (line 3).<br />
    /// <br />
    /// Name: DELADDRESS4<br />
    /// Desc: Delivery address - address (line 4).<br />
    /// <br />
    /// Name: DELZIPCODE<br />
    /// Desc: Delivery address - zip code.<br />
    /// <br />
    /// Name: DELCITY<br />
    /// Desc: Delivery address - city.<br />
    /// <br />
    /// Name: DELCOUNTRYISO<br />
    /// Desc: ISO code of the country the delivery address belongs to.<br />
    /// <br />
    /// Name: DELPHONE<br />
    /// Desc: Delivery address recipients phone number.<br />
    /// <br />
    /// Name: DELFAX<br />
    /// Desc: Delivery address recipients fax number.<br />
    /// <br />
    /// Name: CUSTOMERCONTACTNO<br />
    /// Desc: No. of the customer contact person.<br />
    /// <br />
    /// Name: EMPLOYEENO<br />
    /// Desc: No. of the employee who acts as the customers salesperson.<br />
    /// <br />
    /// Name: YOURREF<br />
    /// Desc: Customers reference number to the order.<br />
    /// <br />
    /// Name: OURREF<br />
    /// Desc: Components reference number to the order.<br />
    /// <br />
    /// Name: INFOFIELD<br />
    /// Desc: Marked field, which is defined on a per company basis.<br />
    /// <br />
    /// Name: DELIVERYDATE<br />
    /// Desc: Order delivery date.<br />
    /// <br />
    /// Name: REQUIREDDELDATE<br />
    /// Desc: The date when the customer requires this order to be delivered.<br />
    /// <br />
    /// Name: SENDOFFDATE<br />
    /// Desc: The date when this order is to be sent out to the customer.<br />
    /// <br />
    /// Name: CONFIRMED<br />
    /// Desc: True/False - has the order been confirmed?<br />
    /// <br />
    /// Name: STATUS<br />
    /// Desc: Order status. Possible values are: ORD_NEW, ORD_IN, ORD_SEND, ORD_PACKAGE, ORD_INVOICE, ORD_DELETE.<br />
    /// <br />
    /// Name: STOCKLOCATION<br />
    /// Desc: Stock location.<br />
    /// <br />
    /// Name: SALESPOINT<br />
    /// Desc: Sales point number of the sales point the order is denoted in.<br />
    /// <br />
    /// Name: TOTALPRICE<br />
    /// Desc: Total price excluding VAT and DUTIES.<br />
    /// <br />
    /// Name: TOTALGROSSPRICE<br />
    /// Desc: Total gross price, including VAT excluding DUTIES.<br />
    /// <br />
    /// Name: TOTALWEIGHT<br />
    /// Desc: Total weight, measured in.<br />
    /// <br />
    /// Name: TOTALDELIVERED<br />
    /// Desc: Total value delivered so far.<br />
    /// <br />
    /// Name: TOTALTAXFREE<br />
    /// Desc: Total VAT free amount (transactions that VAT does not apply to).<br />
    /// <br />
    /// Name: TOTALVATAMOUNT<br />
    /// Desc: Total VAT amount.<br />
    /// <br />
    /// Name: TOTALDUTY<br />
    /// Desc: Total DUTY amount.<br />
    /// <br />
    /// Name: TOTALWEIGHT<br />
    /// Desc: Total weight of the order lines measured in kgs.<br />
    /// <br />
    /// Name: TOTALNOOFPACKAGES<br />
    /// Desc: Total number of packages.<br />
    /// <br />
    /// Name: SHIPMENTREF<br />
    /// Desc: Reference number to the customers order shipment.<br />
    /// <br />
    /// Name: MEANSOFTRANSPORTNO<br />
    /// Desc: No, of the means of transport.<br />
    /// <br />
    /// Name: ADDATTEMPTDATE<br />
    /// Desc: Date when client attempted to add.<br />
    /// <br />
    /// <br />
    /// </summary>
    public class ErpOrderDataClass : ErpBaseDataClass
    {
        /// <summary>
        /// Constructor: sets baseserver property.
        /// </summary>
        /// <param name="baseserver">Base server.</param>
        /// <param name="compId">Component id.</param>
        public ErpOrderDataClass( BaseServer baseserver, ComponentID compId )
            : base( baseserver, compId )
        {
        }



        /// <summary>
        /// Indicates the enumerator type used for keywords.
        /// </summary>
        public override Type KeywordEnum { get { return typeof( OrderFields ); } }



        /// <summary>
        /// Gets field id corresponding to the specified keyword.
        /// </summary>
        /// <param name="keyword">A keyword.</param>
        /// <returns>The keyword's corresponding id; or zero if no id is found.</returns>
        public override int GetObjectIdFromKeyword( string keyword )
        {
            OrderFields field;
            if( Enum.TryParse( keyword, true, out field ) )
                return (int)field;
            else
                return 0;
        }



        /// <summary>
        /// Re-executes the filter condition for the query.
        /// </summary>
        /// <returns> ErrorCodes.None  Success<br />
        /// ErrorCodes.SqlError    Otherwise.</returns>
        public override ErrorCodes bdRequeryFilterCondition()
        {
            if( base.bdRequeryFilterCondition() == ErrorCodes.None )
            {
                FilterElements filterElements = new FilterElements();
                IMessageBody requestValues = new Sys.Lib.Messaging.MessageBody();
                requestValues["Conditions"] = filterElements;

                foreach( KeyValuePair<string, object> kvp in FilterTable )
                {
                    string filter = kvp.Key;
                    switch( filter )
                    {
                        case "orderno":
                        case "ordernumber":
                            filterElements.Add( new FilterCondition( "OrderNo", kvp.Value ) );
                            break;

                        case "number":
                        case "customernumber":
                            filterElements.Add( new FilterCondition( "CustomerNo", kvp.Value ) );
                            break;

                        case "filter":
                            filterElements.Add( new FilterExpression( (string)kvp.Value ) );
                            break;

                        default:
                            filterElements.Add( new FilterCondition( kvp.Key, kvp.Value ) );
                            break;
                    }
                }

                if( filterElements.Count == 0 )
                {
                    Logging.Log( LogContent.Warning, "ErpOrder: No filter condition defined; Execution aborted!" );
                    ErrorValue = (int)ErrorCodes.MissingFilterCondition;
                    return ErrorCodes.General;
                }

                string cmdName = GetProperty( "TYPE" );
                if( string.Equals( cmdName, "GetOrderCopy", StringComparison.OrdinalIgnoreCase ) || string.Equals( cmdName, "OrderHistory", StringComparison.OrdinalIgnoreCase ) ) //The sp needs to know if it is a copy or not.
                {
                    requestValues["OrderCopy"] = true;
                }
                else
                {
                    requestValues["OrderCopy"] = false;
                }

                if( ExecuteRequest( requestValues, "Global.Order", "GetOrder", 15000 ) == ErrorCodes.None )
                {
                    _FillOrderStatusNameDataTable();
                    return ErrorCodes.None;
                }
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
                case 6011: return /*"CUSTOMERADDRESS1"*/ "CustomerAddress1";
                case 6012: return /*"CUSTOMERADDRESS2"*/ "CustomerAddress2";
                case 6013: return /*"CUSTOMERADDRESS3"*/ "CustomerAddress3";
                case 6014: return /*"CUSTOMERADDRESS4"*/ "";  //"Field not currently used"
                case 6005: return /*"CURRENCYISO"*/ "CurrencyISO";
                case 6016: return /*"CUSTOMERCITY"*/ "CustomerCity";
                case 6050: return /*"DELIVERYDATE"*/ "DeliveryDate";
                case 6043: return /*"YOURREF"*/ "YourRef";
                case 6068: return /*"DUEDATE"*/ "DueDate";
                case 6078: return /*"SHIPMENTREF"*/ "ShipmentRef";
                case 6073: return /*"TOTALNOOFPACKAGES"*/ "TotalNumberOfPackages";
                case 6002: return /*"TOTALPRICE"*/ "TotalPrice";
                case 6003: return /*"TOTALGROSSPRICE"*/ "TotalGrossPrice";
                case 6004: return /*"TOTALVATAMOUNT"*/ "TotalVatAmount";
                case 6065: return /*"TOTALWEIGHT"*/ "TotalWeight";
                case 6072: return /*"TOTALTAXFREE"*/ "TotalTaxFree";
                case 6064: return /*"TOTALWEIGHT"*/ "TotalWeight";
                case 6009: return /*"CUSTOMERNO"*/ "CustomerNo";
                case 6017: return /*"CUSTOMERCOUNTRY"*/ "CustomerCountry";
                case 6022: return /*"DELIVERYADDRESS1"*/ "DeliveryAddress1";
                case 6023: return /*"DELIVERYADDRESS2"*/ "DeliveryAddress2";
                case 6024: return /*"DELIVERYADDRESS3"*/ "DeliveryAddress3";
                case 6025: return /*"DELIVERYADDRESS4"*/ "";  //"Field not currently used"
                case 6028: return /*"DELIVERYCOUNTRY"*/ "DeliveryCountry";
                case 6021: return /*"DELIVERYNAME"*/ "DeliveryName";
                case 6027: return /*"DELIVERYCITY"*/ "DeliveryCity";
                case 6026: return /*"DELIVERYZIPCODE"*/ "DeliveryZipCode";
                case 6010: return /*"CUSTOMERNAME"*/ "CustomerName";
                case 6001: return /*"ORDERDATE"*/ "OrderDate";
                case 6000: return /*"ORDERNO"*/ "OrderNo";
                case 6007: return /*"ORDERTYPE"*/ "OrderType";
                case 6015: return /*"CUSTOMERZIPCODE"*/ "CustomerZipCode";
                case 6052: return /*"DELIVERYDATE"*/ "DeliveryDate";
                case 6067: return /*"REOURDELDATE"*/ ""; //"Field not currently used"
                case 6008: return /*"STATUS"*/ "";
                case 6071: return /*"TOTALDUTY"*/ "TotalDuty";
                case 6044: return /*"OURREF"*/ "OurRef";
                case 6049: return /*"CLOSEDDATE"*/ "DeliveryDate";
                case 6019: return /*"CUSTOMERADDRESSINVOICEFOOTER"*/ "CustomerEmailAddress";
                case 6058: return /*"INVOICEDATE"*/ "InvoiceDate";
                case 6057: return /*"INVOICENO"*/ "InvoiceNo";
                case 6075: return /*"INVOICEAMOUNT"*/ "InvoiceAmount";
                case 6076: return /*"INVOAMOUNTREMAIN"*/ "InvoAmountRemain";
                case 6032: return /*"INVOICENAME"*/ "InvoiceName";
                case 6033: return /*"INVOICEADDRESS1"*/ "InvoiceAddress1";
                case 6034: return /*"INVOICEADDRESS2"*/ "InvoiceAddress2";
                case 6035: return /*"INVOICEADDRESS3"*/ "InvoiceAddress3";
                case 6036: return /*"INVOICEADDRESS4"*/ "";  //"Field not currently used"
                case 6037: return /*"INVOICEZIPCODE"*/ "InvoiceZipCode";
                case 6038: return /*"INVOICECITY"*/ "InvoiceCity";
                case 6039: return /*"INVOICECOUNTRY"*/ "InvoiceCountry";
                case 6040: return /*"INVOICEPHONE"*/ "InvoicePhone";
                case 6041: return /*"INVOICEEMAIL"*/ "";  //"Field not currently used"
                case 6042: return /*"INVOICEFAX"*/ "InvoiceFax";
                case 6029: return /*"NONRIGHTS"*/ "";  //"Field not currently used"
                case 6030: return /*"ESTIMATEDOELIVERYDATE"*/ "";  //"Field not currently used"
                case 6031: return /*"DELIVERINSTRUCTION"*/ "";  //"Field not currently used"
                case 6085: return /*"DELIVERYTERMTEXT"*/ "DeliveryTermText";
                case 6086: return /*"DELIVERYMETHODTEXT"*/ "DeliveryMethodText";
                case 6088: return /*"PAYMENTMETHODTEXT"*/ "PaymentMethodText";
                case 6087: return /*"PAYMENTTERMTEXT"*/ "PaymentTermText";
                case 6063: return /*"STATUSNAME"*/ "StatusName";
                case 6089: return /*"CONTACTNO"*/ "ContactNo";
            }
            return base.GetFieldObjectName( objectId );
        }



        /// <summary>
        /// Getsthe translated OrderStatusName for the fetched order data ("OrderStatus" field).
        /// </summary>
        void _FillOrderStatusNameDataTable()
        {
            if( BrowseTable == null )
                return;

            try
            {
                if( !BrowseTable.Columns.Contains( "StatusName" ) )
                    BrowseTable.Columns.Add( "StatusName", typeof( string ) );
            }
            catch { }
            for( int i = 0; i < BrowseTable.Rows.Count; i++ )
            {
                string orderStatusName = null;
                int orderStatus = BrowseTable.Rows[i]["OrderStatus"].Convert( 0 );
                OrderStatus oStatus = Base.Domain.Configuration.OrderStatuses.GetOrderStatus( Base.Domain.Configuration.GeneralConfiguration.ClientType, orderStatus );
                if( oStatus != null )
                {
                    orderStatusName = oStatus.Title.TextValues.GetText( MainClass.Library.CurrentCulture, MainClass.Library.eShopSession.User.UserGroups ) ?? oStatus.Name;
                }
                try
                {
                    BrowseTable.Rows[i]["StatusName"] = orderStatusName;
                }
                catch { }
            }
            BrowseTable.AcceptChanges();
        }
    }
}
