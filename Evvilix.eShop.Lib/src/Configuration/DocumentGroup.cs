/*
 * Holds one configuration document group: a name, description, localized Title, icon image and the
 * user groups allowed to see it, serializable to XML. Join overlays a second group onto this one,
 * Diff builds the part of this group that differs from a system group, and Clone deep-copies it.
 * All three carry the Guid over, so GetObjectByGuid finds the same node across copies. Equals and
 * GetHashCode go by name alone, ignoring case, while IsEqual compares every field.
 */
using System.Globalization;
using System.Xml.Serialization;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.eShop.Lib.Configuration
{
	[System.Serializable]
	public class DocumentGroup : IGuidSupport
	{
		private Image m_IconImage;
		private string m_strDescription;
		private string m_strName;
		private Text m_Title;
		/// <summary>
		/// Guid is XmlIgnore, so every construction, XML deserialization included, gets a fresh
		/// value here; only Clone and Diff copy an existing one.
		/// </summary>
		private string m_Guid = System.Guid.NewGuid().ToString();
		/// <summary>
		/// Starts non-null, and the UserGroups setter keeps it so, which lets Join, IsEqual and
		/// IsEqualNameAndUserGroup call into it without a check.
		/// </summary>
		private UserGroupNameCollection m_UserGroups = new UserGroupNameCollection();

		public DocumentGroup()
		{
			// Without a given name, the group is named after its own Guid, so it still has a
			// distinct key for name lookups.
			this.m_strName = this.Guid;
		}

		public DocumentGroup(string name) : this()
		{
			this.Name = name;
		}

		public DocumentGroup(string name, string description)
		{
			this.Name = name;
			this.Description = description;
		}

		public DocumentGroup(string name, string description, Text title) : this(name, description)
		{
			this.Title = title;
		}

		[XmlAttribute]
		public string Name {
			get {
				return this.m_strName;
			}
			set {
				this.m_strName = Utilities.SetString(value);
			}
		}

		[XmlElement]
		public string Description {
			get {
				return this.m_strDescription;
			}
			set {
				this.m_strDescription = Utilities.SetString(value);
			}
		}

		[XmlElement]
		public Text Title {
			get {
				return this.m_Title;
			}
			set {
				this.m_Title = value;
			}
		}

		[XmlElement]
		public Image IconImage {
			get {
				return this.m_IconImage;
			}
			set {
				this.m_IconImage = value;
			}
		}

		/// <summary>
		/// User groups are written to XML as one separated string and rebuilt from it on read;
		/// UserGroups is XmlIgnore, so the list appears only once.
		/// </summary>
		[XmlElement(ElementName = "UserGroups")]
		public string UserGroupsAsString {
			get {
				return this.m_UserGroups.SeparatedString;
			}
			set {
				this.m_UserGroups.SeparatedString = value;
			}
		}

		[XmlIgnore]
		public UserGroupNameCollection UserGroups {
			get {
				return this.m_UserGroups;
			}
			set {
				// A null assignment empties the current collection instead of storing null.
				if ( value == null ) {
					this.m_UserGroups.Clear();
				}
				else {
					this.m_UserGroups = value;
				}
			}
		}

		public bool IsEqualName(string name)
		{
			// Case-insensitive and culture-invariant: "Catalog" and "catalog" match.
			return (string.Compare(name, this.m_strName, true, CultureInfo.InvariantCulture) == 0);
		}

		public bool IsEqualNameAndUserGroup(string name, string userGroup)
		{
			return this.IsEqualName(name) && this.m_UserGroups.IsEqualGroup(userGroup);
		}

		/// <summary>
		/// Overlays dg onto this group. A non-null Description replaces ours. Title and IconImage
		/// are taken as they are when we have none, and merged through their own Join otherwise.
		/// User groups are merged. Name and Guid stay unchanged, and a null dg does nothing.
		/// </summary>
		public void Join(DocumentGroup dg)
		{
			if ( dg != null ) {
				this.m_strDescription = dg.Description??m_strDescription;
				if ( dg.Title != null ) {
					if ( this.m_Title == null) {
						this.m_Title = dg.Title;
					}
					else {
						this.m_Title.Join(dg.Title);
					}
				}
				if ( dg.IconImage != null ) {
					if ( this.m_IconImage == null ) {
						this.m_IconImage = dg.IconImage;
					}
					else {
						this.m_IconImage.Join(dg.IconImage);
					}
				}
				this.m_UserGroups.Join(dg.UserGroups);
			}
		}

		/// <summary>
		/// Returns a new group holding this group's Name and Guid and only what differs from
		/// sysobj. Title, user groups and icon are reduced by their own Diff, and Description is
		/// kept only when it is set here and differs by ordinal comparison. The result is never
		/// null; with no sysobj it is a full Clone.
		/// </summary>
		public DocumentGroup Diff(DocumentGroup sysobj)
		{
			if ( sysobj != null ) {
				DocumentGroup mine = new DocumentGroup();
				mine.Name = this.Name;
				if ( this.Title != null ) {
					mine.Title = this.Title.Diff(sysobj.Title);
				}
				if ( this.UserGroups != null ) {
					mine.UserGroups = this.UserGroups.Diff(sysobj.UserGroups);
				}
				if ( this.IconImage != null ) {
					mine.IconImage = this.IconImage.Diff(sysobj.IconImage);
				}
				if ( this.Description != null ) {
					if ( this.Description != sysobj.Description) {
						mine.Description = this.Description;
					}
				}
				mine.Guid = this.Guid;
				return mine;
			}
			else {
				return this.Clone();
			}
		}

		/// <summary>
		/// Deep-copies Title, icon and user groups through their own Clone and keeps the Guid, so
		/// the copy answers the same GetObjectByGuid lookups.
		/// </summary>
		public DocumentGroup Clone()
		{
			DocumentGroup dg = new DocumentGroup();
			dg.Name = this.Name;
			dg.Description = this.Description;
			if ( this.Title != null ) {
				dg.Title = this.Title.Clone();
			}
			if ( this.IconImage != null ) {
				dg.IconImage = this.IconImage.Clone();
			}
			if ( this.UserGroups != null ) {
				dg.UserGroups = this.UserGroups.Clone();
			}
			dg.Guid = this.Guid;
			return dg;
		}

		public bool IsEqual(object obj)
		{
			DocumentGroup dgObj = obj as DocumentGroup;
			if ( dgObj != null ) {  
				// Name is compared ignoring case, Description with case; Title and IconImage must
				// both be null or equal by their IsEqual.
				if ( 
					string.Compare(Name, dgObj.Name, true, CultureInfo.InvariantCulture) == 0 &&
					string.Compare(Description, dgObj.Description, false, CultureInfo.InvariantCulture) == 0 ) {
					if ( Title != null && dgObj.Title != null ) {
						if ( !Title.IsEqual(dgObj.Title) ) {
							return false;
						}
					}
					else if ( (Title != null && dgObj.Title == null) || (Title == null && dgObj.Title != null) ) {
						return false;
					}
					if ( IconImage != null && dgObj.IconImage != null ) {
						if ( !IconImage.IsEqual(dgObj.IconImage) ) {
							return false;
						}
					}
					else if ( (IconImage != null && dgObj.IconImage == null) || (IconImage == null && dgObj.IconImage != null) ) {
						return false;
					}
					return UserGroups.IsEqual(dgObj.UserGroups);
				}
			}
			return false;
		}

		public object GetObjectByGuid(string guid)
		{
			// Searches this group first, then Title, IconImage and UserGroups, and returns the
			// first match or null.
			if ( Guid == guid ) {
				return this;
			};

            object foundValue = null;

            if (Title != null)
            {
                foundValue = Title.GetObjectByGuid(guid);
            }
			if (foundValue == null)
			{
				if ( IconImage != null ) {
					foundValue = IconImage.GetObjectByGuid(guid);
				}
				if ( foundValue == null && UserGroups!=null) {
					foundValue = UserGroups.GetObjectByGuid(guid);
				}
			}
			return foundValue;
		}

        public override int GetHashCode()
        {
			if(Name == null)
            {
				return 0;
            }
            // Uses the same invariant ignore-case rule as Equals, so names that differ only in
            // case hash alike; a null name hashes to 0.
            return System.StringComparer.InvariantCultureIgnoreCase.GetHashCode(Name);
        }

        public override bool Equals(object obj)
        {
            if(obj is DocumentGroup doc)
            {
                return string.Compare(Name, doc.Name, true, CultureInfo.InvariantCulture) == 0;
            }
            return false;
        }
		public override string ToString() {
			return Name;
		}
		[XmlIgnore]
		public string Guid {
			get {
				return this.m_Guid;
			}
			set {
				this.m_Guid = value;
			}
		}
	}
}
