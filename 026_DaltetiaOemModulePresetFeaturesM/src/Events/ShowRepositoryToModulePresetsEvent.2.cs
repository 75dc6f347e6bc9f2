/*
 * Prism event whose payload pairs a PresetInfoViewModel (Item1) with a PresetViewModel (Item2) in
 * one Tuple.
 */
using Prism.Events;
using Daltetia.OemModulePreset.Features.Module.ViewModel;
using Daltetia.ModulePreset.Infrastructure.ViewModel;
using System;

namespace Daltetia.OemModulePreset.Features.Module.Events
{
    internal sealed class ShowRepositoryToModulePresetsEvent : PubSubEvent<Tuple<PresetInfoViewModel, PresetViewModel>>{}
}
