/*
 * Records the last X/Y of each drive module, keyed by the DriveModule behind the view model's
 * InputDsp, so that a view model can be placed back at that position later. Store adds or updates
 * the entry, and TryGet, IsMember and Restore find nothing until Store has run for that module. No
 * shown code removes entries.
 */
using System.Collections.Generic;
using System.Windows;
using Daltetia.Host.Infrastructure;

namespace Daltetia.TuneDriveModules.Explorer.Module.ViewModel;

/// <summary>
/// Remembers module positions so that they can be displayed at the last-used position,
/// even if the module is deactivated.
/// </summary>
internal sealed class ModulesPositionMemory
{
    /// <summary>
    /// Keyed by the module rather than the view model, so a new view model for the same module can
    /// find the old position.
    /// </summary>
    private readonly Dictionary<DriveModule, MyPoint> _memory = new();

    public bool TryGet(DriveModuleViewModelBase module, out Point point)
    {
        DriveModule key = module.InputDsp.Module;

        if (_memory.TryGetValue(key, out var position))
        {
            point = new Point(position.X, position.Y);
            return true;
        }

        point = default;
        return false;

    }

    public bool IsMember(DriveModuleViewModelBase module)
    {
        DriveModule key = module.InputDsp.Module;
        return _memory.TryGetValue(key, out _);
    }

    public void Restore(DriveModuleViewModelBase module)
    {
        DriveModule key = module.InputDsp.Module;

        if (_memory.TryGetValue(key, out var point))
        {
            module.Move(new Point(point.X, point.Y));
        }
    }

    public void Store(DriveModuleViewModelBase module)
    {
        DriveModule key = module.InputDsp.Module;

        // MyPoint is a class, so setting the fields of the fetched reference updates the stored
        // entry in place without adding it again.
        if (_memory.TryGetValue(key, out var point))
        {
            point.X = module.X;
            point.Y = module.Y;
        }
        else
        {
            _memory.Add(key, new MyPoint { X = module.X, Y = module.Y });
        }
    }

    private sealed class MyPoint
    {
        public double X;
        public double Y;
    }
}
