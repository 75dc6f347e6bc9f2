/*
 * Keeps the last device memory model sent through the Prism pinned event in one MEF-shared
 * instance, and passes each update on to local listeners.
 */
using Prism.Events;
using Daltetia.UserModulePreset.Features.Module.Events;
using Daltetia.UserModulePreset.Features.Module.ViewModel;
using System;
using System.ComponentModel.Composition;

namespace Daltetia.UserModulePreset.Features.Module.Providers
{
    /// <summary>
    /// Holds the currently pinned device memory, shared across all screen instances
    /// </summary>
    [Export(typeof(PinnedDeviceMemoryState))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class PinnedDeviceMemoryState
    {
        private RepositoryDeviceMemoryViewModel _model;

        public RepositoryDeviceMemoryViewModel Model => _model;

        public event EventHandler<RepositoryDeviceMemoryViewModel> SelectionChanged;

        [ImportingConstructor]
        public PinnedDeviceMemoryState(IEventAggregator eventAggregator)
        {
            // Subscribing in the constructor means publications before this instance exists are
            // missed, so Model stays null until the next one.
            eventAggregator.GetEvent<RepositoryDeviceMemoryPinnedEvent>().Subscribe(RepositoryDeviceMemoryPinned);
        }

        private void RepositoryDeviceMemoryPinned(RepositoryDeviceMemoryViewModel model)
        {
            // Stored before raising the event so handlers that read Model see the new value; a
            // null model is stored and forwarded as is.
            _model = model;
            SelectionChanged?.Invoke(this, model);
        }
    }
}
