using System;
using System.IO;
using System.Linq;
using Evvilix.Fusion.Lib;
using Evvilix.Stubs.BusinessUtilityService;
using Evvilix.Sys.Lib.Messaging;
using Xunit;
using static Tests.Shared.FusionServer;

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
        private readonly FusionServer m_server;

        public BusinessFixture()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory, repo = Repo();
            Run("bash '" + Path.Combine(repo, "stubs", "SqlServer", "start.sh") + "'");
            Run("bash '" + Path.Combine(repo, "stubs", "BusinessErp", "seed.sh") + "'");

            string work = Path.Combine(Path.GetTempPath(), "business-tests-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Copy(bin, work, "Config", "business.adapter/Config");
            // Another Fusion server may hold the first ports the client tries, so this one takes a free one.
            int port = FusionClient.FusionPorts.First(p => FreePort(p) == p);
            m_server = new FusionServer(work, port, bin: bin);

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
            Home = Path.Combine(work, "Users", "shop.user");

            Utility = new UtilityServiceStub(FreePort(0), "Data Source=" + SqlServer + ";User ID=sa;Password=" + SaPassword);
        }

        public string WorkDir => m_server.WorkDir;
        public string Home { get; }
        public FusionClient Client { get; }
        public ConnectionConfiguration Business { get; }
        public UtilityServiceStub Utility { get; }
        public string Output => m_server.Output;

        public IMessage Send(string service, string method, params object[] pairs) => Client.SendRequestMessage(Body(pairs), service, method, 30000);

        /// <summary>Runs a statement on the ERP's company database (test set-up, not through the adapter).</summary>
        public void Exec(string sql)
        {
            using (var connection = new System.Data.SqlClient.SqlConnection("Data Source=" + SqlServer + ";Initial Catalog=F0001;User ID=sa;Password=" + SaPassword))
            {
                connection.Open();
                new System.Data.SqlClient.SqlCommand(sql, connection).ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            Utility.Dispose();
            Client.Disconnect();
            m_server.Dispose();
        }
    }
}
