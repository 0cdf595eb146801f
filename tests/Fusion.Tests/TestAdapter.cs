using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reflection;
using Evvilix.Fusion.Lib;
using Evvilix.Fusion.Server;
using Evvilix.Sys.Lib.Messaging;

namespace Fusion.Tests
{
    /// <summary>
    /// An adapter the Fusion server finds by MEF in the test output folder. It runs inside the server
    /// process and records what the server sends it (Connect, SetupConnection, the scheduled task,
    /// @FileAreaChanged), which the tests read back through Test.System/Calls.
    /// </summary>
    [Export(typeof(IFusionAdapter))]
    [ExportMetadata("Name", "Test")]
    [ExportMetadata("Roles", "TestReader")]
    public class TestAdapter : IFusionAdapter
    {
        private static readonly List<string> s_calls = new List<string>();
        private ProbeService m_service;
        private Endpoint m_channel;

        public string Name { get; set; }
        public string AdapterKey => "Fusion.Tests";
        public IFusionServer FusionServer { get; set; }
        public ICollection<TaskConfiguration> Tasks => new[] { new TaskConfiguration { Name = "Tick", Service = "Test.System", Method = "Tick" } };

        public bool Initiate()
        {
            m_service = new ProbeService(FusionServer);
            m_channel = new Endpoint("Test.FileAreaChanged", "@FileAreaChanged");
            m_channel.OnReceiveMessage += m => Record("FileAreaChanged:" + string.Join(",", ((IEnumerable)m.Body["Files"]).Cast<string>().Select(Path.GetFileName)));
            return true;
        }

        public void Stop() { }

        public void Dispose()
        {
            m_service?.Dispose();
            m_channel?.Dispose();
        }

        internal static void Record(string call)
        {
            lock (s_calls) s_calls.Add(call);
        }

        private class ProbeService : AdapterService
        {
            public ProbeService(IFusionServer server) : base("Test.System", server)
            {
                AdapterMethod connect = (rq, rs, a, s) =>
                {
                    var c = (ConnectionConfiguration)rq.Body["Connection"];
                    Record(rq.Head.Method + ":" + c.Name + ":" + s.CurrentUser.UserId);
                    rs.Head.ErrorCode = (int)(c.Server == "fail" ? ConnectionStatus.Failed : ConnectionStatus.Connected);
                };
                AddMethod("Connect", null, typeof(IMessageBody), connect);
                AddMethod("SetupConnection", null, typeof(IMessageBody), connect);
                AddMethod("Tick", (rq, rs, a, s) => Record("Tick:" + s.CurrentUser.UserId));
                AddMethod("Calls", "TestReader", null, (rq, rs, a, s) => { lock (s_calls) rs.Body["calls"] = s_calls.ToArray(); });
                // A new session of the caller's user, put with a 2 second timeout the way the server puts sessions.
                AddMethod("ShortSession", (rq, rs, a, s) =>
                {
                    var session = new Session((FusionUser)s.CurrentUser);
                    typeof(FusionContext).GetMethod("PutSession", BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(Session), typeof(TimeSpan) }, null)
                        .Invoke(null, new object[] { session, TimeSpan.FromSeconds(2) });
                    rs.Body["session"] = session.SessionId;
                });
            }
        }
    }
}
