/*
 * Defines configuration modules, module groups and module implementations, each paired with a
 * keyed collection, and gives them the same set of operations: Join merges another instance into
 * this one, Diff builds the minimal delta against a reference copy, Clone deep-copies, IsEqual
 * compares by value, and GetObjectByGuid searches down the tree by GUID. A Module owns eight child
 * collections and passes each of these operations on to them in the same fixed order. Collections
 * pair their elements by key: modules and groups by Name, and implementations by culture plus
 * design. A typical flow merges a stored configuration into the loaded one with Join, and later
 * computes a delta against a reference copy with Diff.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Utils;
using Evvilix.Sys.Lib.Xml;

namespace Evvilix.eShop.Lib.Configuration
{
    /// <summary>
    /// Named configuration unit that holds scalar settings plus eight child collections; most of
    /// its operations run across all those collections in turn.
    /// </summary>
    [Serializable]
	public class Module : IComparable, IGuidSupport
	{
		/// <summary>
		/// Identity used by GetObjectByGuid, Clone and Diff; it starts as a fresh GUID for every
		/// new instance, so copies must set it explicitly to keep the same identity.
		/// </summary>
		[ System.Xml.Serialization.XmlIgnore ] private string m_Guid = System.Guid.NewGuid().ToString();

        /// <summary>
        /// Runtime-only number that GetModuleByTag searches by; its default is 0.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore] private int m_iTag;

        private bool m_IsTemplate;

        private string m_strDescription;

        private string m_strModuleGroup;

        private string m_strName;

        /// <summary>
        /// Each collection is created up front, and the setters below never store null, so callers
        /// can use them without null checks.
        /// </summary>
        private ImageCollection m_Images = new ImageCollection();

        private ModuleImplementationCollection m_Implementations = new ModuleImplementationCollection();

        private IncludeModuleCollection m_IncludeModules = new IncludeModuleCollection();

        private MenuCollection m_Menus = new MenuCollection();

        private PropertyCollection m_Props = new PropertyCollection();

        private StyleSheetCollection m_StyleSheets = new StyleSheetCollection();

        private TextCollection m_Texts = new TextCollection();

        private WebAttributeCollection m_WebAttributes = new WebAttributeCollection();

		public Module()
		{
		}

		/// <summary>
		/// Goes through the property setters, so both values pass through Utilities.SetString.
		/// </summary>
		public Module(string name, string description)
		{
			Name = name;
			Description = description;
		}

		/// <summary>
		/// Same value as Guid, exposed under a second name.
		/// </summary>
		public string UniqueId => m_Guid;

		[XmlIgnore]
		public int Tag
		{
			get
			{
                return m_iTag;
            }
			set
			{
                m_iTag = value;
            }
		}

		[XmlIgnore]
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
		/// The getter never returns null: an unnamed module gets a random GUID as its name the
		/// first time it is read. Two unnamed modules therefore never match by name in a
		/// collection.
		/// </summary>
		[XmlAttribute(AttributeName = "Name")]
		public string Name
		{
			get
			{
				if (m_strName == null)
				{
					m_strName = System.Guid.NewGuid().ToString();
				}
				return m_strName;
			}
			set
			{
                m_strName = Utilities.SetString(value);
            }
		}

		[XmlAttribute(AttributeName = "IsTemplate")]
		public bool IsTemplate
		{
			get
			{
                return m_IsTemplate;
            }
			set
			{
                m_IsTemplate = value;
            }
		}
		[XmlArray(ElementName = "Props"), XmlArrayItem(typeof(Property), ElementName = "Prop")]
		public PropertyCollection Props
		{
			get
			{
                return m_Props;
            }
			// A null assignment, such as from a deserializer, empties the existing collection
			// instead of storing null; the other collection setters follow the same rule.
			set
			{
                if (value != null)
                {
                    m_Props = value;
                    return;
                }
                ((SmartCollection)m_Props).Clear();
            }
		}
		[XmlElement(ElementName = "Description")]
		public string Description
		{
			get
			{
                return m_strDescription;
            }
			set
			{
                m_strDescription = Utilities.SetString(value);
            }
		}
		[XmlElement(ElementName = "ModuleGroup")]
		public string ModuleGroup
		{
			get
			{
                return m_strModuleGroup;
            }
			set
			{
                m_strModuleGroup = Utilities.SetString(value);
            }
		}
		[XmlArray(ElementName = "ModuleImplementations"), XmlArrayItem(typeof(ModuleImplementation), ElementName = "ModuleImplementation")]
		public ModuleImplementationCollection Implementations
		{
			get
			{
                return m_Implementations;
            }
			set
			{
                if (value != null)
                {
                    m_Implementations = value;
                    return;
                }
                m_Implementations.Clear();
            }
		}
		[XmlArray(ElementName = "StyleSheets"), XmlArrayItem(typeof(StyleSheet), ElementName = "StyleSheet")]
		public StyleSheetCollection StyleSheets
		{
			get
			{
                return m_StyleSheets;
            }
			set
			{
                if (value != null)
                {
                    m_StyleSheets = value;
                    return;
                }
                m_StyleSheets.Clear();
            }
		}
		[XmlArray(ElementName = "Menus"), XmlArrayItem(typeof(Menu), ElementName = "Menu")]
		public MenuCollection Menus
		{
			get
			{
                return m_Menus;
            }
			set
			{
                if (value != null)
                {
                    m_Menus = value;
                    return;
                }
                m_Menus.Clear();
            }
		}
		[XmlArray(ElementName = "WebAttributes"), XmlArrayItem(typeof(WebAttribute), ElementName = "WebAttribute")]
		public WebAttributeCollection WebAttributes
		{
			get
			{
                return m_WebAttributes;
            }
			set
			{
                if (value != null)
                {
                    m_WebAttributes = value;
                    return;
                }
                m_WebAttributes.Clear();
            }
		}
		[XmlArray(ElementName = "Texts"), XmlArrayItem(typeof(Text), ElementName = "Text")]
		public TextCollection Texts
		{
			get
			{
                // Re-sorts by key only when something has marked the collection dirty, then clears
                // the flag, so reads after changes see a sorted list without sorting on every
                // access.
                if (m_Texts.IsDirty)
                {
                    m_Texts.SortKey();
                    m_Texts.IsDirty = false;
                }
                return m_Texts;
            }
			set
			{
				// An incoming collection is sorted at once and marked clean, so the getter does
				// not need to sort it again.
				if (value != null)
				{
                    m_Texts = value;
                    m_Texts.SortKey();
                    m_Texts.IsDirty = false;
                }
				else
				{
                    m_Texts.Clear();
                    m_Texts.IsDirty = false;
                }
			}
		}
		[XmlArray(ElementName = "Images"), XmlArrayItem(typeof(Image), ElementName = "Image")]
		public ImageCollection Images
		{
			get
			{
                if (m_Images.IsDirty)
                {
                    m_Images.SortKey();
                    m_Images.IsDirty = false;
                }
                return m_Images;
            }
			set
			{
				if (value != null)
				{
                    m_Images = value;
                    m_Images.SortKey();
                    m_Images.IsDirty = false;
                }
				else
				{
                    m_Images.Clear();
                    m_Images.IsDirty = false;
                }
			}
		}
		[XmlArray(ElementName = "IncludeModules"), XmlArrayItem(typeof(IncludeModule), ElementName = "IncludeModule")]
		public IncludeModuleCollection IncludeModules
		{
			get
			{
                return m_IncludeModules;
            }
			set
			{
				if (value == null)
				{
                    m_IncludeModules.Clear();
                }
				else
				{
                    m_IncludeModules = value;
                }
			}
		}

		/// <summary>
		/// Deep copy made by a JSON round trip with the shared eShopConfiguration settings; only
		/// the members those settings serialize carry over.
		/// </summary>
		public Module Clone()
		{
			var jsonString = JsonConvert.SerializeObject(this, eShopConfiguration.JsonSerializerSettings);
			return JsonConvert.DeserializeObject<Module>(jsonString, eShopConfiguration.JsonSerializerSettings);
		}

        /// <summary>
        /// Merges m into this module in place: Name is left as it is because collections pair
        /// modules by name, null scalars in m keep the current values, and each child collection
        /// merges its own entries.
        /// </summary>
        public void Join(Module m)
        {
            if (m != null)
            {
                m_strDescription = m.Description ?? m_strDescription;
                m_strModuleGroup = m.ModuleGroup ?? m_strModuleGroup;
                // Unlike the strings, IsTemplate has no "unset" state, so m's value always wins.
                m_IsTemplate = m.IsTemplate;
                m_Props.Join(m.Props);
                m_Implementations.Join(m.Implementations);
                m_Menus.Join(m.Menus);
                m_WebAttributes.Join(m.WebAttributes);
                m_StyleSheets.Join(m.StyleSheets);
                m_Texts.Join(m.Texts);
                m_Images.Join(m.Images);
                m_IncludeModules.Join(m.IncludeModules);
            }
        }

        /// <summary>
        /// Returns null when sysobj is equal by value, and a full clone when sysobj is null.
        /// Otherwise it returns a sparse module holding Name and Guid for identification, changed
        /// scalars, and the per-collection deltas.
        /// </summary>
        public Module Diff(Module sysobj)
		{
			if (sysobj != null)
			{
				if (!IsEqual(sysobj))
				{
					var mm = new Module
					{
                        Name = Name
                    };
                    // A null local Description is never written into the delta, so a missing value
                    // cannot erase the reference value. For example, "A" against "B" gives "A",
                    // while null against "B" leaves the delta's Description null.
                    if (Description != null && Description != sysobj.Description)
					{
                        mm.Description = Description;
                    }
                    if (ModuleGroup != null && ModuleGroup != sysobj.ModuleGroup)
					{
                        mm.ModuleGroup = ModuleGroup;
                    }
                    // IsTemplate is copied whether or not it differs, because a bool cannot mark
                    // "unchanged".
                    mm.IsTemplate = IsTemplate;
                    mm.Props = Props.Diff(sysobj.Props);
                    mm.Implementations = Implementations.Diff(sysobj.Implementations);
                    mm.Menus = Menus.Diff(sysobj.Menus);
                    mm.WebAttributes = WebAttributes.Diff(sysobj.WebAttributes);
                    mm.StyleSheets = StyleSheets.Diff(sysobj.StyleSheets);
                    mm.Texts = Texts.Diff(sysobj.Texts);
                    mm.Images = Images.Diff(sysobj.Images);
                    mm.IncludeModules = IncludeModules.Diff(sysobj.IncludeModules);
                    // The delta keeps the source GUID so it can be traced back to this module.
                    mm.Guid = Guid;
					return mm;
				}
				return null;
			}
			// With no reference to compare against, the whole module counts as new.
			return Clone();
		}

		/// <summary>
		/// Depth-first search: this module first, then the child collections in a fixed order. The
		/// first hit is returned, and null means no match anywhere below.
		/// </summary>
		public object GetObjectByGuid(string guid)
		{
			if (Guid == guid)
			{
				return this;
			}
			// Only Props is null-checked; the other collections are used directly.
			if (Props != null)
			{
				var result = Props.GetObjectByGuid(guid);
				if (result != null)
				{
					return result;
				}
			}
			var result2 = Implementations.GetObjectByGuid(guid);
			if (result2 != null)
			{
				return result2;
			}
			var result3 = Menus.GetObjectByGuid(guid);
			if (result3 != null)
			{
				return result3;
			}
			var result4 = WebAttributes.GetObjectByGuid(guid);
			if (result4 != null)
			{
				return result4;
			}
			var result5 = StyleSheets.GetObjectByGuid(guid);
			if (result5 != null)
			{
				return result5;
			}
			var result6 = Texts.GetObjectByGuid(guid);
			if (result6 != null)
			{
				return result6;
			}
			var result7 = Images.GetObjectByGuid(guid);
			if (result7 != null)
			{
				return result7;
			}
			var result8 = IncludeModules.GetObjectByGuid(guid);
			if (result8 != null)
			{
				return result8;
			}
			return null;
		}

		/// <summary>
		/// Name is compared without case, while Description and ModuleGroup are compared with case.
		/// Every child collection must also report equality. A non-Module argument, including null,
		/// gives false.
		/// </summary>
		public bool IsEqual(object obj)
		{
			if (obj is Module m && string.Compare(Name, m.Name, ignoreCase: true, CultureInfo.InvariantCulture) == 0 && string.Compare(Description, m.Description, ignoreCase: false, CultureInfo.InvariantCulture) == 0 && string.Compare(ModuleGroup, m.ModuleGroup, ignoreCase: false, CultureInfo.InvariantCulture) == 0 && IsTemplate == m.IsTemplate && Props.IsEqual(m.Props) && Implementations.IsEqual(m.Implementations) && Menus.IsEqual(m.Menus) && WebAttributes.IsEqual(m.WebAttributes) && StyleSheets.IsEqual(m.StyleSheets) && Texts.IsEqual(m.Texts) && Images.IsEqual(m.Images) && IncludeModules.IsEqual(m.IncludeModules))
			{
				return true;
			}
			return false;
		}

        /// <summary>
        /// Only the menus need initialization here; callers go through ModuleCollection.Init to
        /// reach every module.
        /// </summary>
        public void Init()
        {
            this.m_Menus.Init();
        }

        #region IComparable Members

        /// <summary>
        /// A null or non-Module argument sorts before this module. Otherwise modules are ordered by
        /// name, ignoring case, with the invariant culture.
        /// </summary>
        public int CompareTo(object obj)
		{
			var m = obj as Module;
			if (m == null)
			{
				return 1;
			}
			return string.Compare(Name, m.Name, ignoreCase: true, CultureInfo.InvariantCulture);
		}

        #endregion IComparable Members
        /// <summary>
        /// Looks up a property by name in Props and converts its value to T. A missing property or
        /// a null value returns defaultValue, so GetProperty&lt;int&gt;("X", 5) gives 5 when no
        /// property named X exists.
        /// </summary>
        public T GetProperty<T>(string propertyName, T defaultValue = default(T))
        {
            var obj = ((SmartCollection)Props)[propertyName] as Property;
            if (obj?.Value == null)
            {
                return defaultValue;
            }
            // The conversion goes through the library's Convert<T> extension, so a value it cannot
            // convert fails there instead of falling back to the default.
            return ((object)obj.Value).Convert<T>();
        }
    }

    /// <summary>
    /// Module list keyed by module name; the base constructor receives the key member "Name" and
    /// ignoreKeyCase true.
    /// </summary>
    [Serializable]
	public class ModuleCollection : SmartCollection, IGuidSupport
	{
        private string m_Guid = System.Guid.NewGuid().ToString();

        /// <summary>
        /// The parameterless form passes synchronized true; the other overload lets the caller
        /// choose.
        /// </summary>
        public ModuleCollection()
            : base(typeof(Module), "Name", ignoreKeyCase: true, synchronized: true)
        {
        }

        public ModuleCollection(bool synchronization)
            : base(typeof(Module), "Name", ignoreKeyCase: true, synchronization)
        {
        }

		[XmlIgnore]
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
		/// Returns the first module with a matching Tag. Because unset tags are 0, asking for 0
		/// returns the first untagged module.
		/// </summary>
		public Module GetModuleByTag(int tag)
		{
			return this.Cast<Module>().FirstOrDefault(m => m.Tag == tag);
		}

		/// <summary>
		/// Collects names, in collection order, of modules whose group matches without case. A null
		/// moduleGroup matches modules with no group, and no match gives an empty array.
		/// </summary>
		public string[] GetModulesForModuleGroup(string moduleGroup)
		{
			var list = new ArrayList();
			foreach (Module item in this)
			{
				if (string.Compare(item.ModuleGroup, moduleGroup, ignoreCase: true, CultureInfo.InvariantCulture) == 0)
				{
					list.Add(item.Name);
				}
			}
			return (string[])list.ToArray(typeof(string));
		}

		/// <summary>
		/// Merges by name: a module already present absorbs the incoming one through Module.Join,
		/// and an unknown name adds the incoming instance itself, not a copy, so the two
		/// collections then share it.
		/// </summary>
		public void Join(ModuleCollection cc)
		{
			if (cc != null)
			{
				foreach (Module mm in cc)
				{
					// A null result from the name lookup is treated as "not present".
					var m = (Module)this[mm.Name];
					if (m != null)
					{
                        m.Join(mm);
                    }
					else
					{
                        Add(mm);
                    }
				}
			}
		}

        public void Init()
        {
            foreach (Module item in this)
            {
                item.Init();
            }
        }

        /// <summary>
        /// Produces only what differs from syscoll: modules equal to their namesake are dropped,
        /// changed ones become sparse deltas, and modules missing from syscoll are cloned whole.
        /// Modules that exist only in syscoll do not appear in the result.
        /// </summary>
        public ModuleCollection Diff(ModuleCollection syscoll)
		{
			if (syscoll != null)
			{
				var result = new ModuleCollection();
				foreach (Module item in this)
				{
					var sysobj = (Module)syscoll[item.Name];
					if (sysobj != null)
					{
						var diff = item.Diff(sysobj);
						if (diff != null)
						{
                            result.Add(diff);
                        }
					}
					else
					{
                        result.Add(item.Clone());
                    }
				}
				// The result takes this collection's GUID so GUID lookups still reach it.
				result.Guid = Guid;
				return result;
			}
			return Clone();
		}

		/// <summary>
		/// Clones every module and keeps the collection GUID, so the copy answers the same
		/// GetObjectByGuid queries.
		/// </summary>
		public ModuleCollection Clone()
		{
			var result = new ModuleCollection();
			foreach (Module item in this)
			{
				result.Add(item.Clone());
			}
			result.Guid = Guid;
			return result;
		}

		/// <summary>
		/// Checks the collection's own GUID first, then searches each module's subtree in order.
		/// </summary>
		public object GetObjectByGuid(string guid)
		{
			if (Guid == guid)
			{
				return this;
			}
			foreach (Module item in this)
			{
				var objectByGuid = item.GetObjectByGuid(guid);
				if (objectByGuid != null)
				{
					return objectByGuid;
				}
			}
			return null;
		}

		/// <summary>
		/// Equal counts plus an equal namesake for each module. A name missing from obj yields a
		/// null lookup, which Module.IsEqual rejects, so the result is false.
		/// </summary>
		public bool IsEqual(object obj)
		{
			if (obj is ModuleCollection m && Count == m.Count)
			{
				foreach (Module mm in this)
				{
					if (!mm.IsEqual(m[mm.Name]))
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}

    }

    /// <summary>
    /// Orders modules by name, ignoring case; null or non-Module values sort first, and two of them
    /// compare equal.
    /// </summary>
    public class ModuleComparer : IComparer
	{
		#region IComparer Members

		public int Compare(object x, object y)
		{
			var m = x as Module;
			var m2 = y as Module;
			if (m == null && m2 == null)
			{
				return 0;
			}
			if (m == null)
			{
				return -1;
			}
			if (m2 == null)
			{
				return 1;
			}
			return string.Compare(m.Name, m2.Name, ignoreCase: true, CultureInfo.InvariantCulture);
		}

		#endregion
	}

    /// <summary>
    /// A named group label with a free-text description; modules point to it through their
    /// ModuleGroup string.
    /// </summary>
    [Serializable]
	public class ModuleGroup : IGuidSupport
	{
		[XmlIgnore]
        private string m_Guid = System.Guid.NewGuid().ToString();
        private string m_strDescription;
        private string m_strName;

        public ModuleGroup()
        {
        }

        /// <summary>
        /// Writes the fields directly, so unlike the property setters these values do not pass
        /// through Utilities.SetString.
        /// </summary>
        public ModuleGroup(string name, string description)
        {
            m_strName = name;
            m_strDescription = description;
        }

        [XmlIgnore]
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

		[XmlAttribute]
		public string Name
		{
			get
			{
                return m_strName;
            }
			set
			{
                m_strName = Utilities.SetString(value);
            }
		}

		[XmlText]
		public string Description
		{
			get
			{
                return m_strDescription;
            }
			set
			{
                m_strDescription = Utilities.SetString(value);
            }
		}

        /// <summary>
        /// Only Description is merged, and only when mg has one; the name is the matching key and
        /// stays unchanged.
        /// </summary>
        public void Join(ModuleGroup mg)
        {
            if (mg != null)
            {
                m_strDescription = mg.Description ?? m_strDescription;
            }
        }

        /// <summary>
        /// Returns null when mg is equal, a clone when mg is null, and otherwise a group with Name,
        /// Guid and the Description only if the local one is non-null and different.
        /// </summary>
        public ModuleGroup Diff(ModuleGroup mg)
		{
			if (mg != null)
			{
				if (!IsEqual(mg))
				{
					var moduleGroup = new ModuleGroup
					{
                        Name = Name
                    };
                    if (Description != null && Description != mg.Description)
					{
                        moduleGroup.Description = Description;
                    }
                    moduleGroup.Guid = Guid;
					return moduleGroup;
				}
				return null;
			}
			return Clone();
		}

		/// <summary>
		/// Copies through the setters, so Name and Description pass through Utilities.SetString
		/// again, and the GUID is kept.
		/// </summary>
		public ModuleGroup Clone()
		{
			return new ModuleGroup
			{
				Name = Name,
				Description = Description,
				Guid = Guid
			};
		}

		public object GetObjectByGuid(string guid)
		{
			if (!(Guid == guid))
			{
				return null;
			}
			return this;
		}

		/// <summary>
		/// Name is matched ignoring case, while Description must match exactly including case.
		/// </summary>
		public bool IsEqual(object obj)
		{
			if (obj is ModuleGroup mg && string.Compare(Name, mg.Name, ignoreCase: true, CultureInfo.InvariantCulture) == 0 && string.Compare(Description, mg.Description, ignoreCase: false, CultureInfo.InvariantCulture) == 0)
			{
				return true;
			}
			return false;
		}

    }

    /// <summary>
    /// Group list keyed by group name, ignoring case, with the same constructor pair as
    /// ModuleCollection.
    /// </summary>
    [Serializable]
	public class ModuleGroupCollection : SmartCollection, IGuidSupport
	{
        private string m_Guid = System.Guid.NewGuid().ToString();

        public ModuleGroupCollection()
            : base(typeof(ModuleGroup), "Name", ignoreKeyCase: true, synchronized: true)
        {
        }
        public ModuleGroupCollection(bool synchronization)
            : base(typeof(ModuleGroup), "Name", ignoreKeyCase: true, synchronization)
        {
        }

		[XmlIgnore]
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
		/// Merges by name, as ModuleCollection.Join does; unknown groups are added as the incoming
		/// instances themselves.
		/// </summary>
		public void Join(ModuleGroupCollection cc)
		{
			foreach (ModuleGroup mg in cc)
			{
				var m = (ModuleGroup)this[mg.Name];
				if (m != null)
				{
                    m.Join(mg);
                }
				else
				{
                    Add(mg);
                }
			}
		}

        /// <summary>
        /// Same delta rules as ModuleCollection.Diff: unchanged groups are dropped, changed ones
        /// become sparse deltas, and unknown ones are cloned.
        /// </summary>
        public ModuleGroupCollection Diff(ModuleGroupCollection syscoll)
		{
			var moduleGroupCollection = new ModuleGroupCollection();
            foreach (ModuleGroup item in this)
			{
				var moduleGroup = (ModuleGroup)syscoll[item.Name];
				if (moduleGroup != null)
				{
					var mg = item.Diff(moduleGroup);
					if (mg != null)
					{
                        moduleGroupCollection.Add(mg);
                    }
				}
				else
				{
                    moduleGroupCollection.Add(item.Clone());
                }
                moduleGroupCollection.Guid = Guid;
			}
			return moduleGroupCollection;
		}

		public ModuleGroupCollection Clone()
		{
			var result = new ModuleGroupCollection();
			foreach (ModuleGroup item in this)
			{
				result.Add(item.Clone());
			}
			result.Guid = Guid;
			return result;
		}

		public object GetObjectByGuid(string guid)
		{
			if (Guid == guid)
			{
				return this;
			}
			foreach (ModuleGroup item in this)
			{
				var objectByGuid = item.GetObjectByGuid(guid);
				if (objectByGuid != null)
				{
					return objectByGuid;
				}
			}
			return null;
		}

		public bool IsEqual(object obj)
		{
			if (obj is ModuleGroupCollection m && Count == m.Count)
			{
				foreach (ModuleGroup item in this)
				{
					if (!item.IsEqual(m[item.Name]))
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}
    }

    /// <summary>
    /// One file variant of a module, selected by culture and design; a null culture or design is
    /// what the fallback steps of GetBestImplementation look for.
    /// </summary>
    [Serializable]
	public class ModuleImplementation : IGuidSupport
    {
        [XmlIgnore]
        private string m_Guid = System.Guid.NewGuid().ToString();
        private string m_strCulture;
        private string m_strDescription;
        private string m_strDesign;
        private string m_strFileName;
        private ImplementationType m_Type;

        public ModuleImplementation()
        {
        }

        /// <summary>
        /// The overloads go from most to least specific; the shorter ones leave Design, or Culture
        /// and Design, null, making the implementation neutral on those axes.
        /// </summary>
        public ModuleImplementation(ImplementationType type, string design, string culture, string filename, string description)
        {
            Type = type;
            Culture = culture;
            FileName = filename;
            Description = description;
            Design = design;
        }

        public ModuleImplementation(ImplementationType type, string culture, string filename, string description)
        {
            Type = type;
            Culture = culture;
            FileName = filename;
            Description = description;
        }

        public ModuleImplementation(ImplementationType type, string filename, string description)
        {
            Type = type;
            FileName = filename;
            Description = description;
        }

        [XmlAttribute]
        public ImplementationType Type
        {
            get
            {
                return m_Type;
            }
            set
            {
                m_Type = value;
            }
        }

        [XmlAttribute(AttributeName = "FileName")]
        public string FileName
        {
            get
            {
                return m_strFileName;
            }
            set
            {
                m_strFileName = Utilities.SetString(value);
            }
        }

        [XmlAttribute]
        public string Culture
        {
            get
            {
                return m_strCulture;
            }
            set
            {
                m_strCulture = Utilities.SetString(value);
            }
        }

        [XmlAttribute]
        public string Design
        {
            get
            {
                return m_strDesign;
            }
            set
            {
                m_strDesign = Utilities.SetString(value);
            }
        }

        [XmlText]
        public string Description
        {
            get
            {
                return m_strDescription;
            }
            set
            {
                m_strDescription = Utilities.SetString(value);
            }
        }

        [XmlIgnore]
        public string UniqueId => m_Guid;

        [XmlIgnore]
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
        /// Ignores case with the invariant culture. Two nulls count as equal, but null never equals
        /// an empty string.
        /// </summary>
        public bool IsEqualCulture(string culture)
        {
            if (string.Compare(culture, m_strCulture, true, CultureInfo.InvariantCulture) == 0)
            {
                return true;
            }
            return false;
        }

        public bool IsEqualDesign(string design)
        {
            if (string.Compare(design, m_strDesign, true, CultureInfo.InvariantCulture) == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Both axes must match, so ("de", null) matches only an implementation whose Culture is
        /// "de" and whose Design is null.
        /// </summary>
        public bool IsEqualCultureAndDesign(string culture, string design)
        {
            if (IsEqualCulture(culture) && IsEqualDesign(design))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Type, Design and Culture are taken from mi as they are, even when null. FileName and
        /// Description keep their current values when mi's are null.
        /// </summary>
        public void Join(ModuleImplementation mi)
        {
            if (mi != null)
            {
                Type = mi.Type;
                this.Design = mi.Design;
                this.Culture = mi.Culture;
                FileName = mi.FileName ?? m_strFileName;
                Description = mi.Description ?? m_strDescription;
            }
        }

        /// <summary>
        /// The delta always carries Guid, Type, Design and Culture, since culture and design are
        /// how the collection pairs implementations. FileName and Description appear only when the
        /// local value is non-null and differs.
        /// </summary>
        public ModuleImplementation Diff(ModuleImplementation mi)
        {
            if (mi != null)
            {
                if (!IsEqual(mi))
                {
                    var impl = new ModuleImplementation();
                    impl.Guid = Guid;
                    impl.Type = Type;
                    impl.Design = this.Design;
                    impl.Culture = this.Culture;
                    if (FileName != null && FileName != mi.FileName)
                    {
                        impl.FileName = FileName;
                    }
                    if (Description != null && Description != mi.Description)
                    {
                        impl.Description = Description;
                    }
                    return impl;
                }
                return null;
            }
            return Clone();
        }

        public ModuleImplementation Clone()
        {
            return new ModuleImplementation
            {
                FileName = FileName,
                Type = Type,
                Description = Description,
                Culture = this.Culture,
                Design = this.Design,
                Guid = Guid
            };
        }

        /// <summary>
        /// FileName, Design and Culture are compared ignoring case, Description with case, and Type
        /// exactly.
        /// </summary>
        public bool IsEqual(object obj)
        {
            if (obj is ModuleImplementation mi && string.Compare(FileName, mi.FileName, ignoreCase: true, CultureInfo.InvariantCulture) == 0 && string.Compare(Description, mi.Description, ignoreCase: false, CultureInfo.InvariantCulture) == 0 && string.Compare(this.Design, mi.Design, ignoreCase: true, CultureInfo.InvariantCulture) == 0 && string.Compare(this.Culture, mi.Culture, ignoreCase: true, CultureInfo.InvariantCulture) == 0 && Type == mi.Type)
            {
                return true;
            }
            return false;
        }

        public object GetObjectByGuid(string guid)
        {
            if (!(Guid == guid))
            {
                return null;
            }
            return this;
        }
    }

    /// <summary>
    /// Implementations are stored under their own GUID (UniqueId), so the key never links two
    /// collections. Join, Diff and IsEqual pair entries by culture, design and file name instead.
    /// </summary>
    [Serializable]
	public class ModuleImplementationCollection : SmartCollection, IGuidSupport
	{
		[XmlIgnore]
		private string m_Guid = System.Guid.NewGuid().ToString();
		public ModuleImplementationCollection()
			: base(typeof(ModuleImplementation), "UniqueId", ignoreKeyCase: true, synchronized: true)
		{
		}

		public ModuleImplementationCollection(bool synchronization)
			: base(typeof(ModuleImplementation), "UniqueId", ignoreKeyCase: true, synchronization)
		{
		}

		[XmlIgnore]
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
		/// Linear search for the first entry matching file name (ignoring case), culture and
		/// design.
		/// </summary>
		public ModuleImplementation GetExact(string filename, string culture, string design)
		{
			foreach (ModuleImplementation i in this)
			{
				if (string.Compare(i.FileName, filename, ignoreCase: true, CultureInfo.InvariantCulture) == 0 && i.IsEqualCultureAndDesign(culture, design))
				{
					return i;
				}
			}
			return null;
		}

		public ModuleImplementation GetImplementation(string culture, string design)
		{
			foreach (ModuleImplementation i in this)
			{
				if (i != null && i.IsEqualCultureAndDesign(culture, design))
				{
					return i;
				}
			}
			return null;
		}

		/// <summary>
		/// Falls back in four steps and returns the first hit. For culture "de" and design "dark"
		/// it tries ("de","dark"), then (null,"dark"), then ("de",null), then (null,null). An empty
		/// collection, or no neutral entry, gives null.
		/// </summary>
		public ModuleImplementation GetBestImplementation(string culture, string design)
		{
			if (Count > 0)
			{
				var impl = GetImplementation(culture, design);
				if (impl != null)
				{
					return impl;
				}
				// Design ranks above culture: a culture-neutral entry with the right design wins
				// over a design-neutral entry with the right culture.
				impl = GetImplementation(null, design);
				if (impl != null)
				{
					return impl;
				}
				impl = GetImplementation(culture, null);
				if (impl != null)
				{
					return impl;
				}
				return GetImplementation(null, null);
			}
			return null;
		}
		

		/// <summary>
		/// Pairs each incoming implementation with the first local one of the same culture and
		/// design. A match is overwritten through ModuleImplementation.Join; otherwise the incoming
		/// instance itself is added.
		/// </summary>
		public void Join(ModuleImplementationCollection cc)
		{
			if (cc != null)
			{
				foreach (ModuleImplementation mc in cc)
				{
					// Pairing by culture and design means that a second incoming entry with the
					// same pair merges into the same local entry.
					var m = GetImplementation(mc.Culture, mc.Design);
					if (m != null)
					{
                        m.Join(mc);
                    }
					else
					{
                        Add(mc);
                    }
				}
			}
		}

		/// <summary>
		/// Each local implementation is compared with the reference entry of the same culture and
		/// design. Unchanged ones are dropped, changed ones become deltas, and unmatched ones are
		/// cloned.
		/// </summary>
		public ModuleImplementationCollection Diff(ModuleImplementationCollection syscoll)
		{
			if (syscoll != null)
			{
				var result = new ModuleImplementationCollection();
				foreach (ModuleImplementation item in this)
				{
					var impl = syscoll.GetImplementation(item.Culture, item.Design);
					if (impl != null)
					{
						var diff = item.Diff(impl);
						if (diff != null)
						{
                            result.Add(diff);
                        }
					}
					else
					{
                        result.Add(item.Clone());
                    }
				}
				result.Guid = Guid;
				return result;
			}
			return Clone();
		}

		public ModuleImplementationCollection Clone()
		{
			var result = new ModuleImplementationCollection();
			foreach (ModuleImplementation item in this)
			{
				result.Add(item.Clone());
			}
			result.Guid = Guid;
			return result;
		}


		public object GetObjectByGuid(string guid)
		{
			if (Guid == guid)
			{
				return this;
			}
			foreach (ModuleImplementation item in this)
			{
				var objectByGuid = item.GetObjectByGuid(guid);
				if (objectByGuid != null)
				{
					return objectByGuid;
				}
			}
			return null;
		}

		/// <summary>
		/// Requires equal counts, and for each local entry a reference entry with the same file
		/// name, culture and design that is also equal in Type and Description. A missing partner
		/// or any difference gives false.
		/// </summary>
		public bool IsEqual(object obj)
		{
			if (obj is ModuleImplementationCollection m2 && Count == m2.Count)
			{
				foreach (ModuleImplementation mi in this)
				{
					var mm = m2.GetExact(mi.FileName, mi.Culture, mi.Design);
					if (mm != null)
					{
						if (mi.IsEqual(mm))
						{
							continue;
						}
						return false;
					}
					return false;
				}
				return true;
			}
			return false;
		}
	}
}
