/*
 * Wraps the process-wide ASP.NET runtime cache so that each ZCache instance works only with its
 * own keys. Every key gets a per-instance prefix before it reaches the runtime, and the prefix is
 * stripped again when the runtime reports a removal. A synchronized Hashtable maps each local key
 * to the caller's removal delegate, or null. It also serves as the list of keys that Clear and
 * Dispose take out. One shared runtime callback looks up that delegate, invokes it and drops the
 * entry, while ZCacheDependency chains become runtime CacheDependency chains with prefixed keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.Caching;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.Sys.Lib.Collection.Cache
{
    /// <summary>
    /// The runtime cache lives for the whole application domain, so items stay there after an
    /// instance is dropped until Dispose, the finalizer, Clear or Remove takes them out.
    /// </summary>
    [Serializable]
    public sealed class ZCache : IDisposable
    {
        /// <summary>
        /// A single cache shared by every instance and by any other code in the application domain;
        /// only the key prefix keeps the entries of different instances apart.
        /// </summary>
        private static readonly System.Web.Caching.Cache _cache = HttpRuntime.Cache;

        /// <summary>
        /// Maps a local key to the caller's ZCacheItemRemovedCallback, or null when none was given;
        /// a key is present here only if this instance stored it, and Clear relies on that.
        /// </summary>
        private Hashtable _hRemoveDelegate;
        private readonly string _uniqueCacheIdentifier;
        /// <summary>
        /// Created once and handed to the runtime on every Add and Insert, so that every removal of
        /// those items comes back to _OnRemoveCallBack on this instance.
        /// </summary>
        private readonly CacheItemRemovedCallback _callbackDelegate;
        private bool _disposed;
        /// <summary>
        /// Shared by all instances and only ever incremented, so a disposed instance's prefix
        /// number is not handed out again.
        /// </summary>
        private static int _instanceNumber;

        #region Initiallization

        public ZCache()
        {
            //Add to instance count
            _instanceNumber += 1;
            // The prefix is the decimal instance number followed by a colon, so instance 1 and
            // key "23" give "1:23", distinct from instance 12 and key "3".
            _uniqueCacheIdentifier = _instanceNumber.ToString() + ":";

            //Create a thread-safe Hashtable for delegate holding
            _hRemoveDelegate = Hashtable.Synchronized(new Hashtable());

            //Create a CacheItemRemovedCallback delegate to be added to Items
            _callbackDelegate = new CacheItemRemovedCallback(_OnRemoveCallBack);
        }

        #endregion

        #region Dispose(...)

        /// <summary>
        /// Dispose(bool) does the same work whatever disposing is, so finalization also clears this
        /// instance's items from the shared cache.
        /// </summary>
        ~ZCache()
        {
            //Virtual disposal
            Dispose(false);
        }

        public void Dispose()
        {
            //Physical disposal
            Dispose(true);
            // After an explicit Dispose the finalizer would find nothing left to do, so it is
            // skipped.
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // The flag turns a second Dispose, or a finalizer run after Dispose, into a no-op;
            // without it, Clear would run against the nulled table.
            if (!this._disposed)
            {
                //Remove all cache items
                Clear();


                //Remove the local delegate list
                _hRemoveDelegate = null;


                //Mark as disposed
                _disposed = true;
            }
        }

        #endregion

        #region Key Helpers

        /// <summary>
        /// The runtime calls this for items stored with Add or Insert, passing the prefixed key;
        /// stripping the prefix recovers the local key, for example "3:orders" becomes "orders",
        /// under which the caller's delegate was stored.
        /// </summary>
        private void _OnRemoveCallBack(string key, object value, CacheItemRemovedReason reason)
        {
            string sKey = _LocalKey(key);
            // A key that is missing and a key holding null both give null, so items removed
            // through Remove or Clear raise no caller delegate.
            ZCacheItemRemovedCallback zDelegate = (ZCacheItemRemovedCallback)_hRemoveDelegate[sKey];

            //Now, if this requires a delegate, invoke it
            if (zDelegate != null)
            {
                // The cast keeps the value, since ZCacheItemRemovedReason numbers its members
                // exactly as CacheItemRemovedReason does, from Removed 1 through DependencyChanged
                // 4.
                zDelegate(sKey, value, (ZCacheItemRemovedReason)reason);
            }


            //Explicitly remove from _hRemoveDelegate list
            _hRemoveDelegate.Remove(sKey);
        }

        #endregion

        #region Dependencies BUilder (...)

        /// <summary>
        /// Recurses through Dependency, building the innermost level first and passing it as the
        /// aggregated dependency of the level above; a null argument gives null, meaning no
        /// dependency.
        /// </summary>
        private CacheDependency _BuildDependencies(ZCacheDependency zDependency)
        {
            CacheDependency cDependency = null;

            if (zDependency != null)
            {
                if (zDependency.Dependency != null)
                {
                    // The keys are prefixed first, so an item can only depend on keys stored by
                    // this same instance.
                    cDependency = new CacheDependency(zDependency.FileNames, _GlobalKeys(zDependency.CacheKeys), _BuildDependencies(zDependency.Dependency), zDependency.Start);
                }
                else
                {
                    cDependency = new CacheDependency(zDependency.FileNames, _GlobalKeys(zDependency.CacheKeys), zDependency.Start);
                }
            }

            return cDependency;
        }

        #endregion

        #region Cache Key Maker (...)

        /// <summary>
        /// The prefix plus the caller's key, for example "3:" + "orders" gives "3:orders".
        /// </summary>
        private string _GlobalKey(string localKey)
        {
            return this._uniqueCacheIdentifier + localKey;
        }

        /// <summary>
        /// Drops as many characters as the prefix holds, so "3:orders" gives "orders"; the key
        /// passed in must carry this instance's prefix.
        /// </summary>
        private string _LocalKey(string globalKey)
        {
            return globalKey.Substring(_uniqueCacheIdentifier.Length);
        }

        /// <summary>
        /// Keeps the order of the keys, so key i maps to gKeys[i]; a null array stays null.
        /// </summary>
        private string[] _GlobalKeys(string[] keys)
        {
            string[] gKeys = null;

            if (keys != null)
            {
                gKeys = new string[keys.Length];
                for (int i = 0; i < keys.Length; i++)
			    {
                    gKeys[i] = _GlobalKey(keys[i]);
			    }
            }

            return gKeys;
        }

        #endregion

        #region Static Members

        /// <summary>
        /// Pass this, or NoSlidingExpiration, for the expiration that is not used: the runtime
        /// throws ArgumentException when an item has both an absolute and a sliding expiration.
        /// </summary>
        public static DateTime NoAbsoluteExpiration
        {
            get
            {
                return System.Web.Caching.Cache.NoAbsoluteExpiration;
            }
        }

        public static TimeSpan NoSlidingExpiration
        {
            get
            {
                return System.Web.Caching.Cache.NoSlidingExpiration;
            }
        }

        #endregion

        #region Members Access

        /// <summary>
        /// Counts every item in the application's runtime cache, including the items of other
        /// instances and entries not stored through ZCache.
        /// </summary>
        public int Count
        {
            get
            {
                return _cache.Count;
            }
        }

        /// <summary>
        /// Reads go through the prefixed key, and a key that is absent reads as null.
        /// </summary>
        public object this[string key]
        {
            get
            {
                return _cache[_GlobalKey(key)];
            }
            set
            {
                //Make a dummy entry in the Delegate Hashtable
                _hRemoveDelegate[key] = null;

                // The runtime indexer replaces any existing item and registers no removal
                // callback, so the null entry's only job is to let Clear find the key.
                _cache[_GlobalKey(key)] = value;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Removes from the runtime cache every item whose key is tracked in _hRemoveDelegate.
        /// </summary>
        public void Clear()
        {
            int localCount = _hRemoveDelegate.Count;
            string[] arrKeys = new string[localCount];
            object[] arrObjects = new object[localCount];

            // Copying and clearing under SyncRoot takes a consistent snapshot; the disposals and
            // cache removals then run outside the lock.
            lock (_hRemoveDelegate.SyncRoot)
            {
                _hRemoveDelegate.Values.CopyTo(arrObjects, 0);
                _hRemoveDelegate.Keys.CopyTo(arrKeys, 0);
                _hRemoveDelegate.Clear();
            }

            // The table was emptied first, so _OnRemoveCallBack finds no delegate for these keys
            // and no caller callback runs.
            for (int i = 0; i < localCount; i++)
            {
                // In the shown code each stored value is either a caller's removal delegate or
                // null, and it is passed as is to Utilities.DisposeObject.
                Utilities.DisposeObject(arrObjects[i]);
                _cache.Remove(_GlobalKey(arrKeys[i]));
            }
        }

        /// <summary>
        /// Uses no expiration and NotRemovable priority, so the item stays until Remove, Clear or
        /// Dispose takes it out.
        /// </summary>
        public object Add(string key, object value)
        {
            return Add(key, value, null, NoAbsoluteExpiration, NoSlidingExpiration, ZCacheItemPriority.NotRemovable, null);
        }

        public object Add(string key, object value, DateTime absoluteExpiration, ZCacheItemPriority priority)
        {
            return Add(key, value, null, absoluteExpiration, NoSlidingExpiration, priority, null);
        }

        public object Add(string key, object value, TimeSpan slidingExpiration, ZCacheItemPriority priority)
        {
            return Add(key, value, null, NoAbsoluteExpiration, slidingExpiration, priority, null);
        }

        public object Add(string key, object value, DateTime absoluteExpiration, ZCacheItemPriority priority, ZCacheItemRemovedCallback onRemoveCall)
        {
            return Add(key, value, null, absoluteExpiration, NoSlidingExpiration, priority, onRemoveCall);
        }

        public object Add(string key, object value, TimeSpan slidingExpiration, ZCacheItemPriority priority, ZCacheItemRemovedCallback onRemoveCall)
        {
            return Add(key, value, null, NoAbsoluteExpiration, slidingExpiration, priority, onRemoveCall);
        }

        /// <summary>
        /// Adds only when the key is absent: the runtime returns the item already cached under that
        /// key and leaves it and its stored delegate untouched, or returns null after a successful
        /// add. A null key or a null value adds nothing and returns null.
        /// </summary>
        public object Add(string key, object value, ZCacheDependency dependencies, DateTime absoluteExpiration, TimeSpan slidingExpiration, ZCacheItemPriority priority, ZCacheItemRemovedCallback onRemoveCall)
        {
            if ((key != null) && (value != null))
            {
                // The cast keeps the value, because ZCacheItemPriority uses the runtime's
                // numbering: Low 1 through NotRemovable 6, with Default equal to Normal 3.
                CacheItemPriority cPriority = (CacheItemPriority)priority;
                CacheDependency cDependency = _BuildDependencies(dependencies);

                object existing = _cache.Add(_GlobalKey(key), value, cDependency, absoluteExpiration, slidingExpiration, cPriority, this._callbackDelegate);

                //Set in removal delegate list
                if (existing == null)
                {
                    // The delegate is stored only on success, so a refused Add never replaces the
                    // delegate of the existing item.
                    _hRemoveDelegate[key] = onRemoveCall;
                }

                return existing;
            }
            else
            {
                return null;
            }
        }

        public void Insert(string key, object value)
        {
            Insert(key, value, null, NoAbsoluteExpiration, NoSlidingExpiration, ZCacheItemPriority.NotRemovable, null);
        }

        /// <summary>
        /// Caches the value for the given lifetime from now; a zero lifetime keeps nothing.
        /// </summary>
        public void Insert(string key, object value, TimeSpan lifetime)
        {
            // The lifetime becomes an absolute expiration from now, for example 10:00 plus 30
            // minutes expires at 10:30, with Normal priority.
            Insert(key, value, DateTime.Now.Add(lifetime), ZCacheItemPriority.Normal);
        }

        public void Insert(string key, object value, DateTime absoluteExpiration, ZCacheItemPriority priority)
        {
            Insert(key, value, null, absoluteExpiration, NoSlidingExpiration, priority, null);
        }

        public void Insert(string key, object value, TimeSpan slidingExpiration, ZCacheItemPriority priority)
        {
            Insert(key, value, null, NoAbsoluteExpiration, slidingExpiration, priority, null);
        }

        public void Insert(string key, object value, DateTime absoluteExpiration, ZCacheItemPriority priority, ZCacheItemRemovedCallback onRemoveCall)
        {
            Insert(key, value, null, absoluteExpiration, NoSlidingExpiration, priority, onRemoveCall);
        }

        public void Insert(string key, object value, TimeSpan slidingExpiration, ZCacheItemPriority priority, ZCacheItemRemovedCallback onRemoveCall)
        {
            Insert(key, value, null, NoAbsoluteExpiration, slidingExpiration, priority, onRemoveCall);
        }

        /// <summary>
        /// Unlike Add, this replaces any existing item; the runtime then reports the old one as
        /// removed to the old item's callback, before the new callback is stored for the key.
        /// </summary>
        public void Insert(string key, object value, ZCacheDependency dependencies, DateTime absoluteExpiration, TimeSpan slidingExpiration, ZCacheItemPriority priority, ZCacheItemRemovedCallback onRemoveCall)
        {
            // A null key or a null value is ignored without any error.
            if ((key != null) && (value != null))
            {
                // Mono's runtime cache throws when an existing NotRemovable item is replaced: take it out first.
                _cache.Remove(_GlobalKey(key));

                CacheItemPriority cPriority = (CacheItemPriority)priority;
                CacheDependency cDependency = _BuildDependencies(dependencies);

                 // Every item gets the shared _callbackDelegate, while the caller's own delegate,
                 // which may be null, is kept in the table under the local key.
                 _cache.Insert(_GlobalKey(key), value, cDependency, absoluteExpiration, slidingExpiration, cPriority, this._callbackDelegate);

                //Set in removal delegate list
                _hRemoveDelegate[key] = onRemoveCall;
            }
        }

        /// <summary>
        /// A null key returns null without touching the cache; for any other key, null also means
        /// that nothing is cached under it.
        /// </summary>
        public object Get(string key)
        {
            if (key != null)
            {
                return _cache.Get(_GlobalKey(key));
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Writes straight to the runtime and leaves the delegate table alone, so Clear and Dispose
        /// do not remove items stored this way.
        /// </summary>
        [Obsolete("This method is obsolete; use Item or Add method instead")]
        public void Set(string key, object value)
        {
            if ((key != null) && (value != null))
            {
                _cache[_GlobalKey(key)] = value;
            }
        }


        /// <summary>
        /// Returns the removed item, or null when nothing was cached under the key.
        /// </summary>
        public object Remove(string key)
        {
            if (key != null)
            {
                //It is inportant to remove the delegate so this non-critical remove will not invoke the call back
                _hRemoveDelegate.Remove(key);
                return _cache.Remove(_GlobalKey(key));
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Any exception from the lookup gives false instead of propagating.
        /// </summary>
        public bool Contains(string key)
        {
            try
            {
                return _cache.Get(_GlobalKey(key)) != null;
            }
            catch
            {
                return false;
            }
        }

        #endregion
    }

    /// <summary>
    /// Immutable description of what an item depends on: files, other keys of the same ZCache given
    /// unprefixed, a nested dependency, and a start time passed to CacheDependency. Constructors
    /// without a start time use DateTime.Now at construction, and those without a dependency leave
    /// it null, which ends the chain.
    /// </summary>
    [Serializable]
    public sealed class ZCacheDependency
    {
        private string[] m_filenames;
        private string[] m_cachekeys;
        private ZCacheDependency m_dependency;
        private DateTime m_start;

        #region Members Access

        public string[] FileNames
        {
            get
            {
                return m_filenames;
            }
        }

        public string[] CacheKeys
        {
            get
            {
                return m_cachekeys;
            }
        }

        public ZCacheDependency Dependency
        {
            get
            {
                return m_dependency;
            }
        }

        public DateTime Start
        {
            get
            {
                return m_start;
            }
        }

        #endregion

        #region Initialization

        public ZCacheDependency(string[] filenames, string[] cachekeys, ZCacheDependency dependency, DateTime start)
        {
            m_filenames = filenames;
            m_cachekeys = cachekeys;
            m_dependency = dependency;
            m_start = start;
        }

        public ZCacheDependency(string[] filenames, string[] cachekeys, ZCacheDependency dependency)
        {
            m_filenames = filenames;
            m_cachekeys = cachekeys;
            m_dependency = dependency;
            m_start = DateTime.Now;
        }

        public ZCacheDependency(string[] filenames, string[] cachekeys, DateTime start)
        {
            m_filenames = filenames;
            m_cachekeys = cachekeys;
            m_start = start;
        }

        public ZCacheDependency(string[] filenames, string[] cachekeys)
        {
            m_filenames = filenames;
            m_cachekeys = cachekeys;
            m_start = DateTime.Now;
        }

        public ZCacheDependency(string[] filenames)
        {
            m_filenames = filenames;
            m_start = DateTime.Now;
        }
        #endregion
    }

    /// <summary>
    /// NotRemovable keeps the runtime from evicting an item to free memory; the item still leaves
    /// on expiry, on a dependency change or on removal.
    /// </summary>
    public enum ZCacheItemPriority
    {
        Low = 1,
        BelowNormal = 2,
        Normal = 3,
        Default = 3,
        AboveNormal = 4,
        High = 5,
        NotRemovable = 6
    }

    /// <summary>
    /// Receives the local, unprefixed key, the value that was removed and the reason.
    /// </summary>
    public delegate void ZCacheItemRemovedCallback(string key, object value, ZCacheItemRemovedReason reason);

    /// <summary>
    /// Uses the same numbers as CacheItemRemovedReason; Underused means the runtime evicted the
    /// item to free memory.
    /// </summary>
    public enum ZCacheItemRemovedReason
    {
        Removed = 1,
        Expired = 2,
        Underused = 3,
        DependencyChanged = 4
    }
}
