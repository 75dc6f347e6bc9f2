/*
 * Prism aggregator event that carries a list of DeviceModulePresetsViewModel as its payload.
 */
using System.Collections.Generic;
using Prism.Events;
using Daltetia.OemModulePreset.Features.Module.ViewModel;

namespace Daltetia.OemModulePreset.Features.Module.Events
{
    internal sealed class ShowModulePresetsToRepositoryEvent : PubSubEvent<List<DeviceModulePresetsViewModel>>
    {
    }
}
