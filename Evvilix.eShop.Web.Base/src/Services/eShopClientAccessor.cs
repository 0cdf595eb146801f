/*
 * Connects and authenticates the given client when constructed and exposes it only on success; on
 * failure a fatal error is logged and eShopClient stays null.
 */
using Evvilix.eShop.Lib;
using Evvilix.Sys.Lib.Log;

namespace Evvilix.eShop.Web.Base.Services
{
    public class eShopClientAccessor
    {
        public eShopClientAccessor(eShopClient eShopClient)
        {
            if (eShopClient.ConnectAndAuthenticate())
            {
                this.eShopClient = eShopClient;
            }
            else
            {
                Logging.LogError(Severity.Fatal, "Failure in Connect, Authenticate or GetConfiguration");
            }
        }

        public eShopClient eShopClient { get; }
    }
}
