using System;
using System.Collections;
using System.Globalization;
using System.Web;
using System.Xml.Schema;
using System.Xml.Serialization;

using Evvilix.Sys.Lib.Utils;

namespace Evvilix.eShop.Lib.Configuration
{
    /// <summary>
    /// This class holds the menu items hierarchy data and configuration.
    /// </summary>
    [Serializable]
    public class MenuItem : IDisposable, Sys.Lib.IGuidSupport
    {
        // members from serialization
        private string m_Guid = System.Guid.NewGuid().ToString(); 
        private bool m_disposed = false;
        private ArrayList m_Children;
        private bool m_enabled = true;
        private Image m_Image;
        private int m_iSortOrder;
        private int m_iTag;
        private Link m_Link;
        private Menu m_Menu;
        private MenuItem m_Parent;
        private string m_strDescription;
        private string m_strHelpMenuUrl;
        private string m_strName;
        private string m_strStyle;
        private Text m_Text;
        
        private int m_id = -1;
        private int m_iLevel = -1;
        private UserGroupNameCollection m_UserGroups = new UserGroupNameCollection();
        /// <returns>new empty instance of <see cref="MenuItem"/></returns> 
        public MenuItem()
        {
            // A parameterless item takes its own generated Guid as its name, so items built this
            // way still get distinct names for the name-based lookups in GetChild, Join and Diff.
            Name = Guid;
        }
        /// <returns>new instance of <see cref="MenuItem"/> initialized with <paramref name="name"/>.</returns> 
        /// <param name="name">A <see cref="string"/> initializer.</param> 
        public MenuItem(string name)
        {
            Name = name;
        }

        /// <returns>new instance of <see cref="MenuItem"/> initialized with <paramref name="name"/> and <paramref name="id"/>.</returns> 
        /// <param name="name">A <see cref="string"/> initializer.</param> 
        public MenuItem(string name, int id)
        {
            Id = id;
            Name = name;
        }

        /// <returns>new instance of <see cref="MenuItem"/> initialized with <paramref name="text"/> and <paramref name="link"/>.</returns> 
        /// <param name="text">A <see cref="Text"/> initializer.</param> 
        /// <param name="link">A <see cref="Link"/> initializer.</param> 
        public MenuItem(Text text, Link link)
        {
            Text = text;
            Link = link;
        }

        /// <returns>new instance of <see cref="MenuItem"/> initialized with <paramref name="text"/>, <paramref name="link"/> and <paramref name="image"/>.</returns> 
        /// <param name="text">A <see cref="Text"/> initializer.</param> 
        /// <param name="link">A <see cref="Link"/> initializer.</param> 
        /// <param name="image">A <see cref="Image"/> initializer.</param> 
        public MenuItem(Text text, Link link, Image image)
        {
            Text = text;
            Link = link;
            Image = image;
        }
        
        /// <returns>new instance of <see cref="MenuItem"/> initialized with <paramref name="id"/> and <paramref name="tag"/>.</returns> 
        /// <param name="id">A <see cref="int"/> initializer.</param> 
        /// <param name="tag">A <see cref="int"/> initializer.</param> 
        internal MenuItem(int id, int tag)
        {
            Id = id;
            Tag = tag;
        }

        /// <summary>
        /// Releases all resources used by this instance of <see cref="MenuItem"/>.
        /// </summary>
        public void Dispose()
        {
            Dispose(disposing: true);
            System.GC.SuppressFinalize(this);
        }
		
        //Releases all resources used by this instance of the class.
        /// <summary>
        /// Finalizer. Called by the run-time during destruction of the instance if the class does not have <c>Dispose</c> method.
        /// Destructors cannot be defined in structs. They are used only with classes. A class can have only one destructor. A destructor cannot have, parameters, accessibility levels, or a return value, and neither can it be inherited or overloaded. There is also no way to call it explicitly as it is called automatically during garbage collection. 
        /// </summary>
        ~MenuItem()
        {
            Dispose(disposing: false);
        }

        /// <summary>
        /// Releases all resources used by this instance of <see cref="MenuItem"/>.
        /// </summary>
        /// <P>
        /// Set <c>disposing</c> parameter to <c>true</c> to release all of the resources (managed and unmanaged) held by this instance, and
        /// set <c>disposing</c> parameter to <c>false</c> to release the unmanaged resources held only by this instance.
        /// </P>
        /// <param name="disposing"><c>true</c> to release all resources (managed and unmanaged) held by this instance,
        /// <c>false</c> release the unmanaged resources held by this instance.</param>
        private void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Only the children list is disposed here; the parent link and id are cleared
                    // so a disposed item reports Pid -1 of its own children's view and no longer
                    // points up the tree.
                    Utilities.DisposeObject(m_Children);
                    m_id = -1;
                    m_Parent = null;
                    m_Children = null;
                }
                // Set even when called from the finalizer, so a later Dispose call does nothing
                // and AddChild refuses new children from then on.
                m_disposed = true;
            }
        }

        /// <summary>
        /// Gets or sets the name of this Menu Item.
        /// </summary>
        [XmlAttribute]
        public string Name
        {
            get { return m_strName; }
            set { m_strName = Utilities.SetString(value);
            }
        }
        
        /// <summary>
        /// Gets or sets menu Item's URL to additional help page.
        /// </summary>
        [XmlAttribute]
        public string HelpMenuUrl
        {
            get { return m_strHelpMenuUrl; }
            set { m_strHelpMenuUrl = Utilities.SetString(value); }
        }

        /// <summary>
        /// Gets or sets menu Item's style string.
        /// </summary>
        [XmlAttribute]
        public string Style
        {
            get { return m_strStyle; }
            set { m_strStyle = Utilities.SetString(value); }
        }

        /// <summary>
        /// Gets or sets menu Item's sort order.
        /// </summary>
        [XmlAttribute]
        public int SortOrder
        {
            get { return m_iSortOrder; }
            set { m_iSortOrder = value; }
        }
        
        /// <summary>
        /// Gets or sets the state of the menu Item.
        /// </summary>
        [XmlAttribute]
        public bool Enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        /// <summary>
        /// Gets or sets user group ids. That is a set of user groups for which this Menu Item is enabled
        /// to be shown in UI.
        /// </summary>
        [XmlAttribute(AttributeName = "UserGroups")]
        public string UserGroupsAsString
        {
            get
            {
                // An empty group set is written as no attribute at all rather than an empty
                // string, which keeps the XML free of a blank UserGroups attribute.
                if (m_UserGroups.Count == 0)
                    return null;

                return m_UserGroups.SeparatedString;
            }
            set
            {
                m_UserGroups.SeparatedString = value;
            }
        }

        /// <summary>
        /// Gets or sets a string describing this Menu Item.
        /// </summary>
        [XmlElement]
        public string Description
        {
            get { return m_strDescription; }
            set { m_strDescription = Utilities.SetString(value); }
        }

        /// <summary>
        /// Gets or sets a description focused on UI display controlling the text
        /// that will be displayed, tooltip text.
        /// </summary>
        [XmlElement]
        public Text Text
        {
            get { return m_Text; }
            set { m_Text = value; }
        }

        /// <summary>
        /// Gets or sets a description focused on UI display controlling the image file
        /// that will be displayed to the user for this Menu Item.
        /// </summary>
        [XmlElement]
        public Image Image
        {
            get { return m_Image; }
            set { m_Image = value; }
        }

        /// <summary>
        /// Gets or sets a description focused on URl.
        /// </summary>
        [XmlElement]
        public Link Link
        {
            get { return m_Link; }
            set { m_Link = value; }
        }

        /// <summary>
        /// Gets or sets the array of descendant menu Items.
        /// </summary> 
        [XmlArray(ElementName = "SubMenuItems")]
        public MenuItem[] Children
        {
            get
            {
                if(m_Children != null)
                    return (MenuItem[])m_Children.ToArray(typeof(MenuItem));
                    
                return null;
            }
            set
            { 
                // Existing children are cleared before the new ones are added; if the list is
                // still null, AddChild creates it. A null value throws in the foreach, so callers
                // must pass an array, even an empty one.
                if(m_Children != null) 
                    m_Children.Clear();
                    
                foreach (MenuItem mi in value)
                {
                    AddChild(mi);
                }
            }
        }

        /// <summary>
        /// Gets or sets the unique Id of this Menu Item.
        /// </summary>
        [XmlIgnore]
        public int Id
        {
            get { return m_id; }
            set { m_id = value; }
        }

        /// <summary>
        /// Gets the unique Id of the parent Menu Item.
        /// </summary>
        [XmlIgnore]
        public int Pid
        {
            get 
            {
                if (m_Parent == null)
                    return -1;
                return m_Parent.Id;
            }
        }

        /// <summary>
        /// Gets the parent Menu Item; or null if this Menu Item has no parent.
        /// </summary>
        [XmlIgnore]
        public MenuItem Parent
        {
            get { return m_Parent; }
            set 
            {
                // Assigning the same parent again does nothing. Otherwise the item leaves the old
                // parent's list first and then joins the new one, which also sets m_Parent through
                // AddChild.
                if (ReferenceEquals(value, m_Parent) == false)
                {
                    // Setting null removes the item from its parent's list and clears m_Parent.
                    if (m_Parent != null)
                    {
                        m_Parent.RemoveChild(this);
                        m_Parent = null;
                    }

                    if (value != null)
                        value.AddChild(this);
                }                
            }
        }

        /// <summary>
        /// Gets the collection of child Menu Items; or null if this Menu Item has no children.
        /// </summary>
        [XmlIgnore]
        public Menu Menu
        {
            get { return m_Menu; }
            set{ m_Menu = value; }
        }

        /// <summary>
        /// Gets the number of child Menu Items.
        /// </summary>
        [XmlIgnore]
        public int ChildCount
        {
            get
            {
                if (m_Children == null)
                    return 0;
                    
                return m_Children.Count;
            }
        }

        /// <summary>
        /// Gets or sets the collection user groups.
        /// </summary>
        [XmlIgnore]
        public UserGroupNameCollection UserGroups
        {
            get { return m_UserGroups; }
            set 
            {
                // A null assignment empties the current collection instead of storing null, so
                // UserGroups and the string form never see a null collection.
                if (value == null)
                {
                    m_UserGroups.Clear();
                    return;
                }

                m_UserGroups = value; 
            }
        }

        /// <summary>
        /// Gets or sets the integer value not used by the system but to be used by users.
        /// </summary>
        [XmlIgnore]
        public int Tag
        {
            get { return m_iTag; }
            set { m_iTag = value; }
        }

        /// <summary>
        /// Gets level of the MenuItem within the Menu tree.
        /// </summary>
        [XmlIgnore]
        public int Level
        {
            get { return m_iLevel; }
        }

        /// <summary>
        /// Gets the previous sibling Menu Item; or null if this Menu Item has no previous sibling.
        /// </summary>
        [XmlIgnore]
        public MenuItem PreviousSibling
        {
            get
            {
                MenuItem prev = null;

                if (m_Parent != null)
                {
                    foreach (MenuItem mi in m_Parent.Children)
                    {
                        // Siblings are matched here by name, while NextSibling and SiblingPosition
                        // match by Id; items with equal names or equal Ids can give different
                        // answers between these properties.
                        if (mi.Name == Name)
                            break;

                        prev = mi;
                    }
                }

                return prev;
            }
        }

        /// <summary>
        /// Gets the next sibling Menu Item; or null if this Menu Item has no next sibling.
        /// </summary>
        [XmlIgnore]
        public MenuItem NextSibling
        {
            get
            {
                MenuItem next = null;

                bool found = false;
                if (m_Parent != null)
                {
                    foreach (MenuItem mi in m_Parent.Children)
                    {
                        if (found == true)
                        {
                            next = mi;
                            break;
                        }
                        // The match is on Id, and every new item starts with Id -1, so among
                        // siblings that all still have -1 the first one always matches.
                        if (mi.Id == Id)
                        {
                            found = true;
                        }
                    }
                }

                return next;
            }
        }

        /// <summary>
        /// Gets ordinal position within the sibling Menu Items.
        /// </summary>
        [XmlIgnore]
        public int SiblingPosition
        {
            get 
            {
                int position = 0;
                if (m_Parent != null)
                {
                    // Position is one-based: the first child gives 1. If no sibling matches, the
                    // result is the total child count, and an item without a parent gives 0.
                    foreach (MenuItem mi in m_Parent.Children)
                    {
                        position++;
                        if (mi.Id == Id) 
                            break;
                    }
                }
                return position;
            }
        }
        #region IGuidSupport Members

        [XmlIgnore]
        public string Guid
        {
            get	{ return m_Guid;}
            set	{ m_Guid = value;}
        }

        #endregion

        #region Menu Item Methods
            /// <summary>
            /// Gets a direct descendant Menu Item.
            /// </summary>  
            /// <returns>A child <see cref="MenuItem"/>, if child Id exists; or null otherwise.</returns>
            /// <param name="index">The index of requested menu Item.</param> 
            public MenuItem GetChild(int index)
            {
                if (m_Children != null)
                    return m_Children[index] as MenuItem;
                    
                return null;
            }

            /// <summary>
            /// Gets a direct descendant Menu Item.
            /// </summary>  
            /// <returns>A child <see cref="MenuItem"/>, if child name exists; or null otherwise.</returns>
            /// <param name="name">The name of requested Menu Item.</param> 
            public MenuItem GetChild(string name)
            {
                if (m_Children != null)
                {
                    foreach (MenuItem mi in m_Children)
                    {
                        // Child names are matched case-insensitively, so "Home" and "home" count
                        // as the same child.
                        if (string.Compare(name, mi.Name, true, CultureInfo.InvariantCulture) == 0)
                            return mi;
                    }
                }
                return null;
            }

            /// <summary>
            /// Adds new user group name to this selection.
            /// </summary>  
            /// <returns><c>true</c>, if userGroupId added; or <c>false</c> otherwise.</returns>
            /// <param name="userGroup"><see cref="string"/> object, the name of a user group to add to this Menu Item.</param>
            public bool AddUserGroup(string userGroup)
            {
                // A null name or a group already present is rejected and reported as false, so the
                // collection never gets a duplicate through this method.
                if (userGroup != null && m_UserGroups.IsEqualGroup(userGroup) == false)
                {
                    m_UserGroups.Add(userGroup);
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Removes the user group name from this selection.
            /// </summary>  
            /// <param name="userGroup"><see cref="string"/> object, the name of a user group to remove from this Menu Item.</param>
            public void RemoveUserGroup(string userGroup)
            {
                if(userGroup != null && m_UserGroups != null)
                    m_UserGroups.Remove(userGroup);
            }

            /// <summary>
            /// Removes all user groups from this selection.
            /// </summary>  
            public void RemoveUserGroups()
            {
                if (m_UserGroups != null)
                    m_UserGroups.Clear();
            }

            /// <summary>
            /// Determine whether the specified groups are available for this opton item.
            /// </summary>
            /// <param name="userGroup">A <see cref="string"/> representing the name of the user groups.</param>
			/// <returns><c>true</c> if the user group is specified in the configured options; otherwise <c>false</c></returns>
            public bool IsEqualGroup(string userGroup)
            {
                return m_UserGroups.IsEqualGroup(userGroup);
            }

            /// <summary>
            /// Determine whether there are the specified groups is available for this selection. 
            /// If no groups specified (<see cref="UserGroupNameCollection.Count"/> returns 0) then all
            /// user groups are allowed, and the function returns true.
            /// If  the ProgramUserGroupCollection contains userGroup, then the function returns true;
            /// otherwise the function returns false.
            /// </summary>
            /// <param name="userGroups">A <see cref="string"/> representing the userGroups.</param>
			/// <returns><c>true</c> if this selection is available for this user groups; otherwise <c>false</c></returns>
            public bool IsAvailableForGroup(params string[] userGroups)
            {
                return m_UserGroups.IsAvailableForGroup(userGroups);
            }
            #endregion	

        #region ISmartObject Members
            internal void SetLevel(int level)
            {
                m_iLevel = level;
            }
            
            internal ArrayList GetChildren()
            {
                return m_Children;
            }
            internal void AddChild(MenuItem menuItem)
            {
                if(!m_disposed)
                {
                    if(menuItem != null)
                    {
                        // Adding an item that is already a child is ignored, so a child never
                        // appears twice in the list. A disposed item never takes new children.
                        if(m_Children == null || !m_Children.Contains(menuItem))
                        {
                            if(m_Children == null)
                                m_Children = new ArrayList();
                                
                            m_Children.Add(menuItem);
                            // The parent link is set directly rather than through the Parent
                            // setter, which would call back into AddChild.
                            menuItem.m_Parent = this;
                        }
                    }
                }
            }
            internal void RemoveChild(MenuItem child)
            {
                if(m_Children != null && child != null)
                    m_Children.Remove(child);
            }

            /// <summary>
            /// Creates a deep copy of this Menu Item's settings and options.
            /// </summary>  
            /// <returns><see cref="MenuItem"/> contaning a deep clone of this Menu Item.</returns>
            public MenuItem Clone()
            {
                // The deep copy is made by a JSON round trip, so only what the shared serializer
                // settings write is copied; the copy keeps the same Guid and, unless the settings
                // say otherwise, gets no parent.
                string temp = Newtonsoft.Json.JsonConvert.SerializeObject(this, Configuration.eShopConfiguration.JsonSerializerSettings);
                return Newtonsoft.Json.JsonConvert.DeserializeObject<MenuItem>(temp, Configuration.eShopConfiguration.JsonSerializerSettings);
            }

            public void Join(MenuItem mi)
            {
                if (mi == null)
                    return;

                // For strings, a null value in the merged item keeps the current value, while any
                // non-null value, even empty, replaces it.
                m_strDescription = mi.Description ?? m_strDescription;

                if (mi.Link != null)
                {
                    if (m_Link != null)
                        m_Link.Join(mi.Link);
                    else
                        m_Link = mi.Link;
                }
                if (mi.Text != null)
                {
                    // When this item has no Link, Text or Image, the merged item's object itself
                    // is taken over, so both trees then share that same instance.
                    if (Text != null)
                        m_Text.Join(mi.Text);
                    else
                        m_Text = mi.Text;

                }
                if (mi.Image != null)
                {
                    if (m_Image != null)
                        m_Image.Join(mi.Image);
                    else
                        m_Image = mi.Image;
                }

                m_strHelpMenuUrl = mi.HelpMenuUrl ?? m_strHelpMenuUrl;
                // SortOrder and Enabled are always overwritten because value types have no null
                // meaning "not set".
                m_iSortOrder = mi.SortOrder;
                m_strStyle = mi.Style ?? m_strStyle;
                m_enabled = mi.Enabled;
                m_UserGroups.Join(mi.UserGroups);

                if (mi.Children != null)
                {
                    foreach (MenuItem lmi in mi.Children)
                    {
                        bool found = true;
                        if (m_Children != null)
                        {
                            // Existing children are matched by name ignoring case; a match is
                            // merged in place, and only unmatched children are cloned in.
                            foreach (MenuItem kmi in Children)
                            {
                                if (string.Equals(kmi.Name, lmi.Name, StringComparison.OrdinalIgnoreCase))
                                {
                                    kmi.Join(lmi);
                                    // The menu is updated only when this item belongs to one.
                                    if (m_Menu != null)
                                        m_Menu.SetItemRecursively(kmi);
                                    found = false;
                                    break;
                                }
                            }
                        }
                        if (found)
                        {
                            MenuItem newMenuItem = lmi.Clone();
                            // The clone gets Id -1 so the menu can give it its own id when
                            // SetMenuItem attaches it under this item.
                            newMenuItem.Id = -1;
                            // Without a menu the cloned child is dropped, so unmatched children
                            // are only added for items that belong to a menu.
                            if (m_Menu != null)
                            {
                                m_Menu.SetMenuItem(newMenuItem, this);
                                m_Menu.SetItemRecursively(newMenuItem);
                            }
                        }
                    }
                }
            }
            
            /// <summary>
            /// Finds difference between this object and the system object.
            /// </summary>  
            /// <returns><see cref="MenuItem "/>deferences between this object and the system object; if the <paramref name="sysobj"/> and this object are equal - <c>null</c>.</returns>
            /// <param name="sysobj">System object to compare to.</param>
            public MenuItem Diff(MenuItem sysobj)
            {
                if (sysobj != null)
                {
                    // Equal items give null, which tells the caller nothing changed below this
                    // point.
                    if (!IsEqual(sysobj))
                    {
                        // The difference keeps the name and Guid, so it can be matched back to the
                        // source item by name and by Guid.
                        MenuItem diff = new MenuItem();
                        diff.Name = Name;

                        // Strings are written to the difference only when this side has a value
                        // and it is not the same; a value cleared to null is never written.
                        if (Description != null && Description != sysobj.Description)
                            diff.Description = Description;

                        if (this.Link != null)
                            diff.Link = this.Link.Diff(sysobj.Link);

                        if (HelpMenuUrl != null)
                            if (HelpMenuUrl != sysobj.HelpMenuUrl)
                                diff.HelpMenuUrl = m_strHelpMenuUrl;

                        if (this.Text != null)
                            diff.Text = this.Text.Diff(sysobj.Text);

                        if (this.Image != null)
                            diff.Image = this.Image.Diff(sysobj.Image);

                        // SortOrder and Enabled are always copied because their default values
                        // cannot be told apart from "not set".
                        diff.SortOrder = SortOrder;
                        if (this.Style != null && this.Style != sysobj.Style)
                            diff.Style = this.Style;

                        diff.Enabled = Enabled;
                        diff.UserGroups = UserGroups.Diff(sysobj.UserGroups);

                        if (ChildCount > 0)
                        {
                            foreach (MenuItem mi in m_Children)
                            {
                                bool found = true;
                                // Children are matched case-insensitively by name. A child found
                                // on both sides gives its own difference only when it differs; a
                                // child missing on the system side is added as a copy.
                                for (int i = 0; i < sysobj.ChildCount; i++)
                                {
                                    MenuItem sysm = sysobj.GetChild(i);

                                    if (string.Compare(mi.Name, sysm.Name, true, CultureInfo.InvariantCulture) == 0)
                                    {
                                        found = false;

                                        MenuItem mm = mi.Diff(sysm);
                                        if (mm != null)
                                            diff.AddChild(mm);

                                        break;
                                    }
                                }

                                if (found)
                                    diff.AddChild(mi.Clone());
                            }
                        }

                        diff.Guid = Guid;
                        return diff;
                    }

                    return null;
                }

                // With no system object the whole item is the difference, and a clone is returned
                // so the result does not share the tree.
                return Clone();
            }

            public bool IsEqual(object obj)
            {
                MenuItem omi = obj as MenuItem;
                // Name, Style and HelpMenuUrl compare ignoring case, but Description compares
                // case-sensitively.
                if (omi != null &&
                    string.Equals(Name, omi.Name, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(Description, omi.Description, StringComparison.Ordinal) &&
                    string.Equals(Style, omi.Style, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(m_strHelpMenuUrl, omi.HelpMenuUrl, StringComparison.OrdinalIgnoreCase) &&
                    Enabled == omi.Enabled &&
                    SortOrder == omi.SortOrder &&
                    UserGroups.IsEqual(omi.UserGroups))
                {

                    if (this.Link != null && omi.Link != null)
                    {
                        if (!this.Link.IsEqual(omi.Link))
                            return false;
                    }
                    else if (!ReferenceEquals(this.Link, omi.Link))
                    {
                        return false;
                    }

                    if (this.Text != null && omi.Text != null)
                    {
                        if (!this.Text.IsEqual(omi.Text))
                            return false;
                    }
                    else if (!ReferenceEquals(this.Text, omi.Text))
                    {
                        return false;
                    }

                    if (this.Image != null && omi.Image != null)
                    {
                        if (!this.Image.IsEqual(omi.Image))
                            return false;
                    }
                    else if (!ReferenceEquals(this.Image, omi.Image))
                    {
                        return false;
                    }

                    if (ChildCount != omi.ChildCount)
                        return false;

                    if (ChildCount > 0)
                    {
                        for (int i = 0; i < ChildCount; i++)
                        {
                            MenuItem mi = GetChild(i);
                            // Children are paired by name, not by position, so order does not
                            // matter. A missing name gives null and IsEqual then returns false.
                            MenuItem sysmi = omi.GetChild(mi.Name);
                            if (!mi.IsEqual(sysmi))
                                return false;
                        }
                    }

                    return true;
                }
                return false;
            }

            /// <summary>
            /// This function retrievs an isolated option object, such as, a <see cref="MenuItem"/>, a <see cref="Sys.Lib.UserGroupNameCollection"/> object, and others.
            /// It allows fine grain isolation of a specific object.
            /// </summary>
            /// <param name="guid">A unique identified of the <see cref="MenuItem"/> object.</param>
            /// <returns>an object with the avarage specified Guid.</returns>
            public object GetObjectByGuid(string guid)
            {
                // The search is depth-first, in order: this item, Link, Text, Image, user groups,
                // then each child with its own subtree. The first match wins.
                if (this.Guid == guid)
                    return this;

                object res = null;
                if (this.Link != null)
                {
                    res = Link.GetObjectByGuid(guid);
                    if (res != null)
                        return res;
                }

                if (this.Text != null)
                {
                    res = Text.GetObjectByGuid(guid);
                    if (res != null)
                        return res;
                }

                if (this.Image != null)
                {
                    res = Image.GetObjectByGuid(guid);
                    if (res != null)
                        return res;
                }

                if (this.UserGroups != null)
                {
                    res = UserGroups.GetObjectByGuid(guid);
                    if (res != null)
                        return res;
                }

                if (m_Children != null)
                { 
                    foreach (MenuItem mi in m_Children)
                    {
                        res = mi.GetObjectByGuid(guid);
                        if (res != null)
                            return res;
                    }
                }

                return res;
            }
            #endregion
    }
}
