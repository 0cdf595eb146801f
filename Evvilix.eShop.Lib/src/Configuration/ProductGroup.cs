using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.eShop.Lib.Configuration
{
    /// <summary>
    /// The product group tree imported from the ERP. The root item has Id 0; main, intermediate
    /// and sub groups hang below it. Intermediate and sub group Ids carry the offsets
    /// IntermediateGroupAdd and SubGroupAdd so that the Ids of all levels stay unique.
    /// </summary>
    [Serializable]
    public class ProductGroup : IGuidSupport
    {
        private string m_Guid = System.Guid.NewGuid().ToString();
        private string m_strName;
        private ProductGroupItem m_RootItem;
        private Hashtable m_Nodes = new Hashtable();

        public ProductGroup()
        {
            RootItem = new ProductGroupItem("Root");
        }

        public ProductGroup(string name) : this()
        {
            Name = name;
        }

        [XmlAttribute]
        public string Name
        {
            get { return m_strName; }
            set { m_strName = Utilities.SetString(value); }
        }

        [XmlAttribute]
        public int IntermediateGroupAdd { get; set; }

        [XmlAttribute]
        public int SubGroupAdd { get; set; }

        /// <summary>
        /// Assigning a root makes it Id 0 without a parent and rebuilds the id table from the tree.
        /// </summary>
        [XmlElement(ElementName = "RootItem")]
        public ProductGroupItem RootItem
        {
            get { return m_RootItem; }
            set
            {
                m_RootItem = value ?? new ProductGroupItem("Root");
                m_RootItem.Id = 0;
                m_RootItem.Parent = null;
                m_Nodes.Clear();
                _AddNodes(m_RootItem);
            }
        }

        /// <summary>
        /// All items of the tree, the root included.
        /// </summary>
        [XmlIgnore]
        public ICollection ProductGroupItems
        {
            get
            {
                return m_Nodes.Values;
            }
        }

        [XmlIgnore]
        public ProductGroupItem this[int id]
        {
            get
            {
                return m_Nodes[id] as ProductGroupItem;
            }
        }

        [XmlIgnore]
        public string Guid
        {
            get { return m_Guid; }
            set { m_Guid = value; }
        }

        /// <summary>
        /// The item with the Id, enabled or not.
        /// </summary>
        public ProductGroupItem ProductGroupItem(int id)
        {
            return this[id];
        }

        /// <summary>
        /// Places item under the item with Id parentId (0 is the root). Without such a parent
        /// the item is not placed.
        /// </summary>
        public void SetProductGroupItem(ProductGroupItem item, int parentId)
        {
            ProductGroupItem parent = this[parentId];
            if (item != null && parent != null)
            {
                item.Parent = parent;
                _AddNodes(item);
            }
        }

        /// <summary>
        /// All items of the tree, the root included.
        /// </summary>
        public List<ProductGroupItem> GetAllProductGroupItems()
        {
            return ProductGroupItems.Cast<ProductGroupItem>().ToList();
        }

        /// <summary>
        /// The item with the Id when it is enabled and available to the user groups; otherwise null.
        /// </summary>
        public ProductGroupItem GetProductGroupItem(int id, params string[] userGroups)
        {
            ProductGroupItem item = this[id];
            if (item != null && item.Enabled && item.IsAvailableForGroup(userGroups))
            {
                return item;
            }
            return null;
        }

        /// <summary>
        /// The enabled items available to the user groups.
        /// </summary>
        public List<ProductGroupItem> GetProductGroupItems(params string[] userGroups)
        {
            return GetAllProductGroupItems().Where(item => item.Enabled && item.IsAvailableForGroup(userGroups)).ToList();
        }

        public object GetObjectByGuid(string guid)
        {
            if (Guid == guid)
            {
                return this;
            }
            return m_RootItem?.GetObjectByGuid(guid);
        }

        private void _AddNodes(ProductGroupItem item)
        {
            m_Nodes[item.Id] = item;
            if (item.Children != null)
            {
                foreach (ProductGroupItem child in item.Children)
                {
                    _AddNodes(child);
                }
            }
        }
    }

    /// <summary>
    /// One product group of the <see cref="ProductGroup"/> tree.
    /// </summary>
    [Serializable]
    public class ProductGroupItem : IGuidSupport
    {
        private string m_Guid = System.Guid.NewGuid().ToString();
        private string m_strName;
        private string m_strMemo;
        private bool m_enabled = true;
        private ProductGroupItem m_Parent;
        private List<ProductGroupItem> m_Children;
        private UserGroupNameCollection m_UserGroups = new UserGroupNameCollection();

        public ProductGroupItem()
        {
        }

        public ProductGroupItem(string name)
        {
            Name = name;
        }

        [XmlAttribute]
        public int Id { get; set; }

        /// <summary>
        /// The group number in the ERP; -1 when not set.
        /// </summary>
        [XmlAttribute]
        public int ErpId { get; set; } = -1;

        [XmlAttribute]
        public string Name
        {
            get { return m_strName; }
            set { m_strName = Utilities.SetString(value); }
        }

        [XmlAttribute]
        public bool Enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        [XmlAttribute]
        public ProductGroupLevel GlobalLevel { get; set; }

        [XmlAttribute]
        public int SortOrder { get; set; }

        [XmlAttribute]
        public bool UseStandardIcon { get; set; }

        [XmlAttribute(AttributeName = "UserGroups")]
        public string UserGroupsAsString
        {
            get { return m_UserGroups.Count == 0 ? null : m_UserGroups.SeparatedString; }
            set { m_UserGroups.SeparatedString = value; }
        }

        [XmlElement]
        public string Memo
        {
            get { return m_strMemo; }
            set { m_strMemo = Utilities.SetString(value); }
        }

        [XmlElement]
        public string MemoFile { get; set; }

        [XmlElement]
        public string GroupImageFile { get; set; }

        [XmlElement]
        public Text Title { get; set; }

        [XmlElement]
        public Image GroupImage { get; set; }

        [XmlElement]
        public Image IconImage { get; set; }

        [XmlArray(ElementName = "ProductGroupItems")]
        public ProductGroupItem[] Children
        {
            get { return m_Children?.ToArray(); }
            set
            {
                m_Children = null;
                if (value != null)
                {
                    foreach (ProductGroupItem item in value)
                    {
                        if (item.m_Parent == this)
                        {
                            item.m_Parent = null;
                        }
                        item.Parent = this;
                    }
                }
            }
        }

        /// <summary>
        /// Setting the parent moves the item from the old parent's children to the new one's.
        /// </summary>
        [XmlIgnore]
        public ProductGroupItem Parent
        {
            get { return m_Parent; }
            set
            {
                if (!ReferenceEquals(value, m_Parent))
                {
                    m_Parent?.m_Children?.Remove(this);
                    m_Parent = value;
                    if (value != null)
                    {
                        value.m_Children = value.m_Children ?? new List<ProductGroupItem>();
                        value.m_Children.Add(this);
                    }
                }
            }
        }

        /// <summary>
        /// Id of the parent; -1 for the root.
        /// </summary>
        [XmlIgnore]
        public int Pid
        {
            get { return m_Parent == null ? -1 : m_Parent.Id; }
        }

        /// <summary>
        /// Depth in the tree; the root is 0, main groups 1.
        /// </summary>
        [XmlIgnore]
        public int Level
        {
            get { return m_Parent == null ? 0 : m_Parent.Level + 1; }
        }

        [XmlIgnore]
        public int ChildCount
        {
            get { return m_Children == null ? 0 : m_Children.Count; }
        }

        /// <summary>
        /// Free for the importer: the Id of the parent while the tree is built.
        /// </summary>
        [XmlIgnore]
        public int Tag { get; set; }

        [XmlIgnore]
        public UserGroupNameCollection UserGroups
        {
            get { return m_UserGroups; }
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

        [XmlIgnore]
        public string Guid
        {
            get { return m_Guid; }
            set { m_Guid = value; }
        }

        /// <summary>
        /// No user groups means available to all.
        /// </summary>
        public bool IsAvailableForGroup(params string[] userGroups)
        {
            return m_UserGroups.IsAvailableForGroup(userGroups);
        }

        /// <summary>
        /// The enabled children available to the user groups.
        /// </summary>
        public IEnumerable<ProductGroupItem> GetChildren(params string[] userGroups)
        {
            if (m_Children == null)
            {
                return Enumerable.Empty<ProductGroupItem>();
            }
            return m_Children.Where(item => item.Enabled && item.IsAvailableForGroup(userGroups)).ToList();
        }

        /// <summary>
        /// The enabled items below this one, depth first, reached through enabled items available
        /// to the user groups.
        /// </summary>
        public IEnumerable<ProductGroupItem> GetDescendants(params string[] userGroups)
        {
            foreach (ProductGroupItem child in GetChildren(userGroups))
            {
                yield return child;
                foreach (ProductGroupItem item in child.GetDescendants(userGroups))
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Gives this item and every item below it the user groups.
        /// </summary>
        public void SetUserGroupsRecursively(string userGroups)
        {
            UserGroupsAsString = userGroups;
            if (m_Children != null)
            {
                foreach (ProductGroupItem child in m_Children)
                {
                    child.SetUserGroupsRecursively(userGroups);
                }
            }
        }

        public object GetObjectByGuid(string guid)
        {
            if (Guid == guid)
            {
                return this;
            }
            object res = Title?.GetObjectByGuid(guid) ?? GroupImage?.GetObjectByGuid(guid)
                ?? IconImage?.GetObjectByGuid(guid) ?? m_UserGroups.GetObjectByGuid(guid);
            if (res == null && m_Children != null)
            {
                foreach (ProductGroupItem child in m_Children)
                {
                    res = child.GetObjectByGuid(guid);
                    if (res != null)
                    {
                        break;
                    }
                }
            }
            return res;
        }
    }
}
