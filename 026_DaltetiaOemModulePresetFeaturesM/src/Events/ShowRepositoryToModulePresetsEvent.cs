/*
 * Prism aggregator event whose payload pairs a PresetInfoViewModel with a PresetViewModel in one
 * Tuple.
 */
using System;
using Prism.Events;
using Daltetia.OemModulePreset.Features.Module.ViewModel;
using Daltetia.ModulePreset.Infrastructure.ViewModel;

namespace Daltetia.OemModulePreset.Features.Module.Events
{
    internal sealed class ShowRepositoryToModulePresetsEvent : PubSubEvent<Tuple<PresetInfoViewModel, PresetViewModel>>
    {
    }
}
