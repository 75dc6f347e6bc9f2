/*
 * Sealed Prism event delivering an IPresetLibraryInstallationOutcome to subscribers.
 */
using Prism.Events;

namespace Daltetia.Host.Infrastructure.Events
{
    public sealed class PresetLibraryInstallationOutcomeEvent : PubSubEvent<IPresetLibraryInstallationOutcome>
    {
    }
}
