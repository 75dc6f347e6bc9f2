/*
 * Builds chart view models for low-shelf, high-shelf and FIR high-shelf EQ curves, and sums
 * several frequency-response curves into one. Each factory method snaps the caller's start values
 * onto step lists, computes the starting shelf filter, evaluates the curve's frequency response,
 * and wires dial cursors and a drag handle to the new view model.
 * SummedFrequencyResponseCollection tracks a set of response curves and listens to each curve's
 * Altered event. It keeps a point-by-point total that callers read through GetList after the
 * collection's own Altered event fires. Subscribe and Unsubscribe rebuild that total from every
 * curve, while a change to one curve only re-adds that curve to a cached sum of the rest.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using Prism.Events;
using Daltetia.Core.Behaviors;
using Daltetia.Data;
using Daltetia.Diagnostics;
using Daltetia.Graphing.Services;
using Daltetia.Tune.Charting.Curves;

namespace Daltetia.Tune.Charting.Providers
{
    /// <summary>
    /// Marked NonShared, so MEF gives each importer its own factory instance; the shelf coefficient
    /// factory is then built per instance in the constructor rather than imported.
    /// </summary>
    [Export(typeof(IShelfCurveViewModelFactory))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class ShelfCurveViewModelFactory : IShelfCurveViewModelFactory
    {
        private readonly ShelfFilterCofficientsCalculatorFactory _shelfFilterFactory;
        private readonly EqCurvePolylineFactory _polylineFactory;
        /// <summary>
        /// A fresh provider export is created for each curve and disposed when the Create method
        /// leaves its using block.
        /// </summary>
        private readonly ExportFactory<IFindNearestQuantisedDoubleValueProviderFactory> _findNearestQantDblFact;

        [ImportingConstructor]
        public ShelfCurveViewModelFactory(ExportFactory<IFindNearestQuantisedDoubleValueProviderFactory> findNearestQantDblFact, EqCurvePolylineFactory polylineFactory)
        {
            _shelfFilterFactory = new ShelfFilterCofficientsCalculatorFactory();
            _findNearestQantDblFact = findNearestQantDblFact;
            _polylineFactory = polylineFactory;
        }

        /// <summary>
        /// Returns a low-shelf curve whose gain, frequency and slope are already snapped to steps
        /// and whose response points are evaluated for the starting filter. Its dials and drag
        /// handle are wired back to the view model before it is returned.
        /// </summary>
        public LowShelfEqCurveViewModel CreateLowShelfCurve(
            string name,
            string label,
            IEqCurveColors colors,
            ChartStyleInfo chartStyle,
            ResponseFreqRangeCollection responseRange,
            IReadOnlyList<IQuantisedItem> gainQuants,
            IReadOnlyList<IQuantisedItem> freqQuants,
            IReadOnlyList<IQuantisedItem> slopeQuants,
            double initialFrequency,
            double initialGain,
            double initialSlope,
            bool flattenVisible)
        {
            var polyLine = _polylineFactory.Create(colors);

            using (var rfProvider = _findNearestQantDblFact.CreateExport())
            {
                // EqualOrClosest snaps every value to the nearest entry of its step list, so a
                // start value between steps lands on a step the dials can show.
                var gainFilter = rfProvider.Value.Create(FindNearestQuantisedValuePolicy.EqualOrClosest, gainQuants);
                var slopeFilter = rfProvider.Value.Create(FindNearestQuantisedValuePolicy.EqualOrClosest, slopeQuants);
                var frequencyFilter = rfProvider.Value.Create(FindNearestQuantisedValuePolicy.EqualOrClosest, freqQuants);

                // The response collection is named after the curve and built over the same
                // responseRange that is stored on the view model.
                var freqResponse = new FrequencyResponseCollection(name, responseRange);

                // Parse returns the snapped step: its Value feeds the view model and the filter,
                // and its Index positions the matching dial. For example, with gain steps -6, -3,
                // 0, 3 and 6, an initial gain of 2.2 comes back as the step 3.
                var initGain = gainFilter.Parse(initialGain);
                var initFreq = frequencyFilter.Parse(initialFrequency);
                var initSlope = slopeFilter.Parse(initialSlope);
                // The range entry found for the snapped frequency is stored as RangePoint, and its
                // Frequency, not the snapped value itself, is what the starting coefficients are
                // computed at.
                var rangePoint = responseRange.FindAfterOrDefault(initFreq.Value);

                // The starting values are written straight into the _slope, _frequency and _gain
                // fields rather than through the Slope, Frequency and Gain properties that the
                // dials use later.
                var result = new LowShelfEqCurveViewModel(
                    polyLine,
                    colors,
                    freqResponse,
                    new CurveFillChangeNotificationProvider(colors, initGain.Value))
                {
                    Name = name,
                    FirstResponse = freqResponse.First(),
                    LastResponse = freqResponse.Last(),
                    ChartStyle = chartStyle,
                    _slope = initSlope,
                    _frequency = initFreq,
                    _gain = initGain,
                    SlopeFilter = slopeFilter,
                    FrequencyFilter = frequencyFilter,
                    GainFilter = gainFilter,
                    RangePoint = rangePoint,
                    ResponseRange = responseRange,
                };

                // Dispatcher.Invoke runs the label's construction on the WPF application's UI
                // thread and waits for the result, so this method can be called from another
                // thread.
                var dragHandle = Application.Current.Dispatcher.Invoke(() => new CurveDragHandleLabel(result, colors));
                result.Attach(dragHandle);

                // Each dial reads and writes the view model through these closures. It starts at
                // the Index of the snapped step, so its position matches the stored value.
                var gainProvider = new DoubleDialCursorProvider(gainQuants, () => result.Gain, v => result.Gain = v) { Index = initGain.Index };
                var slopeProvider = new DoubleDialCursorProvider(slopeQuants, () => result.Slope, v => result.Slope = v) { Index = initSlope.Index };
                var freqProvider = new DoubleDialCursorProvider(freqQuants, () => result.Frequency, v => result.Frequency = v) { Index = initFreq.Index };

                result.GainCursor = gainProvider;
                result.SlopeCursor = slopeProvider;
                result.FrequencyCursor = freqProvider;

                // The coefficients for the starting range frequency, gain and slope are computed
                // once here and evaluated into freqResponse, so the curve has its shape before it
                // is returned; the calculator is then handed to the view model.
                var calculator = _shelfFilterFactory.CreateLowShelf(false, new BiquadConformalMapFactory());
                var biquads = calculator.Calc(rangePoint.Frequency, initGain.Value, initSlope.Value);

                freqResponse.Evaluate(biquads);

                result.Calculator = calculator;

                return result;
            }
        }

        /// <summary>
        /// Follows the same steps as CreateLowShelfCurve, but builds a high-shelf view model with a
        /// high-shelf coefficient calculator.
        /// </summary>
        public HighShelfEqCurveViewModel CreateHighShelfCurve(
            string name,
            string label,
            IEqCurveColors colors,
            ChartStyleInfo chartStyle,
            ResponseFreqRangeCollection responseRange,
            IReadOnlyList<IQuantisedItem> gainQuants,
            IReadOnlyList<IQuantisedItem> freqQuants,
            IReadOnlyList<IQuantisedItem> slopeQuants,
            double initialFrequency,
            double initialGain,
            double initialSlope,
            bool flattenVisible)
        {
            var polyLine = _polylineFactory.Create(colors);

            using (var rfProvider = _findNearestQantDblFact.CreateExport())
            {
                var gainFilter = rfProvider.Value.Create(FindNearestQuantisedValuePolicy.EqualOrClosest, gainQuants);
                var slopeFilter = rfProvider.Value.Create(FindNearestQuantisedValuePolicy.EqualOrClosest, slopeQuants);
                var frequencyFilter = rfProvider.Value.Create(FindNearestQuantisedValuePolicy.EqualOrClosest, freqQuants);

                var freqResponse = new FrequencyResponseCollection(name, responseRange);

                var initGain = gainFilter.Parse(initialGain);
                var initFreq = frequencyFilter.Parse(initialFrequency);
                var initSlope = slopeFilter.Parse(initialSlope);
                var rangePoint = responseRange.FindAfterOrDefault(initFreq.Value);

                var result = new HighShelfEqCurveViewModel(
                    polyLine,
                    colors,
                    freqResponse,
                    new CurveFillChangeNotificationProvider(colors, initGain.Value))
                {
                    Name = name,
                    FirstResponse = freqResponse.First(),
                    LastResponse = freqResponse.Last(),
                    ChartStyle = chartStyle,
                    _slope = initSlope,
                    _frequency = initFreq,
                    _gain = initGain,
                    SlopeFilter = slopeFilter,
                    FrequencyFilter = frequencyFilter,
                    GainFilter = gainFilter,
                    RangePoint = rangePoint,
                    ResponseRange = responseRange,
                };

                var dragHandle = Application.Current.Dispatcher.Invoke(() => new CurveDragHandleLabel(result, colors));
                result.Attach(dragHandle);

                Console.WriteLine($"{name} / {result.Id} created");

                var gainProvider = new DoubleDialCursorProvider(gainQuants, () => result.Gain, v => result.Gain = v) { Index = initGain.Index };
                var slopeProvider = new DoubleDialCursorProvider(slopeQuants, () => result.Slope, v => result.Slope = v) { Index = initSlope.Index };
                var freqProvider = new DoubleDialCursorProvider(freqQuants, () => result.Frequency, v => result.Frequency = v) { Index = initFreq.Index };

                result.GainCursor = gainProvider;
                result.SlopeCursor = slopeProvider;
                result.FrequencyCursor = freqProvider;

                var calculator = _shelfFilterFactory.CreateHighShelf(false, new BiquadConformalMapFactory());
                var biquads = calculator.Calc(rangePoint.Frequency, initGain.Value, initSlope.Value);

                freqResponse.Evaluate(biquads);

                result.Calculator = calculator;

                return result;
            }
        }

        /// <summary>
        /// The FIR high-shelf variant takes no initial slope and gets no slope dial. It stores the
        /// enabled flag both in _isEnabled and, after the calculator is attached, through
        /// IsEnabled.
        /// </summary>
        public InputFirHighShelfEqCurveViewModel CreateInputFirHighShelfCurve(
            string name,
            string label,
            IEqCurveColors colors,
            ChartStyleInfo chartStyle,
            ResponseFreqRangeCollection responseRange,
            IReadOnlyList<IQuantisedItem> gainQuants,
            IReadOnlyList<IQuantisedItem> freqQuants,
            IReadOnlyList<IQuantisedItem> slopeQuants,
            double initialFrequency,
            double initialGain, bool isEnabled)
        {
            var polyLine = _polylineFactory.Create(colors);

            using (var rfProvider = _findNearestQantDblFact.CreateExport())
            {
                var gainFilter = rfProvider.Value.Create(FindNearestQuantisedValuePolicy.EqualOrClosest, gainQuants);
                var slopeFilter = rfProvider.Value.Create(FindNearestQuantisedValuePolicy.EqualOrClosest, slopeQuants);
                var frequencyFilter = rfProvider.Value.Create(FindNearestQuantisedValuePolicy.EqualOrClosest, freqQuants);

                var freqResponse = new FrequencyResponseCollection(name, responseRange);

                var initGain = gainFilter.Parse(initialGain);
                var initFreq = frequencyFilter.Parse(initialFrequency);
                // The slope is not a parameter here. The fixed value 12 is snapped to the slope
                // steps and used only for _firSlope and the starting coefficients.
                var initSlope = slopeFilter.Parse(12);
                var rangePoint = responseRange.FindAfterOrDefault(initFreq.Value);

                var result = new InputFirHighShelfEqCurveViewModel(
                    polyLine,
                    colors,
                    freqResponse,
                    new CurveFillChangeNotificationProvider(colors, initGain.Value))
                {
                    Name = name,
                    FirstResponse = freqResponse.First(),
                    LastResponse = freqResponse.Last(),
                    ChartStyle = chartStyle,
                    FrequencyFilter = frequencyFilter,
                    GainFilter = gainFilter,
                    RangePoint = rangePoint,
                    ResponseRange = responseRange,
                    _firSlope = initSlope,
                    _frequency = initFreq,
                    _gain = initGain,
                    _isEnabled = isEnabled,
                };

                var dragHandle = Application.Current.Dispatcher.Invoke(() => new CurveDragHandleLabel(result, colors));
                result.Attach(dragHandle);

                Console.WriteLine($"{name} / {result.Id} created");

                var gainProvider = new DoubleDialCursorProvider(gainQuants, () => result.Gain, v => result.Gain = v) { Index = initGain.Index };
                var freqProvider = new DoubleDialCursorProvider(freqQuants, () => result.Frequency, v => result.Frequency = v) { Index = initFreq.Index };

                result.GainCursor = gainProvider;
                result.FrequencyCursor = freqProvider;

                var calculator = _shelfFilterFactory.CreateHighShelf(false, new BiquadConformalMapFactory());
                var biquads = calculator.Calc(rangePoint.Frequency, initGain.Value, initSlope.Value);

                freqResponse.Evaluate(biquads);

                result.Calculator = calculator;
                result.IsEnabled = isEnabled;

                return result;
            }
        }
    }

    /// <summary>
    /// Keeps a running point-by-point sum of several response curves. The debugger view shows the
    /// name, the number of subscribed curves and how many curve changes have been handled.
    /// </summary>
    [DebuggerDisplay("{_name,nq}  {_subscriptionCount} subscribers(s)   {_alteredInvocationCount} invocation(s)  {nameof(SummedFrequencyResponseCollection),nq}")]
    public sealed class SummedFrequencyResponseCollection : IDisposable
    {
        private readonly string _name;
        /// <summary>
        /// These are the curves being summed, guarded by _freqResponseLockObject; each curve has
        /// Response_Altered attached for as long as it is in this list.
        /// </summary>
        private readonly List<FrequencyResponseCollection> _allFreqResponses;
        /// <summary>
        /// Holds the curve that raised the last change event. It is reset to null by Subscribe and
        /// Unsubscribe, so the next change event rebuilds the anchor for the new set of curves.
        /// </summary>
        private FrequencyResponseCollection? _alteredFreqResponse;
        /// <summary>
        /// While one curve is changing, this holds the sum of every other curve; after Subscribe or
        /// Unsubscribe it holds the sum of all curves.
        /// </summary>
        private List<FreqResponseSumItem>? _anchoredSummedResponse;
        private bool _isDisposed;
        private int _subscriptionCount = 0;
        private int _alteredInvocationCount = 0;
        private readonly IEventAggregator _eventAggregator;
        private readonly object _lockObject;
        private readonly object _freqResponseLockObject;
        /// <summary>
        /// This is the published total, guarded by _lockObject and copied out by GetList.
        /// </summary>
        private readonly List<FreqResponseSumItem> _baseCollection;

        public SummedFrequencyResponseCollection(string name, IEventAggregator EventAggregator)
        {
            _baseCollection = new List<FreqResponseSumItem>();
            _eventAggregator = EventAggregator;
            _freqResponseLockObject = new object();
            _lockObject = new object();
            _name = name;
            lock (_freqResponseLockObject)
            {
                _allFreqResponses = new List<FrequencyResponseCollection>();
            }
        }

        public event EventHandler? Altered;

        /// <summary>
        /// Adds only the curves not already present, so duplicates are ignored; a null or empty
        /// sequence throws InvalidOperationException. The total is rebuilt and Altered raised only
        /// when at least one curve was new.
        /// </summary>
        public void Subscribe(IEnumerable<FrequencyResponseCollection> responses)
        {
            if (responses is null) { throw new InvalidOperationException(); }

            var responseList = responses.ToList();

            if (!responseList.Any()) { throw new InvalidOperationException(); }

            bool isAltered = false;

            responseList.ForEach(r =>
            {
                lock (_freqResponseLockObject)
                {
                    if (!_allFreqResponses.Contains(r))
                    {
                        isAltered = true;
                        _allFreqResponses.Add(r);
                        r.Altered += Response_Altered;
                        _subscriptionCount++;
                    }
                }
            });

            if (isAltered)
            {
                _alteredFreqResponse = null;

                // Any failure while summing is published as an InsertErrorEvent log entry and then
                // rethrown to the caller.
                try
                {
                    lock (_freqResponseLockObject)
                    {
                        if (!_allFreqResponses.Any())
                        {
                            _anchoredSummedResponse!.ForEach(i => i.ResponseSum = 0);
                            OnRaiseAltered();
                            return;
                        }
                        _anchoredSummedResponse = Sum(_allFreqResponses);
                    }
                }
                catch (Exception e)
                {
                    _eventAggregator.GetEvent<InsertErrorEvent>().Publish(new LogInformation { Title = "Exception thrown summing frequencies", Details = e.ToString() });
                    throw;
                }

                // The new total replaces the published list under _lockObject, the same lock
                // GetList takes, so a reader never copies a half-filled list.
                lock (_lockObject)
                {
                    _baseCollection.Clear();
                    _baseCollection.AddRange(_anchoredSummedResponse!);
                }

                OnRaiseAltered();
            }
        }

        /// <summary>
        /// Removes the given curves and detaches their handlers, ignoring curves that are not
        /// present; a null or empty sequence throws InvalidOperationException.
        /// </summary>
        public void Unsubscribe(IEnumerable<FrequencyResponseCollection> responses)
        {
            if (responses is null) { throw new InvalidOperationException(); }

            bool isAltered = false;

            var responseList = responses.ToList();

            if (!responseList.Any()) { throw new InvalidOperationException(); }

            lock (_freqResponseLockObject)
            {
                responseList.ForEach(r =>
                {
                    if (_allFreqResponses.Remove(r))
                    {
                        isAltered = true;
                        r.Altered -= Response_Altered;
                        _subscriptionCount--;
                    }
                });
            }

            if (isAltered)
            {
                _alteredFreqResponse = null;

                lock (_freqResponseLockObject)
                {
                    // Once the last curve is removed, the existing points are kept with their sums
                    // set to zero instead of being cleared, so readers still get the same
                    // frequencies, all at 0.
                    if (!_allFreqResponses.Any())
                    {
                        _anchoredSummedResponse!.ForEach(i => i.ResponseSum = 0);
                        lock (_lockObject) { _baseCollection.ForEach(i => i.ResponseSum = 0); }
                        OnRaiseAltered();
                        return;
                    }
                    _anchoredSummedResponse = Sum(_allFreqResponses);
                }

                lock (_lockObject)
                {
                    _baseCollection.Clear();
                    _baseCollection.AddRange(_anchoredSummedResponse!);
                }

                OnRaiseAltered();
            }
        }

        /// <summary>
        /// Adds the curves position by position onto copies of the first curve's points, so every
        /// other curve is expected to have the same frequency order and no more points than the
        /// first. For example, responses [1, 2, 3] and [0.5, 0.5, 0.5] give sums [1.5, 2.5, 3.5].
        /// </summary>
        private List<FreqResponseSumItem> Sum(List<FrequencyResponseCollection> items)
        {
            if (!items.Any())
            {
                return new List<FreqResponseSumItem>();
            }

            var summedResponse =
                items
                    .First()
                    .Select(i => new FreqResponseSumItem
                    {
                        LogFrequency = i.LogFrequency,
                        Frequency = i.Frequency,
                        ResponseSum = i.Response
                    }).ToList();

            items.Skip(1).ToList().ForEach(otherCurve =>
            {
                int i = 0;

                otherCurve.ToList().ForEach(fr => summedResponse[i++].ResponseSum += fr.Response);
            });

            return summedResponse;
        }

        private void OnRaiseAltered()
        {
            Altered?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Handles a change to one curve without summing every curve again. The sum of the other
        /// curves is computed once and cached as the anchor while the same curve keeps changing,
        /// and each event only adds that curve's current response to it. With curves A, B and C,
        /// B's first event sums A + C; later B events compute anchor + B, and a first event from C
        /// re-anchors on A + B.
        /// </summary>
        private void Response_Altered(object? sender, EventArgs e)
        {
            _alteredInvocationCount++;
            var s = (FrequencyResponseCollection)sender!;
            if (s != _alteredFreqResponse)
            {
                var others = _allFreqResponses.Except(new[] { s }).ToList();

                // With no other curve the anchor is zero at the altered curve's frequencies.
                _anchoredSummedResponse = others.Any()
                    ? Sum(others)
                    : s.Select(i => new FreqResponseSumItem { LogFrequency = i.LogFrequency, Frequency = i.Frequency }).ToList();

                _alteredFreqResponse = s;
            }

            lock (_lockObject)
            {
                _baseCollection.Clear();
                // Zip pairs anchor and altered points by position and stops at the end of the
                // shorter list.
                _baseCollection.AddRange(
                    _anchoredSummedResponse!.Zip(_alteredFreqResponse!, (s, a) => new FreqResponseSumItem
                    {
                        ResponseSum = a.Response + s.ResponseSum,
                        LogFrequency = s.LogFrequency,
                        Frequency = s.Frequency
                    }));
            }

            OnRaiseAltered();
        }

        /// <summary>
        /// Returns a copy, so callers can enumerate it while change handlers replace the published
        /// list.
        /// </summary>
        public List<FreqResponseSumItem> GetList()
        {
            lock (_lockObject)
            {
                return _baseCollection.ToList();
            }
        }

        /// <summary>
        /// Detaches from every curve so those curves stop calling into this instance, then drops
        /// all cached lists; any later call does nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    _allFreqResponses.ForEach(i => i.Altered -= Response_Altered);
                    _allFreqResponses.Clear();
                    _anchoredSummedResponse?.Clear();
                    _anchoredSummedResponse = null;
                    _alteredFreqResponse = null;
                    _baseCollection.Clear();
                }
                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
