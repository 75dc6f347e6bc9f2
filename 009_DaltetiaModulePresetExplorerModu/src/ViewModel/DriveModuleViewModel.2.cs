/*
 * Wraps one drive module for the explorer: Init builds an input view model chosen by the kind of
 * the module's input and one OutputDspViewModel per output. It then keeps the output list in
 * channel order as routes are added or removed. As a drag source it offers the module as a payload
 * carrying its names and output titles. As a drop target it takes library presets, device preset
 * slots and other modules, and sends presets through ApplyPreset, which validates with a
 * configurator, may ask the user to confirm, then applies. Init must run before most other
 * members, because they read the module it stores.
 */
#region

using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using GongSolutions.Wpf.DragDrop;
using MahApps.Metro.Controls.Dialogs;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Core.Converters;
using Daltetia.Data;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.IO;
using Daltetia.ModuleConfig;
using Daltetia.ModulePreset.Explorer.Module.Providers;
using Daltetia.Security;
using static System.Windows.Application;
using static Daltetia.Host.Infrastructure.IoC.SupportedModelTypes;
using Resources = Daltetia.ModulePreset.Explorer.Module.Properties.Resources;

#endregion

namespace Daltetia.ModulePreset.Explorer.Module.ViewModel
{
    [Export(typeof(DriveModuleViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class DriveModuleViewModel : BindableBase, IDropTarget, IDragSource
    {
        /// <summary>
        /// Module given to Init; it stays null until then, so LogicalName, the drop handlers and
        /// StartDrag all depend on Init having run.
        /// </summary>
        private DriveModule _subject;
        /// <summary>
        /// Set only when the input is an input DSP. For Dante direct inputs it stays null, and
        /// dropping device preset slots then changes nothing.
        /// </summary>
        private PresetNumber _presetNumber;

        [Import]
        private IEventAggregator _eventAggregator;

        [Import]
        private ExportFactory<IDriveModuleToLibraryPresetConverterFactory> _driveModuleLibraryPresetFactory;

        [Import]
        private DialogProvider _dialogProvider;

        [Import]
        private ExportFactory<DriveModuleModelConfigurator> _configurator;

        public DriveModuleViewModel()
        {
            PresetAppliedTrigger = new AutoResetPulsedProperty();
        }

        /// <summary>
        /// Pulsed just before a validated preset is applied, so bound views can react to each
        /// application.
        /// </summary>
        public AutoResetPulsedProperty PresetAppliedTrigger { get; }

        public string LogicalName => _subject.LogicalName;

        public ObservableCollection<OutputDspViewModel> Outputs { get; private set; }

        public InputChannelViewModelBase Input { get; private set; }

        public void Init(DriveModule module)
        {
            _subject = module;
            Outputs = new ObservableCollection<OutputDspViewModel>();


            // Only input DSP and Dante direct inputs are accepted; any other input type makes Init
            // throw NotSupportedException before any output view model is added.
            switch (module.Input)
            {
                case IInputDspModel _:
                    Input = new InputDspViewModel(module);
                    break;

                case IDanteDirectInputModel inp:
                    Input = new DanteDirectInputChannelViewModel(module);
                    break;

                default:
                    throw new NotSupportedException();
            }

            // The initial outputs keep the module's enumeration order; the insertion logic in
            // RouteAdded keeps the list in ascending ChannelNo only if this starting order is
            // ascending.
            module.Outputs.ToList()
                .ForEach(i =>
                {
                    var vm = new OutputDspViewModel(i);
                    Outputs.Add(vm);
                });
            // Route changes are applied through the application dispatcher so the bound collection
            // changes on the UI thread; with no current application the change is dropped.
            _subject.RouteAdded += (s, e) => Current?.Dispatcher?.Invoke(() =>
            {
                // The new output goes before the first one with a larger channel number. With
                // outputs 1, 2 and 4 and a new output 3, output 4 is found at index 2 and 3 is
                // inserted there; with no larger number the new output is appended.
                var nextOutputWithLargerNo = Outputs.FirstOrDefault(x => x.ChannelNo > e.OutputDsp.ChannelNo);
                if (nextOutputWithLargerNo == null)
                {
                    Outputs.Add(new OutputDspViewModel(e.OutputDsp));
                    return;
                }

                var index = Outputs.IndexOf(nextOutputWithLargerNo);
                Outputs.Insert(index, new OutputDspViewModel(e.OutputDsp));
            });
            _subject.RouteRemoved += (s, e) => Current?.Dispatcher?.Invoke(() =>
            {
                // OutputDspViewModel.Equals matches the model it wraps, so this finds the entry
                // for the removed output; an output with no entry is ignored.
                var toRemovePi = Outputs.FirstOrDefault(o => o.Equals(e.OutputDsp));
                if (toRemovePi == null) return;
                Outputs.Remove(toRemovePi);
            });
            switch (module.Input)
            {
                case IInputDspModel i:
                    _presetNumber = i.PresetNumber;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// A view model equals itself or the DriveModule it wraps, so lists of these view models
        /// can be searched with the module object; GetHashCode stays the default identity hash.
        /// </summary>
        public override bool Equals(object obj) => (ReferenceEquals(obj, _subject)) || ReferenceEquals(obj, this);

        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Sets the effect a drop would have. Library presets are allowed when the module reports
        /// it can apply them, device preset drops only when they come from this module's own
        /// device, and anything else gets no effect.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            switch (dropInfo.Data)
            {
                case PresetDragDropDataObject dropData:
                    dropInfo.Effects = _subject.CanApply(dropData.Preset, out var reason)
                        ? DragDropEffects.Copy
                        : DragDropEffects.None;
                    // The refusal reason from CanApply is only written to the console.
                    if (dropInfo.Effects == DragDropEffects.None)
                        Console.WriteLine($"Can't apply preset Permission {reason}");
                    break;

                case DevicePresetDropDataObject dev:
                    dropInfo.Effects = DragDropEffects.None;
                    if (dev.Device == _subject.SourceDevice)
                        dropInfo.Effects = DragDropEffects.Copy;
                    break;

                default:
                    dropInfo.Effects = DragDropEffects.None;
                    break;
            }
        }

        public void Drop(IDropInfo dropInfo)
        {
            switch (dropInfo.Data)

            {
                // A module dragged from another view is turned into a library preset by a new
                // converter and then applied like any library preset; the converter export is
                // disposed once parsing is done.
                case DriveModuleDragDropPayload module:
                    using (var factory = _driveModuleLibraryPresetFactory.CreateExport())
                    {
                        var converter = factory.Value;
                        var preset = converter.Parse(module.Module, 0, module.ActualName);
                        ApplyPreset(preset, dropInfo);
                    }

                    break;

                case PresetDragDropDataObject preset:
                    ApplyPreset(preset.Preset, dropInfo);
                    break;

                case DevicePresetDropDataObject dev:
                    // Only presets from this module's own device count. The slot number of the
                    // first dropped preset becomes the input's preset number, and nothing changes
                    // if no preset was dropped or the input has no preset number.
                    if (dev.Device != _subject.SourceDevice)
                        return;
                    var presetNo = dev.Presets.FirstOrDefault()?.SlotNumber;
                    if (presetNo != null && _presetNumber != null)
                        _presetNumber.Value = (int) presetNo;
                    return;

                case DriveModule drive:
                    // A plain DriveModule drop throws if its output count differs from this
                    // module's; otherwise it does nothing.
                    if (drive.Outputs.Count() != _subject.Outputs.Count()) throw new InvalidOperationException();
                    return;

                default:
                    break;
            }
        }

        /// <summary>
        /// async void, so Drop returns before any confirmation dialog closes, and exceptions thrown
        /// after the await are raised on the synchronization context.
        /// </summary>
        private async void ApplyPreset(IDriveModuleLibraryPreset preset, IDropInfo dropInfo)
        {
            var deviceInfo = _subject.Input.Device.DeviceInfo;
            // The preset must have exactly one channel per output. A 2-output preset dropped on a
            // 3-way module clears the effect and returns before validation.
            if (preset.OutputChannels.Count != _subject.Outputs.Count())
            {
                // wrong preset
                dropInfo.Effects = DragDropEffects.None;
                dropInfo.NotHandled = false;
                return;
            }

            // The device model number is cast to the supported-model enum that the configurator's
            // Validate and Apply expect.
            var model = (IoC.SupportedModelTypes) _subject.SourceDevice.DeviceInfo.ModelNo;
            using (var configurator = _configurator.CreateExport())
            {
                // A blank warning means the preset is applied at once. Otherwise the user must
                // confirm in a yes/no dialog, and any result other than affirmative cancels.
                var warningMessage = configurator.Value.Validate(preset, _subject, model);
                if (!string.IsNullOrWhiteSpace(warningMessage))
                {
                    var res = await _dialogProvider.ShowMessageAsync("Apply Preset?", warningMessage,
                        MessageDialogStyle.AffirmativeAndNegative);
                    if (res != MessageDialogResult.Affirmative) return;
                }

                // The trigger fires before Apply, while the configurator export is still alive.
                PresetAppliedTrigger.Trigger();
                configurator.Value.Apply(preset, _subject, (IoC.SupportedModelTypes) _subject.SourceDevice.DeviceInfo.ModelNo);
            }
        }

        /// <summary>
        /// Builds the payload from the current state: the input name as ActualName, the logical
        /// name, and a name and title pair for each output in list order. A Drop on another module
        /// parses this payload back into a preset.
        /// </summary>
        public void StartDrag(IDragInfo dragInfo)
        {
            dragInfo.Effects = DragDropEffects.Copy;
            var data = new DriveModuleDragDropPayload(_subject)
            {
                ActualName = Input.Name,
                LogicalName = LogicalName,
                Outputs = Outputs.Select(i => new OutputChannelDragDropPayload
                    {ChannelName = i.Name, Title = i.Title}).ToList()
            };
            dragInfo.Data = data;
        }

        /// <summary>
        /// Dragging is always allowed, and always as a copy.
        /// </summary>
        public bool CanStartDrag(IDragInfo dragInfo)
        {
            dragInfo.Effects = DragDropEffects.Copy;
            return true;
        }

        public void Dropped(IDropInfo dropInfo)
        {
            if (dropInfo.TargetItem == null) return;
        }

        public void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo)
        {
        }

        public void DragCancelled()
        {
        }

        /// <summary>
        /// Publishes the exception as an InsertExceptionEvent with the module name, its output
        /// count written as, for example, "3-way", and the device info, then returns true to mark
        /// it as handled.
        /// </summary>
        public bool TryCatchOccurredException(Exception e)
        {
            _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo
            {
                Exception = e,
                Title = Resources.LogMsgTitle1,
                Details = $"Drive Module: {_subject.LogicalName} {_subject.Outputs.Count()}-way,   Device:{_subject.SourceDevice.DeviceInfo}"
            });
            return true;
        }
    }
}
