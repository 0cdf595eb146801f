/*
 * Keeps files on disk under CachePath\CacheName and indexes them in memory by caller key and by
 * path relative to that folder. It also saves that index to a binary data file in the same folder,
 * so the Create factory can restore the last saved state. Add overloads copy, move or write
 * content into a per-key file, and GetStream, GetContent and GetLocation read it back while the
 * node is still active. Two timers share the two dictionaries with caller threads: one
 * periodically saves the index, and the other sweeps the folder for dead and orphaned files.
 * Disposing saves once more and then deletes empty leaf folders.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Timers;
using Evvilix.Sys.Lib.Utils;
using Evvilix.Sys.Lib.Log;
using System.Security.Permissions;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Concurrent;
using System.Linq;
using System.Configuration;
using System.Threading;

namespace Evvilix.Sys.Lib.Collection.Cache
{
    /// <summary>
    /// A cache continuously saved to its last state or a disk file,
    /// which only makes sense with the specified validity.
    /// <para></para>
    /// 具有持续保存为上次状态或磁盘文件的缓存，其中只包含有效性，才有意义。
    /// </summary>
    [Serializable]
    public sealed class PersistentCache : IDisposable, ISerializable
    {
        /// <summary>
        /// All three intervals are in milliseconds. _InitializeDefaultValues can replace them with
        /// configuration values given in seconds. A cleaning or serialization interval of zero or
        /// less leaves that timer disabled.
        /// </summary>
        private double _deadInterval = (1000.0 * 60.0) * 10;            // Default to 10 minutes
        private double _serializeInterval = (1000.0 * 60.0) * 5;        // Default to 5 minutes
        private double _cleaningInterval = (1000.0 * 60.0) * 10;         // Default to 10 minutes
        /// <summary>
        /// _CacheResource replaces each of these characters in a key with a backslash, so they
        /// become directory separators and a key such as "img/a.png" maps to the nested file
        /// "img\a.png". A backslash already in the key is kept as it is.
        /// </summary>
        private readonly char[] _invalidPathChars = new char[] { '/', ':', '*', '?', '"', '<', '>', '|', '¤', '#', '&', '%' };

        /// <summary>
        /// Returns null for a null key instead of querying the ConcurrentDictionary, which throws
        /// on a null key. An unknown key also gives null, so callers only check for null.
        /// </summary>
        private PersistentCacheNode GetNodeByKey(string key)
        {
            if (key == null)
            {
                return null;
            }

            if (_nodesByKey.TryGetValue(key, out var nodeByKey))
            {
                return nodeByKey;
            }

            return null;
        }
        /// <summary>
        /// Same lookup as GetNodeByKey, but against the path index, which compares ignoring case.
        /// That lets the sweeper match file names as the file system reports them.
        /// </summary>
        private PersistentCacheNode GetNodeByPath(string path)
        {
            if (path == null)
            {
                return null;
            }

            if (_nodesByPath.TryGetValue(path, out var nodeByKey))
            {
                return nodeByKey;
            }

            return null;
        }
        /// <summary>
        /// Both indexes must always hold the same nodes. This writes both together, overwriting any
        /// entry with the same key or path, and it silently skips a node whose key or path is null.
        /// </summary>
        private void SetNode(string key, string path, PersistentCacheNode node)
        {
            if (key == null || path == null)
            {
                return;
            }

            _nodesByKey[key] = node;
            _nodesByPath[path] = node;
        }

        /// <summary>
        /// Name of the cache directory
        /// </summary>
        public string CacheName { get; private set; }

        /// <summary>
        /// Path which is going to hold the cache directory - cacheName
        /// </summary>
        public string CachePath { get; private set; }

        /// <summary>
        /// Gets or sets the maximum cache size in bytes.
        /// </summary>
        public Int64 MaxCacheSize { get; set; }

        /// <summary>
        /// Gets or sets the 'dead' cached items interval expressed in milliseconds.
        /// </summary>
        public double DeadInterval { get => _deadInterval; set => _deadInterval = value; }
        /// <summary>
        /// Sentinel values that callers pass to Add. _CacheResource and _IncrementAccessCount
        /// compare against them to tell "no absolute expiry" and "no sliding expiry" apart from
        /// real values.
        /// </summary>
        public DateTime NoAbsoluteExpiration => DateTime.MaxValue;
        public TimeSpan NoSlideExpiration => TimeSpan.Zero;

        #region constructor destructor
        // Special constructor for deserialization
        private PersistentCache(SerializationInfo info, StreamingContext context)
        {
            // Defaults and configuration are applied first, then the stored values below overwrite
            // some of them. The dictionaries have to be created here because the field
            // initializers leave them null. The path index needs the same case-insensitive
            // comparer as the normal constructor.
            _InitializeDefaultValues();
            _nodesByKey = new ConcurrentDictionary<string, PersistentCacheNode>();
            _nodesByPath = new ConcurrentDictionary<string, PersistentCacheNode>(StringComparer.OrdinalIgnoreCase);

            // Both indexes are rebuilt from the single stored list of nodes, which keeps them in
            // step. A node whose key repeats an earlier one overwrites it.
            var nodes = (ICollection<PersistentCacheNode>)info.GetValue("_Nodes", typeof(ICollection<PersistentCacheNode>));
            foreach (var node in nodes)
            {                
                _nodesByKey[node.Key] = node;
                _nodesByPath[node.CacheFilePath] = node;
            }            
                        
            CachePath = info.GetString("_CachePath");
            CacheName = info.GetString("_CacheName");
            MaxCacheSize = info.GetInt64("_MaxCacheSize");
            _fullCachePath = FileUtil.JoinPath(CachePath, CacheName);
            _serializationFile = FileUtil.JoinPath(_fullCachePath, "persistent_cache.data");
            // The stored dead interval wins over configuration. The stored cleaning and
            // serialization intervals are not read back, so the timers started next use the
            // configured or default values.
            _deadInterval = info.GetDouble("_DeadInterval");
            _StartTimers();
        }

        // Initialize default input values
        private void _InitializeDefaultValues()
        {
            // Each setting is read as seconds and turned into milliseconds. For example, "300"
            // gives 300000 ms, or 5 minutes. A missing or unparsable value leaves the default as
            // it is.
            if (double.TryParse(ConfigurationManager.AppSettings["Cache.PersistentCache.CleaningInterval"], out var cleaningInterval))
            {
                _cleaningInterval = cleaningInterval * 1000;
            }

            if (double.TryParse(ConfigurationManager.AppSettings["Cache.PersistentCache.SerializationInterval"], out var serializeInterval))
            {
                _serializeInterval = serializeInterval * 1000;
            }

            if (double.TryParse(ConfigurationManager.AppSettings["Cache.PersistentCache.DeadInterval"], out var deadInterval))
            {
                _deadInterval = deadInterval * 1000;
            }

            Logging.Log(LogContent.Assert, $"Cache.PersistentCache.CleaningInterval = {_cleaningInterval}");
            Logging.Log(LogContent.Assert, $"Cache.PersistentCache.SerializationInterval = {_serializeInterval}");
            Logging.Log(LogContent.Assert, $"Cache.PersistentCache.DeadInterval = {_deadInterval}");
        }

        /// <summary>
        /// Standard dispose pattern: the finalizer is suppressed because Dispose(true) has already
        /// saved the state and tidied the folder.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Called by BinaryFormatter from Serialize. The node list is a snapshot copy of the key
        /// index, so timer threads changing the dictionary do not disturb the write.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_Nodes", _nodesByKey.Values.ToList());

            info.AddValue("_CachePath", CachePath);
            info.AddValue("_CacheName", CacheName);
            info.AddValue("_DeadInterval", _deadInterval);
            info.AddValue("_CleanInterval", _cleaningInterval);
            info.AddValue("_SerializationInterval", _serializeInterval);
            info.AddValue("_MaxCacheSize", MaxCacheSize);
        }

        /// <summary>
        /// The finalizer still saves the state and removes empty folders, but it leaves the timers
        /// alone.
        /// </summary>
        ~PersistentCache()
        {
            Dispose(false);
        }
        /// <summary>
        /// Runs at most once; _disposed guards against repeated calls.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    Utilities.DisposeObject(_cleanTimer);
                    Utilities.DisposeObject(_serializeTimer);
                }

                // This must run before _disposed is set to true, because Serialize does nothing
                // once the cache counts as disposed.
                Serialize();
                _RecursiveCleanEmptyFolders(_fullCachePath);

                _disposed = true;
            }
        }

        /// <summary>
        /// Creates a transient cache in an app directory
        /// </summary>
        /// <param name="cacheName">name of the cache. This will be used as name of the final directory</param>
        public PersistentCache(string cacheName)
            : this(cacheName, AppDomain.CurrentDomain.BaseDirectory)
        {
        }

        /// <summary>
        /// Creates a transient cache
        /// </summary>
        /// <param name="cacheName">name of the cache. This will be used as name of the final directory</param>
        /// <param name="cachePath">path to store the cache</param>
        public PersistentCache(string cacheName, string cachePath)
        {
            // Builds an empty cache: no file is read here, even if an earlier state exists on
            // disk. Create is the entry point that restores it. The timers start at once, so the
            // cleaner may run against an existing folder.
            _InitializeDefaultValues();
            CacheName = cacheName;
            CachePath = cachePath;
            _fullCachePath = FileUtil.JoinPath(CachePath, CacheName);
            _serializationFile = FileUtil.JoinPath(_fullCachePath, "persistent_cache.data");
            _nodesByKey = new ConcurrentDictionary<string, PersistentCacheNode>();
            _nodesByPath = new ConcurrentDictionary<string, PersistentCacheNode>(StringComparer.OrdinalIgnoreCase);
            _StartTimers();
        }

        /// <summary>
        /// Factory methods for creation of <code>PersistentCache</code>. Creates a new or if exists
        /// a cache with the same name (deserializes the last known state)
        /// </summary>
        /// <param name="cacheName">name of the cache. This will be used as name of the final directory</param>
        public static PersistentCache Create(string cacheName)
        {
            return Create(cacheName, AppDomain.CurrentDomain.BaseDirectory);
        }

        /// <summary>
        /// Creates a new or if exists a cache with the same name (deserializes the last known state)
        /// </summary>
        /// <param name="cacheName">name of the cache. This will be used as name of the final directory</param>
        /// <param name="cachePath">path to store the cache</param>
        public static PersistentCache Create(string cacheName, string cachePath)
        {
            // Restores the saved state when the data file exists. Any failure, such as a missing
            // or unreadable file or a deserialization error, is logged and falls through to a
            // fresh empty cache. In that case earlier files on disk become orphans for the
            // sweeper.
            try
            {
                var fullPath = FileUtil.JoinPath(cachePath, cacheName);
                var serializedDataFile = FileUtil.JoinPath(fullPath, "persistent_cache.data");
                if (FileUtil.FileExist(serializedDataFile))
                {
                    using (var dataStream = File.Open(serializedDataFile, FileMode.Open))
                    {
                        BinaryFormatter formatter = new BinaryFormatter();
                        //Deserialize the cache from the file and  
                        //assign the reference to the local variable.
                        var result = (PersistentCache)formatter.Deserialize(dataStream);

                        // The caller's name and path overwrite the stored ones, and the full path
                        // and data file are derived again from them. The timers were already
                        // started by the deserialization constructor.
                        result.CacheName = cacheName;
                        result.CachePath = cachePath;
                        result._fullCachePath = fullPath;
                        result._serializationFile = serializedDataFile;

                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Log(LogContent.Error, "Exception occurred while creating the persistent cache", ex);
            }

            return new PersistentCache(cacheName, cachePath);
        }

        #endregion

        #region methods
        /// <summary>
        /// Add a file resource/content into the specified cache.
        /// </summary>
        /// <param name="key">key of the cached item. Used as a friendly name for accessing the item</param>
        /// <param name="fileContent">file's content in bytes</param>
        /// <param name="fileName">name of the file</param>
        /// <param name="absoluteExpiration">stored content will be valid to this</param>
        /// <param name="slideExpiration">stored content will be valid to this</param>
        /// <returns>cache path/local path if successful. Null otherwise</returns>
        public string Add(string key, byte[] fileContent, string fileName, DateTime absoluteExpiration, TimeSpan slideExpiration)
        {
            // Every Add overload forwards to _CacheResource. The overloads differ only in the
            // source type, whether ownership of the source is taken, and the removal callback.
            return _CacheResource(key, fileContent, fileName, absoluteExpiration, slideExpiration, false, null);
        }

        /// <summary>
        /// Adds file resource into the specified cache. The resource content is taken from a stream (either seekable or not)
        /// </summary>
        /// <param name="key">key of the cached item. Used as a friendly name for accessing the item</param>
        /// <param name="dataStream">stream which holds the data</param>
        /// <param name="fileName">name of the file</param>
        /// <param name="absoluteExpiration">stored content will be valid to this</param>
        /// <param name="slideExpiration">stored content will be valid to this</param>
        /// <returns>cache path/local path if successful. Null otherwise</returns>
        public string Add(string key, Stream dataStream, string fileName, DateTime absoluteExpiration, TimeSpan slideExpiration)
        {
            return _CacheResource(key, dataStream, fileName, absoluteExpiration, slideExpiration, false, null);
        }

        /// <summary>
        /// Caches the resource which is already presented as a file resource.
        /// </summary>
        /// <param name="key">key of the cached item. Used as a friendly name for accessing the item</param>
        /// <param name="sourceFile">path to the file to cache</param>
        /// <param name="fileName">name of the file</param>
        /// <param name="absoluteExpiration">stored content will be valid to this</param>
        /// <param name="slideExpiration">stored content will be valid to this</param>
        /// <returns>cache path/local path if successful. Null otherwise</returns>
        public string Add(string key, string sourceFile, string fileName, DateTime absoluteExpiration, TimeSpan slideExpiration)
        {
            return _CacheResource(key, sourceFile, fileName, absoluteExpiration, slideExpiration, false, null);
        }

        /// <summary>
        /// Copies the stream content into the cache
        /// </summary>
        /// <param name="key">key of the cached item. Used as a friendly name for accessing the item</param>
        /// <param name="dataStream">stream to be copied from</param>
        /// <param name="fileName">name of the file</param>
        /// <param name="absoluteExpiration">stored content will be valid to this</param>
        /// <param name="slideExpiration">stored content will be valid to this</param>
        /// <param name="takeSourceOwnership">If true the dataStream will be disposed when data gets moved. 
        /// If false the ownership is left with the caller as the content is simply coped to cache</param>
        /// <returns>cache path/local path if successful. Null otherwise</returns>
        public string Add(string key, Stream dataStream, string fileName, DateTime absoluteExpiration, TimeSpan slideExpiration, bool takeSourceOwnership)
        {
            return _CacheResource(key, dataStream, fileName, absoluteExpiration, slideExpiration, takeSourceOwnership, null);
        }

        /// <summary>
        /// Copies/moves file into the cache
        /// </summary>
        /// <param name="key">key of the cached item. Used as a friendly name for accessing the item</param>
        /// <param name="sourceFile">path to the file to be moved/copied</param>
        /// <param name="fileName">name of the file</param>
        /// <param name="absoluteExpiration">stored content will be valid to this</param>
        /// <param name="slideExpiration">stored content will be valid to this</param>
        /// <param name="takeSourceOwnership">If true the sourceFile will be moved to cache. If false the sourceFile is copied to cache</param>
        /// <returns>cache path/local path if successful. Null otherwise</returns>
        public string Add(string key, string sourceFile, string fileName, DateTime absoluteExpiration, TimeSpan slideExpiration, bool takeSourceOwnership)
        {
            return _CacheResource(key, sourceFile, fileName, absoluteExpiration, slideExpiration, takeSourceOwnership, null);
        }

        /// <summary>
        /// Add a file resource/content into the specified cache.
        /// </summary>
        /// <param name="key">key of the cached item. Used as a friendly name for accessing the item</param>
        /// <param name="fileContent">file's content in bytes</param>
        /// <param name="fileName">name of the file</param>
        /// <param name="absoluteExpiration">stored content will be valid to this</param>
        /// <param name="slideExpiration">stored content will be valid to this</param>
        /// <param name="callback">callback to be called when the item is removed from the cache</param>
        /// <returns>cache path/local path if successful. Null otherwise</returns>
        public string Add(string key, byte[] fileContent, string fileName, DateTime absoluteExpiration, TimeSpan slideExpiration, CacheNodeRemovedCallback callback)
        {
            return _CacheResource(key, fileContent, fileName, absoluteExpiration, slideExpiration, false, callback);
        }

        /// <summary>
        /// Adds file resource into the specified cache. The resource content is taken from a stream (either seekable or not)
        /// </summary>
        /// <param name="key">key of the cached item. Used as a friendly name for accessing the item</param>
        /// <param name="dataStream">stream which holds the data</param>
        /// <param name="fileName">name of the file</param>
        /// <param name="absoluteExpiration">stored content will be valid to this</param>
        /// <param name="slideExpiration">stored content will be valid to this</param>
        /// <param name="takeSourceOwnership">If true the dataStream will be disposed when data gets moved. 
        /// If false the ownership is left with the caller as the content is simply coped to cache</param>
        /// <param name="callback">callback to be called when the item is removed from the cache</param>
        /// <returns>cache path/local path if successful. Null otherwise</returns>
        public string Add(string key, Stream dataStream, string fileName, DateTime absoluteExpiration, TimeSpan slideExpiration, bool takeSourceOwnership, CacheNodeRemovedCallback callback)
        {
            return _CacheResource(key, dataStream, fileName, absoluteExpiration, slideExpiration, takeSourceOwnership, callback);
        }

        /// <summary>
        /// Copies/moves file into the cache
        /// </summary>
        /// <param name="key">key of the cached item. Used as a friendly name for accessing the item</param>
        /// <param name="sourceFile">path to the file to be moved/copied</param>
        /// <param name="fileName">name of the file</param>
        /// <param name="absoluteExpiration">stored content will be valid to this</param>
        /// <param name="slideExpiration">stored content will be valid to this</param>
        /// <param name="takeSourceOwnership">If true the sourceFile will be moved to cache. If false the sourceFile is copied to cache</param>
        /// <param name="callback">callback to be called when the item is removed from the cache</param>
        /// <returns>cache path/local path if successful. Null otherwise</returns>
        public string Add(string key, string sourceFile, string fileName, DateTime absoluteExpiration, TimeSpan slideExpiration, bool takeSourceOwnership, CacheNodeRemovedCallback callback)
        {
            return _CacheResource(key, sourceFile, fileName, absoluteExpiration, slideExpiration, takeSourceOwnership, callback);
        }

        /// <summary>
        /// Gets a stream to the content
        /// </summary>
        /// <param name="key">key of the item</param>
        /// <param name="fileName">name of the file as being specified at the time of caching/adding the item</param>
        /// <returns>Stream to the content of the file. Returns 'null' if item is not found in the cache</returns>
        public Stream GetStream(string key, out string fileName)
        {
            // fileName is set as soon as an active node is found, so it can be non-null even when
            // the method returns null because the file is missing or fails to open.
            fileName = null;
            FileStream result = null;
            PersistentCacheNode node = GetNodeByKey(key);
            if (node != null && node.Status == NodeStatus.Active)
            {
                try
                {
                    // Reading counts as an access, and for sliding items it restarts the sliding
                    // window.
                    _IncrementAccessCount(node);

                    fileName = node.FileName;
                    var localFilePath = FileUtil.JoinPath(_fullCachePath, node.CacheFilePath);
                    if (FileUtil.FileExist(localFilePath))
                    {
                        // The caller owns the returned stream and must dispose it. FileShare.Read
                        // lets other readers open the same cached file at the same time.
                        result = new FileStream(localFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                    }
                    else
                    {
                        // The node is dropped from both indexes without calling its removal
                        // callback. The missing file means there is nothing left for the sweeper
                        // to delete.
                        _Remove(node);
                        Logging.Assert(true, "File not found " + localFilePath);
                    }
                }
                catch (Exception ex)
                {
                    Logging.Log(LogContent.Error, "Cannot obtain a stream to '" + fileName + "' due to following exception", ex);
                    result = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the content of the file
        /// </summary>
        /// <param name="key">key of the item</param>
        /// <param name="fileName">name of the file</param>
        /// <returns>File's content in bytes. Null if the item is not found in the cache</returns>
        public byte[] GetContent(string key, out string fileName)
        {
            // Reads the whole file into memory through GetStream, so it shares GetStream's rules
            // for status, access counting and missing files. An exception while copying is logged
            // and gives null.
            fileName = null;
            try
            {
                using (var data = GetStream(key, out fileName))
                {
                    if (data != null)
                    {
                        using (var memory = new MemoryStream())
                        {
                            data.CopyTo(memory);
                            return memory.ToArray();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Log(LogContent.Error, "Cannot read from file: '" + fileName + "'.", ex);
            }
            return null;
        }

        /// <summary>
        /// Gets a reference to the area where the cached items are stored. Depending on the requested format
        /// the return value is going to specify a file system path (for absolutePath = true) or path relative
        /// to the root of the cache (for absolutePath = false)
        /// </summary>
        /// <param name="key">key of the file</param>
        /// <param name="fileName">name of the file</param>
        /// <param name="absolutePath">'true' to get the absolute path, 'false' otherwise</param>
        /// <returns>File's Url. Null if the item's not found in the cache</returns>
        public string GetLocation(string key, out string fileName, bool absolutePath)
        {
            // Like GetStream, this renews the access and drops a node whose file is missing. It
            // returns a path instead of opening the file.
            fileName = null;
            PersistentCacheNode node = GetNodeByKey(key);
            if (node != null && node.Status == NodeStatus.Active)
            {
                _IncrementAccessCount(node);

                var localFilePath = FileUtil.JoinPath(_fullCachePath, node.CacheFilePath);
                if (!FileUtil.FileExist(localFilePath))
                {
                    _Remove(node);
                    Logging.Assert(true, "File not found " + localFilePath);
                    return null;
                }

                fileName = node.FileName;

                if (!absolutePath)
                {
                    // Cuts off the first CachePath.Length characters of the joined path. The
                    // result is relative to CachePath and still begins with CacheName, not
                    // relative to the cache folder itself.
                    return localFilePath.Substring(CachePath.Length);
                }
                else
                {
                    return localFilePath;
                }
            }

            return null;
        }

        /// <summary>
        /// Removes an item from the cache
        /// </summary>
        /// <param name="key">key of the item to be removed</param>
        public void Remove(string key)
        {
            // Only the index entries are removed here. The file stays on disk until the sweeper
            // deletes it as an orphan once it is more than 30 seconds old. The callback runs with
            // the Removed reason.
            var node = GetNodeByKey(key);
            if (node != null)
            {
                _Remove(node);
                _InvokeRemoveDelegate(node, NodeRemovedReason.Removed);
            }
        }

        /// <summary>
        /// Clears the cache
        /// </summary>
        public void Clear()
        {
            // Empties both indexes and saves the empty state, with no removal callbacks. Every
            // cached file becomes an orphan that the sweeper deletes later.
            _nodesByKey.Clear();
            _nodesByPath.Clear();
            Serialize();
        }

        /// <summary>
        /// Serializes the cache state onto the disk
        /// </summary>
        public bool Serialize()
        {
            // Returns false after disposal or when writing fails. The data file is recreated from
            // scratch each time, and the cache folder is created first if it is missing.
            if (!_disposed)
            {
                try
                {
                    if (!Directory.Exists(_fullCachePath))
                    {
                        Directory.CreateDirectory(_fullCachePath);
                    }

                    using (var dataStream = File.Create(_serializationFile))
                    {
                        var formatter = new BinaryFormatter();
                        // This goes through GetObjectData, so the whole node list is written.
                        formatter.Serialize(dataStream, this);
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    Logging.Log(LogContent.Error, "Exception occurred while serializing the cache", ex);
                }
            }

            return false;
        }
        #endregion // methods

        #region helpers
        /// <summary>
        /// Returns the absolute path of the written file, or null if any step fails. A null key or
        /// source, or a disposed cache, returns null without touching the existing entry.
        /// </summary>
        private string _CacheResource(string key, object source, string fileName, DateTime absoluteExpiration, TimeSpan slideExpiration, bool takeSourceOwnership, CacheNodeRemovedCallback callback)
        {
            if (!_disposed && key != null && source != null)
            {
                // Without an absolute expiry the clock starts now, so the item's lifetime comes
                // only from the sliding window added to this moment.
                if (absoluteExpiration == NoAbsoluteExpiration)
                {
                    absoluteExpiration = DateTime.Now;
                }

                // Removes existing item with the same key
                var node = GetNodeByKey(key);
                // Re-adding a key drops the old node from the indexes without its callback. If a
                // later step fails, the key ends up with no entry at all.
                if (node != null)
                {
                    _Remove(node);
                }

                // Create a new node
                node = new PersistentCacheNode(key, fileName, absoluteExpiration, slideExpiration, TimeSpan.FromMilliseconds(_deadInterval), callback);

                // Resolve the local file path
                
                var localFilePath = _invalidPathChars.Aggregate(key, (current, ch) => current.Replace(ch, '\\'));

                // The extension counts only when the last dot is past the first character. For
                // fileName "a.png" and key "img/a.png", ext is ".png", the mapped path "img\a.png"
                // is cut to "img\a", and the file becomes "img\a.png". A name such as ".cfg" has
                // no extension here.
                string ext;
                if ((fileName != null) && (fileName.LastIndexOf('.') > 0))
                {
                    ext = fileName.Substring(fileName.LastIndexOf('.'));
                    if (localFilePath.EndsWith(ext, StringComparison.OrdinalIgnoreCase))
                    {
                        localFilePath = localFilePath.Substring(0, localFilePath.Length - ext.Length);
                    }
                }
                else
                {
                    ext = null;
                }

                // Tries the plain name first, then "_1", "_2" and so on before the extension, for
                // example "img\a_1.png". The name advances only when deleting an existing file
                // there throws, such as when another reader holds it open.
                int i = 0;
                string destinationFile;
                while (true)
                {
                    node.CacheFilePath = ((i > 0) ? localFilePath + "_" + i + ext : localFilePath + ext);

                    // Get the full path
                    destinationFile = FileUtil.JoinPath(_fullCachePath, node.CacheFilePath);
                    // The mapped key can still contain ".." segments, so the resolved path is
                    // checked against the cache root before any file is deleted or written.
                    if (!_IsInsideCacheFolder(destinationFile))
                    {
                        Logging.Log(LogContent.Error, "Cache file path is outside of the cache directory: " + destinationFile);
                        return null;
                    }

                    //Try to delete the file if it already exists
                    try
                    {
                        if (File.Exists(destinationFile))
                        {
                            File.Delete(destinationFile);
                        }

                        // A free name has been found: either no file existed there, or the old one
                        // was deleted.
                        break;
                    }
                    catch { i++; }
                }

                // Check if the target path exists
                string localDir = FileUtil.GetDirectoryName(destinationFile);
                try
                {
                    // Keys with separators need nested folders, which are created on demand.
                    // Failing to create them aborts the add.
                    if (!Directory.Exists(localDir))
                    {
                        Directory.CreateDirectory(localDir);
                    }
                }
                catch (Exception ex)
                {
                    Logging.Log(LogContent.Error, "Unable to create directory " + localDir, ex);
                    return null;
                }

                // Picks the writer by runtime type: a string is a source file path, a Stream is
                // copied, and a byte array is written as is. Any other type is rejected. The node
                // is indexed only after the file was written successfully.
                if (source is string)
                {
                    if (!_CreateFile(destinationFile, source as string, takeSourceOwnership))
                    {
                        return null;
                    }
                }
                else if (source is Stream)
                {
                    if (!_CreateFile(destinationFile, source as Stream, takeSourceOwnership))
                    {
                        return null;
                    }
                }
                else if (source is byte[])
                {
                    if (!_CreateFile(destinationFile, source as byte[]))
                    {
                        return null;
                    }
                }
                else
                {
                    Logging.Log(LogContent.Error, "Not supported file content " + source.GetType());
                    return null;
                }

                // Index using both - key and cache path (fastest and most used lookup even when serializing/deserializing)
                SetNode(node.Key, node.CacheFilePath, node);

                // All done
                return destinationFile;
            }

            // Reached only when the cache is disposed or the key or source is null.
            return null;
        }
        /// <summary>
        /// Moving requires that nothing sits at the destination yet. _CacheResource has already
        /// deleted any file there. Copying overwrites in any case. Failures are logged and give
        /// false.
        /// </summary>
        private static bool _CreateFile(string destinationFile, string sourceFile, bool takeSourceOwnership)
        {
            if (!string.IsNullOrEmpty(destinationFile) && sourceFile != null)
            {
                try
                {
                    if (takeSourceOwnership)
                    {
                        File.Move(sourceFile, destinationFile);
                    }
                    else
                    {
                        File.Copy(sourceFile, destinationFile, true);
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    Logging.Log(LogContent.Trace, string.Format("Error while moving/coping: {0} to {1}", sourceFile, destinationFile), ex);
                }
            }

            return false;
        }
        /// <summary>
        /// Writes the whole array in one call. An empty array produces an empty file and still
        /// counts as success.
        /// </summary>
        private static bool _CreateFile(string destinationFile, byte[] source)
        {
            if (!string.IsNullOrEmpty(destinationFile) && source != null)
            {
                try
                {
                    using (var output = File.Create(destinationFile))
                    {
                        output.Write(source, 0, source.Length);
                        output.Flush();

                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Logging.Log(LogContent.Warning, "Unable to write to '" + destinationFile + "'.", ex);
                }
            }

            return false;
        }
        /// <summary>
        /// For a seekable stream the copy always starts from the beginning, whatever its current
        /// position. A non-seekable stream is copied from where it stands. Streams that cannot be
        /// read are rejected without being disposed.
        /// </summary>
        private static bool _CreateFile(string destinationFile, Stream source, bool takeSourceOwnership)
        {
            if (!string.IsNullOrEmpty(destinationFile) && source != null && source.CanRead)
            {
                try
                {
                    using (var output = File.Create(destinationFile))
                    {
                        var bufferSize = 10 * 1024; // 10KB default
                        // Seekable streams can calculate the correct length
                        if (source.CanSeek)
                        {
                            // Small seekable sources shrink the buffer to their length. For
                            // example, a 300-byte stream gets a 300-byte buffer. A zero-length
                            // stream gives a zero-length buffer, the first Read returns 0, and the
                            // result is an empty file.
                            if (source.Length < bufferSize)
                            {
                                bufferSize = (int)source.Length;
                            }

                            // Lets reset to begin if possible
                            source.Seek(0, SeekOrigin.Begin);
                        }

                        // Copies chunk by chunk until Read returns 0, so files of any size are
                        // written without loading them fully into memory.
                        byte[] buffer = new byte[bufferSize];
                        var read = source.Read(buffer, 0, buffer.Length);
                        while (read > 0)
                        {
                            output.Write(buffer, 0, read);
                            read = source.Read(buffer, 0, buffer.Length);
                        }

                        output.Flush();
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Logging.Log(LogContent.Warning, "Error while writing to '" + destinationFile + "'.", ex);
                }
                finally
                {
                    // We do own the source - dispose it
                    if (takeSourceOwnership)
                    {
                        // Ownership means the source is disposed whether the copy succeeded or
                        // threw.
                        Utilities.DisposeObject(source);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Any exception while resolving a path, such as illegal characters, counts as outside the
        /// folder.
        /// </summary>
        private bool _IsInsideCacheFolder(string path)
        {
            try
            {
                // The root gets exactly one trailing separator, so a sibling folder such as
                // "...\cache2" does not pass as inside "...\cache" through a plain prefix match.
                var root = Path.GetFullPath(_fullCachePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sliding expiry works by moving the base time to now on each access. The node's Status
        /// then stays Active until SlideExpiration has passed with no further reads.
        /// </summary>
        private void _IncrementAccessCount(PersistentCacheNode node)
        {
            if (node != null)
            {
                node.AccessCount++;
                if (node.SlideExpiration != NoSlideExpiration)
                {
                    node.AbsoluteExpiration = DateTime.Now;
                }
            }
        }
        /// <summary>
        /// Touches only the indexes: no file is deleted and no callback is made here. After
        /// disposal it does nothing, so the index that is about to be saved stays as it is.
        /// </summary>
        private void _Remove(PersistentCacheNode node)
        {
            if (!_disposed && node != null)
            {
                _nodesByKey.TryRemove(node.Key, out _);
                _nodesByPath.TryRemove(node.CacheFilePath, out _);
            }
        }
        /// <summary>
        /// Both timers use AutoReset. Their handlers pause them while working, so runs on one timer
        /// never overlap.
        /// </summary>
        private void _StartTimers()
        {
            _cleanTimer = new System.Timers.Timer();
            _cleanTimer.Elapsed += new ElapsedEventHandler(_OnCleanEvent);
            _cleanTimer.AutoReset = true;
            // System.Timers.Timer rejects an interval of zero or less, so 1000 is set as a
            // harmless value while the timer stays disabled.
            _cleanTimer.Interval = _cleaningInterval > 0 ? _cleaningInterval : 1000;
            _cleanTimer.Enabled = _cleaningInterval > 0;

            _serializeTimer = new System.Timers.Timer();
            _serializeTimer.Elapsed += new ElapsedEventHandler(_OnSerializeEvent);
            _serializeTimer.AutoReset = true;
            _serializeTimer.Interval = _serializeInterval > 0 ? _serializeInterval : 1000;
            _serializeTimer.Enabled = _serializeInterval > 0;
        }
        /// <summary>
        /// The cache root, CachePath joined with CacheName. All node paths are relative to it.
        /// </summary>
        private string _fullCachePath = null;
        /// <summary>
        /// Indexed by key using ordinal, case-sensitive comparison.
        /// </summary>
        private readonly ConcurrentDictionary<string, PersistentCacheNode> _nodesByKey = null;
        /// <summary>
        /// Indexed by the node's relative file path, ignoring case. The sweeper looks files up
        /// here.
        /// </summary>
        private readonly ConcurrentDictionary<string, PersistentCacheNode> _nodesByPath = null;
        private string _serializationFile = null;
        private System.Timers.Timer _cleanTimer = null;
        private System.Timers.Timer _serializeTimer = null;
        /// <summary>
        /// Set only at the end of Dispose. Serialize, _Remove, _CacheResource and both timer
        /// handlers check it.
        /// </summary>
        private bool _disposed = false;
        #endregion // helpers

        #region events handlers

        /// <summary>
        /// Disables the timer for the whole sweep and enables it again afterwards, which restarts
        /// the interval count. The next sweep therefore starts one full interval after the previous
        /// one ended.
        /// </summary>
        private void _OnCleanEvent(Object source, ElapsedEventArgs e)
        {
            if (!_disposed)
            {
                try
                {
                    _cleanTimer.Enabled = false;

                    // Switch to a lower priority thread
                    System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.BelowNormal;

                    // Clean dead and orphaned files
                    _RecursiveClean(_fullCachePath);
                }
                finally
                {
                    _cleanTimer.Enabled = true;
                }
            }
        }
        /// <summary>
        /// Walks subfolders depth first, then checks the files of this folder. A folder that cannot
        /// be listed is logged and its subfolders are skipped, but its own files are still checked.
        /// </summary>
        private void _RecursiveClean(string directory)
        {
            DirectoryInfo[] dirs = null;
            var currentDir = new DirectoryInfo(directory);

            // Get all folders in the current directory
            try
            {
                dirs = currentDir.GetDirectories();
            }
            catch (System.Exception ex)
            {
                Logging.Log(LogContent.Warning, "Unable to browse directory: " + directory, ex);
            }

            // Clean all folders recursively
            if (dirs != null && dirs.Length > 0)
            {
                foreach (DirectoryInfo nextDirInfo in dirs)
                {
                    _RecursiveClean(nextDirInfo.FullName);
                }
            }

            // Check the files of the current folder
            var fixedFolder = Path.GetFullPath(_fullCachePath);
            // The root path is computed again here, on every folder, so file names can be turned
            // into paths relative to the cache root for the path index lookup.
            var files = currentDir.GetFiles();

            foreach (FileInfo fileInfo in files)
            {                
                var relativeFilePath = fileInfo.FullName;
                if (relativeFilePath.Length + 1 > fixedFolder.Length)
                {
                    // Strips the root and one separator. For example, root "C:\app\cache" and file
                    // "C:\app\cache\img\a.png" give "img\a.png", which matches the stored
                    // CacheFilePath.
                    relativeFilePath = relativeFilePath.Substring(fixedFolder.Length + 1); // + '\'
                }

                try
                {
                    // Check export state
                    var fileInfoNode = GetNodeByPath(relativeFilePath);
                    // Dead nodes lose their index entries and their file, then get the Died
                    // callback. Expired nodes keep both and only get the Expired callback. Because
                    // the callback is cleared after its first call, an item that expired and later
                    // dies reports only Expired.
                    if (fileInfoNode != null)
                    {
                        // Check for dead items
                        var status = fileInfoNode.Status;
                        if (status == NodeStatus.Dead)
                        {
                            _Remove(fileInfoNode);
                            fileInfo.Delete();
                            _InvokeRemoveDelegate(fileInfoNode, NodeRemovedReason.Died);
                        }
                        else if (status == NodeStatus.Expired)
                        {
                            // The file is kept, so an expired item can still sit on disk until it
                            // passes its dead interval.
                            _InvokeRemoveDelegate(fileInfoNode, NodeRemovedReason.Expired);
                        }
                    }
                    else
                    {
                        // No node found - if serialization file - skip it
                        if (relativeFilePath != "persistent_cache.data")
                        {
                            // Remove all files that have no nodes
                            // Leave a period of about 30 seconds to cover any other newly created nodes 
                            // that have not been written to files yet

                            if (fileInfo.CreationTime.AddSeconds(30) < DateTime.Now)
                            {
                                // Reached for files with no node that are not the data file and
                                // are more than 30 seconds old. The data file is matched only by
                                // its exact name at the root.
                                fileInfo.Delete();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logging.Log(LogContent.Info, "Unable to delete '" + fileInfo.FullName + "'.", ex);
                }
            }
            
            // Allow a short time to cool off
            System.Threading.Thread.Sleep(1);
        }
        /// <summary>
        /// Deletes only leaf folders. A parent whose children are removed in this pass stays until
        /// the next call. Folders that still hold files fail the non-recursive delete, and that
        /// error is swallowed along with all others.
        /// </summary>
        private static void _RecursiveCleanEmptyFolders(string folder)
        {
            try
            {
                DirectoryInfo dir = new DirectoryInfo(folder);

                // Get all internal folders
                DirectoryInfo[] dirs = dir.GetDirectories();

                // Clean all folders recursively
                if (dirs.Length > 0)
                {
                    foreach (DirectoryInfo nextDirInfo in dirs)
                    {
                        _RecursiveCleanEmptyFolders(nextDirInfo.FullName);
                    }
                }
                else
                {
                    // Normal attributes are set first, because a read-only folder would refuse the
                    // delete.
                    dir.Attributes = FileAttributes.Normal;
                    dir.Delete(false);
                }
            }
            catch { /* Do NOT remove this catch!!! We may hit concurrency issues in here which can break the sweeper! */ }
        }

        /// <summary>
        /// Pauses the timer while saving, so a slow write is never overlapped by the next tick.
        /// </summary>
        private void _OnSerializeEvent(Object source, ElapsedEventArgs e)
        {
            if (!_disposed)
            {
                try
                {
                    _serializeTimer.Enabled = false;
                    Serialize();
                }
                finally
                {
                    _serializeTimer.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Callers invoke this after the node has left the indexes. The callback gets the key, the
        /// absolute file path and the reason. Exceptions it throws are logged and not passed on.
        /// </summary>
        private void _InvokeRemoveDelegate(PersistentCacheNode node, NodeRemovedReason reason)
        {
            try
            {
                if (node != null && node.OnRemoveCallback != null)
                {
                    var localFilePath = FileUtil.JoinPath(_fullCachePath, node.CacheFilePath);
                    node.OnRemoveCallback(node.Key, localFilePath, reason);
                    // The callback is cleared after its first call, so each node reports at most
                    // one removal.
                    node.OnRemoveCallback = null;
                }
            }
            catch (Exception ex)
            {
                Logging.Log(LogContent.Error, "OnRemoveCallback thrown exception", ex);
            }
        }
        #endregion // events handlers
    }
}
