using System;
using System.Xml;
using System.Xml.Serialization;
using System.Globalization;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.eShop.Lib.Configuration
{
	/// <summary>
	/// Represents a text value that has a culture assigned to it.
	/// </summary>
	[Serializable]
	public class TextValue : IComparable, Evvilix.Sys.Lib.IGuidSupport
	{
		// Private Member Variables
		private string m_strCulture;
		private string m_strUserGroup;
		private string m_strValue;
		private int m_Tag;
		/// <summary>
		/// Each instance gets a fresh GUID at construction; Clone and Diff copy it across, so a
		/// copy shares the identity of its source.
		/// </summary>
		private string m_Guid = System.Guid.NewGuid().ToString();

        /// <summary>
        /// Constructor
        /// </summary>
        public TextValue()
		{
    }
		public TextValue(string value)
		{
			this.Value = value;
		}
    /// <summary>
    /// Constructor (With arguments)
    /// </summary>
    public TextValue(string culture, string userGroup, string value)
		{
			this.Culture = culture;
      this.UserGroup = userGroup;
			this.Value = value;
		}
    /// <summary>
    /// Gets the unique identifier
    /// </summary>
    /// <value></value>
    [System.Xml.Serialization.XmlIgnore()]
    public string UniqueId
    {
      get
      {
        return this.m_Guid;
      }
    }
    [XmlAttribute]
    /// <summary>
    /// Gets or sets the culture of the value
    /// </summary>
    public string Culture
		{
			get
			{
				return this.m_strCulture;
			}
			set
			{
        this.m_strCulture = Sys.Lib.Utils.Utilities.SetString(value);
			}
		}
		/// <summary>
		/// Gets or sets the user group of the value
		/// </summary>
    [XmlAttribute]
		public string UserGroup
		{
			get
			{
				return this.m_strUserGroup;
			}
			set
			{
        this.m_strUserGroup = Sys.Lib.Utils.Utilities.SetString(value);
			}
		}
		/// <summary>
		/// Gets or sets the value
		/// </summary>
    [XmlText()]
		public string Value
		{
			get
			{
				return this.m_strValue;
			}
			set
			{
        this.m_strValue = Sys.Lib.Utils.Utilities.SetString(value);
			}
		}
        /// <summary>
        /// Tag
        /// </summary>
		[XmlIgnore()]
		public int Tag
		{
			get
			{
				return this.m_Tag;
			}
			set
			{
				this.m_Tag = value;
			}
		}
    /// <summary>
    /// Unique Identifer
    /// </summary>
    /// <value></value>
		[XmlIgnore()]
		public string Guid
		{
			get
			{
				return this.m_Guid;
			}
			set
			{
				this.m_Guid = value;
			}
		}
        /// <summary>
        /// Delete Flag, is used for hashtable only to flag items for deleting.
        /// </summary>
		[XmlIgnore()]
		public bool Delete { get; set; }

		/// <summary>
		/// Case-insensitive ordinal match; a null user group only matches a null (or equally set)
		/// UserGroup, which marks the group-neutral text.
		/// </summary>
		public bool IsEqualGroup(string userGroup)
		{
      return string.Equals(userGroup, this.UserGroup, StringComparison.OrdinalIgnoreCase);
		}
		/// <summary>
		/// Compares the culture of a text with the current object
		/// </summary>
		/// <param name="culture">Culture of the other object</param>
		/// <returns>True if they are equal, false otherwise</returns>
		public bool IsEqualCulture(string culture)
		{
      return string.Equals(culture, this.Culture, StringComparison.OrdinalIgnoreCase);
    }
    /// <summary>
    /// Are the cultures and user-groups equal?
    /// </summary>
    /// <param name="userGroup"></param>
    /// <param name="culture"></param>
    /// <returns>True, if both matches, otherwise false</returns>
		public bool IsEqualUserGroupAndCulture(string userGroup, string culture)
		{
			return (IsEqualGroup(userGroup) == true) && (IsEqualCulture(culture) == true);
    }

		/// <summary>
		/// Only the value is merged; culture and user group stay as they are. A null incoming value
		/// keeps the current one, so a join can never blank out a text.
		/// </summary>
		public void Join(TextValue tv)
		{
			if (tv != null)
			{
				m_strValue = tv.Value ?? m_strValue;
			}
		}

    /// <summary>
    /// Returns null when both texts are equal, a full clone when there is nothing to compare
    /// against, and otherwise a copy keyed like this text.
    /// </summary>
    public TextValue Diff(TextValue sysobj)
    {
      if (sysobj != null)
      {
        if (!IsEqual(sysobj))
        {
          TextValue diff = new TextValue();
          diff.Guid = Guid;
          diff.Culture = this.Culture;
          diff.UserGroup = this.UserGroup;

          // Value is set on the result only when it differs and is not null, so a diff that
          // differs only in key fields carries a null Value.
          if (this.Value != null && this.Value != sysobj.Value)
          {
            diff.Value = this.Value;
          }

          return diff;
        }
        return null;
      }
      return this.Clone();
    }

    public TextValue Clone()
    {
      TextValue close = new TextValue();
      close.Guid = Guid;
      close.Culture = this.Culture;
      close.UserGroup = this.UserGroup;
      close.Value = this.Value;
      return close;
    }

    /// <summary>
    /// Culture and user group compare case-insensitively, the value case-sensitively, so "Red" and
    /// "red" count as different texts.
    /// </summary>
    public bool IsEqual(object obj)
    {
      TextValue tv = obj as TextValue;
      if (tv == null)
      {
        return false;
      }

      return String.Equals(Culture, tv.Culture, StringComparison.OrdinalIgnoreCase) &&
              String.Equals(UserGroup, tv.UserGroup, StringComparison.OrdinalIgnoreCase) &&
              String.Equals(Value, tv.Value, StringComparison.Ordinal);
    }

    /// <summary>
    /// Exact, case-sensitive string match on the GUID.
    /// </summary>
    public object GetObjectByGuid(string guid)
    {
      if (Guid != guid)
      {
        return null;
      }
      return this;
    }

        /// <summary>
        /// Orders by culture, then user group, both case-insensitive. GetText relies on this order
        /// to stop scanning early. A null culture sorts before any culture.
        /// </summary>
        public int CompareTo(object obj)
        {
            TextValue other = obj as TextValue;

            if (other == null)
                return 1;

            int iRet = string.Compare(Culture, other.Culture, true, CultureInfo.InvariantCulture);

            if (iRet == 0)
                return string.Compare(UserGroup, other.UserGroup, true, CultureInfo.InvariantCulture);
            
            return iRet;
        }
    }
}
