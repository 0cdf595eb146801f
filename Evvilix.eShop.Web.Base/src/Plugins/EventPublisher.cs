/*
 * Delivers an event to every listener resolved for its type, in ascending Priority order; a
 * listener's exception is logged and the remaining listeners still run.
 */
using System;
using System.Linq;
using Evvilix.Sys.Lib.Log;

namespace Evvilix.eShop.Web.Base.Plugins
{
	public class EventPublisher : IEventPublisher
	{
		public void Publish<T>(T @event) where T : IEvvilixEvent
		{
			Domain.ResolveAll<IEventListener<T>>()
				.OrderBy(x => x.Priority)
				.ToList()
				.ForEach(listener =>
				{
					try
					{
						listener.Handle(@event);
					}
					catch (Exception e)
					{
						Logging.Log(LogContent.File, typeof(T).Name + " " + e.Message, e.ToString());
					}
				});
		}

		public void Publish<T>() where T : IEvvilixEvent
		{
			// default(T) is null when T is a reference type, so listeners must handle a null
			// event.
			this.Publish<T>(default(T));
		}

	}
}
