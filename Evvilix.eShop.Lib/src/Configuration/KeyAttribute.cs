using System;
using System.Collections;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.eShop.Lib.Configuration
{
  /// <summary>
  /// Compares key attributes by class id and name.
  /// </summary>
  public class KeyAttributeComparer : IComparer
  {
    /// <summary>
    /// Compares two key attributes.
    /// </summary>
    public int Compare(object x, object y)
    {
      KeyAttribute kx = x as KeyAttribute;
      KeyAttribute ky = y as KeyAttribute;
      
      // Nulls sort before any key attribute, and two nulls are equal, so sorting works on
      // collections with empty slots.
      if (kx == null && ky == null) {
        return 0;
      }

      if (kx == null) {
        return -1;
      }

      if (ky == null) {
        return 1;
      }

      // Ordering is by ClassId and then Name, both ignoring case, which matches the parts of
      // Fullname.
      int rv = string.Compare(kx.ClassId, ky.ClassId, true, CultureInfo.InvariantCulture);
      if (rv != 0) {
        return rv;
      }

      return string.Compare(kx.Name, ky.Name, true, CultureInfo.InvariantCulture);
    }
  }

  //---------------------------------------------------------------------------

  /// <summary>
  /// KeyAttribute
  /// </summary>
  [Serializable]
  public class KeyAttribute : IGuidSupport
  {
    /// <summary>Default constructor</summary>
    public KeyAttribute() { }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="name">Name of the key attribute.</param>
    /// <param name="classid">Class associated with the key attribute.</param>
    /// <param name="description">Description.</param>
    public KeyAttribute(string name, string classid, string description)
    {
      // The values pass through the property setters, so the same normalisation applies as in
      // serialization.
      Name = name;
      ClassId = classid;
      Description = description;
    }

    /// <summary>
    /// Gets/sets Description
    /// </summary>
    [XmlText()]
    public string Description
    {
      get { return m_strDescription; }
      set { m_strDescription = Utilities.SetString(value); }
    }

    /// <summary>Gets the full name.</summary>
    [XmlIgnore()]
    public string Fullname
    {
      get
      {
        // Fullname is the collection key. Without a class it is just Name; with one it is
        // "ClassId.Name", for example "Shop.Color".
        return m_strClassId == null ?
          m_strName : string.Format("{0}.{1}", m_strClassId, m_strName);
      }
    }

    /// <summary>
    /// Gets/sets ClassId
    /// </summary>
    [XmlAttribute()]
    public string ClassId
    {
      get { return m_strClassId; }
      set { m_strClassId = Utilities.SetString(value); }
    }

    /// <summary>
    /// Gets/sets Name
    /// </summary>
    [XmlAttribute()]
    public string Name
    {
      get { return m_strName; }
      set { m_strName = Utilities.SetString(value); }
    }

    #region IGuidSupport Members

    /// <summary>Gets/sets the guid number of the object.</summary>
    [XmlIgnore]
    public string Guid
    {
      get { return m_Guid; }
      set { m_Guid = value; }
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Joins this with the submitted keyattribute. This object will override already
    /// set properties in this object.
    /// </summary>
    /// <param name="ka">The object being joined.</param>
    public void Join(KeyAttribute ka)
    {
      if (ka != null) {
        // Only Description merges. Name and ClassId form the key that matched this object, so
        // there is nothing to update there.
        m_strDescription = ka.Description ?? m_strDescription;
      }
    }

    /// <summary>
    /// Substracts the submitted object from this object and returnes the difference.
    /// </summary>
    /// <param name="ka">The object being subtracted.</param>
    /// <returns>The difference.</returns>
    public KeyAttribute Diff(KeyAttribute ka)
    {
      if (ka != null) {
        if (!IsEqual(ka)) {
          KeyAttribute kav = new KeyAttribute();
          
          kav.Name = Name;
          kav.ClassId = ClassId;
          
          // As in ImportProfile.Diff, Description is kept only when it is set and changed. Name,
          // ClassId and Guid are always kept so the difference can be matched back.
          if (Description != null && Description != ka.Description) {
            kav.Description = Description;
          }

          kav.Guid = Guid;

          return kav;
        }

        // Equal objects give null, which KeyAttributeCollection.Diff leaves out.
        return null;
      }

      return Clone();
    }

    /// <summary>
    /// Determines if this object is equal to the submiited object.
    /// </summary>
    /// <param name="obj">The object being tested.</param>
    /// <returns>True if equal, otherwise false.</returns>
    public bool IsEqual(object obj)
    {
      KeyAttribute ka = obj as KeyAttribute;
      if (ka != null &&
        string.Compare(Name, ka.Name, true, CultureInfo.InvariantCulture) == 0 &&
        string.Compare(Description, ka.Description, false, CultureInfo.InvariantCulture) == 0 &&
        string.Compare(ClassId, ka.ClassId, true, CultureInfo.InvariantCulture) == 0) {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Clones this object
    /// </summary>
    /// <returns>A cloned object of this object.</returns>
    public KeyAttribute Clone()
    {
      KeyAttribute ka = new KeyAttribute();

      ka.Name = Name;
      ka.Description = Description;
      ka.ClassId = ClassId;
      ka.Guid = Guid;

      return ka;
    }

    /// <summary>
    /// Returns the object having the given guid number.
    /// </summary>
    /// <param name="guid">The guid number.</param>
    /// <returns>The object, if found, otherwise null.</returns>
    public object GetObjectByGuid(string guid)
    {
      if (guid != Guid) {
        return null;
      }

      return this;
    }
    #endregion

    #region Variables
    private string m_Guid = System.Guid.NewGuid().ToString();
    private string m_strClassId;
    private string m_strDescription;
    private string m_strName;
    #endregion
  }

  //---------------------------------------------------------------------------

  /// <summary>
  /// KeyAttributeCollection
  /// </summary>
  [Serializable]
  public class KeyAttributeCollection : SmartCollection, IGuidSupport
  {
    /// <summary>Default constructor.</summary>
    public KeyAttributeCollection() : base(typeof(KeyAttribute), "Fullname", true, true) { }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="synchronization">Flag telling whether or not to be thread safe.</param>
    public KeyAttributeCollection(bool synchronization) :
      base(typeof(KeyAttribute), "Fullname", true, synchronization) { }

    #region IGuidSupport Members

    /// <summary>Gets/sets the guid number of the collection.</summary>
    [XmlIgnore]
    public string Guid
    {
      get { return m_Guid; }
      set { m_Guid = value; }
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Joins this collection with submitted collection. Object from the submitted
    /// collection overrides objects in this collection.
    /// </summary>
    /// <param name="cc">The collection.</param>
    public void Join(KeyAttributeCollection cc)
    {
      if (cc != null) {
        foreach (KeyAttribute ka in cc) {
          KeyAttribute ka1 = (KeyAttribute)this[ka.Fullname];
          if (ka1 != null) {
            ka1.Join(ka);
          } else {
            // The incoming instance is added without cloning, so it is shared with the source
            // collection.
            Add(ka);
          }
        }
      }
    }

    /// <summary>
    /// Substracts the submitted collection from this collection and returns
    /// the difference.
    /// </summary>
    /// <param name="syscoll">The collection.</param>
    /// <returns>A new collection of the difference.</returns>
    public KeyAttributeCollection Diff(KeyAttributeCollection syscoll)
    {
      if (syscoll != null) {
        KeyAttributeCollection col = new KeyAttributeCollection();
        foreach (KeyAttribute ka in this) {
          KeyAttribute ka1 = (KeyAttribute)syscoll[ka.Fullname];
          if (ka1 != null) {
            KeyAttribute ka2 = ka.Diff(ka1);
            if (ka2 != null) {
              col.Add(ka2);
            }
          } else {
            col.Add(ka.Clone());
          }
        }

        col.Guid = Guid;

        return col;
      } else {
        return Clone();
      }
    }

    /// <summary>
    /// Clones this collection.
    /// </summary>
    /// <returns>A new cloned collection.</returns>
    public new KeyAttributeCollection Clone()
    {
      KeyAttributeCollection col = new KeyAttributeCollection();
      foreach (KeyAttribute ka in this) {
        col.Add(ka.Clone());
      }

      col.Guid = Guid;

      return col;
    }

    /// <summary>
    /// Determines if this collection is equal to the submitted collection.
    /// </summary>
    /// <param name="obj">The collection being tested.</param>
    /// <returns>True if equal, otherwise false.</returns>
    public object IsEqual(object obj)
    {
      KeyAttributeCollection syscoll = obj as KeyAttributeCollection;
      if (syscoll != null && Count == syscoll.Count) {
        foreach (KeyAttribute ka in this) {
          // Counts are equal and every Fullname is matched. A missing key gives null, which
          // IsEqual treats as not equal.
          if (!ka.IsEqual(syscoll[ka.Fullname])) {
            return false;
          }
        }
        return true;
      }

      return false;
    }

    /// <summary>
    /// Returns the object having the given guid number.
    /// </summary>
    /// <param name="guid">The guid number.</param>
    /// <returns>The object, if found, otherwise null.</returns>
    public object GetObjectByGuid(string guid)
    {
      if (Guid == guid) {
        return this;
      }

      foreach (KeyAttribute ka in this) {
        object val = ka.GetObjectByGuid(guid);
        if (val != null) {
          return val;
        }
      }

      return null;
    }
    #endregion

    #region Variables
    private string m_Guid = System.Guid.NewGuid().ToString();
    #endregion
  }
}
