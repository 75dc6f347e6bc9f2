using Prism.Events;
using Daltetia.UserModulePreset.Features.Module.ViewModel;

namespace Daltetia.UserModulePreset.Features.Module.Events
{
    /// <summary>
    /// Carries the library preset that could not be fetched.
    /// </summary>
    sealed class PresetUnavailableEvent : PubSubEvent<PresetInfoViewModel>
    {
    }
}
