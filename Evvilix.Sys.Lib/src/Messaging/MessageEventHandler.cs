/*
 * A delegate that handles one message passed as an IMessage.
 */
using System.Runtime.Serialization.Formatters.Soap;
using System.Runtime.Serialization.Formatters.Binary;
using Evvilix.Sys.Lib.Utils;

namespace Evvilix.Sys.Lib.Messaging
{
    #region MessageEventHandler

    public delegate void MessageEventHandler(IMessage message);

    #endregion
}
