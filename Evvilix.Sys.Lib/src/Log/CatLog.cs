/*
 * A delegate that receives a log message body for custom handling.
 */
using Evvilix.Sys.Lib.Collection;

namespace Evvilix.Sys.Lib.Log
{
    public delegate void CustomLogDelegate(LogMessageBody body);
}
