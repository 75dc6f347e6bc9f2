/*
 * Represents a device whose state is fixed: its worst alarm severity is always None and it is
 * never unavailable. It subscribes to no device events, and it refuses every drop by setting no
 * effects and leaving the event not handled.
 */
using GongSolutions.Wpf.DragDrop;

using Prism.Events;

using Daltetia.IO;

using System.Windows;

namespace Daltetia.ModulePreset.Explorer.Module.ViewModel
{
    internal sealed class VirtualDeviceViewModel : DeviceViewModelBase, IDropTarget
    {
        public WorstAlarmSeverity WorstAlarmSeverity => WorstAlarmSeverity.None;

        public VirtualDeviceViewModel(IDevice device, IEventAggregator eventAggregator)
            : base(device, eventAggregator)
        {
        }

        public void DragOver(IDropInfo dropInfo)
        {
            dropInfo.Effects = DragDropEffects.None;
            dropInfo.NotHandled = true;
        }

        public void Drop(IDropInfo dropInfo)
        {
            dropInfo.NotHandled = true;
        }

        public void DragEnter(IDropInfo dropInfo)
        {
        }

        public void DragLeave(IDropInfo dropInfo)
        {
        }

        public bool IsUnavailable => false;
    }
}
