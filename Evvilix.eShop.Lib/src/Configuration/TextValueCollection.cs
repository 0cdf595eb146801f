using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Evvilix.Sys.Lib.Collection;

namespace Evvilix.eShop.Lib.Configuration
{
	/// <summary>
	/// A collection of texts values.
	/// </summary>
	[Serializable]
	public class TextValueCollection : SmartCollection, Evvilix.Sys.Lib.IGuidSupport
	{
		private string m_Guid = System.Guid.NewGuid().ToString();
		/// <summary>
		/// Constructor
		/// </summary>
    public TextValueCollection() : base(typeof(TextValue), "UniqueId", true, true)
    {
    }
    public TextValueCollection(bool synchronization) : base(typeof(TextValue), "UniqueId", true, synchronization)
    {
    }
    /// <summary>
    /// Gets or sets the default text
    /// </summary>
    public string DefaultText
    {
      // The default text is the one with both culture and user group null.
      get
      {
        TextValue tv = GetExact(null, null);
        return tv == null ? null : tv.Value;
      }

      set
      {
        TextValue tv = GetExact(null, null);
        if (tv != null)
        {
          tv.Value = value;
        }
        else
        {
          // No default text exists yet, so one is added rather than the value being dropped.
          Add(new TextValue(null, null, value));
        }
      }
    }

		[XmlIgnore()]
		public string Guid
		{
			get
			{
				return m_Guid;
			}
			set
			{
				m_Guid = value;
			}
		}

    /// <summary>
    /// Texts are paired by culture and user group, not by GUID. Matching texts take over the
    /// incoming value; texts not present here are added as the same instances, not copies.
    /// </summary>
    public void Join(TextValueCollection cc)
    {
      if (cc != null)
      {
        foreach (TextValue tv in cc)
        {
          TextValue join = GetExact(tv.Culture, tv.UserGroup);
          if (join != null)
          {
            join.Join(tv);
          }
          else
          {
            Add(tv);
          }
        }
      }
    }

    /// <summary>
    /// Texts missing in the other collection are copied whole, and equal ones are left out. The
    /// result keeps this collection's GUID so it can be matched back.
    /// </summary>
    public TextValueCollection Diff(TextValueCollection syscoll)
    {
      if (syscoll != null)
      {
        TextValueCollection diff = new TextValueCollection();
        foreach (TextValue tv in this)
        {
          TextValue sys = syscoll.GetExact(tv.Culture, tv.UserGroup);
          if (sys != null)
          {
            TextValue tdiff = tv.Diff(sys);
            if (tdiff != null)
            {
              diff.Add(tdiff);
            }
          }
          else
          {
            diff.Add(tv.Clone());
          }
        }

        diff.Guid = Guid;
        return diff;
      }
      return this.Clone();
    }

    public TextValueCollection Clone()
    {
      TextValueCollection close = new TextValueCollection();
      foreach (TextValue tv in this)
      {
        close.Add(tv.Clone());
      }
      close.Guid = Guid;
      return close;
    }

    public bool IsEqual(object obj)
    {
      TextValueCollection tvc = obj as TextValueCollection;
      // Counts must match first. Since each text is then looked up by key, duplicate keys on one
      // side can still make unequal collections compare equal.
      if (tvc != null && Count == tvc.Count)
      {
        foreach (TextValue tv in this)
        {
          if (tv.IsEqual(tvc.GetExact(tv.Culture, tv.UserGroup)) == false)
          {
            return false;
          }
        }
        return true;
      }
      return false;
    }

    /// <summary>
    /// Gets a text for a specific culture
    /// </summary>
    /// <param name="culture">The culture</param>
    /// <returns>Null if no object was found, otherwise the value of the text object</returns>
    private string GetText(string culture)
    {
      int cCount = this.Count;
      for(int i = 0; i < cCount; i++)
      {
        TextValue ttext = this[i] as TextValue;
        int bResult = string.Compare(culture, ttext.Culture, StringComparison.OrdinalIgnoreCase);
        if (bResult == 0)
        {
          // Matching: Culture without User-Group
          if (!ttext.IsEqualGroup(null))
          {
            // The first text of the matching culture has a user group, so the search gives up
            // instead of scanning the rest of that culture's entries.
            break;
          }
          return ttext.Value;
        }
        else if (bResult < 0)
        {
          break;
        } // bResult > 0 do nothing.
      }

      // To get rid of "askew" collections (First item is the unculture one):
      if (cCount > 0)
      {
        TextValue last = this[0] as TextValue;
        if(last.IsEqualCulture(null) && last.IsEqualGroup(null))
        {
          return last.Value;
        }
      }
      return null;
    }
    /// <summary>
    /// Gets a text for a specific culture. User-Group can be specified, too.
    /// </summary>
    /// <param name="culture">The culture</param>
    /// <param name="userGroups">An array of user-group names</param>
    /// <returns>Null if no object was found, otherwise the value of the text object</returns>
    public string GetText(string culture, params string[] userGroups)
    {
      // A null array means no user groups were given, so only group-less texts are considered.
      if (userGroups == null)
      {
        return GetText(culture);
      }

      int iCount = this.Count;
      int iUgCount = userGroups.Length;
      TextValue cachedText = null;

      for (int i = 0; i < iCount; i++)
      {
        TextValue ttext = this[i] as TextValue;
        // A null culture compares less than any culture, so only null-culture entries match it.
        int bResult = string.Compare(culture, ttext.Culture, true, System.Globalization.CultureInfo.InvariantCulture);
        if (bResult == 0)
        {
          // Matching: Culture AND User-Group
          for (int j = 0; j < iUgCount; j++)
          {
            if (ttext.IsEqualGroup(userGroups[j]))
            { // return a text with equal culture and usergroup.
              return ttext.Value;
            }
          }

          if (ttext.IsEqualGroup(null))
          { // cache the non-usergroup text for later usage.
            cachedText = ttext;
          }
        }
        else if (bResult < 0)
        {
          break;
        }// bResult > 0 do nothing.
      }


      if (cachedText != null)
      { // Return the cached text, if there is one:
        return cachedText.Value;
      }

      // Retries once with a null culture to reach the culture-neutral texts. Because a null
      // culture does not retry again, there is no recursion loop.
      if (culture != null)
      {
        return GetText(null, userGroups);
      }
      return null;
    }
		/// <summary>
		/// Gets the text object exact matching the given culture
		/// </summary>
		/// <param name="culture">Culture to match, can be null</param>
    /// <param name="userGroup">User-Group</param>
		/// <returns>Null if no object found, otherwise the text object</returns>
		public TextValue GetExact(string culture, string userGroup)
		{
			foreach (TextValue tv in this)
			{
        if (tv.IsEqualUserGroupAndCulture(userGroup, culture) == true)
				{
					return tv;
				}
      }
      return null;
		}

		/// <summary>
		/// Removes a text object from the collection by culture.
		/// </summary>
		/// <param name="culture">Culture</param>
		/// <param name="userGroup">User-Group</param>
    public void Delete(string culture, string userGroup)
    {
      // Remove can throw, for example on a read-only collection; any failure is swallowed, so
      // deleting never throws.
      try
      {
        TextValue tv = this.GetExact(culture, userGroup);
        if (tv != null)
        {
          this.Remove(tv);
        }
      }
      catch
      { // This exception will occur, when the collection is read only.
        // Or if the object doesn't exist.
      }
    }
		/// <summary>
		/// Adds a new text to the collection.
		/// </summary>
		/// <param name="culture">Culture</param>
		/// <param name="value">Value</param>
		public void Add(string culture, string value)
		{
			TextValue tv = new TextValue(culture, null, value);
			Add(tv);
		}
		/// <summary>
		/// Adds a new text to the collection.
		/// </summary>
		/// <param name="culture">Culture</param>
		/// <param name="value">Value</param>
		public void Add(string culture, string userGroup, string value)
		{
			TextValue tv = new TextValue(culture, userGroup, value);
			Add(tv);
		}    
    /// <summary>
    /// Gets the collection/(child) object with the unique identifier.
    /// </summary>
    /// <param name="guid"></param>
    /// <returns></returns>
    public object GetObjectByGuid(string guid)
    {
      // Checks the collection itself first, then each text. Iteration errors are swallowed and
      // give null.
      if (Guid == guid)
      {
        return this;
      }

      try
      {
        foreach (TextValue tv in this)
        {
          object obj = tv.GetObjectByGuid(guid);
          if (obj != null)
          {
            return obj;
          }
        }
      }
      catch
      {
        // iteration error
      }
      return null;
    }
	}
}
