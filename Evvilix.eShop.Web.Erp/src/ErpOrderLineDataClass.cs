using System;
using Evvilix.eShop.Web.Base;
using static Evvilix.eShop.Web.Base.Domain;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;

namespace Evvilix.eShop.Web.Erp
{

    /// <summary>
    /// ErpOrderLineDataClass: <br />
    /// ______________________________________________________ <br />
    /// Get order line data for specified order number for the specified order number(s). <br />
    /// <br />
    /// INPUT XML ELETEMENTS: <br />
    /// ______________________________________________________ <br />
    /// <br />
    /// Element(Msg/REQUEST): <br />
    /// Name: TYPE <br />
    /// Name: NUMBER (optional) <br />
    /// Desc: Order number to relate the dataview to. <br />
    /// <br />
    /// Name: NUMBER0 (Optional) <br />
    /// Desc: First order number to relate the dataview to. <br />
    /// <br />
    /// Name: NUMBER1 (Optional)<br />
    /// Desc: Second order number the dataview related to <br />
    /// <br />
    /// Name: FIELD (Optional)<br />
    /// Desc: Field numbers for fields requested in response. <br />
    /// <br />
    /// OUTPUT XML ELETEMENTS: <br />
    /// ______________________________________________________ <br />
    /// <br />
    /// Element(Msg/RESPONSE): <br />
    /// Name: ORDERNO<br />
    /// Name: LINENO<br />
    /// Name: ARTICLENO<br />
    /// Name: ARTICLENAME<br />
    /// Name: QNTY<br />
    /// Name: GROSSPRICE<br />
    /// Name: NETPRICE<br />
    /// Name: VATPERCENT<br />
    /// Name: VATAMOUNT<br />
    /// Name: CURRENCYISO<br />
    /// Name: TOTALLINEPRICE<br />
    /// Name: TOTALLINEGROSSPRICE<br />
    /// Name: TOTALLINEVATAMOUNT<br />
    /// Name: LSTCONFIRMDATE<br />
    /// Name: DELIVERYDATE<br />
    /// Name: REMAINDER<br />
    /// Name: TOTALDELIVERED<br />
    /// Name: STATUS<br />
    /// Name: INVOICENO<br />
    /// Name: DISCOUNTI<br />
    /// Name: DISCOUNTII<br />
    /// Name: DISCOUNTIII<br />
    /// Name: TOTALDISCOUNTI<br />
    /// Name: TOTALDISCOUNTII<br />
    /// Name: TOTALDISCOUNTIII<br />
    /// Name: ORDERDATE<br />
    /// Name: QNTYPERUNIT<br />
    /// Name: QNTYPERUNITTEXT<br />
    /// Name: ARTICLEPROPERTYTEXT<br />
    /// Name: NOOFPACKAGES<br />
    /// Name: VOLUME<br />
    /// Name: TOTALVOLUME<br />
    /// Name: WEIGHT<br />
    /// Name: TOTALWEIGHT<br />
    /// Name: DELTERMTEXT<br />
    /// Name: DELMETHODTEXT<br />
    /// Name: LINENOCROSSREFERENCEIN<br />
    /// Name: LINENOCROSSREFERENCEEX<br />
    /// Name: LOTNOREQUIRED<br />
    /// Name: STOCKLOCATION<br />
    /// Name: DELIVERYDATE<br />
    /// <br />
    /// <br />
    /// </summary>
    public class ErpOrderLineDataClass : ErpBaseDataClass
    {
        /// <summary>
        /// Constructor: sets baseserver property.
        /// </summary>
        /// <param name="baseserver">Assigned to protected property.</param>
        /// <param name="compId">Component id.</param>
        public ErpOrderLineDataClass( BaseServer baseserver, ComponentID compId )
            : base( baseserver, compId )
        {
        }



        /// <summary>
        /// Indicates the enumerator type used for keywords.
        /// </summary>
        public override Type KeywordEnum { get { return typeof( OrderLineFields ); } }



        /// <summary>
        /// Gets field id corresponding to the specified keyword.
        /// </summary>
        /// <param name="keyword">A keyword.</param>
        /// <returns>The keyword's corresponding id; or zero if no id is found.</returns>
        public override int GetObjectIdFromKeyword( string keyword )
        {
            OrderLineFields field;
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

                foreach( System.Collections.Generic.KeyValuePair<string,object> kvp in FilterTable )
                {
                    var filter = kvp.Key;
                    switch( filter )
                    {
                        case "ordernumber":
                            filterElements.Add( new FilterCondition( "OrderNo", kvp.Value ) );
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
                    Logging.Log( LogContent.Warning, "ErpOrderLine: No filter condition defined; Execution aborted!" );
                    ErrorValue = (int)ErrorCodes.MissingFilterCondition;
                    return ErrorCodes.General;
                }

                string cmdName = GetProperty( "TYPE" );
                if( string.Equals( cmdName, "GetOrderLineCopy", StringComparison.OrdinalIgnoreCase ) || string.Equals( cmdName, "OrderHistory", StringComparison.OrdinalIgnoreCase ) ) //The sp needs to know if it is a copy or not.
                {
                    requestValues["OrderLineCopy"] = true;
                }
                else
                {
                    requestValues["OrderLineCopy"] = false;
                }

                if( ExecuteRequest( requestValues, "Global.Order", "GetOrderLine", 10000 ) == ErrorCodes.None )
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
                case 7000: return /*"QNTY"*/ "Qnty";
                case 7002: return /*"GROSSPRICE"*/ "GrossPrice";
                case 7001: return /*"NETPRICE"*/ "NetPrice";
                case 7003: return /*"ARTICLENAME"*/ "ArticleName";
                case 7004: return /*"ARTICLENO"*/ "ArticleNo";
                case 7005: return /*"NOONINVOICE"*/ "";
                case 7006: return /*"LSTCONFIRMDATE"*/ "LstConfirmDate";
                case 7007: return /*"CURRENCYISO"*/ "CurrencyISO";
                case 7008: return /*"TOTALDELIVERED"*/ "TotalDelivered";
                case 7009: return /*"DELIVERYDATE"*/ "DeliveryDate";
                case 7010: return /*"DELMETHODTEXT"*/ "DelMethodText";
                case 7011: return /*"DELTERMTEXT"*/ "DelTermText";
                case 7012: return /*"DISCOUNTI"*/ "DiscountI";
                case 7013: return /*"DISCOUNTII"*/ "DiscountII";
                case 7014: return /*"DISCOUNTIII"*/ "DiscountIII";
                case 7015: return /*"TOTALLINEPRICE"*/ "TotalLinePrice";
                case 7016: return /*"INVOICENO"*/ "InvoiceNo";
                case 7017: return /*"LINENO"*/ "LineNo";
                case 7018: return /*"NOOFPACKAGES"*/ "NoOfPackages";
                case 7019: return /*"ORDERDATE"*/ "OrderDate";
                case 7020: return /*"ORDERNO"*/ "OrderNo";
                case 7021: return /*"REMAINDER"*/ "Remainder";
                case 7022: return /*"REQUIREDDELDAY"*/ "";
                case 7023: return /*"WANTEDDELDATE"*/ "DeliveryDate";
                case 7024: return /*"STATUS"*/ "Status";
                case 7025: return /*"STOCKLOCATION"*/ "StockLocation";
                case 7026: return /*"TOTALDISCOUNTI"*/ "TotalDiscountI";
                case 7027: return /*"TOTALDISCOUNTII"*/ "TotalDiscountII";
                case 7028: return /*"TOTALDISCOUNTIII"*/ "TotalDiscountIII";
                case 7032: return /*"TOTALLINEGROSSPRICE"*/ "TotalWeight";
                case 7030: return /*"TOTALLINENETPRICE"*/ "TotalLineGrossPrice";
                case 7029: return /*"TOTALLINEPRICE"*/ "TotalLinePrice";
                case 7031: return /*"TOTALLINEVATAMOUNT"*/ "TotalLineVatAmount";
                case 7033: return /*"TOTALWEIGHT"*/ "TotalWeight";
                case 7034: return /*"TOTALVOLUME"*/ "";
                case 7035: return /*"TOTALVOLUME"*/ "TotalVolume";
                case 7036: return /*"QNTYPERUNIT"*/ "QntyPerUnit";
                case 7037: return /*"QNTYPERUNIT"*/ "QntyPerUnitText";
                case 7039: return /*"VATAMOUNT"*/ "VatAmount";
                case 7038: return /*"VATPERCENT"*/ "VatPercent";
                case 7040: return /*"VOLUME"*/ "Volume";
                case 7041: return /*"WEIGHT"*/ "";
            }
            return base.GetFieldObjectName( objectId );
        }
    }
}
