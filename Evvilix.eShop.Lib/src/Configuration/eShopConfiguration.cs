/*
 * Holds the whole shop configuration as one object graph of settings objects and keyed
 * collections, with XML file persistence and a JSON-based deep copy. Every member starts as a new
 * empty instance, and the setters turn null into an empty or default value, so callers can read
 * any member without null checks. Join lays another configuration over this one, and Diff builds
 * what this one holds beyond a base configuration. Both hand the work to each member's own Join or
 * Diff and treat the site named "System.Site" as a template for the other sites. GetObjectByGuid
 * searches the tree by identifier, and some collections are re-sorted lazily on read when they are
 * flagged dirty.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using System.Globalization;

using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Security;
using Evvilix.Sys.Lib.Utils;

using Evvilix.Fusion.Lib;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json;

namespace Evvilix.eShop.Lib.Configuration
{
	/// <summary>
	/// The main <b>eShop</b> configuration.
	/// </summary>
	[Serializable]
	public class eShopConfiguration : Evvilix.Sys.Lib.IGuidSupport
	{
		// Configuration Objects

	  #region Member Variables
	  private BusinessIntegration m_BusinessIntergration = new BusinessIntegration();
    /// <summary>
    /// Every member field starts as a new empty instance, so a newly constructed configuration, or
    /// one deserialized from XML with elements missing, exposes non-null members; the setters below
    /// keep that rule.
    /// </summary>
    private DesignCollection m_Designs = new DesignCollection();
    private DocumentGroupCollection m_DocumentGroups = new DocumentGroupCollection();
    private FontCollection m_Fonts = new FontCollection();
    private FreightCollection m_Freights = new FreightCollection();
    private GeneralConfiguration m_GeneralConfiguration = new GeneralConfiguration();
    private GlobalIntegration m_GlobalIntegration = new GlobalIntegration();
    /// <summary>
    /// Identifier matched by GetObjectByGuid. A new one is generated per instance, and because the
    /// Guid property is excluded from XML, a configuration read from file gets a fresh value rather
    /// than the saved one.
    /// </summary>
    private string m_Guid = System.Guid.NewGuid().ToString();
    private ImageCollection m_Images = new ImageCollection();
    private ImportProfileCollection m_ImportProfiles = new ImportProfileCollection();
    private KeyAttributeCollection m_KeyAttributes = new KeyAttributeCollection();
    private LinkTargetCollection m_LinkTargets = new LinkTargetCollection();
    private ModuleGroupCollection m_ModuleGroups = new ModuleGroupCollection();
    private ModuleCollection m_Modules = new ModuleCollection();
    private OrderStatusCollection m_OrderStatuses = new OrderStatusCollection();
    private ProductGroup m_ProductGroup = new ProductGroup();
    private SearchCollection m_Searches = new SearchCollection();
    private ShowElementCollection m_ShowElements = new ShowElementCollection();
    private ShowWindowConfiguration m_ShowWindowConfiguration = new ShowWindowConfiguration();
    private SiteCollection m_Sites = new SiteCollection();
    private StyleSheetCollection m_StyleSheets = new StyleSheetCollection();
    private TextCollection m_Texts = new TextCollection();
    private UserGroupCollection m_UserGroups = new UserGroupCollection();
    private WebAttributeTypeCollection m_WebAttributeTypes = new WebAttributeTypeCollection();

    #endregion // eof member variables
    /// <summary>
    /// Gets or sets the general configuration.
    /// </summary>
    public GeneralConfiguration GeneralConfiguration
    {
      get
      {
        return m_GeneralConfiguration;
      }
      set
      {
        // A null assignment is replaced by a new default object, so the getter never returns null;
        // ShowWindowConfiguration, BusinessIntegration, GlobalIntegration and ProductGroup below
        // follow the same rule.
        m_GeneralConfiguration = value ?? new GeneralConfiguration();
      }
    }
    /// <summary>
    /// Gets or sets the new windows display configuration.
    /// </summary>
    public ShowWindowConfiguration ShowWindowConfiguration
    {
      get
      {
        return m_ShowWindowConfiguration;
      }
      set
      {
        m_ShowWindowConfiguration = value ?? new ShowWindowConfiguration();
      }
    }
    
    /// <summary>
    /// Gets or sets the business integration settings.
    /// </summary>
    public BusinessIntegration BusinessIntegration
    {
      get
      {
        return m_BusinessIntergration;
      }
      set
      {
        m_BusinessIntergration = value ?? new BusinessIntegration();
      }
    }

    /// <summary>
    /// Gets or sets the global integration settings.
    /// </summary>
    public GlobalIntegration GlobalIntegration
    {
      get
      {
        return m_GlobalIntegration;
      }
      set
      {
        m_GlobalIntegration = value ?? new GlobalIntegration();
      }
    }

    /// <summary>
    /// Gets or sets the product group configuration.
    /// </summary>
    public ProductGroup ProductGroup
    {
      get
      {
        return m_ProductGroup;
      }
      set
      {
        m_ProductGroup = value ?? new ProductGroup();
      }
    }

    /// <summary>
    /// Gets the unique identifier.
    /// </summary>
    /// <value></value>
    [System.Xml.Serialization.XmlIgnore()]
    public string Guid
    {
      get
      {
        return this.m_Guid;
      }
      set
      {
        m_Guid = value;
      }
    }

		/// <summary>
		/// Gets or sets the collection of <see cref="LinkTarget">LinkTarget</see> classes.
		/// </summary>
    [XmlArray(ElementName = "LinkTargets")]
    [XmlArrayItem(typeof(LinkTarget), ElementName = "LinkTarget")]
		public LinkTargetCollection LinkTargets
		{
			get
			{
				return m_LinkTargets;
			}
			set
			{
        // Null does not replace the instance: the existing collection is emptied and kept, so
        // references handed out earlier see it become empty. A non-null value swaps in the new
        // instance, and earlier references keep the old contents. Every collection setter below
        // works the same way.
        if (value == null)
        {
          m_LinkTargets.Clear();
        }
        else
        {
          m_LinkTargets = value;
        }
			}
		}
		/// <summary>
		/// Gets or sets the collection of <see cref="Font">Font</see> classes.
		/// </summary>
    [XmlArray(ElementName = "Fonts")]
    [XmlArrayItem(typeof(Font), ElementName = "Font")]
		public FontCollection Fonts
		{
			get
			{
				return m_Fonts;
			}
			set
			{
        if (value == null)
        {
          m_Fonts.Clear();
        }
        else
        {
          m_Fonts = value;
        }
			}
		}
		/// <summary>
		/// Gets or sets the collection of <see cref="Design">Design</see> classes.
		/// </summary>
    [XmlArray(ElementName = "Designs")]
    [XmlArrayItem(typeof(Design), ElementName = "Design")]
		public DesignCollection Designs
		{
			get
			{
				return m_Designs;
			}
			set
			{
				if (value == null)
        {
          m_Designs.Clear();
        }
        else
        {
          m_Designs = value;
        }
			}
		}
		/// <summary>
		/// Gets or sets the collection of <see cref="StyleSheet">StyleSheet</see> classes.
		/// </summary>
    [XmlArray(ElementName = "StyleSheets")]
    [XmlArrayItem(typeof(StyleSheet), ElementName = "StyleSheet")]
		public StyleSheetCollection StyleSheets
		{
			get
			{
				return m_StyleSheets;
			}
			set
			{
				if (value == null)
        {
          m_StyleSheets.Clear();
        }
        else
        {
          m_StyleSheets = value;
        }
			}
		}
    /// <summary>
    /// Gets or sets the collection of <see cref="UserGroup">UserGroup</see> classes.
    /// </summary>
    [XmlArray(ElementName = "UserGroups")]
    [XmlArrayItem(typeof(UserGroup), ElementName = "UserGroup")]
    public UserGroupCollection UserGroups
    {
	    get
	    {
	    	return m_UserGroups;
	    }
	    set
	    {
	    	if (value == null)
        {
          m_UserGroups.Clear();
        }
        else
        {
          m_UserGroups = value;
        }
        
	    }
    }
		/// <summary>
		/// Gets or sets the collection of <see cref="ImportProfile">ImportProfile</see> classes.
		/// </summary>
    [XmlArray(ElementName = "ImportProfiles")]
    [XmlArrayItem(typeof(ImportProfile), ElementName = "ImportProfile")]
		public ImportProfileCollection ImportProfiles
		{
			get
			{
				return m_ImportProfiles;
			}
			set
			{
				if (value == null)
        {
          m_ImportProfiles.Clear();
        }
        else
        {
          m_ImportProfiles = value;
        }
			}
		}
		/// <summary>
		/// Gets or sets the collection of <see cref="Freight">Freight</see> classes.
		/// </summary>
    [XmlArray(ElementName = "Freights")]
    [XmlArrayItem(typeof(Freight), ElementName = "Freight")]
		public FreightCollection Freights
		{
			get
			{
				return m_Freights;
			}
			set
			{
				if (value == null)
        {
          m_Freights.Clear();
        }
        else
        {
          m_Freights = value;
        }
			}
		}
		/// <summary>
		/// Gets or sets the collection of <see cref="WebAttributeType">WebAttributeType</see> classes.
		/// </summary>
    [XmlArray(ElementName = "WebAttributeTypes")]
    [XmlArrayItem(typeof(WebAttributeType), ElementName = "WebAttributeType")]
		public WebAttributeTypeCollection WebAttributeTypes
		{
			get
			{
				return m_WebAttributeTypes;
			}
			set
			{
				if (value == null)
        {
          m_WebAttributeTypes.Clear();
        }
        else
        {
          m_WebAttributeTypes = value;
        }
			}
		}
		/// <summary>
		/// Gets or sets the collection of <see cref="DocumentGroup">DocumentGroup</see> classes.
		/// </summary>
    [XmlArray(ElementName = "DocumentGroups")]
    [XmlArrayItem(typeof(DocumentGroup), ElementName = "DocumentGroup")]
		public DocumentGroupCollection DocumentGroups
		{
			get
			{
				return m_DocumentGroups;
			}
			set
			{
				if (value == null)
        {
          m_DocumentGroups.Clear();
        }
        else
        {
          m_DocumentGroups = value;
        }
			}
		}
    /// <summary>
    /// Gets or sets the collection of <see cref="ModuleGroup">ModuleGroup</see> classes.
    /// </summary>
    [XmlArray(ElementName = "ModuleGroups")]
    [XmlArrayItem(typeof(ModuleGroup), ElementName = "ModuleGroup")]
    public ModuleGroupCollection ModuleGroups
    {
      get
      {
        return m_ModuleGroups;
      }
      set
      {
        if (value == null)
        {
          m_ModuleGroups.Clear();
        }
        else
        {
          m_ModuleGroups = value;
        }
      }
    }
    /// <summary>
    /// Gets or sets the collection of <see cref="OrderStatus">OrderStatus</see> classes.
    /// </summary>
    [XmlArray(ElementName = "OrderStatuses")]
    [XmlArrayItem(typeof(OrderStatus), ElementName = "OrderStatus")]
    public OrderStatusCollection OrderStatuses
    {
      get
      {
        // Sorting is deferred: the collection is re-sorted by key only when it reports itself
        // dirty, and the flag is cleared so later reads skip the sort until something marks it
        // dirty again. KeyAttributes and Texts do the same.
        if (m_OrderStatuses.IsDirty)
        {
          m_OrderStatuses.SortKey();
          m_OrderStatuses.IsDirty = false;
        }
        return m_OrderStatuses;
      }
      set
      {
        if (value == null)
        {
          m_OrderStatuses.Clear();
        }
        else
        {
          m_OrderStatuses = value;
          // A newly assigned collection is sorted at once and marked clean, so the first read does
          // not sort it again.
          m_OrderStatuses.SortKey();
          m_OrderStatuses.IsDirty = false;
        }
      }
    }
    /// <summary>
    /// Gets or sets the collection of <see cref="Image">Image</see> classes.
    /// </summary>
    [XmlArray(ElementName = "Images")]
    [XmlArrayItem(typeof(Image), ElementName = "Image")]
    public ImageCollection Images
    {
      get
      {
        return m_Images;
      }
      set
      {
        if (value == null)
        {
          m_Images.Clear();
        }
        else
        {
          m_Images = value;
        }
      }
    }
    /// <summary>
    /// Gets or sets the collection of <see cref="KeyAttribute">KeyAttribute</see> classes.
    /// </summary>
    [XmlArray(ElementName = "KeyAttributes")]
    [XmlArrayItem(typeof(KeyAttribute), ElementName = "KeyAttribute")]
    public KeyAttributeCollection KeyAttributes
    {
      get
      {
        if (m_KeyAttributes.IsDirty)
        {
          m_KeyAttributes.SortKey();
          m_KeyAttributes.IsDirty = false;
        }
        return m_KeyAttributes;
      }
      set
      {
        if (value == null)
        {
          m_KeyAttributes.Clear();
        }
        else
        {
          m_KeyAttributes = value;
          m_KeyAttributes.SortKey();
          m_KeyAttributes.IsDirty = false;
        }
      }
    }
    /// <summary>
    /// Gets or sets the collection of <see cref="Text">Text</see> classes.
    /// </summary>
    [XmlArray(ElementName = "Texts")]
    [XmlArrayItem(typeof(Text), ElementName = "Text")]
    public TextCollection Texts
    {
      get
      {
        if (m_Texts.IsDirty)
        {
          m_Texts.SortKey();
          m_Texts.IsDirty = false;
        }
        return m_Texts;
      }
      set
      {
        if (value == null)
        {
          m_Texts.Clear();
        }
        else
        {
          m_Texts = value;
          m_Texts.SortKey();
          m_Texts.IsDirty = false;
        }
      }
    }
    /// <summary>
    /// Gets or sets the collection of <see cref="Site">Site</see> classes.
    /// </summary>
    [XmlArray(ElementName = "Sites")]
    [XmlArrayItem(typeof(Site), ElementName = "Site")]
    public SiteCollection Sites
    {
      get
      {
        return m_Sites;
      }
      set
      {
        if (value == null)
        {
          m_Sites.Clear();
        }
        else
        {
          m_Sites = value;
        }
      }
    }
    /// <summary>
    /// Gets or sets the collection of <see cref="Module">Module</see> classes.
    /// </summary>
    [XmlArray(ElementName = "Modules")]
    [XmlArrayItem(typeof(Module), ElementName = "Module")]
    public ModuleCollection Modules
    {
      get
      {
        if (m_Modules.IsDirty)
        {
          // Modules are ordered by ModuleComparer rather than by key, both here and in the setter.
          m_Modules.Sort(new ModuleComparer());
          m_Modules.IsDirty = false;
        }
        return m_Modules;
      }
      set
      {
        if (value == null)
        {
          m_Modules.Clear();
        }
        else
        {
          m_Modules = value;
          m_Modules.Sort(new ModuleComparer());
          m_Modules.IsDirty = false;
        }
      }
    }
    /// <summary>
    /// Gets or sets the collection of <see cref="Search">Search</see> classes.
    /// </summary>
    [XmlArray(ElementName = "Searches")]
    [XmlArrayItem(typeof(Search), ElementName = "Search")]
    public SearchCollection Searches
    {
      get
      {
        return m_Searches;
      }
      set
      {
        if (value == null)
        {
          m_Searches.Clear();
        }
        else
        {
          m_Searches = value;
        }
      }
    }
    /// <summary>
    /// Gets or sets the collection of <see cref="ShowElement">ShowElement</see> classes.
    /// </summary>
    [XmlArray(ElementName = "ShowElements")]
    [XmlArrayItem(typeof(ShowElement), ElementName = "ShowElement")]
    public ShowElementCollection ShowElements
    {
      get
      {
        return m_ShowElements;
      }
      set
      {
        if (value == null)
        {
          m_ShowElements.Clear();
        }
        else
        {
          m_ShowElements = value;
        }
      }
    }
    #region Diff, Join
    /// <summary>
    /// Joins the collections of the argument with the current collections.
    /// </summary>
    /// <param name="joinConfig">Configuration with the collections to overload.</param>
    public void Join(eShopConfiguration joinConfig)
    {
      // joinConfig must not be null; otherwise this first access throws NullReferenceException.
      // General settings are merged through their own Join.
      m_GeneralConfiguration.Join(joinConfig.GeneralConfiguration);
      // These four objects are taken over by reference rather than merged, so afterwards both
      // configurations share the same instances and a change made through one is visible in the
      // other.
      m_BusinessIntergration = joinConfig.m_BusinessIntergration;
      m_GlobalIntegration = joinConfig.m_GlobalIntegration;
      m_ShowWindowConfiguration = joinConfig.m_ShowWindowConfiguration;
      m_ProductGroup = joinConfig.ProductGroup;

      // Each collection merges the other's entries through its own Join, in this fixed order.
      m_LinkTargets.Join(joinConfig.m_LinkTargets);
      m_Fonts.Join(joinConfig.m_Fonts);
      m_Designs.Join(joinConfig.m_Designs);
      m_StyleSheets.Join(joinConfig.m_StyleSheets);
      m_UserGroups.Join(joinConfig.m_UserGroups);
      m_ImportProfiles.Join(joinConfig.m_ImportProfiles);
      m_Freights.Join(joinConfig.m_Freights);
      m_WebAttributeTypes.Join(joinConfig.m_WebAttributeTypes);
      m_DocumentGroups.Join(joinConfig.m_DocumentGroups);
      // Read through the property rather than the field, so joinConfig's collection is sorted
      // first if it is dirty; the same holds for OrderStatuses, Texts and, further down, Modules.
      m_KeyAttributes.Join(joinConfig.KeyAttributes);
      m_OrderStatuses.Join(joinConfig.OrderStatuses);
      m_ModuleGroups.Join(joinConfig.m_ModuleGroups);
      m_Images.Join(joinConfig.m_Images);
      m_Texts.Join(joinConfig.Texts);
      m_Sites.Join(joinConfig.m_Sites);

      // If there is a "System" site, new sites will inherit every attribute from this site
      Site defSite = (Site) m_Sites["System.Site"];
      // Template step, run after the sites have been merged. Each site other than "System.Site" is
      // rebuilt from that site. Example: with sites System.Site, A and B, entry A becomes a copy
      // of System.Site named A with A joined onto it, stored at A's index; B is handled the same
      // way. Without a System.Site entry the merged sites are left as they are.
      if (defSite != null)
      {
        for (int i = 0; i < m_Sites.Count; i++)
        {
          Site vsite = (Site) m_Sites[i];

          // The template itself is skipped so it is never joined onto a copy of itself.
          if (vsite.Name != "System.Site")
          {
            // A separate clone is made per site so no two sites share one template object; the
            // site's own values are then joined onto that copy.
            Site close = defSite.Clone();
            close.Name = vsite.Name;
            close.Join(vsite);
            // Written back by index through the Sites property, which returns this same m_Sites
            // collection, so the loop's count does not change while it runs.
            Sites[i] = close;
          }
        }
      }

      m_Modules.Join(joinConfig.Modules);
      m_Searches.Join(joinConfig.Searches);
      m_ShowElements.Join(joinConfig.m_ShowElements);
    }

    /// <summary>
    /// Builds a new configuration holding what this one adds or changes relative to diffConfig,
    /// which must not be null. The five single settings objects are not diffed; they are copied by
    /// reference, so the result shares them with this configuration.
    /// </summary>
    public eShopConfiguration Diff(eShopConfiguration diffConfig)
    {
      eShopConfiguration close = new eShopConfiguration();
      close.GeneralConfiguration = this.GeneralConfiguration;
      close.BusinessIntegration = this.BusinessIntegration;
      close.GlobalIntegration = this.GlobalIntegration;
      close.ShowWindowConfiguration = this.ShowWindowConfiguration;
      close.ProductGroup = this.ProductGroup;

      // Each collection's Diff result goes through the result's setters; if a Diff returns null,
      // the setter empties the fresh collection instead of storing null.
      close.LinkTargets = this.m_LinkTargets.Diff(diffConfig.LinkTargets);
      close.Fonts = this.m_Fonts.Diff(diffConfig.Fonts);
      close.Designs = this.m_Designs.Diff(diffConfig.Designs);
      close.StyleSheets = this.m_StyleSheets.Diff(diffConfig.StyleSheets);
      close.UserGroups = this.m_UserGroups.Diff(diffConfig.UserGroups);
      close.ImportProfiles = this.m_ImportProfiles.Diff(diffConfig.ImportProfiles);
      close.Freights = this.m_Freights.Diff(diffConfig.Freights);
      close.WebAttributeTypes = this.m_WebAttributeTypes.Diff(diffConfig.WebAttributeTypes);
      close.DocumentGroups = this.m_DocumentGroups.Diff(diffConfig.DocumentGroups);
      // Read through properties, so this configuration's dirty collections are sorted before they
      // are diffed; OrderStatuses, Texts and Modules are handled the same way.
      close.KeyAttributes = this.KeyAttributes.Diff(diffConfig.KeyAttributes);
      close.OrderStatuses = this.OrderStatuses.Diff(diffConfig.OrderStatuses);
      close.ModuleGroups = this.m_ModuleGroups.Diff(diffConfig.ModuleGroups);
      close.Images = this.m_Images.Diff(diffConfig.Images);
      close.Texts = this.Texts.Diff(diffConfig.Texts);
      close.Sites = this.m_Sites.Diff(diffConfig.Sites);

      // Reverse of the template step in Join. The template is taken from diffConfig, and each
      // non-template site of this configuration is diffed against System.Site instead of against
      // the same-named site in diffConfig.
      Site defSite = (Site)diffConfig.m_Sites["System.Site"];
      if (defSite != null)
      {
        // Iterates this configuration's sites, not the result's, so a site found only in
        // diffConfig gets no entry from this loop.
        foreach (Site vsite in this.Sites)
        {
          if (vsite.Name != defSite.Name)
          {
            // Sets the result's entry under the site's name, so the template-relative diff
            // supersedes what the collection-level Diff above produced for that site.
            close.Sites[vsite.Name] = vsite.Diff(defSite);
          }
        }
      }

      close.Modules = this.Modules.Diff(diffConfig.Modules);
      close.Searches = this.m_Searches.Diff(diffConfig.Searches);
      close.ShowElements = this.m_ShowElements.Diff(diffConfig.ShowElements);
      return close;
    }
    #endregion

    public void Init()
    {
      // Only the module collection is initialized here.
      m_Modules.Init();
    }
    /// <summary>
    /// Clones the config using Json-Deserialize/Serialize.
    /// </summary>
    /// <returns></returns>
    public eShopConfiguration Clone()
    {
      // Deep copy by a JSON round trip using the shared settings below. The copy shares no objects
      // with this instance, and anything the serializer does not write reverts to the field
      // defaults in the copy.
      return Newtonsoft.Json.JsonConvert.DeserializeObject<eShopConfiguration>(Newtonsoft.Json.JsonConvert.SerializeObject(this, JsonSerializerSettings), JsonSerializerSettings);
    }
    /// <summary>
    /// Serializes the object to a file.
    /// </summary>
    /// <param name="filePath"></param>
    public void SaveToFile(string filePath)
    {
      // The file is overwritten rather than appended to, and written as UTF-8 with an 8192-byte
      // buffer.
      using (StreamWriter sw = new StreamWriter(filePath, false, System.Text.Encoding.UTF8, 8192))
      {
        XmlSerializer xs = new XmlSerializer(typeof(eShopConfiguration));
        // A single empty qualified name stops the serializer from writing its default xsi and xsd
        // namespace declarations on the root element.
        XmlQualifiedName[] qualifiedNames = new XmlQualifiedName[]
        {
          XmlQualifiedName.Empty
        };
        XmlSerializerNamespaces xns = new XmlSerializerNamespaces(qualifiedNames);
        xs.Serialize(sw, this, xns);
      }
    }
    /// <summary>
    /// Deserialize to an object.
    /// </summary>
    /// <param name="filePath"></param>
    /// <returns></returns>
    public static eShopConfiguration ReadFromFile(string filePath)
    {
      // The encoding is detected from a byte order mark if one is present, otherwise UTF-8 is
      // used, which matches what SaveToFile writes.
      using (StreamReader sr = new StreamReader(filePath, true))
      {
        XmlSerializer xs = new XmlSerializer(typeof(eShopConfiguration));
        // A missing file throws from the StreamReader constructor, and malformed XML surfaces as
        // an InvalidOperationException from XmlSerializer.
        return (eShopConfiguration)xs.Deserialize(sr);
      }
    }
    /// <summary>
    /// Gets the collection/(child) object with the unique identifier.
    /// </summary>
    /// <param name="guid"></param>
    /// <returns></returns>
    public object GetObjectByGuid(string guid)
    {
      // Lookup order: this object first, then each child in a fixed sequence, returning the first
      // non-null hit. If the same identifier occurred in two members, the one searched earlier
      // wins.
      if (m_Guid == guid)
      {
        return this;
      }

      // Children are reached through their properties, so a lookup can re-sort OrderStatuses,
      // KeyAttributes, Texts or Modules if they are dirty.
      object o = GeneralConfiguration.GetObjectByGuid(guid);
      if (o != null)
      {
        return o;
      }

      o = BusinessIntegration.GetObjectByGuid(guid);
      if (o != null)
      {
        return o;
      }

      o = GlobalIntegration.GetObjectByGuid(guid);
      if (o != null)
      {
        return o;
      }

      o = ShowWindowConfiguration.GetObjectByGuid(guid);
      if (o != null)
      {
        return o;
      }

      // Designs is searched before ProductGroup and the remaining collections, an order that
      // differs from the field and property layout.
      o = Designs.GetObjectByGuid(guid);
      if (o != null)
      {
        return o;
      }

      o = ProductGroup.GetObjectByGuid(guid);
      if (o != null)
      {
        return o;
      }

      o = LinkTargets.GetObjectByGuid(guid);
      if (o != null)
      {
        return o;
      }

      o = Fonts.GetObjectByGuid(guid);
      if (o != null)
      {
        return o;
      }

      o = StyleSheets.GetObjectByGuid(guid);
      if (o != null)
      {
        return o;
      }

      o = UserGroups.GetObjectByGuid(guid);
      if (o != null)
      {
        return o;
      }

      o = ImportProfiles.GetObjectByGuid(guid);
      if (o != null)
      {
        return o;
      }

      o = Freights.GetObjectByGuid(guid);
      if (o != null)
      {
        return o;
      }

      o = WebAttributeTypes.GetObjectByGuid(guid);
      if (o != null)
      {
        return o;
      }

      o = DocumentGroups.GetObjectByGuid(guid);
      if (o != null)
      {
        return o;
      }

      o = KeyAttributes.GetObjectByGuid(guid);
      if (o != null)
      {
        return o;
      }

      o = OrderStatuses.GetObjectByGuid(guid);
      if (o != null)
      {
        return o;
      }

      o = ModuleGroups.GetObjectByGuid(guid);
      if (o != null)
      {
        return o;
      }

      o = Images.GetObjectByGuid(guid);
      if (o != null)
      {
        return o;
      }

      o = Texts.GetObjectByGuid(guid);
      if (o != null)
      {
        return o;
      }

      o = Sites.GetObjectByGuid(guid);
      if (o != null)
      {
        return o;
      }

      o = Modules.GetObjectByGuid(guid);
      if (o != null)
      {
        return o;
      }

      o = Searches.GetObjectByGuid(guid);
      if (o != null)
      {
        return o;
      }

      o = ShowElements.GetObjectByGuid(guid);
      if (o != null)
      {
        return o;
      }
        // Reached only when neither this object nor any child owns the identifier.
        return null;
    }

    /// <summary>
    /// Shared by both directions of Clone. Auto type names are written only where the runtime type
    /// differs from the declared type, so derived items keep their type. Replace makes deserialized
    /// members replace the instances made by field initializers instead of appending into them and
    /// duplicating entries. Ignoring nulls leaves those defaults in place, and reference loops are
    /// skipped instead of throwing.
    /// </summary>
    static public readonly Newtonsoft.Json.JsonSerializerSettings JsonSerializerSettings = new Newtonsoft.Json.JsonSerializerSettings()
    {
      TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Auto,
      NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
      Formatting = Newtonsoft.Json.Formatting.Indented,
      ContractResolver = Evvilix.eShop.Lib.Json.ShouldSerializeContractResolver.Instance,
      ObjectCreationHandling = Newtonsoft.Json.ObjectCreationHandling.Replace,
      ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore

    };
  }
}
