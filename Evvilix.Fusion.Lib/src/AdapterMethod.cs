/*
 * Handler shape with no return value, so any reply has to go through the response message.
 */
using Evvilix.Sys.Lib.Messaging;

namespace Evvilix.Fusion.Lib
{
    public delegate void AdapterMethod(IMessage request, IMessage response, AdapterService adapterService,
        IFusionSession session);

}
