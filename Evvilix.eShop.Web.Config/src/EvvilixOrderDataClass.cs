/*
 * Represents web shop orders held in the base class's browse table and exchanges them with the
 * "eShop.Order" service through request messages. A filtered query fills the table, and save,
 * delete and credit control calls send the table or order figures back to the service. The first
 * field read through bdGetValue for a record fills in derived data once: a requested delivery date
 * no earlier than the first available one, a default reference, and buyer, delivery and invoice
 * addresses taken from the session's contact, customer or web user. Order totals are summed lazily
 * from a cached order line data class, which the freight helpers also use to add and remove
 * freight lines. Fetching another record or starting a new one clears these caches through
 * _Invalidate, so the next read rebuilds them for the row that is then current.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Galbemex.Payment.Terminal;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Data;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Sys.Lib.Utils;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;

namespace Evvilix.eShop.Web.Config
{
    /// <summary>
    /// Order data class whose field keywords are the names of EvvilixOrderFields. Posted values,
    /// computed totals and address defaults all end up as columns of the current browse table row,
    /// so anything written there is visible to every later read and to the next save.
    /// </summary>
    public class EvvilixOrderDataClass : BaseTableDataClass
    {
        #region private members
        /// <summary>
        /// Guards Dispose so the order line class and the base are released only once, however
        /// often Dispose is called.
        /// </summary>
        private bool                     _disposed = false;
        /// <summary>
        /// True once the totals of the current record have been written into the row. It is cleared
        /// by _Invalidate and by every change to freight lines, so the next read of a total sums
        /// the lines again.
        /// </summary>
        private bool                     _totalPricesCalculated = false;
        /// <summary>
        /// Cached credit control verdict. None means no usable verdict is held, and the next
        /// _GetCreditControl call asks the service.
        /// </summary>
        private CreditControlCodes       _creditControlCode = CreditControlCodes.None;
        /// <summary>
        /// Order lines of the current order. They are created on first use of EvvilixOrderLine and
        /// dropped by _Invalidate or Dispose.
        /// </summary>
        private EvvilixOrderLineDataClass _evvilixOrderLine = null;
        /// <summary>
        /// Set once _LoadAdditionalData has filled defaults for the current record, so later field
        /// reads don't overwrite values the user has posted since.
        /// </summary>
        private bool                     _additionalDataLoaded = false;
        /// <summary>
        /// Rounded customer VAT from the last totals calculation. It is kept here rather than in
        /// the row and is what bdGetValue returns for TotalVatAmount.
        /// </summary>
        private decimal m_totalVatAmount = 0;
        #endregion

        #region public properties
        /// <summary>
        /// Names the enum whose members serve as this class's field keywords.
        /// </summary>
        public override Type KeywordEnum
        {
            get { return typeof(EvvilixOrderFields); }
        }


        /// <summary>
        /// Parses the keyword case-insensitively against EvvilixOrderFields and returns its numeric
        /// value, or 0 when it doesn't parse. Enum.TryParse also accepts a numeric string, so "7"
        /// yields 7 even if no member has that value.
        /// </summary>
        public override int GetObjectIdFromKeyword(string keyword)
        {
            EvvilixOrderFields fid;
            if (Enum.TryParse<EvvilixOrderFields>(keyword, true, out fid)) return (int)fid;
            return 0;
        }

        /// <summary>
        /// Web user number of the guest account. The address loaders compare a parent user's number
        /// with it so that a guest parent is never used as an address source.
        /// </summary>
        private static string GuestWebUser
        {
            get { return Domain.eShopClient.GuestWebUser; }
        }

        /// <summary>
        /// Order lines of the current record, loaded lazily. On first access the line class is
        /// created by name, filtered on this order's EvvilixOrderNo and queried. The same instance
        /// is reused until _Invalidate clears it, so after a fetch to another order the next access
        /// queries the lines of that order instead.
        /// </summary>
        public EvvilixOrderLineDataClass EvvilixOrderLine
        {
            get
            {
                if (_evvilixOrderLine == null)
                {
                    // The filter value is taken from the current row, so the lines belong to
                    // whichever record is current at the moment of first access.
                    int evvilixOrderNo = bdGetInt((int)EvvilixOrderFields.EvvilixOrderNo);
                    // Created by the data class name as it stands; the cast requires that name to
                    // yield an EvvilixOrderLineDataClass.
                    _evvilixOrderLine = (EvvilixOrderLineDataClass)MainClass.CreateDataClass("zpiderorderline");
                    _evvilixOrderLine.bdSetFilterCondition(EvvilixOrderLineFields.EvvilixOrderNo, evvilixOrderNo);
                    _evvilixOrderLine.bdRequeryFilterCondition();
                }
                return _evvilixOrderLine;
            }
        }
        #endregion

        #region constructor/destructor
        /// <summary>
        /// The credit control cache starts empty, so the first read of CreditControl or of the
        /// payment method list asks the service.
        /// </summary>
        public EvvilixOrderDataClass(BaseServer baseserver, ComponentID compId)
            : base (baseserver, compId)
        {
            _creditControlCode = CreditControlCodes.None;
        }


        /// <summary>
        /// Disposes the cached order line class only on an explicit dispose, then lets the base
        /// release its own resources. The flag makes repeated calls do nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(!_disposed)
            {
                if(disposing)
                {
                    if(_evvilixOrderLine != null)
                    {
                        _evvilixOrderLine.Dispose();
                        _evvilixOrderLine = null;
                    }
                }
                base.Dispose(disposing);
                _disposed = true;
            }
        }
        #endregion

        #region indexers
        /// <summary>
        /// Reads a field by keyword. Known keywords go through bdGetValue, so defaults and totals
        /// are filled first. Unknown keywords, and members whose value is 0 or below, read the
        /// browse table column of that name directly and skip those steps.
        /// </summary>
        public override object this[string keyword]
        {
            get
            {
                int fieldId = 0;
                EvvilixOrderFields fid;
                if (Enum.TryParse<EvvilixOrderFields>(keyword, true, out fid)) fieldId = (int)fid;
                // The Label keyword is computed. In LASTORDER mode it is a fixed language text;
                // otherwise it is the stored label, with a language text used when that label is
                // empty.
                if( fieldId == (int) EvvilixOrderFields.Label )
                {
                    if(GetProperty("LASTORDER") != null)
                    {
                        string lastOrder = MainClass.GetLanguageText("TXT_PURCHASE_LAST_ORDER_LABEL");
                        // When no translation exists the text key itself is shown, so the label is
                        // never empty in this mode.
                        if(string.IsNullOrEmpty(lastOrder))
                            lastOrder = "TXT_PURCHASE_LAST_ORDER_LABEL";
                        return lastOrder;
                    }
                    else
                    {
                        // Read through bdGetString with the Label id, so defaults for the record
                        // are loaded along the way.
                        string ret = bdGetString(fieldId);
                        if(string.IsNullOrEmpty(ret))
                            ret = MainClass.GetLanguageText("TXT_PURCHASE_NO_ORDER_LABEL");
                        return ret;
                    }
                }
                
                if(fieldId <= 0)
                    return base.BrowseTable.GetValue(keyword);
                else
                    return bdGetValue(fieldId);
            }
            // Writes go to the base indexer unchanged; only reads are special-cased here.
            set
            {
                base[keyword] = value;
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Rebuilds the order query from FilterTable and the list-mode properties, asks the service
        /// for matching orders, then moves to the first one. The base requery runs first, and its
        /// error is returned unchanged, so no request is sent when it fails.
        /// </summary>
        public override ErrorCodes bdRequeryFilterCondition()
        {
            ErrorCodes result = base.bdRequeryFilterCondition();
            if(result!=ErrorCodes.NoError)
                return result;

            FilterElements filter = new FilterElements();

            // Each filter key becomes one condition: "label" a substring match, "filter" a raw
            // expression string, and any other key an equality test on the column of that name.
            // For example, the label "spring" becomes Label LIKE "%spring%".
            foreach(KeyValuePair<string, object> item in FilterTable)
            {
                switch(item.Key)
                {
                    case "label":
                        filter.Add(new FilterCondition("Label", "LIKE", "%" + item.Value + "%"));
                        break;
                    case "filter":
                        filter.Add(new FilterExpression((string)item.Value));
                        break;
                    default:
                        filter.Add(new FilterCondition(item.Key, item.Value));
                        break;
                }

            }

            // The conditions added below go into the same filter object that is placed in the body
            // here.
            IMessageBody msgBody = new MessageBody();
            msgBody["Conditions"] = filter;
            // LASTORDER asks the service for the web user's last order instead. In that mode
            // neither the list filters nor the sort order are added.
            if(GetProperty("LASTORDER") != null)
            {
                msgBody["FetchLastOrder"] = true;
                msgBody["WebUserNo"] = MainClass.Library.WebUser.bdGetInt((int)WebUserFields.WebuserNo);
            }
            else
            {
                // These four list modes exclude one another in this order, so if several
                // properties are set only the first one found applies. The first two restrict the
                // query to the current web user's own orders; the last two restrict it to the web
                // user's customer number.
                if(GetProperty("PURCHASELIST") != null)
                {
                    filter.Add(new FilterCondition("WebUserNo", MainClass.Library.WebUser.bdGetInt((int)WebUserFields.WebuserNo)));
                    filter.Add(new FilterCondition("OrderState", (int)EvvilixOrderState.PurchaseList));
                }
                else if(GetProperty("REJECTEDLIST") != null)
                {
                    filter.Add(new FilterCondition("WebUserNo", MainClass.Library.WebUser.bdGetInt((int)WebUserFields.WebuserNo)));
                    filter.Add(new FilterCondition("OrderState", (int)EvvilixOrderState.AttestRejected));
                }
                else if(GetProperty("ATTESTLIST") != null)
                {
                    filter.Add(new FilterCondition("OrderState", (int)EvvilixOrderState.AttestPending));
                    filter.Add(new FilterCondition("ErpCustomerNo", MainClass.Library.WebUser.bdGetInt((int)WebUserFields.CustomerNo)));
                }
                else if(GetProperty("SHAREDPURCHASELIST") != null)
                {
                    filter.Add(new FilterCondition("OrderState", (int)EvvilixOrderState.SharedForContacts));
                    filter.Add(new FilterCondition("ErpCustomerNo", MainClass.Library.WebUser.bdGetInt((int)WebUserFields.CustomerNo)));
                }

                // PURCHASELISTS is checked on its own and adds to whatever a list mode above
                // already added. It builds two groups: the web user's own orders in any of the
                // three list states, and orders that are shared for contacts or belong to the web
                // user's customer number.
                if(GetProperty("PURCHASELISTS") != null)
                {
                    // The states are written into the raw expression as their integer values.
                    string sqlExp = string.Format("OrderState = {0} OR OrderState = {1} OR OrderState = {2}", (int)EvvilixOrderState.PurchaseList, (int)EvvilixOrderState.AttestRejected, (int)EvvilixOrderState.SharedForContacts);
                    FilterElements purchaselists = new FilterElements(
                        new FilterElements(
                            FilterPredicates.And,
                            new FilterCondition("WebUserNo", MainClass.Library.WebUser.bdGetInt((int)WebUserFields.WebuserNo)),
                            new FilterExpression(sqlExp)),
                        new FilterElements(
                            FilterPredicates.Or,
                            new FilterCondition("OrderState", (int)EvvilixOrderState.SharedForContacts),
                            new FilterCondition("ErpCustomerNo", MainClass.Library.WebUser.bdGetInt((int)WebUserFields.CustomerNo)))
                            );
                    filter.Add(purchaselists);
                }

                // Sorting is added as one more element of the same filter list, after all
                // conditions.
                if (HasSortOrder())
                {
                    filter.Add(new SortCondition(SortOrder));
                }
            }

            // On success the cursor moves to the first order, which also clears the caches left
            // from the previous record.
            result = ExecuteDataRequest(msgBody, "eShop.Order", "GetOrder", 5000);
            if(result==ErrorCodes.NoError)
                bdFetchFirst();
            return result;
        }


        /// <summary>
        /// Clears caches before moving so that order lines, totals and address defaults are rebuilt
        /// for the record that becomes current.
        /// </summary>
        public override ErrorCodes bdFetchFirst()
        {
            _Invalidate();
            return base.bdFetchFirst();
        }

        /// <summary>
        /// Same as bdFetchFirst: the caches belong to one record, so they are cleared before each
        /// move.
        /// </summary>
        public override ErrorCodes bdFetchNext()
        {
            _Invalidate();
            return base.bdFetchNext();
        }

        /// <summary>
        /// Starts a new order. The base initializes and the caches are cleared. If no browse table
        /// exists yet, the empty order table is fetched from the service to get the column layout.
        /// A row is then added and defaults are loaded with orderStep2 false. Returns
        /// TransactionError when no table could be obtained.
        /// </summary>
        public override ErrorCodes bdInitNewRecord()
        {
            base.bdInitNewRecord();
            _Invalidate();
            if(base.BrowseTable == null)
                ExecuteDataRequest(null, "eShop.Order", "GetOrderTable", 1000);

            if(base.BrowseTable != null)
            {
                base.BrowseTable.AddNewRow();
                // Runs right after the row is added, so a new order starts with a delivery date, a
                // reference and addresses before the first field is read.
                _LoadAdditionalData(false);
                return ErrorCodes.NoError;
            }
            else
                return ErrorCodes.TransactionError;
        }
        
        /// <summary>
        /// Saves only when the table reports changed columns; otherwise it returns NoError without
        /// a request. The whole table, including its relations, is sent to SaveOrder. A missing
        /// response gives TransactionFailed and an error code in the response gives
        /// TransactionError, both with ErrorValue 3.
        /// </summary>
        public override ErrorCodes bdSaveRecord()
        {
            if(base.BrowseTable != null && base.BrowseTable.GetChangedColumns() != null)
            {
                base.BrowseTable.SerializationMode = DataSerializationMode.CompleteWithRelations;
                MessageBody msgBody = new MessageBody();
                msgBody["Data"] = base.BrowseTable;
                IMessage result = Domain.eShopClient.SendRequestMessage(msgBody, "eShop.Order", "SaveOrder", 10000);
                if(result == null)
                {
                    this.ErrorValue = 3;
                    return ErrorCodes.TransactionFailed;
                }
                else if(result.Head.ErrorCode != 0)
                {
                    Logging.Log(LogContent.Error, "Error in response. ErrorCode: " + result.Head.ErrorCode, result.Head.ErrorMessage);
                    this.ErrorValue = 3;
                    return ErrorCodes.TransactionError;
                }
                else
                {
                    // The order number comes back from the service, which is the only point where
                    // a new order learns it. The current row's changes are then accepted, so they
                    // no longer count as changed.
                    base.BrowseTable.SetValue(EvvilixOrderFields.EvvilixOrderNo, result.Body["EvvilixOrderNo"]);
                    base.BrowseTable.Current.AcceptChanges();
                }
            }
            // Reached both after a successful save and when nothing had changed.
            this.ErrorValue = 0;
            return ErrorCodes.NoError;
        }


        /// <summary>
        /// Sends the table to DeleteOrder so the service can act on rows marked deleted by
        /// bdDeleteRecord or bdDeleteAll. ErrorValue becomes 1 when there is no response and 2 on
        /// an error code; on success it is left as it was. Without a browse table, the base
        /// implementation handles the call with ErrorValue 0.
        /// </summary>
        public override ErrorCodes bdDeleteSelection()
        {
            if(base.BrowseTable != null)
            {
                ErrorCodes result = ErrorCodes.NoError;
                // Delete requests send the table in complete binary form, while saves send it with
                // relations.
                base.BrowseTable.SerializationMode = DataSerializationMode.CompleteBinary;
                MessageBody msgBody = new MessageBody();
                msgBody["Data"] = base.BrowseTable;
                IMessage response = Domain.eShopClient.SendRequestMessage(msgBody, "eShop.Order", "DeleteOrder", 5000);
                if(response == null)
                {
                    this.ErrorValue = 1;
                    result = ErrorCodes.TransactionFailed;
                }
                else if(response.Head.ErrorCode != 0)
                {
                    Logging.Log(LogContent.Error, "Error in response. ErrorCode: " + response.Head.ErrorCode, response.Head.ErrorMessage);
                    this.ErrorValue = 2;
                    result = ErrorCodes.TransactionError;
                }

                // Iterates over a copy of the rows because AcceptChanges on a deleted row removes
                // it from the collection. On success, deleted rows are dropped for good; on
                // failure, RejectChanges restores them to their earlier state.
                foreach(DataRow row in new System.Collections.ArrayList(base.BrowseTable.Rows))
                {
                    if(row.RowState == DataRowState.Deleted)
                    {
                        if(result == ErrorCodes.NoError)
                            row.AcceptChanges();
                        else
                            row.RejectChanges();
                    }
                }
                // Called whether the delete succeeded or not.
                base.BrowseTable.FetchNone();
                return result;
            }
            else
            {
                this.ErrorValue = 0;
                return base.bdDeleteSelection();
            }
        }


        /// <summary>
        /// Marks every row deleted, then sends them in one DeleteOrder request. A copy of the rows
        /// is iterated because deleting a row that was added and never accepted removes it from the
        /// collection at once, so such rows never reach the service.
        /// </summary>
        public override ErrorCodes bdDeleteAll()
        {
            if(base.BrowseTable != null)
            {
                foreach(DataRow row in new System.Collections.ArrayList(base.BrowseTable.Rows))
                {
                    row.Delete();
                }
            }
            return bdDeleteSelection();
        }


        /// <summary>
        /// Only marks the current row deleted in memory and always returns NoError; nothing is sent
        /// until bdDeleteSelection runs. AddFreightArticle and RemoveCustomFreight call the line
        /// class's bdDeleteRecord and bdDeleteSelection in the same mark-then-commit order.
        /// </summary>
        public override ErrorCodes bdDeleteRecord()
        {
            if(base.BrowseTable != null)
            {
                DataRow row = base.BrowseTable.Current;
                if(row != null)
                {
                    row.Delete();
                }
            }
            return ErrorCodes.NoError;
        }


        /// <summary>
        /// Stores a posted form value. When a module name is given, the field's web attribute for
        /// the user's groups validates and converts the text, giving an error code and a typed
        /// value. Without a module or attribute, the raw string is stored with error 0. The
        /// lowercased key picks the order field. Each case records the error first and then the
        /// value, so a failed validation still stores what was posted.
        /// </summary>
        public override void bdPostValue(string key, string keyValue, string moduleName)
        {
            object objValue = keyValue;
            int    error    = 0;

            // here we check the default validation for the standard parameters
            if(moduleName != null)
            {
                Module module = (Module)Domain.Configuration.Modules[moduleName];   //get all the fields in the module here
                if(module != null)
                {
                    string[] groups = MainClass.Library.eShopSession.User.UserGroups;
                    // The attribute lookup takes all of the session user's groups into account.
                    WebAttribute attribute = module.WebAttributes.GetAttribute(key, groups);    // find the attribute with multigroup environment function
                    if(attribute != null)
                    {
                        // On success objValue holds the converted value; on failure it holds
                        // whatever ValidateFieldValue set, which is then stored by the cases
                        // below.
                        error = (int)Utility.ValidateFieldValue(attribute, keyValue, out objValue);
                    }
                }
            }

            switch(key.ToLower())
            {
                case "ourref":
                    SetFieldError((int)EvvilixOrderFields.OurRef, error);
                    bdSetValue((int)EvvilixOrderFields.OurRef, objValue);
                    break;
                case "yourref":
                    SetFieldError((int)EvvilixOrderFields.YourRef, error);
                    bdSetValue((int)EvvilixOrderFields.YourRef, objValue);
                    break;
                case "deliverymethod":
                    SetFieldError((int)EvvilixOrderFields.DeliveryMethod, error);
                    bdSetValue((int)EvvilixOrderFields.DeliveryMethod, objValue);
                    break;
                case "deliveryterm":
                    SetFieldError((int)EvvilixOrderFields.DeliveryTerm, error);
                    bdSetValue((int)EvvilixOrderFields.DeliveryTerm, objValue);
                    break;
                case "buyernote":
                    SetFieldError((int)EvvilixOrderFields.BuyerNote, error);
                    bdSetValue((int)EvvilixOrderFields.BuyerNote, objValue);
                    break;
                case "internalnote":
                    SetFieldError((int)EvvilixOrderFields.InternalNote, error);
                    bdSetValue((int)EvvilixOrderFields.InternalNote, objValue);
                    break;
                case "address1":
                    SetFieldError((int)EvvilixOrderFields.BuyerAddress1, error);
                    bdSetValue((int)EvvilixOrderFields.BuyerAddress1, objValue);
                    break;
                case "address2":
                    SetFieldError((int)EvvilixOrderFields.BuyerAddress2, error);
                    bdSetValue((int)EvvilixOrderFields.BuyerAddress2, objValue);
                    break;
                case "address3":
                    SetFieldError((int)EvvilixOrderFields.BuyerAddress3, error);
                    bdSetValue((int)EvvilixOrderFields.BuyerAddress3, objValue);
                    break;
                case "address4":
                    SetFieldError((int)EvvilixOrderFields.BuyerAddress4, error);
                    bdSetValue((int)EvvilixOrderFields.BuyerAddress4, objValue);
                    break;
                case "zipcode":
                    SetFieldError((int)EvvilixOrderFields.BuyerZipCode, error);
                    bdSetValue((int)EvvilixOrderFields.BuyerZipCode, objValue);
                    break;
                case "city":
                    SetFieldError((int)EvvilixOrderFields.BuyerPlace, error);
                    bdSetValue((int)EvvilixOrderFields.BuyerPlace, objValue);
                    break;
                case "region":
                    SetFieldError((int)EvvilixOrderFields.BuyerStateRegion, error);
                    bdSetValue((int)EvvilixOrderFields.BuyerStateRegion, objValue);
                    break;
                case "name"    :
                    SetFieldError((int)EvvilixOrderFields.BuyerName, error);
                    bdSetValue((int)EvvilixOrderFields.BuyerName, objValue);
                    break;
                case "country":
                    SetFieldError((int)EvvilixOrderFields.BuyerCountry, error);
                    bdSetValue((int)EvvilixOrderFields.BuyerCountry, objValue);
                    break;
                case "phone"   :
                    SetFieldError((int)EvvilixOrderFields.BuyerPhone, error);
                    bdSetValue((int)EvvilixOrderFields.BuyerPhone, objValue);
                    break;
                // Email keys store the raw text rather than the converted value. They add a syntax
                // check after attribute validation: a non-empty address that passed validation but
                // fails IsEmailSyntaxValid gets InvalidEMailFormat instead. An empty value never
                // gets that error.
                case "email"   :
                case "useremail":
                    SetFieldError((int)EvvilixOrderFields.BuyerEmail, error);
                    if(!string.IsNullOrEmpty(keyValue) && error == 0 && !Utility.IsEmailSyntaxValid(keyValue))
                    {
                        SetFieldError((int)EvvilixOrderFields.BuyerEmail, (int)FieldErrorCodes.InvalidEMailFormat);
                    }
                    bdSetValue((int)EvvilixOrderFields.BuyerEmail, keyValue);
                    break;
                case "deliveryaddress1":
                    SetFieldError((int)EvvilixOrderFields.DeliveryAddress1, error);
                    bdSetValue((int)EvvilixOrderFields.DeliveryAddress1, objValue);
                    break;
                case "deliveryaddress2":
                    SetFieldError((int)EvvilixOrderFields.DeliveryAddress2, error);
                    bdSetValue((int)EvvilixOrderFields.DeliveryAddress2, objValue);
                    break;
                case "deliveryaddress3":
                    SetFieldError((int)EvvilixOrderFields.DeliveryAddress3, error);
                    bdSetValue((int)EvvilixOrderFields.DeliveryAddress3, objValue);
                    break;
                case "deliveryaddress4":
                    SetFieldError((int)EvvilixOrderFields.DeliveryAddress4, error);
                    bdSetValue((int)EvvilixOrderFields.DeliveryAddress4, objValue);
                    break;
                case "deliveryzipcode":
                    SetFieldError((int)EvvilixOrderFields.DeliveryZipCode, error);
                    bdSetValue((int)EvvilixOrderFields.DeliveryZipCode, objValue);
                    break;
                case "deliverycity":
                    SetFieldError((int)EvvilixOrderFields.DeliveryCity, error);
                    bdSetValue((int)EvvilixOrderFields.DeliveryCity, objValue);
                    break;
                case "deliveryregion":
                    SetFieldError((int)EvvilixOrderFields.DeliveryRegion, error);
                    bdSetValue((int)EvvilixOrderFields.DeliveryRegion, objValue);
                    break;
                case "deliveryname"    :
                    SetFieldError((int)EvvilixOrderFields.DeliveryName, error);
                    bdSetValue((int)EvvilixOrderFields.DeliveryName, objValue);
                    break;
                case "deliverycountry":
                    SetFieldError((int)EvvilixOrderFields.DeliveryCountry, error);
                    bdSetValue((int)EvvilixOrderFields.DeliveryCountry, objValue);
                    break;
                case "deliveryculture":
                    SetFieldError((int)EvvilixOrderFields.DeliveryCulture, error);
                    bdSetValue((int)EvvilixOrderFields.DeliveryCulture, objValue);
                    break;
                case "deliveryphone"   :
                    SetFieldError((int)EvvilixOrderFields.DeliveryPhone, error);
                    bdSetValue((int)EvvilixOrderFields.DeliveryPhone, objValue);
                    break;
                // Same email handling as the buyer address, applied to the delivery email.
                case "deliveryemail"   :
                    SetFieldError((int)EvvilixOrderFields.DeliveryEmail, error);
                    if(!string.IsNullOrEmpty(keyValue) && error == 0 && !Utility.IsEmailSyntaxValid(keyValue))
                    {
                        SetFieldError((int)EvvilixOrderFields.DeliveryEmail, (int)FieldErrorCodes.InvalidEMailFormat);
                    }
                    bdSetValue((int)EvvilixOrderFields.DeliveryEmail, keyValue);
                    break;
                case "invoiceaddress1":
                    SetFieldError((int)EvvilixOrderFields.InvoiceAddress1, error);
                    bdSetValue((int)EvvilixOrderFields.InvoiceAddress1, objValue);
                    break;
                case "invoiceaddress2":
                    SetFieldError((int)EvvilixOrderFields.InvoiceAddress2, error);
                    bdSetValue((int)EvvilixOrderFields.InvoiceAddress2, objValue);
                    break;
                case "invoiceaddress3":
                    SetFieldError((int)EvvilixOrderFields.InvoiceAddress3, error);
                    bdSetValue((int)EvvilixOrderFields.InvoiceAddress3, objValue);
                    break;
                case "invoiceaddress4":
                    SetFieldError((int)EvvilixOrderFields.InvoiceAddress4, error);
                    bdSetValue((int)EvvilixOrderFields.InvoiceAddress4, objValue);
                    break;
                case "invoicezipcode":
                    SetFieldError((int)EvvilixOrderFields.InvoiceZipCode, error);
                    bdSetValue((int)EvvilixOrderFields.InvoiceZipCode, objValue);
                    break;
                case "invoicecity":
                    SetFieldError((int)EvvilixOrderFields.InvoiceCity, error);
                    bdSetValue((int)EvvilixOrderFields.InvoiceCity, objValue);
                    break;
                case "invoiceregion":
                    SetFieldError((int)EvvilixOrderFields.InvoiceRegion, error);
                    bdSetValue((int)EvvilixOrderFields.InvoiceRegion, objValue);
                    break;
                case "invoicename"    :
                    SetFieldError((int)EvvilixOrderFields.InvoiceName, error);
                    bdSetValue((int)EvvilixOrderFields.InvoiceName, objValue);
                    break;
                case "invoicecountry":
                    SetFieldError((int)EvvilixOrderFields.InvoiceCountry, error);
                    bdSetValue((int)EvvilixOrderFields.InvoiceCountry, objValue);
                    break;
                case "invoiceculture":
                    SetFieldError((int)EvvilixOrderFields.InvoiceCulture, error);
                    bdSetValue((int)EvvilixOrderFields.InvoiceCulture, objValue);
                    break;
                case "invoicephone"   :
                    SetFieldError((int)EvvilixOrderFields.InvoicePhone, error);
                    bdSetValue((int)EvvilixOrderFields.InvoicePhone, objValue);
                    break;
                // Same email handling again, applied to the invoice email.
                case "invoiceemail"   :
                    SetFieldError((int)EvvilixOrderFields.InvoiceEmail, error);
                    if(!string.IsNullOrEmpty(keyValue) && error == 0 && !Utility.IsEmailSyntaxValid(keyValue))
                    {
                        SetFieldError((int)EvvilixOrderFields.InvoiceEmail, (int)FieldErrorCodes.InvalidEMailFormat);
                    }
                    bdSetValue((int)EvvilixOrderFields.InvoiceEmail, keyValue);
                    break;
                // Both keys write the OrderName field.
                case "ordername":
                case "label":
                    SetFieldError((int)EvvilixOrderFields.OrderName, error);
                    bdSetValue((int)EvvilixOrderFields.OrderName, objValue);
                    break;
                // A date is stored only when validation passed. A date earlier than the first
                // available delivery date is replaced by that date and flagged InvalidDateTime.
                // With weekend skipping on, a weekend date is moved on by one working day and
                // flagged too. For example, with DefaultDeliveryDays 3 and weekend skipping off, a
                // posted date of today plus 1 is stored as today plus 3. A value that isn't a
                // DateTime, as when no attribute converted it, is stored unchecked.
                case "requesteddeliverydate":
                    if(error == 0)
                    {
                        if(objValue is DateTime)
                        {
                            DateTime d = (DateTime)objValue;
                            if(d < GetFirstAvailableDeliveryDate())
                            {
                                error = (int)FieldErrorCodes.InvalidDateTime;
                                objValue = GetFirstAvailableDeliveryDate();
                            }
                            else if(Domain.Configuration.GeneralConfiguration.SkipDeliveryOnWeekends && d.IsWeekend())
                            {
                                error = (int)FieldErrorCodes.InvalidDateTime;
                                objValue = d.AddWorkingDays(1);
                            }
                        }
                        bdSetValue((int)EvvilixOrderFields.RequestedDeliveryDate, objValue);
                    }
                    // Set after the value, so a corrected date carries the error; it is also set
                    // when validation failed and nothing was stored.
                    SetFieldError((int)EvvilixOrderFields.RequestedDeliveryDate, error);
                    break;
                case "free1":
                    SetFieldError((int)EvvilixOrderFields.Free1, error);
                    bdSetValue((int)EvvilixOrderFields.Free1, objValue);
                    break;
                case "free2":
                    SetFieldError((int)EvvilixOrderFields.Free2, error);
                    bdSetValue((int)EvvilixOrderFields.Free2, objValue);
                    break;
                case "free3":
                    SetFieldError((int)EvvilixOrderFields.Free3, error);
                    bdSetValue((int)EvvilixOrderFields.Free3, objValue);
                    break;
                case "free4":
                    SetFieldError((int)EvvilixOrderFields.Free4, error);
                    bdSetValue((int)EvvilixOrderFields.Free4, objValue);
                    break;
                case "refcontact":
                    SetFieldError((int)EvvilixOrderFields.RefContact, error);
                    bdSetValue((int)EvvilixOrderFields.RefContact, objValue);
                    break;
                case "paymentmethod":
                    SetFieldError((int)EvvilixOrderFields.PaymentMethod, error);
                    bdSetValue((int)EvvilixOrderFields.PaymentMethod, objValue);
                    break;
                // Changing the freight method replaces the order's freight line at once through
                // AddFreightArticle.
                case "freight":
                    SetFieldError((int)EvvilixOrderFields.Freight, error);
                    bdSetValue((int)EvvilixOrderFields.Freight, objValue);
                    AddFreightArticle();
                    break;
                // Unknown keys are written to a column of that name; the third argument passes
                // whether a module name was given. A column that exists afterwards is marked
                // UserDefined, which UserDefinedColumns reports.
                default:
                    SetFieldError(key, error);
                    base.BrowseTable.SetValue(key, objValue, moduleName != null);
                    if (BrowseTable.Columns.Contains(key))
                        BrowseTable.Columns[key].ExtendedProperties["UserDefined"] = true;
                    break;
            }
        }


        /// <summary>
        /// Writes a field to the current row. BuyerContactEmail has no column of its own and is
        /// stored as BuyerEmail. Unlike bdPostValue, this does no validation and sets no field
        /// error.
        /// </summary>
        public override void bdSetValue(int field, object objValue)
        {
            if (field == (int)EvvilixOrderFields.BuyerContactEmail)
                base.BrowseTable.SetValue(EvvilixOrderFields.BuyerEmail, objValue);
            else
                base.BrowseTable.SetValue((EvvilixOrderFields) field, objValue);
        }


        /// <summary>
        /// Reads a field of the current row after loading defaults once per record. Freight reads
        /// load them in orderStep2 mode, which keeps any address already on the order. Other reads
        /// keep an existing address only when the resolved user is the library web user. Totals,
        /// credit control and attestation are computed on demand instead of being read from stored
        /// columns.
        /// </summary>
        public override object bdGetValue(int field)
        {
            if(field != (int)EvvilixOrderFields.Freight)
                _LoadAdditionalData(false);
            else
                _LoadAdditionalData(true);

            switch(field)
            {
                // Guests get null. A stored buyer email wins; otherwise the email of the resolved
                // session user is returned.
                case (int)EvvilixOrderFields.BuyerContactEmail:
                    if (Domain.MainClass.Library.IsGuest)
                        return null;
                    if (!string.IsNullOrEmpty(base.BrowseTable.GetValue(EvvilixOrderFields.BuyerEmail) as string))
                        return base.BrowseTable.GetValue(EvvilixOrderFields.BuyerEmail);
                    WebUserDataClass WebUser = ((WebUserDataClass)MainClass.GetDataClass("session", "currentwebuser"));
                    WebUserDataClass CompanyUser = ((WebUserDataClass)MainClass.GetDataClass("session", "companyuser"));
                    WebUserDataClass Library = ((WebUserDataClass)MainClass.Library.WebUser);
                    // The effective user is resolved as follows. Without a current web user, it is
                    // the company user if there is one, otherwise the library web user. A current
                    // web user that is the library web user, or that is a contact, is replaced by
                    // the company user when one exists.
                    if (WebUser == null) WebUser = (CompanyUser==null) ? Library : CompanyUser;
                    else if (CompanyUser != null && Library == WebUser)
                        WebUser = CompanyUser;
                    else if (WebUser.IsContact && CompanyUser != null)
                        WebUser = CompanyUser;
                    return WebUser.bdGetString((int)WebUserFields.EmailAddress);

                // These values are written into the row by _FillTotalPricesForOrder, so it runs
                // first and the stored values are read afterwards.
                case (int)EvvilixOrderFields.TotalPrice:
                case (int)EvvilixOrderFields.TotalGrossPrice:
                case (int)EvvilixOrderFields.TotalCustomerPrice:
                case (int)EvvilixOrderFields.TotalCustomerGrossPrice:
                case (int)EvvilixOrderFields.Currency:
                case (int)EvvilixOrderFields.LineCount:
                case (int)EvvilixOrderFields.TotalAmount:
                case (int)EvvilixOrderFields.VatPercent:
                case (int)EvvilixOrderFields.TotalCustomerVatAmount:
                case (int)EvvilixOrderFields.TotalCustomerGrossVatAmount:
                    _FillTotalPricesForOrder();
                    return base.BrowseTable.GetValue((EvvilixOrderFields) field);

                // VAT comes from the field set by the same calculation, not from a column.
                case (int)EvvilixOrderFields.TotalVatAmount:
                    _FillTotalPricesForOrder();
                    return m_totalVatAmount;

                // Returned as int. The call may send a credit control request to the service.
                case (int)EvvilixOrderFields.CreditControl:
                    return (int)_GetCreditControl();

                // Compares the customer total with the web user's attestation limit on each read.
                case (int)EvvilixOrderFields.AttestRequired:
                    return _RequireOrderAttestation();

                default:
                    return base.BrowseTable.GetValue((EvvilixOrderFields) field);
            }
        }


        /// <summary>
        /// Supplies choices for PaymentMethod only; any other field returns InvalidFieldId and
        /// leaves the list unchanged. Entry "0" is offered unless credit control allows card
        /// payment only. The terminal's methods for the order currency are added when card payment
        /// is enabled and the order needs no attestation. So a card-only order that also needs
        /// attestation gets an empty list.
        /// </summary>
        public override ErrorCodes GetSelectList(int fieldId, IDictionary filter, IDictionary selectlist)
        {
            switch(fieldId)
            {
                case (int)EvvilixOrderFields.PaymentMethod:      // EvvilixOrderData.PaymentMethod
                    if (_GetCreditControl() != CreditControlCodes.OnlyCreditCardAsPayment)
                    {
                        selectlist["0"] = MainClass.GetLanguageText("TXT_PAYMENT_METHOD_0_NAME");
                    }
                    if (Domain.Site.CreditCardEnabled && !_RequireOrderAttestation())
                    {
                        string currency = base.bdGetString((int)EvvilixOrderFields.Currency);
                        foreach (TerminalContext.PayMethod pm in TerminalContext.Current.GetTerminalPaymentMethods(currency))
                        {
                            // Titles serve as language keys; an untranslated title is shown as it
                            // is.
                            string name = MainClass.GetLanguageText(pm.Title);
                            if (string.IsNullOrEmpty(name))
                            {
                                name = pm.Title;
                            }
                            selectlist[pm.Id.ToString()] = name;
                        }
                    }

                    return ErrorCodes.NoError;
            }
            return ErrorCodes.InvalidFieldId;
        }

        /// <summary>
        /// Returns today's date without time plus DefaultDeliveryDays, counted as working days when
        /// weekend skipping is on and as calendar days otherwise. It is computed on each call, so
        /// it moves forward as the day changes.
        /// </summary>
        private DateTime GetFirstAvailableDeliveryDate()
        {
            if (Domain.Configuration.GeneralConfiguration.SkipDeliveryOnWeekends)
                return DateTime.Now.Date.AddWorkingDays(Domain.Configuration.GeneralConfiguration.DefaultDeliveryDays); 

            return DateTime.Now.Date.AddDays(Domain.Configuration.GeneralConfiguration.DefaultDeliveryDays);
        }

        /// <summary>
        /// Fills defaults for the current record once: the requested delivery date, the reference
        /// and the three addresses. It does nothing without a browse table. The flag is set at the
        /// end even for guests, who only get the date check.
        /// </summary>
        private void _LoadAdditionalData(bool orderStep2)
        {
            if (_additionalDataLoaded || base.BrowseTable == null)
                return;

            // A missing or unconvertible date converts to DateTime.MinValue, so it always falls
            // below the limit and gets the first available date. A stored date on or after the
            // limit is kept.
            if (base.BrowseTable.GetValue(EvvilixOrderFields.RequestedDeliveryDate).Convert<DateTime>(DateTime.MinValue) < GetFirstAvailableDeliveryDate())
            {
                base.BrowseTable.SetValue(EvvilixOrderFields.RequestedDeliveryDate, GetFirstAvailableDeliveryDate());
            }

            // Guests get no default reference or addresses.
            if (!Domain.MainClass.Library.IsGuest)
            {
                string yourRef = base.BrowseTable.GetValue(EvvilixOrderFields.YourRef).Convert<string>(null);
                // An empty reference becomes the customer's company name for customer users and
                // the web user's name otherwise.
                if (string.IsNullOrEmpty(yourRef))
                {
                    WebUserDataClass WebUser = ((WebUserDataClass)MainClass.Library.WebUser);
                    if (WebUser.IsCustomer)
                    {
                        yourRef = MainClass.Library.Customer.bdGetString((int)CustomerFields.CompanyName);
                        base.BrowseTable.SetValue(EvvilixOrderFields.YourRef, yourRef);
                    }
                    else
                    {
                        yourRef = WebUser.bdGetString((int)WebUserFields.Name);
                        base.BrowseTable.SetValue(EvvilixOrderFields.YourRef, yourRef);
                    }
                }

                // Buyer, delivery and invoice addresses are loaded independently; each checks only
                // its own name and first address line.
                _LoadBuyerAddress(orderStep2);
                _LoadDeliveryAddress(orderStep2);
                _LoadInvoiceAddress(orderStep2);
            }

            _additionalDataLoaded = true;
        }

        /// <summary>
        /// Sums the order lines into the row's total columns once per record. With a session
        /// customer, the customer VAT percent is taken out of the customer prices as VAT =
        /// Truncate(price × percent) / 100. For example, 99.99 at 25 gives Truncate(2499.75) =
        /// 2499, so VAT is 24.99 and the net price 75.00. Both price pairs are then rounded by the
        /// ERP server for the currency.
        /// </summary>
        private void _FillTotalPricesForOrder()
        {
            if (_totalPricesCalculated)
                return;

            if (EvvilixOrderLine != null)
            {
                // Without a customer, the VAT percent and VAT amounts stay 0 and the customer
                // prices are used as read from the lines.
                decimal vatPercent = 0;
                decimal price = EvvilixOrderLine.TotalPrice;
                decimal grossPrice = EvvilixOrderLine.TotalGrossPrice;
                decimal custPrice = EvvilixOrderLine.TotalCustomerPrice;
                decimal custGrossPrice = EvvilixOrderLine.TotalCustomerGrossPrice;
                decimal vatAmt = 0;
                decimal grossVatAmt = 0;
                string currency = EvvilixOrderLine.Currency;
                decimal totalAmount = EvvilixOrderLine.TotalAmount;
                int lineCount = EvvilixOrderLine.Count;

                BaseDataClass customer = MainClass.Library.Customer;
                if (customer != null)
                {
                    vatPercent = customer.bdGetDecimal((int)CustomerFields.EcomVAT);
                    // Truncate cuts the product to a whole number before dividing, so the VAT is
                    // cut toward zero at two decimals.
                    vatAmt = Decimal.Truncate(custPrice * vatPercent) / 100;
                    grossVatAmt = Decimal.Truncate(custGrossPrice * vatPercent) / 100;
                    custPrice -= vatAmt;
                    custGrossPrice -= grossVatAmt;
                }

                // The customer prices are rounded after VAT was taken out, and the list prices as
                // summed. Only the customer rounding supplies the VAT kept in m_totalVatAmount.
                ErpBaseServer.RoundPriceResult roundCust = Main.ErpServer.RoundTotalPrices(custPrice, custGrossPrice, currency);
                ErpBaseServer.RoundPriceResult roundAll = Main.ErpServer.RoundTotalPrices(price, grossPrice, currency);
                m_totalVatAmount = roundCust.Vat;
                base.BrowseTable.SetValue(EvvilixOrderFields.TotalAmount, totalAmount, true);
                base.BrowseTable.SetValue(EvvilixOrderFields.LineCount, lineCount, true);

                base.BrowseTable.SetValue(EvvilixOrderFields.TotalPrice, roundAll.Price, true);
                base.BrowseTable.SetValue(EvvilixOrderFields.TotalGrossPrice, roundAll.GrossPrice, true);

                base.BrowseTable.SetValue(EvvilixOrderFields.TotalCustomerPrice, roundCust.Price, true);
                base.BrowseTable.SetValue(EvvilixOrderFields.TotalCustomerGrossPrice, roundCust.GrossPrice, true);
                base.BrowseTable.SetValue(EvvilixOrderFields.Currency, currency, true);
                base.BrowseTable.SetValue(EvvilixOrderFields.VatPercent, vatPercent, true);
                base.BrowseTable.SetValue(EvvilixOrderFields.TotalCustomerVatAmount, vatAmt, true);
                base.BrowseTable.SetValue(EvvilixOrderFields.TotalCustomerGrossVatAmount, grossVatAmt, true);
                // Set only after every column is written, so a calculation interrupted by an
                // exception runs again on the next read.
                _totalPricesCalculated = true;
                // A credit control verdict given for the earlier totals is given anew.
                _creditControlCode = CreditControlCodes.None;
            }
        }

        /// <summary>
        /// Drops the calculated flag and sums the lines again, so the row reflects the lines as
        /// they are now. The cached line class itself isn't requeried.
        /// </summary>
        public void RecalculateTotalsForOrder()
        {
            _totalPricesCalculated = false;
            _FillTotalPricesForOrder();
        }

        /// <summary>
        /// Forgets everything derived from the current record. The line class is only dropped; the
        /// next EvvilixOrderLine access creates and queries a new one for the order that is current
        /// then.
        /// </summary>
        private void _Invalidate()
        {
            _evvilixOrderLine = null;
            _totalPricesCalculated = false;
            _additionalDataLoaded = false;
        }

        /// <summary>
        /// Fills the delivery address unless the order keeps its own. Otherwise the first source
        /// with a name or first line wins: the session contact when the user is a contact, then the
        /// customer, then the user's own fields. A customer user always takes the customer's
        /// address when it has one, even over a contact's.
        /// </summary>
        private void _LoadDeliveryAddress(bool orderStep2)
        {
            string name = (string)base.BrowseTable.GetValue(EvvilixOrderFields.DeliveryName);
            string address = (string)base.BrowseTable.GetValue(EvvilixOrderFields.DeliveryAddress1);
            WebUserDataClass WebUser = ((WebUserDataClass)MainClass.GetDataClass("session", "currentwebuser"));
            WebUserDataClass CompanyUser = ((WebUserDataClass)MainClass.GetDataClass("session", "companyuser"));
            WebUserDataClass Library = ((WebUserDataClass)MainClass.Library.WebUser);
            bool hasAddresses = false;

            if (WebUser == null) WebUser = (CompanyUser == null) ? Library : CompanyUser;
            else if (CompanyUser != null && Library == WebUser)
                WebUser = CompanyUser;
            else if (WebUser.IsContact && CompanyUser != null)
                WebUser = CompanyUser;

            // With a company user in the session and a current user equal to the library web user,
            // resolution has switched to the company user, so this test passes only if the company
            // user is that same user or orderStep2 is set.
            if (Library == WebUser || orderStep2)   // User must alter address on step 2
            {
                hasAddresses = (!string.IsNullOrEmpty(name) || !string.IsNullOrEmpty(address));
            }

            if (!hasAddresses)
            {
                // The contact record is used only when it has a delivery name or first line;
                // otherwise the search continues with the customer.
                if (WebUser.IsContact)
                {
                    BaseDataClass contact = MainClass.Library.Contact;
                    if (contact != null)
                    {
                        name = contact.bdGetString((int)ContactFields.DeliveryName);
                        address = contact.bdGetString((int)ContactFields.DeliveryAddress1);
                        if (!string.IsNullOrEmpty(name) || !string.IsNullOrEmpty(address))
                        {
                            base.BrowseTable.SetValue(EvvilixOrderFields.DeliveryName, contact.bdGetString((int)ContactFields.DeliveryName));
                            base.BrowseTable.SetValue(EvvilixOrderFields.DeliveryAddress1, contact.bdGetString((int)ContactFields.DeliveryAddress1));
                            base.BrowseTable.SetValue(EvvilixOrderFields.DeliveryAddress2, contact.bdGetString((int)ContactFields.DeliveryAddress2));
                            base.BrowseTable.SetValue(EvvilixOrderFields.DeliveryAddress3, contact.bdGetString((int)ContactFields.DeliveryAddress3));
                            base.BrowseTable.SetValue(EvvilixOrderFields.DeliveryAddress4, contact.bdGetString((int)ContactFields.DeliveryAddress4));
                            base.BrowseTable.SetValue(EvvilixOrderFields.DeliveryCountry, contact.bdGetString((int)ContactFields.DeliveryCountry));
                            base.BrowseTable.SetValue(EvvilixOrderFields.DeliveryZipCode, contact.bdGetString((int)ContactFields.DeliveryZipCode));
                            base.BrowseTable.SetValue(EvvilixOrderFields.DeliveryCity, contact.bdGetString((int)ContactFields.DeliveryCity));
                            base.BrowseTable.SetValue(EvvilixOrderFields.DeliveryPhone, contact.bdGetString((int)ContactFields.DeliveryPhone));
                            base.BrowseTable.SetValue(EvvilixOrderFields.DeliveryEmail, contact.bdGetString((int)ContactFields.DeliveryEmail));
                            base.BrowseTable.SetValue(EvvilixOrderFields.DeliveryCulture, contact.bdGetString((int)ContactFields.DeliveryCulture));
                            hasAddresses = true;
                        }
                    }
                }
                // Also runs when a contact address was found but the user is a customer, so the
                // customer's address then overwrites it.
                if (!hasAddresses || WebUser.IsCustomer)
                {
                    BaseDataClass customer = MainClass.Library.Customer;
                    name = customer.bdGetString((int)CustomerFields.DeliveryName);
                    address = customer.bdGetString((int)CustomerFields.DeliveryAddress1);
                    if (!string.IsNullOrEmpty(name) || !string.IsNullOrEmpty(address))
                    {
                        base.BrowseTable.SetValue(EvvilixOrderFields.DeliveryName, customer.bdGetString((int)CustomerFields.DeliveryName));
                        base.BrowseTable.SetValue(EvvilixOrderFields.DeliveryAddress1, customer.bdGetString((int)CustomerFields.DeliveryAddress1));
                        base.BrowseTable.SetValue(EvvilixOrderFields.DeliveryAddress2, customer.bdGetString((int)CustomerFields.DeliveryAddress2));
                        base.BrowseTable.SetValue(EvvilixOrderFields.DeliveryAddress3, customer.bdGetString((int)CustomerFields.DeliveryAddress3));
                        base.BrowseTable.SetValue(EvvilixOrderFields.DeliveryAddress4, customer.bdGetString((int)CustomerFields.DeliveryAddress4));
                        base.BrowseTable.SetValue(EvvilixOrderFields.DeliveryCountry, customer.bdGetString((int)CustomerFields.DeliveryCountry));
                        base.BrowseTable.SetValue(EvvilixOrderFields.DeliveryZipCode, customer.bdGetString((int)CustomerFields.DeliveryZipCode));
                        base.BrowseTable.SetValue(EvvilixOrderFields.DeliveryCity, customer.bdGetString((int)CustomerFields.DeliveryCity));
                        base.BrowseTable.SetValue(EvvilixOrderFields.DeliveryPhone, customer.bdGetString((int)CustomerFields.DeliveryPhone));
                        base.BrowseTable.SetValue(EvvilixOrderFields.DeliveryEmail, customer.bdGetString((int)CustomerFields.DeliveryEmail));
                        base.BrowseTable.SetValue(EvvilixOrderFields.DeliveryCulture, customer.bdGetString((int)CustomerFields.DeliveryCulture));
                        hasAddresses = true;
                    }
                }
                if (!hasAddresses)
                {
                    // A contact whose parent user isn't the guest account takes its address from
                    // the parent. The region is copied only in this web user fallback.
                    if (WebUser.IsContact && WebUser.HasParent && ((WebUserDataClass)WebUser.WebUserParent).bdGetString((int)WebUserFields.WebuserNo) != GuestWebUser)
                        WebUser = WebUser.WebUserParent;

                    if (WebUser != null)
                    {
                        base.BrowseTable.SetValue(EvvilixOrderFields.DeliveryName, WebUser.bdGetString((int)WebUserFields.Name));
                        base.BrowseTable.SetValue(EvvilixOrderFields.DeliveryAddress1, WebUser.bdGetString((int)WebUserFields.Address1));
                        base.BrowseTable.SetValue(EvvilixOrderFields.DeliveryAddress2, WebUser.bdGetString((int)WebUserFields.Address2));
                        base.BrowseTable.SetValue(EvvilixOrderFields.DeliveryAddress3, WebUser.bdGetString((int)WebUserFields.Address3));
                        base.BrowseTable.SetValue(EvvilixOrderFields.DeliveryAddress4, WebUser.bdGetString((int)WebUserFields.Address4));
                        base.BrowseTable.SetValue(EvvilixOrderFields.DeliveryCountry, WebUser.bdGetString((int)WebUserFields.Country));
                        base.BrowseTable.SetValue(EvvilixOrderFields.DeliveryZipCode, WebUser.bdGetString((int)WebUserFields.ZipCode));
                        base.BrowseTable.SetValue(EvvilixOrderFields.DeliveryCity, WebUser.bdGetString((int)WebUserFields.Place));
                        base.BrowseTable.SetValue(EvvilixOrderFields.DeliveryPhone, WebUser.bdGetString((int)WebUserFields.Phone));
                        base.BrowseTable.SetValue(EvvilixOrderFields.DeliveryEmail, WebUser.bdGetString((int)WebUserFields.EmailAddress));
                        base.BrowseTable.SetValue(EvvilixOrderFields.DeliveryCulture, WebUser.bdGetString((int)WebUserFields.Culture));
                        base.BrowseTable.SetValue(EvvilixOrderFields.DeliveryRegion, WebUser.bdGetString((int)WebUserFields.Region));
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same rules as the delivery address, for the invoice fields. The contact and
        /// customer sources also set ErpCustomerNo, which the ATTESTLIST and SHAREDPURCHASELIST
        /// queries filter on.
        /// </summary>
        private void _LoadInvoiceAddress(bool orderStep2)
        {
            string name = (string)base.BrowseTable.GetValue(EvvilixOrderFields.InvoiceName);
            string address = (string)base.BrowseTable.GetValue(EvvilixOrderFields.InvoiceAddress1);
            WebUserDataClass WebUser    = ((WebUserDataClass)MainClass.GetDataClass("session", "currentwebuser"));
            WebUserDataClass CompanyUser = ((WebUserDataClass)MainClass.GetDataClass("session", "companyuser"));
            WebUserDataClass Library = ((WebUserDataClass)MainClass.Library.WebUser);
            bool hasAddresses = false;

            if (WebUser == null) WebUser = (CompanyUser == null) ? Library : CompanyUser;
            else if (CompanyUser != null && Library == WebUser)
                WebUser = CompanyUser;
            else if (WebUser.IsContact && CompanyUser != null)
                WebUser = CompanyUser;

            if (Library == WebUser || orderStep2)   // User must alter address on step 2
            {
                hasAddresses = (!string.IsNullOrEmpty(name) || !string.IsNullOrEmpty(address));
            }

            if (!hasAddresses)
            {
                if(WebUser.IsContact)
                {
                    BaseDataClass contact = MainClass.Library.Contact;
                    if(contact != null)
                    {
                        name = contact.bdGetString((int)ContactFields.InvoiceName);
                        address = contact.bdGetString((int)ContactFields.InvoiceAddress1);
                        if (!string.IsNullOrEmpty(name) || !string.IsNullOrEmpty(address))
                        {
                            base.BrowseTable.SetValue(EvvilixOrderFields.InvoiceName, contact.bdGetString((int)ContactFields.InvoiceName));
                            base.BrowseTable.SetValue(EvvilixOrderFields.InvoiceAddress1, contact.bdGetString((int)ContactFields.InvoiceAddress1));
                            base.BrowseTable.SetValue(EvvilixOrderFields.InvoiceAddress2, contact.bdGetString((int)ContactFields.InvoiceAddress2));
                            base.BrowseTable.SetValue(EvvilixOrderFields.InvoiceAddress3, contact.bdGetString((int)ContactFields.InvoiceAddress3));
                            base.BrowseTable.SetValue(EvvilixOrderFields.InvoiceAddress4, contact.bdGetString((int)ContactFields.InvoiceAddress4));
                            base.BrowseTable.SetValue(EvvilixOrderFields.InvoiceCountry, contact.bdGetString((int)ContactFields.InvoiceCountry));
                            base.BrowseTable.SetValue(EvvilixOrderFields.InvoiceZipCode, contact.bdGetString((int)ContactFields.InvoiceZipCode));
                            base.BrowseTable.SetValue(EvvilixOrderFields.InvoiceCity, contact.bdGetString((int)ContactFields.InvoiceCity));
                            base.BrowseTable.SetValue(EvvilixOrderFields.InvoicePhone, contact.bdGetString((int)ContactFields.InvoicePhone));
                            base.BrowseTable.SetValue(EvvilixOrderFields.InvoiceEmail, contact.bdGetString((int)ContactFields.InvoiceEmail));
                            base.BrowseTable.SetValue(EvvilixOrderFields.InvoiceCulture, contact.bdGetString((int)ContactFields.InvoiceCulture));
                            // The order is tied to the contact's customer number together with the
                            // address.
                            base.BrowseTable.SetValue(EvvilixOrderFields.ErpCustomerNo, contact.bdGetInt((int)ContactFields.CustomerNo));
                            hasAddresses = true;
                        }
                    }
                }
                if (!hasAddresses || WebUser.IsCustomer)
                {
                    BaseDataClass customer = MainClass.Library.Customer;
                    name = customer.bdGetString((int)CustomerFields.InvoiceName);
                    address = customer.bdGetString((int)CustomerFields.InvoiceAddress1);
                    if (!string.IsNullOrEmpty(name) || !string.IsNullOrEmpty(address))
                    {
                        base.BrowseTable.SetValue(EvvilixOrderFields.InvoiceName, customer.bdGetString((int)CustomerFields.InvoiceName));
                        base.BrowseTable.SetValue(EvvilixOrderFields.InvoiceAddress1, customer.bdGetString((int)CustomerFields.InvoiceAddress1));
                        base.BrowseTable.SetValue(EvvilixOrderFields.InvoiceAddress2, customer.bdGetString((int)CustomerFields.InvoiceAddress2));
                        base.BrowseTable.SetValue(EvvilixOrderFields.InvoiceAddress3, customer.bdGetString((int)CustomerFields.InvoiceAddress3));
                        base.BrowseTable.SetValue(EvvilixOrderFields.InvoiceAddress4, customer.bdGetString((int)CustomerFields.InvoiceAddress4));
                        base.BrowseTable.SetValue(EvvilixOrderFields.InvoiceCountry, customer.bdGetString((int)CustomerFields.InvoiceCountry));
                        base.BrowseTable.SetValue(EvvilixOrderFields.InvoiceZipCode, customer.bdGetString((int)CustomerFields.InvoiceZipCode));
                        base.BrowseTable.SetValue(EvvilixOrderFields.InvoiceCity, customer.bdGetString((int)CustomerFields.InvoiceCity));
                        base.BrowseTable.SetValue(EvvilixOrderFields.InvoicePhone, customer.bdGetString((int)CustomerFields.InvoicePhone));
                        base.BrowseTable.SetValue(EvvilixOrderFields.InvoiceEmail, customer.bdGetString((int)CustomerFields.InvoiceEmail));
                        base.BrowseTable.SetValue(EvvilixOrderFields.InvoiceCulture, customer.bdGetString((int)CustomerFields.InvoiceCulture));
                        base.BrowseTable.SetValue(EvvilixOrderFields.ErpCustomerNo, customer.bdGetInt((int)CustomerFields.CustomerNo));
                        hasAddresses = true;
                    }
                }
                if (!hasAddresses)
                {
                    // A contact with a non-guest parent uses the parent's address. This web user
                    // fallback leaves ErpCustomerNo unchanged.
                    if (WebUser.IsContact && WebUser.HasParent && ((WebUserDataClass)WebUser.WebUserParent).bdGetString((int)WebUserFields.WebuserNo) != GuestWebUser)
                        WebUser = WebUser.WebUserParent;

                    if (WebUser != null)
                    {
                        base.BrowseTable.SetValue(EvvilixOrderFields.InvoiceName, WebUser.bdGetString((int)WebUserFields.Name));
                        base.BrowseTable.SetValue(EvvilixOrderFields.InvoiceAddress1, WebUser.bdGetString((int)WebUserFields.Address1));
                        base.BrowseTable.SetValue(EvvilixOrderFields.InvoiceAddress2, WebUser.bdGetString((int)WebUserFields.Address2));
                        base.BrowseTable.SetValue(EvvilixOrderFields.InvoiceAddress3, WebUser.bdGetString((int)WebUserFields.Address3));
                        base.BrowseTable.SetValue(EvvilixOrderFields.InvoiceAddress4, WebUser.bdGetString((int)WebUserFields.Address4));
                        base.BrowseTable.SetValue(EvvilixOrderFields.InvoiceCountry, WebUser.bdGetString((int)WebUserFields.Country));
                        base.BrowseTable.SetValue(EvvilixOrderFields.InvoiceZipCode, WebUser.bdGetString((int)WebUserFields.ZipCode));
                        base.BrowseTable.SetValue(EvvilixOrderFields.InvoiceCity, WebUser.bdGetString((int)WebUserFields.Place));
                        base.BrowseTable.SetValue(EvvilixOrderFields.InvoicePhone, WebUser.bdGetString((int)WebUserFields.Phone));
                        base.BrowseTable.SetValue(EvvilixOrderFields.InvoiceEmail, WebUser.bdGetString((int)WebUserFields.EmailAddress));
                        base.BrowseTable.SetValue(EvvilixOrderFields.InvoiceCulture, WebUser.bdGetString((int)WebUserFields.Culture));
                        base.BrowseTable.SetValue(EvvilixOrderFields.InvoiceRegion, WebUser.bdGetString((int)WebUserFields.Region));
                    }
                }
            }
        }

        /// <summary>
        /// Fills the buyer address only from a web user, never from contact or customer records. An
        /// existing address is kept under the same conditions as for delivery and invoice.
        /// </summary>
        private void _LoadBuyerAddress(bool orderStep2)
        {
            string name = (string)base.BrowseTable.GetValue(EvvilixOrderFields.BuyerName);
            string address = (string)base.BrowseTable.GetValue(EvvilixOrderFields.BuyerAddress1);
            bool hasAddresses = false;
            WebUserDataClass WebUser = ((WebUserDataClass)MainClass.GetDataClass("session", "currentwebuser"));
            WebUserDataClass CompanyUser = ((WebUserDataClass)MainClass.GetDataClass("session", "companyuser"));
            WebUserDataClass Library = ((WebUserDataClass)MainClass.Library.WebUser);

            if (WebUser == null) WebUser = (CompanyUser == null) ? Library : CompanyUser;
            else if (CompanyUser != null && Library == WebUser)
                WebUser = CompanyUser;
            else if (WebUser.IsContact && CompanyUser != null)
                WebUser = CompanyUser;

            if (Library == WebUser || orderStep2)   // User must alter address on step 2
            {
                hasAddresses = (!string.IsNullOrEmpty(name) || !string.IsNullOrEmpty(address));
            }

            // Unlike the other loaders, the switch to a non-guest parent happens before the
            // address is filled, so a contact's order gets the parent user's buyer details.
            if (WebUser.IsContact && WebUser.HasParent && ((WebUserDataClass)WebUser.WebUserParent).bdGetString((int)WebUserFields.WebuserNo) != GuestWebUser)
                WebUser = WebUser.WebUserParent;

            if (!hasAddresses && WebUser != null)
            {
                base.BrowseTable.SetValue(EvvilixOrderFields.BuyerName,     WebUser.bdGetString((int)WebUserFields.Name));
                base.BrowseTable.SetValue(EvvilixOrderFields.BuyerAddress1, WebUser.bdGetString((int)WebUserFields.Address1));
                base.BrowseTable.SetValue(EvvilixOrderFields.BuyerAddress2, WebUser.bdGetString((int)WebUserFields.Address2));
                base.BrowseTable.SetValue(EvvilixOrderFields.BuyerAddress3, WebUser.bdGetString((int)WebUserFields.Address3));
                base.BrowseTable.SetValue(EvvilixOrderFields.BuyerAddress4, WebUser.bdGetString((int)WebUserFields.Address4));
                base.BrowseTable.SetValue(EvvilixOrderFields.BuyerCountry,  WebUser.bdGetString((int)WebUserFields.Country));
                base.BrowseTable.SetValue(EvvilixOrderFields.BuyerZipCode,  WebUser.bdGetString((int)WebUserFields.ZipCode));
                base.BrowseTable.SetValue(EvvilixOrderFields.BuyerPlace,     WebUser.bdGetString((int)WebUserFields.Place));
                base.BrowseTable.SetValue(EvvilixOrderFields.BuyerPhone,    WebUser.bdGetString((int)WebUserFields.Phone));
                base.BrowseTable.SetValue(EvvilixOrderFields.BuyerEmail,    WebUser.bdGetString((int)WebUserFields.EmailAddress));
                base.BrowseTable.SetValue(EvvilixOrderFields.BuyerStateRegion,   WebUser.bdGetString((int)WebUserFields.Region));
            }
        }

        /// <summary>
        /// Returns the credit control verdict for this order. With card payment enabled, a
        /// non-empty session attribute OnlyCreditCardAsPayment decides it locally without a
        /// request. Otherwise the service is asked, with the customer number and the customer
        /// total, whenever no verdict is cached. A failed call is logged and leaves None, so the
        /// next call asks again.
        /// </summary>
        private CreditControlCodes _GetCreditControl()
        {
            if (Domain.Site.CreditCardEnabled && !string.IsNullOrEmpty(Domain.MainClass.GetAttribute<string>("session", "OnlyCreditCardAsPayment", null)))
            {
                _creditControlCode = CreditControlCodes.OnlyCreditCardAsPayment;
                return _creditControlCode;
            }

            // Also given anew when the totals are to be worked out again (another order fetched, freight lines changed).
            if (_creditControlCode == CreditControlCodes.None || !_totalPricesCalculated)
            {
                IMessageBody msgBody = new MessageBody();
                msgBody["CustomerNo"] = MainClass.Library.WebUser.bdGetInt((int)WebUserFields.CustomerNo);
                msgBody["CreditCardEnabled"] = Domain.Site.CreditCardEnabled;
                msgBody["OrderTotal"] = base.bdGetDecimal((int)EvvilixOrderFields.TotalCustomerPrice);
                IMessage result = Domain.eShopClient.SendRequestMessage(msgBody, "eShop.Order", "OrderCreditControl", 10000);
                if (result == null)
                {
                    Logging.Log(LogContent.Error, "Credit control call failed. No response from server");
                    _creditControlCode = CreditControlCodes.None;
                }
                else if (result.Head.ErrorCode != 0)
                {
                    Logging.Log(LogContent.Error, "Credit control call failed. ErrorCode: " + result.Head.ErrorCode, result.Head.ErrorMessage);
                    _creditControlCode = CreditControlCodes.None;
                }
                else
                {
                    // The body value is unboxed straight to the enum, so the service must return a
                    // boxed CreditControlCodes or its exact underlying type.
                    _creditControlCode = (CreditControlCodes)result.Body["CreditControl"];
                    Logging.Assert(true, "CreditControlCode: " + _creditControlCode);
                }
            }
            return _creditControlCode;
        }

        /// <summary>
        /// True only when attestation is configured, the web user is flagged to attest orders, and
        /// the customer total exceeds the user's limit. With a limit of 1000, a total of exactly
        /// 1000 needs no attestation but 1000.01 does.
        /// </summary>
        private bool _RequireOrderAttestation()
        {
            if (Domain.Configuration.GeneralConfiguration.OrderAttestation && MainClass.Library.WebUser.bdGetBool((int)WebUserFields.AttestOrdersYesNo))
            {
                double attestLimit = MainClass.Library.WebUser.bdGetDouble((int)WebUserFields.AttestationLimit);
                if (bdGetDouble((int)EvvilixOrderFields.TotalCustomerPrice) > attestLimit)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Names of the browse table columns marked UserDefined by the default branch of
        /// bdPostValue. The list is empty when there is no table.
        /// </summary>
        public List<string> UserDefinedColumns
        {
            get
            {
                List<string> columns = new List<string>();
                if (BrowseTable != null && BrowseTable.Columns != null)
                {
                    columns.AddRange(from DataColumn column in BrowseTable.Columns
                                     where column.ExtendedProperties["UserDefined"] != null
                                     select column.ColumnName);
                }
                return columns;
            }
        }

        /// <summary>
        /// Replaces the order's freight line with one built from the freight article of the order's
        /// freight method. It moves to the first record, which clears the caches, and needs a
        /// positive order number and a freight name. It then looks up the freight, deletes existing
        /// Freight lines and saves a new line with amount 1 priced from the article. Failures are
        /// logged and end the call; a failed line delete sets ErrorValue 2.
        /// </summary>
        public void AddFreightArticle()
        {
            if (bdFetchFirst() == ErrorCodes.NoError)
            {
                // Read after the fetch, so the freight name and order number are those of the
                // first record.
                string freightName = bdGetString((int)EvvilixOrderFields.Freight);
                int evvilixOrderNo = bdGetInt((int)EvvilixOrderFields.EvvilixOrderNo);
                if(evvilixOrderNo > 0 && !string.IsNullOrEmpty(freightName))
                {
                    FreightDataClass freight = ((FreightDataClass)MainClass.GetOrCreateSetDataClass("freight", "session", "freight"));
                    // The session freight class is requeried only when it holds a different
                    // freight, so repeated calls for the same method skip the lookup.
                    if (freight.bdGetString((int)FreightFields.FreightName) != freightName)
                    {
                        freight.bdInitData();
                        freight.bdSetFilterCondition(FreightFields.FreightName, freightName);
                        freight.bdRequeryFilterCondition();
                        if (freight.bdFetchFirst() != ErrorCodes.NoError)
                        {
                            Logging.Log(LogContent.Warning, string.Format("Unable to fetch the freight '{0}' referenced by EvvilixOrder '{1}'",freightName, evvilixOrderNo));
                            return;
                        }
                    }
                    // All Freight lines are marked in one pass and then removed by a single
                    // bdDeleteSelection; CustomFreight lines are kept.
                    if (EvvilixOrderLine.bdFetchFirst() == ErrorCodes.NoError)
                    {
                        do
                        {
                            if (EvvilixOrderLine.bdGetInt((int)EvvilixOrderLineFields.EvvilixOrderLineProperty) == (int)EvvilixOrderLinePropertyEnum.Freight)
                                EvvilixOrderLine.bdDeleteRecord();
                        }
                        while (EvvilixOrderLine.bdFetchNext() == ErrorCodes.NoError);
                        // A failed commit returns before any new line is added.
                        if (EvvilixOrderLine.bdDeleteSelection() != ErrorCodes.NoError)
                        {
                            ErrorValue = 2;
                            return;
                        }
                    }
                    // Totals become stale as soon as the old lines are gone, even if adding the
                    // new line fails below.
                    _totalPricesCalculated = false;
                    // The article class is created for this lookup and disposed by the using
                    // block.
                    using(BaseDataClass article = MainClass.CreateDataClass("article"))
                    {
                        string freightArticle = freight.bdGetString((int) FreightFields.ArticleNo);
                        if (!string.IsNullOrEmpty(freightArticle))
                        {
                            // Only an active article with the configured number is accepted. If it
                            // can't be fetched, the old freight lines stay deleted and no new one
                            // is added.
                            article.bdSetFilterCondition(ArticleFields.Active, 1);
                            article.bdSetFilterCondition(ArticleFields.ArticleNo, freightArticle);
                            if (article.bdRequeryFilterCondition() != ErrorCodes.NoError || article.bdFetchFirst() != ErrorCodes.NoError)
                            {
                                Logging.Log(LogContent.Warning, "Unable to fetch the freight article: " + freightArticle);
                                return;
                            }
                        }
                        else
                        {
                            Logging.Log(LogContent.Info, "Freight article is not defined");
                            return;
                        }

                        // The new line copies prices, VAT, text and unit data from the article and
                        // is tied to the order number read above.
                        EvvilixOrderLine.bdInitNewRecord();
                        EvvilixOrderLine.bdSetValue(EvvilixOrderLineFields.EvvilixOrderNo, evvilixOrderNo);
                        EvvilixOrderLine.bdSetValue(EvvilixOrderLineFields.EvvilixOrderLineProperty, (int)EvvilixOrderLinePropertyEnum.Freight);
                        EvvilixOrderLine.bdSetValue(EvvilixOrderLineFields.Amount, 1);
                        EvvilixOrderLine.bdSetValue(EvvilixOrderLineFields.PricingFactor, article.bdGetDouble((int)ArticleFields.PriceFactor));
                        EvvilixOrderLine.bdSetValue(EvvilixOrderLineFields.SalesPriceQuantity, article.bdGetString((int)ArticleFields.AlternativeSQTY));
                        EvvilixOrderLine.bdSetValue(EvvilixOrderLineFields.Price, article.bdGetDouble((int)ArticleFields.NetPrice));
                        EvvilixOrderLine.bdSetValue(EvvilixOrderLineFields.GrossPrice, article.bdGetDouble((int)ArticleFields.GrossPrice));
                        EvvilixOrderLine.bdSetValue(EvvilixOrderLineFields.CustomerPrice, article.bdGetDouble((int)ArticleFields.CustomerNetPrice));
                        EvvilixOrderLine.bdSetValue(EvvilixOrderLineFields.CustomerGrossPrice, article.bdGetDouble((int)ArticleFields.CustomerGrossPrice));
                        EvvilixOrderLine.bdSetValue(EvvilixOrderLineFields.Currency, article.bdGetString((int)ArticleFields.Currency));
                        EvvilixOrderLine.bdSetValue(EvvilixOrderLineFields.VatAmount, article.bdGetDouble((int)ArticleFields.VAT));
                        EvvilixOrderLine.bdSetValue(EvvilixOrderLineFields.CustomerVatAmount, article.bdGetDouble((int)ArticleFields.VATAmount));
                        EvvilixOrderLine.bdSetValue(EvvilixOrderLineFields.ArticleText, article.bdGetString((int)ArticleFields.ArticleName));
                        EvvilixOrderLine.bdSetValue(EvvilixOrderLineFields.ArticleNumber, article.bdGetString((int)ArticleFields.ArticleNo));
                        EvvilixOrderLine.bdSetValue(EvvilixOrderLineFields.Unit, article.bdGetString((int)ArticleFields.SalesUnit));
                        EvvilixOrderLine.bdSetValue(EvvilixOrderLineFields.ConversionFactor, article.bdGetString((int)ArticleFields.SalesConvRate));
                        EvvilixOrderLine.bdSaveRecord();
                    }
                }
                else
                {
                    Logging.Log(LogContent.Warning, "No freight method or invalid evvilix order number");
                    return;
                }
            }
            else
            {
                Logging.Log(LogContent.Warning, "The evvilix order is invalid (no data)");
            }
        }

        /// <summary>
        /// Adds one CustomFreight line with prices given by the caller. The customer prices equal
        /// the given price and gross price, and the pricing factor is 1. Existing freight lines are
        /// left in place. Totals are marked stale first, and the result is whether the save
        /// succeeded.
        /// </summary>
        public bool AddCustomFreight(string articleNo, double price, double grossPrice, double amount, string articleText)
        {
            int evvilixOrderNo = bdGetInt((int)EvvilixOrderFields.EvvilixOrderNo);
            // The line takes the order's currency rather than one from an article.
            string currency = bdGetString((int)EvvilixOrderFields.Currency);

            _totalPricesCalculated = false;
            EvvilixOrderLine.bdInitNewRecord();
            EvvilixOrderLine.bdSetValue(EvvilixOrderLineFields.EvvilixOrderNo, evvilixOrderNo);
            EvvilixOrderLine.bdSetValue(EvvilixOrderLineFields.EvvilixOrderLineProperty, (int)EvvilixOrderLinePropertyEnum.CustomFreight);
            EvvilixOrderLine.bdSetValue(EvvilixOrderLineFields.Amount, amount);
            EvvilixOrderLine.bdSetValue(EvvilixOrderLineFields.PricingFactor, 1);
            EvvilixOrderLine.bdSetValue(EvvilixOrderLineFields.Price, price);
            EvvilixOrderLine.bdSetValue(EvvilixOrderLineFields.GrossPrice, grossPrice);
            EvvilixOrderLine.bdSetValue(EvvilixOrderLineFields.CustomerPrice, price);
            EvvilixOrderLine.bdSetValue(EvvilixOrderLineFields.CustomerGrossPrice, grossPrice);
            EvvilixOrderLine.bdSetValue(EvvilixOrderLineFields.Currency, currency);
            EvvilixOrderLine.bdSetValue(EvvilixOrderLineFields.ArticleText, articleText);
            EvvilixOrderLine.bdSetValue(EvvilixOrderLineFields.ArticleNumber, articleNo);
            return EvvilixOrderLine.bdSaveRecord() == ErrorCodes.NoError;
        }

        /// <summary>
        /// Marks every CustomFreight line with the given article number deleted, then commits with
        /// one bdDeleteSelection. The result is the success of that commit, not whether a line
        /// matched, so it can be true when no line matched. With no lines at all it is false.
        /// Freight lines from AddFreightArticle are never touched.
        /// </summary>
        public bool RemoveCustomFreight(string articleNo)
        {
            bool removed = false;
            if (EvvilixOrderLine.bdFetchFirst() == ErrorCodes.NoError)
            {
                do
                {
                    if(EvvilixOrderLine.bdGetString((int)EvvilixOrderLineFields.ArticleNumber) == articleNo
                        && EvvilixOrderLine.bdGetInt((int)EvvilixOrderLineFields.EvvilixOrderLineProperty) == (int)EvvilixOrderLinePropertyEnum.CustomFreight)
                    {
                        // Totals are marked stale only when a line matches.
                        _totalPricesCalculated = false;
                        EvvilixOrderLine.bdDeleteRecord();
                    }
                }
                while (EvvilixOrderLine.bdFetchNext() == ErrorCodes.NoError);
                removed = (EvvilixOrderLine.bdDeleteSelection() == ErrorCodes.NoError);
            }
            return removed; 
        }

        #endregion
    }
}
