/*
 * Contracts for a server adapter: FusionServer is settable and gives the adapter a way to look up
 * sessions and users by id and to read the server culture.
 */
using System;
using System.Collections.Generic;

namespace Evvilix.Fusion.Lib
{
    public interface IFusionServer
    {
        string Culture { get; }
        IFusionSession GetSession(string sessionId);
        IFusionUser GetUser(string userId);
    }

    public interface IFusionAdapter : IDisposable
    {
        string Name { get; set; }
        string AdapterKey { get; }
        IFusionServer FusionServer { get; set; }

        ICollection<TaskConfiguration> Tasks { get; }

        bool Initiate();
        void Stop();
    }
}
