/*
 * A serializable record of one cached file: its key, its path relative to the cache root, the
 * caller's file name, an access count, the expiry settings and the removal callback. Status
 * derives Active, Expired or Dead from the current time.
 */
using System;

namespace Evvilix.Sys.Lib.Collection.Cache
{
    [Serializable]
    internal class PersistentCacheNode
    {
        public string Key { get; set; }
        public Int64 AccessCount { get; set; }
        public string CacheFilePath { get; set; }

        public string FileName { get; set; }

        public DateTime AbsoluteExpiration { get; set; }
        public TimeSpan DeadInterval { get; set; }
        public TimeSpan SlideExpiration { get; set; }

        /// <summary>
        /// For an absolute time of 12:00, a 5-minute slide and a 10-minute dead interval, Status is
        /// Active until 12:05, Expired until 12:15 and Dead after that.
        /// </summary>
        public NodeStatus Status
        {
            get
            {
                DateTime now = DateTime.Now;

                DateTime expire = AbsoluteExpiration;
                expire = expire.AddTicks(SlideExpiration.Ticks);
                if (expire < now)
                {
                    if (expire.AddTicks(DeadInterval.Ticks) < now)
                    {
                        return NodeStatus.Dead;
                    }

                    return NodeStatus.Expired;
                }

                return NodeStatus.Active;
            }
        }

        public CacheNodeRemovedCallback OnRemoveCallback { get; set; }
        public PersistentCacheNode(string key, string fileName, DateTime absoluteExpiration, TimeSpan slideExpiration, TimeSpan deadInterval, CacheNodeRemovedCallback callback)
        {
            Key = key;
            FileName = fileName;
            SlideExpiration = slideExpiration;
            DeadInterval = deadInterval;
            AbsoluteExpiration = absoluteExpiration;
            OnRemoveCallback = callback;
        }
    }
}
