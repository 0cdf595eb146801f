/*
 * Connects the web shop to the Business back end. On logon it loads the contact and customer
 * records for the logged-in web user. It maps nine component names to component IDs and data
 * classes. It fetches currency info and saves orders through request messages sent over
 * Domain.eShopClient. IsSupportedComponent, NameToComponentId and GetDataComponent list the same
 * nine components, and anything they don't list falls through to ErpBaseServer. SaveOrder turns an
 * EvvilixOrderDataClass into one Order row and an OrderLine table, using _FetchWebUserForOrder for
 * the customer number and GetCurrencyInfo for each priced line.
 */
using System;
using System.Text;
using System.Data;
using System.ComponentModel.Composition;

using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Config;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Sys.Lib.Log;

namespace Evvilix.eShop.Web.Business
{
  /// <summary>
  /// The MEF export registers this class under the contract name "GalbemexBusiness" as an
  /// ErpBaseServer, so an importer asking for that name and type receives it.
  /// </summary>
  [Export("GalbemexBusiness", typeof(ErpBaseServer))]
  public class BusinessServer : ErpBaseServer
  {
    public override string ToString()
    {
      return "BusinessServer";
    }

    /// <summary>
    /// Runs the base logon first, so MainClass.Library.WebUser is in place before it is read here.
    /// It then fills Library.Contact and Library.Customer from the web user's numbers, but only
    /// when each is still null.
    /// </summary>
    public override void OnLogonUser()
    {
      // Invoke the super class to LogonUser previous to decode extra info
      base.OnLogonUser();

      ErrorCodes errorCode;
      int customerNo, actorNo;

      // Try to obtain the customer data
      WebUserDataClass webUser = (WebUserDataClass)MainClass.Library.WebUser;
      // Applies only to a contact with a parent web user whose contact record is not yet loaded.
      // Other users, and contacts already loaded, take the else branch and use their own numbers.
      if (webUser.IsContact == true && webUser.HasParent && MainClass.Library.Contact == null)
      {
        // customerNo is read from the web user's ActorNo field and actorNo from its CustomerNo
        // field, and the rest of the method uses them in that sense.
        customerNo = webUser.bdGetInt((int)WebUserFields.ActorNo);
        actorNo = webUser.bdGetInt((int)WebUserFields.CustomerNo);
        // The Contact is not defined, try to get it from the Actor no
        if (customerNo > 0 && actorNo > 0)
        {
          // Library.Contact is assigned before the fetch, so it stays non-null even if no contact
          // matches and this block is skipped on later calls.
          BaseDataClass oContact = MainClass.CreateDataClass("contact");
          MainClass.Library.Contact = oContact;
          // The contact is looked up by ActorNo equal to customerNo, that is, the logged-in user's
          // own ActorNo value, before both numbers are replaced by the parent's.
          oContact.bdSetFilterCondition(ContactFields.ActorNo, customerNo);
          oContact.bdRequeryFilterCondition();
          oContact.bdFetchFirst();
        }
        // If the web user is a contact replace the customer no
        // by the parent number since all the data from business is on customer
        // or chain
        customerNo = webUser.WebUserParent.bdGetInt((int)WebUserFields.ActorNo);
        actorNo = webUser.WebUserParent.bdGetInt((int)WebUserFields.CustomerNo);
      }
      else
      {
        // A plain customer, or a contact without a parent, uses its own ActorNo and CustomerNo
        // fields directly.
        customerNo = webUser.bdGetInt((int)WebUserFields.ActorNo);
        actorNo = webUser.bdGetInt((int)WebUserFields.CustomerNo);
      }

      // An existing customer in the library is kept as is, so the lookup runs once per session
      // unless something else clears Library.Customer.
      if (MainClass.Library.Customer == null)
      {
        // This class will be stored in the session vars, so use 'session' as pool name
        BaseDataClass oCustomer = MainClass.GetOrCreateSetDataClass("customer", "session", "customer");
        // The customer data class is stored before the fetch, so a failed lookup still leaves a
        // non-null Customer and this block won't run again.
        MainClass.Library.Customer = oCustomer;
        if (customerNo > 0 && actorNo > 0)
        {
          // The customer is filtered by CustomerNo equal to actorNo, the value read from a
          // CustomerNo field above.
          oCustomer.bdSetFilterCondition(CustomerFields.CustomerNo, actorNo);
          oCustomer.bdRequeryFilterCondition();
          errorCode = oCustomer.bdFetchFirst();
        }
        else
        {
          // If either number is zero or negative, no query is made. For example, ActorNo 0 gives
          // NoRecordsFound and an error is logged.
          errorCode = ErrorCodes.NoRecordsFound;
        }
        // The error is logged but not raised, and the logon itself still succeeds.
        if (oCustomer == null || errorCode != ErrorCodes.NoError)
        {
          Logging.Log(LogContent.Error, "The customer with ActorNo: " + customerNo.ToString() + " is not defined in Business");
        }
      }
    }

    /// <summary>
    /// Indicates if a component is supported or not by this server.
    /// </summary>
    /// <remarks>The term 'component' is used as is was defined in the old eShop B2B Server.
    /// This is how the old server handled a mapping from a website to a data class. For instance: 'articles' is mapped to WH1650S3 on the business database. 'orders' is maped to OEI200S5</remarks>
    /// <param name="component">A string indicating the component.</param>
    /// <returns></returns>
    public override bool IsSupportedComponent(string component)
    {
      // The string switch is case-sensitive, so "Article" is not matched here and goes to the base
      // class. Adding a component means adding it to this switch, to NameToComponentId and to
      // GetDataComponent.
      switch (component)
      {
        case "article":
          return true;
        case "customer":
          return true;
        case "contact":
          return true;
        case "order":
          return true;
        case "orderline":
          return true;
        case "articlediscount":
          return true;
        case "erpdocument":
          return true;
        case "chaincustomer":
          return true;
        case "deliveryaddress":
          return true;
        default:
          return base.IsSupportedComponent(component);
      }
    }

    protected override ComponentID NameToComponentId(string component)
    {
      // Must stay in step with IsSupportedComponent: a name accepted there but missing here would
      // be resolved by the base class instead.
      switch (component)
      {
        case "article":
          return ComponentID.ArticleComponent;
        case "customer":
          return ComponentID.CustomerComponent;
        case "contact":
          return ComponentID.ContactComponent;
        case "order":
          return ComponentID.OrderComponent;
        case "orderline":
          return ComponentID.OrderLineComponent;
        case "articlediscount":
          return ComponentID.ArticleDiscountComponent;
        case "erpdocument":
          return ComponentID.ErpDocumentComponent;
        case "chaincustomer":
          return ComponentID.ChainCustomerComponent;
        case "deliveryaddress":
          return ComponentID.DeliveryAddressComponent;
        default:
          return base.NameToComponentId(component);
      }
    }

    /// <summary>
    /// Gets an object that holds the component dataclass.
    /// </summary>
    /// <param name="compId">Component to create holder for</param>
    /// <returns>Holder object</returns>
    public override BaseDataClass GetDataComponent(ComponentID compId)
    {
      BaseDataClass oResult;
      // Each call builds a new data class bound to this server and the given ID. Nothing is cached
      // here, so callers that want to reuse one must keep it.
      switch (compId)
      {
        case ComponentID.ArticleComponent:
          oResult = new BusinessArticleDataClass(this, compId);
          break;
        case ComponentID.CustomerComponent:
          oResult = new BusinessCustomerDataClass(this, compId);
          break;
        case ComponentID.ContactComponent:
          oResult = new BusinessContactDataClass(this, compId);
          break;
        case ComponentID.OrderComponent:
          oResult = new BusinessOrderDataClass(this, compId);
          break;
        case ComponentID.OrderLineComponent:
          oResult = new BusinessOrderLineDataClass(this, compId);
          break;
        case ComponentID.ArticleDiscountComponent:
          oResult = new BusinessDiscountDataClass(this, compId);
          break;
        case ComponentID.ChainCustomerComponent:
          oResult = new BusinessChainCustomerDataClass(this, compId);
          break;
        case ComponentID.ErpDocumentComponent:
          oResult = new BusinessDocumentDataClass(this, compId);
          break;
        case ComponentID.DeliveryAddressComponent:
          oResult = new BusinessDeliveryAddressDataClass(this, compId);
          break;
        default:
          oResult = base.GetDataComponent(compId);
          break;
      }
      return oResult;
    }

    #region Public Methods

    /// <summary>
    /// Looks up currency data by ISO code, first in the domain cache and then from the
    /// "Business.Article" service. Only non-null answers are cached.
    /// </summary>
    public override CurrencyInfo GetCurrencyInfo(string currencyIso)
    {
      // A null or empty code returns null without any cache lookup or request.
      if (String.IsNullOrEmpty(currencyIso))
        return null;

      CurrencyInfo oInfo = null;

      // Try to find in the cache
      string key = "__currencyInfo_" + currencyIso;
      // The cache key is the code with a prefix. For example, "EUR" is stored under
      // "__currencyInfo_EUR".
      object temp = Domain.Cache[key];
      if (temp != null)
      {
        // In the cache
        oInfo = temp as CurrencyInfo;
      }
      else
      {
        // Not found, request this information and cache it.
        IMessageBody sendBody = new MessageBody();
        sendBody["Currency"] = currencyIso;
        // Sends a "GetCurrencyInfo" request to "Business.Article", passing 5000 as the timeout
        // argument. A null answer leaves oInfo null and caches nothing.
        IMessage answerMessage = Evvilix.eShop.Web.Base.Domain.eShopClient.SendRequestMessage(sendBody, "Business.Article", "GetCurrencyInfo", 5000);
        if (answerMessage != null)
        {
          // An answer without a CurrencyInfo object is not cached, so the next call for the same
          // code sends the request again.
          oInfo = answerMessage.Body["CurrencyInfo"] as CurrencyInfo;
          if (oInfo != null)
          {
            // Insert in the cache
            Domain.Cache.Insert(key, oInfo, CacheObjectLifetime.ErpCurrencyInfo, Sys.Lib.Collection.Cache.ZCacheItemPriority.High);
          }
        }
      }
      return oInfo;
    }

    /// <summary>
    /// Saves the order in Galbemex Business
    /// </summary>
    /// <param name="order"></param>
    /// <param name="orderNumber"></param>
    /// <returns></returns>
    public override ErrorCodes SaveOrder(BaseDataClass order, out object orderNumber)
    {
      // orderNumber starts at 0 and keeps that value on every error return. Only a successful
      // answer replaces it.
      orderNumber = 0;

      // Any order that is not an EvvilixOrderDataClass skips the conversion and returns
      // DataAccessError, with orderNumber still 0.
      EvvilixOrderDataClass evvilixOrder = order as EvvilixOrderDataClass;
      if (evvilixOrder != null)
      {
        // Create the EDI order info
        BrowseDataTable orderTable = new BrowseDataTable("Order");
        // The Order table holds a single row, and every SetValue below writes into that row.
        orderTable.AddNewRow();

        // Get the CustomerNo: login webuser or if the webuser is a contact his parent
        WebUserDataClass webuser = _FetchWebUserForOrder(evvilixOrder);
        // When a web user is found, its CustomerNo is used and the order's ErpCustomerNo is
        // ignored.
        if (webuser != null)
        {
          // A non-customer web user with a parent, such as a contact, is replaced by the parent,
          // so the order carries the parent's CustomerNo.
          if (webuser.IsCustomer == false && webuser.HasParent == true)
            webuser = webuser.WebUserParent;
          orderTable.SetValue("CustomerNo", webuser.bdGetInt((int)WebUserFields.CustomerNo), true);
        }
        else
        {
          // Check if this is a Web order
          if (evvilixOrder.bdGetInt((int)EvvilixOrderFields.ErpCustomerNo) == 0)
          {
            // The order has no web user and no ErpCustomerNo, so it is not sent at all.
            Logging.Log(LogContent.Error, "A webuser cannot be found or doesn't have a customer number assigned. Impossible to save the order in ERP System.");
            return ErrorCodes.DataAccessError;
          }
          // Set the customer no from the web order
          orderTable.SetValue("CustomerNo", evvilixOrder.bdGetInt((int)EvvilixOrderFields.ErpCustomerNo));
        }
        // Configuration supplies the custom column names, EDI paths and the order type used below.
        BusinessIntegration config = Domain.Configuration.BusinessIntegration;

        // Determine the delivery culture
        string deliveryCulture = order.bdGetString((int)EvvilixOrderFields.DeliveryCulture);
        // An empty delivery culture falls back to the current library culture, and the invoice
        // culture below is handled the same way.
        if (String.IsNullOrEmpty(deliveryCulture))
        {
          deliveryCulture = Domain.MainClass.Library.CurrentCulture;
        }

        // Set the delivery data
        orderTable.SetValue("DeliveryActorNo", order.bdGetString((int)EvvilixOrderFields.DeliveryActorNo), true);
        // The delivery fields are copied as they are, with no check for empty values.
        orderTable.SetValue("DeliveryAddress1", order.bdGetString((int)EvvilixOrderFields.DeliveryAddress1), true);
        orderTable.SetValue("DeliveryAddress2", order.bdGetString((int)EvvilixOrderFields.DeliveryAddress2), true);
        orderTable.SetValue("DeliveryAddress3", order.bdGetString((int)EvvilixOrderFields.DeliveryAddress3), true);
        orderTable.SetValue("DeliveryAddress4", order.bdGetString((int)EvvilixOrderFields.DeliveryAddress4), true);
        orderTable.SetValue("DeliveryCountry", order.bdGetString((int)EvvilixOrderFields.DeliveryCountry), true);
        orderTable.SetValue("DeliveryCulture", deliveryCulture, true);
        orderTable.SetValue("DeliveryName", order.bdGetString((int)EvvilixOrderFields.DeliveryAddressee), true);
        orderTable.SetValue("DeliveryDate", order.bdGetDateTime((int)EvvilixOrderFields.DeliveryDate), true);
        orderTable.SetValue("DeliveryZipCode", order.bdGetString((int)EvvilixOrderFields.DeliveryZipCode), true);
        orderTable.SetValue("DeliveryCity", order.bdGetString((int)EvvilixOrderFields.DeliveryCity), true);
        orderTable.SetValue("DeliveryEmail", order.bdGetString((int)EvvilixOrderFields.DeliveryEmail), true);
        orderTable.SetValue("DeliveryPhone", order.bdGetString((int)EvvilixOrderFields.DeliveryPhone), true);

        // Determine the invoice address
        int invoiceCustomerNo = order.bdGetInt((int)EvvilixOrderFields.InvoiceCustomerNo);
        // A positive InvoiceCustomerNo sends only that number. Otherwise the invoice address
        // fields are sent instead, so the two never appear together from this step.
        if (invoiceCustomerNo > 0)
        {
          orderTable.SetValue("InvoiceCustomerNo", invoiceCustomerNo, true);
        }
        else
        {
          string invoiceCulture = order.bdGetString((int)EvvilixOrderFields.InvoiceCulture);
          if (String.IsNullOrEmpty(invoiceCulture))
          {
            invoiceCulture = Domain.MainClass.Library.CurrentCulture;
          }

          orderTable.SetValue("InvoiceAddress1", order.bdGetString((int)EvvilixOrderFields.InvoiceAddress1), true);
          orderTable.SetValue("InvoiceAddress2", order.bdGetString((int)EvvilixOrderFields.InvoiceAddress2), true);
          orderTable.SetValue("InvoiceAddress3", order.bdGetString((int)EvvilixOrderFields.InvoiceAddress3), true);
          orderTable.SetValue("InvoiceAddress4", order.bdGetString((int)EvvilixOrderFields.InvoiceAddress4), true);
          orderTable.SetValue("InvoiceCountry", order.bdGetString((int)EvvilixOrderFields.InvoiceCountry), true);
          orderTable.SetValue("InvoiceCulture", invoiceCulture, true);
          orderTable.SetValue("InvoiceName", order.bdGetString((int)EvvilixOrderFields.InvoiceAddressee), true);
          orderTable.SetValue("InvoiceZipCode", order.bdGetString((int)EvvilixOrderFields.InvoiceZipCode), true);
          orderTable.SetValue("InvoiceCity", order.bdGetString((int)EvvilixOrderFields.InvoiceCity), true);
          orderTable.SetValue("InvoiceEmail", order.bdGetString((int)EvvilixOrderFields.InvoiceEmail), true);
        }

        orderTable.SetValue("Label", order.bdGetString((int)EvvilixOrderFields.Label), true);
        // OurRef takes the order's YourRef field and YourRef takes its RefName field.
        orderTable.SetValue("OurRef", order.bdGetString((int)EvvilixOrderFields.YourRef), true);
        orderTable.SetValue("YourRef", order.bdGetString((int)EvvilixOrderFields.RefName), true);
        orderTable.SetValue("RefContact", order.bdGetInt((int)EvvilixOrderFields.RefActorNo), true);

        orderTable.SetValue("Free1", order.bdGetInt((int)EvvilixOrderFields.Free1), true);
        orderTable.SetValue("Free2", order.bdGetInt((int)EvvilixOrderFields.Free2), true);
        orderTable.SetValue("Free3", order.bdGetInt((int)EvvilixOrderFields.Free3), true);
        orderTable.SetValue("Free4", order.bdGetInt((int)EvvilixOrderFields.Free4), true);

        // The configured order type and TrTp 1 are the defaults, and the credit card branch below
        // may set OrderType again.
        orderTable.SetValue("OrderType", Domain.Configuration.BusinessIntegration.OrderType, true);
        orderTable.SetValue("TrTp", 1, true);

        string ptcode = order.bdGetString((int)EvvilixOrderFields.PaymentTypeCode);
        string cardTypeName = order.bdGetString((int)EvvilixOrderFields.CreditCardType);
        // A payment counts as a credit card payment only when both the payment type code and the
        // card type are non-empty.
        if (!String.IsNullOrEmpty(ptcode) && !String.IsNullOrEmpty(cardTypeName))
        {
          // this is a credit card payment
          orderTable.SetValue("OrderType", 9, true);
          orderTable.SetValue("InvoiceReference", ptcode, true);
          orderTable.SetValue("ContractAmount", order.bdGetDouble((int)EvvilixOrderFields.TransactionAmount), true);
          // Sets InvoiceCustomerNo to the credit card customer number, even when an
          // InvoiceCustomerNo was written above.
          orderTable.SetValue("InvoiceCustomerNo", order.bdGetInt((int)EvvilixOrderFields.CreditCardCustomerNo), true);
          orderTable.SetValue("PaymentMethod", order.bdGetInt((int)EvvilixOrderFields.PaymentMethod), true);
          orderTable.SetValue("TermsOfPayment", order.bdGetInt((int)EvvilixOrderFields.PaymentTerm), true);
          orderTable.SetValue("CardTypeName", order.bdGetString((int)EvvilixOrderFields.CreditCardType), true);
          orderTable.SetValue("CardNo", order.bdGetString((int)EvvilixOrderFields.CreditCardVisibleNo), true);
        }

        // Delivery Method
        string deliveryId = order.bdGetString((int)EvvilixOrderFields.DeliveryId);
        // DeliveryMethod is set only when the DeliveryId maps to a Freight entry in the
        // configuration. Otherwise the column is left unset.
        if (deliveryId != null)
        {
          Freight freight = Domain.Configuration.Freights[deliveryId] as Freight;
          if (freight != null)
          {
            orderTable.SetValue("DeliveryMethod", freight.DeliveryMethod, true);
          }
        }

        // Add the UserDefined columns
        foreach (string udfName in evvilixOrder.UserDefinedColumns)
        {
          // Each user-defined column is copied by name as a string, with null as the default, into
          // a column of the same name.
          string udfValue = order[udfName].Convert<String>(null);
          orderTable.SetValue(udfName, udfValue, true);
        }

        // Get custom defined columns
        if (config.OrderBuyerInfoColumn != null)
          orderTable.SetValue(config.OrderBuyerInfoColumn, order.bdGetString((int)EvvilixOrderFields.BuyerInfo), true);
        // Each custom info column is written only when its name is configured. A null name skips
        // that value entirely.
        if (config.OrderSellerInfoColumn != null)
          orderTable.SetValue(config.OrderSellerInfoColumn, order.bdGetString((int)EvvilixOrderFields.SellerInfo), true);
        if (config.ShoppingCartIdColumn != null)
          orderTable.SetValue(config.ShoppingCartIdColumn, order.bdGetString((int)EvvilixOrderFields.EvvilixOrderNo), true);
        if (config.DeliveryPhoneColumn != null)
          orderTable.SetValue(config.DeliveryPhoneColumn, order.bdGetString((int)EvvilixOrderFields.DeliveryPhone), true);
        if (config.DeliveryEmailColumn != null)
          orderTable.SetValue(config.DeliveryEmailColumn, order.bdGetString((int)EvvilixOrderFields.DeliveryEmail) ?? order.bdGetString((int)EvvilixOrderFields.CardHolderEmail), true);

        // Create the order lines tabel
        BrowseDataTable orderLineTable = new BrowseDataTable("OrderLine");
        // An order without lines, or whose first fetch fails, still sends an empty OrderLine
        // table.
        EvvilixOrderLineDataClass orderLines = evvilixOrder.EvvilixOrderLine;
        if (orderLines != null && orderLines.bdFetchFirst() == ErrorCodes.NoError)
        {
          do
          {
            // MovementSequenceNo is read as a string and converted to int, with 0 as the default
            // when conversion fails.
            int movementSequenceNo = orderLines.bdGetString((int)EvvilixOrderLineFields.MovementSequenceNo).Convert<int>(0);
            int itemNo = orderLines.bdGetInt((int)EvvilixOrderLineFields.ItemNo);
            bool isArticle = (orderLines.bdGetInt((int)EvvilixOrderLineFields.ItemType) == 1);

            // A line is copied when its movement sequence number or item number converts to true,
            // or when its item type is 1. All other lines are skipped.
            if (movementSequenceNo.Convert<bool>(false) ||
                itemNo.Convert<bool>(false) ||
                isArticle)
            {
              orderLineTable.AddNewRow();

              if (config.OrderLineBuyerInfoColumn != null)
                orderLineTable.SetValue(config.OrderLineBuyerInfoColumn, orderLines.bdGetString((int)EvvilixOrderLineFields.ArticleUserDefinedInfo1), true);
              if (config.OrderLineSellerInfoColumn != null)
                orderLineTable.SetValue(config.OrderLineSellerInfoColumn, orderLines.bdGetString((int)EvvilixOrderLineFields.ArticleUserDefinedInfo2), true);

              orderLineTable.SetValue("ArticleNo", orderLines.bdGetString((int)EvvilixOrderLineFields.ArticleNumber), true);
              orderLineTable.SetValue("Description", orderLines.bdGetString((int)EvvilixOrderLineFields.Name), true);
              // Unit data is sent only when unit amounts are enabled and both UnitNo and
              // UnitAmount are positive. For example, UnitNo 3 with UnitAmount 0 sends neither.
              if (Evvilix.eShop.Web.Base.Domain.Configuration.GeneralConfiguration.SupportUnitAmount == true &&
                  orderLines.bdGetInt((int)EvvilixOrderLineFields.UnitNo) > 0 &&
                  orderLines.bdGetDecimal((int)EvvilixOrderLineFields.UnitAmount) > 0)
              {
                orderLineTable.SetValue("UnitNo", orderLines.bdGetInt((int)EvvilixOrderLineFields.UnitNo), true);
                orderLineTable.SetValue("UnitAmount", orderLines.bdGetDecimal((int)EvvilixOrderLineFields.UnitAmount), true);
              }

              string priceCur = orderLines.bdGetString((int)EvvilixOrderLineFields.PriceCur);
              // Item type 2 marks a special price offer, which is priced like the credit card case
              // below.
              bool isSpecialPriceOffer = orderLines.bdGetInt((int)EvvilixOrderLineFields.ItemType) == 2;
              // Article lines (item type 1) always get currency, price and price group columns.
              // ProdPrG2 and ProdTp are fixed values.
              if (isArticle)
              {
                CurrencyInfo currInfo = GetCurrencyInfo(priceCur);
                // An unknown or empty price currency yields currency number 0 rather than an
                // error.
                orderLineTable.SetValue("Currency", currInfo != null ? currInfo.CurrencyNumber : 0, true);
                orderLineTable.SetValue("Price", orderLines.bdGetDouble((int)EvvilixOrderLineFields.CurPriceEx), true);
                orderLineTable.SetValue("ProdPrGr", orderLines.bdGetInt((int)EvvilixOrderLineFields.PriceGroup), true);
                orderLineTable.SetValue("ProdPrG2", 9999, true);
                orderLineTable.SetValue("ProdTp", 1, true);
                orderLineTable.SetValue("ProdPrG3", orderLines.bdGetInt((int)EvvilixOrderLineFields.DiscountGroup), true);
              }
              // Set the price column only if we need it
              else if (!String.IsNullOrEmpty(ptcode) | isSpecialPriceOffer)
              {
                CurrencyInfo currInfo = GetCurrencyInfo(priceCur);
                orderLineTable.SetValue("Currency", currInfo != null ? currInfo.CurrencyNumber : 0, true);
                orderLineTable.SetValue("Price", orderLines.bdGetDouble((int)EvvilixOrderLineFields.CurPriceEx), true);
              }
              // Amount is written for every copied line, whatever its type.
              orderLineTable.SetValue("Amount", orderLines.bdGetDouble((int)EvvilixOrderLineFields.Amount), true);

              // Add the UserDefined columns
              foreach (string udfName in orderLines.UserDefinedColumns)
              {
                string udfValue = orderLines[udfName].Convert<String>(null);
                orderLineTable.SetValue(udfName, udfValue, true);
              }
            }
          }
          while (orderLines.bdFetchNext() == ErrorCodes.NoError);
        }

        // Builds the "SaveOrder" request for "Business.Order". Guaranteed delivery is set on its
        // head before sending.
        IMessage sendMessage = Evvilix.eShop.Web.Base.Domain.eShopClient.CreateRequestMessage("Business.Order", "SaveOrder");
        sendMessage.Head.GuaranteeDelivery = true;
        sendMessage.Body["EdiPath0"] = config.EdiPath0;
        sendMessage.Body["EdiPath1"] = config.EdiPath1;
        sendMessage.Body["Order"] = orderTable.SourceTable;
        sendMessage.Body["OrderLines"] = orderLineTable.SourceTable;
        sendMessage.Body["OrderNo"] = order.bdGetString((int)EvvilixOrderFields.EvvilixOrderNo);
        // 30000 is passed as the timeout argument. A null answer is treated as no response.
        IMessage answerMessage = Domain.eShopClient.SendRequestMessage(sendMessage, 30000);
        if (answerMessage == null)
        {
          Logging.Log(LogContent.Exception, "No response from Application Server");
          return ErrorCodes.DataAccessError;
        }
        else if (answerMessage.Head.ErrorCode != 0)
        {
          // A non-zero error code in the answer head is logged with its message and returned as
          // DataAccessError.
          Logging.Log(LogContent.Exception, "Error in response. ErrorCode: " + answerMessage.Head.ErrorCode, answerMessage.Head.ErrorMessage);
          return ErrorCodes.DataAccessError;
        }

        if (answerMessage.Body != null)
        {
          // The order number is whatever the answer body holds under "OrderNo", or null when that
          // value is not a string.
          orderNumber = answerMessage.Body["OrderNo"] as string;
          return ErrorCodes.NoError;
        }
      }

      // Reached when the order is not an EvvilixOrderDataClass, or when the answer has no body.
      return ErrorCodes.DataAccessError;
    }

    public override DataTable FindArticles(string searchField, string searchValue, int startRecord, int maxRecords)
    {
      // Article search goes straight to the static method on BusinessArticleDataClass, with the
      // same paging arguments.
      return BusinessArticleDataClass.FindArticles(searchField, searchValue, startRecord, maxRecords);
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Picks the web user the order belongs to. This is the order's own WebUserNo user when it
    /// differs from the logged-in one and can be fetched, and otherwise the logged-in user.
    /// </summary>
    private WebUserDataClass _FetchWebUserForOrder(BaseDataClass zpiderorder)
    {
      // Check for a different webuser than the current one
      int loginWebuser = MainClass.Library.WebUser.bdGetInt((int)WebUserFields.WebuserNo);
      int orderWebuser = zpiderorder.bdGetInt((int)EvvilixOrderFields.WebUserNo);
      // An order WebUserNo of 0, or one equal to the logged-in user's number, skips the lookup.
      if (orderWebuser > 0 && loginWebuser != orderWebuser)
      {
        WebUserDataClass webuser = (WebUserDataClass)Evvilix.eShop.Web.Base.Domain.MainClass.PrepareDataClassForTable("webuser");
        // The filter is reset first, so no earlier condition on the prepared web user class
        // narrows this lookup.
        webuser.bdResetFilterCondition();
        webuser.bdSetFilterCondition(WebUserFields.WebuserNo, orderWebuser);
        webuser.bdRequeryFilterCondition();
        if (webuser.bdFetchFirst() == ErrorCodes.NoError)
          return webuser;
      }
      // Falls back to the logged-in web user, which is also used when the other user's fetch
      // fails.
      return (WebUserDataClass)Evvilix.eShop.Web.Base.Domain.MainClass.Library.WebUser;
    }

    #endregion
  }
}
