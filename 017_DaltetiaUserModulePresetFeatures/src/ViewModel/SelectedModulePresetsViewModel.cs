using System;
using System.ComponentModel.Composition;
using System.Linq;
using Prism.Mvvm;
using Daltetia.ModulePreset.Infrastructure;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// Keeps a ModulePresetsViewModel filled with the drive modules selected in the explorer, so
    /// their settings can be saved to the library. Each new module selection gets a new one; the
    /// previous one is released.
    /// </summary>
    [Export(typeof(SelectedModulePresetsViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class SelectedModulePresetsViewModel : BindableBase, IDisposable
    {
        private readonly IDeviceModuleSelectionState _deviceModuleSelectionState;
        private readonly ExportFactory<ModulePresetsViewModel> _modulePresetsFactory;
        private ExportLifetimeContext<ModulePresetsViewModel> _current;

        [ImportingConstructor]
        internal SelectedModulePresetsViewModel(IDeviceModuleSelectionState deviceModuleSelectionState, ExportFactory<ModulePresetsViewModel> modulePresetsFactory)
        {
            _deviceModuleSelectionState = deviceModuleSelectionState;
            _modulePresetsFactory = modulePresetsFactory;
            _deviceModuleSelectionState.SelectionChanged += SelectionChanged;
        }

        /// <summary>
        /// Null unless drive modules are selected.
        /// </summary>
        public ModulePresetsViewModel Current => _current?.Value;

        private void SelectionChanged(object sender, IDeviceModuleSelectionState e)
        {
            var previous = _current;
            _current = null;
            if (e.CurrentSelectionMode == SelectionMode.DriveModule && e.SelectedModules != null && e.SelectedModules.Any())
            {
                _current = _modulePresetsFactory.CreateExport();
                _current.Value.Init(e.SelectedModules);
            }
            RaisePropertyChanged(nameof(Current));
            previous?.Dispose();
        }

        public void Dispose()
        {
            _deviceModuleSelectionState.SelectionChanged -= SelectionChanged;
            _current?.Dispose();
            _current = null;
        }
    }
}
