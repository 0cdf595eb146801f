using LightInject;
using Evvilix.eShop.Web.Base;


namespace Evvilix.eShop.Web.Erp
{
    /// <summary>
    /// Provides the composition root for registering eShop server components with LightInject.
    /// </summary>
    public class ErpServerCompositionRoot : ICompositionRoot
        {
            /// <summary>
            /// Registers components into the LightInject <see cref="IServiceRegistry"/>.
            /// </summary>
            /// <param name="serviceRegistry">The LightInject service registry.</param>
            public void Compose(IServiceRegistry serviceRegistry)
            {
                // ErpServer is registered as the ErpBaseServer implementation under the name
                // "GalbemexGlobal", so it is resolved only when that name is asked for.
                serviceRegistry.Register<ErpBaseServer, ErpServer>("GalbemexGlobal");
            }
        }
}
