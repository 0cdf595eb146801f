namespace Evvilix.eShop.Web.Business
{
    using Evvilix.eShop.Web.Base;
    using LightInject;

    /// <summary>
    /// Contains required registration for providing looked up objects according to requested service type and possible service name.
    /// </summary> 
    public class BusinessServerCompositionRoot : ICompositionRoot
    {
        public void Compose(IServiceRegistry serviceRegistry)
        {
            // Registers BusinessServer as the ErpBaseServer under the service name
            // "GalbemexBusiness", so lookups must request that exact name.
            serviceRegistry.Register<ErpBaseServer, BusinessServer>("GalbemexBusiness");
        }
    }
}
