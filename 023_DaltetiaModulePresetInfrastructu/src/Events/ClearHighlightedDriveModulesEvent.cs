/*
 * Prism event without a payload, visible only inside this assembly.
 */
using Prism.Events;

namespace Daltetia.ModulePreset.Infrastructure.Events;

internal sealed class ClearHighlightedDriveModulesEvent : PubSubEvent
{
}
