/*
 * Pairs one OEM supported model with one interface number, along with the brand info and the
 * command that acts on the pair. Only IsDanteInstalled can change after construction, and that
 * change is raised through Prism's property notification.
 */
using Prism.Mvvm;
using Daltetia.Branding;
using System.Windows.Input;

namespace Daltetia.OemModulePreset.Features.Module.ViewModel
{
    internal sealed class DebugSupportedDeviceViewModel : BindableBase
    {
        public int InterfaceNumber { get; }
        public ISupportedDeviceModel Model { get; }

        public IOemInfo OemInfo { get; }

        public ICommand SelectCommand { get; }

        private bool _isDanteInstalled;

        public bool IsDanteInstalled
        {
            get => _isDanteInstalled;
            // SetProperty raises PropertyChanged only when the new value differs from the stored
            // one.
            set => SetProperty(ref _isDanteInstalled, value);
        }


        public DebugSupportedDeviceViewModel(IOemInfo oemInfo, ISupportedDeviceModel model, int interfaceNumber, ICommand command)
        {
            InterfaceNumber = interfaceNumber;
            Model = model;
            OemInfo = oemInfo;
            // The factory gives every item the same command instance. That command receives the
            // item itself as its parameter.
            SelectCommand = command;
        }

    }
}
