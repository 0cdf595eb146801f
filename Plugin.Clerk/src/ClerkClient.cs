using Evvilix.eShop.Lib.Configuration;
using System.Net.Http;
using Newtonsoft.Json;
using Plugin.Clerk.Models;

namespace Plugin.Clerk
{
    /// <summary>
    /// Client for eshop to clerk
    /// </summary>
    public class ClerkClient
    {
        /// <summary>
        /// One HttpClient is shared by every instance so that sockets are reused rather than opened
        /// per request.
        /// </summary>
        static HttpClient httpClient = new HttpClient();

        public ClerkClient()
        {

        }

    }
}
