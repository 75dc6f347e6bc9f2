/*
 * Builds the EQ chart view models for one input or one output channel from the channel's EQ entity
 * groups. Each Create walks the groups in a fixed order. For every EQ point it picks the point's
 * entities, makes a curve through a short-lived exported curve factory, wraps the curve and
 * entities in a parameter view model with its brushes, and collects the curve's FrequencyResponse.
 * Label view models are placed in the parameter list ahead of some groups. A summed response then
 * subscribes to all collected responses, and its sum curve is appended last.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using Prism.Events;
using Daltetia.Data;
using Daltetia.Graphing.Services;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Tune.Charting;
using Daltetia.Tune.Charting.Curves;
using Daltetia.Tune.Charting.Providers;
using Daltetia.TuneDriveModule.Module.ViewModel;

namespace Daltetia.TuneDriveModule.Module.Providers
{
    /// <summary>
    /// Builds the EQ chart of one channel from its entities: one curve and one parameter view
    /// model per EQ point, and their sum. The EQ counterpart of XOverEqCurveParamViewModelsFactory.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class EqCurveParamViewModelsFactory
    {
        /// <summary>
        /// Passed to each summed response collection; Create uses it for nothing else.
        /// </summary>
        private readonly IEventAggregator _eva;
        private readonly SharedCurveGraphingConfiguration _graphingConfig;
        private readonly ExportFactory<IShelfCurveViewModelFactory> _shelfCurveFactory;
        private readonly ExportFactory<IBellCurveViewModelFactory> _bellCurveFactory;
        /// <summary>
        /// Only the input path uses it, for the single high-pass curve.
        /// </summary>
        private readonly ExportFactory<IInputHighPassCurveViewModelFactory> _highPassCurveFactory;
        /// <summary>
        /// Used only for the input FIR high shelf curve, fetched by the type of
        /// EqLowShelfSlopeInput.
        /// </summary>
        private readonly IQuantisedSequenceProvider _quantisedSequenceProvider;
        private readonly ResponseCurveBuilder _curveBuilder;
        /// <summary>
        /// Input brushes are chosen by point index. The output brushes for low and high shelves
        /// take no index, so all output low shelves share one brush set, and all high shelves share
        /// another.
        /// </summary>
        private readonly IInputEqCurvesBrushFactory _inputBrushes;
        private readonly IOutputEqCurvesBrushFactory _outputBrushes;
        private readonly SupportedFilterViewModelFactory _filtersVmFactory;

        [ImportingConstructor]
        public EqCurveParamViewModelsFactory(IEventAggregator eva,
                                             SharedCurveGraphingConfiguration graphingConfig,
                                             ExportFactory<IShelfCurveViewModelFactory> shelfCurveFactory,
                                             ExportFactory<IBellCurveViewModelFactory> bellCurveFactory,
                                             ExportFactory<IInputHighPassCurveViewModelFactory> highPassCurveFactory,
                                             IQuantisedSequenceProvider quantisedSequenceProvider,
                                             ResponseCurveBuilder curveBuilder,
                                             IInputEqCurvesBrushFactory inputBrushes,
                                             IOutputEqCurvesBrushFactory outputBrushes,
                                             SupportedFilterViewModelFactory filtersVmFactory)
        {
            _eva = eva;
            _graphingConfig = graphingConfig;
            _shelfCurveFactory = shelfCurveFactory;
            _bellCurveFactory = bellCurveFactory;
            _highPassCurveFactory = highPassCurveFactory;
            _quantisedSequenceProvider = quantisedSequenceProvider;
            _curveBuilder = curveBuilder;
            _inputBrushes = inputBrushes;
            _outputBrushes = outputBrushes;
            _filtersVmFactory = filtersVmFactory;
        }

        /// <summary>
        /// Each read calls Clone on the shared EqResponseRange, so every curve below is handed a
        /// clone rather than the configuration's own object.
        /// </summary>
        private ResponseFreqRangeCollection Range => (ResponseFreqRangeCollection)_graphingConfig.EqResponseRange.Clone();

        /// <summary>
        /// The parameter list ends up as: high-pass view model, shelf label, low shelves, bell
        /// label, bells, and then the FIR label and FIR shelf when present. Curves follows the same
        /// point order, with the sum curve last.
        /// </summary>
        public InputEqViewModel Create(DriveModule module, IInputDspModel channel)
        {
            var curves = new List<ResponseCurveBase>();
            var parameters = new List<object>();
            var responses = new List<FrequencyResponseCollection>();
            var style = _graphingConfig.EqChartStyle;

            // Single requires exactly one InputHighPassEqParameters group on the channel. With
            // none, or more than one, it throws InvalidOperationException before anything is
            // built.
            var highPass = new EntityPickerProvider(channel.EqCurveParameters.OfType<InputHighPassEqParameters>().Single().Values);
            var hpFrequency = highPass.FetchOne<HpfFrequency>();
            var hpShape = highPass.FetchOne<HpfShape>();
            var hpColors = _inputBrushes.CreateHighPassBrushes();
            // The factory export is disposed at the end of the block, while the curve it produced
            // is kept in curves and in the view model.
            using (var lifetime = _highPassCurveFactory.CreateExport())
            {
                var curve = lifetime.Value.Create("Tune/In/High Pass", "HP", style, Range, -15.0, hpFrequency.QuantisedValues,
                    hpFrequency.Value, channel.HighPassFilters, hpShape.Value);
                curve.IsVisible = true;
                // The palette first receives the filter view models made for
                // channel.HighPassFilters, then the current shape value.
                var palette = new MultiHighPassFilterPaletteViewModel(curve, null);
                palette.Init(_filtersVmFactory.Create(channel.HighPassFilters));
                palette.Init(hpShape.Value);
                parameters.Add(new InputHighPassFilterParamViewModel(curve, hpFrequency, hpShape)
                {
                    Title = "High Pass Filter",
                    FilterPalette = palette,
                    CurveColor = hpColors.RestingStroke,
                    CurveColorHighOpacity = hpColors.InputFocusStroke
                });
                // Each point's FrequencyResponse is collected so the summed response below can
                // subscribe to all of them at once.
                responses.Add(curve.FrequencyResponse);
                curves.Add(curve);
            }

            parameters.Add(new ShelfLabelViewModel());
            // Sorted by Index, so the order of curves and parameters does not depend on the order
            // of groups in EqCurveParameters. Every group loop below does the same.
            foreach (var shelf in channel.EqCurveParameters.OfType<LowShelfEqParameters>().OrderBy(i => i.Index))
            {
                var picker = new EntityPickerProvider(shelf.Values);
                var frequency = picker.FetchOne<EqLowShelfFrequencyInput>();
                var gain = picker.FetchOne<EqLowShelfGainInput>();
                var slope = picker.FetchOne<EqLowShelfSlopeInput>();
                var colors = _inputBrushes.CreateLowShelfsBrushes(shelf.Index);
                using (var lifetime = _shelfCurveFactory.CreateExport())
                {
                    // Index is zero-based in the curve key and one-based in what is shown. For
                    // example, a shelf with Index 0 gets the key "Tune/In/Low Shelf0", the name
                    // "Low Shelf 1" and the Title "1".
                    var curve = lifetime.Value.CreateLowShelfCurve($"Tune/In/Low Shelf{shelf.Index}", $"Low Shelf {shelf.Index + 1}", colors, style, Range,
                        gain.QuantisedValues, frequency.QuantisedValues, slope.QuantisedValues, frequency.Value, gain.Value, slope.Value, true);
                    parameters.Add(new InputLowShelfResponseCurveParamViewModel(shelf.Index, curve, frequency, gain, slope)
                    {
                        Title = $"{shelf.Index + 1}",
                        CurveColor = colors.RestingStroke,
                        CurveColorHighOpacity = colors.InputFocusStroke
                    });
                    responses.Add(curve.FrequencyResponse);
                    curves.Add(curve);
                }
            }

            parameters.Add(new BellLabelViewModel());
            foreach (var bell in channel.EqCurveParameters.OfType<BellEqParameters>().OrderBy(i => i.Index))
            {
                var picker = new EntityPickerProvider(bell.Values);
                var frequency = picker.FetchOne<BellFrequencyInput>();
                var gain = picker.FetchOne<BellGainInput>();
                var width = picker.FetchOne<BellWidthInput>();
                var colors = _inputBrushes.CreateBellBrushes(bell.Index);
                using (var lifetime = _bellCurveFactory.CreateExport())
                {
                    // Input bells are always built with the last flag false, whereas the output
                    // path derives it from the gain value.
                    var curve = lifetime.Value.Create($"Tune/In/Bell{bell.Index}", (bell.Index + 1).ToString(), Range, colors, style,
                        gain.QuantisedValues, frequency.QuantisedValues, width.QuantisedValues, frequency.Value, gain.Value, width.Value, false);
                    curve.IsVisible = true;
                    var vm = InputBellResponseCurveParamViewModel.Create(bell.Index, curve, frequency, gain, width);
                    vm.Title = $"{bell.Index + 1}";
                    vm.CurveColor = colors.RestingStroke;
                    vm.CurveColorHighOpacity = colors.InputFocusStroke;
                    parameters.Add(vm);
                    responses.Add(curve.FrequencyResponse);
                    curves.Add(curve);
                }
            }

            // SingleOrDefault lets a channel have no FIR high shelf, in which case its label is
            // skipped too. Two or more such groups throw InvalidOperationException.
            var firShelf = channel.EqCurveParameters.OfType<FirHighShelfEqParameters>().SingleOrDefault();
            if (firShelf != null)
            {
                parameters.Add(new InputFirHighShelfLabelViewModel());
                var picker = new EntityPickerProvider(firShelf.Values);
                var frequency = picker.FetchOne<EqHighShelfFirFrequencyInput>();
                var gain = picker.FetchOne<EqHighShelfFirGainInput>();
                var enable = picker.FetchOne<EqHighShelfFirEnableInput>();
                var colors = _inputBrushes.CreateFirHighShelfBrushes();
                using (var lifetime = _shelfCurveFactory.CreateExport())
                {
                    // The FIR high shelf has no slope of its own; it is drawn with the low shelf's
                    // slope steps, as the multi-channel EQ does.
                    var curve = lifetime.Value.CreateInputFirHighShelfCurve("Tune/FIR/High.Shelf", "High", colors, style, Range,
                        gain.QuantisedValues, frequency.QuantisedValues, _quantisedSequenceProvider.Fetch(typeof(EqLowShelfSlopeInput)),
                        frequency.Value, gain.Value, enable.Value);
                    // Built from frequency, gain and the enable entity. Unlike the low shelves, it
                    // has no slope entity to pass.
                    parameters.Add(new InputFirHighShelfResponseCurveParamViewModel(firShelf.Index, curve, frequency, gain, enable)
                    {
                        Title = "High",
                        CurveColor = colors.RestingStroke,
                        CurveColorHighOpacity = colors.InputFocusStroke
                    });
                    responses.Add(curve.FrequencyResponse);
                    curves.Add(curve);
                }
            }

            // The string identifies the collection; the input and output sums use different ones.
            var summed = new SummedFrequencyResponseCollection("input.eq.sum.response", _eva);
            // Subscribed to every response gathered above, including the high-pass curve and, when
            // built, the FIR shelf.
            summed.Subscribe(responses);
            curves.Add(_curveBuilder.CreateSumCurve("Tune/In/Sum Curve", "Sum Curve", _inputBrushes.CreateSigmaLineBrush(), summed, style, -15.0, 15.0));

            // The summed collection given to the view model is the same object handed to
            // CreateSumCurve. The curves are copied into a new ObservableCollection.
            return new InputEqViewModel(module, channel)
            {
                ChartStyle = style,
                Curves = new ObservableCollection<ResponseCurveBase>(curves),
                CurveParameters = parameters,
                SummedResponses = summed
            };
        }

        /// <summary>
        /// Output channels get no high-pass or FIR group, and this overload takes no drive module.
        /// </summary>
        public OutputEqViewModel Create(IOutputDspModel channel)
        {
            var curves = new List<ResponseCurveBase>();
            var parameters = new List<object>();
            var responses = new List<FrequencyResponseCollection>();
            var style = _graphingConfig.EqChartStyle;

            parameters.Add(new ShelfLabelViewModel());
            foreach (var shelf in channel.EqCurveParameters.OfType<LowShelfEqParameters>().OrderBy(i => i.Index))
            {
                var picker = new EntityPickerProvider(shelf.Values);
                var frequency = picker.FetchOne<EqLowShelfFrequencyOutput>();
                var gain = picker.FetchOne<EqLowShelfGainOutput>();
                var slope = picker.FetchOne<EqLowShelfSlopeOutput>();
                // One brush set serves every output low shelf, so several low shelves would share
                // colours and the Title "Low".
                var colors = _outputBrushes.CreateLowShelfBrushes();
                using (var lifetime = _shelfCurveFactory.CreateExport())
                {
                    var curve = lifetime.Value.CreateLowShelfCurve($"Tune/Out/Low Shelf{shelf.Index}", "Low", colors, style, Range,
                        gain.QuantisedValues, frequency.QuantisedValues, slope.QuantisedValues, frequency.Value, gain.Value, slope.Value, true);
                    parameters.Add(new OutputLowShelfResponseCurveParamViewModel(shelf.Index, curve, frequency, gain, slope)
                    {
                        Title = "Low",
                        CurveColor = colors.RestingStroke,
                        CurveColorHighOpacity = colors.InputFocusStroke
                    });
                    responses.Add(curve.FrequencyResponse);
                    curves.Add(curve);
                }
            }

            parameters.Add(new BellLabelViewModel());
            foreach (var bell in channel.EqCurveParameters.OfType<BellEqParameters>().OrderBy(i => i.Index))
            {
                var picker = new EntityPickerProvider(bell.Values);
                var frequency = picker.FetchOne<BellFrequencyOutput>();
                var gain = picker.FetchOne<BellGainOutput>();
                var width = picker.FetchOne<BellWidthOutput>();
                var colors = _outputBrushes.CreateBellBrushes(bell.Index);
                using (var lifetime = _bellCurveFactory.CreateExport())
                {
                    // A bell whose gain sits on the all-pass marker runs as an all-pass filter.
                    var curve = lifetime.Value.Create($"Tune/Out/Bell{bell.Index}", (bell.Index + 1).ToString(), Range, colors, style,
                        gain.QuantisedValues, frequency.QuantisedValues, width.QuantisedValues, frequency.Value, gain.Value, width.Value,
                        gain.Value == AllPassFilterMarker.Value);
                    curve.IsVisible = true;
                    var vm = OutputBellResponseCurveParamViewModel.Create(bell.Index, curve, frequency, gain, width);
                    vm.Title = $"{bell.Index + 1}";
                    vm.CurveColor = colors.RestingStroke;
                    vm.CurveColorHighOpacity = colors.InputFocusStroke;
                    parameters.Add(vm);
                    responses.Add(curve.FrequencyResponse);
                    curves.Add(curve);
                }
            }

            // No label view model goes before the high shelves, so they follow the last bell
            // directly in the parameter list.
            foreach (var shelf in channel.EqCurveParameters.OfType<HighShelfEqParameters>().OrderBy(i => i.Index))
            {
                var picker = new EntityPickerProvider(shelf.Values);
                var frequency = picker.FetchOne<EqHighShelfFrequencyOutput>();
                var gain = picker.FetchOne<EqHighShelfGainOutput>();
                var slope = picker.FetchOne<EqHighShelfSlopeOutput>();
                var colors = _outputBrushes.CreateHighShelfBrushes();
                using (var lifetime = _shelfCurveFactory.CreateExport())
                {
                    var curve = lifetime.Value.CreateHighShelfCurve($"Tune/Out/High Shelf{shelf.Index}", "High", colors, style, Range,
                        gain.QuantisedValues, frequency.QuantisedValues, slope.QuantisedValues, frequency.Value, gain.Value, slope.Value, true);
                    parameters.Add(new OutputHighShelfResponseCurveParamViewModel(shelf.Index, curve, frequency, gain, slope)
                    {
                        Title = "High",
                        CurveColor = colors.RestingStroke,
                        CurveColorHighOpacity = colors.InputFocusStroke
                    });
                    responses.Add(curve.FrequencyResponse);
                    curves.Add(curve);
                }
            }

            // Uses an identifier separate from the input sum. The sum curve built next is placed
            // last in Curves.
            var summed = new SummedFrequencyResponseCollection("output.eq.sum.response", _eva);
            summed.Subscribe(responses);
            curves.Add(_curveBuilder.CreateSumCurve("Tune/Out/Sum Curve", "Sum Curve", _outputBrushes.CreateSigmaLineBrush(), summed, style, -15.0, 15.0));

            // OutputEqViewModel gets only the channel, whereas the input view model also takes the
            // drive module.
            return new OutputEqViewModel(channel)
            {
                ChartStyle = style,
                Curves = new ObservableCollection<ResponseCurveBase>(curves),
                CurveParameters = parameters,
                SummedResponses = summed
            };
        }
    }
}
