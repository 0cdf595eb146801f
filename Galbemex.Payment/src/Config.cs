/*
 * Gives typed access to sections of the configuration loaded by ConfigCore and defines the
 * payment-provider section schema. Config<T> casts a named section to T and throws
 * ExecuteException when it is absent or of another type; the two-argument constructor runs that
 * check at once. A PspConfigSection holds a required followupUrl element, an optional debug
 * element and a required merchants collection. MerchantCollection keys each Merchant entry by Key.
 * ElementCollection<T> exposes the protected base collection operations as public, typed methods.
 */
namespace Galbemex.Payment
{
  using System.Configuration;
  using Exceptions;

  public abstract class Config<T> : ConfigCore where T : ConfigurationSection
  {
    private readonly string m_section;

    protected Config(string config) : base(config)
    {
    }

    /// <summary>
    /// Calling GetSection right away makes a missing or mistyped section fail construction with
    /// ExecuteException.
    /// </summary>
    protected Config(string config, string section) : base(config)
    {
      m_section = section;
      GetSection();
    }

    /// <summary>
    /// Used by AddSection; the base returns null, and derived classes override it to supply the
    /// section that AddSection registers.
    /// </summary>
    protected virtual ConfigurationSection CreateNewSection()
    {
      return null;
    }

    protected virtual ConfigurationSection CloneSection(string oldName, string newName)
    {
      return null;
    }

    public T GetSection()
    {
      return GetSection(m_section);
    }

    public T GetSection(string section)
    {
      // The as-cast turns a section of another type into null, so it gets the same error as a
      // missing one.
      T configSection = m_configuration.Sections.Get(section) as T;
      if (configSection == null)
      {
        throw new ExecuteException("The <" + section + "> section is not defined in your config file '" + m_config +
                                   "'!");
      }
      return configSection;
    }

    public ConfigurationSectionCollection GetSections()
    {
      return m_configuration.Sections;
    }

    public T AddSection(string section)
    {
      m_configuration.Sections.Add(section, CreateNewSection());
      return GetSection(section);
    }

    public T RemoveSection(string section)
    {
      // Fetching first makes a missing section throw before anything is removed; the removed
      // section object is returned.
      T configSection = GetSection(section);
      m_configuration.Sections.Remove(section);
      return configSection;
    }

    public T CloneSection(string oldName, string newName, bool deleteOld = false)
    {
      // The (T) cast throws InvalidCastException if an override returns a section of another type.
      T configSection = (T) CloneSection(oldName, newName);
      if (deleteOld)
      {
        m_configuration.Sections.Remove(oldName);
      }
      return configSection;
    }
  }

  public abstract class PspConfigSection : ConfigurationSection
  {
    private const string DEBUG = "debug";
    private const string FOLLOWUPURL = "followupUrl";
    private const string MERCHANTS = "merchants";

    [ConfigurationProperty(FOLLOWUPURL, IsRequired = true)]
    public Element FollowupUrl
    {
      get { return (Element) this[FOLLOWUPURL]; }
      set { this[FOLLOWUPURL] = value; }
    }

    [ConfigurationProperty(DEBUG, IsRequired = false)]
    public Element Debug
    {
      get { return (Element) this[DEBUG]; }
      set { this[DEBUG] = value; }
    }

    [ConfigurationProperty(MERCHANTS, IsRequired = true)]
    public MerchantCollection Merchants
    {
      get { return (MerchantCollection) this[MERCHANTS]; }
      set { this[MERCHANTS] = value; }
    }

    /// <summary>
    /// Copies Disabled, Id and Currency into a new Merchant, whose constructor gives it a fresh
    /// GUID key, so the copy sits next to the original under a different key. The original is
    /// removed only when deleteOldMerchant is true.
    /// </summary>
    public void CloneMerchant(string merchantKey, bool deleteOldMerchant = false)
    {
      Merchant merchant = Merchants[merchantKey];
      Merchant clone = new Merchant
      {
        Disabled = merchant.Disabled,
        Id = merchant.Id,
        Currency = merchant.Currency
      };
      Merchants.Add(clone);
      if (deleteOldMerchant)
      {
        Merchants.Remove(merchantKey);
      }
    }
  }

  public class Element : ConfigurationElement
  {
    private const string VALUE = "value";

    [ConfigurationProperty(VALUE, IsRequired = true)]
    public string Value
    {
      get { return (string) this[VALUE]; }
      set { this[VALUE] = value; }
    }
  }

  public class Merchant : ConfigurationElement
  {
    private const string CURRENCY = "currency";
    private const string DISABLED = "disabled";
    private const string ID = "id";
    private const string KEY = "key";

    /// <summary>
    /// Each new element gets a 32-hex-digit GUID key (the "N" format has no hyphens); a key
    /// attribute read from the file replaces it.
    /// </summary>
    public Merchant()
    {
      Key = System.Guid.NewGuid().ToString("N");
    }

    [ConfigurationProperty(KEY, IsRequired = true, IsKey = true)]
    public string Key
    {
      get { return (string) this[KEY]; }
      set { this[KEY] = value; }
    }

    [ConfigurationProperty(CURRENCY, IsRequired = true)]
    public string Currency
    {
      get { return (string) this[CURRENCY]; }
      set { this[CURRENCY] = value; }
    }

    [ConfigurationProperty(ID, IsRequired = true)]
    public string Id
    {
      get { return (string) this[ID]; }
      set { this[ID] = value; }
    }

    [ConfigurationProperty(DISABLED, IsRequired = false)]
    public bool Disabled
    {
      get { return (bool) this[DISABLED]; }
      set { this[DISABLED] = value; }
    }
  }

  [ConfigurationCollection(typeof (Merchant), CollectionType = ConfigurationElementCollectionType.AddRemoveClearMap)]
  public class MerchantCollection : ElementCollection<Merchant>
  {
    protected override ConfigurationElement CreateNewElement()
    {
      return new Merchant();
    }

    /// <summary>
    /// Merchants are keyed by Key, which Remove(string) and the string indexer use for lookup.
    /// </summary>
    protected override object GetElementKey(ConfigurationElement element)
    {
      return ((Merchant) element).Key;
    }
  }

  public abstract class ElementCollection<T> : ConfigurationElementCollection where T : ConfigurationElement
  {
    /// <summary>
    /// An empty property set: the collection element declares no attributes of its own.
    /// </summary>
    private readonly ConfigurationPropertyCollection m_properties;

    protected ElementCollection()
    {
      m_properties = new ConfigurationPropertyCollection();
    }

    protected override ConfigurationPropertyCollection Properties
    {
      get { return m_properties; }
    }

    public override ConfigurationElementCollectionType CollectionType
    {
      get { return ConfigurationElementCollectionType.AddRemoveClearMap; }
    }

    public T this[int index]
    {
      get { return (T) BaseGet(index); }
      // Replaces the element at index: any existing one is removed first, then the new one is
      // inserted at the same position.
      set
      {
        if (BaseGet(index) != null)
        {
          BaseRemoveAt(index);
        }
        BaseAdd(index, value);
      }
    }

    /// <summary>
    /// Hides the base string indexer to return T; lookup uses the key that GetElementKey produces.
    /// </summary>
    public new T this[string name]
    {
      get { return (T) BaseGet(name); }
    }

    public void Add(T element)
    {
      BaseAdd(element);
    }

    public void Remove(string key)
    {
      BaseRemove(key);
    }

    /// <summary>
    /// Gets the key through the derived GetElementKey, so it removes whichever entry has that key.
    /// </summary>
    public void Remove(T element)
    {
      BaseRemove(GetElementKey(element));
    }

    public void Clear()
    {
      BaseClear();
    }

    public void RemoveAt(int index)
    {
      BaseRemoveAt(index);
    }

    public string GetKey(int index)
    {
      return (string) BaseGetKey(index);
    }

    /// <summary>
    /// The base returns null; derived collections such as MerchantCollection override both this and
    /// GetElementKey.
    /// </summary>
    protected override ConfigurationElement CreateNewElement()
    {
      return null;
    }

    protected override object GetElementKey(ConfigurationElement element)
    {
      return null;
    }
  }
}
