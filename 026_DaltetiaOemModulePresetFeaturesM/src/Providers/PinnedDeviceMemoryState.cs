/*
 * Keeps the most recently pinned device memory view model in one shared MEF instance, fed by a
 * Prism event and passed on as a .NET event. The constructor subscribes to the pinned event, and
 * each publication replaces Model and then raises SelectionChanged with that model. Dispose
 * removes the subscription.
 */
using System;
using System.ComponentModel.Composition;

using Daltetia.OemModulePreset.Features.Module.Events;
using Daltetia.OemModulePreset.Features.Module.ViewModel;

using Prism.Events;

namespace Daltetia.OemModulePreset.Features.Module.Providers
{
   [Export(typeof(PinnedDeviceMemoryState))]
   [PartCreationPolicy(CreationPolicy.Shared)]
   internal sealed class PinnedDeviceMemoryState : IDisposable
   {
      private RepositoryDeviceMemoryViewModel _model;
      private bool _isDisposed;

      private readonly IEventAggregator _eva;

      public RepositoryDeviceMemoryViewModel Model => _model;

      [ImportingConstructor]
      public PinnedDeviceMemoryState(IEventAggregator eva)
      {
         _eva = eva;
         // Model stays null until the first pinned event is published.
         _eva.GetEvent<RepositoryDeviceMemoryPinnedEvent>().Subscribe(RepositoryDeviceMemoryPinned);
      }

      private void RepositoryDeviceMemoryPinned(RepositoryDeviceMemoryViewModel model)
      {
         // Model is set before handlers run, so a subscriber reading Model sees the new value; a
         // null payload is stored and forwarded unchanged.
         _model = model;
         SelectionChanged?.Invoke(this, model);
      }

      public event EventHandler<RepositoryDeviceMemoryViewModel> SelectionChanged;

      private void Dispose(bool disposing)
      {
         // Repeated Dispose calls do nothing, so the unsubscribe runs at most once.
         if (!_isDisposed)
         {
            if (disposing)
            {
               _eva.GetEvent<RepositoryDeviceMemoryPinnedEvent>().Unsubscribe(RepositoryDeviceMemoryPinned);
            }

            _isDisposed = true;
         }
      }

      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }
   }
}
