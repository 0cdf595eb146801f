using System;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.eShop.Lib.Configuration
{
  /// <summary>
  /// BusinessIntegration
  /// </summary>
  [Serializable]
  public class BusinessIntegration : Evvilix.Sys.Lib.IGuidSupport
  {
    /// <summary>
    /// Constructor
    /// </summary>
    public BusinessIntegration()
    {
      // Each instance gets its own guid. The guid is not serialized, so it changes whenever the
      // object is read from XML.
      Guid = System.Guid.NewGuid().ToString();
    }

    /// <summary>
    /// Gets/Sets EDI first alternative communication path.
    /// </summary>
    public string EdiPath0
    {
      get { return m_strEdiPath0; }
      // Every string column or path goes through Utilities.SetString, except DeliveryEmailColumn
      // and UnitAmountField, which store the value exactly as given.
      set { m_strEdiPath0 = Utilities.SetString(value); }
    }

    /// <summary>
    /// Gets/Sets service url
    /// </summary>
    public string ServiceUrl
    {
      get { return m_strServiceUrl; }
      set { m_strServiceUrl = Utilities.SetString(value); }
    }

    /// <summary>
    /// Gets/Sets ERP file path.
    /// </summary>
    public string ErpFilePath
    {
      get { return m_strErpFilePath; }
      set { m_strErpFilePath = Utilities.SetString(value); }
    }

    /// <summary>
    /// Gets/Sets the expression for determing document groups access.
    /// </summary>
    public string DocumentGroupAccess
    {
      get { return m_strDocumentGroupAccess; }
      set { m_strDocumentGroupAccess = Utilities.SetString(value); }
    }

    /// <summary>
    /// Gets/Sets EDI second alternative communication path.
    /// </summary>
    public string EdiPath1
    {
      get { return m_strEdiPath1; }
      set { m_strEdiPath1 = Utilities.SetString(value); }
    }

    /// <summary>
    /// Gets/Sets the stockno's to exclude.
    /// </summary>
    public string ExcludeStockNo
    {
      get { return m_strExcludeStockNo; }
      set { m_strExcludeStockNo = Utilities.SetString(value); }
    }

    /// <summary>
    /// Gets/Sets the column to be used for buyer info.
    /// </summary>
    public string OrderBuyerInfoColumn
    {
      get { return m_strOrderBuyerInfoColumn; }
      set { m_strOrderBuyerInfoColumn = Utilities.SetString(value); }
    }

    /// <summary>
    /// Gets/Sets the column to be used for department info.
    /// </summary>
    public string OrderDepartmentColumn
    {
      get { return m_strOrderDepartmentColumn; }
      set { m_strOrderDepartmentColumn = Utilities.SetString(value); }
    }

    /// <summary>
    /// Gets/Sets the column to be used for buyer info at order line level.
    /// </summary>
    public string OrderLineBuyerInfoColumn
    {
      get { return m_strOrderLineBuyerInfoColumn; }
      set { m_strOrderLineBuyerInfoColumn = Utilities.SetString(value); }
    }

    /// <summary>
    /// Gets/Sets the column to be used for seller info at order line level.
    /// </summary>
    public string OrderLineSellerInfoColumn
    {
      get { return m_strOrderLineSellerInfoColumn; }
      set { m_strOrderLineSellerInfoColumn = Utilities.SetString(value); }
    }

    /// <summary>
    /// Gets/Sets the column to be used for project info.
    /// </summary>
    public string OrderProjectColumn
    {
      get { return m_strOrderProjectColumn; }
      set { m_strOrderProjectColumn = Utilities.SetString(value); }
    }

    /// <summary>
    /// Gets/Sets the column to be used for seller info.
    /// </summary>
    public string OrderSellerInfoColumn
    {
      get { return m_strOrderSellerInfoColumn; }
      set { m_strOrderSellerInfoColumn = Utilities.SetString(value); }
    }

    /// <summary>
    /// Gets/Sets the column to be used for the shoppingcart id.
    /// </summary>
    public string ShoppingCartIdColumn
    {
      get { return m_strShoppingCartIdColumn; }
      set { m_strShoppingCartIdColumn = Utilities.SetString(value); }
    }

    /// <summary>
    /// Gets/Sets the column to be used for
    /// Marketing/campaign tracking purposes (Used during orders).
    /// </summary>
    public string CampaignColumn
    {
      get { return m_strCampaignColumn; }
      set { m_strCampaignColumn = Utilities.SetString(value); }
    }

    /// <summary>
    /// Gets/sets the database connection string.
    /// </summary>
    public string DatabaseConnection
    {
      get { return m_strDatabaseConnection; }
      set { m_strDatabaseConnection = Utilities.SetString(value); }
    }

    /// <summary>
    /// Gets/Sets the type of order.
    /// </summary>
    public int OrderType { get; set; }

    /// <summary>
    /// Gets/Sets the calculation method
    /// for cumulating available stock.
    /// </summary>
    public int StockCalcMethod { get; set; }

    /// <summary>
    /// Gets/Sets a flag telling whether to join delivery and alternative addresses.
    /// </summary>
    public bool JoinDelAlt { get; set; }

    /// <summary>
    /// Gets/Sets a flag telling whether or not to use business units connected to product groups
    /// when shopping.
    /// </summary>
    public bool UseBusinessProductGroup { get; set; }

    /// <summary>
    /// Gets/Sets a flag telling whether or not to use the supplied document order copy.
    /// </summary>
    public bool UseDocumentOrderCopy { get; set; }

    /// <summary>
    /// Gets/Sets the flag telling whether or not to ignore product groups when searching for articles.
    /// </summary>
    public bool IgnoreProductGroupsInArticleSearch { get; set; }

    /// <summary>
    /// XmlSerializer reads a public "&lt;name&gt;Specified" property to decide whether to write the
    /// matching member, so IgnoreProductGroupsInArticleSearch is written only when it is true.
    /// </summary>
    [XmlIgnore]
    public bool IgnoreProductGroupsInArticleSearchSpecified
    {
      // There is no setter, so on reading the flag is set only from its element.
      get { return IgnoreProductGroupsInArticleSearch; }
    }

    #region IGuidSupport Members

    /// <summary>Gets/sets the guid number of the object.</summary>
    [XmlIgnore]
    public string Guid { get; set; }

    /// <summary>
    /// Gets/sets the column to be used for delivery email address identification.
    /// </summary>
    public string DeliveryEmailColumn { get; set; }

    /// <summary>
    /// Gets/sets the column to be used for delivery phone number identafication.
    /// </summary>
    public string DeliveryPhoneColumn
    {
      get { return deliveryPhoneColumn; }
      set { deliveryPhoneColumn = Utilities.SetString(value); }
    }

    /// <summary>
    /// Gets/sets the flag identifying if import profiles should be restricted.
    /// </summary>
    public bool RestrictImportProfiles { get; set; }

    /// <summary>
    /// Gets/sets the unit amount field, which can be: <i>GrossAmount</i>,
    /// <i>NetAmount</i>, or <i>ListPrice</i>.
    /// </summary>
    public string UnitAmountField { get; set; }

    /// <summary>
    /// Returns the object having the given guid number.
    /// </summary>
    /// <param name="guid">The guid number.</param>
    /// <returns>The object, if found, otherwise null.</returns>
    public object GetObjectByGuid(string guid)
    {
      // This object has no children, so only its own guid can match.
      if (Guid != guid) {
        return null;
      }
      return this;
    }
    #endregion

    #region Variables
    private string m_strEdiPath0;
    private string m_strServiceUrl;
    private string m_strErpFilePath;
    private string m_strDocumentGroupAccess;
    private string m_strEdiPath1;
    private string m_strExcludeStockNo;
    private string m_strOrderBuyerInfoColumn;
    private string m_strOrderDepartmentColumn;
    private string m_strOrderLineBuyerInfoColumn;
    private string m_strOrderLineSellerInfoColumn;
    private string m_strOrderProjectColumn;
    private string m_strOrderSellerInfoColumn;
    private string m_strShoppingCartIdColumn;
    private string m_strCampaignColumn;
    private string m_strDatabaseConnection;
    private string deliveryPhoneColumn;
    #endregion
  }
}
