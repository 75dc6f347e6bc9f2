/*
 * Keeps one shared PresetViewModel per preset, keyed by library id and preset id, and creates view
 * models through the injected factory on a cache miss. Lookups and inserts lock the dictionary.
 * Revert drops an entry, deletes its recovery data and loads a fresh one. Clear and Dispose both
 * dispose every cached view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Daltetia.ModuleConfig;
using Daltetia.Host.Infrastructure;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.ModulePreset.Infrastructure.ViewModel;

namespace Daltetia.OemModulePreset.Features.Module.ModulePresets
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(PresetCache))]
    internal sealed class PresetCache : IDisposable
    {
        /// <summary>
        /// Maps "libraryId/presetId" to its view model and also serves as the lock object for every
        /// access.
        /// </summary>
        private readonly Dictionary<string, PresetViewModel> _presetVms;
        private readonly IPresetViewModelsFactory _viewModelFactory;
        private bool _isDisposed;

        [ImportingConstructor]
        public PresetCache(IPresetViewModelsFactory viewModelFactory)
        {
            _presetVms = new Dictionary<string, PresetViewModel>();
            _viewModelFactory = viewModelFactory;
        }

        internal string CreateKey(DriveModulePresetInfo item)
        {
            // A preset with Id 5 in a library whose LibraryId is "A" gets the key "A/5". The same
            // preset id in two libraries gives two separate entries.
            return string.Format("{0}/{1}", item.Root.Provider.LibraryId, item.Id);
        }

        internal void Revert(PresetViewModel presetVm)
        {
            // The altered flag is cleared on the node before the new view model is built from it.
            presetVm.Node.IsAltered = false;

            var key = CreateKey(presetVm.Node);
            _presetVms.Remove(key);   // Revert디스크/｜ 복구되면 다시 로딩해야 .
            // The recovery data for the preset and its attachments is deleted before the re-add,
            // so the new view model does not load the discarded edits.
            presetVm.PresetRecoveryProvider.Delete();
            presetVm.Attachments.RecoveryProvider.Delete();
            // The passed view model is not reused. Callers must take the view model returned by
            // GetOrCreate afterwards.
            Add(key, presetVm.Node);
        }

        internal PresetViewModel Add(DriveModulePresetInfo item)
        {
            string key = CreateKey(item);

            return Add(key, item);
        }

        internal PresetViewModel Add(string key, DriveModulePresetInfo item)
        {
            // The cast throws InvalidCastException for a provider that is not an
            // IProvisionalPresetRepositoryProvider. The read-only view is null when the provider
            // lacks that interface.
            var provider = (IProvisionalPresetRepositoryProvider)item.Root.Provider;
            var readOnlyProvider = provider as IPresetLibraryReadOnly;
            var recoveryProvider = provider.FetchProviders(item.Id);
            // The view model is built outside the lock. If another thread stored the key first,
            // this new instance is dropped and the cached one is returned.
            var vm = _viewModelFactory.Create(recoveryProvider.Item1, recoveryProvider.Item2, readOnlyProvider);
            vm.Node = item;

            lock (_presetVms)
            {
                PresetViewModel cachedVm;
                if (_presetVms.TryGetValue(key, out cachedVm))
                    return cachedVm;

                _presetVms.Add(key, vm);
                return vm;
            }
        }

        internal PresetViewModel GetOrCreate(DriveModulePresetInfo subject)
        {
            var key = CreateKey(subject);

            lock (_presetVms)
            {
                PresetViewModel result;
                // The lock is released before Add runs. Two threads that miss at once are
                // reconciled by the duplicate check inside Add.
                if (_presetVms.TryGetValue(key, out result))
                    return result;
            }

            return Add(key, subject);
        }

        internal void Clear()
        {
            lock (_presetVms)
            {
                // A snapshot list is taken so each view model is disposed before the dictionary is
                // emptied.
                _presetVms.Values.ToList().ForEach(i => i.DisposeOf());
                _presetVms.Clear();
            }
        }

        private void Dispose(bool disposing)
        {
            // Only the first call does any work. Unlike Clear, it leaves the entries in the
            // dictionary.
            if (!_isDisposed)
            {
                if (disposing)
                {
                    _presetVms.Values.ToList().ForEach(i => i.DisposeOf());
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
