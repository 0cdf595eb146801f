/*
 * Plugs an ERP back end into the shop under a named export contract. It maps the seven ERP table
 * names to component IDs and builds the matching ERP data classes. At logon it loads the contact
 * and customer records for the signed-in web user. To save an order, it copies the shop order and
 * its lines into two browse tables and sends them in a message to the "Global.Order" service.
 * Currency details come from the "Global.Article" service and are cached, so repeated lines in one
 * currency cost a single request.
 */
namespace Evvilix.eShop.Web.Erp
{
  using System;
  using System.Data;
  using Evvilix.eShop.Web.Base;
  using Evvilix.Sys.Lib.Log;
  using System.ComponentModel.Composition;
  using Evvilix.Sys.Lib.Messaging;
  using Evvilix.Sys.Lib.Collection;
  using Evvilix.Sys.Lib.Convert;
  using Evvilix.eShop.Lib;
  using Evvilix.Sys.Lib.Data.Sql;
  using Evvilix.eShop.Web.Config;
  using System.Linq;

  /// <summary>
  /// The MEF export makes this class discoverable as an ErpBaseServer under the contract name given
  /// here, so composition can select it by that name.
  /// </summary>
  [Export("GalbemexGlobal", typeof(ErpBaseServer))]
  public class ErpServer : ErpBaseServer
  {
    public override string ToString()
    {
      return "ErpServer";
    }

    /// <summary>
    /// Loads the contact (for contact users) and the customer into MainClass.Library. Each is set
    /// only when the library slot is still null, so a second call keeps the records already loaded.
    /// </summary>
    public override void OnLogonUser()
    {
      WebUserDataClass webUser;

      webUser = MainClass.Library.WebUser as WebUserDataClass;
      ErrorCodes result;
      int actorNo;
      int departmentNo;
      // A contact user with a parent is served under the parent's customer account. The contact
      // record is fetched from the contact's own numbers, but actor and department are then taken
      // from the parent. The contact's department number only decides whether the contact query
      // runs at all.
      if (webUser.IsContact && webUser.HasParent && MainClass.Library.Contact == null)
      {
        // Contact logon
        int contactNo = webUser.bdGetInt((int)WebUserFields.ContactNo);
        departmentNo = webUser.bdGetInt((int)(WebUserFields.DepartmentNumber));
        // With a zero or negative contact or department number, no contact record is loaded and
        // Library.Contact stays null.
        if (contactNo > 0 && departmentNo > 0)
        {
          BaseDataClass contact = MainClass.CreateDataClass(DataComponents.Contact);
          MainClass.Library.Contact = contact;
          contact.bdSetFilterCondition(ContactFields.ContactNo, contactNo);
          contact.bdRequeryFilterCondition();
          result = contact.bdFetchFirst();
        }
        actorNo = webUser.WebUserParent.bdGetInt((int)WebUserFields.ActorNo);
        departmentNo = webUser.WebUserParent.bdGetInt((int)(WebUserFields.DepartmentNumber));
      }
      else
      {
        // User logon
        actorNo = webUser.bdGetInt((int)WebUserFields.ActorNo);
        departmentNo = webUser.bdGetInt((int)(WebUserFields.DepartmentNumber));
      }


      Logging.Assert(true, "Erp Server - OnLogonUser - CustomerNo: " + actorNo);

      // The customer data class is stored on the library before any query runs. So even when the
      // lookup fails, Library.Customer is non-null and later logons skip this block.
      if (MainClass.Library.Customer == null)
      {
        BaseDataClass customer = MainClass.GetOrCreateSetDataClass(DataComponents.Customer, DataComponents.Session, DataComponents.Customer);
        MainClass.Library.Customer = customer;

        // Both numbers must be positive to query. For example, actorNo 1200 with departmentNo 0
        // skips the query and yields NoData.
        if (actorNo > 0 && departmentNo > 0)
        {
          customer.bdSetFilterCondition(CustomerFields.ActorNo, actorNo);
          customer.bdRequeryFilterCondition();
          result = customer.bdFetchFirst();
        }
        else 
        {
          result = ErrorCodes.NoData;
        }
        Logging.Assert(result != ErrorCodes.NoError, "The customer with actor no " + actorNo + " was not found in ERP System");
      }
    }

    /// <summary>
    /// Claims the seven ERP tables and defers everything else to the base class. NameToComponentId
    /// and GetDataComponent must list the same tables, or a supported name would resolve to a base
    /// component or data class.
    /// </summary>
    public override bool IsSupportedComponent(string component)
    {
      switch (component)
      {
        case TableNames.ArticleTable:
        case TableNames.ContactTable:
        case TableNames.CustomerTable:
        case TableNames.OrderTable:
        case TableNames.ERPDocumentTable:
        case TableNames.OrderLineTable:
        case TableNames.DeliveryAddressTable:
          return true;
      }
      return base.IsSupportedComponent(component);
    }

    /// <summary>
    /// Translates a table name into the component ID that GetDataComponent switches on. Unknown
    /// names go to the base mapping.
    /// </summary>
    protected override ComponentID NameToComponentId(string component)
    {
      ComponentID compId;

      switch (component)
      {
        case TableNames.ArticleTable:
          compId = ComponentID.ArticleComponent;
          break;
        case TableNames.ContactTable:
          compId = ComponentID.ContactComponent;
          break;
        case TableNames.CustomerTable:
          compId = ComponentID.CustomerComponent;
          break;
        case TableNames.OrderTable:
          compId = ComponentID.OrderComponent;
          break;
        case TableNames.ERPDocumentTable:
          compId = ComponentID.ErpDocumentComponent;
          break;
        case TableNames.OrderLineTable:
          compId = ComponentID.OrderLineComponent;
          break;
        case TableNames.DeliveryAddressTable:
          compId = ComponentID.DeliveryAddressComponent;
          break;
        default:
          compId = base.NameToComponentId(component);
          break;
      }
      return compId;
    }

    /// <summary>
    /// Creates a new ERP data class for each request, bound to this server and the component ID.
    /// IDs not handled here are created by the base server.
    /// </summary>
    public override BaseDataClass GetDataComponent(ComponentID compId)
    {
      BaseDataClass dc;

      switch (compId)
      {
        case ComponentID.ArticleComponent:
          dc = new ErpArticleDataClass(this, compId);
          break;
        case ComponentID.ContactComponent:
          dc = new ErpContactDataClass(this, compId);
          break;
        case ComponentID.CustomerComponent:
          dc = new ErpCustomerDataClass(this, compId);
          break;
        case ComponentID.OrderComponent:
          dc = new ErpOrderDataClass(this, compId);
          break;
        case ComponentID.OrderLineComponent:
          dc = new ErpOrderLineDataClass(this, compId);
          break;
        case ComponentID.DeliveryAddressComponent:
          dc = new ErpDeliveryAddressDataClass(this, compId);
          break;
        case ComponentID.ErpDocumentComponent:
          dc = new ErpDocumentDataClass(this, compId);
          break;
        default:
          dc = base.GetDataComponent(compId);
          break;
      }
      return dc;
    }

    /// <summary>
    /// Looks in the domain cache first, under a key built from the prefix and the ISO code. Only on
    /// a miss does it ask the article service, with a 5000 timeout.
    /// </summary>
    public override CurrencyInfo GetCurrencyInfo(string currencyIso)
    {
      CurrencyInfo cInfo = null;
      string key = "__currencyInfo_" + currencyIso; 
      object cachedData = Domain.Cache[key];

      // A cached object that is not a CurrencyInfo gives null here without a new request.
      if (cachedData != null)
      {
        cInfo = cachedData as CurrencyInfo;
      }
      else 
      {
        IMessageBody body = new MessageBody();
        body["Currency"] = currencyIso;
        IMessage response = Domain.eShopClient.SendRequestMessage(body, "Global.Article", Command.GetCurrencyInfo, 5000);
        if (response != null)
        {
          cInfo = response.Body["CurrencyInfo"] as CurrencyInfo;
          // Only non-null results are cached, so a currency the service cannot resolve is
          // requested again on every call.
          if (cInfo != null)
          {
            Domain.Cache.Insert(key, cInfo, CacheObjectLifetime.ErpCurrencyInfo);
          }
        }
      }
      return cInfo;
    }

    public override ErrorCodes SaveOrder(BaseDataClass order, out object orderNumber)
    {   // Attention! Always create a new dataclass to avoid changes to the order if any error when saving in from within this method.
      // Until a response with a body arrives, the out value stays the boxed integer 0. On success
      // it becomes the response's OrderNo cast to string, which is null if that entry is not a
      // string.
      orderNumber = 0;
      EvvilixOrderDataClass dc = order as EvvilixOrderDataClass;
      if (dc != null)
      {	// The input order is a EvvilixOrderDataClass.
        // Move the order data to a browse table to pass it to eShopServer.
        BrowseDataTable galaxyOrder = new BrowseDataTable("Order");
        galaxyOrder.AddNewRow();

        WebUserDataClass webUser = FetchWebUserForOrder(dc);
        if (webUser != null)
        {
          // For a contact user with a parent, the contact's number and name fill the invoice
          // contact fields when those are empty. The user is then switched to the parent, so the
          // customer number and fallback name below come from the parent account.
          if (!webUser.IsCustomer && webUser.HasParent)
          {
            if (galaxyOrder.GetValue(OrderFields.ContactNoInvoice).Convert<int>() == 0 &&
                webUser.bdGetInt((int)WebUserFields.ContactNo) > 0)
            {
              galaxyOrder.SetValue(OrderFields.ContactNoInvoice, webUser.bdGetInt((int)WebUserFields.ContactNo), true);
            }
            if (string.IsNullOrEmpty(galaxyOrder.GetValue(OrderFields.NameContactNoInvoice).Convert<string>()))
            {
              galaxyOrder.SetValue(OrderFields.NameContactNoInvoice, webUser.bdGetString((int)WebUserFields.Name), true);
            }
            webUser = webUser.WebUserParent;
          }
          galaxyOrder.SetValue(OrderFields.CustomerNo, webUser.bdGetInt((int)WebUserFields.ActorNo), true);
          // The order's own customer name wins. The web user's name is used only when the order
          // returns null for that field.
          galaxyOrder.SetValue(OrderFields.CustomerName, order.bdGetString(EvvilixOrderFields.CustomerName) ?? webUser.bdGetString((int)WebUserFields.Name), true);
        }
        else
        {
          Logging.Log(LogContent.Warning, "A webuser cannot be found or doesn't have a customer number assigned. Impossible to save the order in ERP System.");
          return ErrorCodes.InternalGeneralFailure;
        }

        // The freight configuration is keyed by the order's delivery method. The ERP delivery
        // method is written only when a matching freight entry exists; otherwise the field stays
        // unset.
        string deliveryMethod = dc.bdGetString(EvvilixOrderFields.DeliveryMethod);
        if (deliveryMethod != null)
        {
          Evvilix.eShop.Lib.Configuration.Freight availableFreight = Domain.Configuration.Freights[deliveryMethod] as Evvilix.eShop.Lib.Configuration.Freight;
          if (availableFreight != null)
          {
            galaxyOrder.SetValue(OrderFields.DeliveryMethod, availableFreight.DeliveryMethod, true);
          }
        }

        // The notification address takes the first non-empty value among delivery, contact and
        // invoice email. For example, an empty delivery email and a contact email "x" yield "x",
        // which goes into InvoiceEmailAddress below.
        string notificationEmail = dc.bdGetString(EvvilixOrderFields.DeliveryEmail);
        if (string.IsNullOrEmpty(notificationEmail)) notificationEmail = dc.bdGetString(EvvilixOrderFields.ContactEmail);
        if (string.IsNullOrEmpty(notificationEmail)) notificationEmail = dc.bdGetString(EvvilixOrderFields.InvoiceEmail);

        // The order date is the server's local time at save, not a date stored on the shop order.
        galaxyOrder.SetValue(OrderFields.OrderDate, DateTime.Now, true);
        galaxyOrder.SetValue(OrderFields.DeliveryAddress1, dc.bdGetString(EvvilixOrderFields.DeliveryAddress1), true);
        galaxyOrder.SetValue(OrderFields.DeliveryAddress2, dc.bdGetString(EvvilixOrderFields.DeliveryAddress2), true);
        galaxyOrder.SetValue(OrderFields.DeliveryAddress3, dc.bdGetString(EvvilixOrderFields.DeliveryAddress3), true);
        galaxyOrder.SetValue(OrderFields.DeliveryName, dc.bdGetString(EvvilixOrderFields.DeliveryName), true);
        galaxyOrder.SetValue(OrderFields.DeliveryDate, dc.bdGetDateTime(EvvilixOrderFields.DeliveryDate), true);
        galaxyOrder.SetValue(OrderFields.DeliveryCountry, dc.bdGetString(EvvilixOrderFields.DeliveryCountry), true);
        galaxyOrder.SetValue(OrderFields.DeliveryZipCode, dc.bdGetString(EvvilixOrderFields.DeliveryZipCode), true);
        galaxyOrder.SetValue(OrderFields.DeliveryCity, dc.bdGetString(EvvilixOrderFields.DeliveryCity), true);
        galaxyOrder.SetValue(OrderFields.DeliveryPhone, dc.bdGetString(EvvilixOrderFields.DeliveryPhone), true);
        galaxyOrder.SetValue(OrderFields.InvoiceAddress1, dc.bdGetString(EvvilixOrderFields.InvoiceAddress1), true);
        galaxyOrder.SetValue(OrderFields.InvoiceAddress2, dc.bdGetString(EvvilixOrderFields.InvoiceAddress2), true);
        galaxyOrder.SetValue(OrderFields.InvoiceAddress3, dc.bdGetString(EvvilixOrderFields.InvoiceAddress3), true);
        galaxyOrder.SetValue(OrderFields.InvoiceName, dc.bdGetString(EvvilixOrderFields.InvoiceName), true);
        galaxyOrder.SetValue(OrderFields.InvoiceCountry, dc.bdGetString(EvvilixOrderFields.InvoiceCountry), true);
        galaxyOrder.SetValue(OrderFields.InvoiceZipCode, dc.bdGetString(EvvilixOrderFields.InvoiceZipCode), true);
        galaxyOrder.SetValue(OrderFields.InvoiceCity, dc.bdGetString(EvvilixOrderFields.InvoiceCity), true);
        galaxyOrder.SetValue(OrderFields.InvoicePhone, dc.bdGetString(EvvilixOrderFields.InvoicePhone), true);
        galaxyOrder.SetValue(OrderFields.YourRef, dc.bdGetString(EvvilixOrderFields.YourRef), true);
        galaxyOrder.SetValue(OrderFields.OurRef, dc.bdGetString(EvvilixOrderFields.OurRef), true);
        galaxyOrder.SetValue(OrderFields.BuyerNote, dc.bdGetString(EvvilixOrderFields.BuyerNote), true);
        galaxyOrder.SetValue(OrderFields.InvoiceEmailAddress, notificationEmail, true);


        string cardTransactionId = dc.bdGetString(EvvilixOrderFields.CreditCardTransactionId);
        string cardTypeName = dc.bdGetString(EvvilixOrderFields.CreditCardType);
        // Card payment fields are sent only when both a transaction id and a card type are
        // present. Otherwise none of the payment settings in this block are written.
        if (!string.IsNullOrEmpty(cardTransactionId) && !string.IsNullOrEmpty(cardTypeName))
        {
          galaxyOrder.SetValue(OrderFields.CardTransactionId, cardTransactionId, true);
          galaxyOrder.SetValue(OrderFields.CardTypeName, dc.bdGetString(EvvilixOrderFields.CreditCardType), true);
          galaxyOrder.SetValue(OrderFields.CardCompanyCustomerNo, dc.bdGetString(EvvilixOrderFields.CreditCardCustomerNo), true);

          // The the amount consiering the amount reserved and the value of the order
          double reservedAmount = dc.BrowseTable.Rows.Cast<DataRow>().Sum(row => row.GetValue("TotalCustomerLineGrossPrice").Convert<double>());
          double orderTotal = dc.bdGetDouble(EvvilixOrderFields.AmountReserved);
          galaxyOrder.SetValue(OrderFields.CardReservedAmount, Math.Max(reservedAmount, orderTotal), true);
          galaxyOrder.SetValue(OrderFields.CardNo, dc.bdGetString(EvvilixOrderFields.CreditCardVisibleNo), true);

          galaxyOrder.SetValue(OrderFields.TermsOfPayment, dc.bdGetInt(EvvilixOrderFields.PaymentTerm), true);
          // These fixed payment and invoicing values apply only to card-paid orders.
          galaxyOrder.SetValue(OrderFields.PaymentTypeNo, 43, true);
          galaxyOrder.SetValue(OrderFields.EinvoiceYesNo, 0, true);
          galaxyOrder.SetValue(OrderFields.SummaryInvoiceYesNo, 0, true);
          galaxyOrder.SetValue(OrderFields.FreightCostPer, 0, true);
          galaxyOrder.SetValue(OrderFields.AcceptReplacementArticleYesNo, 0, true);
          galaxyOrder.SetValue(OrderFields.NoAutoAdditionsAndDiscountsYesNo, 1, true);
        }

        // The shop's own order number travels as the shopping cart id, so the ERP order can be
        // traced back to the shop order.
        galaxyOrder.SetValue(OrderFields.ShoppingCartID, dc.bdGetString(EvvilixOrderFields.EvvilixOrderNo), true);
        galaxyOrder.SetValue(OrderFields.OrderType, (int)OrderTypes.Order_EShop, true);
        galaxyOrder.SetValue(OrderFields.OrderStatus, (int)ErpOrderStatus.Created, true);
        // User-defined columns are copied by name as strings, so the receiving table uses the same
        // column names as the shop order.
        foreach (string udc in dc.UserDefinedColumns)
        {
          string udcValue = dc[udc].Convert<string>();
          galaxyOrder.SetValue(udc, udcValue, true);
        }

        // Move orderlines to the browse table to ot pass it to eShopServer
        BrowseDataTable galaxyOrderLine = new BrowseDataTable("OrderLine");
        EvvilixOrderLineDataClass zOrderLine = dc.EvvilixOrderLine;
        // The order lines are walked with the data class cursor, using fetch-first then fetch-next
        // until an error code. This moves the line cursor of the order passed in.
        if (zOrderLine != null && zOrderLine.bdFetchFirst() == ErrorCodes.NoError)
        {
          do
          {
            galaxyOrderLine.AddNewRow();
            galaxyOrderLine.SetValue(OrderLineFields.ArticleNo, zOrderLine.bdGetString(EvvilixOrderLineFields.ArticleNumber), true);
            galaxyOrderLine.SetValue("Amount", zOrderLine.bdGetDouble(EvvilixOrderLineFields.Amount), true);
            galaxyOrderLine.SetValue(OrderLineFields.BuyerNote, zOrderLine.bdGetString(EvvilixOrderLineFields.BuyerNote), true);

            // Only dimensional lines carry their own name and customer price. Other lines send
            // article number, amount and note.
            if (zOrderLine.bdGetInt(EvvilixOrderLineFields.LineCategory) == (int)OrderLineCategory.Dimensional)
            {
              galaxyOrderLine.SetValue("Name", zOrderLine.bdGetString(EvvilixOrderLineFields.OrderText), true);
              galaxyOrderLine.SetValue(OrderLineFields.Price, zOrderLine.bdGetDouble(EvvilixOrderLineFields.CustomerPrice), true);
            }

            // Unit quantities are sent only when the configuration supports them and the line has
            // a positive units-per-item value.
            if (Domain.Configuration.GeneralConfiguration.SupportUnitAmount && zOrderLine.bdGetDouble(EvvilixOrderLineFields.UnitPerItem) > 0)
            {
              galaxyOrderLine.SetValue("UnitAmount", zOrderLine.bdGetDouble(EvvilixOrderLineFields.UnitAmount), true);
              galaxyOrderLine.SetValue("UnitNo", zOrderLine.bdGetDouble(EvvilixOrderLineFields.UnitPerItem), true);
            }

            string currIso = zOrderLine.bdGetString(EvvilixOrderLineFields.Currency);
            CurrencyInfo cInfo = GetCurrencyInfo(currIso);
            // The line's currency ISO code becomes the ERP currency number through the cached
            // lookup. A currency that cannot be resolved is sent as 0.
            galaxyOrderLine.SetValue(OrderLineFields.Currency, cInfo != null ? cInfo.CurrencyNumber : 0, true);

            foreach (string udc in zOrderLine.UserDefinedColumns)
            {
              string udcValue = zOrderLine[udc].Convert<string>();
              galaxyOrderLine.SetValue(udc, udcValue, true);
            }
          }
          while (zOrderLine.bdFetchNext() == ErrorCodes.NoError);
        }

        // Send to the eShopServer
        IMessage requestMsg = Domain.eShopClient.CreateRequestMessage("Global.Order", Command.SaveOrder);
        // Guaranteed delivery is requested, and the wait of 150000 is far longer than the currency
        // lookup's 5000.
        requestMsg.Head.GuaranteeDelivery = true;
        requestMsg.Body["Order"] = galaxyOrder.SourceTable;
        requestMsg.Body["OrderLines"] = galaxyOrderLine.SourceTable;
        IMessage responseMsg = Domain.eShopClient.SendRequestMessage(requestMsg, 150000);
        // A missing response and a non-zero error code in the head both map to
        // InternalGeneralFailure. Only a NoError response with a body yields NoError.
        if (responseMsg == null)
        {
          Logging.Log(LogContent.ApplicationServer, "No response from Application Server");
          return ErrorCodes.InternalGeneralFailure;
        }
        else if (responseMsg.Head.ErrorCode != (int)ErrorCodes.NoError)
        {
          Logging.Log(LogContent.ApplicationServer, "Error in response. ErrorCode: " + responseMsg.Head.ErrorCode, responseMsg.Head.ErrorMessage);
          return ErrorCodes.InternalGeneralFailure;
        }
        else if (responseMsg.Body != null)
        {
          orderNumber = responseMsg.Body["OrderNo"] as string;
          return ErrorCodes.NoError;
        }
      }
      // This is also reached when the order is not an EvvilixOrderDataClass, or when the response
      // has a null body.
      return ErrorCodes.InternalGeneralFailure;
    }

    public override DataTable FindArticles(string searchField, string searchValue, int startRecord, int maxRecords)
    {
      // The search is delegated to the static search on the ERP article data class.
      return ErpArticleDataClass.FindArticles(searchField, searchValue, startRecord, maxRecords);
    }

    /// <summary>
    /// Chooses the web user an order belongs to. When the order names a positive web user number
    /// different from the current user's, that user is queried. Otherwise, or when the query finds
    /// nothing, the current library web user is returned. Example: the current user is 5 and the
    /// order says 7, so user 7 is fetched; if the order says 0, user 5 is used.
    /// </summary>
    private WebUserDataClass FetchWebUserForOrder(BaseDataClass zpiderorder)
    {
      int currentUserNo = MainClass.Library.WebUser.bdGetInt((int)WebUserFields.WebuserNo);
      int userNo = zpiderorder.bdGetInt(EvvilixOrderFields.WebUserNo);
      if (userNo > 0 && currentUserNo != userNo)
      {
        WebUserDataClass webuser = Domain.MainClass.PrepareDataClassForTable(TableNames.WebUserTable) as WebUserDataClass;
        // The filter is reset before the new condition is set, so no earlier filter on the
        // prepared data class narrows the lookup.
        webuser.bdResetFilterCondition();
        webuser.bdSetFilterCondition(WebUserFields.WebuserNo, userNo);
        webuser.bdRequeryFilterCondition();
        if (webuser.bdFetchFirst() == ErrorCodes.NoError)
        {
          return webuser;
        }
      }
      return Domain.MainClass.Library.WebUser as WebUserDataClass;
    }
  }
}
