/*
 * Fetches customer values, article values, stock, prices and the show-on-web flag from the ERP by
 * sending request messages through the shop's Fusion client. Every request is routed to a service
 * named from the configured client type via _GetErpService. A missing reply, a non-zero error code
 * or a DBNull value comes back as null. Stock and single-unit prices are kept in the domain cache
 * under keys built from the customer, the article and the settings that change the answer.
 */
using System;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib.Messaging;

namespace Evvilix.eShop.Web.Config
{
  public static class ErpServerCommon
  {
    /// <summary>
    /// Sends the customer number when it is positive and falls back to the contact number; if
    /// neither is positive it returns null without sending a request.
    /// </summary>
    public static object GetActorValue(string columnName, int customerNo, int contactNo)
    {
      MessageBody messageBody = new MessageBody();
      if (customerNo > 0)
        messageBody["CustomerNo"] = (object) customerNo;
      else if (contactNo > 0)
        messageBody["ContactNo"] = (object) contactNo;
      else
        return (object) null;
      messageBody["ColumnName"] = (object) columnName;
      IMessage message = ((FusionClient) Domain.eShopClient).SendRequestMessage((IMessageBody) messageBody, ErpServerCommon._GetErpService("Customer"), "GetActorValue", 3000);
      if (message == null || message.Head.ErrorCode != 0)
        return (object) null;
      object obj = message.Body["DataValue"];
      // The ERP reports an empty column as DBNull, and callers get null instead.
      if (obj == DBNull.Value)
        obj = (object) null;
      return obj;
    }

    /// <summary>
    /// Passes -1 as the show-on-web value, where the other overload sends 1 for true and 0 for
    /// false.
    /// </summary>
    public static object GetArticleValue(string columnName, string articleNumber)
    {
      return ErpServerCommon._GetArticleValue(columnName, articleNumber, -1);
    }

    public static object GetArticleValue(string columnName, string articleNumber, bool showOnWeb)
    {
      return ErpServerCommon._GetArticleValue(columnName, articleNumber, showOnWeb ? 1 : 0);
    }

    /// <summary>
    /// Returns null for an empty article number. A contact user that has a parent is looked up with
    /// the parent's customer number, so all contacts of one customer share cache entries.
    /// </summary>
    public static ArticleStock GetStock(string articleNo)
    {
      if (string.IsNullOrEmpty(articleNo))
        return (ArticleStock) null;
      int customerNo;
      WebUserDataClass webUser = (WebUserDataClass) Domain.MainClass.Library.WebUser;
      if (webUser.IsContact && webUser.HasParent)
        customerNo = ((BaseDataClass) webUser.WebUserParent).bdGetInt(1313);
      else
        customerNo = ((BaseDataClass) webUser).bdGetInt(1313);
      string excludeStockNo = Domain.Configuration.BusinessIntegration.ExcludeStockNo;
      // For example, customer 42, article "A1" and excluded stock "9" give "__stock_42|A1|9".
      string key = string.Format("__stock_{0}|{1}|{2}", (object) customerNo, (object) articleNo, (object) excludeStockNo);
      object obj = Domain.Cache[key];
      if (obj != null)
        return obj as ArticleStock;
      IMessageBody input = (IMessageBody) new MessageBody();
      ArticleStock stock = new ArticleStock(articleNo, customerNo, excludeStockNo);
      input["Stock"] = (object) stock;
      IMessage message = ((FusionClient) Domain.eShopClient).SendRequestMessage(input, ErpServerCommon._GetErpService("Article"), "GetStock", 60000);
      // A null reply returns null and caches nothing. The result is cached even when the reply's
      // "Stock" entry is not an ArticleStock.
      if (message != null)
      {
        stock = message.Body["Stock"] as ArticleStock;
        // The entry expires at a fixed time, CacheStockLifeTime seconds after the insert; for
        // example, 60 gives one minute.
        TimeSpan slidingLifetime = TimeSpan.FromSeconds((double) Domain.Configuration.GeneralConfiguration.CacheStockLifeTime);
        Domain.Cache.Insert(key, (object) stock, DateTime.Now.Add(slidingLifetime), Evvilix.Sys.Lib.Collection.Cache.ZCacheItemPriority.Normal);
      }
      else
        return (ArticleStock) null;
      return stock;
    }

    /// <summary>
    /// Looks up one article's price for the current user, with contacts priced through their parent
    /// customer as in GetStock. Only a quantity of exactly 1 reads from or writes to the cache,
    /// because the key holds no quantity.
    /// </summary>
    public static ArticlePrice GetAgreedPrice(string articleNo, Decimal quantity, bool bonusValue)
    {
      if (string.IsNullOrEmpty(articleNo))
        return (ArticlePrice) null;
      WebUserDataClass webUser = (WebUserDataClass) Domain.MainClass.Library.WebUser;
      int customerNo;
      string zipCode;
      if (webUser.IsContact && webUser.HasParent)
      {
        customerNo = ((BaseDataClass) webUser.WebUserParent).bdGetInt(1313);
        zipCode = ((BaseDataClass) webUser.WebUserParent).bdGetString(1326);
      }
      else
      {
        customerNo = ((BaseDataClass) webUser).bdGetInt(1313);
        zipCode = ((BaseDataClass) webUser).bdGetString(1326);
      }
      PriceCalculationMethod calculationMethod = Domain.MainClass.Library.IsGuest ? Domain.Configuration.GeneralConfiguration.GuestUserPriceMethod : PriceCalculationMethod.Gross;
      // The zip code is part of the key only for GalbemexBusiness, so zip-dependent prices there
      // don't mix. Other client types share one entry per customer, article, bonus flag and price
      // method.
      string key = Domain.Configuration.GeneralConfiguration.ClientType == ErpClientType.GalbemexBusiness ? string.Format("__articlePrice_{0}|{1}|{2}|{3}|{4}", (object) customerNo, (object) articleNo, (object) bonusValue, (object) zipCode, (object) calculationMethod) : string.Format("__articlePrice_{0}|{1}|{2}|{3}", (object) customerNo, (object) articleNo, (object) bonusValue, (object) calculationMethod);
      if (quantity == Decimal.One)
      {
        ArticlePrice articlePrice = Domain.Cache[key] as ArticlePrice;
        if (articlePrice != null)
          return articlePrice;
      }
      ArticlePrice objToConvert = new ArticlePrice(articleNo, customerNo, quantity)
      {
        IsBonus = bonusValue,
        ZipCode = zipCode
      };
      IMessageBody input = (IMessageBody) new MessageBody();
      input["Price"] = (object) objToConvert;
      input["ServiceUrl"] = (object) Domain.Configuration.BusinessIntegration.ServiceUrl;
      // This is the same method value that went into the cache key.
      input["Method"] = (object) (Domain.MainClass.Library.IsGuest ? Domain.Configuration.GeneralConfiguration.GuestUserPriceMethod : PriceCalculationMethod.Gross);
      IMessage message = ((FusionClient) Domain.eShopClient).SendRequestMessage(input, ErpServerCommon._GetErpService("Article"), "GetPrice", 30000);
      if (message != null)
      {
        objToConvert = message.Body["Price"] as ArticlePrice;
      }
      else
        return (ArticlePrice) null;
      if (!(quantity == Decimal.One))
        return objToConvert;
      TimeSpan slidingLifetime = TimeSpan.FromSeconds((double) Domain.Configuration.GeneralConfiguration.CachePriceLifeTime);
      Domain.Cache.Insert(key, (object) objToConvert, DateTime.Now.Add(slidingLifetime), Evvilix.Sys.Lib.Collection.Cache.ZCacheItemPriority.Normal);
      return objToConvert;
    }

    /// <summary>
    /// Sends several prices in one request and returns the reply's "PriceList" dictionary. It
    /// returns null for null input or a null reply and never caches. The values of the input
    /// dictionary are changed in place.
    /// </summary>
    public static System.Collections.IDictionary GetAgreedPrice(System.Collections.IDictionary input)
    {
      if (input != null)
      {
        WebUserDataClass webUser = (WebUserDataClass) Domain.MainClass.Library.WebUser;
        int customerNo;
        string zipCode;
        if (webUser.IsContact && webUser.HasParent)
        {
          customerNo = ((BaseDataClass) webUser.WebUserParent).bdGetInt(1313);
          zipCode = ((BaseDataClass) webUser.WebUserParent).bdGetString(1326);
        }
        else
        {
          customerNo = ((BaseDataClass) webUser).bdGetInt(1313);
          zipCode = ((BaseDataClass) webUser).bdGetString(1326);
        }
        // Each value must be an ArticlePrice, or the cast in the loop throws.
        foreach (ArticlePrice articlePrice in (System.Collections.IEnumerable) input.Values)
        {
          articlePrice.ZipCode = zipCode;
          articlePrice.CustomerNo = customerNo;
        }
        IMessageBody input1 = (IMessageBody) new MessageBody();
        input1["PriceList"] = (object) input;
        input1["ServiceUrl"] = (object) Domain.Configuration.BusinessIntegration.ServiceUrl;
        input1["Method"] = (object) (Domain.MainClass.Library.IsGuest ? Domain.Configuration.GeneralConfiguration.GuestUserPriceMethod : PriceCalculationMethod.Gross);
        IMessage message = ((FusionClient) Domain.eShopClient).SendRequestMessage(input1, ErpServerCommon._GetErpService("Article"), "GetPrice", 90000);
        if (message != null)
          return message.Body["PriceList"] as System.Collections.IDictionary;
      }
      return (System.Collections.IDictionary) null;
    }

    private static string _GetErpService(string internalServiceName)
    {
      // The ERP service name is the client type name without its "Galbemex" prefix plus "."
      // and the internal service name, e.g. GalbemexBusiness gives "Business.Article".
      return Domain.Configuration.GeneralConfiguration.ClientType.ToString().Substring(8) + (object) '.' + internalServiceName;
    }

    private static object _GetArticleValue(string columnName, string articleNumber, int showOnWeb)
    {
      MessageBody messageBody = new MessageBody();
      messageBody["ColumnName"] = (object) columnName;
      messageBody["Culture"] = (object) Domain.MainClass?.Library?.CurrentCulture;
      messageBody["ArticleNo"] = (object) articleNumber;
      messageBody["ShowOnWeb"] = (object) showOnWeb;
      IMessage message = ((FusionClient) Domain.eShopClient).SendRequestMessage((IMessageBody) messageBody, ErpServerCommon._GetErpService("Article"), "GetArticleValue", 10000);
      if (message == null || message.Head.ErrorCode != 0)
        return (object) null;
      object obj = message.Body["DataValue"];
      if (obj == DBNull.Value)
        obj = (object) null;
      return obj;
    }

    /// <summary>
    /// Only the Business client type asks the ERP. Every other type returns "1" without a request,
    /// and a failed request returns null.
    /// </summary>
    public static string GetShowOnWeb(string articleNo)
    {
      if (Domain.Configuration.GeneralConfiguration.ClientType.ToString().Substring(8).Equals("Business"))
      {
        MessageBody messageBody = new MessageBody();
        messageBody["ProdNo"] = (object) articleNo;
        IMessage message = ((FusionClient) Domain.eShopClient).SendRequestMessage((IMessageBody) messageBody, ErpServerCommon._GetErpService("Article"), "GetArticleShowOnWeb", 100000);
        if (message == null || message.Head.ErrorCode != 0)
          return (string) null;
        return message.Body["ShowOnWeb"].ToString();
      }
      return "1";
    }
  }
}
