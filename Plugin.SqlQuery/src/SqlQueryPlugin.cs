/*
 * Declares the plugin type, which adds no members to EvvilixPlugin.
 */
using Evvilix.eShop.Web.Base.Plugins;
namespace Plugin.SqlQuery;

public class SqlQueryPlugin:EvvilixPlugin
{
}
