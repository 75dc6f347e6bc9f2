namespace Daltetia.Host.Infrastructure.Events;

using Prism.Events;

/// <summary>
/// Event used to convey a <see cref="TuneSubViews"/> state.
/// </summary>
public class TuneSubViewChangedEvent : PubSubEvent<TuneSubViews>
{
}
