namespace Daltetia.Host.Infrastructure.Events;

using Prism.Events;

/// <summary>
/// Event used to convey a <see cref="IPresetLibraryInstallationOutcome"/>.
/// </summary>
public sealed class PresetLibraryInstallationOutcomeEvent : PubSubEvent<IPresetLibraryInstallationOutcome>
{
}
