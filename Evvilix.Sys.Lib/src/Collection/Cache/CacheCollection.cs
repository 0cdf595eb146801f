/*
 * Declares a delegate for reporting a removed cache node by key and location, and enums for why a
 * node went away and what state it is in.
 */
namespace Evvilix.Sys.Lib.Collection.Cache
{
    using Evvilix.Sys.Lib;
    using Evvilix.Sys.Lib.Utils;

    public delegate void CacheNodeRemovedCallback(string key, string location, NodeRemovedReason reason);

    public enum NodeRemovedReason
    {
        Expired,
        Removed,
        Replaced,
        Died
    }

    public enum NodeStatus
    {
        Active = 1,
        Expired = 2,
        Dead = 3
    }
}
