/*
 * Per-session contract seen by adapters: an id, a settable culture, the current user, a
 * string-keyed value store through the indexer, role checks and connection lookup by name and
 * type.
 */
using System;

namespace Evvilix.Fusion.Lib
{
    public interface IFusionSession : IDisposable
    {
        string SessionId { get; }
        string Culture { get; set; }
        IFusionUser CurrentUser { get; }
        object this[string name] { get; set; }

        ConnectionConfiguration GetConnection(string name, string type);
        bool IsInRole(string roles);
        void AddRoles(string roles);
        void RemoveRoles(string roles);
        void SetUserProperty(string name, object value);
        object GetUserProperty(string name);
    }
}
