using Evvilix.Integration.Global.Lib;

namespace Evvilix.Integration.Global.Adapter
{
    /// <summary>
    /// The Global server's component numbers under the names CustomerService uses; the numbers
    /// are the ones GLOBAL_Components holds.
    /// </summary>
    internal static class bcSessionConstants
    {
        public const int bcCustomer = (int)GLOBAL_Components.BC_Customer;
        public const int bcContact = (int)GLOBAL_Components.BC_Contact;
    }
}
