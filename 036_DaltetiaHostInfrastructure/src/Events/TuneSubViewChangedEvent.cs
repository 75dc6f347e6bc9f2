/*
 * Prism event whose payload is a TuneSubViews value for subscribers.
 */
using Prism.Events;

namespace Daltetia.Host.Infrastructure.Events
{
	public class TuneSubViewChangedEvent : PubSubEvent<TuneSubViews>
    {
    }
}
