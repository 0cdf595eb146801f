using System;
using System.Globalization;
using System.Xml.Serialization;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.eShop.Lib.Configuration
{
  /// <summary>
  /// ImportProfile
  /// </summary>
  [Serializable]
  public class ImportProfile : IGuidSupport
  {
    /// <summary>
    /// Constructor
    /// </summary>
    public ImportProfile() { m_strName = m_Guid; }

    /// <summary>
    /// Gets/sets AttestOrders
    /// </summary>
    [XmlAttribute()]
    public bool AttestOrders
    {
      // AttestOrders is not guarded in Join, so a joined profile always overwrites the local
      // value, including with false.
      get { return m_fAttestOrders; }
      set { m_fAttestOrders = value; }
    }

    /// <summary>
    /// Gets/sets EmailMandatory
    /// </summary>
    [XmlAttribute]
    public bool EmailMandatory
    {
      get { return m_fEmailMandatory; }
      set { m_fEmailMandatory = value; }
    }

    /// <summary>
    /// Gets/sets SendLogonInfo
    /// </summary>
    [XmlAttribute()]
    public bool SendLogonInfo
    {
      get { return m_fSendLogonInfo; }
      set { m_fSendLogonInfo = value; }
    }

    /// <summary>
    /// Gets/sets UseCurrentCredentials
    /// </summary>
    [XmlAttribute()]
    public bool UseCurrentCredentials
    {
      get { return m_fUseCurrentCredentials; }
      set { m_fUseCurrentCredentials = value; }
    }

    /// <summary>
    /// Gets/sets Description
    /// </summary>
    [XmlElement()]
    public string Description
    {
      get { return m_strDescription; }
      // Utilities.SetString normalises the incoming text before it is stored; Description, Name
      // and the string properties below all go through it.
      set { m_strDescription = Utilities.SetString(value); }
    }

    /// <summary>
    /// Gets/sets ImportProfileNo
    /// </summary>
    [XmlAttribute()]
    public int ImportProfileNo
    {
      get { return m_nImportProfileNo; }
      set { m_nImportProfileNo = value; }
    }

    /// <summary>
    /// Gets/sets LogonIdType
    /// </summary>
    [XmlAttribute()]
    public LogonIdType LogonIdType
    {
      get { return m_LogonIdType; }
      set { m_LogonIdType = value; }
    }

    /// <summary>
    /// Gets/sets Name
    /// </summary>
    [XmlAttribute()]
    public string Name
    {
      // Name is the lookup key in ImportProfileCollection, and Equals and GetHashCode use it, so
      // renaming a profile that is held in a collection changes where it is found.
      get { return m_strName; }
      set { m_strName = Utilities.SetString(value); }
    }

    /// <summary>
    /// Gets/sets PasswordType.
    /// </summary>
    [XmlAttribute()]
    public PasswordType PasswordType
    {
      get { return m_PasswordType; }
      set { m_PasswordType = value; }
    }

    /// <summary>
    /// Gets/sets Design
    /// </summary>
    [XmlAttribute()]
    public string Design
    {
      get { return m_strDesign; }
      set { m_strDesign = value; }
    }

    /// <summary>
    /// This is the form that reaches XML. The UserGroups attribute carries the group names as one
    /// separated string, and the typed UserGroups property is ignored by the serializer.
    /// </summary>
    [XmlAttribute(AttributeName = "UserGroups")]
    public string UserGroupsAsString
    {
      get { return m_UserGroups.SeparatedString; }
      set
      {
        // A null attribute value empties the existing collection instead of replacing it, so the
        // backing collection is never null.
        if (value != null) {
          m_UserGroups.SeparatedString = value;
        } else {
          m_UserGroups.Clear();
        }
      }
    }

    /// <summary>
    /// Gets/sets UserGroupNames
    /// </summary>
    [XmlIgnore()]
    public UserGroupNameCollection UserGroups
    {
      get { return m_UserGroups; }
      set
      {
        // A null assignment clears the current collection, which keeps m_UserGroups non-null for
        // Join, Diff, Clone and IsEqual.
        if (value != null) {
          m_UserGroups = value;
        } else {
          m_UserGroups.Clear();
        }
      }
    }

    /// <summary>Gets/sets the guid number of the object.</summary>
    [XmlIgnore]
    public string Guid
    {
      get { return m_Guid; }
      set { m_Guid = value; }
    }

    /// <summary>
    /// Joins this with the submitted object. This object overrides already
    /// existing properties in the original object.
    /// </summary>
    /// <param name="ip">The object being joined.</param>
    public void Join(ImportProfile ip)
    {
      if (ip != null) {
        // Zero counts as "not set" for both enums, so a joined profile with the default value
        // keeps the local LogonIdType and PasswordType.
        if (ip.LogonIdType != 0) {
          m_LogonIdType = ip.LogonIdType;
        }

        if (ip.PasswordType != 0) {
          m_PasswordType = ip.PasswordType;
        }

        // Booleans and the profile number have no "not set" state, so they are always taken from
        // the joined object, even when that value is false or 0.
        m_fUseCurrentCredentials = ip.UseCurrentCredentials;
        // Null Description and Design in the joined object mean "not set" and keep the current
        // text.
        m_strDescription = ip.Description ?? m_strDescription;
        m_nImportProfileNo = ip.ImportProfileNo;
        m_fEmailMandatory = ip.EmailMandatory;
        m_fSendLogonInfo = ip.SendLogonInfo;
        m_fAttestOrders = ip.AttestOrders;
        // Groups are merged into the existing collection, not replaced by it.
        m_UserGroups.Join(ip.UserGroups);
        m_strDesign = ip.Design ?? m_strDesign;
      }
    }

    /// <summary>
    /// Removes the properties defined in the submitted object from the
    /// current object and returns the remaining properties. This method will
    /// result in a difference between two objects.
    /// </summary>
    /// <param name="sysobj">The object being subtracted.</param>
    /// <returns>The difference between the two objects.</returns>
    public ImportProfile Diff(ImportProfile sysobj)
    {
      if (sysobj != null) {
        // A null result means "no difference". ImportProfileCollection.Diff depends on this and
        // leaves such profiles out.
        if (IsEqual(sysobj)) {
          return null;
        }

        ImportProfile ip = new ImportProfile();

        // Identity and all value-type fields are always copied, so a non-null diff is a full
        // profile whose strings and groups hold only the differences.
        ip.Guid = Guid;
        ip.Name = Name;
        ip.LogonIdType = LogonIdType;
        ip.PasswordType = PasswordType;
        ip.AttestOrders = AttestOrders;
        ip.SendLogonInfo = SendLogonInfo;
        ip.EmailMandatory = EmailMandatory;
        ip.ImportProfileNo = ImportProfileNo;
        ip.UseCurrentCredentials = UseCurrentCredentials;
        ip.UserGroups = UserGroups.Diff(sysobj.UserGroups);

        // A string is kept only when it is set here and differs from the other object. Otherwise
        // it stays null, which Join reads as "keep the existing value".
        if (Description != null && Description != sysobj.Description) {
          ip.Description = Description;
        }

        if (Design != null && Design != sysobj.Design) {
          ip.Design = Design;
        }

        return ip;
      } else {
        // With nothing to subtract, the whole profile is the difference.
        return Clone();
      }
    }

    /// <summary>
    /// Clones this object.
    /// </summary>
    /// <returns>A cloned object.</returns>
    public ImportProfile Clone()
    {
      ImportProfile ip = new ImportProfile();
      ip.Guid = Guid;
      ip.Name = Name;
      ip.Design = Design;
      ip.Description = Description;
      ip.LogonIdType = LogonIdType;
      ip.PasswordType = PasswordType;
      ip.AttestOrders = AttestOrders;
      ip.SendLogonInfo = SendLogonInfo;
      ip.EmailMandatory = EmailMandatory;
      ip.ImportProfileNo = ImportProfileNo;
      ip.UseCurrentCredentials = UseCurrentCredentials;
      // The groups are cloned so that changes to the copy do not affect this profile.
      ip.UserGroups = UserGroups.Clone();

      return ip;
    }

    /// <summary>
    /// Returns the object having the given guid number.
    /// </summary>
    /// <param name="guid">The guid number.</param>
    /// <returns>The object, if found, otherwise null.</returns>
    public object GetObjectByGuid(string guid)
    {
      // The profile itself is checked first, then its user group names are searched.
      if (Guid == guid) {
        return this;
      }

      return UserGroups.GetObjectByGuid(guid);
    }

    /// <summary>
    /// Determines if this object is equal to the submitted object.
    /// </summary>
    /// <param name="obj">The object being tested.</param>
    /// <returns>True if equal, otherwise false.</returns>
    public bool IsEqual(object obj)
    {
      ImportProfile ip = obj as ImportProfile;
      // Name and Design are compared ignoring case, but Description is compared case-sensitively,
      // so a change in the case of the description counts as a difference.
      if (ip != null &&
        string.Compare(Name, ip.Name, true, CultureInfo.InvariantCulture) == 0 &&
        string.Compare(Description, ip.Description, false, CultureInfo.InvariantCulture) == 0 &&
        ImportProfileNo == ip.ImportProfileNo &&
        LogonIdType == ip.LogonIdType &&
        PasswordType == ip.PasswordType &&
        AttestOrders == ip.AttestOrders &&
        SendLogonInfo == ip.SendLogonInfo &&
        EmailMandatory == ip.EmailMandatory &&
        UseCurrentCredentials == ip.UseCurrentCredentials &&
        string.Compare(Design, ip.Design, true, CultureInfo.InvariantCulture) == 0 &&
        UserGroups.IsEqual(ip.UserGroups)) {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Gets hashcode.
    /// </summary>
    /// <returns>The hash code of this object.</returns>
    public override int GetHashCode()
    {
      // The hash uses the case-sensitive string hash, while Equals compares names ignoring case,
      // so names that differ only in case can produce different hashes.
      return Name == null ? 0 : Name.GetHashCode();
    }

    /// <summary>
    /// Gets string representation.
    /// </summary>
    /// <returns>The string representation of this object.</returns>
    public override string ToString()
    {
      return Name;
    }

    /// <summary>
    /// Test for a equal name to the submitted object.
    /// </summary>
    /// <param name="obj">The object being tested.</param>
    /// <returns>True if the names are equal, otherwise false.</returns>
    public override bool Equals(object obj)
    {
      ImportProfile ip = obj as ImportProfile;
      // Equality here is by name only, ignoring case. IsEqual is the method that compares every
      // field.
      return (ip != null && string.Compare(Name, ip.Name, true, CultureInfo.InvariantCulture) == 0);
    }

    #region Variables
    /// <summary>
    /// Every instance starts with a new guid. The constructor also uses it as the default name, so
    /// a new profile is never nameless.
    /// </summary>
    private string m_Guid = System.Guid.NewGuid().ToString();
    private bool m_fAttestOrders;
    private bool m_fEmailMandatory;
    private bool m_fSendLogonInfo;
    private bool m_fUseCurrentCredentials;
    private string m_strDescription;
    private int m_nImportProfileNo;
    private LogonIdType m_LogonIdType;
    private string m_strName;
    private PasswordType m_PasswordType;
    private string m_strDesign;
    private UserGroupNameCollection m_UserGroups = new UserGroupNameCollection();
    #endregion
  }

  //--------------------------------------------------------

  /// <summary>
  /// ImportProfileCollection
  /// </summary>
  [Serializable]
  public class ImportProfileCollection : Evvilix.Sys.Lib.Collection.SmartCollection, IGuidSupport
  {
    /// <summary>
    /// Constructor
    /// </summary>
    public ImportProfileCollection() : base(typeof(ImportProfile), "Name", true, true) { ;}

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="synchronized"></param>
    public ImportProfileCollection(bool synchronized) : base(typeof(ImportProfile), "Name", true, synchronized) { ;}

    /// <summary>
    /// Gets/sets the guid number of the collection.
    /// </summary>
    [XmlIgnore]
    public string Guid
    {
      get { return m_Guid; }
      set { m_Guid = value; }
    }

    /// <summary>
    /// Gets the profile having the submitted profileNo.
    /// </summary>
    /// <param name="profileNo">The profile number.</param>
    /// <returns>The profile, if any.</returns>
    public ImportProfile GetProfile(int profileNo)
    {
      // Profile numbers are not the collection key, so a linear scan returns the first match, or
      // null when there is none.
      foreach (ImportProfile ip in this) {
        if (ip.ImportProfileNo == profileNo) {
          return ip;
        }
      }

      return null;
    }

    /// <summary>
    /// Joins the submitted collection into this collection. 
    /// </summary>
    /// <param name="cc">The collection being joined.</param>
    public void Join(ImportProfileCollection cc)
    {
      if (cc != null) {
        foreach (ImportProfile ip in cc) {
          // A profile with the same name is merged in place. Otherwise the incoming instance
          // itself is added, not a copy, so both collections share it.
          ImportProfile ip1 = (ImportProfile)this[ip.Name];
          if (ip1 != null) {
            ip1.Join(ip);
          } else {
            Add(ip);
          }
        }
      }
    }

    /// <summary>
    /// Subtracts the submitted collection from this collection, and returns
    /// the difference.
    /// </summary>
    /// <param name="syscoll"></param>
    /// <returns></returns>
    public ImportProfileCollection Diff(ImportProfileCollection syscoll)
    {
      if (syscoll != null) {
        ImportProfileCollection col = new ImportProfileCollection();
        foreach (ImportProfile ip in this) {
          ImportProfile ip1 = (ImportProfile)syscoll[ip.Name];
          if (ip1 != null) {
            // Profiles equal to their counterpart give null and are left out. Profiles with no
            // counterpart are copied whole.
            ImportProfile ip2 = ip.Diff(ip1);
            if (ip2 != null) {
              col.Add(ip2);
            }
          } else {
            col.Add(ip.Clone());
          }
        }

        // The difference keeps this collection's guid, so it can be matched back to the original
        // by guid.
        col.Guid = Guid;

        return col;
      } else {
        return Clone();
      }
    }

    /// <summary>
    /// Copies values from this collection into a new collection.
    /// </summary>
    /// <returns></returns>
    public ImportProfileCollection Clone()
    {
      ImportProfileCollection col = new ImportProfileCollection();
      foreach (ImportProfile ip in this) {
        col.Add(ip.Clone());
      }
      col.Guid = Guid;

      return col;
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

      foreach (ImportProfile ip in this) {
        object o = ip.GetObjectByGuid(guid);
        if (o != null) {
          return o;
        }
      }

      return null;
    }

    /// <summary>
    /// Determines if this object is equal to the object submitted.
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    public bool IsEqual(object obj)
    {
      ImportProfileCollection syscoll = obj as ImportProfileCollection;
      // Equal counts plus a match for every name of this collection make the two collections
      // equal. A missing name gives null, which IsEqual rejects.
      if (syscoll != null && Count == syscoll.Count) {
        foreach (ImportProfile ip in this) {
          if (!ip.IsEqual(syscoll[ip.Name])) {
            return false;
          }
        }
        return true;
      }

      return false;
    }

    //Variables
    private string m_Guid = System.Guid.NewGuid().ToString();
  }
}
