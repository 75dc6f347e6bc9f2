using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.UserModulePreset.Features.Module.Providers;

namespace Daltetia.UserModulePreset.Features.Module.ViewModel
{
    /// <summary>
    /// The drop-down that lists the component names of attached devices that differ from the names
    /// their brand expects. Update writes the expected names into the devices and announces the
    /// devices with OemComponentNamesUpdated; both commands ask the owner to close the drop-down.
    /// </summary>
    internal sealed class OemComponentNameDropDownViewModel : BindableBase
    {
        private readonly ComponentNameResolverProvider _componentNameResolverProvider;
        private readonly IEventAggregator _eventAggregator;
        private List<ComponentNamesUpdateList> _updates = new List<ComponentNamesUpdateList>();

        public OemComponentNameDropDownViewModel(ComponentNameResolverProvider componentNameResolverProvider, IEventAggregator eventAggregator)
        {
            _componentNameResolverProvider = componentNameResolverProvider;
            _eventAggregator = eventAggregator;
            UpdateCommand = new DelegateCommand(Update);
            CancelCommand = new DelegateCommand(Close);
        }

        public event EventHandler RequestClose;

        public ICommand UpdateCommand { get; }

        public ICommand CancelCommand { get; }

        /// <summary>
        /// One entry per group of devices that share the same mismatching names.
        /// </summary>
        public IReadOnlyList<ComponentNamesUpdateList> Updates => _updates;

        internal void SetList(List<ComponentNamesUpdateList> updates)
        {
            _updates = updates ?? new List<ComponentNamesUpdateList>();
            RaisePropertyChanged(nameof(Updates));
        }

        /// <summary>
        /// Writes each listed slot's expected name into every device of its group.
        /// </summary>
        private void Update()
        {
            var devices = _updates.SelectMany(u => u.Devices).Distinct().ToList();
            foreach (var update in _updates)
            {
                foreach (var device in update.Devices)
                {
                    var componentNames = _componentNameResolverProvider.DeviceComponentNames(device);
                    for (var i = 0; i < update.SlotNumbers.Count; i++)
                    {
                        var slot = update.SlotNumbers[i];
                        if (slot < componentNames.Count)
                            componentNames[slot].Value = update.CorrectNames[i];
                    }
                }
            }
            if (devices.Any())
                _eventAggregator.GetEvent<OemComponentNamesUpdated>().Publish(devices);
            Close();
        }

        private void Close() => RequestClose?.Invoke(this, EventArgs.Empty);
    }
}
