using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Evvilix.Fusion.Lib;
using Evvilix.Stubs.BusinessUtilityService;
using Evvilix.Sys.Lib.Messaging;
using Xunit;

namespace Business.Tests
{
    /// <summary>
    /// The ERP's database stand-in (stubs/SqlServer/start.sh, stubs/BusinessErp/seed.sh), the Fusion
    /// server with the Business adapter as its README starts it (console mode, in a terminal, in a
    /// fresh working folder with the shipped Config/ and business.adapter/), a user "shop" with a
    /// Business connection and its Database child (saved, set up and connected through the server's
    /// own user service and logon), and the ERP's UtilityService stand-in.
    /// </summary>
    public sealed class BusinessFixture : IDisposable
    {
        public const string SqlServer = "127.0.0.1,1433", SaPassword = "Evvilix.sa.1";
        private readonly Process m_server;
        private readonly StringBuilder m_output = new StringBuilder();

        public BusinessFixture()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
            string repo = bin;
            while (!File.Exists(Path.Combine(repo, "Evvilix.slnx"))) repo = Path.GetDirectoryName(repo);
            Run(Path.Combine(repo, "stubs", "SqlServer", "start.sh"));
            Run(Path.Combine(repo, "stubs", "BusinessErp", "seed.sh"));

            WorkDir = Path.Combine(Path.GetTempPath(), "business-tests-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            foreach (string file in Directory.GetFiles(bin, "*", SearchOption.AllDirectories).Where(f => f.Contains("/Config/")))
            {
                string target = Path.Combine(WorkDir, file.Substring(bin.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            // Another Fusion server may hold the first ports the client tries, so this one takes a free one.
            int port = FusionClient.FusionPorts.First(p => FreePort(p) == p);
            string config = Path.Combine(WorkDir, "Config", "FusionServer.config");
            File.WriteAllText(config, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(config), "<Port>\\d+</Port>", "<Port>" + port + "</Port>"));

            var start = new ProcessStartInfo("script", "-qfc \"mono '" + Path.Combine(bin, "Evvilix.Fusion.Service.exe") + "' console\" /dev/null")
            {
                WorkingDirectory = WorkDir, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true,
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            m_server = Process.Start(start);
            m_server.OutputDataReceived += (s, e) => { lock (m_output) m_output.AppendLine(e.Data); };
            m_server.BeginOutputReadLine();
            for (var end = DateTime.Now.AddSeconds(60); DateTime.Now < end && !Output.Contains("(C)EXAMPLE SOFTWARE AS"); Thread.Sleep(100)) { }

            Client = new FusionClient("localhost");
            typeof(FusionClient).GetProperty("DestinationFusionServer").SetValue(Client, Transport.Connect("localhost", port, ConnectionEncryption.None, ConnectionFormatter.Binary));
            Assert.True(Client.Connect(), Output);
            Assert.True(Client.Logon("Administrator", ""), Client.Errors.LatestErrorString);
            Ok(Send("Fusion.User", "SaveUser", "userid", "shop", "password", "shop", "fullname", "Shop", "roles", "BusinessReader,BusinessWriter"));
            Business = new ConnectionConfiguration("Business", "Business", "Business", null) { Company = "F0001" };
            Business.AddSubconnection(new ConnectionConfiguration("BusinessDatabase", "Database", "Business", "sa")
            {
                Server = SqlServer, Source = "F0001", Owner = "dbo", Password = SaPassword, Provider = "MSSQL"
            });
            Ok(Send("Fusion.User", "SaveConnections", "userid", "shop", "connections", Business));
            Ok(Send("Fusion.User", "SetupConnections", "userid", "shop"));
            Assert.True(Client.Logon("shop", "shop"), Client.Errors.LatestErrorString + Output);
            Home = Path.Combine(WorkDir, "Users", "shop.user");

            Utility = new UtilityServiceStub(FreePort(0), "Data Source=" + SqlServer + ";User ID=sa;Password=" + SaPassword);
        }

        public string WorkDir { get; }
        public string Home { get; }
        public FusionClient Client { get; }
        public ConnectionConfiguration Business { get; }
        public UtilityServiceStub Utility { get; }
        public string Output { get { lock (m_output) return m_output.ToString(); } }

        public IMessage Send(string service, string method, params object[] pairs)
        {
            var body = new MessageBody();
            for (int i = 0; i < pairs.Length; i += 2) body[(string)pairs[i]] = pairs[i + 1];
            return Client.SendRequestMessage(body, service, method, 30000);
        }

        /// <summary>Runs a statement on the ERP's company database (test set-up, not through the adapter).</summary>
        public void Exec(string sql)
        {
            using (var connection = new System.Data.SqlClient.SqlConnection("Data Source=" + SqlServer + ";Initial Catalog=F0001;User ID=sa;Password=" + SaPassword))
            {
                connection.Open();
                new System.Data.SqlClient.SqlCommand(sql, connection).ExecuteNonQuery();
            }
        }

        public static IMessage Ok(IMessage reply)
        {
            Assert.NotNull(reply);
            Assert.True(reply.Head.ErrorCode == 0, reply.Head.ErrorCode + ": " + reply.Head.ErrorMessage);
            return reply;
        }

        /// <summary>The port itself when it is free (0: any free port), else -1.</summary>
        private static int FreePort(int port)
        {
            var listener = new TcpListener(System.Net.IPAddress.Any, port);
            try { listener.Start(); return ((System.Net.IPEndPoint)listener.LocalEndpoint).Port; }
            catch (SocketException) { return -1; }
            finally { listener.Stop(); }
        }

        private static void Run(string script)
        {
            using (var process = Process.Start(new ProcessStartInfo("bash", "'" + script + "'") { UseShellExecute = false, RedirectStandardError = true }))
            {
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, script + ": " + error);
            }
        }

        public void Dispose()
        {
            Utility.Dispose();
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
