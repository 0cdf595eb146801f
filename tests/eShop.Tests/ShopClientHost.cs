using System;
using System.IO;
using System.Web;
using Evvilix.eShop.Lib;
using Evvilix.Fusion.Lib;

namespace eShop.Tests
{
    /// <summary>
    /// Runs the shop's client (035) in an ASP.NET application domain whose root holds Config/eShopConnection.config
    /// and Config/Logging.config, as the web shop does, for one request to the given URL.
    /// </summary>
    public class ShopClientHost : MarshalByRefObject
    {
        public AppDomain Domain => AppDomain.CurrentDomain;

        public string[] Run(int port, string url, string adminPassword)
        {
            // This domain's client finds the test's Fusion server at the first port it tries.
            FusionClient.FusionPorts[0] = port;
            HttpContext.Current = new HttpContext(new HttpRequest("default.aspx", url + "default.aspx", ""), new HttpResponse(TextWriter.Null));
            var client = new eShopClient();
            try
            {
                bool connected = client.ConnectAndAuthenticate();
                var session = new eShopSession(client);
                bool guest = session.Logon();
                bool admin = session.Logon("administrator", adminPassword, null);
                session.WebAdminConfiguration.GeneralConfiguration.OrderSubject = "From the admin";
                bool saved = session.SaveAdministratorConfiguration(false) && session.CommitConfigurationRequired;
                string working = session.GetAdministratorConfiguration(true).GeneralConfiguration.OrderSubject;
                bool committed = session.SaveAdministratorConfiguration(true) && !session.CommitConfigurationRequired;
                return new[] { connected + "", client.Configuration?.GeneralConfiguration.Repository, client.Site?.Name, guest + "", admin + "",
                    session.User?.Name, saved + "", working, committed + "" };
            }
            finally
            {
                client.Disconnect();
            }
        }
    }
}
