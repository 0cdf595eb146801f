using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Web;
using System.Web.Caching;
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
                // Mono's cache keeps timed items in a heap by expiry, which a Get on a sliding item
                // moves without re-sorting; its timer's pass stops at the first unexpired top item and
                // can stop the timer. This re-sorts the heap and runs that pass once.
                AddMethod("ExpiryPass", (rq, rs, a, s) =>
                {
                    var bf = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
                    var cacheLock = (ReaderWriterLockSlim)typeof(Cache).GetField("cacheLock", bf).GetValue(HttpRuntime.Cache);
                    var queue = typeof(Cache).GetField("timedItems", bf).GetValue(HttpRuntime.Cache);
                    var heap = (object[])queue.GetType().GetField("heap", bf).GetValue(queue);
                    cacheLock.EnterWriteLock();
                    Array.Sort(heap, 0, (int)queue.GetType().GetField("heapCount", bf).GetValue(queue), Comparer<object>.Create((x, y) =>
                        ((long)x.GetType().GetField("ExpiresAt", bf).GetValue(x)).CompareTo((long)y.GetType().GetField("ExpiresAt", bf).GetValue(y))));
                    cacheLock.ExitWriteLock();
                    typeof(Cache).GetMethod("ExpireItems", bf).Invoke(HttpRuntime.Cache, new object[] { null });
                });
            }
        }
    }
}
