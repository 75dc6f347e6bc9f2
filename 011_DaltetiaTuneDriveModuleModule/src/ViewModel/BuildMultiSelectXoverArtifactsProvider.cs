  /*
   * Builds the chart artifacts for editing crossover filters across several selected channels at
   * once. Create reads the device defaults for high-pass and low-pass frequency and shape and
   * fetches the filters the device has in common. It then asks a crossover curve factory for one
   * curve that carries both sections. Each section is wrapped in a parameter view model whose
   * frequency and shape are tracked by hide-pair observers and which owns a filter palette. The
   * curve, the two view models and the chart style are returned together.
   */
  namespace Daltetia.TuneDriveModule.Module.ViewModel
  {
      using Daltetia.TuneDriveModule.Module.Providers;
      using System.Collections.Generic;
      using System.ComponentModel.Composition;
      using System.Linq;

      using Daltetia.Data;
      using Daltetia.Host.Infrastructure.Providers;
      using Daltetia.Security;
      using Daltetia.Tune.Charting;
      using Daltetia.Tune.Charting.Curves;

      /// <summary>
      /// Because of the NonShared policy, MEF creates a new instance for each import, so each
      /// consumer gets its own lists below.
      /// </summary>
      [Export]
      [PartCreationPolicy(CreationPolicy.NonShared)]
      public sealed class BuildMultiSelectXoverArtifactsProvider
      {
          private readonly SupportedFilterViewModelFactory _filtersVmFactory;

          private readonly IDefaultDeviceValuesProvider _defaultDeviceValues;

          /// <summary>
          /// Create takes a separate export for each of the four hide-pair observers, so no two
          /// observers share one provider instance.
          /// </summary>
          private readonly ExportFactory<IIsConcealedProvider> _isConcealedExportFactory;

          /// <summary>
          /// This is an export factory rather than an instance, so Create can take a fresh export
          /// and dispose of it when the build is done.
          /// </summary>
          private readonly ExportFactory<IXOverCurveViewModelFactory> _xOverCurveFactory;

          private readonly ExportFactory<IFetchAllDeviceFiltersProvider> _fetchAllDeviceFiltersProviderFactory;

          private readonly IOutputEqCurvesBrushFactory _brushFactory;

          /// <summary>
          /// Create fills this list and Result hands it out by reference. Each call appends, so a
          /// second call on the same instance leaves two curves and four points, visible through
          /// both Results.
          /// </summary>
          private readonly List<ResponseCurveBase> _curves = new List<ResponseCurveBase>();

          /// <summary>
          /// Holds the high-pass view model and then the low-pass one, typed as object for whoever
          /// consumes Result.
          /// </summary>
          private readonly List<object> _points = new List<object>();

          private readonly SharedCurveGraphingConfiguration _graphingConfig;

          /// <summary>
          /// The container supplies every dependency, and nothing is built until Create runs.
          /// </summary>
          [ImportingConstructor]
          internal BuildMultiSelectXoverArtifactsProvider(SharedCurveGraphingConfiguration graphingConfig,
                                                          SupportedFilterViewModelFactory filtersVmFactory,
                                                          IDefaultDeviceValuesProvider defaultDeviceValue,
                                                          ExportFactory<IIsConcealedProvider> isConcealedExportFactory,
                                                          ExportFactory<IXOverCurveViewModelFactory> xOverCurveFactory,
                                                          ExportFactory<IFetchAllDeviceFiltersProvider> fetchAllDeviceFiltersProvider,
                                                          IOutputEqCurvesBrushFactory brushFactory)
          {
              _graphingConfig = graphingConfig;
              _filtersVmFactory = filtersVmFactory;
              _defaultDeviceValues = defaultDeviceValue;
              _isConcealedExportFactory = isConcealedExportFactory;
              _xOverCurveFactory = xOverCurveFactory;
              _fetchAllDeviceFiltersProviderFactory = fetchAllDeviceFiltersProvider;
              _brushFactory = brushFactory;
          }

          public Result Create()
          {
              // These four default entities seed the curve's starting values. The same objects are
              // later passed to the parameter view models.
              var defaults = _defaultDeviceValues.FetchDefault();
              var hpFreq = defaults.GetFirst<HpfFrequency>();
              var lpFreq = defaults.GetFirst<LpfFrequency>();
              var hpShape = defaults.GetFirst<HpfShape>();
              var lpShape = defaults.GetFirst<LpfShape>();

              // Both exports are disposed when this block ends. The device filter data, the curve
              // and the view models built inside it outlive the block.
              using (var deviceFiltersProviderCtx = _fetchAllDeviceFiltersProviderFactory.CreateExport())
              using (var xoverFactoryCtx = _xOverCurveFactory.CreateExport())
              {
                  // The common high-pass and low-pass lists fetched here feed both the curve and
                  // the palettes.
                  var _deviceFilters = deviceFiltersProviderCtx.Value.Fetch();

                  //  grab brushes for xover curves
                  var curveColors = _brushFactory.CreateXOverBrushes(0);

                  // One curve carries both sections. For high pass and then for low pass, it
                  // receives the range, the quantised frequency steps, the default frequency, the
                  // allowed filters and the default shape. ToList copies each filter list, so the
                  // curve gets a read-only snapshot.
                  var curve = xoverFactoryCtx.Value.Create("Tune / XOver / Multi-Channel",
                                                           "Xover (Multi-channel)",
                                                           _graphingConfig.XoverChartStyle,
                                                           curveColors,
                                                           _graphingConfig.XoverResponseRange,
                                                           hpFreq.QuantisedValues,
                                                           hpFreq.Value,                        // default value
                                                           _deviceFilters.CommonXOverHighPassFilters.ToList().AsReadOnly(),
                                                           hpShape.Value,                       // default value
                                                           _graphingConfig.XoverResponseRange,
                                                           lpFreq.QuantisedValues,
                                                           lpFreq.Value,                        // default value
                                                           _deviceFilters.CommonXOverLowPassFilters.ToList().AsReadOnly(),
                                                           lpShape.Value,
                                                           false);

                  _curves.Add(curve);

                  // The first lambda compares two frequency entities by Value. The second reads
                  // the Value of the paired hide entity.
                  var f_hpf = new MultipleEntityValueHidePairObserverViewModel<HpfFrequency, HpfHideFrequency>("xo.high.pass.multi.freq",
                                                                                                               (a, b) => a.Value == b.Value,
                                                                                                               h => h.Value,
                                                                                                               _isConcealedExportFactory.CreateExport());

                  var s_hpf = new MultipleEntityValueHidePairObserverViewModel<HpfShape, HpfHideShape>("xo.high.passs.multi.hape",
                                                                                                       (a, b) => a.Value == b.Value,
                                                                                                       h => h.Value,
                                                                                                       _isConcealedExportFactory.CreateExport());

                  // The shape observer goes both to the view model and to the palette that drives
                  // curve.HighPass. The palette is set in the initializer so that Init can be
                  // called on it next.
                  var hpvm = new MultiValueXOverHighPassFilterParamViewModel(curve,
                                                                             hpFreq,
                                                                             hpShape,
                                                                             f_hpf,
                                                                             s_hpf)
                  {
                      Title = "High Pass Filters",
                      FilterPalette = new MultiXoverHighPassFilterPaletteViewModel(curve.HighPass, s_hpf)
                  };

                  // The palette is filled only after construction, with view models made from the
                  // uncopied common high-pass list.
                  hpvm.FilterPalette.Init(_filtersVmFactory.Create(_deviceFilters.CommonXOverHighPassFilters));
                  _points.Add(hpvm);


                  // Follows the same pattern as the high-pass side, built with the low-pass
                  // entities and their hide flags.
                  var f_lpf = new MultipleEntityValueHidePairObserverViewModel<LpfFrequency, LpfHideFrequency>("xo.low.pass.multi.freq",
                                                                                                              (a, b) => a.Value == b.Value,
                                                                                                              h => h.Value,
                                                                                                              _isConcealedExportFactory.CreateExport());

                  var s_lpf = new MultipleEntityValueHidePairObserverViewModel<LpfShape, LpfHideShape>("xo.low.pass.multi.shape",
                                                                                                      (a, b) => a.Value == b.Value,
                                                                                                      h => h.Value,
                                                                                                      _isConcealedExportFactory.CreateExport());

                  var lpvm = new MultiValueXOverLowPassFilterParamViewModel(curve,
                                                                            lpFreq,
                                                                            lpShape,
                                                                            f_lpf,
                                                                            s_lpf)
                  {
                      Title = "Low Pass Filters",
                      FilterPalette = new MultiXoverLowPassFilterPaletteViewModel(curve.LowPass, s_lpf)
                  };

                  // Added second, so Points always lists high pass before low pass.
                  lpvm.FilterPalette.Init(_filtersVmFactory.Create(_deviceFilters.CommonXOverLowPassFilters));
                  _points.Add(lpvm);

                  // Result exposes the field lists themselves, not copies, together with the chart
                  // style the curve was created with.
                  return new Result
                  {
                      Points = _points,
                      Curves = _curves,
                      ChartStyle = _graphingConfig.XoverChartStyle
                  };
              }
          }

          /// <summary>
          /// The setters are internal, so only code in this assembly can fill a Result.
          /// </summary>
          public sealed class Result
          {
              public List<object> Points { get; internal set; }
              public List<ResponseCurveBase> Curves { get; internal set; }
              public ChartStyleInfo ChartStyle { get; internal set; }
          }
      }
  }
