/*
 * Prism aggregator event whose payload pairs a PresetInfoViewModel with a PresetViewModel in one
 * Tuple, read as Item1 and Item2.
 */
using Prism.Events;
using Daltetia.ModulePreset.Infrastructure.ViewModel;
using Daltetia.UserModulePreset.Features.Module.ViewModel;
using System;

namespace Daltetia.UserModulePreset.Features.Module.Events
{
    sealed class ShowRepositoryToModulePresetsEvent : PubSubEvent<Tuple<PresetInfoViewModel, PresetViewModel>>
    {
    }
}
