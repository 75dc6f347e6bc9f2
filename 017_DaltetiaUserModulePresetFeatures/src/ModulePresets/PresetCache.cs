using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Daltetia.ModuleConfig;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.ModulePreset.Infrastructure.ViewModel;

namespace Daltetia.UserModulePreset.Features.Module.ModulePresets
{
    /// <summary>
    /// Shared, so every importer gets the same cache and one preset maps to one view model. The
    /// key joins library id and preset id, so equal ids in two libraries never collide.
    /// </summary>
    [Export(typeof(PresetCache))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class PresetCache : IDisposable
    {
        private readonly Dictionary<string, PresetViewModel> _presetVms = new Dictionary<string, PresetViewModel>();
        private readonly IPresetViewModelsFactory _viewModelFactory;
        private bool _isDisposed;

        [ImportingConstructor]
        public PresetCache(IPresetViewModelsFactory viewModelFactory)
        {
            _viewModelFactory = viewModelFactory;
        }

        internal string CreateKey(DriveModulePresetInfo item)
        {
            return string.Format("{0}/{1}", item.Root.Provider.LibraryId, item.Id);
        }

        /// <summary>
        /// Drops the cached view model and the recovered (uncommitted) state of the preset, then
        /// caches a fresh view model read from the library.
        /// </summary>
        internal void Revert(PresetViewModel presetVm)
        {
            presetVm.Node.IsAltered = false;
            var key = CreateKey(presetVm.Node);
            lock (_presetVms)
            {
                _presetVms.Remove(key);
            }
            presetVm.PresetRecoveryProvider.Delete();
            presetVm.Attachments.RecoveryProvider.Delete();
            Add(key, presetVm.Node);
        }

        internal PresetViewModel Add(DriveModulePresetInfo item)
        {
            return Add(CreateKey(item), item);
        }

        internal PresetViewModel GetOrCreate(DriveModulePresetInfo subject)
        {
            var key = CreateKey(subject);
            lock (_presetVms)
            {
                if (_presetVms.TryGetValue(key, out var result))
                    return result;
            }
            return Add(key, subject);
        }

        /// <summary>
        /// The view model is built outside the lock; if the key was cached meanwhile, the cached
        /// one is returned and the new one is not stored.
        /// </summary>
        private PresetViewModel Add(string key, DriveModulePresetInfo item)
        {
            var provider = (IProvisionalPresetRepositoryProvider)item.Root.Provider;
            var recoveryProviders = provider.FetchProviders(item.Id);
            var vm = _viewModelFactory.Create(recoveryProviders.Item1, recoveryProviders.Item2, provider as IPresetLibraryReadOnly);
            vm.Node = item;

            lock (_presetVms)
            {
                if (_presetVms.TryGetValue(key, out var cachedVm))
                    return cachedVm;
                _presetVms.Add(key, vm);
                return vm;
            }
        }

        public void Dispose()
        {
            if (_isDisposed) return;
            _isDisposed = true;
            lock (_presetVms)
            {
                _presetVms.Values.ToList().ForEach(i => i.DisposeOf());
                _presetVms.Clear();
            }
        }
    }
}
