/*
 * Builds a URI string from an attribute dictionary, from a Link, or from a name, number, group id,
 * type and optional culture.
 */
using System.Collections;
using Evvilix.eShop.Lib.Configuration;

namespace Evvilix.eShop.Web.Base.Plugins.Providers
{
    public interface IUrlProvider
    {
        string GetUri(IDictionary attributes);
        string GetUri(Link link);
        string GetUri(string name, string number, int gid, string type, string culture = null);
    }
}
