namespace Daltetia.Host.Infrastructure.Events;

using Prism.Events;

/// <summary>
/// Used to publish a <see cref="WarningEventInfo"/>.
/// </summary>
public sealed class WarningEvent : PubSubEvent<WarningEventInfo>
{
}
