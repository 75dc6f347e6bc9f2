/*
 * Represents a virtual device in the explorer, with the same presets toggle and drag-over
 * behaviour as the physical view model but without device state tracking. The constructor only
 * creates the two commands and subscribes to no device events, so there is nothing to unhook.
 * ShowDevicePresets is opened by the toggle command or by dragging presets over the item, and
 * closed by either command.
 */
using System.Diagnostics.CodeAnalysis;
using Prism.Commands;
using GongSolutions.Wpf.DragDrop;
using System.Collections.Generic;
using Daltetia.IO;
using System.Windows;

namespace Daltetia.ModulePreset.Explorer.Module.ViewModel
{
    /// <summary>
    /// View model class representing 
    /// a virtual <see cref="IDevice"/>, e.g. a <see cref="Mc2Slice"/> object.
    /// </summary>
    internal sealed class VirtualDeviceViewModel : DeviceViewModelBase, IDropTarget
    {
        private bool _showDevicePresets = false;
        private DelegateCommand _showDevicePresetsCommand;
        private DelegateCommand _closeDevicePresetsWindowCommand;

        public WorstAlarmSeverity WorstAlarmSeverity
        {
            // Always None; virtual devices report no alarm here.
            get => WorstAlarmSeverity.None;
        }

        /// <summary>
        /// Null until BindPresets is called.
        /// </summary>
        public DevicePresetsViewModel DevicePresets
        {
            get;
            private set;
        }

        public System.Windows.Input.ICommand ShowDevicePresetsCommand
        {
            get => _showDevicePresetsCommand;
        }

        public System.Windows.Input.ICommand CloseDevicePresetsWindowCommand
        {
            get => _closeDevicePresetsWindowCommand;
        }

        public bool ShowDevicePresets
        {
            get => _showDevicePresets;
            private set => SetProperty(ref _showDevicePresets, value);
        }

        public void BindPresets(DevicePresetsViewModel presetVm)
        {
            DevicePresets = presetVm;
        }

        public VirtualDeviceViewModel(IDevice device) : base(device)
        {
            _showDevicePresetsCommand = new DelegateCommand(() => {
                ShowDevicePresets = !ShowDevicePresets;
                RaisePropertyChanged(nameof(ShowDevicePresets));
            });

            _closeDevicePresetsWindowCommand = new DelegateCommand(() => ShowDevicePresets = false);
        }

        #region drag/drop interface implementation

        /// <summary>
        /// Follows the same rule as the physical device: preset data dragged over this item while
        /// the view is closed opens the view. The item shows no drop effect and leaves the drag
        /// unhandled.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            if (!ShowDevicePresets)
            {
                if (dropInfo.Data is IEnumerable<Host.Infrastructure.PresetDragDropDataObject> || dropInfo.Data is Host.Infrastructure.PresetDragDropDataObject)
                {
                    ShowDevicePresets = true;
                }
            }

            dropInfo.Effects = DragDropEffects.None;
            dropInfo.NotHandled = true;
        }

        /// <summary>
        /// Drops are never consumed here.
        /// </summary>
        public void Drop(IDropInfo dropInfo)
        {
            dropInfo.NotHandled = true;
        }

        #endregion


    }
}
