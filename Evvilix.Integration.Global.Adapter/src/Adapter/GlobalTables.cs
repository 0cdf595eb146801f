/*
 * Declares an int-backed enumeration of seven table identifiers, numbered from zero in declaration
 * order.
 */
using Evvilix.Sys.Lib;

namespace Evvilix.Integration.Global.Adapter
{
    public enum GlobalTables : int
    {
        Customer,
        Contact,
        Article,
        CustomerOrder,
        CustomerOrderLine,
        CustomerOrderCopy,
        CustomerOrderLineCopy
    }
}
