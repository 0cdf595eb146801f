/*
 * Models configurable site navigation: links that render to shop URLs, named link targets, and
 * menus holding a tree of menu items, plus name-keyed collections of targets and menus. Every type
 * here carries a Guid that is left out of XML and can be found again through GetObjectByGuid,
 * which walks down from collections through menus, item trees and link properties. Each level
 * repeats the same Join, Diff, Clone and IsEqual pattern. Item-level Diff gives null when two
 * objects match, a full clone when the other side is null, and otherwise a partial copy with
 * identity plus the differing values, while Join copies another object's values over this one, for
 * most fields only when they are non-null. A Menu keeps two indexes over its items, one by numeric
 * id and one by name; the RootItem setter rebuilds them from the tree and SetMenuItem extends
 * them.
 */
using System;
using System.Globalization;
using System.Text;
using System.Web;
using System.Xml.Serialization;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Utils;
using Evvilix.Sys.Lib.Xml;

namespace Evvilix.eShop.Lib.Configuration
{
	[Serializable()]
	public class Link : IGuidSupport
	{
		/// <summary>
		/// Each instance gets a fresh GUID. Clone and Diff copy it across, so a copy can still be
		/// matched by GetObjectByGuid.
		/// </summary>
		private string m_Guid = System.Guid.NewGuid().ToString();
		private string m_strName;
		private string m_strTarget;
		private string m_strUrl;
		private LinkType m_LinkType = LinkType.Url;
		/// <summary>
		/// Starts empty, and the Props setter never stores null, so members call Props methods
		/// without null checks.
		/// </summary>
		private PropertyCollection m_Properties = new PropertyCollection();

		#region Constructors
		public Link()
		{
		}

		public Link(string name, string url, LinkType linkType)
		{
			this.Name = name;
			this.Url = url;
			this.LinkType = linkType;
		}
		#endregion

		[XmlAttribute()]
		public string Name
		{
			get
			{
				return this.m_strName;
			}

			set
			{
				this.m_strName = Utilities.SetString(value);
			}
		}

		[XmlAttribute()]
		public string Target
		{
			get
			{
				return this.m_strTarget;
			}

			set
			{
				this.m_strTarget = Utilities.SetString(value);
			}
		}

		[XmlAttribute()]
		public LinkType LinkType
		{
			get
			{
				return this.m_LinkType;
			}

			set
			{
				this.m_LinkType = value;
			}
		}

		[XmlElement()]
		public string Url
		{
			get
			{
				return this.m_strUrl;
			}

			set
			{
				this.m_strUrl = Utilities.SetString(value);
			}
		}

		[XmlArrayItem(ElementName = "Prop")]
		[XmlArray(ElementName = "Props")]
		public PropertyCollection Props
		{
			get
			{
				return this.m_Properties;
			}

			// A null value clears the current collection in place instead of storing null; a
			// non-null value replaces the instance.
			set
			{
				if (value == null)
				{
					this.m_Properties.Clear();
				}
				else
				{
					this.m_Properties = value;
				}
			}
		}

		[XmlIgnore]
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
		/// Turns the link into an href string. Each LinkType maps either to a main.aspx query or to
		/// the Url as written, properties are appended as encoded name=value pairs, and
		/// site-relative results are prefixed with the application path. Returns null when Url is
		/// null and an empty string when the request has no application path.
		/// </summary>
		public string BuildUrl()
		{
			if (this.Url == null)
			{
				return null;
			}

			StringBuilder sb = new StringBuilder();
			// True means the built string is site-relative and gets the application path prepended
			// below. It is cleared only for external Url links and for Function links.
			bool isAbsolute = true;
			if (this.LinkType == LinkType.Document)
			{
				// Separators are written as "&amp;" because the result is meant for HTML markup;
				// the Url value itself is URL-encoded so it cannot break the query string.
				sb.AppendFormat("main.aspx?page=documentdetails&amp;doc={0}", HttpUtility.UrlEncode(this.Url));
			}
			else if (this.LinkType == LinkType.DocumentGroup)
			{
				sb.AppendFormat("main.aspx?page=documentlist&amp;documentgroup={0}", HttpUtility.UrlEncode(this.Url));
			}
			else if (this.LinkType == LinkType.DocumentContent)
			{
				sb.AppendFormat("main.aspx?page=documentdetails&amp;action=download&amp;doc={0}", HttpUtility.UrlEncode(this.Url));
			}
			else if (this.LinkType == LinkType.Page)
			{
				// Page links put the encoded Url value into the page parameter, so Url "cart"
				// gives main.aspx?page=cart.
				sb.AppendFormat("main.aspx?page={0}", HttpUtility.UrlEncode(this.Url));
			}
			else if (this.LinkType == LinkType.Url)
			{
				// A Url link is used as written. A "://" scheme or a mailto: prefix marks it as
				// complete, so no application path is added; "/info.aspx" stays site-relative and
				// does get the path.
				if (this.Url != null)
				{
					sb.Append(this.Url);
					if (this.Url.IndexOf("://") > -1 || this.Url.StartsWith("mailto:"))
					{
						isAbsolute = false;
					}
				}
			}
			else if (this.LinkType == LinkType.Function)
			{
				// The Url goes unencoded into a javascript: string with a trailing semicolon, so
				// Url "openCart()" gives "javascript:openCart();".
				sb.AppendFormat("javascript:{0};", this.Url);
				isAbsolute = false;
			}
			else if (this.LinkType == LinkType.Product)
			{
				sb.AppendFormat("main.aspx?page=article&amp;artno={0}", HttpUtility.UrlEncode(this.Url));
			}
			else if (this.LinkType == LinkType.ProductGroup)
			{
				sb.AppendFormat("main.aspx?page=articlelist&amp;gid={0}", HttpUtility.UrlEncode(this.Url));
			}

			if (this.Props != null)
			{
				string prefix = "?";
				// Any '?' already in the built URL means property pairs must be appended with
				// "&amp;" instead of starting a new query string. A Url link like "x.aspx?a=1"
				// with one property p=2 becomes "x.aspx?a=1&amp;p=2".
				for (int i = 0; i < sb.Length; i++)
				{
					if (sb[i] == '?')
					{
						prefix = "&amp;";
						break;
					}
				}

				// Each property name and value is URL-encoded separately. After the first pair the
				// separator is always "&amp;".
				foreach (Property p in this.Props)
				{
					sb.Append(prefix);
					sb.Append(HttpUtility.UrlEncode(p.Name));
					sb.Append("=");
					sb.Append(HttpUtility.UrlEncode(p.StringValue));
					prefix = "&amp;";
				}
			}

			// Example: application path "/shop" and a Product link with Url "A 1" give
			// "/shop/main.aspx?page=article&amp;artno=A+1", because HttpUtility.UrlEncode turns
			// the space into '+'.
			if (isAbsolute)
			{
				string applicationPath = HttpContext.Current.Request.ApplicationPath;
				if (applicationPath == null)
				{
					return string.Empty;
				}
				// Trimming the trailing '/' from the path and the leading '/' from the url leaves
				// exactly one slash at the join. A root path "/" and url "/a.aspx" therefore give
				// "/a.aspx".
				applicationPath = applicationPath.TrimEnd(new char[] { '/' });
				string url = sb.ToString();
				if (!string.IsNullOrEmpty(url))
				{
					url = url.TrimStart(new char[] { '/' });
				}

				return applicationPath + "/" + url;
			}
			else
			{
				return sb.ToString();
			}
		}

		/// <summary>
		/// Name, Target and Url are compared ignoring case (two nulls count as equal), LinkType
		/// exactly, and properties through PropertyCollection.IsEqual. Guid plays no part.
		/// </summary>
		public bool IsEqual(object obj)
		{
			Link l = obj as Link;
			if (l != null && string.Compare(this.Name, l.Name, true, CultureInfo.InvariantCulture) == 0
				&& string.Compare(this.Target, l.Target, true, CultureInfo.InvariantCulture) == 0
				&& string.Compare(this.Url, l.Url, true, CultureInfo.InvariantCulture) == 0
				&& this.LinkType == l.LinkType
				&& this.Props.IsEqual(l.Props))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Deep copy: the properties are cloned rather than shared, and the Guid is kept.
		/// </summary>
		public Link Clone()
		{
			Link l = new Link();
			l.Name = this.Name;
			l.Url = m_strUrl;
			l.Target = m_strTarget;
			l.LinkType = this.LinkType;
			l.Props = this.Props.Clone();
			l.Guid = this.Guid;
			return l;
		}

		public object GetObjectByGuid(string guid)
		{
			if (this.Guid == guid)
			{
				return this;
			}
			else
			{
				return this.Props.GetObjectByGuid(guid);
			}
		}

		/// <summary>
		/// Name and LinkType are always taken from the other link, even when its Name is null.
		/// Target and Url are taken only when non-null, and properties are merged through
		/// PropertyCollection.Join.
		/// </summary>
		public void Join(Link link)
		{
			if (link != null)
			{
				this.Name = link.Name;
				this.LinkType = link.LinkType;
				this.Target = link.Target != null ? link.Target : this.Target;
				this.Url = link.Url != null ? link.Url : this.Url;
				this.Props.Join(link.Props);
			}
		}

		/// <summary>
		/// Returns null when the links are equal and a clone when sysObject is null. Otherwise the
		/// result carries Name, LinkType, Guid and the property diff. Target and Url are added only
		/// where this link has a non-null value that differs, by ordinal case-sensitive comparison,
		/// from sysObject's.
		/// </summary>
		public Link Diff(Link sysObject)
		{
			if (sysObject == null)
			{
				return this.Clone();
			}

			Link tlink = null;
			if (!this.IsEqual(sysObject))
			{
				tlink = new Link();
				tlink.Name = this.Name;
				tlink.LinkType = this.LinkType;
				tlink.Props = this.Props.Diff(sysObject.Props);
				tlink.Guid = this.Guid;
				if (this.Target != null && this.Target != sysObject.Target)
				{
					tlink.Target = this.Target;
				}

				if (this.Url != null && this.Url != sysObject.Url)
				{
					tlink.Url = this.Url;
				}
			}

			return tlink;
		}

		/// <summary>
		/// A link counts as empty when it is null or when both Name and Url are null or empty.
		/// Target, type and properties are not considered.
		/// </summary>
		public static bool IsNullOrEmpty(Link link)
		{
			if (link == null || (string.IsNullOrEmpty(link.Name) && string.IsNullOrEmpty(link.Url)))
			{
				return true;
			}

			return false;
		}
	}

	[Serializable()]
	public class LinkTarget : IGuidSupport
	{
		private string m_Guid = System.Guid.NewGuid().ToString();
		private string m_strName;
		private string m_strDescription;

		#region Constructors
		public LinkTarget()
		{
		}

		/// <summary>
		/// The constructors assign the fields directly and do not pass through Utilities.SetString
		/// in the setters.
		/// </summary>
		public LinkTarget(string name)
		{
			this.m_strName = name;
		}

		public LinkTarget(string name, string description)
		{
			this.m_strName = name;
			this.m_strDescription = description;
		}
		#endregion

		[XmlAttribute()]
		public string Name
		{
			get
			{
				return this.m_strName;
			}

			set
			{
				this.m_strName = Utilities.SetString(value);
			}
		}

		[XmlText()]
		public string Description
		{
			get
			{
				return this.m_strDescription;
			}

			set
			{
				this.m_strDescription = Utilities.SetString(value);
			}
		}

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
		/// Name is compared ordinally ignoring case, but Description exactly, so a change only in
		/// Description's case counts as a difference.
		/// </summary>
		public bool IsEqual(object obj)
		{
			LinkTarget tobj = obj as LinkTarget;
			if (tobj != null && string.Equals(this.Name, tobj.Name, StringComparison.OrdinalIgnoreCase)
				&& this.Description == tobj.Description)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Only Description is merged, and only when the other's is non-null. Name stays as it is,
		/// since the collection matches targets by name before calling this.
		/// </summary>
		public void Join(LinkTarget target)
		{
			if (target != null)
			{
				this.m_strDescription = target.Description != null ? target.Description : this.m_strDescription;
			}
		}

		/// <summary>
		/// Returns null when equal. Otherwise it returns a target with this Name and Guid, plus
		/// Description only when that is non-null and differs from the other target's.
		/// </summary>
		public LinkTarget Diff(LinkTarget target)
		{
			if (target == null)
			{
				return this.Clone();
			}

			if (!this.IsEqual(target))
			{
				LinkTarget ltarget = new LinkTarget(this.Name);
				if (this.Description != null && this.Description != target.Description)
				{
					ltarget.Description = this.Description;
				}

				ltarget.Guid = this.Guid;
				return ltarget;
			}

			return null;
		}

		/// <summary>
		/// A target has no children, so it matches only its own Guid.
		/// </summary>
		public object GetObjectByGuid(string guid)
		{
			if (this.Guid != guid)
			{
				return null;
			}

			return this;
		}

		public LinkTarget Clone()
		{
			LinkTarget target = new LinkTarget(this.Name, this.Description);
			target.Guid = this.Guid;
			return target;
		}
	}

	[Serializable()]
	public class LinkTargetCollection : SmartCollection, IGuidSupport
	{
		private string m_Guid = System.Guid.NewGuid().ToString();

		#region Constructors
		public LinkTargetCollection() : base(typeof(LinkTarget), "Name", true, true)
		{
		}

		public LinkTargetCollection(bool synchronization)
			: base(typeof(LinkTarget), "Name", true, synchronization)
		{
		}
		#endregion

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
		/// Targets are matched by Name through the collection indexer. A match is merged in place
		/// with LinkTarget.Join, and an unmatched target from cc is added as the same instance, not
		/// a copy.
		/// </summary>
		public void Join(LinkTargetCollection cc)
		{
			foreach (LinkTarget ea in cc)
			{
				LinkTarget tea = (LinkTarget)this[ea.Name];
				if (tea != null)
				{
					tea.Join(ea);
				}
				else
				{
					this.Add(ea);
				}
			}
		}

		/// <summary>
		/// Builds the part of this collection that differs from syscoll. Targets missing from
		/// syscoll are cloned whole; targets present in both are reduced by LinkTarget.Diff and
		/// dropped when equal. Targets found only in syscoll do not appear. The result keeps this
		/// collection's Guid, and a null syscoll gives a full clone.
		/// </summary>
		public LinkTargetCollection Diff(LinkTargetCollection syscoll)
		{
			if (syscoll != null)
			{
				LinkTargetCollection col = new LinkTargetCollection();
				foreach (LinkTarget target in this)
				{
					LinkTarget sysea = (LinkTarget)syscoll[target.Name];
					if (sysea != null)
					{
						LinkTarget tr = target.Diff(sysea);
						if (tr != null)
						{
							col.Add(tr);
						}
					}
					else
					{
						col.Add(target.Clone());
					}
				}

				col.Guid = this.Guid;
				return col;
			}

			return this.Clone();
		}

		public object GetObjectByGuid(string guid)
		{
			if (this.Guid == guid)
			{
				return this;
			}

			foreach (LinkTarget target in this)
			{
				object o = target.GetObjectByGuid(guid);
				if (o != null)
				{
					return o;
				}
			}

			return null;
		}

		public LinkTargetCollection Clone()
		{
			LinkTargetCollection col = new LinkTargetCollection();
			foreach (LinkTarget target in this)
			{
				col.Add(target.Clone());
			}

			col.Guid = this.Guid;
			return col;
		}

		/// <summary>
		/// Requires equal counts and every target equal to the same-named target in obj. A name
		/// lookup that finds nothing fails, because LinkTarget.IsEqual returns false for null.
		/// </summary>
		public bool IsEqual(object obj)
		{
			LinkTargetCollection lc = obj as LinkTargetCollection;
			if (lc != null && this.Count == lc.Count)
			{
				foreach (LinkTarget target in this)
				{
					if (!target.IsEqual(lc[target.Name]))
					{
						return false;
					}
				}
				return true;
			}

			return false;
		}
	}

	[Serializable()]
	public class Menu : IDisposable, IGuidSupport
	{
		private string m_Guid = System.Guid.NewGuid().ToString();
		private string m_strName;
		private string m_strPosition;
		private string m_strDescription;
		/// <summary>
		/// Top of the item tree. Only the RootItem setter rebuilds the indexes from it.
		/// </summary>
		private MenuItem m_RootItem;
		/// <summary>
		/// Text form of the number ids count up from. The RootItem setter parses it and uses 200
		/// when it is missing or not a number.
		/// </summary>
		private string m_StartNumbering;
		private bool m_disposed;
		/// <summary>
		/// Highest id handed out or seen so far. Items with a negative (unassigned) id get the next
		/// value.
		/// </summary>
		private int m_iMaxKey;
		/// <summary>
		/// Name index of all registered items, used by the string indexer, GetMenuItem(string) and
		/// GetMenuItems. SetMenuItem refuses names already in it.
		/// </summary>
		private readonly MenuItemCollection m_MenuItems = new MenuItemCollection();
		private UserGroupNameCollection m_UserGroups = new UserGroupNameCollection();
		/// <summary>
		/// Id index of registered items, including parents that SetMenuItem creates for unknown
		/// pids. Count and MenuItems read from it.
		/// </summary>
		private System.Collections.Hashtable m_Nodes = new System.Collections.Hashtable();

		#region Constructor
		public Menu()
		{

		}

		public Menu(string name, string position)
		{
			this.Name = name;
			this.Position = position;
		}
		#endregion

		#region Destructors
		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		~Menu()
		{
			Dispose(false);
		}

		/// <summary>
		/// Only the explicit Dispose path releases m_Nodes. Either path marks the menu disposed,
		/// after which the lookups return null and SetMenuItem returns -1.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				if (disposing)
				{
					Utilities.DisposeObject(m_Nodes);
					m_Nodes = null;
				}
			}

			m_disposed = true;
		}
		#endregion

		#region Properties
		[XmlAttribute()]
		public string Name
		{
			get
			{
				// A missing name is replaced by a new GUID string on first read and kept, so
				// collections keyed on Name always get a non-null key.
				if (this.m_strName == null)
				{
					this.m_strName = System.Guid.NewGuid().ToString();
				}

				return this.m_strName;
			}

			set
			{
				m_strName = Utilities.SetString(value);
			}
		}

		[XmlAttribute()]
		public string Position
		{
			get
			{
				return m_strPosition;
			}

			set
			{
				m_strPosition = Utilities.SetString(value);
			}
		}

		[XmlAttribute()]
		public string StartNumbering
		{
			get
			{
				return this.m_StartNumbering;
			}

			set
			{
				this.m_StartNumbering = value;
			}
		}

		[XmlElement()]
		public string Description
		{
			get
			{
				return this.m_strDescription;
			}

			set
			{
				this.m_strDescription = Utilities.SetString(value);
			}
		}

		/// <summary>
		/// XML form of UserGroups; reading and writing both go through the collection's
		/// SeparatedString.
		/// </summary>
		[XmlElement(ElementName = "UserGroups")]
		public string UserGroupString
		{
			get
			{
				return this.m_UserGroups.SeparatedString;
			}

			set
			{
				this.m_UserGroups.SeparatedString = value;
			}
		}

		[XmlElement(ElementName = "RootItem")]
		public MenuItem RootItem
		{
			get
			{
				return this.m_RootItem;
			}

			set
			{
				// Setting a root clears both indexes and rebuilds them from the tree. The root
				// gets id 0, no parent and level 0, the id counter starts at StartNumbering plus
				// the highest id in the tree, and SetItemRecursively registers every node.
				if (value != null)
				{
					this.m_RootItem = value;
					m_RootItem.Id = 0;
					m_RootItem.Parent = null;
					m_RootItem.SetLevel(0);
					this.m_Nodes.Clear();
					this.m_MenuItems.Clear();
					// Example: StartNumbering "100" and a highest tree id of 7 give m_iMaxKey 107,
					// so the first item without an id gets 108; with no StartNumbering the counter
					// would be 207. StartNumbering only counts if it is set before RootItem.
					if (!int.TryParse(this.m_StartNumbering, out this.m_iMaxKey))
					{
						this.m_iMaxKey = 200;
					}

					this.m_iMaxKey += this.GetMaxKey(this.m_RootItem);
					this.SetItemRecursively(m_RootItem);
				}
				else
				{
					// A null root only drops the reference; the indexes keep their entries.
					this.m_RootItem = null;
				}
			}
		}

		[XmlIgnore()]
		public UserGroupNameCollection UserGroups
		{
			get
			{
				return m_UserGroups;
			}

			set
			{
				// Null clears the current groups in place, matching the Props setter on Link.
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

		[XmlIgnore()]
		public int Count
		{
			get
			{
				return this.m_Nodes.Count;
			}
		}

		[XmlIgnore()]
		public MenuItem this[int id]
		{
			get
			{
				if (!m_disposed)
				{
					return m_Nodes[id] as MenuItem;
				}
				else
				{
					return null;
				}
			}
		}

		[XmlIgnore()]
		public MenuItem this[string name]
		{
			get
			{
				if (!m_disposed)
				{
					return m_MenuItems[name] as MenuItem;
				}
				else
				{
					return null;
				}
			}
		}

		[XmlIgnore()]
		public System.Collections.ICollection MenuItems
		{
			get
			{
				return m_Nodes.Values;
			}
		}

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
		#endregion

		#region Methods

		/// <summary>
		/// Returns the item only when it is enabled and IsAvailableForGroup accepts the groups.
		/// Otherwise, or after Dispose, it returns null.
		/// </summary>
		public MenuItem GetMenuItem(int id, params string[] userGroups)
		{
			if (!m_disposed)
			{
				MenuItem item = m_Nodes[id] as MenuItem;
				if (item != null && item.Enabled && item.IsAvailableForGroup(userGroups))
				{
					return item;
				}
			}

			return null;
		}

		/// <summary>
		/// Unlike the id overload, this one checks only group availability, not Enabled.
		/// </summary>
		public MenuItem GetMenuItem(string name, params string[] userGroups)
		{
			if (!m_disposed)
			{
				MenuItem item = (MenuItem)m_MenuItems[name];
				if (item != null && item.IsAvailableForGroup(userGroups))
				{
					return item;
				}
			}

			return null;
		}

		/// <summary>
		/// Collects the enabled, group-visible items from the name index. Returns null, not an
		/// empty list, when none match or after Dispose.
		/// </summary>
		public System.Collections.ArrayList GetMenuItems(params string[] userGroups)
		{
			if (!m_disposed)
			{
				System.Collections.ArrayList arr = null;
				foreach (MenuItem item in m_MenuItems)
				{
					if (item != null && item.Enabled && item.IsAvailableForGroup(userGroups))
					{
						if (arr == null)
						{
							arr = new System.Collections.ArrayList();
						}

						arr.Add(item);
					}
				}

				return arr;
			}

			return null;
		}

		/// <summary>
		/// Walks the direct children of the item with this id through GetChild and keeps the
		/// enabled, group-visible ones. Returns null when the item is unknown, has no children or
		/// none qualify.
		/// </summary>
		public System.Collections.ArrayList GetMenuItemChildren(int id, params string[] userGroups)
		{
			if (!m_disposed)
			{
				MenuItem item = m_Nodes[id] as MenuItem;
				if (item != null)
				{
					int childCount = item.ChildCount;
					if (childCount > 0)
					{
						MenuItem child = null;
						System.Collections.ArrayList arr = null;
						for (int i = 0; i < childCount; i++)
						{
							child = item.GetChild(i);
							if (child != null && child.Enabled && child.IsAvailableForGroup(userGroups))
							{
								if (arr == null)
								{
									arr = new System.Collections.ArrayList();
								}

								arr.Add(child);
							}
						}

						return arr;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Registers menuItem under the parent with id pid. If no such parent is registered and pid
		/// is not negative, a new MenuItem(pid, -1) is created so the child can be attached before
		/// the real parent arrives. A negative unknown pid registers the item without a parent.
		/// Returns the item's id, or -1.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public int SetMenuItem(MenuItem menuItem, int pid)
		{
			if (!m_disposed && menuItem != null)
			{
				MenuItem item = m_Nodes[pid] as MenuItem;
				if (item == null && pid >= 0)
				{
					item = new MenuItem(pid, -1);
					item.Menu = this;
				}

				return this.SetMenuItem(menuItem, item);
			}

			return -1;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public int SetMenuItem(MenuItem menuItem, MenuItem parentItem)
		{
			if (m_disposed)
			{
				return -1;
			}

			// Any item whose Name is already registered is rejected with -1, so names stay unique
			// within the menu.
			if (this.m_MenuItems.ContainsKey(menuItem.Name))
			{
				return -1;
			}

			if (menuItem != null)
			{
				// Get unique key
				if (menuItem.Id < 0)
				{
					// Ids below zero mean unassigned and take the next counter value; explicit ids
					// raise the counter so later assignments skip them. Example: with the counter
					// at 107, an item with id 150 sets it to 150, and the next unassigned item
					// gets 151.
					menuItem.Id = ++m_iMaxKey;
				}
				else if (m_iMaxKey < menuItem.Id)
				{
					m_iMaxKey = menuItem.Id;
				}

				// An entry already stored under this id with Tag -1 hands its Children to the new
				// item, so children already attached to it carry over to the item that replaces it
				// in m_Nodes.
				MenuItem preItem = m_Nodes[menuItem.Id] as MenuItem;
				if (preItem != null)
				{
					if (preItem.Tag == -1)
					{
						menuItem.Children = preItem.Children;
					}
				}

				// Add to hashtable
				menuItem.Menu = this;
				// Overwrites any earlier entry with the same id in the id index.
				m_Nodes[menuItem.Id] = menuItem;
				this.m_MenuItems.Add(menuItem);

				// Join node
				if (parentItem != null)
				{
					// Get parent node
					MenuItem node = m_Nodes[parentItem.Id] as MenuItem;
					if (node == null)
					{
						// An unregistered parent is registered here itself, with its id assigned
						// or the counter raised by the same rule. Its level is not set, so the
						// child's level is left as it was.
						if (parentItem.Id < 0)
						{
							parentItem.Id = ++m_iMaxKey;
						}
						else if (m_iMaxKey < parentItem.Id)
						{
							m_iMaxKey = parentItem.Id;
						}

						parentItem.Menu = this;
						m_Nodes[parentItem.Id] = node = parentItem;
						this.m_MenuItems.Add(node);
					}
					else
					{
						// Levels are pushed down the new subtree only when the parent's level is
						// known, that is not -1.
						if (node.Level != -1)
						{
							this.SetLevel(menuItem, node.Level + 1);
						}
					}

					if (node != null)
					{
						node.AddChild(menuItem);
					}
				}

				return menuItem.Id;
			}

			return -1;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public int SetMenuItem(MenuItem menuItem)
		{
			// Pid 0 is the id the RootItem setter gives the root, so this attaches the item under
			// the root.
			return this.SetMenuItem(menuItem, 0);
		}

		/// <summary>
		/// Detaches the item from its parent and drops it from both indexes. Each child returned by
		/// GetChildren is then removed the same way, so the whole subtree leaves the indexes.
		/// </summary>
		public void RemoveMenuItem(MenuItem menuItem)
		{
			if (menuItem != null)
			{
				MenuItem parentItem = menuItem.Parent;
				if (parentItem != null)
				{
					parentItem.RemoveChild(menuItem);
				}

				m_Nodes.Remove(menuItem.Id);
				m_MenuItems.Remove(menuItem);
				System.Collections.ArrayList children = menuItem.GetChildren();
				if (children != null)
				{
					foreach (MenuItem item in children)
					{
						RemoveMenuItem(item);
					}
				}
			}
		}

		public bool AddUserGroup(string userGroup)
		{
			// Adds the group only when it is non-null and not already present, ignoring case.
			if (userGroup != null && !this.IsEqualGroup(userGroup))
			{
				m_UserGroups.Add(userGroup);
				return true;
			}

			return false;
		}

		public void RemoveUserGroup(string groupName)
		{
			if (groupName != null)
			{
				this.m_UserGroups.Remove(groupName);
			}
		}

		public void RemoveUserGroups()
		{
			this.m_UserGroups.Clear();
		}

		public bool IsEqualPosition(string position)
		{
			return string.Equals(position, this.m_strPosition,
				StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Null matches only a menu with no groups. A name matches, ignoring case, only against one
		/// of the menu's own groups, and never matches a menu without groups.
		/// </summary>
		public bool IsEqualGroup(string userGroup)
		{
			int no = 0;
			if (m_UserGroups != null)
			{
				no = m_UserGroups.Count;
			}

			if (userGroup == null && no == 0)
			{
				return true;
			}
			else if (userGroup != null && no > 0)
			{
				for (int i = 0; i < no; i++)
				{
					string name = this.m_UserGroups[i];
					if (string.Compare(userGroup, name, true, CultureInfo.InvariantCulture) == 0)
					{
						return true;
					}
				}
			}

			return false;
		}

		public bool IsEqualPositionAndUserGroup(string position, string userGroup)
		{
			return this.IsEqualPosition(position) && this.IsEqualGroup(userGroup);
		}

		/// <summary>
		/// Description and Position are taken from m only when non-null, and the groups are merged.
		/// Roots merge through MenuItem.Join, or m's root is adopted when this menu has none.
		/// Adopting assigns the field directly, so the RootItem setter and its index rebuild do not
		/// run.
		/// </summary>
		public void Join(Menu m)
		{
			if (m != null)
			{
				this.m_strDescription = m.Description != null ? m.Description : this.m_strDescription;
				this.m_strPosition = m.Position != null ? m.Position : this.m_strPosition;
				this.m_UserGroups.Join(m.UserGroups);
				if (this.m_RootItem != null)
				{
					this.m_RootItem.Join(m.RootItem);
				}
				else
				{
					this.m_RootItem = m.RootItem;
				}
			}
		}

		/// <summary>
		/// Returns null when equal and a clone when sysmenu is null. Otherwise it builds a menu
		/// with this Name and Guid, the group diff and the root item diff, plus Description or
		/// Position only where this menu's value is non-null and differs. The diffed root goes
		/// through the RootItem setter, so the result is indexed.
		/// </summary>
		public Menu Diff(Menu sysmenu)
		{
			if (sysmenu != null)
			{
				if (!this.IsEqual(sysmenu))
				{
					Menu m = new Menu();
					m.Name = this.Name;
					if (this.Description != null && this.Description != sysmenu.Description)
					{
						m.Description = this.Description;
					}

					if (this.Position != null && this.Position != sysmenu.Position)
					{
						m.Position = this.Position;
					}

					m.UserGroups = this.UserGroups.Diff(sysmenu.UserGroups);
					if (this.RootItem != null)
					{
						m.RootItem = this.RootItem.Diff(sysmenu.RootItem);
					}

					m.Guid = this.Guid;
					return m;
				}

				return null;
			}

			return this.Clone();
		}

		/// <summary>
		/// RootItem is assigned after the other fields, so the clone's indexes are rebuilt from the
		/// cloned tree. StartNumbering is not copied, so the clone's counter starts from 200 plus
		/// the highest tree id.
		/// </summary>
		public Menu Clone()
		{
			Menu m = new Menu();
			m.Name = this.Name;
			m.Description = this.Description;
			m.Guid = this.Guid;
			m.Position = this.Position;
			m.UserGroups = this.UserGroups.Clone();
			m.RootItem = this.RootItem != null ? this.RootItem.Clone() : null;
			return m;
		}

		/// <summary>
		/// Name and Position are compared ignoring case, Description case-sensitively. Groups and
		/// root trees compare through their own IsEqual, and two null roots count as equal.
		/// </summary>
		public bool IsEqual(object obj)
		{
			Menu m = obj as Menu;
			if (m != null && (string.Compare(this.Name, m.Name, true, CultureInfo.InvariantCulture) == 0)
				&& (string.Compare(this.Description, m.Description, false, CultureInfo.InvariantCulture) == 0)
				&& (string.Compare(this.Position, m.Position, true, CultureInfo.InvariantCulture) == 0)
				&& this.UserGroups.IsEqual(m.UserGroups)
				&& (this.RootItem == null ? m.RootItem == null : this.RootItem.IsEqual(m.RootItem)))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Registers node under its own Pid and then its children depth first, in GetChild order,
		/// so each parent is in the id index before its children.
		/// </summary>
		internal void SetItemRecursively(MenuItem node)
		{
			if (node != null)
			{
				this.SetMenuItem(node, node.Pid);
				int count = node.ChildCount;
				if (count > 0)
				{
					for (int i = 0; i < count; i++)
					{
						this.SetItemRecursively(node.GetChild(i));
					}
				}
			}
		}

		/// <summary>
		/// Returns the highest Id in the subtree, or -1 for a null node.
		/// </summary>
		private int GetMaxKey(MenuItem node)
		{
			if (node != null)
			{
				int key = node.Id;
				int childCount = node.ChildCount;
				if (childCount > 0)
				{
					for (int i = 0; i < childCount; i++)
					{
						int dis = this.GetMaxKey(node.GetChild(i));
						if (dis > key)
						{
							key = dis;
						}
					}
				}

				return key;
			}

			return -1;
		}

		/// <summary>
		/// Gives node this level and each descendant one more per generation.
		/// </summary>
		private void SetLevel(MenuItem node, int level)
		{
			if (node != null)
			{
				node.SetLevel(level);
				int count = node.ChildCount;
				if (count > 0)
				{
					for (int i = 0; i < count; i++)
					{
						SetLevel(node.GetChild(i), level + 1);
					}
				}
			}
		}

		/// <summary>
		/// Sets the Menu back-reference again on every item in the name index.
		/// </summary>
		public void Init()
		{
			foreach (MenuItem item in this.m_MenuItems)
			{
				item.Menu = this;
			}
		}

		/// <summary>
		/// Searches this menu, then the item tree, then the user groups, and returns the first hit.
		/// </summary>
		public object GetObjectByGuid(string guid)
		{
			if (this.Guid == guid)
			{
				return this;
			}
			else
			{
				object item = this.RootItem != null ? this.RootItem.GetObjectByGuid(guid) : null;
				if (item == null)
				{
					item = this.UserGroups.GetObjectByGuid(guid);
				}

				return item;
			}
		}
		#endregion
	}

	[Serializable()]
	public class MenuCollection : SmartCollection, IGuidSupport
	{
		private string m_Guid = System.Guid.NewGuid().ToString();

		#region Constructors
		public MenuCollection() : base(typeof(Menu), "Name", true, true)
		{
		}

		public MenuCollection(bool synchronization)
			: base(typeof(Menu), "Name", true, synchronization)
		{
		}
		#endregion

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
		/// Without groups, returns the first menu at the position that has no groups. With groups,
		/// the first menu at the position that either lists one of them or has no groups wins, so
		/// collection order decides. Example: with A (top, admin) before B (top, no groups),
		/// GetMenu("top", "guest") skips A and returns B; with B first, even "admin" gets B.
		/// </summary>
		public Menu GetMenu(string position, params string[] userGroups)
		{
			int count = this.Count;
			if (userGroups == null || userGroups.Length == 0)
			{
				for (int i = 0; i < count; i++)
				{
					Menu menu = (Menu)this[i];
					if (menu != null && menu.IsEqualPositionAndUserGroup(position, null))
					{
						return menu;
					}
				}
			}
			else
			{
				int userGroupNo = userGroups.Length;
				for (int i = 0; i < count; i++)
				{
					Menu menu = (Menu)this[i];
					if (menu != null && menu.IsEqualPosition(position))
					{
						for (int z = 0; z < userGroupNo; z++)
						{
							if (menu.IsEqualGroup(userGroups[z]))
							{
								return menu;
							}
						}

						if (menu.IsEqualGroup(null))
						{
							return menu;
						}
					}
				}
			}

			return null;
		}

		public void Init()
		{
			foreach (Menu m in this)
			{
				m.Init();
			}
		}

		/// <summary>
		/// Menus are matched by Name. A match is merged with Menu.Join, and an unmatched menu from
		/// cc is added as the same instance.
		/// </summary>
		public void Join(MenuCollection cc)
		{
			foreach (Menu ea in cc)
			{
				Menu tea = (Menu)this[ea.Name];
				if (tea != null)
				{
					tea.Join(ea);
				}
				else
				{
					this.Add(ea);
				}
			}
		}

		/// <summary>
		/// Menus missing from syscoll are cloned whole, shared ones are reduced by Menu.Diff and
		/// dropped when equal, and menus only in syscoll are left out. A null syscoll gives a
		/// Clone.
		/// </summary>
		public MenuCollection Diff(MenuCollection syscoll)
		{
			if (syscoll != null)
			{
				MenuCollection col = new MenuCollection();
				foreach (Menu m in this)
				{
					Menu sysm = (Menu)syscoll[m.Name];
					if (sysm != null)
					{
						Menu tm = m.Diff(sysm);
						if (tm != null)
						{
							col.Add(tm);
						}
					}
					else
					{
						col.Add(m.Clone());
					}
				}

				col.Guid = this.Guid;
				return col;
			}

			return this.Clone();
		}

		/// <summary>
		/// Unlike Menu.Clone, this adds the Menu objects themselves, so the copy shares its menus
		/// with this collection and only the Guid and membership are new.
		/// </summary>
		public MenuCollection Clone()
		{
			MenuCollection col = new MenuCollection();
			col.Guid = this.Guid;
			foreach (Menu m in this)
			{
				col.Add(m);
			}

			return col;
		}

		public object GetObjectByGuid(string guid)
		{
			if (this.Guid == guid)
			{
				return this;
			}

			foreach (Menu item in this)
			{
				object o = item.GetObjectByGuid(guid);
				if (o != null)
				{
					return o;
				}
			}

			return null;
		}

		/// <summary>
		/// Requires equal counts and every menu equal to the same-named menu in obj; a name that is
		/// missing there makes Menu.IsEqual return false.
		/// </summary>
		public bool IsEqual(object obj)
		{
			MenuCollection mc = obj as MenuCollection;
			if (mc != null && this.Count == mc.Count)
			{
				foreach (Menu menu in this)
				{
					if (!menu.IsEqual(mc[menu.Name]))
					{
						return false;
					}
				}
				return true;
			}

			return false;
		}
	}
}
