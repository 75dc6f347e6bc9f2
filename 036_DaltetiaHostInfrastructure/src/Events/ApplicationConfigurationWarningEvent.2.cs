namespace Daltetia.Host.Infrastructure.Events;

using Prism.Events;

/// <summary>
/// Use to signal that the application was launched with incomplete configuration.
/// </summary>
public sealed class ApplicationConfigurationWarningEvent : PubSubEvent<WarningEventInfo>
{
}
