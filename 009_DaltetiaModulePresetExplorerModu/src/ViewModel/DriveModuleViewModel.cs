/*
 * Presents one drive module in the preset explorer as a bindable item that can be dragged and can
 * accept drops. Init binds it to a DriveModule: it builds an input view model and one
 * OutputDspViewModel per output, then keeps Outputs in step through the module's route events.
 * Every access to Outputs happens under a lock on the collection itself. Selection-mode and
 * Ctrl/Shift events feed GetDisabledReason, which sets IsEnabled and so decides whether IsSelected
 * can hold true. Drops of library presets and dragged drive modules go through ApplyPreset, which
 * validates through a configurator, may ask the user, then applies.
 */
using GongSolutions.Wpf.DragDrop;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Data;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.IoC;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.ModulePreset.Explorer.Module.Properties;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.ModuleConfig;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Daltetia.ModulePreset.Explorer.Module.ViewModel
{
    /// <summary>
    /// NonShared makes MEF create a separate instance for each import, so every module row gets its
    /// own view model; Init must run before any member that reads Subject.
    /// </summary>
    [Export(typeof(DriveModuleViewModel)), PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class DriveModuleViewModel :
        BindableBase,
        IDropTarget,
        IDragSource, IDisposable
    {
        /// <summary>
        /// Set by Init and null before it, while LogicalName and the drag and drop members all
        /// dereference it.
        /// </summary>
        private DriveModule _subject;
        /// <summary>
        /// Set only for a DSP input and left null for a Dante-direct input, so a device-preset drop
        /// then changes nothing.
        /// </summary>
        private PresetNumber _presetNumber;

        [ImportingConstructor]
        public DriveModuleViewModel(IEventAggregator eventAggregator,
            ExportFactory<IDriveModuleToLibraryPresetConverterFactory> driveModuleLibraryPresetFactory,
            DialogProvider dialogProvider,
            ExportFactory<DriveModuleModelConfigurator> configurator,
            IDeviceModuleSelectionState deviceModuleSelectionState, ExportFactory<CtrlShiftPressState> ctrlShiftPressStateFactory,
            ComponentNameResolverProvider componentNameResolverProvider)
        {
            _componentNameResolverProvider = componentNameResolverProvider;
            // The lifetime context is kept so that Dispose can release the Ctrl/Shift state it
            // owns.
            _ctrlShiftPressStateLtc = ctrlShiftPressStateFactory.CreateExport();
            _deviceModuleSelectionState = deviceModuleSelectionState;
            _configurator = configurator;
            _driveModuleLibraryPresetFactory = driveModuleLibraryPresetFactory;
            _dialogProvider = dialogProvider;
            _eventAggregator = eventAggregator;
            PresetAppliedTrigger = new AutoResetPulsedProperty();
            Outputs = new System.Collections.ObjectModel.ObservableCollection<OutputDspViewModel>();
            // The collection is its own lock object, so each lock (Outputs) block below also
            // excludes WPF's cross-thread access to the bound collection.
            BindingOperations.EnableCollectionSynchronization(Outputs, Outputs);
        }
        /// <summary>
        /// Pulsed just before the configurator writes a preset into the module.
        /// </summary>
        public AutoResetPulsedProperty PresetAppliedTrigger { get; }
        public string LogicalName { get => Subject.LogicalName; }

        public System.Collections.ObjectModel.ObservableCollection<OutputDspViewModel> Outputs { get; private set; }
        public InputChannelViewModelBase Input { get; private set; }
        private bool _isSelected;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // True is stored only while IsEnabled holds, so selecting a disabled item leaves
                // _isSelected false.
                SetProperty(ref _isSelected, value && IsEnabled);
            }
        }

        /// <summary>
        /// No reason text means enabled, and null, empty and whitespace all count as no text.
        /// </summary>
        public bool IsEnabled { get => string.IsNullOrWhiteSpace(DisabledReason); }
        private string _disabledReason;
        public string DisabledReason { get => _disabledReason; private set { 
                SetProperty(ref _disabledReason, value); 
                // IsEnabled has no backing field, so its change has to be raised here.
                RaisePropertyChanged(nameof(IsEnabled));
            }
        }
        public DriveModule Subject { get => _subject; }

        private readonly IEventAggregator _eventAggregator;
        private readonly ExportFactory<IDriveModuleToLibraryPresetConverterFactory> _driveModuleLibraryPresetFactory;
        private readonly DialogProvider _dialogProvider;
        private readonly ExportFactory<DriveModuleModelConfigurator> _configurator;
        private readonly IDeviceModuleSelectionState _deviceModuleSelectionState;
        private readonly ComponentNameResolverProvider _componentNameResolverProvider;
        private readonly ExportLifetimeContext<CtrlShiftPressState> _ctrlShiftPressStateLtc;

        /// <summary>
        /// Can be called more than once: it detaches from the previous module and disposes that
        /// module's output view models before binding the new one.
        /// </summary>
        public void Init(DriveModule module)
        {
            if (_subject != null)
            {
                _subject.RouteAdded -= Subject_RouteAdded;
                _subject.RouteRemoved -= Subject_RouteRemoved;
            }
            _subject = module;
            lock (Outputs)
            {
                // Disposing the old output view models drops their resolver, component-number and
                // title subscriptions.
                Outputs.ToList().ForEach(i => i.Dispose());
                Outputs.Clear();
            }

            // Only DSP and Dante-direct inputs are handled; any other input type throws after
            // _subject has been replaced and the old outputs cleared.
            if (module.Input is IInputDspModel)
            {
                Input = new InputDspViewModel(module);
            }
            else if (module.Input is IDanteDirectInputModel)
            {
                Input = new DanteDirectInputChannelViewModel(module);
            }
            else throw new NotImplementedException();

            module.Outputs.ToList().ForEach(i =>
            {
                var itm = new OutputDspViewModel(i, _componentNameResolverProvider);
                lock (Outputs)
                {
                    Outputs.Add(itm);
                }
            });

            Subject.RouteAdded += Subject_RouteAdded;
            Subject.RouteRemoved += Subject_RouteRemoved;

            // Removing before adding keeps one subscription when Init runs again on the same
            // instance.
            _deviceModuleSelectionState.SelectionChanged -= ExplorerSelectionChanged;
            _ctrlShiftPressStateLtc.Value.CtrlOrShiftPressedEvent -= CtrlShiftPressState_CtrlOrShiftPressedEvent;
            _deviceModuleSelectionState.SelectionChanged += ExplorerSelectionChanged;
            _ctrlShiftPressStateLtc.Value.CtrlOrShiftPressedEvent += CtrlShiftPressState_CtrlOrShiftPressedEvent;
            _presetNumber = null;
            if (module.Input is IInputDspModel i2)
            {
                _presetNumber = i2.PresetNumber;
            }
        }

        /// <summary>
        /// e is the new Ctrl/Shift state, checked against the current explorer selection.
        /// </summary>
        private void CtrlShiftPressState_CtrlOrShiftPressedEvent(object sender, bool e)
        {
            DisabledReason = GetDisabledReason(_deviceModuleSelectionState, e);
        }

        private void ExplorerSelectionChanged(object sender, IDeviceModuleSelectionState e)
        {
            DisabledReason = GetDisabledReason(e, _ctrlShiftPressStateLtc.Value.CtrlOrShiftPressed);
        }

        /// <summary>
        /// A reason is given only in drive-module selection mode with Ctrl or Shift held, and even
        /// then the item stays enabled if its output count equals that of any selected module.
        /// Example: selected modules with 4, 2 and 4 outputs give sizes [2, 4], so a 3-output item
        /// gets a reason ending "(2, 4)" and a 2-output item gets null.
        /// </summary>
        private string GetDisabledReason(IDeviceModuleSelectionState e, bool ctrlOrShiftPressed)
        {
            if (e.CurrentSelectionMode != SelectionMode.DriveModule)
                return null;
            if (!ctrlOrShiftPressed) return null;
            lock (Outputs)
            {
                var sizes = e.SelectedModules.Select(a => a.Outputs.Count()).Distinct().OrderBy(a => a).ToList();
                if (sizes.Contains(Outputs.Count())) return null;
                return $"Doesn't match currently selected number of outputs ({string.Join(", ", sizes)})";
            }
        }
        /// <summary>
        /// Matches either this view model or the DriveModule it wraps, so a list of these view
        /// models can be searched by module.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj == _subject || obj == this;
        }
        public override int GetHashCode() => base.GetHashCode();
        #region IDropTarget

        /// <summary>
        /// Library presets are accepted as copies, device presets only when they come from this
        /// module's own device, and anything else is refused.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            switch (dropInfo.Data)
            {
                case PresetDragDropDataObject presetdd:
                    dropInfo.Effects = DragDropEffects.Copy;
                    if (dropInfo.Effects == DragDropEffects.None)
                    {
                        Console.WriteLine("Can't apply preset Permission");
                    }

                    break;
                case DevicePresetDropDataObject devicePresetDropDataObject:
                    dropInfo.Effects = DragDropEffects.None;
                    if ((devicePresetDropDataObject.Device == _subject.SourceDevice))
                    {
                        dropInfo.Effects = DragDropEffects.Copy;
                    }

                    break;
                default:
                    dropInfo.Effects = DragDropEffects.None;
                    break;
            }
        }

        /// <summary>
        /// Being async void, it returns to the drag-drop library at the first await, before any
        /// dialog has closed.
        /// </summary>
        public async void Drop(IDropInfo dropInfo)
        {
            switch (dropInfo.Data)
            {
                case DriveModuleDragDropPayload dmddp:
                    {

                        // Converts the dragged drive module into a library preset and applies it,
                        // and the converter export is disposed afterwards.
                        using (var factory = _driveModuleLibraryPresetFactory.CreateExport())
                        {
                            var source = dmddp;
                            var preset = factory.Value.Parse(source.Module, 0, source.ActualName);

                            ApplyPreset(preset, dropInfo);
                        }
                        break;
                    }
                case PresetDragDropDataObject presetdd:
                    // CanApply reports why a preset is refused, and the two known reasons are
                    // turned into text for the dialog.
                    if (_subject.CanApply(presetdd.Preset, out var reason))
                    {
                        ApplyPreset(presetdd.Preset, dropInfo);
                    }
                    else
                    {
                        string disallowedMessage = String.Empty;
                        switch (reason)
                        {
                            case DriveModulePresetApplicationReason.OutputChannelsMismatched:
                                disallowedMessage = "The number of outputs on the drive module do not match the number of outputs on the preset.";
                                break;
                            case DriveModulePresetApplicationReason.OemMismatched:
                                disallowedMessage = "The preset OEM ID authorisation does not match the device OEM ID authorisation.";
                                break;
                        }

                        await _dialogProvider.ShowMessageAsync("Cannot apply preset", disallowedMessage, MahApps.Metro.Controls.Dialogs.MessageDialogStyle.Affirmative);
                    }

                    break;
                case DevicePresetDropDataObject devicePresetDropDataObject:
                    {
                        // Device presets count only when they come from the same device as this
                        // module.
                        if ((devicePresetDropDataObject.Device != _subject.SourceDevice)) return;

                        // The first dropped preset's slot number becomes the input's preset
                        // number; with no presets, or no DSP input, nothing changes.
                        var newPresetNumber = devicePresetDropDataObject.Presets.FirstOrDefault()?.SlotNumber;
                        if (newPresetNumber.HasValue && _presetNumber != null)
                        {
                            _presetNumber.Value = newPresetNumber.Value;
                        }

                        break;
                    }
                case DriveModule module:
                    // A dropped DriveModule only has its output count compared, which throws when
                    // the counts differ; nothing is copied.
                    if (module.Outputs.Count() != _subject.Outputs.Count())
                    {
                        throw new InvalidOperationException();
                    }

                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// The preset must have as many output channels as the module has outputs, or the drop is
        /// marked as refused. When the counts match, the configurator's Validate may return a
        /// warning, and the user must confirm it before Apply runs.
        /// </summary>
        private async void ApplyPreset(IDriveModuleLibraryPreset preset, IDropInfo dropInfo)
        {
            var deviceInfo = _subject.SourceDevice.DeviceInfo;
            if (!(preset.OutputChannels.Count == _subject.Outputs.Count()))
            {
                dropInfo.Effects = DragDropEffects.None;
                dropInfo.NotHandled = false;
            }
            else
            {
                var model = (SupportedModelTypes)_subject.SourceDevice.DeviceInfo.ModelNo;
                using (var configurator = _configurator.CreateExport())
                {
                    var warningMessage = configurator.Value.Validate(preset, _subject, model);
                    if(!string.IsNullOrWhiteSpace(warningMessage))
                    {
                        // Any answer other than Affirmative returns without applying the preset or
                        // pulsing the trigger.
                        var res = await _dialogProvider.ShowMessageAsync("Apply Preset?", warningMessage, MahApps.Metro.Controls.Dialogs.MessageDialogStyle.AffirmativeAndNegative);
                        if (res != MahApps.Metro.Controls.Dialogs.MessageDialogResult.Affirmative) return;
                    }
                    PresetAppliedTrigger.Trigger();
                    configurator.Value.Apply(preset, _subject, (SupportedModelTypes)_subject.SourceDevice.DeviceInfo.ModelNo, false);
                }
            }
        }

        /// <summary>
        /// The payload is a snapshot of names and titles taken under the lock, so later changes to
        /// Outputs do not reach a drag already started.
        /// </summary>
        public void StartDrag(IDragInfo dragInfo)
        {
            dragInfo.Effects = DragDropEffects.Copy;
            lock (Outputs)
            {
                var data = new DriveModuleDragDropPayload(_subject)
                {
                    ActualName = Input.Name,
                    LogicalName = LogicalName,
                    Outputs = Outputs.Select(i => new OutputChannelDragDropPayload()
                    {
                        ChannelName = i.Name,
                        Title = i.Title
                    }).ToList(),
                };

                dragInfo.Data = data;
            }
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
            if (dropInfo.TargetItem == null)
            {
            }
        }

        public void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo)
        {
        }

        public void DragCancelled()
        {
        }

        /// <summary>
        /// Publishes the exception together with the module's name, output count and device, then
        /// returns true so the drag-drop library treats it as handled.
        /// </summary>
        public bool TryCatchOccurredException(Exception e)
        {

            _eventAggregator.GetEvent<InsertExceptionEvent>().Publish(new LogExceptionInfo()
            {
                Exception = e,
                Title = Resources.LogMsgTitle1,
                Details = $"Drive Module: {Subject.LogicalName} {Subject.Outputs.Count()}-way,   Device:{Subject.SourceDevice.DeviceInfo.ToString()}"
            });
            return true;
        }

        public void DragEnter(IDropInfo dropInfo)
        {
        }

        public void DragLeave(IDropInfo dropInfo)
        {
        }
        #endregion

        /// <summary>
        /// Inserts before the first output with a higher channel number, which keeps an ascending
        /// list ascending. Example: with channels 1, 2 and 4, adding 3 matches 4 at index 2, so 3
        /// goes in at index 2; adding 5 finds no match and is appended.
        /// </summary>
        private void Subject_RouteAdded(object sender, OuputDspAddedEventArgs e)
        {
            lock (Outputs)
            {
                var insertion = Outputs.FirstOrDefault(x => x.ChannelNo > e.OutputDsp.ChannelNo);

                if (insertion == null)
                {
                    Outputs.Add(new OutputDspViewModel(e.OutputDsp, _componentNameResolverProvider));
                }
                else
                {
                    var index = Outputs.IndexOf(insertion);
                    Outputs.Insert(index, new OutputDspViewModel(e.OutputDsp, _componentNameResolverProvider));
                }
            }
        }

        private void Subject_RouteRemoved(object sender, OuputDspRemovedEventArgs e)
        {
            lock (Outputs)
            {
                // OutputDspViewModel.Equals matches its wrapped model, so this finds the view
                // model for the removed output; outputs it does not hold are ignored.
                var dsp = Outputs.FirstOrDefault(o => o.Equals(e.OutputDsp));
                if (dsp == null) return;
                Outputs.Remove(dsp);
                dsp.Dispose();
            }
        }

        #region IDisposable
        bool _isDisposed;

        /// <summary>
        /// Cleans up at most once: it reverses the subscriptions made in the constructor and Init
        /// and disposes the output view models, but leaves them in Outputs.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    _deviceModuleSelectionState.SelectionChanged -= ExplorerSelectionChanged;
                    _ctrlShiftPressStateLtc.Value.CtrlOrShiftPressedEvent -= CtrlShiftPressState_CtrlOrShiftPressedEvent;
                    _ctrlShiftPressStateLtc.DisposeOf();
                    if (Subject != null)
                    {
                        Subject.RouteAdded -= Subject_RouteAdded;
                        Subject.RouteRemoved -= Subject_RouteRemoved;
                    }

                    Outputs?.ToList().ForEach(i => i.Dispose());
                }
                _isDisposed = true;
            }
        }
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
