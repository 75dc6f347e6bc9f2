/*
 * Prism event whose payload is a whole List of DeviceModulePresetsViewModel objects, shared with
 * every subscriber.
 */
using Prism.Events;
using Daltetia.OemModulePreset.Features.Module.ViewModel;
using System.Collections.Generic;

namespace Daltetia.OemModulePreset.Features.Module.Events
{
    internal sealed class ShowModulePresetsToRepositoryEvent : PubSubEvent<List<DeviceModulePresetsViewModel>>{}
}
