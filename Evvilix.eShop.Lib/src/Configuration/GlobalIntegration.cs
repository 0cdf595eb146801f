using System;
using System.Xml.Serialization;

namespace Evvilix.eShop.Lib.Configuration
{
  /// <summary>
  /// GlobalIntegration
  /// </summary>
  [Serializable]
  public class GlobalIntegration : Evvilix.Sys.Lib.IGuidSupport
  {
    private string m_databaseConnection;
    private string m_erpFilePath;
    private string m_vafConnection;
    private string m_articleDocumentsPrefix;

    /// <summary>
    /// Constructor
    /// </summary>
    public GlobalIntegration()
    {
      // The guid is new on every construction and is not written to XML.
      Guid = System.Guid.NewGuid().ToString();
    }

    /// <summary>
    /// Gets/sets the 'marketing artwork folder' connection string.
    /// </summary>
    public string VafConnection
    {
      get { return m_vafConnection; }
      set
      {
        if (value != null) {
          // The value is trimmed, and a value that is empty after trimming is stored as null, so
          // callers only need to check for null. For example, "  " becomes null.
          if ((m_vafConnection = value.Trim()).Length == 0) {
            m_vafConnection = null;
          }
        } else {
          m_vafConnection = null;
        }
      }
    }

    /// <summary>
    /// Gets/sets the back office database connection string, which is used to lookup
    /// data when the webshop is detached from the backoffice.
    /// </summary>
    public string DatabaseConnection
    {
      get { return m_databaseConnection; }
      set
      {
        if (value != null) {
          if ((m_databaseConnection = value.Trim()).Length == 0) {
            m_databaseConnection = null;
          }
        } else {
          m_databaseConnection = null;
        }
      }
    }

    /// <summary>
    /// Gets/Sets the product group level where to add product groups
    /// created by way of an ERP import.
    /// </summary>
    public int IntermediateGroupAdd { get; set; }

    /// <summary>
    /// Gets/Sets the product group level where to add product groups created in
    /// the shop (used in situations when the user is not allowed to add product
    /// groups at the root level).
    /// </summary>
    public int SubGroupAdd { get; set; }

    /// <summary>
    /// Gets/Sets the flag telling whether or not the shop must ignore the product
    /// groups when searching for articles.
    /// </summary>
    public bool IgnoreProductGroupsInArticleSearch { get; set; }

    /// <summary>
    /// Gets/Sets the path where the ERP file is located.
    /// </summary>
    public string ErpFilePath
    {
      get
      {
        return m_erpFilePath;
      }
      set
      {
        if (value != null) {
          if ((m_erpFilePath = value.Trim()).Length == 0) {
            m_erpFilePath = null;
          }
        } else {
          m_erpFilePath = null;
        }
      }
    }

    /// <summary>
    /// Gets/Sets the prefix applied when searching for article documents.
    /// </summary>
    public string ArticleDocumentPrefix
    {
      get { return m_articleDocumentsPrefix; }
      // This property uses SetString instead of the trim-to-null logic of the connection and path
      // properties above.
      set { m_articleDocumentsPrefix = Evvilix.Sys.Lib.Utils.Utilities.SetString(value); }
    }

    #region IGuidSupport Members

    /// <summary>Gets/sets the guid number of the object.</summary>
    [XmlIgnore]
    public string Guid { get; set; }

    /// <summary>
    /// Gets/sets the flag identifying if import profiles should be restricted.
    /// </summary>
    public bool RestrictImportProfiles { get; set; }

    /// <summary>
    /// Returns the object having the given guid number.
    /// </summary>
    /// <param name="guid">The guid number.</param>
    /// <returns>The object, if found, otherwise null.</returns>
    public object GetObjectByGuid(string guid)
    {
      if (Guid != guid) {
        return null;
      }
      return this;
    }
    #endregion
  }
}
