/*
 * Registers ConfigServer with the LightInject container as a BaseServer implementation, keyed by
 * the name "ConfigServer".
 */
using LightInject;
using System.Reflection;
using Evvilix.eShop.Web.Base;
using Module = Evvilix.eShop.Lib.Configuration.Module;
using Evvilix.eShop.Lib.Configuration;

namespace Evvilix.eShop.Web.Config;

public class ConfigServerCompositionRoot : ICompositionRoot
{
    public void Compose(IServiceRegistry serviceRegistry)
    {
        serviceRegistry.Register<BaseServer, ConfigServer>(nameof(ConfigServer));                
    }

}
