/*
 * Exposes the selected devices and drive modules with the current selection mode, and raises
 * SelectionChanged with the state object itself as the argument.
 */
using Daltetia.Host.Infrastructure;
using Daltetia.IO;
using System;
using System.Collections.Generic;

namespace Daltetia.ModulePreset.Infrastructure
{
    public interface IDeviceModuleSelectionState
    {
        List<IDevice> SelectedDevices { get; }
        List<DriveModule> SelectedModules { get; }
        event EventHandler<IDeviceModuleSelectionState> SelectionChanged;
        SelectionMode CurrentSelectionMode { get; }
    }
}
