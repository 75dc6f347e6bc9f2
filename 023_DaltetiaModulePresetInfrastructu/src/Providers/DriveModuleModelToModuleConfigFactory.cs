/*
 * Turns drive-module models into library presets by reading entity values from the input and
 * output DSP models and copying them into config objects for EQ, crossover, limiter, gain and
 * delay. Create with a DSP name and channel count refills a prototypical drive module with the
 * lowest-numbered output DSPs of the Model48 layout, converts it and caches the preset by channel
 * count. Create with a DriveModule converts a caller's module directly and takes the account from
 * the source device's OEM brand. Both routes end in the private Create, which numbers the output
 * channels and builds each one with an all-pass filter policy created for that call. The cache and
 * the prototypical module are instance state reused by every call on this shared part.
 */
namespace Daltetia.ModulePreset.Infrastructure.Providers
{
    using Branding;
    using Data;
    using Host.Infrastructure;
    using Host.Infrastructure.Providers;
    using ModuleConfig;
    using ModulePreset.Infrastructure.Properties;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Linq;

    [Export(typeof(INewDriveModuleLibraryPresetFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DriveModuleModelToModuleConfigFactory : INewDriveModuleLibraryPresetFactory
    {
        /// <summary>
        /// Each conversion creates its own policy export and disposes it once all output channels
        /// are built.
        /// </summary>
        private readonly ExportFactory<IAllPassFilterPolicyProvider> _allPassFilterPolicyFactory;
        /// <summary>
        /// Supplies the excursion limiter values for channels whose limiter values have no
        /// excursion threshold.
        /// </summary>
        private readonly IDefaultDeviceValuesProvider _defaultDeviceValues;
        private readonly ComponentNameResolverProvider _componentNameResolver;
        /// <summary>
        /// Layout whose OutputDsps are the pool that the channel-count overload copies into
        /// _driveModule.
        /// </summary>
        private readonly IDeviceModelLayout _model48;
        /// <summary>
        /// Keyed by output channel count; filled only by the channel-count overload, on a cache
        /// miss.
        /// </summary>
        private readonly Dictionary<int, NewDriveModuleLibraryPreset> _presetStock;
        /// <summary>
        /// Prototypical module that is emptied and refilled with output DSPs on each cache miss.
        /// </summary>
        private readonly DriveModule _driveModule;
        /// <summary>
        /// Account id used when the channel-count overload gets no AuthorisationInfo.
        /// </summary>
        private readonly string _defaultOemId;

        [ImportingConstructor]
        public DriveModuleModelToModuleConfigFactory(IOemBrandingInfoProvider provider, ExportFactory<PrototypicalDriveModuleBuilder> builder, IDefaultDeviceValuesProvider defaultDeviceValueProvider, ComponentNameResolverProvider componentNameResolverProvider, ExportFactory<IAllPassFilterPolicyProvider> allPassFilterPolicyFactory)
        {
            _allPassFilterPolicyFactory = allPassFilterPolicyFactory;
            _componentNameResolver = componentNameResolverProvider;
            _defaultDeviceValues = defaultDeviceValueProvider;
            _presetStock = new Dictionary<int, NewDriveModuleLibraryPreset>();
            _defaultOemId = provider.DefaultOem.Id;
            
            // The builder export is disposed right after its Model48 and DriveModule are read; the
            // references stay in fields for later calls.
            using (var prototypicalDriveModuleBuilder = builder.CreateExport())
            {
                _model48 = prototypicalDriveModuleBuilder.Value.Model48;
                _driveModule = prototypicalDriveModuleBuilder.Value.DriveModule;
            }
        }

        /// <summary>
        /// Creates the specified drive module.
        /// </summary>
        /// <param name="dspName">Name of the DSP.</param>
        /// <param name="outputChannelCount">The output channel count.</param>
        /// <param name="authInfo">The authentication information.</param>
        /// <returns>A new drive module library preset.</returns>
        /// <exception cref="System.ArgumentNullException">dspName</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">Invalid output channel number.</exception>
        public NewDriveModuleLibraryPreset Create(string dspName, int outputChannelCount, AuthorisationInfo authInfo = null)
        {
            // Whitespace-only names are rejected too, and they also raise ArgumentNullException.
            if (string.IsNullOrWhiteSpace(dspName))
            {
                throw new ArgumentNullException("dspName");
            }

            // Zero or negative counts throw; a count above the available output DSPs is not
            // rejected, and Take simply returns fewer channels.
            if (outputChannelCount < 1)
            {
                throw new ArgumentOutOfRangeException("outputChannelCount");
            }

            NewDriveModuleLibraryPreset result;

            // On a hit the stored preset is cloned, and the clone's repository id and account id
            // are reset. The preset returned on the first, uncached call for a count is the same
            // instance that the cache holds, and it keeps the authorisation it was built with.
            if (_presetStock.TryGetValue(outputChannelCount, out result))
            {
                var preset = (NewDriveModuleLibraryPreset)result.Clone();
                preset.Authorisation.SourceRepositoryId = Guid.Empty;
                preset.Authorisation.AccountId = string.Empty;

                return preset;
            }

            // ToList takes a snapshot first, so the outputs collection is not changed while it is
            // enumerated; this removes the channels left from the previous channel count.
            _driveModule.Outputs.ToList().ForEach(_driveModule.Remove);

            // Takes the N lowest channel numbers; for example, a count of 2 over DSPs numbered 3,
            // 1 and 2 selects 1 and 2.
            var outputDsps = _model48.OutputDsps
                .OrderBy(i => i.ChannelNo)
                .Take(outputChannelCount)
                .ToList();

            outputDsps.ForEach(i => _driveModule.Add(i));

            // authInfo only matters on a cache miss; later calls for the same count reuse the
            // cached preset.
            var authorisationInfo = authInfo ?? new AuthorisationInfo { AccountId = _defaultOemId };
            var driveModule = Create(_driveModule, authorisationInfo);
            
            // Add throws on a duplicate key, but this line is only reached after TryGetValue has
            // missed.
            _presetStock.Add(outputChannelCount, driveModule);

            return driveModule;
        }

        /// <summary>
        /// Converts the specifed drive module to a tangible preset.
        /// </summary>
        /// <param name="driveModule">The drive module.</param>
        /// <returns>A tangible drive module library preset.</returns>
        /// <exception cref="System.ArgumentNullException">driveModule</exception>
        public NewDriveModuleLibraryPreset Create(DriveModule driveModule)
        {
            // A module with no input or no outputs is rejected with the same ArgumentNullException
            // as a null module.
            if (driveModule == null
                || driveModule.Input == null
                || driveModule.Outputs == null
                || !driveModule.Outputs.Any())
            {
                throw new ArgumentNullException("driveModule");
            }

            // The account comes from the module's source device brand, so SourceDevice and its
            // DeviceInfo must be set.
            var authorisationInfo = new AuthorisationInfo
                {
                    SourceRepositoryId = Guid.Empty,
                    AccountId = driveModule.SourceDevice.DeviceInfo.OemBrandId
                };

            return Create(driveModule, authorisationInfo);
        }

        /// <summary>
        /// Creates the specified drive module.
        /// </summary>
        /// <param name="driveModule">The drive module.</param>
        /// <param name="authorisationInfo">The authorisation information.</param>
        /// <returns>A drive module preset.</returns>
        private NewDriveModuleLibraryPreset Create(DriveModule driveModule, AuthorisationInfo authorisationInfo)
        {
            // The lambda captures this counter, and Select is lazy, so numbers are handed out only
            // when the output sequence is enumerated. That happens once, in the ToList call
            // further down. Without bridging, channels get 0, 1, 2 and so on through
            // post-increment.
            var channelNo = 0;
            var output = driveModule.Outputs.Select(
                c =>
                {
                    // Only an enabled bridge whose AmpBridge value is true takes the add-two
                    // branch; a missing AmpBridge entity falls through to normal numbering.
                    if (c.BridgeConfiguration.IsEnabled)
                    {
                        var entitiesPicker = new EntityPickerProvider(c.BridgeConfiguration.Values);
                        if (entitiesPicker.TryFetchOne<AmpBridge>(out var ampBridge) && ampBridge.Value)
                        {
                            // Compound assignment yields the updated value, so a bridged first
                            // channel is numbered 2 and the counter ends at 2.
                            return new { OutputChannel = c, ChannelNo = channelNo += 2 };
                        }
                    }

                    return new { OutputChannel = c, ChannelNo = channelNo++ };
                });

            // ToList inside the using forces every channel to be built while the policy is still
            // alive; a deferred sequence would use it after disposal.
            using (var policy = _allPassFilterPolicyFactory.CreateExport())
            {
                var result = new NewDriveModuleLibraryPreset
                    {
                        Authorisation = authorisationInfo,
                        InputChannel = CreateInputChannel(driveModule),
                        OutputChannels = new Collection<OutputDspConfig>(output.Select(i => Create(i.OutputChannel, i.ChannelNo, policy.Value)).ToList())
                    };

                return result;
            }
        }

        /// <summary>
        /// Creates the specified channel.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="channelNo">The channel no.</param>
        /// <param name="apfPolicy">The availablility of apf.</param>
        /// <returns>A output channel preset entity.</returns>
        private OutputDspConfig Create(IOutputDspModel channel, int channelNo, IAllPassFilterPolicyProvider apfPolicy)
        {
            // One entry per bell in EQ order; the all-pass flag is not stored on the model but
            // worked out from the gain through the policy.
            var bellEqPoints = new Collection<BellEqConfigPointConfig>();
            foreach (var item in channel.EqCurveParameters.OfType<BellEqParameters>())
            {
                var entitiesPick = new EntityPickerProvider(item.Values);
                var gain = entitiesPick.FetchOne<BellGainOutput>().Value;

                bellEqPoints.Add(new BellEqConfigPointConfig
                {
                    Index = item.Index,
                    Frequency = entitiesPick.FetchOne<BellFrequencyOutput>().Value,
                    IsFrequencyHidden = entitiesPick.FetchOne<BellHideFrequency>().Value,
                    Gain = gain,
                    IsGainHidden = entitiesPick.FetchOne<BellHideGain>().Value,
                    IsAllPassFilterOn = apfPolicy.IsActivated(gain),
                    Width = entitiesPick.FetchOne<BellWidthOutput>().Value,
                    IsWidthHidden = entitiesPick.FetchOne<BellHideWidth>().Value
                });
            }

            var eqHighShelfPoints = new Collection<ShelfEqPoint>();
            // High and low shelves share ShelfEqPoint and are told apart only by the collection
            // they are put into.
            foreach (var item in channel.EqCurveParameters.OfType<HighShelfEqParameters>())
            {
                var entitiesPick = new EntityPickerProvider(item.Values);

                eqHighShelfPoints.Add(new ShelfEqPoint
                    {
                        Id = item.Index,
                        Frequency = entitiesPick.FetchOne<EqHighShelfFrequencyOutput>().Value,
                        IsFrequencyHidden = entitiesPick.FetchOne<EqHighShelfHideFrequencyOutput>().Value,
                        Gain = entitiesPick.FetchOne<EqHighShelfGainOutput>().Value,
                        IsGainHidden = entitiesPick.FetchOne<EqHighShelfHideGainOutput>().Value,
                        IsSlopeHidden = entitiesPick.FetchOne<EqHighShelfHideSlopeOutput>().Value,
                        Slope = entitiesPick.FetchOne<EqHighShelfSlopeOutput>().Value
                    });
            }

            var eqLowShelfPoints = new Collection<ShelfEqPoint>();
            foreach (var item in channel.EqCurveParameters.OfType<LowShelfEqParameters>())
            {
                var entitiesPick = new EntityPickerProvider(item.Values);

                eqLowShelfPoints.Add(new ShelfEqPoint
                    {
                        Id = item.Index,
                        Frequency = entitiesPick.FetchOne<EqLowShelfFrequencyOutput>().Value,
                        IsFrequencyHidden = entitiesPick.FetchOne<EqLowShelfHideFrequencyOutput>().Value,
                        Gain = entitiesPick.FetchOne<EqLowShelfGainOutput>().Value,
                        IsGainHidden = entitiesPick.FetchOne<EqLowShelfHideGainOutput>().Value,
                        IsSlopeHidden = entitiesPick.FetchOne<EqLowShelfHideSlopeOutput>().Value,
                        Slope = entitiesPick.FetchOne<EqLowShelfSlopeOutput>().Value 
                    });
            }

            var eqFirPoint = new Collection<OutputFirEqPoint>();
            // FIR points hold the tap data together with the file name, latency and length read
            // from the channel.
            foreach (var item in channel.EqCurveParameters.OfType<OutputFirEqParameters>())
            {
                var entitiesPick = new EntityPickerProvider(item.Values);

                eqFirPoint.Add(new OutputFirEqPoint
                    {
                        Index = item.Index,
                        FileName = entitiesPick.FetchOne<FirName>().Value,
                        IsEnabled = entitiesPick.FetchOne<FirEnable>().Value,
                        Taps = entitiesPick.FetchOne<FirData>().Value,
                        IsFirHidden = entitiesPick.FetchOne<FirHide>().Value,
                        Latency = entitiesPick.FetchOne<FirLatency>().Value,
                        Length = entitiesPick.FetchOne<FirLength>().Value
                    });
            }

            // First() throws InvalidOperationException if the channel has no high-pass crossover
            // parameters; if it has several, only the first is used.
            var xOverHpf = new EntityPickerProvider(channel.EqCurveParameters.OfType<XOverHighPassEqParameters>().First().Values);
            var highPass = new XOverPassConfig
                {
                    FilterShape = xOverHpf.FetchOne<HpfShape>().Value,
                    IsFilterShapeHidden = xOverHpf.FetchOne<HpfHideShape>().Value,
                    Frequency = xOverHpf.FetchOne<HpfFrequency>().Value,
                    IsFrequencyHidden = xOverHpf.FetchOne<HpfHideFrequency>().Value
                };

            // A low-pass crossover section is required in the same way; only its first instance is
            // read.
            var xOverLpf = new EntityPickerProvider(channel.EqCurveParameters.OfType<XOverLowPassEqParameters>().First().Values);
            var lowPass = new XOverPassConfig
                {
                    FilterShape = xOverLpf.FetchOne<LpfShape>().Value,
                    IsFilterShapeHidden = xOverLpf.FetchOne<LpfHideShape>().Value,
                    Frequency = xOverLpf.FetchOne<LpfFrequency>().Value,
                    IsFrequencyHidden = xOverLpf.FetchOne<LpfHideFrequency>().Value
                };

            // One picker over the limiter values feeds all three limiter configs built below.
            var limiterValues = new EntityPickerProvider(channel.LimiterValues);
            var legacyVxLimiterConfiguration = new TMaxLimiterConfig
                {
                    Attack = limiterValues.FetchOne<LimitThermalAttackTime>().Value,
                    IsAttackHidden = limiterValues.FetchOne<LimitHideThermalAttack>().Value,
                    IsReleaseHidden = limiterValues.FetchOne<LimitHideThermalRelease>().Value,
                    Release = limiterValues.FetchOne<LimitThermalReleaseTime>().Value,
                    IsThresholdHidden = limiterValues.FetchOne<LimitHideThermalThreshold>().Value,
                    Threshold = limiterValues.FetchOne<LimitThermalThreshold>().Value
                };

            // Used both as the fallback when the hide-excursion-mode entity is absent and as the
            // hidden flag for whichever threshold field is filled with a fixed value below.
            const int DefaultHideExcursionMode = 0;
            var hideExcursionMode = DefaultHideExcursionMode;
            if (limiterValues.TryFetchOne<LimitHideExcursionMode>(out var hideExcursionModeEntity))
            {
                hideExcursionMode = hideExcursionModeEntity.Value;
            }

            var vxLimiterConfiguration = new VxLimiterConfig
            {
                IsVxMode = limiterValues.FetchOne<LimitTwinMode>().Value,
                IsVxModeHidden = hideExcursionMode,
                Overshoot = limiterValues.FetchOne<LimitHeadroom1>().Value,
                IsOvershootHidden = limiterValues.FetchOne<LimitHideHeadroom1>().Value,
                VxFrequency = limiterValues.FetchOne<LimitSplitFrequency>().Value,
                IsVxFrequencyHidden = limiterValues.FetchOne<LimitHideSplitFrequency>().Value,
                ThresholdHi = limiterValues.FetchOne<LimitThreshold2>().Value,
                IsThresholdHiHidden = limiterValues.FetchOne<LimitHideThreshold2>().Value,
                OvershootHi = limiterValues.FetchOne<LimitHeadroom2>().Value,
                IsOvershootHiHidden = limiterValues.FetchOne<LimitHideHeadroom2>().Value
            };

            // The limiter values hold one of two threshold layouts. With a volts threshold,
            // Threshold and its hidden flag come from the entities and ThresholdAsc is fixed at
            // 20. Without it, Threshold is fixed at 201 and ThresholdAsc comes from
            // LimitThreshold1.
            if (limiterValues.TryFetchOne<LimitThresholdVolts>(out var limitThresholdVolts))
            {
                vxLimiterConfiguration.Threshold = limitThresholdVolts.Value;
                vxLimiterConfiguration.IsThresholdHidden = limiterValues.FetchOne<LimitHideThresholdVolts>().Value;
                vxLimiterConfiguration.ThresholdAsc = 20;
                vxLimiterConfiguration.IsThresholdAscHidden = DefaultHideExcursionMode;
            }
            else
            {
                vxLimiterConfiguration.Threshold = 201;
                vxLimiterConfiguration.IsThresholdHidden = DefaultHideExcursionMode;
                vxLimiterConfiguration.ThresholdAsc = limiterValues.FetchOne<LimitThreshold1>().Value;
                vxLimiterConfiguration.IsThresholdAscHidden = limiterValues.FetchOne<LimitHideThreshold>().Value;
            }

            //// xmax
            XMaxLimiterConfig xMaxLimiterConfiguration;
            // Channel excursion values are used as a set when the threshold entity exists; any of
            // the other five missing then makes FetchOne throw instead of falling back.
            if (limiterValues.TryFetchOne<LimitExcursionThreshold>(out var limitExcursionThreshold))
            {
                xMaxLimiterConfiguration = new XMaxLimiterConfig
                    {
                        Threshold = limitExcursionThreshold.Value,
                        IsThresholdHidden = limiterValues.FetchOne<LimitHideExcursionThreshold>().Value,
                        Frequency = limiterValues.FetchOne<LimitExcursionFrequency>().Value,
                        IsFrequencyHidden = limiterValues.FetchOne<LimitHideExcursionFrequency>().Value,
                        MinFrequency = limiterValues.FetchOne<LimitExcursionMinFrequency>().Value,
                        IsMinFrequencyHidden = limiterValues.FetchOne<LimitHideExcursionMinFrequency>().Value
                    };
            }
            else
            {
                // Replace x limiter with default values.
                var defaultDeviceValues = _defaultDeviceValues.FetchDefault();

                // All six fallback values are read from one FetchDefault result, so they stay
                // consistent with each other.
                xMaxLimiterConfiguration = new XMaxLimiterConfig
                    {
                        Threshold = defaultDeviceValues.GetFirst<LimitExcursionThreshold>().Value,
                        IsThresholdHidden = defaultDeviceValues.GetFirst<LimitHideExcursionThreshold>().Value,
                        Frequency = defaultDeviceValues.GetFirst<LimitExcursionFrequency>().Value,
                        IsFrequencyHidden = defaultDeviceValues.GetFirst<LimitHideExcursionFrequency>().Value,
                        MinFrequency = defaultDeviceValues.GetFirst<LimitExcursionMinFrequency>().Value,
                        IsMinFrequencyHidden = defaultDeviceValues.GetFirst<LimitHideExcursionMinFrequency>().Value
                    };
            }

            // ascAmpLevel
            var DriveModuleInfo = new EntityPickerProvider(channel.Parent.AllEntities);
            // The amp gain is read from the parent module's entities, not the channel's, so every
            // channel of a module gets the same value.
            var ascAmpLevel = new AscAmpGainConfig
                {
                    AmpGain = DriveModuleInfo.TryFetchOne<AmpGain>().Value,
                };

            // output
            var outputDsp = new EntityPickerProvider(channel.Values);
            // ChannelNo is the bridging-aware number from the caller, not the DSP model's own
            // channel number.
            var output = new OutputDspConfig
                {
                    ChannelNo = channelNo,
                    Delay = outputDsp.FetchOne<OutputDelayTime>().Value,
                    OemDelay = outputDsp.FetchOne<OutputOemDelay>().Value,
                    IsDelayHidden = outputDsp.FetchOne<OutputHideDelay>().Value,
                    Gain = outputDsp.FetchOne<OutputGain>().Value,
                    OemGain = outputDsp.FetchOne<OutputOemGain>().Value,
                    IsGainHidden = outputDsp.FetchOne<OutputHideGain>().Value,
                    IsMuted = outputDsp.FetchOne<OutputMute>().Value,
                    Polarity = outputDsp.FetchOne<OutputPolarity>().Value,
                    IsPolarityHidden = outputDsp.FetchOne<OutputHidePolarity>().Value,
                    Name = _componentNameResolver.ResolveName(channel, null),
                    Eq = new OutputDspEqConfig
                    {
                        BellEqPoints = bellEqPoints,
                        HighShelfsPoints = eqHighShelfPoints,
                        LowShelfs = eqLowShelfPoints,
                        OutputFirPoints = eqFirPoint
                    },
                    XOver = new OutputDspXOverConfig
                    {
                        HighPass = highPass,
                        LowPass = lowPass,
                        TMaxLimiter = legacyVxLimiterConfiguration,
                        VxLimiter = vxLimiterConfiguration,
                        XMaxLimiter = xMaxLimiterConfiguration,
                        AscAmpGain = ascAmpLevel,
                    },
                    ComponentNameIndex = (int)outputDsp.FetchOne<InfoComponentNumber>().Value,
                };

            return output;
        }

        /// <summary>
        /// Creates the input channel.
        /// </summary>
        /// <returns>A input channel preset entity.</returns>
        private InputDspConfig CreateInputChannel(DriveModule driveModule)
        {
            // The cast throws InvalidCastException if the module's input does not implement
            // IInputDspModel.
            var inputDsp = (IInputDspModel)driveModule.Input;

            // As with the output crossovers, a FIR high-shelf section must exist, and only its
            // first instance is read.
            var firHighShelfEq = new EntityPickerProvider(inputDsp.EqCurveParameters.OfType<FirHighShelfEqParameters>().First().Values);
            var inputPresetFirHighShelfEq = new InputFirEqPoint
            {
                IsEnabled = firHighShelfEq.FetchOne<EqHighShelfFirEnableInput>().Value,
                Frequency = firHighShelfEq.FetchOne<EqHighShelfFirFrequencyInput>().Value,
                Gain = firHighShelfEq.FetchOne<EqHighShelfFirGainInput>().Value,
                IsEnabledHidden = firHighShelfEq.FetchOne<EqHighShelfFirHideEnableInput>().Value,
                IsFrequencyHidden = firHighShelfEq.FetchOne<EqHighShelfFirHideFrequencyInput>().Value,
                IsGainHidden = firHighShelfEq.FetchOne<EqHighShelfFirHideGainInput>().Value
            };

            var lowShelfs = new Collection<ShelfEqPoint>();
            foreach (var item in inputDsp.EqCurveParameters.OfType<LowShelfEqParameters>())
            {
                var entitiesPick = new EntityPickerProvider(item.Values);

                lowShelfs.Add(new ShelfEqPoint
                {
                    Id = item.Index,
                    Frequency = entitiesPick.FetchOne<EqLowShelfFrequencyInput>().Value,
                    IsFrequencyHidden = entitiesPick.FetchOne<EqLowShelfHideFrequencyInput>().Value,
                    Gain = entitiesPick.FetchOne<EqLowShelfGainInput>().Value,
                    IsGainHidden = entitiesPick.FetchOne<EqLowShelfHideGainInput>().Value,
                    IsSlopeHidden = entitiesPick.FetchOne<EqLowShelfHideSlopeInput>().Value,
                    Slope = entitiesPick.FetchOne<EqLowShelfSlopeInput>().Value
                });
            }

            // Input high-pass parameters are a distinct type from the output crossover ones, but
            // they are read through the same Hpf entities.
            var highPassEq = new EntityPickerProvider(inputDsp.EqCurveParameters.OfType<InputHighPassEqParameters>().First().Values);
            var inputPresetHighPassEq = new InputHighPassEqPointConfig
                {
                    Frequency = highPassEq.FetchOne<HpfFrequency>().Value,
                    FilterShape = highPassEq.FetchOne<HpfShape>().Value,
                    IsFilterShapeHidden = highPassEq.FetchOne<HpfHideShape>().Value,
                    IsFrequencyHidden = highPassEq.FetchOne<HpfHideFrequency>().Value
                };

            // Input bells have no all-pass flag; only the output channel bells are run through the
            // policy.
            var bells = new Collection<BellEqConfigPointConfig>();
            foreach (var item in inputDsp.EqCurveParameters.OfType<BellEqParameters>())
            {
                var entitiesPick = new EntityPickerProvider(item.Values);

                bells.Add(new BellEqConfigPointConfig
                    {
                        Index = item.Index,
                        Frequency = entitiesPick.FetchOne<BellFrequencyInput>().Value,
                        IsFrequencyHidden = entitiesPick.FetchOne<BellHideFrequency>().Value,
                        Gain = entitiesPick.FetchOne<BellGainInput>().Value,
                        IsGainHidden = entitiesPick.FetchOne<BellHideGain>().Value,
                        Width = entitiesPick.FetchOne<BellWidthInput>().Value,
                        IsWidthHidden = entitiesPick.FetchOne<BellHideWidth>().Value
                    });
            }

            var entites = new EntityPickerProvider(inputDsp.Values);
            var input = new InputDspConfig
                {
                    Name = string.IsNullOrWhiteSpace(entites.FetchOne<BandInfoPath>().Value.Trim()) ? Resources.InputChannelNameFallBackIfEmpty : entites.FetchOne<BandInfoPath>().Value.Trim(),
                    Delay = entites.FetchOne<InputDelayTime>().Value,
                    Gain = entites.FetchOne<InputGain>().Value,
                    IsDelayHidden = entites.FetchOne<InputHideDelay>().Value,
                    IsGainHidden = entites.FetchOne<InputHideGain>().Value,
                    Polarity = entites.FetchOne<InputPolarity>().Value,
                    IsPolarityHidden = entites.FetchOne<InputHidePolarity>().Value,
                    IsMuted = entites.FetchOne<InputMute>().Value,
                    Eq = new InputDspEqConfig
                        {
                            FirHighShelf = inputPresetFirHighShelfEq,
                            LowShelfs = lowShelfs,
                            HighPass = inputPresetHighPassEq,
                            Bells = bells
                        }
                };

            return input;
        }
    }
}
