/*
 * Builds the channel-strip view model for a drive module's input, choosing the type from the
 * runtime type of module.Input. An IInputDspModel gets a fully wired InputDspViewModel, an
 * IDanteDirectInputModel gets a DanteDirectInputViewModel with only a crossover command, and any
 * other input throws NotImplementedException. MEF supplies one shared instance, and every Create
 * call reuses the services held in its readonly fields. The DSP path pulls each parameter entity
 * from the model's values and pairs gain and delay with dial cursors, filter policies and tick
 * marks. It then wires commands that publish channel-strip events carrying the module.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Media;
using Prism.Commands;
using Prism.Events;
using Daltetia.Core.Behaviors;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.TuneDriveModule.Module.ViewModel;
using Daltetia.TuneDriveModule.Module.Events;
using Daltetia.Tune.Charting.Curves;
using Daltetia.Tune.Thumbnails;

namespace Daltetia.TuneDriveModule.Module.Providers
    {
    [Export(typeof(InputDspViewModelFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class InputDspViewModelFactory
        {
        readonly IInputEqThumbnailCurveFactory _eqThumbFactory;
        readonly IOutputXOverThumbnailCurveFactory _xoverThumbnailFactory;
        readonly GroupsSupervisorProvider _groupsProvider;

        /// <summary>
        /// Each ExportFactory hands out a fresh provider on every CreateExport call, and Create
        /// disposes that provider when its using block ends.
        /// </summary>
        readonly ExportFactory<QuantizedDecibelTicksProvider>
            _quantizedDecibelTicksFactory;

        readonly ExportFactory<ValueFilterPolicyFactoryProvider>
            _filterPolicyFactory;

        readonly ISmoothedMetersProvider _smoothMetersFac;
        readonly IEventAggregator _eva;


        /// <summary>
        /// MEF resolves every parameter through this importing constructor, and the services Create
        /// needs are copied into the fields.
        /// </summary>
        [ImportingConstructor]
        public InputDspViewModelFactory(IEventAggregator eva,
            ISmoothedMetersProvider smoothMetersFac,
            ExportFactory<ValueFilterPolicyFactoryProvider> filterPolicyFactory,
            ExportFactory<QuantizedDecibelTicksProvider>
                quantizedDecibelTicksFactory,
            GroupsSupervisorProvider groupsProvider,
            IInputEqThumbnailCurveFactory thumbFactory,
            IThumbnailCurvesGraphingConfiguration thumbConfig,
            IOutputXOverThumbnailCurveFactory xoverThumbnailFactory)
            {
            _eva=eva;
            _xoverThumbnailFactory = xoverThumbnailFactory;
            _smoothMetersFac = smoothMetersFac;
            _filterPolicyFactory=filterPolicyFactory;
            _quantizedDecibelTicksFactory=quantizedDecibelTicksFactory;
            _groupsProvider=groupsProvider;
            _eqThumbFactory=thumbFactory;
            }

        public InputChannelViewModelBase Create(DriveModule module)
            {
            if (module.Input is IInputDspModel inputModel)
                {
                // The DSP path runs inside a Func<InputDspViewModel> that is invoked at once, so
                // its locals stay scoped to this branch and its result is returned directly.
                return new Func<InputDspViewModel>(() =>
                {
                    // Each FetchOne below looks up the one entity of the given type among the
                    // input model's values.
                    var picker =
                        new EntityPickerProvider(inputModel.Values);

                    var bandInfoPath =
                        picker.FetchOne<BandInfoPath>();

                    var inputInfoName =
                        picker.FetchOne<InputMute>();

                    var inputPolarity =
                        picker.FetchOne<InputPolarity>();

                    var inputHidePolarity =
                        picker.FetchOne<InputHidePolarity>();

                    var inputGain =
                        picker.FetchOne<InputGain>();

                    // The dial cursor works over the gain's quantised values and reads and writes
                    // the entity's Value through the two delegates.
                    var inputGainKnobBehaviour =
                        new DoubleDialCursorProvider(inputGain.QuantisedValues,
                            () => inputGain.Value,
                            v => inputGain.Value = v);

                    // Situate is called right after construction, before the cursor is handed to
                    // the view model.
                    inputGainKnobBehaviour.Situate();

                    var inputHideGain =
                        picker.FetchOne<InputHideGain>();

                    var inputDelayTimeMs =
                        picker.FetchOne<InputDelayTime>();

                    var inputDelayTimeMsKnobBehaviour =
                        new DoubleDialCursorProvider(inputDelayTimeMs.QuantisedValues,
                            () => inputDelayTimeMs.Value,
                            v => inputDelayTimeMs.Value = v);

                    inputDelayTimeMsKnobBehaviour.Situate();

                    var inputHideDelay =
                        picker.FetchOne<InputHideDelay>();

                    // The gain meter comes from the smoothed-meter provider for module.Input.
                    var gainMeter =
                        _smoothMetersFac.FetchGainMeter(
                            module.Input);

                    IDoubleFilterPolicy
                        gainKnobManipulationPolicy,
                        delayKnobManipulationPolicy;

                    DoubleCollection gainKnobTicks;

                    // Both exports live only for this block. The policies and ticks made here are
                    // stored in the locals declared above, so they outlive the providers.
                    using (var filterPolicyProvider =
                        _filterPolicyFactory.CreateExport())
                        using (var ticksProvider =
                            _quantizedDecibelTicksFactory.CreateExport())
                            {
                            gainKnobManipulationPolicy =
                                filterPolicyProvider.Value.Create(
                                    inputGain.QuantisedValues);

                            delayKnobManipulationPolicy =
                                filterPolicyProvider.Value.Create(
                                    inputDelayTimeMs.QuantisedValues);

                            // Only the gain's quantised values that are IQuantisedDoubleValue
                            // reach the ticks provider. The collection is created inside
                            // SafeGuiInvoker.Invoke, and its return value becomes the ticks.
                            gainKnobTicks =
                                SafeGuiInvoker.Invoke(() =>
                                    ticksProvider.Value.Create(
                                        inputGain.QuantisedValues
                                            .OfType<
                                                IQuantisedDoubleValue>(),
                                        6));
                            }

                    // Single needs the device layout's uncategorized entities to hold exactly one
                    // Muteall, and it throws if there are none or several.
                    var muteAll = module.SourceDevice.Layout
                        .UncategorizedEntities.OfType<Muteall>()
                        ?.Single();


                    var channelEq =
                        _eqThumbFactory.Create(module);

                    // The EQ thumbnail curve is wrapped in a one-element collection and paired
                    // with the thumbnail's chart style.
                    var channelEqVm =
                        new InputChannelEqThumbnailCurveViewModel(
                            new ObservableCollection<
                                ThumbnailResponseCurveBase>(new[]
                                {
                                    channelEq.Curve
                                }),
                            channelEq.ChartStyle);



                    // The crossover thumbnail view model gets the whole module and the crossover
                    // factory instead of a prebuilt curve.
                    var bandXoverVm =
                        new InputChannelXoverThumbnailCurveViewModel(module, _xoverThumbnailFactory);



                    // Each command publishes on the shared aggregator with the whole DriveModule
                    // as payload, so the input EQ, all-crossovers and all-logs subscribers receive
                    // the same module.
                    var inputVm =
                        new InputDspViewModel(module,
                            bandInfoPath, inputInfoName,
                            inputGain, inputHideGain, gainMeter,
                            gainKnobManipulationPolicy,
                            inputGainKnobBehaviour,
                            gainKnobTicks,
                            inputDelayTimeMs, inputHideDelay,
                            delayKnobManipulationPolicy,
                            inputDelayTimeMsKnobBehaviour,
                            inputPolarity, inputHidePolarity,
                            inputModel.StereoLink,
                            muteAll,
                            _groupsProvider,
                            channelEqVm,
                            bandXoverVm)
                        {
                            ShowEqCurveCommand =
                                new DelegateCommand(() => _eva.GetEvent<ChannelStripShowInputEqEvent>().Publish(module)),

                            ShowXOverCurveCommand =
                                new DelegateCommand(() => _eva.GetEvent<ChannelStripShowAllXoverCurvesEvent>().Publish(module)),

                            ShowLogsCommand =
                                new DelegateCommand(() => _eva.GetEvent<ChannelStripShowAllLogsEvent>().Publish(module))

                        };

                    return inputVm;
                })();
                }

            // Dante direct inputs get only a crossover command, and it publishes the same
            // all-crossovers event as the DSP path.
            if (module.Input is IDanteDirectInputModel ddiModel)
                {
                var inputVm=new DanteDirectInputViewModel(module.Input)
                {
                    ShowXOverCurveCommand=new DelegateCommand(()=>_eva.GetEvent<ChannelStripShowAllXoverCurvesEvent>().Publish(module))
                };

                return inputVm;
                }


            // Reached for any input that is neither a DSP input nor a Dante direct input.
            throw new NotImplementedException("Input channel type not recognised");
            }

        }
    }
