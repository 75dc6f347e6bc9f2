/*
 * Builds the channel-strip view model for one output DSP channel of the Stamp models named in the
 * export attribute. Create gathers each parameter entity from the channel's values and builds
 * protection meter observers for amplifier gain reduction and driver protection from the device
 * architecture. It also makes filter policies and dial cursors for gain and delay, the EQ and
 * crossover thumbnails, and the gain knob ticks, then assembles a StampOutputDspViewModel. Its
 * three commands publish output EQ, crossover and log events carrying the channel model. Every
 * call shares the injected services held in readonly fields.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Media;
using Prism.Commands;
using Prism.Events;
using Daltetia.Core.Behaviors;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.IoC;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.TuneDriveModule.Module.ViewModel;
using Daltetia.TuneDriveModule.Module.Events;
using Daltetia.Tune.Thumbnails;
using DanteSupport = Daltetia.Host.Infrastructure.IoC.DanteSupport;

namespace Daltetia.TuneDriveModule.Module.Providers
    {
    /// <summary>
    /// Registered as a device feature for the listed model types only; other models need a
    /// different IOutputDspViewModelFactory.
    /// </summary>
    // The first commit listed models SupportedModelTypes does not declare (SkyStamp, SuperPorta*, MaxQuattro*,
    // UmII*Stamp); the declared Stamp-architecture models stand in for them.
    [ExportDeviceFeature(typeof(IOutputDspViewModelFactory), 1, int.MaxValue, 0, DanteSupport.DanteIndependent,
        SupportedModelTypes.Stamp44M, SupportedModelTypes.Stamp44CF, SupportedModelTypes.Stamp44C, SupportedModelTypes.Stamp44MF,
        SupportedModelTypes.MAStamp44MF_IK42, SupportedModelTypes.MAStamp44MF_IK41, SupportedModelTypes.Stamp88C, SupportedModelTypes.Stamp48M,
        SupportedModelTypes.Stamp48MII, SupportedModelTypes.MAStamp48MII, SupportedModelTypes.Stamp88CII, SupportedModelTypes.Stamp48MIIFIRDemo)]
    internal sealed class StampOutputDspViewModelFactory:IOutputDspViewModelFactory
        {
        readonly IOutputEqThumbnailCurveFactory _thumbFactory;
        /// <summary>
        /// The ExportFactory fields create a provider on each Create call, and each provider is
        /// disposed at the end of its using block.
        /// </summary>
        readonly ExportFactory<IProtectionMeterObserversFactory> _protectionMeterObserversFactory;
        readonly IEventAggregator _eva;
        readonly ISmoothedMetersProvider _smoothMetersFac;
        readonly IOutputXOverThumbnailCurveFactory _xoverThumbnailFactory;
        readonly ExportFactory<QuantizedDecibelTicksProvider> _quantizedDecibelTicksFactory;
        readonly ExportFactory<ValueFilterPolicyFactoryProvider> _filterPolicyFactory;

        /// <summary>
        /// MEF resolves each parameter through this constructor, and each one is stored in the
        /// matching field.
        /// </summary>
        [ImportingConstructor]
        public StampOutputDspViewModelFactory(
            IEventAggregator eva,
            ISmoothedMetersProvider smoothMetersFac,
            ExportFactory<ValueFilterPolicyFactoryProvider> filterPolicyFactory,
            ExportFactory<QuantizedDecibelTicksProvider> quantizedDecibelTicksFactory,
            IOutputEqThumbnailCurveFactory thumbFactory,
            IOutputXOverThumbnailCurveFactory xoverThumbnailFactory,
            ExportFactory<IProtectionMeterObserversFactory> protectionMeterObserversFactory)
            {
            _eva=eva;
            _smoothMetersFac=smoothMetersFac;
            _xoverThumbnailFactory = xoverThumbnailFactory;
            _filterPolicyFactory = filterPolicyFactory;
            _quantizedDecibelTicksFactory = quantizedDecibelTicksFactory;
            _thumbFactory=thumbFactory;
            _protectionMeterObserversFactory=protectionMeterObserversFactory;
            }

        /// <summary>
        /// Every parameter entity comes from model.Values, one FetchOne call per entity type. oemId
        /// is not read here and is passed to the view model unchanged.
        /// </summary>
        public OutputDspChannelViewModelBase Create(IOutputDspModel model,string oemId)
            {
                var picker =
                    new EntityPickerProvider(model.Values);

                var outputPolarity =
                    picker.FetchOne<OutputPolarity>();

                var outputHidePolarity =
                    picker.FetchOne<OutputHidePolarity>();

                var bandInfoName =
                    picker.FetchOne<InfoBandName>();

                var outputInfoName =
                    picker.FetchOne<OutputMute>();

                var outputGain =
                    picker.FetchOne<OutputGain>();

                var gainMeter =
                    _smoothMetersFac.FetchGainMeter(
                        model);

                var outputHideGain =
                    picker.FetchOne<OutputHideGain>();

                var ampClip =
                    picker.FetchOne<AmpClip>();

                var outputDelayTime =
                    picker.FetchOne<OutputDelayTime>();

                var outputHideDelay =
                    picker.FetchOne<OutputHideDelay>();

                // The observers and policies are declared before the using block, so they stay
                // available after both exports are disposed.
                IProtectionMeterObserver
                    ampProtectionMeterObserver,
                    driverProtectMeterObserver;

                IDoubleFilterPolicy
                    gainKnobManipulationPolicy,
                    delayKnobManipulationPolicy;

                using (var filterPolicyProvider =
                    _filterPolicyFactory.CreateExport())
                    using (var observersProvider =
                        _protectionMeterObserversFactory.CreateExport())
                        {
                        var ampProtect=picker
                            .FetchOne<AmpProtectionGainReduction>();

                        var driverProtect =
                            picker.FetchOne<DriverProtect>();

                        // Both observers take the architecture from model.Device cast to
                        // Daltetia.IO.IDevice, and that cast throws InvalidCastException for any
                        // other device type.
                        ampProtectionMeterObserver =
                            observersProvider.Value.Create(ampProtect, ((Daltetia.IO.IDevice)model.Device).DeviceInfo.Architecture);

                        driverProtectMeterObserver =
                            observersProvider.Value.Create(driverProtect, ((Daltetia.IO.IDevice)model.Device).DeviceInfo.Architecture);

                        // The gain and delay policies are each created from that entity's own
                        // quantised values.
                        gainKnobManipulationPolicy =
                            filterPolicyProvider.Value.Create(
                                outputGain.QuantisedValues);

                        delayKnobManipulationPolicy =
                            filterPolicyProvider.Value.Create(
                                outputDelayTime.QuantisedValues);
                        }

                // The dial cursors are built after the exports are disposed, and each one is
                // situated before it is passed to the view model.
                var outputGainKnobBehaviour =
                    new DoubleDialCursorProvider(outputGain.QuantisedValues,
                        () => outputGain.Value,
                        v => outputGain.Value = v);

                outputGainKnobBehaviour.Situate();

                var outputDelayTimeKnobBehaviour =
                    new DoubleDialCursorProvider(
                        outputDelayTime.QuantisedValues,
                        () => outputDelayTime.Value,
                        v => outputDelayTime.Value = v);

                outputDelayTimeKnobBehaviour.Situate();

                // Muteall is taken from the channel's parent entities rather than from the device
                // layout used for inputs, and Single throws unless exactly one is present.
                var muteAll = model.Parent.UncategorizedEntities
                    .OfType<Muteall>()?.Single();

                // The EQ and crossover thumbnails are both created from this single channel model.
                var channelEq =
                    _thumbFactory.Create(model);
            
                var channelEqVm =
                    new OutputChannelEqThumbnailCurveViewModel(
                        channelEq);

                var channelXover=this._xoverThumbnailFactory.Create(model);
                var channelXoverVm =new OutputChannelXoverThumbnailCurveViewModel(
                     channelXover      
                );
                

                // Ticks are built in their own export block from the gain's IQuantisedDoubleValue
                // entries, and creation runs through SafeGuiInvoker.Invoke.
                DoubleCollection gainKnobTicks;

                using (var ticksProvider =
                    _quantizedDecibelTicksFactory.CreateExport())
                    {
                        gainKnobTicks =
                        SafeGuiInvoker.Invoke(() =>
                                ticksProvider.Value.Create(
                                    outputGain.QuantisedValues.OfType<
                                        IQuantisedDoubleValue>(),
                                    6));
                    }



                // Each command publishes the channel model itself, so the output EQ, crossover and
                // log subscribers learn which channel was chosen.
                var outputVm =
                       new StampOutputDspViewModel(model,
                        bandInfoName, outputInfoName,
                        outputGain, outputHideGain,
                        outputGainKnobBehaviour, gainKnobTicks,
                        gainMeter,
                        gainKnobManipulationPolicy,
                        outputDelayTime, outputHideDelay,
                        outputDelayTimeKnobBehaviour,
                        delayKnobManipulationPolicy,
                        outputPolarity, outputHidePolarity,
                        ampClip,
                        muteAll,
                        oemId,
                        channelEqVm,
                        channelXoverVm,
                        ampProtectionMeterObserver,
                        driverProtectMeterObserver)
                    {
                        ShowEqCurveCommand =
                            new DelegateCommand(() => _eva.GetEvent<ChannelStripShowOutputEqEvent>().Publish(model)),
                        ShowXOverCurveCommand =
                            new DelegateCommand(() => _eva.GetEvent<ChannelStripShowOutputXoverEvent>().Publish(model)),
                                ShowLogsCommand =
                            new DelegateCommand(() => _eva.GetEvent<ChannelStripShowLogsEvent>().Publish(model))

                    };

                return outputVm;
            }
        }
    }
