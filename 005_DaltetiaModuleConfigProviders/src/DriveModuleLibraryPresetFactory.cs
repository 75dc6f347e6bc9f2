/*
 * Turns an in-memory DriveModule into a library preset that can be stored. Parse checks the
 * module, numbers the output channels so that a bridged output takes two numbers, and opens an
 * all-pass filter policy that stays alive while the preset is built. Parse then builds the input
 * side through CreateInputChannel and each output through Create. Both helpers read typed entities
 * out of each parameter group with EntityPickerProvider. Required values use FetchOne; optional
 * ones use TryFetchOne and fall back to fixed values, zero or device defaults when the entity is
 * absent.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Data;

namespace Daltetia.ModuleConfig.Providers
{
    /// <summary>
    /// MEF exports this class under the converter factory interface, and the NonShared policy gives
    /// each importer its own instance.
    /// </summary>
    [Export(typeof(IDriveModuleToLibraryPresetConverterFactory))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    sealed class DriveModuleLibraryPresetFactory
        : IDriveModuleToLibraryPresetConverterFactory
    {
        /// <summary>
        /// An export factory rather than a plain policy, so that each Parse call creates its own
        /// policy and disposes it when the call ends.
        /// </summary>
        readonly ExportFactory<IAllPassFilterPolicyProvider> _allPassFilterPolicy;

        /// <summary>
        /// Consulted only for an output whose limiter values lack an excursion threshold; it then
        /// supplies all six XMax limiter values.
        /// </summary>
        readonly IDefaultDeviceValuesProvider _defaultDeviceValues;

        /// <summary>
        /// Supplies the Name of every output channel built in Create.
        /// </summary>
        readonly ComponentNameResolverProvider _componentNameResolverProvider;


        /// <summary>
        /// MEF builds the part through this constructor and passes in the three imports.
        /// </summary>
        [ImportingConstructor]
        public DriveModuleLibraryPresetFactory(
            ExportFactory<IAllPassFilterPolicyProvider> allPassFilterPolicy,
            IDefaultDeviceValuesProvider defaultDeviceValues, 
            ComponentNameResolverProvider componentNameResolverProvider
        )
        {
            // The constructor only stores the dependencies; each one is first used inside Parse or
            // one of its helpers.
            this._allPassFilterPolicy = allPassFilterPolicy;
            this._defaultDeviceValues = defaultDeviceValues;
            this._componentNameResolverProvider = componentNameResolverProvider;
        }

        /// <summary>
        /// メモリ上のドライブモジュールを資材化データにする
        /// </summary>
        /// <param name="driveModule"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        public IDriveModuleLibraryPreset Parse(DriveModule driveModule, int position = 0, string presetName = null/* モジュールプリセットに含まれない名前をつけたい時 */)
        {
            // A null module, input or output list throws ArgumentNullException, and an empty
            // output list throws ArgumentException; the parameter name is joined with hyphens, for
            // example "driveModule-Outputs".
            if (driveModule == null) throw new ArgumentNullException(nameof(driveModule));
            if (driveModule.Input == null) throw new ArgumentNullException(string.Join("-", nameof(driveModule), nameof(driveModule.Input)));
            if (driveModule.Outputs == null) throw new ArgumentNullException(string.Join("-", nameof(driveModule), nameof(driveModule.Outputs)));
            if (!(driveModule.Outputs.Any())) throw new ArgumentException(string.Join("-", nameof(driveModule), nameof( driveModule.Outputs)));

            // The Select lambda below captures and changes this counter, and Select is lazy, so
            // numbers are only handed out when the sequence is enumerated (the ToList inside the
            // using block). The sequence must be enumerated exactly once, because a second pass
            // would keep counting from where the first one stopped.
            var channelNo = 0;
            // ブリッジ状態の可能性を調べてチャンネル番号を決め、チャンネルとともに次に進める
            var driveModuleChannelInfos = driveModule.Outputs.Select(c =>
                {
                    // An output counts as bridged only if its bridge configuration is enabled, an
                    // AmpBridge entity is present and that entity is true; any other case falls
                    // through to the single-channel path.
                    if (c.BridgeConfiguration.IsEnabled)
                    {
                        var entities = new EntityPickerProvider(c.BridgeConfiguration.Values);
                        AmpBridge apBridge;
                        // A missing AmpBridge entity makes TryFetchOne return false, so the output
                        // is numbered as a single channel.
                        if (entities.TryFetchOne(out apBridge))
                        {
                            if (apBridge.Value)
                            {
                                // A bridged output takes the current value and advances the
                                // counter by two.
                                return new
                                {
                                    OutputChannel = c,
                                    ChannelNo = (channelNo += 2) - 2
                                };
                            }
                        }
                    }
                    // A single channel takes the current number and advances the counter by one.
                    // For outputs [plain, bridged, plain] the numbers are 0, then 1 (the counter
                    // jumps to 3), then 3.
                    return new
                    {
                        OutputChannel = c,
                        ChannelNo = channelNo++
                    };
                }
            );

            // フィルタポリシーを生成しその存在中に
            using (var apfPolicy = _allPassFilterPolicy.CreateExport())
            {
                // The preset name is built from the source device's string form and the logical
                // name. SerialNo is a new Guid on every call, so parsing the same module twice
                // gives two different serial numbers. Id is left unset here.
                var preset = new DriveModuleLibraryPreset(
                    $"Device:{driveModule.SourceDevice}, {driveModule.LogicalName}"
                )
                {
                    SerialNo = Guid.NewGuid(),
                    Authorisation = MakeAuthorisationInfo(driveModule),
                    InputChannel = CreateInputChannel(driveModule, presetName),
                    OutputChannels = new System.Collections.ObjectModel.Collection<OutputDspConfig>( // ブリッジは2チャンネルを占有するので, ブリッジ状態にあれば予めチャンネルを進めておく                        
                        driveModuleChannelInfos.Select(i => Create(i.OutputChannel, i.ChannelNo, apfPolicy.Value)).ToList()
                    ),
                    SlotNumber = position
                };
                // ToList in the initializer has already run Create for every output while
                // apfPolicy was alive; leaving the using block through this return disposes the
                // policy export.
                return preset;
            }
        }

        

        /// <summary>
        /// 認証情報のモデル生成
        /// 設定先機器についてデバイスパスワード, 対象リポジトリ(Repository, For Repository MC)
        /// </summary>
        /// <returns></returns>
        AuthorisationInfo MakeAuthorisationInfo(DriveModule module)
        {
            // The password is empty, the repository id is Guid.Empty, and the account comes from
            // the source device's OEM brand id. The recovery provider compares this AccountId with
            // its connection's account id before it saves.
            return new AuthorisationInfo
            {
                DevicePassword = string.Empty,
                SourceRepositoryId = Guid.Empty,
                AccountId = module.SourceDevice.DeviceInfo.OemBrandId
            };
        }


        /// <summary>
        /// 入力チャンネルを生成しまとめる
        /// </summary>
        /// <param name="driveModule"></param>
        /// <returns></returns>
        InputDspConfig CreateInputChannel(DriveModule driveModule, string presetName)
        {
            // Cast to IInputDspModel, which gives access to the EQ curve groups; an input that
            // does not implement the interface throws InvalidCastException.
            var eqCurveParameters = (IInputDspModel)driveModule.Input;

            // Input FIR EQ
            var firHighShelfParam = eqCurveParameters.EqCurveParameters.OfType<FirHighShelfEqParameters>().First() as EntityGroupBase;
            // Exactly one FIR high-shelf group is expected: First() throws when there is none, and
            // any further groups are ignored.
            var firHighShelfParamEntities = new EntityPickerProvider(firHighShelfParam.Values);
            var inputFirPoint = new InputFirEqPoint {
                IsEnabled =  firHighShelfParamEntities.FetchOne<EqHighShelfFirEnableInput>().Value,
                Frequency = firHighShelfParamEntities.FetchOne<EqHighShelfFirFrequencyInput>().Value,
                Gain = firHighShelfParamEntities.FetchOne<EqHighShelfFirGainInput>().Value,
                IsEnabledHidden = firHighShelfParamEntities.FetchOne<EqHighShelfFirHideEnableInput>().Value,
                IsFrequencyHidden = firHighShelfParamEntities.FetchOne<EqHighShelfFirHideFrequencyInput>().Value,
                IsGainHidden = firHighShelfParamEntities.FetchOne<EqHighShelfFirHideGainInput>().Value
            };            
            
            // Input LowShelfs
            var lowShelfParams = eqCurveParameters.EqCurveParameters.OfType<LowShelfEqParameters>();
            // Low shelves may number zero or more; they keep the order of EqCurveParameters and
            // take their Id from the group's Index.
            var shelfPoints = new System.Collections.ObjectModel.Collection<ShelfEqPoint>();
            foreach (var lowShelfParam in lowShelfParams)
            {
                // Each shelf group gets its own picker, so its entity types are looked up only
                // within that group's values.
                var lowShelfParamEntities = new EntityPickerProvider(lowShelfParam.Values);
                shelfPoints.Add(new ShelfEqPoint
                {
                    Id = lowShelfParam.Index,
                    Frequency = lowShelfParamEntities.FetchOne<EqLowShelfFrequencyInput>().Value,
                    Gain = lowShelfParamEntities.FetchOne<EqLowShelfGainInput>().Value,
                    IsFrequencyHidden = lowShelfParamEntities.FetchOne<EqLowShelfHideFrequencyInput>().Value,
                    IsGainHidden = lowShelfParamEntities.FetchOne<EqLowShelfHideGainInput>().Value,
                    IsSlopeHidden = lowShelfParamEntities.FetchOne<EqLowShelfHideSlopeInput>().Value,
                    Slope = lowShelfParamEntities.FetchOne<EqLowShelfSlopeInput>().Value
                });
                
            }
            
            // Input HPF
            var hpfParam = eqCurveParameters.EqCurveParameters.OfType<InputHighPassEqParameters>().First() as EntityGroupBase;
            // The input high-pass filter is also a single required group; it is read with the same
            // Hpf entity types that the output crossover high-pass uses.
            var hpfParamEntities = new EntityPickerProvider(hpfParam.Values);
            var inputHpfPoint = new InputHighPassEqPointConfig
            {                                                                
                Frequency = hpfParamEntities.FetchOne<HpfFrequency>().Value,
                FilterShape = hpfParamEntities.FetchOne<HpfShape>().Value,
                IsFilterShapeHidden = hpfParamEntities.FetchOne<HpfHideShape>().Value,
                IsFrequencyHidden = hpfParamEntities.FetchOne<HpfHideFrequency>().Value
            };
            

            // Input Bells
            var bellParams = eqCurveParameters.EqCurveParameters.OfType<BellEqParameters>();
            // Input bells, like the low shelves, may number zero or more; each one takes its Index
            // from its group, and unlike output bells it carries no all-pass flag.
            var bellPointConfigs = new System.Collections.ObjectModel.Collection<BellEqConfigPointConfig>();
            foreach (var bellParam in bellParams)
            {
                var bellParamEntities = new EntityPickerProvider(bellParam.Values);                
                bellPointConfigs.Add(new BellEqConfigPointConfig
                {
                    Index = bellParam.Index,
                    Frequency = bellParamEntities.FetchOne<BellFrequencyInput>().Value,
                    Gain = bellParamEntities.FetchOne<BellGainInput>().Value,
                    Width = bellParamEntities.FetchOne<BellWidthInput>().Value,
                    IsFrequencyHidden = bellParamEntities.FetchOne<BellHideFrequency>().Value,
                    IsGainHidden = bellParamEntities.FetchOne<BellHideGain>().Value,
                    IsWidthHidden = bellParamEntities.FetchOne<BellHideWidth>().Value
                });
            }

            // Delay, gain, polarity, mute and the band path come from the input model's own
            // Values, not from any EQ group.
            var dimension = new EntityPickerProvider(eqCurveParameters.Values);
            var bandInfoPath = dimension.FetchOne<BandInfoPath>().Value;

            // バンド名の選択肢は、入力信号のパス情報か、プリセット名の2項目がある
            if (string.IsNullOrWhiteSpace(bandInfoPath))
            {
                // A null, empty or whitespace path is replaced by presetName. That parameter
                // defaults to null, so Name can end up null when neither is given.
                bandInfoPath = presetName;
            }

            // Each IsXHidden value is copied unchanged next to the setting it goes with, and the
            // four EQ parts built above are grouped under Eq.
            var input = new InputDspConfig
            {
                Name = bandInfoPath,
                Delay = dimension.FetchOne<InputDelayTime>().Value,
                Gain = dimension.FetchOne<InputGain>().Value,
                Polarity = dimension.FetchOne<InputPolarity>().Value,                
                IsDelayHidden = dimension.FetchOne<InputHideDelay>().Value,
                IsGainHidden = dimension.FetchOne<InputHideGain>().Value,
                IsPolarityHidden = dimension.FetchOne<InputHidePolarity>().Value,
                IsMuted = dimension.FetchOne<InputMute>().Value,
                Eq = new InputDspEqConfig
                {
                    FirHighShelf = inputFirPoint,
                    LowShelfs = shelfPoints,
                    HighPass = inputHpfPoint,
                    Bells = bellPointConfigs
                }
            };

            // The returned config holds the collections built above; nothing else keeps a
            // reference to them.
            return input;
        }

        /// <summary>
        /// 出力チャンネルを生成しまとめる
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        OutputDspConfig Create(IOutputDspModel channel, int channelNo, IAllPassFilterPolicyProvider apfPolicy)
        {
            // OUTPUT CAHNNEL EQ ================================================
            var bellPointConfigs = new System.Collections.ObjectModel.Collection<BellEqConfigPointConfig>();
            // Output bells read the Output variants of the frequency, width and gain entities but
            // share the hide-flag entity types with input bells.
            foreach (var bellParam in channel.EqCurveParameters.OfType<BellEqParameters>())
            {
                var bellParamEntities = new EntityPickerProvider(bellParam.Values);
                var id = bellParam.Index;
                var frequency = bellParamEntities.FetchOne<BellFrequencyOutput>().Value;
                var width = bellParamEntities.FetchOne<BellWidthOutput>().Value;
                var isFrequencyHidden = bellParamEntities.FetchOne<BellHideFrequency>().Value;
                var isWidthHidden = bellParamEntities.FetchOne<BellHideWidth>().Value;
                var gain = bellParamEntities.FetchOne<BellGainOutput>().Value;
                // Only the bell's gain decides whether the all-pass filter is on; the policy
                // supplied by Parse makes that decision.
                var isAllPassFilterOn = apfPolicy.IsActivated(gain);
                var isGainHidden = bellParamEntities.FetchOne<BellHideGain>().Value;                

                var bellPoint = new BellEqConfigPointConfig
                {
                    Index = id,
                    IsAllPassFilterOn = isAllPassFilterOn,
                    Frequency = frequency,
                    Gain = gain,
                    Width = width,
                    IsFrequencyHidden = isFrequencyHidden,
                    IsGainHidden = isGainHidden,
                    IsWidthHidden = isWidthHidden
                };
                // Bells are added in the order of EqCurveParameters, so the collection follows the
                // source group order and not the Index values.
                bellPointConfigs.Add(bellPoint);
            }

            var highShelfPoints = new System.Collections.ObjectModel.Collection<ShelfEqPoint>();
            // High shelves are optional and may repeat; each takes its Id from the group's Index.
            foreach (var highShelfParam in channel.EqCurveParameters.OfType<HighShelfEqParameters>())
            {
                var highShelfParamEntities = new EntityPickerProvider(highShelfParam.Values);
                highShelfPoints.Add(new ShelfEqPoint
                {
                    Id = highShelfParam.Index,
                    Frequency = highShelfParamEntities.FetchOne<EqHighShelfFrequencyOutput>().Value,
                    Gain = highShelfParamEntities.FetchOne<EqHighShelfGainOutput>().Value,
                    Slope = highShelfParamEntities.FetchOne<EqHighShelfSlopeOutput>().Value,                    
                    IsFrequencyHidden = highShelfParamEntities.FetchOne<EqHighShelfHideFrequencyOutput>().Value,
                    IsGainHidden = highShelfParamEntities.FetchOne<EqHighShelfHideGainOutput>().Value,
                    IsSlopeHidden = highShelfParamEntities.FetchOne<EqHighShelfHideSlopeOutput>().Value
                });

            }

            var lowShelfPoints = new System.Collections.ObjectModel.Collection<ShelfEqPoint>();
            // Output low shelves use the Output entity types, unlike the Input variants read in
            // CreateInputChannel.
            foreach (var lowShelfParam in channel.EqCurveParameters.OfType<LowShelfEqParameters>())
            {
                var lowShelfParamEntities = new EntityPickerProvider(lowShelfParam.Values);
                lowShelfPoints.Add(new ShelfEqPoint
                {
                    Id = lowShelfParam.Index,
                    Frequency = lowShelfParamEntities.FetchOne<EqLowShelfFrequencyOutput>().Value,
                    Gain = lowShelfParamEntities.FetchOne<EqLowShelfGainOutput>().Value,
                    Slope = lowShelfParamEntities.FetchOne<EqLowShelfSlopeOutput>().Value,
                    IsFrequencyHidden = lowShelfParamEntities.FetchOne<EqLowShelfHideFrequencyOutput>().Value,
                    IsGainHidden = lowShelfParamEntities.FetchOne<EqLowShelfHideGainOutput>().Value,
                    IsSlopeHidden = lowShelfParamEntities.FetchOne<EqLowShelfHideSlopeOutput>().Value
                });

            }

            var firPoints = new System.Collections.ObjectModel.Collection<OutputFirEqPoint>();
            // FIR points are optional and may repeat; each carries a file name, the tap data,
            // latency and length, and is added in group order.
            foreach (var firParam in channel.EqCurveParameters.OfType<OutputFirEqParameters>())
            {
                var firParamEntities = new EntityPickerProvider(firParam.Values);
                firPoints.Add(new OutputFirEqPoint
                {
                    Index = firParam.Index,
                    FileName = firParamEntities.FetchOne<FirName>().Value,
                    IsEnabled = firParamEntities.FetchOne<FirEnable>().Value,
                    Taps = firParamEntities.FetchOne<FirData>().Value,
                    IsFirHidden = firParamEntities.FetchOne<FirHide>().Value,
                    Latency = firParamEntities.FetchOne<FirLatency>().Value,
                    Length = firParamEntities.FetchOne<FirLength>().Value
                });
            }


            // OUTPUT DSP XOVER ================================================
            var highPassParam = channel.EqCurveParameters.OfType<XOverHighPassEqParameters>().First() as EntityGroupBase;
            // The crossover high-pass group is required: First() throws when it is missing, and
            // only the first such group is read.
            var highPassEntities = new EntityPickerProvider(highPassParam.Values);
            var xOverHighPass = new XOverPassConfig
            {
                FilterShape = highPassEntities.FetchOne<HpfShape>().Value,
                IsFilterShapeHidden = highPassEntities.FetchOne<HpfHideShape>().Value,
                Frequency = highPassEntities.FetchOne<HpfFrequency>().Value,                
                IsFrequencyHidden = highPassEntities.FetchOne<HpfHideFrequency>().Value
            };

            // The crossover low-pass group is required in the same way and is read with the Lpf
            // entity types.
            var lowPassParam = channel.EqCurveParameters.OfType<XOverLowPassEqParameters>().First() as EntityGroupBase;

            var lowPassEntities = new EntityPickerProvider(lowPassParam.Values);

            var xOverLowPass = new XOverPassConfig {
                FilterShape = lowPassEntities.FetchOne<LpfShape>().Value,
                IsFilterShapeHidden = lowPassEntities.FetchOne<LpfHideShape>().Value,
                Frequency = lowPassEntities.FetchOne<LpfFrequency>().Value,                
                IsFrequencyHidden = lowPassEntities.FetchOne<LpfHideFrequency>().Value
            };             

            // OUTPUT DSP LIMITER ================================================

            var limiters = new EntityPickerProvider(channel.LimiterValues);
            // These four values feed the VxLimiter; the if/else below sets all four on both
            // branches, so the defaults here are never used.
            var xFrequency = default(double);
            var xIsFrequencyHidden = default(int);
            var ascThreshold = default(double);
            var ascIsThresholdHidden = default(int);
            
            // Every thermal limiter value is read with FetchOne and has no fallback.
            var tmaxLimiter = new TMaxLimiterConfig
            {
                Attack = limiters.FetchOne<LimitThermalAttackTime>().Value,
                Release = limiters.FetchOne<LimitThermalReleaseTime>().Value,
                IsAttackHidden = limiters.FetchOne<LimitHideThermalAttack>().Value,
                IsReleaseHidden = limiters.FetchOne<LimitHideThermalRelease>().Value,
                IsThresholdHidden = limiters.FetchOne<LimitHideThermalThreshold>().Value,
                Threshold = limiters.FetchOne<LimitThermalThreshold>().Value
            };

            // When LimitThresholdVolts is present, its value and hide flag become
            // VxLimiter.Threshold (despite the local's name xFrequency), and ThresholdAsc is fixed
            // at 20 and shown.
            if (limiters.TryFetchOne<LimitThresholdVolts>(out LimitThresholdVolts limitThresholdVolts))
            {
                xFrequency = limitThresholdVolts.Value;                
                xIsFrequencyHidden = limiters.FetchOne<LimitHideThresholdVolts>().Value;
                ascThreshold = 20;
                ascIsThresholdHidden = 0;
            }
            else            // 旧仕様のソース                                
            {
                // Without LimitThresholdVolts, Threshold is fixed at 201 and shown, and
                // ThresholdAsc comes from LimitThreshold1 and its hide flag.
                xFrequency = 201;
                xIsFrequencyHidden = 0;
                ascThreshold = limiters.FetchOne<LimitThreshold1>().Value;
                ascIsThresholdHidden = limiters.FetchOne<LimitHideThreshold>().Value;
            }

            // Stays 0 when the source has no LimitHideExcursionMode entity, so IsVxModeHidden is
            // then 0.
            var hideExcursionMode = default(int);

            // 2018年からXMAX制御が始まる
            if (limiters.TryFetchOne<LimitHideExcursionMode>(out LimitHideExcursionMode limitHideExcursionMode))
            {
                hideExcursionMode = limitHideExcursionMode.Value;
            }
            
            // All VxLimiter values other than the four chosen above and the excursion-mode flag
            // are required reads from the limiter values.
            var vxLimiter = new VxLimiterConfig
            {
                IsVxMode = limiters.FetchOne<LimitTwinMode>().Value,
                IsVxModeHidden = hideExcursionMode, 

                Threshold = xFrequency,
                IsThresholdHidden = xIsFrequencyHidden,

                ThresholdAsc = ascThreshold,
                IsThresholdAscHidden = ascIsThresholdHidden,

                Overshoot = limiters.FetchOne<LimitHeadroom1>().Value,
                IsOvershootHidden = limiters.FetchOne<LimitHideHeadroom1>().Value,
                VxFrequency = limiters.FetchOne<LimitSplitFrequency>().Value,
                IsVxFrequencyHidden = limiters.FetchOne<LimitHideSplitFrequency>().Value,                
                ThresholdHi = limiters.FetchOne<LimitThreshold2>().Value, 
                IsThresholdHiHidden = limiters.FetchOne<LimitHideThreshold2>().Value, 
                OvershootHi = limiters.FetchOne<LimitHeadroom2>().Value, 
                IsOvershootHiHidden = limiters.FetchOne<LimitHideHeadroom2>().Value
            };

            // OUTPUT DSP ================================================
            var dimensions = new EntityPickerProvider(channel.Values);

            // AscAmpGain is set only when the channel carries an AmpGain entity; otherwise it is
            // null, and code that uses XOver.AscAmpGain must allow for that.
            var ampGain = dimensions.TryFetchOne<AmpGain>(out AmpGain ampGainEntity)
                ? new AscAmpGainConfig { AmpGain = ampGainEntity.Value}
                : null;

            XMaxLimiterConfig xMax;
            
            // Only the threshold is checked. Once it is present, the other five excursion values
            // are read from the channel with FetchOne.
            if(limiters.TryFetchOne<LimitExcursionThreshold>(out LimitExcursionThreshold limitExcursion))
            {
                xMax = new XMaxLimiterConfig
                {
                    Threshold = limitExcursion.Value,
                    IsThresholdHidden = limiters.FetchOne<LimitHideExcursionThreshold>().Value,

                    Frequency = limiters.FetchOne<LimitExcursionFrequency>().Value,
                    IsFrequencyHidden = limiters.FetchOne<LimitHideExcursionFrequency>().Value,

                    MinFrequency = limiters.FetchOne<LimitExcursionMinFrequency>().Value,
                    IsMinFrequencyHidden = limiters.FetchOne<LimitHideExcursionMinFrequency>().Value
                };
            }
            else
            {
                // Called for each output channel that takes this branch, and all six XMax values
                // then come from these defaults.
                var default_ = _defaultDeviceValues.FetchDefault();
                xMax = new XMaxLimiterConfig {
                    Threshold = default_.GetFirst<LimitExcursionThreshold>().Value,
                    IsThresholdHidden = default_.GetFirst<LimitHideExcursionThreshold>().Value,

                    Frequency = default_.GetFirst<LimitExcursionFrequency>().Value,
                    IsFrequencyHidden = default_.GetFirst<LimitHideExcursionFrequency>().Value,

                    MinFrequency = default_.GetFirst<LimitExcursionMinFrequency>().Value,
                    IsMinFrequencyHidden = default_.GetFirst<LimitHideExcursionMinFrequency>().Value
                };
            }

            // ChannelNo is the number Parse assigned, which accounts for bridged outputs. The name
            // is resolved from the channel with a null second argument.
            var outputDspConfig = new OutputDspConfig
            {
                ChannelNo = channelNo,
                Delay = dimensions.FetchOne<OutputDelayTime>().Value,
                Gain = dimensions.FetchOne<OutputGain>().Value,
                IsMuted = dimensions.FetchOne<OutputMute>().Value,
                Polarity = dimensions.FetchOne<OutputPolarity>().Value,
                OemDelay = dimensions.FetchOne<OutputOemDelay>().Value,
                OemGain  = dimensions.FetchOne<OutputOemGain>().Value,
                IsDelayHidden = dimensions.FetchOne<OutputHideDelay>().Value,
                IsGainHidden = dimensions.FetchOne<OutputHideGain>().Value,
                IsPolarityHidden = dimensions.FetchOne<OutputHidePolarity>().Value,
                Name = _componentNameResolverProvider.ResolveName(channel, null),
                Eq = new OutputDspEqConfig
                {
                    BellEqPoints = bellPointConfigs,
                    HighShelfsPoints = highShelfPoints,
                    LowShelfs = lowShelfPoints,                    
                    OutputFirPoints = firPoints
                },
                XOver = new OutputDspXOverConfig
                {
                    HighPass = xOverHighPass,
                    LowPass = xOverLowPass,
                    TMaxLimiter = tmaxLimiter,
                    VxLimiter = vxLimiter,
                    XMaxLimiter = xMax,
                    AscAmpGain = ampGain
                },
                ComponentNameIndex = (int)dimensions.FetchOne<InfoComponentNumber>().Value
            };
            
            // The config is added to the list that Parse places in OutputChannels.
            return outputDspConfig;
        }

    }
}
