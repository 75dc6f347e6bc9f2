/*
 * Converts a drive module's input and output DSP models into a library preset by reading typed
 * values out of each model's value collections. Parse validates the module and numbers its
 * outputs. It builds the input channel through CreateInputChannel and each output channel through
 * Create. All of this happens inside one all-pass filter policy export, which is created for the
 * call and disposed once the preset is built. Values are read through EntityPickerProvider:
 * FetchOne for settings the code always reads, and TryFetchOne where a value may be absent and an
 * alternative value or device default takes its place. The class is exported through MEF with a
 * non-shared creation policy, so each import gets its own instance.
 */
using System.ComponentModel.Composition;
using System.Linq;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;

namespace Daltetia.ModuleConfig.Providers
{
    [Export(typeof(IDriveModuleToLibraryPresetConverterFactory))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class DriveModuleLibraryPresetFactory : IDriveModuleToLibraryPresetConverterFactory
    {
        /// <summary>
        /// Factory for the all-pass filter policy. Parse creates one export per call and disposes
        /// it when the call ends, so a policy must not be kept beyond that call.
        /// </summary>
        private readonly ExportFactory<IAllPassFilterPolicyProvider> _allPassFilterPolicy;
        /// <summary>
        /// Device defaults, consulted only when an output's limiter values have no
        /// LimitExcursionThreshold.
        /// </summary>
        private readonly IDefaultDeviceValuesProvider _defaultDeviceValues;
        /// <summary>
        /// Supplies each output channel's Name; the channel's own values are not used for it.
        /// </summary>
        private readonly ComponentNameResolverProvider _componentNameResolverProvider;

        /// <summary>
        /// MEF calls this with the imported parts, and they are stored as given. None of them is
        /// touched until Parse or Create runs.
        /// </summary>
        [ImportingConstructor]
        public DriveModuleLibraryPresetFactory(ExportFactory<IAllPassFilterPolicyProvider> allPassFilterPolicy,
            IDefaultDeviceValuesProvider defaultDeviceValues,
            ComponentNameResolverProvider componentNameResolverProvider)
        {
            this._allPassFilterPolicy = allPassFilterPolicy;
            this._defaultDeviceValues = defaultDeviceValues;
            this._componentNameResolverProvider = componentNameResolverProvider;
        }

        /// <summary>
        /// position becomes the preset's SlotNumber. presetName is used only as the input channel's
        /// name when its band-info path is blank. Each call creates a new preset with a fresh
        /// random SerialNo.
        /// </summary>
        public IDriveModuleLibraryPreset Parse(DriveModule driveModule,
            int position = 0,
            string presetName = null)
        {
            // A null module, input or output list raises ArgumentNullException, with a parameter
            // name joined by a dash, for example driveModule-Input. An empty output list raises
            // ArgumentException instead.
            if (driveModule == null)
                throw new System.ArgumentNullException("driveModule");

            if (driveModule.Input == null)
                throw new System.ArgumentNullException($"{nameof(driveModule)}-{nameof(driveModule.Input)}");

            if (driveModule.Outputs == null)
                throw new System.ArgumentNullException($"{nameof(driveModule)}-{nameof(driveModule.Outputs)}");

            if (!driveModule.Outputs.Any())
                throw new System.ArgumentException($"{nameof(driveModule)}-{nameof(driveModule.Outputs)}");

            // channelNo is captured and changed by the lazy Select below, so the numbers depend on
            // the sequence being enumerated once and in order. It is enumerated only once, by the
            // ToList in the preset initializer. Enumerating it again would carry on counting from
            // the last value.
            var channelNo = 0;
            var input = driveModule.Outputs.Select(c =>
            {
                // A bridged output whose bridge value is set takes the current value and advances
                // the counter by two; every other output takes the current value and then advances
                // by one. Example: outputs unbridged, bridged, unbridged get channel numbers 0, 1,
                // 3.
                if (c.BridgeConfiguration.IsEnabled)
                {
                    // A bridge with no AmpBridge value, or with that value false, falls through to
                    // the single-step numbering below.
                    var contextKeys = new EntityPickerProvider(c.BridgeConfiguration.Values);
                    AmpBridge valueBridge;

                    if (contextKeys.TryFetchOne(out valueBridge) && valueBridge.Value)
                    {
                        // The expression raises the counter by two and yields its old value. For
                        // example, with channelNo at 1 it returns 1 and leaves 3.
                        return new { OutputChannel = c, ChannelNo = (channelNo += 2) - 2 };
                    }
                }

                return new { OutputChannel = c, ChannelNo = channelNo++ };
            });

            // Every Create call runs while the policy is alive, because ToList forces the whole
            // output sequence before the using block ends and disposes the export.
            using (var apfPolicy = this._allPassFilterPolicy.CreateExport())
            {
                // The preset's name interpolates the source device and logical name using their
                // string forms.
                var preset = new DriveModuleLibraryPreset($"Device:{driveModule.SourceDevice}, {driveModule.LogicalName}")
                {
                    SerialNo = System.Guid.NewGuid(),
                    Authorisation = this.MakeAuthorisationInfo(driveModule),
                    InputChannel = this.CreateInputChannel(driveModule, presetName),
                    OutputChannels =
                        new System.Collections.ObjectModel.Collection<OutputDspConfig>(input
                            .Select(i => Create(i.OutputChannel, i.ChannelNo, apfPolicy.Value))
                            .ToList()),
                    SlotNumber = position
                };

                // The preset is complete here, so disposing the policy export on leaving the block
                // cannot affect any output channel.
                return preset;
            }
        }

        #region Authorisation

        /// <summary>
        /// Device password and repository id are fixed empty values. Only the account id comes from
        /// the module: it is the OEM brand id of the source device's info, so SourceDevice and
        /// DeviceInfo are dereferenced here.
        /// </summary>
        private AuthorisationInfo MakeAuthorisationInfo(DriveModule module)
        {
            return new AuthorisationInfo
            {
                DevicePassword = string.Empty,
                SourceRepositoryId = System.Guid.Empty,
                AccountId = module.SourceDevice.DeviceInfo.OemBrandId
            };
        }

        #endregion

        #region Input

        /// <summary>
        /// Casts the module's Input to IInputDspModel, so an input of any other type throws
        /// InvalidCastException. The FIR high shelf and high-pass sets are taken with First, which
        /// throws InvalidOperationException when none exists. All low-shelf and bell sets are
        /// collected in their order in EqCurveParameters.
        /// </summary>
        private InputDspConfig CreateInputChannel(DriveModule driveModule, string presetName)
        {
            var input = (IInputDspModel) driveModule.Input;

            // Only the first FirHighShelfEqParameters is read; any further ones are ignored.
            var inputHighPassEqValues =
                new EntityPickerProvider(
                    input.EqCurveParameters.OfType<FirHighShelfEqParameters>().First().Values);

            var highPassEq = new InputFirEqPoint
            {
                IsEnabled = inputHighPassEqValues.FetchOne<EqHighShelfFirEnableInput>().Value,
                Frequency = inputHighPassEqValues.FetchOne<EqHighShelfFirFrequencyInput>().Value,
                Gain = inputHighPassEqValues.FetchOne<EqHighShelfFirGainInput>().Value,
                IsEnabledHidden = inputHighPassEqValues.FetchOne<EqHighShelfFirHideEnableInput>().Value,
                IsFrequencyHidden = inputHighPassEqValues.FetchOne<EqHighShelfFirHideFrequencyInput>().Value,
                IsGainHidden = inputHighPassEqValues.FetchOne<EqHighShelfFirHideGainInput>().Value
            };

            // Each low shelf keeps its source Index as Id. An input with no low-shelf sets yields
            // an empty collection rather than null.
            var lowShelfs = new System.Collections.ObjectModel.Collection<ShelfEqPoint>();
            foreach (var lpfEq in input.EqCurveParameters.OfType<LowShelfEqParameters>())
            {
                var lowShelfSettings = new EntityPickerProvider(lpfEq.Values);

                lowShelfs.Add(new ShelfEqPoint
                {
                    Id = lpfEq.Index,
                    Frequency = lowShelfSettings.FetchOne<EqLowShelfFrequencyInput>().Value,
                    Gain = lowShelfSettings.FetchOne<EqLowShelfGainInput>().Value,
                    IsFrequencyHidden = lowShelfSettings.FetchOne<EqLowShelfHideFrequencyInput>().Value,
                    IsGainHidden = lowShelfSettings.FetchOne<EqLowShelfHideGainInput>().Value,
                    IsSlopeHidden = lowShelfSettings.FetchOne<EqLowShelfHideSlopeInput>().Value,
                    Slope = lowShelfSettings.FetchOne<EqLowShelfSlopeInput>().Value
                });
            }

            // The input high-pass uses the Hpf value types, which Create also reads for the output
            // crossover high-pass.
            var highPassEqValues =
                new EntityPickerProvider(
                    input.EqCurveParameters.OfType<InputHighPassEqParameters>().First().Values);

            var highPass = new InputHighPassEqPointConfig
            {
                Frequency = highPassEqValues.FetchOne<HpfFrequency>().Value,
                FilterShape = highPassEqValues.FetchOne<HpfShape>().Value,
                IsFilterShapeHidden = highPassEqValues.FetchOne<HpfHideShape>().Value,
                IsFrequencyHidden = highPassEqValues.FetchOne<HpfHideFrequency>().Value
            };

            // Bells keep their source Index and can number zero or more; unlike output bells, no
            // all-pass flag is set here.
            var bells = new System.Collections.ObjectModel.Collection<BellEqConfigPointConfig>();
            foreach (var eqBells in input.EqCurveParameters.OfType<BellEqParameters>())
            {
                var bell = new EntityPickerProvider(eqBells.Values);

                bells.Add(new BellEqConfigPointConfig
                {
                    Index = eqBells.Index,
                    Frequency = bell.FetchOne<BellFrequencyInput>().Value,
                    Gain = bell.FetchOne<BellGainInput>().Value,
                    Width = bell.FetchOne<BellWidthInput>().Value,
                    IsFrequencyHidden = bell.FetchOne<BellHideFrequency>().Value,
                    IsGainHidden = bell.FetchOne<BellHideGain>().Value,
                    IsWidthHidden = bell.FetchOne<BellHideWidth>().Value
                });
            }

            // Casts Input again, this time to read the channel-level values rather than an EQ
            // parameter set.
            var inputValues = new EntityPickerProvider(((IInputDspModel) driveModule.Input).Values);

            // A null, empty or whitespace-only path is replaced by presetName, which is itself
            // null when Parse was called without it. For example, a path of spaces with presetName
            // Main gives the Name Main.
            var bandInfoPath = inputValues.FetchOne<BandInfoPath>().Value;
            if (string.IsNullOrWhiteSpace(bandInfoPath))
            {
                bandInfoPath = presetName;
            }

            var dspConfig = new InputDspConfig
            {
                Name = bandInfoPath,
                Delay = inputValues.FetchOne<InputDelayTime>().Value,
                Gain = inputValues.FetchOne<InputGain>().Value,
                Polarity = inputValues.FetchOne<InputPolarity>().Value,
                IsDelayHidden = inputValues.FetchOne<InputHideDelay>().Value,
                IsGainHidden = inputValues.FetchOne<InputHideGain>().Value,
                IsPolarityHidden = inputValues.FetchOne<InputHidePolarity>().Value,
                IsMuted = inputValues.FetchOne<InputMute>().Value,
                Eq = new InputDspEqConfig
                {
                    FirHighShelf = highPassEq,
                    LowShelfs = lowShelfs,
                    HighPass = highPass,
                    Bells = bells
                }
            };

            return dspConfig;
        }

        #endregion

        #region Output

        /// <summary>
        /// Builds one output channel's config. channelNo comes from Parse's numbering, and
        /// apfPolicy is the export shared by every output of one Parse call. Bell, high-shelf,
        /// low-shelf and FIR sets are all collected. Only the first crossover high-pass and
        /// low-pass sets are used, and First throws if either is missing.
        /// </summary>
        private OutputDspConfig Create(IOutputDspModel channel, int channelNo, IAllPassFilterPolicyProvider apfPolicy)
        {
            var bellPoints = new System.Collections.ObjectModel.Collection<BellEqConfigPointConfig>();
            foreach (var eqBells in channel.EqCurveParameters.OfType<BellEqParameters>())
            {
                var bell = new EntityPickerProvider(eqBells.Values);

                var index = eqBells.Index;
                var frequency = bell.FetchOne<BellFrequencyOutput>().Value;
                var width = bell.FetchOne<BellWidthOutput>().Value;
                var isFrequencyHidden = bell.FetchOne<BellHideFrequency>().Value;
                var isWidthHidden = bell.FetchOne<BellHideWidth>().Value;

                var gain = bell.FetchOne<BellGainOutput>().Value;
                // The all-pass flag is not read from the values; the policy derives it from the
                // bell's gain.
                var isAllPassFilterOn = apfPolicy.IsActivated(gain);
                var isGainHidden = bell.FetchOne<BellHideGain>().Value;

                var b = new BellEqConfigPointConfig
                {
                    Index = index,
                    IsAllPassFilterOn = isAllPassFilterOn,

                    Frequency = frequency,
                    Gain = gain,
                    Width = width,
                    IsFrequencyHidden = isFrequencyHidden,
                    IsGainHidden = isGainHidden,
                    IsWidthHidden = isWidthHidden
                };

                bellPoints.Add(b);
            }

            // High shelves keep their source Index as Id and are read with the output-specific
            // value types.
            var hsPoints = new System.Collections.ObjectModel.Collection<ShelfEqPoint>();
            foreach (var eqShelfs in channel.EqCurveParameters.OfType<HighShelfEqParameters>())
            {
                var hs = new EntityPickerProvider(eqShelfs.Values);
                hsPoints.Add(new ShelfEqPoint
                {
                    Id = eqShelfs.Index,

                    Frequency = hs.FetchOne<EqHighShelfFrequencyOutput>().Value,
                    Gain = hs.FetchOne<EqHighShelfGainOutput>().Value,
                    Slope = hs.FetchOne<EqHighShelfSlopeOutput>().Value,
                    IsFrequencyHidden = hs.FetchOne<EqHighShelfHideFrequencyOutput>().Value,
                    IsGainHidden = hs.FetchOne<EqHighShelfHideGainOutput>().Value,
                    IsSlopeHidden = hs.FetchOne<EqHighShelfHideSlopeOutput>().Value
                });
            }

            // Low shelves here use the output value types, unlike the input low shelves built in
            // CreateInputChannel.
            var lsPoints = new System.Collections.ObjectModel.Collection<ShelfEqPoint>();
            foreach (var lowShelfParameters in channel.EqCurveParameters.OfType<LowShelfEqParameters>())
            {
                var ls = new EntityPickerProvider(lowShelfParameters.Values);
                lsPoints.Add(new ShelfEqPoint
                {
                    Id = lowShelfParameters.Index,
                    Frequency = ls.FetchOne<EqLowShelfFrequencyOutput>().Value,
                    Gain = ls.FetchOne<EqLowShelfGainOutput>().Value,
                    Slope = ls.FetchOne<EqLowShelfSlopeOutput>().Value,
                    IsFrequencyHidden = ls.FetchOne<EqLowShelfHideFrequencyOutput>().Value,
                    IsGainHidden = ls.FetchOne<EqLowShelfHideGainOutput>().Value,
                    IsSlopeHidden = ls.FetchOne<EqLowShelfHideSlopeOutput>().Value
                });
            }

            // One FIR point is added per OutputFirEqParameters, carrying its file name, taps,
            // latency and length as read.
            var firPoints = new System.Collections.ObjectModel.Collection<OutputFirEqPoint>();
            foreach (var outputFirEq in channel.EqCurveParameters.OfType<OutputFirEqParameters>())
            {
                var firParameter = new EntityPickerProvider(outputFirEq.Values);
                firPoints.Add(new OutputFirEqPoint
                {
                    Index = outputFirEq.Index,
                    FileName = firParameter.FetchOne<FirName>().Value,
                    IsEnabled = firParameter.FetchOne<FirEnable>().Value,
                    Taps = firParameter.FetchOne<FirData>().Value,
                    IsFirHidden = firParameter.FetchOne<FirHide>().Value,
                    Latency = firParameter.FetchOne<FirLatency>().Value,
                    Length = firParameter.FetchOne<FirLength>().Value
                });
            }

            // The crossover high-pass reuses the Hpf value types that the input high-pass uses,
            // read from this output's own parameter set.
            var xoverHighPassParameters =
                new EntityPickerProvider(
                    channel.EqCurveParameters.OfType<XOverHighPassEqParameters>().First().Values);

            var highPassEq = new XOverPassConfig
            {
                FilterShape = xoverHighPassParameters.FetchOne<HpfShape>().Value,
                IsFilterShapeHidden = xoverHighPassParameters.FetchOne<HpfHideShape>().Value,
                Frequency = xoverHighPassParameters.FetchOne<HpfFrequency>().Value,
                IsFrequencyHidden = xoverHighPassParameters.FetchOne<HpfHideFrequency>().Value
            };

            // The crossover low-pass mirrors the high-pass but reads the Lpf value types.
            var xoverLowPassParameters =
                new EntityPickerProvider(
                    channel.EqCurveParameters.OfType<XOverLowPassEqParameters>().First().Values);

            var lowPassEq = new XOverPassConfig
            {
                FilterShape = xoverLowPassParameters.FetchOne<LpfShape>().Value,
                IsFilterShapeHidden = xoverLowPassParameters.FetchOne<LpfHideShape>().Value,
                Frequency = xoverLowPassParameters.FetchOne<LpfFrequency>().Value,
                IsFrequencyHidden = xoverLowPassParameters.FetchOne<LpfHideFrequency>().Value
            };

            // All three limiter configs below read from the channel's LimiterValues, except the
            // XMax fallback.
            var limiters = new EntityPickerProvider(channel.LimiterValues);

            // Every thermal limiter value is read with FetchOne; unlike the VX threshold and XMax
            // settings, none has a fallback.
            var tMaxLimiter = new TMaxLimiterConfig
            {
                Attack = limiters.FetchOne<LimitThermalAttackTime>().Value,
                Release = limiters.FetchOne<LimitThermalReleaseTime>().Value,
                IsAttackHidden = limiters.FetchOne<LimitHideThermalAttack>().Value,
                IsReleaseHidden = limiters.FetchOne<LimitHideThermalRelease>().Value,
                IsThresholdHidden = limiters.FetchOne<LimitHideThermalThreshold>().Value,
                Threshold = limiters.FetchOne<LimitThermalThreshold>().Value
            };

            // A LimitThresholdVolts value takes precedence and pairs with its own hide flag.
            // Without it, LimitThreshold1 and LimitHideThreshold are used instead.
            double vxLimiterThreshold;
            int vxLimiterIsThresholdHidden;

            {
                LimitThresholdVolts limitThreshold;
                if (limiters.TryFetchOne(out limitThreshold))
                {
                    vxLimiterThreshold = limitThreshold.Value;
                    vxLimiterIsThresholdHidden = limiters.FetchOne<LimitHideThresholdVolts>().Value;
                }
                else
                {
                    vxLimiterThreshold = limiters.FetchOne<LimitThreshold1>().Value;
                    vxLimiterIsThresholdHidden = limiters.FetchOne<LimitHideThreshold>().Value;
                }
            }

            // The VX mode hide flag stays 0 when the limiter values contain no
            // LimitHideExcursionMode.
            var isVxModeHidden = 0;

            {
                LimitHideExcursionMode hideExcursionMode;
                if (limiters.TryFetchOne(out hideExcursionMode))
                {
                    isVxModeHidden = hideExcursionMode.Value;
                }
            }

            // The second-band threshold and overshoot always come from LimitThreshold2 and
            // LimitHeadroom2, whichever source supplied the first threshold.
            var vxLimiter = new VxLimiterConfig
            {
                IsVxMode = limiters.FetchOne<LimitTwinMode>().Value,
                IsVxModeHidden = isVxModeHidden,
                Threshold = vxLimiterThreshold,
                IsThresholdHidden = vxLimiterIsThresholdHidden,
                Overshoot = limiters.FetchOne<LimitHeadroom1>().Value,
                IsOvershootHidden = limiters.FetchOne<LimitHideHeadroom1>().Value,
                VxFrequency = limiters.FetchOne<LimitSplitFrequency>().Value,
                IsVxFrequencyHidden = limiters.FetchOne<LimitHideSplitFrequency>().Value,
                ThresholdHi = limiters.FetchOne<LimitThreshold2>().Value,
                IsThresholdHiHidden = limiters.FetchOne<LimitHideThreshold2>().Value,
                OvershootHi = limiters.FetchOne<LimitHeadroom2>().Value,
                IsOvershootHiHidden = limiters.FetchOne<LimitHideHeadroom2>().Value
            };

            // Amp gain is looked up among all entities of the channel's parent, not among the
            // channel's own values like the other settings in this method.
            var entityPickerProvider = new EntityPickerProvider(channel.Parent.AllEntities);

            var ampGain = new AscAmpGainConfig
            {
                AmpGain = entityPickerProvider.TryFetchOne<AmpGain>().Value
            };

            // When the channel has LimitExcursionThreshold, all six XMax values come from its
            // limiter values. Otherwise all six come from the device defaults.
            XMaxLimiterConfig xMaxLimiter;
            {
                LimitExcursionThreshold excursionThreshold;
                if (limiters.TryFetchOne(out excursionThreshold))
                {
                    xMaxLimiter = new XMaxLimiterConfig
                    {
                        Threshold = excursionThreshold.Value,
                        IsThresholdHidden = limiters.FetchOne<LimitHideExcursionThreshold>().Value,
                        Frequency = limiters.FetchOne<LimitExcursionFrequency>().Value,
                        IsFrequencyHidden = limiters.FetchOne<LimitHideExcursionFrequency>().Value,
                        MinFrequency = limiters.FetchOne<LimitExcursionMinFrequency>().Value,
                        IsMinFrequencyHidden = limiters.FetchOne<LimitHideExcursionMinFrequency>().Value
                    };
                }
                else
                {
                    // Defaults are fetched only in this branch, once for each output channel that
                    // lacks the excursion threshold.
                    var defaultValues = this._defaultDeviceValues.FetchDefault();

                    xMaxLimiter = new XMaxLimiterConfig
                    {
                        Threshold = defaultValues.GetFirst<LimitExcursionThreshold>().Value,
                        IsThresholdHidden = defaultValues.GetFirst<LimitHideExcursionThreshold>().Value,
                        Frequency = defaultValues.GetFirst<LimitExcursionFrequency>().Value,
                        IsFrequencyHidden = defaultValues.GetFirst<LimitHideExcursionFrequency>().Value,
                        MinFrequency = defaultValues.GetFirst<LimitExcursionMinFrequency>().Value,
                        IsMinFrequencyHidden = defaultValues.GetFirst<LimitHideExcursionMinFrequency>().Value
                    };
                }
            }

            // Delay, gain, mute, polarity, OEM values, hide flags and the component number come
            // from the channel's own Values.
            var outputValues = new EntityPickerProvider(channel.Values);

            // ComponentNameIndex casts the fetched InfoComponentNumber value to int; the Name
            // comes from the resolver instead.
            var dspConfig = new OutputDspConfig
            {
                ChannelNo = channelNo,
                Delay = outputValues.FetchOne<OutputDelayTime>().Value,
                Gain = outputValues.FetchOne<OutputGain>().Value,
                IsMuted = outputValues.FetchOne<OutputMute>().Value,
                Polarity = outputValues.FetchOne<OutputPolarity>().Value,
                OemDelay = outputValues.FetchOne<OutputOemDelay>().Value,
                OemGain = outputValues.FetchOne<OutputOemGain>().Value,
                IsDelayHidden = outputValues.FetchOne<OutputHideDelay>().Value,
                IsGainHidden = outputValues.FetchOne<OutputHideGain>().Value,
                IsPolarityHidden = outputValues.FetchOne<OutputHidePolarity>().Value,
                Name = this._componentNameResolverProvider.ResolveName(channel),
                Eq = new OutputDspEqConfig
                {
                    BellEqPoints = bellPoints,
                    HighShelfsPoints = hsPoints,
                    LowShelfs = lsPoints,
                    OutputFirPoints = firPoints
                },
                XOver = new OutputDspXOverConfig
                {
                    HighPass = highPassEq,
                    LowPass = lowPassEq,
                    TMaxLimiter = tMaxLimiter,
                    VxLimiter = vxLimiter,
                    XMaxLimiter = xMaxLimiter,
                    AscAmpGain = ampGain
                },
                ComponentNameIndex = (int) outputValues.FetchOne<InfoComponentNumber>().Value
            };

            return dspConfig;
        }

        #endregion
    }
}
