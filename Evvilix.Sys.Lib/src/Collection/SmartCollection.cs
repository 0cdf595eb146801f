using System;
using System.Reflection;
using System.Collections;
using System.Globalization;

namespace Evvilix.Sys.Lib.Collection
{
    /// <summary>
    /// Evvilix.Sys.Lib.Collection.SmarCollection.
    /// Usage:
    /// Collection of objects bases on type. SmartCollection can be bound or unbounded.
    /// You can give SmartCollaction a property for naming its indexes. Also possibility to give differetnt Controller
    /// class for SmartCollection is given.
    /// </summary>
    [Serializable()]
    public class SmartCollection : IList
    {
        /// <summary>
        /// Set only by the constructor. When true, CreateArrayList and CheckStartHashing wrap the
        /// list and the hashtable in synchronized wrappers. That protects each single call, but not
        /// sequences such as a duplicate check followed by an add.
        /// </summary>
        private readonly bool m_fSynchronized;

        /// <summary>
        /// Used both by GetArrayListIndexByKey (invariant culture compare) and by the hashtable
        /// comparer (ordinal compare). Keys therefore match by two slightly different rules before
        /// and after hashing starts.
        /// </summary>
        private readonly bool m_fIgnoreKeyCase = true;

        // It's expensive to keep the entire hashtable in memory, so smart
        // collection doesn't build the hashtable until it reaches a threshhold.
        // Not serialized: a synchronized Hashtable cannot be, and lookups fall back to the list
        // until the hash is rebuilt.
        [NonSerialized]
        private Hashtable m_hash;
        /// <summary>
        /// Stays null when no key property was given or VerifyKeyProperty rejected it. Every key
        /// path checks for null, so key features are simply off rather than failing.
        /// </summary>
        private readonly string m_strKeyProperty;
        /// <summary>
        /// May be set lazily from the first non-null value added, inserted or set. After that,
        /// every item must have exactly this runtime type; derived types are refused.
        /// </summary>
        private Type m_type;

        /// <summary>
        /// Null whenever the collection is empty. Count, the enumerator and the indexers treat null
        /// as zero items, so removals set it back to null when the last item goes.
        /// </summary>
        private ArrayList m_values;

        /// <summary>
        /// Set by mutating operations but never cleared here. Callers reset it through IsDirty
        /// after saving.
        /// </summary>
        private bool m_dirty;

        /// <summary>
        /// Default constructor for the SmartCollection.
        /// </summary>
        public SmartCollection()
        { }

        /// <summary>
        /// Constructor that defines type of SmartCollection.
        /// </summary>
        /// <param name="type">
        /// Object type that this SmartCollection will hold in its ArrayList
        /// (see constructor for more info).
        /// </param>
        public SmartCollection(Type type, String keyProperty, bool ignoreKeyCase, bool synchronized)
        {
            // VerifyKeyProperty reads m_type, so this must be assigned before the key property is
            // checked. A null type with a non-null key property would fail inside GetMember.
            m_type = type;
            m_fSynchronized = synchronized;
            m_fIgnoreKeyCase = ignoreKeyCase;

            if (keyProperty != null)
            {
                m_strKeyProperty = keyProperty;
                // A key name that is not exactly one member, or that is not a property, is
                // silently dropped, and the collection then behaves as unkeyed.
                if (!VerifyKeyProperty())
                {
                    m_strKeyProperty = null;
                }
            }
        }

        /// <summary>
        /// Holds the NewItem EventHandler that is called before a new item is added.
        /// SmartCollection will throw a ItemRefusedException if the handler refuses
        /// adding the new item.
        /// Setups that want to actively supervise and set restrictions on the collection data content, adding new items etc.
        /// should set their method to receive event and do Add or accepting the new Item.
        /// </summary>
        public event NewItemEventHandler OnNewItem;

        #region interface IList

        /// <summary>
        /// Returns true
        /// </summary>
        public bool IsReadOnly => false;

        /// <summary>
        /// Indexer of SmartCollection.
        /// Set and Get object in ArrayList, without key identifying the object.
        /// </summary>
        /// <param name="index">
        /// Index integer.
        /// </param>
        public object this[int index]
        {
            get
            {
                // An empty collection keeps m_values null. Reading any index then throws
                // IndexOutOfRangeException, while a non-empty list throws
                // ArgumentOutOfRangeException for a bad index.
                if (m_values != null)
                    return m_values[index];
                else
                    throw new IndexOutOfRangeException("Index out of range in SmartCollection.Item[index]");
            }

            set
            {
                if (value != null)
                {
                    // The first value ever stored fixes the element type when none was given to
                    // the constructor.
                    m_type = m_type ?? value.GetType();
                    if (value.GetType() == m_type)
                    {
                        if (m_values != null)
                        {
                            if (m_strKeyProperty != null)
                            {
                                string key = GetKey(value);

                                if (m_hash != null)
                                {
                                    // The key may already belong to the slot being replaced, which
                                    // is allowed. The same key at a different slot is a duplicate
                                    // and is refused.
                                    var i = GetHashIndex(key);
                                    switch (i)
                                    {
                                        case >= 0 when i != index:
                                            throw GetObjectExistsException(GetKey(value), "Item[index]");
                                        case >= 0:
                                            // The key being removed here is the new item's own
                                            // key.
                                            m_hash.Remove(key);
                                        break;
                                    }

                                    // The replaced item's key is dropped so that it no longer
                                    // points at this slot. An out-of-range index throws here.
                                    m_hash.Remove(GetKey(m_values[index]));
                                    // Done before the list write below.
                                    m_hash[key] = index;
                                }
                                else
                                {
                                    var i = GetArrayListIndexByKey(key);
                                    if (i >= 0 && i != index)
                                    {
                                        throw GetObjectExistsException(GetKey(value), "Item[index]");
                                    }
                                }
                            }

                            m_values[index] = value;
                            m_dirty = true;
                        }
                        else
                            if (index == 0)
                        {
                            if (IsItemValid(value))
                            {
                                CreateArrayList();
                                m_values.Add(value);
                                m_dirty = true;
                            }
                        }
                        else
                        {
                            throw (new ArgumentException(String.Format("Could not set object at index {0}", index)));
                        }
                    }
                    else
                    {
                        throw GetInvalidTypeArgumentException(value, "Item[Index]");
                    }
                }
                else
                {
                    // Assigning null removes the item, so the list never holds null entries.
                    RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// Removes object from ArrayList according to integer index.
        /// </summary>
        /// <param name="index">
        /// Index integer.
        /// </param>
        public void RemoveAt(int index)
        {
            if ((m_values != null) && (index >= 0) && (index < m_values.Count))
            {
                object o = m_values[index];

                m_values.RemoveAt(index);
                m_dirty = true;

                if (m_hash != null)
                {
                    m_hash.Remove(GetKey(o));
                    // Below ten items a linear key search is cheap, so the hash is dropped to save
                    // memory. Otherwise the indices after the removed slot have shifted down by
                    // one and must be rewritten.
                    if (m_values.Count < 10)
                        //unfortunately this negate the use of the most of the
                        //benefits of the hash map, but in most of the time we have only
                        //10 item, so this test is important
                    {
                        m_hash = null;
                    }
                    else
                    {
                        // Only entries from the removed index onward are stale. For example,
                        // removing index 3 from 12 items rewrites the keys now at 3 through 10.
                        FillHashTable(index);
                    }
                }

                if (m_values.Count == 0)
                {
                    m_values = null;
                }
            }
            else
            {
                var e = new ArgumentOutOfRangeException(nameof(index), index, "Argument is out of range");
                throw (e);
            }
        }

        /// <summary>
        /// Insert object to this SmartCollection.
        /// Using integer index.
        /// Holds key if defined.
        /// </summary>
        /// <param name="index">
        /// Index integer.
        /// </param>
        /// <param name="value">
        /// Object instance.
        /// ARgumentException if Key[index] is not included or it's invalid.
        /// ArgumentOutOfRange if index invalid.
        /// </param>
        public void Insert(int index, object value)
        {
            if (value == null)
            {
                throw GetNullException("Insert");
            }

            // As in the indexer setter, the first item inserted decides the element type when none
            // was given.
            m_type = m_type ?? value.GetType();

            if (value.GetType() != m_type)
            {
                throw GetInvalidTypeArgumentException(value, "Insert");
            }

            if (m_values == null)
            {
                // An empty collection has no positions, so 0 is the only valid insert point.
                if (index != 0)
                {
                    var e = new ArgumentOutOfRangeException(nameof(index), index, "Argument is out of range in SmartCollection.Insert.");
                    throw (e);
                }

                if (IsItemValid(value))
                {
                    CreateArrayList();
                    m_values.Add(value);
                    m_dirty = true;
                    return;
                }
            }
            else
            {
                if (m_strKeyProperty != null)
                {
                    string strKey = GetKey(value);
                    if (m_hash != null)
                    {
                        // Checked before IsItemValid, so the OnNewItem handler never sees
                        // duplicates.
                        if (m_hash[strKey] != null)
                        {
                            throw GetObjectExistsException(GetKey(value), "Insert");
                        }

                        if (IsItemValid(value))
                        {
                            m_values.Insert(index, value);
                            m_dirty = true;
                            // Inserting shifts every later item up by one. Refilling from the
                            // insert point both adds the new key and corrects the shifted indices.
                            FillHashTable(index);
                        }
                    }
                    else
                    {
                        var i = GetArrayListIndexByKey(strKey);
                        if (i >= 0)
                        {
                            throw GetObjectExistsException(GetKey(value), "Insert");
                        }

                        if (IsItemValid(value))
                        {
                            m_values.Insert(index, value);
                            m_dirty = true;
                            // Hashing starts only once the count passes ten, so small keyed
                            // collections stay list-only.
                            CheckStartHashing();
                        }
                    }
                }
                else
                    if (IsItemValid(value))
                {
                    m_values.Insert(index, value);
                    m_dirty = true;
                }
            }
        }

        /// <summary>
        /// Removes object from ArrayList according to value object.
        /// ARgumentNullException if value == null.
        /// InvalidTypeArgumentException if object type is wrong.
        /// </summary>
        /// <param name="value">
        /// Value object own by this SmartCollection..
        /// ARgumentNullException if value == null.
        /// InvalidTypeArgumentException if object type is wrong.
        /// </param>
        public void Remove(object value)
        {
            if (value == null)
            {
                throw GetNullException("Remove");
            }

            // Uses the current m_type. On an empty collection built without a type this is null,
            // so any value is refused as the wrong type.
            if (value.GetType() != m_type)
            {
                throw GetInvalidTypeArgumentException(value, "Remove");
            }

            if (m_values == null)
            {
                return;
            }

            if (m_hash != null)
            {
                string key = GetKey(value);
                var index = GetHashIndex(key);
                if (index < 0)
                {
                    return;
                }

                m_hash.Remove(key);
                m_values.RemoveAt(index);
                m_dirty = true;
                // Same ten-item threshold as RemoveAt. The hash is dropped below it and otherwise
                // refreshed from the removed index, because the later items shifted down.
                if (m_values.Count < 10)
                    //unfortunately this negate the use of the most of the
                    //benefits of the hash map, but in most of the time we have only
                    //10 item, so this test is important
                {
                    m_hash = null;
                }
                else
                {
                    FillHashTable(index);
                }

                if (m_values.Count == 0)
                {
                    m_values = null;
                }
            }
            else
            {
                // Without a hash this is ArrayList.Remove, which uses Equals rather than the key.
                // For keyed collections that stay under the hash threshold, removal therefore
                // matches by object equality, not by key.
                m_values.Remove(value);
                m_dirty = true;
                if (m_values.Count == 0)
                {
                    m_values = null;
                }
            }
        }

        /// <summary>
        /// Returns True if this SmartCollection contains the specified item, or False if it does not.
        /// </summary>
        public bool Contains(object value)
        {
            if (value == null)
            {
                throw GetNullException("Contains");
            }

            if (value.GetType() != m_type)
            {
                throw GetInvalidTypeArgumentException(value, "Contains");
            }

            if (m_hash != null)
            {
                string key = GetKey(value);
                // With hashing on, membership means that some item shares the key, not that this
                // exact object is stored.
                if (m_hash[key] != null)
                {
                    return (true);
                }
            }
            else if (m_values != null)
            {
                switch (m_strKeyProperty)
                {
                    case null when m_values.Contains(value):
                        return (true);
                    case not null when GetArrayListIndexByKey(GetKey(value)) >= 0:
                        return (true);
                }
            }

            return (false);
        }

        /// <summary>
        /// Clears this SmartCollection.
        /// </summary>
        public void Clear()
        {
            // The dirty flag is left as it is. The OnNewItem handlers and m_type are kept, so
            // later items must still match the earlier type.
            m_values = null;
            m_hash = null;
        }

        /// <summary>
        /// Returns the zero-based index of the first occurrence of a value in this SmartCollection
        /// </summary>
        /// <param name="value">
        /// Item checked for.
        /// </param>
        public int IndexOf(object value)
        {
            if (value == null)
            {
                throw GetNullException("IndexOf");
            }

            if (value.GetType() != m_type)
            {
                throw GetInvalidTypeArgumentException(value, "IndexOf");
            }

            if (m_hash != null)
            {
                // Once hashed, lookup is by key alone. Any item with an equal key gives its index.
                return (GetHashIndex(GetKey(value)));
            }

            if (m_values != null)
            {
                return m_strKeyProperty != null ? GetArrayListIndexByKey(GetKey(value)) : m_values.IndexOf(value);
            }

            return (-1);
        }

        /// <summary>
        /// Adds an item object to ArrayList of this SmartCollection.
        /// </summary>
        /// <param name="value">
        /// Item object.
        /// </param>
        public int Add(object value)
        {
            int i = -1;
            if (value == null)
            {
                throw GetNullException("Add");
            }

            if (m_values == null)
            {
                // The list is created before the type check, so a rejected first value can leave
                // an empty, non-null list behind. Count then reports 0 while m_values is not null.
                CreateArrayList();
                m_type = m_type ?? value.GetType();
            }

            if (value.GetType() != m_type)
            {
                throw GetInvalidTypeArgumentException(value, "Add");
            }

            switch (m_strKeyProperty)
            {
                case not null when m_hash != null:
                {
                    var key = GetKey(value);
                    // The hashtable stores boxed indices. A null result means the key is absent,
                    // since index 0 is still a non-null box.
                    if (m_hash[key] != null)
                    {
                        throw GetObjectExistsException(GetKey(value), "Add");
                    }

                    if (!IsItemValid(value)) return i;
                    i = m_values.Add(value);
                    m_dirty = true;
                    // ArrayList.Add returns the new item's index, so only the new key needs to be
                    // stored. The existing entries stay valid because nothing shifted.
                    m_hash[key] = i;
                    
                    return i;
                }
                case not null when GetArrayListIndexByKey(GetKey(value)) >= 0:
                    throw GetObjectExistsException(GetKey(value), "Add");
                // IsItemValid either returns true or throws ItemRefusedException, so this case is
                // reached only as a false branch that is never taken. A refused item surfaces as
                // that exception.
                case not null when !IsItemValid(value):
                    return i;
                case not null:
                    i = m_values.Add(value);
                    m_dirty = true;
                    CheckStartHashing();

                    return i;
                default:
                {
                    if (!IsItemValid(value)) return i;
                    i = m_values.Add(value);
                    m_dirty = true;
                    return i;
                }
            }
        }

        /// <summary>
        /// Returns True if the SmartCollection has a fixed size.
        /// </summary>
        public bool IsFixedSize => false;

        /// <summary>
        /// Returns True if the SmartCollection is synchronized, or False if it is not.
        /// </summary>
        public bool IsSynchronized => m_fSynchronized;

        /// <summary>
        /// Gets the number of items in this SmartCollection.
        /// </summary>
        public int Count => m_values != null ? m_values.Count : 0;

        /// <summary>
        /// Copies the entire SmartCollection to a compatible one-dimensional ArrayList,
        /// starting at the specified index of the target ArrayList.
        /// </summary>
        /// <param name="array">
        /// Target array.
        /// </param>
        /// <param name="index">
        /// Startinf point.
        /// </param>
        public void CopyTo(Array array, int index)
        {
            m_values?.CopyTo(array, index);
        }

        /// <summary>
        /// Gets an object that can be used to synchronize access to the SmartCollection.
        /// </summary>
        public object SyncRoot => this;

        /// <summary>
        /// Implementation of IEnumerator interface.
        /// </summary>
        /// <returns>
        /// Returns enumerator.
        /// </returns>
        public IEnumerator GetEnumerator()
        {
            // An empty collection still yields a usable enumerator instead of null.
            return (m_values != null) ? m_values.GetEnumerator() : new EmptyEnumerator();
        }

        #endregion

        #region extra implementation

        /// <summary>
        /// Returns true if this SmartCollection ignores strings letter case.
        /// </summary>
        public bool IgnoreKeyCase => m_fIgnoreKeyCase;

        /// <summary>
        /// Custom property
        /// </summary>
        public int Tag { get; set; }

        /// <summary>
        /// Custom property.
        /// </summary>
        public bool IsDirty
        {
            get => m_dirty;
            set => m_dirty = value;
        }

        #endregion extra implementation

        #region Special functions

        /// <summary>
        /// Returns custom key based index object from SmartCollection.
        /// </summary>
        /// <param name="key">
        /// Object key.
        /// </param>
        public object this[string key]
        {
            get
            {
                if (key != null)
                {
                    if (m_hash != null)
                    {
                        int index = GetHashIndex(key);
                        if (index >= 0)
                        {
                            // The hash index is trusted without a bounds check. It relies on every
                            // mutation keeping the hash in step with the list.
                            return (m_values[index]);
                        }
                    }
                    else
                        // Don't create hash until you need it.
                        if (m_values != null)
                    {
                        int index = GetArrayListIndexByKey(key);
                        if (index >= 0)
                        {
                            return (m_values[index]);
                        }
                    }
                }
                else
                {
                    throw GetNullException("Item[key]");
                }

                return (null);
            }

            set
            {
                if (key != null)
                {
                    if (value != null)
                    {
                        m_type = m_type ?? value.GetType();

                        if (value.GetType() == m_type)
                        {
                            if (m_strKeyProperty != null)
                            {
                                // The key argument must equal the value's own key property,
                                // compared with the collection's case rule. This stops the indexer
                                // from storing an item under a foreign key.
                                if (String.Compare(key, GetKey(value), m_fIgnoreKeyCase, CultureInfo.InvariantCulture) == 0)
                                {
                                    if (m_values != null)
                                    {
                                        if (m_hash != null)
                                        {
                                            int index = GetHashIndex(key);
                                            if (index >= 0)
                                            {
                                                // Replacing at an existing key keeps the item's
                                                // position. Its key is unchanged, so the hash entry
                                                // stays valid.
                                                m_values[index] = value;
                                                m_dirty = true;
                                            }
                                            else
                                            {
                                                if (IsItemValid(value))
                                                {
                                                    index = m_values.Add(value);
                                                    m_dirty = true;
                                                    m_hash[key] = index;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            int index = GetArrayListIndexByKey(key);
                                            if (index >= 0)
                                            {
                                                // As in the hashed branch above, this replacement
                                                // sets the dirty flag.
                                                m_values[index] = value;
                                                m_dirty = true;
                                            }
                                            else
                                            {
                                                if (IsItemValid(value))
                                                {
                                                    m_values.Add(value);
                                                    m_dirty = true;
                                                    CheckStartHashing();
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (IsItemValid(value))
                                        {
                                            CreateArrayList();
                                            m_values.Add(value);
                                            m_dirty = true;
                                        }
                                    }
                                }
                                else
                                {
                                    throw (new ArgumentException(
                                        String.Format("The key {0} must match key of the object set in SmartCollection.Item[key]", key)));
                                }
                            }
                            else
                            {
                                throw (
                                    new ArgumentException("SmartCollection.Item[key] cannot be done when no key is defined."));
                            }
                        }
                        else
                        {
                            throw GetInvalidTypeArgumentException(value, "Item[key]");
                        }
                    }
                    else
                    {
                        // Assigning null by key removes the item, and this throws if the key is
                        // absent.
                        RemoveKey(key);
                    }
                }
                else
                {
                    throw GetNullException("Item[key]");
                }
            }
        }

        /// <summary>
        /// Checks if this SmartCollection contains key string.
        /// </summary>
        /// <param name="key">
        /// String key.
        /// </param>
        public bool ContainsKey(string key)
        {
            if (key != null)
            {
                int index = -1;
                if (m_hash != null)
                {
                    index = GetHashIndex(key);
                }
                else
                    if (m_values != null && m_strKeyProperty != null)
                {
                    index = GetArrayListIndexByKey(key);
                }

                if (index >= 0)
                {
                    return (true);
                }
            }
            else
            {
                // The message names "IndexKey", although the method is ContainsKey.
                throw GetNullException("IndexKey");
            }

            return (false);
        }

        /// <summary>
        /// Removes object by key string.
        /// </summary>
        /// <param name="key">
        /// String key.
        /// </param>
        public void RemoveKey(string key)
        {
            if (key != null)
            {
                var index = -1;
                if (m_hash != null)
                {
                    index = GetHashIndex(key);
                }
                else
                    if (m_values != null)
                {
                    index = GetArrayListIndexByKey(key);
                }

                if (index >= 0)
                {
                    RemoveAt(index);
                }
                else
                {
                    // An unknown key throws rather than being ignored, unlike Remove(object),
                    // which returns quietly.
                    throw (new ArgumentException(
                        String.Format("Invalid key {0} in SmartCollection.RemoveKey - no object found for this key.", key)));
                }
            }
            else
            {
                throw GetNullException("RemoveKey");
            }
        }

        /// <summary>
        /// Copies all keys of current SMartCollection to given array and start index.
        /// </summary>
        /// <param name="array">
        /// Target Array.
        /// </param>
        /// <param name="index">
        /// Starting point.
        /// </param>
        public void CopyKeysTo(Array array, int index)
        {
            switch (array)
            {
                case not null when m_strKeyProperty == null:
                    throw (new ArgumentException("Cannot use SmartCollection.CopyKeysTo, a key is not defined for the collection."));
                case not null:
                {
                    // An empty collection copies nothing. The target array must have room for
                    // Count keys from index onward, or SetValue throws.
                    var count = (m_values?.Count).GetValueOrDefault();

                    for (var i = 0; i < count; i++)
                    {
                        string strKey = GetKey(m_values?[i]);
                        array.SetValue(strKey, index + i);
                    }

                    break;
                }
                default:
                    throw GetNullException("CopyKeysTo");
            }
        }

        /// <summary>
        /// Sorts SmartCollection ArrayList by keys of objects.
        /// Somewhat in experimental state.
        /// </summary>
        public void SortKey()
        {
            if (m_values != null)
            {
                // Sorting reorders every item, so every hash index may be stale and the whole
                // table is rebuilt from 0.
                m_values.Sort(new CompareKeys(this));
                m_dirty = true;
                if (m_hash != null)
                {
                    FillHashTable(index: 0);
                }
            }
        }

        /// <summary>
        /// Sorts ArrayList by given IComparer.
        /// </summary>
        /// <param name="comparer">
        /// Object instance that implements interface IComparer.
        /// </param>
        public void Sort(IComparer comparer)
        {
            if (m_values != null)
            {
                m_values.Sort(comparer);
                m_dirty = true;
                if (m_hash != null)
                {
                    FillHashTable(index: 0);
                }
            }
        }

        /// <summary>
        /// Sorts ArrayList with inherent sort function built in ArrayList object.
        /// </summary>
        public void Sort()
        {
            if (m_values == null)
            {
                return;
            }

            // ArrayList.Sort uses each item's IComparable and throws if the type does not
            // implement it. Unlike the other sorts, this one does not set the dirty flag.
            m_values.Sort();
            if (m_hash != null)
            {
                FillHashTable(index: 0);
            }
        }

        /// <summary>
        /// Joins given ICollection object instance to this ICollection.
        /// </summary>
        public void JoinCollection(ICollection cc)
        {
            if (cc == null)
                return;
            // Items are added one by one, so a wrong-typed item throws partway through, and
            // earlier items stay added. The Contains check skips items that already exist.
            foreach (var o in cc)
            {
                if (m_values == null || !Contains(o))
                    Add(o);
            }
        }

        /// <summary>
        /// Gets difference between two collections.
        /// </summary>
        /// <param name="cc">
        /// ICollection object instance.
        /// </param>
        /// <returns>
        /// New SmartCollection object with the difference of two collections.
        /// </returns>
        public SmartCollection GetDiff(ICollection cc)
        {
            var diff = new SmartCollection(m_type, m_strKeyProperty, m_fIgnoreKeyCase, m_fSynchronized);

            if (cc == null) return diff;
            // Marks which of this collection's positions appear in cc. A 1 at a position means
            // that item is shared, and the unmarked items form the result.
            var diffItems = new byte[Count];

            foreach (var o in cc)
            {
                // IndexOf throws for null or wrong-typed elements, so cc must hold only this
                // collection's element type. Matching is by key when a key property is set.
                var index = IndexOf(o);
                if (index >= 0)
                {
                    diffItems[index] = 1;
                }
            }

            for (var i = 0; i < Count; i++)
            {
                if (diffItems[i] != 1)
                {
                    diff.Add(this[i]);
                }
            }

            return diff;
        }

        #endregion

        #region Internals
        private static ArgumentNullException GetNullException(string functionName)
        {
            return (new ArgumentNullException("value", String.Format("Illegal Null value in SmartCollection.{0}", functionName)));
        }

        private ArgumentException GetInvalidTypeArgumentException(object value, string functionname)
        {
            return (new ArgumentException(String.Format("Illegal value type [{0}] in SmartCollection.{1}. Type [{2}] was expected.", value.GetType(), functionname, m_type)));
        }

        private static ArgumentException GetObjectExistsException(string key, string functionname)
        {
            return (new ArgumentException(String.Format("An item with key [{0}] already exists in the collection. Error in SmartCollection.{1}. ", key, functionname)));
        }

        // Some helper functions:
        internal string GetKey(object value)
        {
            if (value != null && m_strKeyProperty != null && value.GetType() == m_type)
            {
                // Reads public instance properties of m_type, inherited ones included. A property
                // that does not return a string throws InvalidCastException.
                return (string)m_type.InvokeMember(m_strKeyProperty, BindingFlags.GetProperty | BindingFlags.Instance |
                    BindingFlags.Public, null, value, null);
            }

            return (null);
        }

        private bool VerifyKeyProperty()
        {
            // GetMember matches public members by name. Overloads or several members sharing the
            // name give more than one result and are rejected.
            MemberInfo[] ar = m_type.GetMember(m_strKeyProperty);
            if (ar.Length == 1)
            {
                MemberInfo o = ar[0];
                if (o.MemberType == MemberTypes.Property)
                {
                    return (true);
                }
            }

            return (false);
        }

        private void CheckStartHashing()
        {
            // Hashing starts at eleven items, while removals drop it below ten. Counts of ten and
            // eleven therefore stay as they are and do not flip back and forth.
            if ((m_values != null) && (m_values.Count > 10))
            {
                // The comparer follows the case rule so that hash lookups agree with key
                // comparisons.
                m_hash = new Hashtable(m_fIgnoreKeyCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
                if (m_fSynchronized)
                {
                    m_hash = Hashtable.Synchronized(m_hash);
                }

                FillHashTable(index: 0);
            }
        }

        // Starts collecting data in hash table (starting with index)
        // there is no check if the data is already collected...
        private void FillHashTable(int index)
        {
            for (int i = index; i < m_values.Count; i++)
            {
                object o = m_values[i];
                // Keys are written with the indexer, so an existing entry is overwritten rather
                // than added twice. A null key would throw ArgumentNullException from Hashtable.
                m_hash[GetKey(o)] = i;
            }
        }

        // Get ArrayList index by key.
        private int GetArrayListIndexByKey(string key)
        {
            for (int i = 0; i < m_values.Count; i++)
            {
                object o = m_values[i];
                string curKey = GetKey(o);
                // Items whose key property is null are skipped and can never be found by key.
                if (curKey != null && String.Compare(key, curKey, m_fIgnoreKeyCase, CultureInfo.InvariantCulture) == 0)
                {
                    return (i);
                }
            }

            return (-1);
        }

        // Create new ArrayList.
        private void CreateArrayList()
        {
            m_values = new ArrayList(capacity: 4);
            if (m_fSynchronized)
            {
                m_values = ArrayList.Synchronized(m_values);
            }
        }

        // Get index of hash table.
        private int GetHashIndex(string key)
        {
            object o = m_hash[key];
            // Hashtable returns null for a missing key, which maps to -1 like the list search.
            return (o != null) ? (int)o : -1;
        }

        // Check if OnNewItem is set, if so, call it before adding new item.
        private bool IsItemValid(object value)
        {
            // Only the handler's result is checked. With several subscribers, only the last one's
            // return value counts.
            if (OnNewItem != null)
            {
                // True = Accept, False = Refuse the item
                if (!OnNewItem(this, value))
                {
                    // Refusal is reported as an exception, never as false, so callers see either
                    // the item added or ItemRefusedException.
                    throw (new ItemRefusedException("An item was refused - could not be added to SmartCollection."));
                }
            }

            return (true);
        }
        #endregion internals
    }  // Class SmartCollection.
}  // Ns Evvilix.Sys.Lib.Collection.
