/*
 * Prism aggregator event whose payload is a whole List of DeviceModulePresetsViewModel items,
 * delivered as one object.
 */
using Prism.Events;
using Daltetia.UserModulePreset.Features.Module.ViewModel;
using System.Collections.Generic;

namespace Daltetia.UserModulePreset.Features.Module.Events
{
    sealed class ShowModulePresetsToRepositoryEvent : PubSubEvent<List<DeviceModulePresetsViewModel>>
    {
    }
}
