/*
 * Contracts for publishing events constrained to IEvvilixEvent, either as a type alone or as an
 * instance, and for listeners that handle them and expose a priority.
 */
using Evvilix.Sys.Lib;

namespace Evvilix.eShop.Web.Base.Plugins
{
    public interface IEventListener<T> where T : IEvvilixEvent
    {
        void Handle(T evvilixEvent);
        int Priority { get; }
    }

    public interface IEventPublisher
    {
        void Publish<T>() where T : IEvvilixEvent;

        void Publish<T>(T @event) where T : IEvvilixEvent;
    }
}
