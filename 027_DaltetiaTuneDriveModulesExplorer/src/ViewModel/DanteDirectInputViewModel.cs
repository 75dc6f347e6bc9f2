using Daltetia.Host.Infrastructure;
using Daltetia.IO;

namespace Daltetia.TuneDriveModules.Explorer.Module.ViewModel;

/// <summary>
/// Input tile of a module whose input is a Dante direct input: it has no DSP values of its own,
/// so it only tracks the device's availability through the base class.
/// </summary>
internal sealed class DanteDirectInputViewModel : InputChannelViewModelBase
{
    public DanteDirectInputViewModel(DriveModuleViewModelBase parent, DriveModule module, object device)
        : base(parent, module, (IDevice)device)
    {
    }
}
