/*
 * Builds the EQ chart view model for one group. It pairs each bell, low shelf and FIR high shelf
 * curve parameter with its quantisation data and asks curve factories for a response curve per
 * band. It then assembles those curves, a summed response curve, an A/B switch, and per-band label
 * and control point view models into one GroupEqViewModel. Create drives the whole path and calls
 * the private helpers once per band; the helpers share the graphing configuration and brush
 * factory held in fields. The class is exported to MEF as a shared part, so one instance serves
 * every caller in its container.
 */
using Daltetia.Tune.Charting;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using Prism.Mvvm;
using Prism.Regions;
using Daltetia.Data;
using Daltetia.Graphing.Services;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Tune.Charting.Curves;
using Daltetia.Tune.Groups.Module.ViewModel;
using Daltetia.Session;

namespace Daltetia.Tune.Groups.Module.Providers
{
    [Export(typeof(GroupEqViewModelFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class GroupEqViewModelFactory
    {
        private readonly IQuantisedSequenceProvider _quantizedSeqProvider;
        private readonly SharedCurveGraphingConfiguration _graphingConfig;
        private readonly ExportFactory<IShelfCurveViewModelFactory> _shelfCurveFactory;
        private readonly ExportFactory<IBellCurveViewModelFactory> _bellCurveFactory;
        private readonly ExportFactory<IDeviceModelFactory> _dataModelFactory;
        private readonly Lazy<IInitialiseDeviceEntityProvider> _initializerProvider;
        private readonly Charting.Providers.ResponseCurveBuilder _curveBuilder;
        private readonly IInputEqCurvesBrushFactory _brushFactory;
        private readonly IEqToggleSessionInfoProvider _eqToggleSessionInfoProvider;

        /// <summary>
        /// MEF supplies every dependency; the ExportFactory ones let each Create call open and
        /// release its own curve and device model factories.
        /// </summary>
        [ImportingConstructor]
        public GroupEqViewModelFactory(
            IQuantisedSequenceProvider quantizedSeqProvider,
            SharedCurveGraphingConfiguration graphingConfig,
            ExportFactory<IShelfCurveViewModelFactory> shelfCurveFactory,
            ExportFactory<IBellCurveViewModelFactory> bellCurveFactory,
            ExportFactory<IDeviceModelFactory> dataModelFactory,
            Lazy<IInitialiseDeviceEntityProvider> initializerProvider,
            IInputEqCurvesBrushFactory brushFactory,
            Charting.Providers.ResponseCurveBuilder curveBuilder,
            IEqToggleSessionInfoProvider eqToggleSessionInfoProvider)
        {
            _curveBuilder = curveBuilder;
            _brushFactory = brushFactory;
            _quantizedSeqProvider = quantizedSeqProvider;
            _graphingConfig = graphingConfig;
            _shelfCurveFactory = shelfCurveFactory;
            _bellCurveFactory = bellCurveFactory;
            _dataModelFactory = dataModelFactory;
            _initializerProvider = initializerProvider;
            _eqToggleSessionInfoProvider = eqToggleSessionInfoProvider;
        }

        /// <summary>
        /// Throws ArgumentNullException for a null model or transform, and returns a new view model
        /// on every call.
        /// </summary>
        public GroupEqViewModel Create(GroupModel model, PrototypeQuantsTranform transform)
        {
            if (null == model) throw new ArgumentNullException("model");
            if (null == transform) throw new ArgumentNullException("transform");

            List<BellResponseCurveParamViewModel> bellCurves;
            List<LowShelfCurveParamViewModel> shelfCurves;

            InputFirHighShelfResponseCurveParamViewModel fir;

            // Each export is disposed when its using block ends, which happens only after every
            // curve and view model has been built.
            using (var bellCurceProvider = _bellCurveFactory.CreateExport())
            {
                using (var shelfCurveProvider = _shelfCurveFactory.CreateExport())
                {
                    // Bells are sorted by Index and inner-joined to transform.Bells on CurveNo. A
                    // band with no matching quantisation data gets no curve, and a CurveNo listed
                    // twice yields two view models for the same band.
                    var orderedBells = model.CurveParams.OfType<GroupBellCurveParams>().OrderBy(i => i.Index);
                    var bellViewModels = from m in orderedBells
                                         join t in transform.Bells on m.Index equals t.CurveNo
                                         select new { Model = m, Quants = t };
                    // ToList builds the view models once, so the same instances back both the
                    // curve list and the control points added later; enumerating the query again
                    // would build new ones.
                    bellCurves = bellViewModels.Select(i => CreateViewModel(i.Model, i.Quants, bellCurceProvider.Value)).ToList();


                    // Low shelf eq curve
                    var orderedShelfs = model.CurveParams.OfType<GroupLowShelfCurveParams>().OrderBy(i => i.Index);
                    // Low shelves use the same index ordering and CurveNo join as the bells.
                    var shelfViewModels = from m in orderedShelfs
                                          join t in transform.LowShelfs on m.Index equals t.CurveNo
                                          select new { Model = m, Quants = t };
                    shelfCurves = shelfViewModels.Select(i => CreateLowShelfViewModel(i.Model, i.Quants, shelfCurveProvider.Value)).ToList();

                    // FIR high shelf eq curve
                    var orderedFir = model.CurveParams.OfType<GroupHighShelfFirCurveParams>().OrderBy(i => i.Index);
                    // First throws InvalidOperationException if the model has no
                    // GroupHighShelfFirCurveParams. Only the lowest-indexed one is used, and
                    // transform.FirHighShelf is not matched by number.
                    fir = CreateViewModel(orderedFir.First(), transform.FirHighShelf, shelfCurveProvider.Value);



                    // Create the final ViewModel
                    var vm = new GroupEqViewModel()
                    {
                        ChartStyle = _graphingConfig.EqChartStyle,
                        Curves = new System.Collections.ObjectModel.ObservableCollection<ResponseCurveBase>(),
                        Points = new System.Collections.ObjectModel.ObservableCollection<BindableBase>()
                    };

                    // Add low shelf eq curve
                    vm.Curves.AddRange(shelfCurves.Select(i => i.Curve));

                    // Add bell eq curves
                    vm.Curves.AddRange(bellCurves.Select(i => i.Curve));

                    // Add FIR HS curve
                    vm.Curves.Add(fir.Curve);

                    // Add sum curve 
                    double start = -15;
                    // The sum curve's range is symmetric around zero: a start of -15 gives an end
                    // of 15.
                    double end = -1 * start;
                    // The curve id embeds the group number, so group 3 gives "Group.3.Sum.Curve".
                    // The response itself comes precomputed from model.SummedFrequencyResponse.
                    var sum = _curveBuilder.CreateSumCurve(
                                                    string.Format("Group.{0}.Sum.Curve", model.GroupNumber),
                                                    "Sum EQ",
                                                    _brushFactory.CreateGroupSigmaLineBrush(),
                                                    model.SummedFrequencyResponse,
                                                    _graphingConfig.EqChartStyle, start, end);
                    // Curves end in this order: low shelves, bells, the FIR high shelf, then the
                    // sum curve, added last.
                    vm.Curves.Add(sum);

                    // Add a/b toggles
                    vm.Points.Add(CreateAbToggleViewModel(model.CurveParams, model.GroupNumber));

                    // Add shelf eq labels
                    vm.Points.Add(new ShelfEqLablesViewModel());
                    // Each label view model is added directly before the band view models it
                    // labels. Points therefore runs: A/B switch, shelf label, shelves, bell label,
                    // bells, FIR label, FIR.
                    vm.Points.AddRange(shelfCurves);

                    // Add bell eq labels
                    vm.Points.Add(new BellCurveEqLabelsViewModel());
                    vm.Points.AddRange(bellCurves);

                    // Add the input FIR high shelf label and control points
                    vm.Points.Add(new InputFirHighShelfLabelViewModel());
                    vm.Points.Add(fir);

                    return vm;
                }
            }
        }

        /// <summary>
        /// Bell indices are zero-based here: Index 0 becomes the name "bell 1" and the label and
        /// title "1".
        /// </summary>
        BellResponseCurveParamViewModel CreateViewModel(GroupBellCurveParams subject, BellCurveQuant quants, IBellCurveViewModelFactory curveProvider)
        {
            var colors = _brushFactory.CreateBellBrushes(subject.Index);

            // The response range is cloned so that each curve gets its own collection instead of
            // sharing the configuration's one.
            var curve = curveProvider.Create(
                            string.Format("bell {0}", 1 + subject.Index),
                            (subject.Index + 1).ToString(),
                            (ResponseFreqRangeCollection)_graphingConfig.EqResponseRange.Clone(),
                            colors,
                            _graphingConfig.EqChartStyle,
                            quants.GainQuants,
                            quants.FreqQuants,
                            quants.WidthQuants,
                            subject.Frequency,
                            subject.Gain,
                            subject.Width,
                            false);

            curve.IsVisible = true;

            var model = new BellResponseCurveParamViewModel(subject, curve, colors)
            {
                Title = string.Format("{0}", (1 + subject.Index))
            };

            return model;
        }

        /// <summary>
        /// Passes the group's low shelves, its first FIR high shelf (null if none) and its bells to
        /// the switch view model, together with a device model factory from a fresh export. That
        /// export is disposed when the method returns, after the view model is constructed.
        /// </summary>
        GroupEqSwitchViewModel CreateAbToggleViewModel(IEnumerable<GroupCurveParamsBase> curveParams, int groupNumber)
        {
            using (var dataModelFactory = _dataModelFactory.CreateExport())
            {
                var model = new GroupEqSwitchViewModel(
                                            curveParams.OfType<GroupLowShelfCurveParams>(),
                                            curveParams.OfType<GroupHighShelfFirCurveParams>().FirstOrDefault(),
                                            curveParams.OfType<GroupBellCurveParams>(),
                                            dataModelFactory.Value, 
                                            _initializerProvider, 
                                            _eqToggleSessionInfoProvider, 
                                            groupNumber);
                return model;
            }
        }

        /// <summary>
        /// Every low shelf gets the same curve id "Group/LowShelf" and the label "L"; only its
        /// brushes vary with Index.
        /// </summary>
        LowShelfCurveParamViewModel CreateLowShelfViewModel(GroupLowShelfCurveParams subject, LowShelfCurveQuant quants, IShelfCurveViewModelFactory curveProvider)
        {
            var colors = _brushFactory.CreateLowShelfsBrushes(subject.Index);

            var curve = curveProvider.CreateLowShelfCurve(
                                                        "Group/LowShelf",
                                                        "L",
                                                        colors,
                                                        _graphingConfig.EqChartStyle,
                                                        (ResponseFreqRangeCollection)_graphingConfig.EqResponseRange.Clone(),
                                                        quants.GainQuants,
                                                        quants.FreqQuants,
                                                        quants.SlopeQuants,
                                                        subject.Frequency,
                                                        subject.Gain,
                                                        subject.Slope,
                                                        false);

            curve.IsVisible = true;

            var model = new LowShelfCurveParamViewModel(subject, curve)
            {
                Title = "L",
                CurveColor = colors.RestingStroke,
                CurveColorHighOpacity = colors.InputFocusStroke
            };

            return model;
        }

        /// <summary>
        /// Unlike the other bands, the FIR curve takes its third quantisation sequence from the
        /// provider for EqHighShelfSlopeOutput instead of from quants. Its final argument is true,
        /// where the bell and low shelf curves pass false.
        /// </summary>
        InputFirHighShelfResponseCurveParamViewModel CreateViewModel(GroupHighShelfFirCurveParams subject, FirHighShelfCurveQuant quants, IShelfCurveViewModelFactory curveProvider)
        {
            var quantSeq = _quantizedSeqProvider.Fetch(typeof(EqHighShelfSlopeOutput));
            var colors = _brushFactory.CreateFirHighShelfBrushes();

            var curve = curveProvider.CreateInputFirHighShelfCurve(
                                                        "Group/FIR",
                                                        "Group Input FIR (high shelf)",
                                                        colors,
                                                        _graphingConfig.EqChartStyle,
                                                        (ResponseFreqRangeCollection)_graphingConfig.EqResponseRange.Clone(),
                                                        quants.GainQuants,
                                                        quants.FreqQuants,
                                                        quantSeq,
                                                        subject.Frequency,
                                                        subject.Gain,
                                                        true);

            curve.IsVisible = true;

            var model = new InputFirHighShelfResponseCurveParamViewModel(subject, curve)
            {
                Title = "FIR",
                CurveColor = colors.RestingStroke,
                CurveColorHighOpacity = colors.InputFocusStroke
            };

            return model;
        }
    }
}
