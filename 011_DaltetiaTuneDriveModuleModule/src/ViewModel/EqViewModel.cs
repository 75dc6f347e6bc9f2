/*
 * Picks the chart view model that the graphing area shows, in response to selection and
 * channel-strip events, and builds per-channel EQ and crossover charts through two factories.
 * Every handler ends in Show, which disposes a replaced per-channel chart, sets Chart and
 * DisplayedChartType together and re-evaluates the copy and paste commands. Those commands are
 * enabled only while an input or output EQ chart is on show. Copy writes that channel's EQ
 * parameters, flat states and, for outputs, all-pass states to the clipboard provider. Paste picks
 * a provider export matched on the clipboard data type and the target channel interface, then
 * creates and releases one instance for each paste.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.IO;
using Daltetia.TuneDriveModule.Module.Events;
using Daltetia.TuneDriveModule.Module.Providers;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    /// <summary>
    /// Graphing area of the tune workspace. It follows the selection and the channel strip and
    /// toolbar requests, and shows the EQ or crossover chart of the selected channel, the
    /// multi-channel charts or the channel logs. The EQ of a single channel can be copied and
    /// pasted onto another channel.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class EqViewModel : BindableBase
    {
        private readonly EqCurveParamViewModelsFactory _eqFactory;
        private readonly XOverEqCurveParamViewModelsFactory _xoverFactory;
        private readonly MultipleInputChannelsEqViewModel _multipleInputs;
        private readonly MultipleOutputChannelsEqViewModel _multipleOutputs;
        private readonly ChannelLogsViewModel _logs;
        private readonly EqClipboardProvider _clipboard;
        /// <summary>
        /// Lazy paste provider exports with metadata; none is created until Paste finds the first
        /// entry whose data type and target type both match.
        /// </summary>
        private readonly IEnumerable<ExportFactory<IEqPasteProvider, IEqPastePolicyAttributeMetaData>> _pasteProviders;
        private readonly DelegateCommand _copyCommand;
        private readonly DelegateCommand _pasteCommand;
        private object _chart;
        private DisplayedChartType _displayedChartType;

        [ImportingConstructor]
        public EqViewModel(IEventAggregator eva,
                           EqCurveParamViewModelsFactory eqFactory,
                           XOverEqCurveParamViewModelsFactory xoverFactory,
                           MultipleInputChannelsEqViewModel multipleInputs,
                           MultipleOutputChannelsEqViewModel multipleOutputs,
                           ChannelLogsViewModel logs,
                           EqClipboardProvider clipboard,
                           [ImportMany] IEnumerable<ExportFactory<IEqPasteProvider, IEqPastePolicyAttributeMetaData>> pasteProviders)
        {
            _eqFactory = eqFactory;
            _xoverFactory = xoverFactory;
            _multipleInputs = multipleInputs;
            _multipleOutputs = multipleOutputs;
            _logs = logs;
            _clipboard = clipboard;
            _pasteProviders = pasteProviders;
            // Both predicates read Chart, so Show must call RaiseCanExecuteChanged after every
            // change, or the buttons keep the state of the previous chart.
            _copyCommand = new DelegateCommand(Copy, () => Chart is InputEqViewModel || Chart is OutputEqViewModel);
            _pasteCommand = new DelegateCommand(Paste, () => Chart is InputEqViewModel || Chart is OutputEqViewModel);
            ShowMultipleOutputsEqCommand = new DelegateCommand(() => SetMultipleOutputsGraph(MultipleOutputChannelSelectedGraphType.Eq));
            ShowMultipleOutputsXoverCommand = new DelegateCommand(() => SetMultipleOutputsGraph(MultipleOutputChannelSelectedGraphType.Xover));

            eva.GetEvent<InputChannelSelectedEvent>().Subscribe(p =>
            {
                // The Xover view shows the module's combined crossovers; any other view goes to
                // ShowEq, which falls back to the combined crossovers when the module has no DSP
                // input.
                if (p.View == GraphView.Xover) ShowXover(p.Module); else ShowEq(p.Module);
            }, ThreadOption.UIThread);
            eva.GetEvent<OutputChannelSelectedEvent>().Subscribe(p =>
            {
                if (p.EqView == GraphView.Xover) ShowXover(p.Channel); else ShowEq(p.Channel);
            }, ThreadOption.UIThread);
            eva.GetEvent<ShowAllChannelsEvent>().Subscribe(ShowXover, ThreadOption.UIThread);
            eva.GetEvent<ChannelStripShowInputEqEvent>().Subscribe(ShowEq, ThreadOption.UIThread);
            eva.GetEvent<ChannelStripShowAllXoverCurvesEvent>().Subscribe(ShowXover, ThreadOption.UIThread);
            // The same logs instance is passed every time, so Show sees an unchanged reference
            // when logs are already on show and does not dispose them.
            eva.GetEvent<ChannelStripShowAllLogsEvent>().Subscribe(_ => Show(_logs, DisplayedChartType.Unspecified), ThreadOption.UIThread);
            eva.GetEvent<ChannelStripShowOutputEqEvent>().Subscribe(ShowEq, ThreadOption.UIThread);
            eva.GetEvent<ChannelStripShowOutputXoverEvent>().Subscribe(ShowXover, ThreadOption.UIThread);
            eva.GetEvent<ChannelStripShowLogsEvent>().Subscribe(_ => Show(_logs, DisplayedChartType.Unspecified), ThreadOption.UIThread);
            eva.GetEvent<MultiInputChannelsSelectedEvent>().Subscribe(_ => Show(_multipleInputs, DisplayedChartType.Unspecified), ThreadOption.UIThread);
            eva.GetEvent<MultiOutputChannelsSelectedEvent>().Subscribe(_ => Show(_multipleOutputs, DisplayedChartType.Unspecified), ThreadOption.UIThread);
            // With a null chart, Chart is null and both copy and paste become disabled.
            eva.GetEvent<MultiDriveModulesSelectedEvent>().Subscribe(_ => Show(null, DisplayedChartType.Unspecified), ThreadOption.UIThread);
            eva.GetEvent<NoDriveModuleSelectionEvent>().Subscribe(() => Show(null, DisplayedChartType.Unspecified), ThreadOption.UIThread);
        }

        /// <summary>
        /// The view model of the chart on show; null when nothing is selected.
        /// </summary>
        public object Chart
        {
            get => _chart;
            private set => SetProperty(ref _chart, value);
        }

        public DisplayedChartType DisplayedChartType
        {
            get => _displayedChartType;
            private set => SetProperty(ref _displayedChartType, value);
        }

        public ICommand CopyCommand => _copyCommand;

        public ICommand PasteCommand => _pasteCommand;

        /// <summary>
        /// Choose the graph shown when several outputs are selected; the multi-output view model
        /// follows the saved setting.
        /// </summary>
        public ICommand ShowMultipleOutputsEqCommand { get; }

        public ICommand ShowMultipleOutputsXoverCommand { get; }

        private static void SetMultipleOutputsGraph(MultipleOutputChannelSelectedGraphType type)
        {
            // Saves the choice to user settings at once; neither Chart nor DisplayedChartType
            // changes here.
            Properties.Settings.Default.MultiOutputChannelGraphMode = type;
            Properties.Settings.Default.Save();
        }

        private void ShowEq(DriveModule module)
        {
            // A module whose Input is not an IInputDspModel gets the combined crossover chart
            // instead, with DisplayedChartType AllXoverChannels rather than InputChannelEq.
            if (module.Input is IInputDspModel input)
                Show(_eqFactory.Create(module, input), DisplayedChartType.InputChannelEq);
            else
                ShowXover(module);
        }

        private void ShowEq(IOutputDspModel channel) => Show(_eqFactory.Create(channel), DisplayedChartType.OutputChannelEq);

        private void ShowXover(DriveModule module) => Show(_xoverFactory.CreateCombined(module), DisplayedChartType.AllXoverChannels);

        private void ShowXover(IOutputDspModel channel)
        {
            // The crossover factory needs the device's OEM brand id; the cast throws
            // InvalidCastException when the channel's Device is not an IDevice.
            Show(_xoverFactory.Create(channel, ((IDevice)channel.Device).DeviceInfo.OemBrandId), DisplayedChartType.OutputChannelXover);
        }

        /// <summary>
        /// Charts built for one channel are released when another takes their place; the shared
        /// multi-channel and log view models stay.
        /// </summary>
        private void Show(object chart, DisplayedChartType type)
        {
            // Each ShowEq or ShowXover call builds a new view model, so choosing the same channel
            // again disposes the old chart. The reference check stops a chart that is shown again
            // from being disposed while it stays on screen.
            if (!ReferenceEquals(Chart, chart) && Chart is CurvesChartViewModelBase previous)
            {
                previous.Dispose();
            }
            Chart = chart;
            DisplayedChartType = type;
            _copyCommand.RaiseCanExecuteChanged();
            _pasteCommand.RaiseCanExecuteChanged();
        }

        private void Copy()
        {
            // Flat states are collected from every parameter view model implementing IFlattenable,
            // in CurveParameters order. Output EQ also captures all-pass states from the
            // IAllPassCurve entries. Any other chart type copies nothing.
            switch (Chart)
            {
                case InputEqViewModel input:
                    _clipboard.TrySet(new InputEqClipboardData(((IDevice)input.Channel.Device).DeviceInfo, input.Channel.EqCurveParameters)
                    {
                        FlattenedStates = input.CurveParameters.OfType<IFlattenable>().Select(i => i.FetchFlatState()).ToList()
                    });
                    break;
                case OutputEqViewModel output:
                    _clipboard.TrySet(new OutputEqClipboardData(((IDevice)output.Channel.Device).DeviceInfo, output.Channel.EqCurveParameters)
                    {
                        FlattenedStates = output.CurveParameters.OfType<IFlattenable>().Select(i => i.FetchFlatState()).ToList(),
                        AllPassStates = output.CurveParameters.OfType<IAllPassCurve>().Select(i => i.FetchAllPassState()).ToList()
                    });
                    break;
            }
        }

        /// <summary>
        /// The paste provider is chosen by the type of the copied data and the type of the target
        /// channel.
        /// </summary>
        private void Paste()
        {
            // The channel, the target interface and the parameter view models come from the chart
            // on show; any other chart returns before the clipboard is read.
            object channel;
            Type target;
            IEnumerable<object> curves;
            switch (Chart)
            {
                case InputEqViewModel input:
                    channel = input.Channel;
                    target = typeof(IInputDspModel);
                    curves = input.CurveParameters;
                    break;
                case OutputEqViewModel output:
                    channel = output.Channel;
                    target = typeof(IOutputDspModel);
                    curves = output.CurveParameters;
                    break;
                default:
                    return;
            }

            // A failed read or a null payload ends the paste with no change.
            if (!_clipboard.TryGet(out var data) || data == null) return;

            // Matching uses the exact runtime type from GetType, so a provider registered for a
            // base data type does not match a derived one. For example, output EQ data pasted onto
            // an input chart works only if a provider declares that exact pair.
            var factory = _pasteProviders.FirstOrDefault(i => i.Metadata.ClipboardDataObjectType == data.GetType() && i.Metadata.TargetType == target);
            if (factory == null) return;

            // Disposing the lifetime context releases the provider created for this paste.
            using (var provider = factory.CreateExport())
            {
                provider.Value.Paste(data, channel, curves);
            }
        }
    }
}
