using Prism.Events;
using Daltetia.ComponentName;

namespace Daltetia.Host.Infrastructure.Events
{
	/// <summary>
	/// Carries the new TuneSubViews value to subscribers.
	/// </summary>
	public class TuneSubViewChangedEvent : PubSubEvent<TuneSubViews>
    {
    }
}
