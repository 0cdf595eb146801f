using System;
using System.Diagnostics;
using System.IO;
using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib.Messaging;
using Xunit;
using static Tests.Shared.FusionServer;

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
        private readonly FusionServer m_server;

        public GlobalFixture()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            Repo = FusionServer.Repo();
            Run("bash '" + Path.Combine(Repo, "stubs", "SqlServer", "start.sh") + "'");
            Run("bash '" + Path.Combine(Repo, "stubs", "GlobalErp", "seed.sh") + "'");

            string work = Path.Combine(Path.GetTempPath(), "global-tests-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Copy(bin, work, "Config", Path.Combine("global.adapter", "Config"));
            // The server listens on the last Fusion port nothing else uses.
            m_server = new FusionServer(work, FusionPort(last: true), bin: bin);

            Client = new FusionClient("localhost");
            Assert.True(Client.Connect(), Output);
            Admin();
            Assert.Equal(0, Send("Fusion.User", "SaveUser", Body("userid", "shop", "password", "shop-secret1", "roles", "User,GlobalReader,GlobalWriter")).Head.ErrorCode);
            Assert.Equal(0, Send("Fusion.User", "SaveConnections", Body("userid", "shop", "connections", Connections())).Head.ErrorCode);
            Assert.Equal(0, Send("Fusion.User", "SetupConnections", Body("userid", "shop")).Head.ErrorCode);
            Shop();
        }

        public string Repo { get; }
        public string WorkDir => m_server.WorkDir;
        public FusionClient Client { get; }
        public string Output => m_server.Output;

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

        public void Dispose()
        {
            Client.Disconnect();
            m_server.Dispose();
        }
    }
}
