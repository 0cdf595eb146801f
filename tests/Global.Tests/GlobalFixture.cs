using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib.Messaging;
using Xunit;

namespace Global.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in (stubs/SqlServer/start.sh), seeds the Global company database
    /// (stubs/GlobalErp/seed.sh) and the Fusion server (mono Evvilix.Fusion.Service.exe console) in a fresh
    /// working folder with the shipped Config/ and global.adapter/Config/. A Fusion user "shop" gets the Global
    /// connection tree the shop's setup makes (Global with Database and Vaf), SetupConnections runs for it, and
    /// the client logs on as it, which connects the three through the adapter.
    /// </summary>
    public sealed class GlobalFixture : IDisposable
    {
        public static readonly string SaPassword = Environment.GetEnvironmentVariable("MSSQL_SA_PASSWORD") ?? "Evvilix.sa.1";
        private readonly Process m_server;
        private readonly StringBuilder m_output = new StringBuilder();

        public GlobalFixture()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            Repo = bin;
            while (!File.Exists(Path.Combine(Repo, "Evvilix.slnx"))) Repo = Path.GetDirectoryName(Repo.TrimEnd('/'));
            Run(Path.Combine(Repo, "stubs", "SqlServer", "start.sh"));
            Run(Path.Combine(Repo, "stubs", "GlobalErp", "seed.sh"));

            WorkDir = Path.Combine(Path.GetTempPath(), "global-tests-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            foreach (var dir in new[] { "Config", Path.Combine("global.adapter", "Config") })
            {
                Directory.CreateDirectory(Path.Combine(WorkDir, dir));
                foreach (var file in Directory.GetFiles(Path.Combine(bin, dir)))
                    File.Copy(file, Path.Combine(WorkDir, dir, Path.GetFileName(file)));
            }
            // The server listens on the last Fusion port nothing else uses, and this process's client tries that one first
            // (other test assemblies may run a Fusion server at the same time).
            int port = FusionClient.FusionPorts.Last(Free);
            int index = Array.IndexOf(FusionClient.FusionPorts, port);
            FusionClient.FusionPorts[index] = FusionClient.FusionPorts[0];
            FusionClient.FusionPorts[0] = port;
            string config = Path.Combine(WorkDir, "Config", "FusionServer.config");
            File.WriteAllText(config, Regex.Replace(File.ReadAllText(config), "<Port>\\d+</Port>", "<Port>" + port + "</Port>"));

            var start = new ProcessStartInfo("script", "-qfc \"mono '" + Path.Combine(bin, "Evvilix.Fusion.Service.exe") + "' console\" /dev/null")
            {
                WorkingDirectory = WorkDir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            m_server = Process.Start(start);
            m_server.OutputDataReceived += (s, e) => { lock (m_output) m_output.AppendLine(e.Data); };
            m_server.BeginOutputReadLine();
            for (var end = DateTime.Now.AddSeconds(60); DateTime.Now < end && !Output.Contains("(C)EXAMPLE SOFTWARE AS"); Thread.Sleep(100)) { }

            Client = new FusionClient("localhost");
            Assert.True(Client.Connect(), Output);
            Admin();
            Assert.Equal(0, Send("Fusion.User", "SaveUser", Body("userid", "shop", "password", "shop-secret1", "roles", "User,GlobalReader,GlobalWriter")).Head.ErrorCode);
            Assert.Equal(0, Send("Fusion.User", "SaveConnections", Body("userid", "shop", "connections", Connections())).Head.ErrorCode);
            Assert.Equal(0, Send("Fusion.User", "SetupConnections", Body("userid", "shop")).Head.ErrorCode);
            Shop();
        }

        public string Repo { get; }
        public string WorkDir { get; }
        public FusionClient Client { get; }
        public string Output { get { lock (m_output) return m_output.ToString(); } }

        /// <summary>The Global connection of a shop: the company, its database on the stand-in and the Global server.</summary>
        public static ConnectionConfiguration Connections()
        {
            var global = new ConnectionConfiguration { Name = "Global", Type = "Global", Adapter = "Global", Company = "Demo AS" };
            global.AddSubconnection(new ConnectionConfiguration
            {
                Name = "GlobalDatabase", Type = "Database", Adapter = "Global", Server = "127.0.0.1", Source = "GlobalDemo",
                Owner = "dbo", Provider = "MSSQL", LogonId = "sa", Password = SaPassword, Company = "Demo AS",
            });
            global.AddSubconnection(new ConnectionConfiguration
            {
                Name = "GlobalServer", Type = "Vaf", Adapter = "Global", Server = "localhost", Company = "Demo AS", LogonId = "sa", Password = SaPassword,
            });
            return global;
        }

        public void Admin() => Assert.True(Client.Logon("Administrator", ""), Client.Errors.LatestErrorString);
        public void Shop() => Assert.True(Client.Logon("shop", "shop-secret1"), Client.Errors.LatestErrorString + Output);

        public IMessage Send(string service, string method, IMessageBody body = null) =>
            Client.SendRequestMessage(body ?? new MessageBody(), service, method, 30000);

        public static MessageBody Body(params object[] pairs)
        {
            var body = new MessageBody();
            for (int i = 0; i < pairs.Length; i += 2) body[(string)pairs[i]] = pairs[i + 1];
            return body;
        }

        /// <summary>Runs SQL on the company database as MariaDB's root (test data changes).</summary>
        public static string Sql(string sql)
        {
            var run = Process.Start(new ProcessStartInfo("mariadb", "--protocol=socket -uroot -N GlobalDemo")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true,
            });
            run.StandardInput.Write(sql);
            run.StandardInput.Close();
            string output = run.StandardOutput.ReadToEnd();
            run.WaitForExit();
            return output.Trim();
        }

        private static void Run(string script)
        {
            var run = Process.Start(new ProcessStartInfo("bash", "'" + script + "'") { UseShellExecute = false });
            run.WaitForExit();
            Assert.Equal(0, run.ExitCode);
        }

        private static bool Free(int port)
        {
            try
            {
                var listener = new TcpListener(IPAddress.Any, port);
                listener.Start();
                listener.Stop();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            Client.Disconnect();
            try
            {
                m_server.StandardInput.Write('X');
                m_server.StandardInput.Flush();
                m_server.WaitForExit(15000);
            }
            finally
            {
                if (!m_server.HasExited) m_server.Kill();
                try { Directory.Delete(WorkDir, true); } catch (IOException) { }
            }
        }
    }
}
