/*
 * Turns each EQ or filter point of a multi-channel selection into one draggable curve backed by
 * observers over the matching entities of every selected channel. Each concrete Init gathers every
 * channel's value and hide-flag entities, registers them with the observers and starts them, then
 * moves the curve to the common value or to a default entity while IsLoading is set. Curve edits
 * come back through an event or PropertyChanged and, unless loading, are written to every
 * registered entity through ApplyAll. The base class tracks each observer so that Clear and
 * Dispose reach them all, and each subclass also unhooks its curve handler before the observers
 * are disposed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Media;
using Prism.Mvvm;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Security;
using Daltetia.Tune.Charting.Curves;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    /// <summary>
    /// One curve standing for the same EQ point of several channels. A value that all visible
    /// channels share is drawn; otherwise the curve shows the device default. Moving the curve
    /// writes the new value to every channel on which it is not concealed.
    /// </summary>
    internal abstract class MultiValueResponseCurveParamViewModelBase : BindableBase, IDisposable
    {
        private Brush _curveColor;
        private Brush _curveColorHighOpacity;

        /// <summary>
        /// Set while the curve is being moved to the loaded values, so that move is not written
        /// back to the channels.
        /// </summary>
        protected bool IsLoading { get; set; }

        public string Title { get; set; }

        public int Index { get; set; }

        public Brush CurveColor
        {
            get => _curveColor;
            set => SetProperty(ref _curveColor, value);
        }

        public Brush CurveColorHighOpacity
        {
            get => _curveColorHighOpacity;
            set => SetProperty(ref _curveColorHighOpacity, value);
        }

        /// <summary>
        /// Clear and Dispose actions of every observer made through Observe or Track, kept in
        /// creation order; Clear and Dispose run them in that order.
        /// </summary>
        private readonly List<TrackedObserver> _observers = new List<TrackedObserver>();

        /// <summary>
        /// Two channels count as sharing a value only when their getValue results are equal under
        /// ==, an exact double comparison, so 1000.0 and 1000.0001 count as different. The
        /// concealed-provider lifetime context passes to the observer.
        /// </summary>
        protected MultipleEntityValueHidePairObserverViewModel<TValue, THide> Observe<TValue, THide>(string id,
            Func<TValue, double> getValue, Func<THide, int> getHide, ExportLifetimeContext<IIsConcealedProvider> concealedProvider)
            where TValue : EntityBase where THide : EntityBase
        {
            return Track(new MultipleEntityValueHidePairObserverViewModel<TValue, THide>(id, (a, b) => getValue(a) == getValue(b), getHide, concealedProvider));
        }

        /// <summary>
        /// Any observer a subclass builds must go through Track, or Clear and Dispose will not
        /// reach it. Wrapping the observer in delegates lets observers of different generic types
        /// share one list.
        /// </summary>
        protected MultipleEntityValueHidePairObserverViewModel<TValue, THide> Track<TValue, THide>(MultipleEntityValueHidePairObserverViewModel<TValue, THide> observer)
            where TValue : EntityBase where THide : EntityBase
        {
            _observers.Add(new TrackedObserver(observer.Clear, observer.Dispose));
            return observer;
        }

        /// <summary>
        /// Stops observing the channels; the next Init registers a new selection.
        /// </summary>
        public void Clear() => _observers.ForEach(i => i.Clear());

        /// <summary>
        /// Derived classes override this to unhook their curve handler and then call base, so the
        /// observers are disposed last.
        /// </summary>
        public virtual void Dispose() => _observers.ForEach(i => i.Dispose());

        /// <summary>
        /// Stores the observer's own Clear and Dispose as delegates, which removes the generic type
        /// arguments from the list element type.
        /// </summary>
        private sealed class TrackedObserver
        {
            public TrackedObserver(Action clear, Action dispose)
            {
                Clear = clear;
                Dispose = dispose;
            }

            public Action Clear { get; }

            public Action Dispose { get; }
        }
    }

    /// <summary>
    /// Bell of several channels.
    /// </summary>
    internal abstract class MultiValueBellResponseCurveParamViewModelBase<TFrequency, TGain, TWidth> : MultiValueResponseCurveParamViewModelBase
        where TFrequency : EntityBase where TGain : EntityBase where TWidth : EntityBase
    {
        private readonly Func<TFrequency, double> _getFrequency;
        private readonly Action<TFrequency, double> _setFrequency;
        private readonly Func<TGain, double> _getGain;
        private readonly Action<TGain, double> _setGain;
        private readonly Func<TWidth, double> _getWidth;
        private readonly Action<TWidth, double> _setWidth;
        private readonly TFrequency _defaultFrequency;
        private readonly TGain _defaultGain;
        private readonly TWidth _defaultWidth;
        private bool _isFlat;

        /// <summary>
        /// Each of the three observers gets its own concealed-provider export, and its id is built
        /// from the bell index; for index 3 the frequency id is "bell.3.multi.freq". Hide values
        /// are read from the hide entity's Value.
        /// </summary>
        protected MultiValueBellResponseCurveParamViewModelBase(int index, BellCurveViewModel curve,
            TFrequency defaultFrequency, Func<TFrequency, double> getFrequency, Action<TFrequency, double> setFrequency,
            TGain defaultGain, Func<TGain, double> getGain, Action<TGain, double> setGain,
            TWidth defaultWidth, Func<TWidth, double> getWidth, Action<TWidth, double> setWidth,
            ExportFactory<IIsConcealedProvider> concealedProviderFactory)
        {
            Index = index;
            Curve = curve;
            _defaultFrequency = defaultFrequency;
            _getFrequency = getFrequency;
            _setFrequency = setFrequency;
            _defaultGain = defaultGain;
            _getGain = getGain;
            _setGain = setGain;
            _defaultWidth = defaultWidth;
            _getWidth = getWidth;
            _setWidth = setWidth;
            Frequency = Observe<TFrequency, BellHideFrequency>($"bell.{index}.multi.freq", getFrequency, h => h.Value, concealedProviderFactory.CreateExport());
            Gain = Observe<TGain, BellHideGain>($"bell.{index}.multi.gain", getGain, h => h.Value, concealedProviderFactory.CreateExport());
            Width = Observe<TWidth, BellHideWidth>($"bell.{index}.multi.width", getWidth, h => h.Value, concealedProviderFactory.CreateExport());
            // The curve holds this handler until Dispose removes it, so an undisposed view model
            // stays reachable through the curve.
            Curve.EqPointAltered += Curve_EqPointAltered;
        }

        public BellCurveViewModel Curve { get; }

        public MultipleEntityValueHidePairObserverViewModel<TFrequency, BellHideFrequency> Frequency { get; }

        public MultipleEntityValueHidePairObserverViewModel<TGain, BellHideGain> Gain { get; }

        public MultipleEntityValueHidePairObserverViewModel<TWidth, BellHideWidth> Width { get; }

        public bool IsFlat
        {
            get => _isFlat;
            set => SetProperty(ref _isFlat, value);
        }


        /// <summary>
        /// Clear comes first so entities of the previous selection stop being observed. All
        /// channels are registered before any observer starts, and the curve is moved only after
        /// every observer has started.
        /// </summary>
        protected void Load(IEnumerable<(TFrequency frequency, BellHideFrequency frequencyHide, TGain gain, BellHideGain gainHide, TWidth width, BellHideWidth widthHide)> channels)
        {
            Clear();
            foreach (var channel in channels)
            {
                Frequency.Register(channel.frequency, channel.frequencyHide);
                Gain.Register(channel.gain, channel.gainHide);
                Width.Register(channel.width, channel.widthHide);
            }
            Frequency.Start();
            Gain.Start();
            Width.Start();

            // Setting the curve's properties raises EqPointAltered. Without this flag, a
            // disagreement would write the default onto every channel; for example, channels at 1
            // kHz and 2 kHz would both be reset to the default frequency.
            IsLoading = true;
            try
            {
                // When the observer has no unambiguous value, the default entity's value is drawn
                // and no channel changes. Two channels both at 1 kHz put the curve at 1 kHz; 1 kHz
                // and 2 kHz show the default instead.
                Curve.Frequency = _getFrequency(Frequency.UnambiguousValue ?? _defaultFrequency);
                Curve.Gain = _getGain(Gain.UnambiguousValue ?? _defaultGain);
                Curve.Width = _getWidth(Width.UnambiguousValue ?? _defaultWidth);
            }
            finally
            {
                // The finally block resets the flag even when a curve setter throws, so later
                // drags are not silently ignored.
                IsLoading = false;
            }
        }

        /// <summary>
        /// Only the parts the event flags as altered are written. A drag that changes just the gain
        /// sets every channel's gain to e.Gain and leaves differing frequencies and widths
        /// untouched.
        /// </summary>
        private void Curve_EqPointAltered(object sender, BellCurveEqPointAlteredEventArgs e)
        {
            if (IsLoading) return;
            if (e.IsFrequencyAltered) Frequency.ApplyAll(v => _setFrequency(v, e.Frequency));
            if (e.IsGainAltered) Gain.ApplyAll(v => _setGain(v, e.Gain));
            if (e.IsWidthAltered) Width.ApplyAll(v => _setWidth(v, e.Width));
        }

        public override void Dispose()
        {
            // The handler is removed before the observers are disposed, so no late curve event can
            // reach a disposed observer.
            Curve.EqPointAltered -= Curve_EqPointAltered;
            base.Dispose();
        }
    }

    /// <summary>
    /// Input bell entities expose their value through Value, so each getter and setter lambda just
    /// reads or writes that property.
    /// </summary>
    internal sealed class MultiValueInputBellResponseCurveParamViewModel : MultiValueBellResponseCurveParamViewModelBase<BellFrequencyInput, BellGainInput, BellWidthInput>
    {
        public MultiValueInputBellResponseCurveParamViewModel(int index, BellCurveViewModel curve,
            BellFrequencyInput defaultFrequency, BellGainInput defaultGain, BellWidthInput defaultWidth,
            ExportFactory<IIsConcealedProvider> concealedProviderFactory)
            : base(index, curve,
                   defaultFrequency, e => e.Value, (e, v) => e.Value = v,
                   defaultGain, e => e.Value, (e, v) => e.Value = v,
                   defaultWidth, e => e.Value, (e, v) => e.Value = v,
                   concealedProviderFactory)
        {
        }

        /// <summary>
        /// Each list entry holds one channel's entities for this bell. The projection is lazy and
        /// is enumerated inside Load after its Clear.
        /// </summary>
        public void Init(KeyValuePair<int, List<InputBellParamsValues>> bell)
        {
            Load(bell.Value.Select(i => (i.Frequency, i.FrequencyHide, i.Gain, i.GainHide, i.Width, i.WidthHide)));
        }
    }

    internal sealed class MultiValueOutputBellResponseCurveParamViewModel : MultiValueBellResponseCurveParamViewModelBase<BellFrequencyOutput, BellGainOutput, BellWidthOutput>
    {
        public MultiValueOutputBellResponseCurveParamViewModel(int index, BellCurveViewModel curve,
            BellFrequencyOutput defaultFrequency, BellGainOutput defaultGain, BellWidthOutput defaultWidth,
            ExportFactory<IIsConcealedProvider> concealedProviderFactory)
            : base(index, curve,
                   defaultFrequency, e => e.Value, (e, v) => e.Value = v,
                   defaultGain, e => e.Value, (e, v) => e.Value = v,
                   defaultWidth, e => e.Value, (e, v) => e.Value = v,
                   concealedProviderFactory)
        {
        }

        public void Init(KeyValuePair<int, List<OutputBellParamsValues>> bell)
        {
            // Same projection as the input bell, over output bell entities.
            Load(bell.Value.Select(i => (i.Frequency, i.FrequencyHide, i.Gain, i.GainHide, i.Width, i.WidthHide)));
        }
    }

    /// <summary>
    /// Output bell values of one channel, each beside its hide flag.
    /// </summary>
    internal sealed class OutputBellParamsValues
    {
        public BellHideFrequency FrequencyHide { get; set; }
        public BellFrequencyOutput Frequency { get; set; }

        public BellHideGain GainHide { get; set; }
        public BellGainOutput Gain { get; set; }

        public BellHideWidth WidthHide { get; set; }
        public BellWidthOutput Width { get; set; }
    }

    /// <summary>
    /// Shelf (low or high) of several channels.
    /// </summary>
    internal abstract class MultiValueShelfCurveParamViewModelBase<TFrequency, THideFrequency, TGain, THideGain, TSlope, THideSlope> : MultiValueResponseCurveParamViewModelBase
        where TFrequency : EntityBase where THideFrequency : EntityBase
        where TGain : EntityBase where THideGain : EntityBase
        where TSlope : EntityBase where THideSlope : EntityBase
    {
        private readonly Func<TFrequency, double> _getFrequency;
        private readonly Action<TFrequency, double> _setFrequency;
        private readonly Func<TGain, double> _getGain;
        private readonly Action<TGain, double> _setGain;
        private readonly Func<TSlope, double> _getSlope;
        private readonly Action<TSlope, double> _setSlope;
        private readonly TFrequency _defaultFrequency;
        private readonly TGain _defaultGain;
        private readonly TSlope _defaultSlope;
        private readonly Action<double, double, double> _moveCurve;

        /// <summary>
        /// The id prefixes observer ids; "input.low.shelf" with index 0 gives
        /// "input.low.shelf.0.multi.freq". moveCurve lets each subclass set frequency, gain and
        /// slope on its concrete curve type. Subscribing OnCurveAltered to that curve's event is
        /// left to the subclass, which also removes it in Dispose.
        /// </summary>
        protected MultiValueShelfCurveParamViewModelBase(string id, int index, ResponseCurveBase curve,
            TFrequency defaultFrequency, Func<TFrequency, double> getFrequency, Action<TFrequency, double> setFrequency, Func<THideFrequency, int> getFrequencyHide,
            TGain defaultGain, Func<TGain, double> getGain, Action<TGain, double> setGain, Func<THideGain, int> getGainHide,
            TSlope defaultSlope, Func<TSlope, double> getSlope, Action<TSlope, double> setSlope, Func<THideSlope, int> getSlopeHide,
            Action<double, double, double> moveCurve,
            ExportFactory<IIsConcealedProvider> concealedProviderFactory)
        {
            Index = index;
            CurveBase = curve;
            _defaultFrequency = defaultFrequency;
            _getFrequency = getFrequency;
            _setFrequency = setFrequency;
            _defaultGain = defaultGain;
            _getGain = getGain;
            _setGain = setGain;
            _defaultSlope = defaultSlope;
            _getSlope = getSlope;
            _setSlope = setSlope;
            _moveCurve = moveCurve;
            Frequency = Observe($"{id}.{index}.multi.freq", getFrequency, getFrequencyHide, concealedProviderFactory.CreateExport());
            Gain = Observe($"{id}.{index}.multi.gain", getGain, getGainHide, concealedProviderFactory.CreateExport());
            Slope = Observe($"{id}.{index}.multi.slope", getSlope, getSlopeHide, concealedProviderFactory.CreateExport());
        }

        protected ResponseCurveBase CurveBase { get; }

        public MultipleEntityValueHidePairObserverViewModel<TFrequency, THideFrequency> Frequency { get; }

        public MultipleEntityValueHidePairObserverViewModel<TGain, THideGain> Gain { get; }

        public MultipleEntityValueHidePairObserverViewModel<TSlope, THideSlope> Slope { get; }


        /// <summary>
        /// This follows the same order as the bell Load: clear, register every channel, start all
        /// three observers, then move the curve with IsLoading set.
        /// </summary>
        protected void Load(IEnumerable<(TFrequency frequency, THideFrequency frequencyHide, TGain gain, THideGain gainHide, TSlope slope, THideSlope slopeHide)> channels)
        {
            Clear();
            foreach (var channel in channels)
            {
                Frequency.Register(channel.frequency, channel.frequencyHide);
                Gain.Register(channel.gain, channel.gainHide);
                Slope.Register(channel.slope, channel.slopeHide);
            }
            Frequency.Start();
            Gain.Start();
            Slope.Start();

            IsLoading = true;
            try
            {
                // All three values go to the curve in one moveCurve call. Each is either the
                // common value or the default entity's value; for example, a common gain of -3
                // with differing frequencies moves the curve to the default frequency at -3.
                _moveCurve(_getFrequency(Frequency.UnambiguousValue ?? _defaultFrequency),
                           _getGain(Gain.UnambiguousValue ?? _defaultGain),
                           _getSlope(Slope.UnambiguousValue ?? _defaultSlope));
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// This is protected so the subclasses can subscribe it to their curve's EqPointAltered
        /// event. As with bells, only the flagged parts are written.
        /// </summary>
        protected void OnCurveAltered(object sender, ShelfCurveEqPointAlteredEventArgs e)
        {
            if (IsLoading) return;
            if (e.IsFrequencyAltered) Frequency.ApplyAll(v => _setFrequency(v, e.Frequency));
            if (e.IsGainAltered) Gain.ApplyAll(v => _setGain(v, e.Gain));
            if (e.IsSlopeAltered) Slope.ApplyAll(v => _setSlope(v, e.Slope));
        }
    }

    internal sealed class MultiValueInputLowShelfCurveParamViewModel
        : MultiValueShelfCurveParamViewModelBase<EqLowShelfFrequencyInput, EqLowShelfHideFrequencyInput, EqLowShelfGainInput, EqLowShelfHideGainInput, EqLowShelfSlopeInput, EqLowShelfHideSlopeInput>
    {
        public MultiValueInputLowShelfCurveParamViewModel(int index, LowShelfEqCurveViewModel curve,
            EqLowShelfFrequencyInput defaultFrequency, EqLowShelfGainInput defaultGain, EqLowShelfSlopeInput defaultSlope,
            ExportFactory<IIsConcealedProvider> concealedProviderFactory)
            : base("input.low.shelf", index, curve,
                   defaultFrequency, e => e.Value, (e, v) => e.Value = v, h => h.Value,
                   defaultGain, e => e.Value, (e, v) => e.Value = v, h => h.Value,
                   defaultSlope, e => e.Value, (e, v) => e.Value = v, h => h.Value,
                   (f, g, s) => { curve.Frequency = f; curve.Gain = g; curve.Slope = s; },
                   concealedProviderFactory)
        {
            Curve = curve;
            // Subscribed after base construction has built the observers that the handler writes
            // to.
            Curve.EqPointAltered += OnCurveAltered;
        }

        public LowShelfEqCurveViewModel Curve { get; }

        /// <summary>
        /// Each entry in the list holds one input channel's low-shelf entities.
        /// </summary>
        public void Init(List<MultiValueInputLowShelfParams> channels)
        {
            Load(channels.Select(i => (i.Freq, i.HideFreq, i.Gain, i.HideGain, i.Slope, i.HideSlope)));
        }

        public override void Dispose()
        {
            Curve.EqPointAltered -= OnCurveAltered;
            base.Dispose();
        }
    }

    internal sealed class MultiValueOutputLowShelfCurveParamViewModel
        : MultiValueShelfCurveParamViewModelBase<EqLowShelfFrequencyOutput, EqLowShelfHideFrequencyOutput, EqLowShelfGainOutput, EqLowShelfHideGainOutput, EqLowShelfSlopeOutput, EqLowShelfHideSlopeOutput>
    {
        public MultiValueOutputLowShelfCurveParamViewModel(int index, LowShelfEqCurveViewModel curve,
            EqLowShelfFrequencyOutput defaultFrequency, EqLowShelfGainOutput defaultGain, EqLowShelfSlopeOutput defaultSlope,
            ExportFactory<IIsConcealedProvider> concealedProviderFactory)
            : base("output.low.shelf", index, curve,
                   defaultFrequency, e => e.Value, (e, v) => e.Value = v, h => h.Value,
                   defaultGain, e => e.Value, (e, v) => e.Value = v, h => h.Value,
                   defaultSlope, e => e.Value, (e, v) => e.Value = v, h => h.Value,
                   (f, g, s) => { curve.Frequency = f; curve.Gain = g; curve.Slope = s; },
                   concealedProviderFactory)
        {
            Curve = curve;
            Curve.EqPointAltered += OnCurveAltered;
        }

        public LowShelfEqCurveViewModel Curve { get; }

        public void Init(IEnumerable<Tuple<DriveModule, IOutputDspModel>> selection)
        {
            // For each selected output, this finds the low-shelf group whose Index equals this
            // view model's Index and fetches its six entities by type. First throws when a channel
            // has no such group, and the DriveModule in Item1 is not read. ToList evaluates the
            // whole selection before Load clears the observers.
            Load(selection.Select(i => new EntityPickerProvider(i.Item2.EqCurveParameters.OfType<LowShelfEqParameters>().First(p => p.Index == Index).Values))
                          .Select(p => (p.FetchOne<EqLowShelfFrequencyOutput>(), p.FetchOne<EqLowShelfHideFrequencyOutput>(),
                                        p.FetchOne<EqLowShelfGainOutput>(), p.FetchOne<EqLowShelfHideGainOutput>(),
                                        p.FetchOne<EqLowShelfSlopeOutput>(), p.FetchOne<EqLowShelfHideSlopeOutput>())).ToList());
        }

        public override void Dispose()
        {
            Curve.EqPointAltered -= OnCurveAltered;
            base.Dispose();
        }
    }

    internal sealed class MultiValueOutputHighShelfCurveParamViewModel
        : MultiValueShelfCurveParamViewModelBase<EqHighShelfFrequencyOutput, EqHighShelfHideFrequencyOutput, EqHighShelfGainOutput, EqHighShelfHideGainOutput, EqHighShelfSlopeOutput, EqHighShelfHideSlopeOutput>
    {
        public MultiValueOutputHighShelfCurveParamViewModel(int index, HighShelfEqCurveViewModel curve,
            EqHighShelfFrequencyOutput defaultFrequency, EqHighShelfGainOutput defaultGain, EqHighShelfSlopeOutput defaultSlope,
            ExportFactory<IIsConcealedProvider> concealedProviderFactory)
            : base("output.high.shelf", index, curve,
                   defaultFrequency, e => e.Value, (e, v) => e.Value = v, h => h.Value,
                   defaultGain, e => e.Value, (e, v) => e.Value = v, h => h.Value,
                   defaultSlope, e => e.Value, (e, v) => e.Value = v, h => h.Value,
                   (f, g, s) => { curve.Frequency = f; curve.Gain = g; curve.Slope = s; },
                   concealedProviderFactory)
        {
            Curve = curve;
            Curve.EqPointAltered += OnCurveAltered;
        }

        public HighShelfEqCurveViewModel Curve { get; }

        public void Init(IEnumerable<Tuple<DriveModule, IOutputDspModel>> selection)
        {
            // Same lookup as the output low shelf, over HighShelfEqParameters and the high-shelf
            // entity types.
            Load(selection.Select(i => new EntityPickerProvider(i.Item2.EqCurveParameters.OfType<HighShelfEqParameters>().First(p => p.Index == Index).Values))
                          .Select(p => (p.FetchOne<EqHighShelfFrequencyOutput>(), p.FetchOne<EqHighShelfHideFrequencyOutput>(),
                                        p.FetchOne<EqHighShelfGainOutput>(), p.FetchOne<EqHighShelfHideGainOutput>(),
                                        p.FetchOne<EqHighShelfSlopeOutput>(), p.FetchOne<EqHighShelfHideSlopeOutput>())).ToList());
        }

        public override void Dispose()
        {
            Curve.EqPointAltered -= OnCurveAltered;
            base.Dispose();
        }
    }

    /// <summary>
    /// FIR high shelf of several inputs: frequency, gain and the enable switch.
    /// </summary>
    internal sealed class MultiValueInputFirHighShelfResponseCurveParamViewModel : MultiValueResponseCurveParamViewModelBase
    {
        private readonly EqHighShelfFirFrequencyInput _defaultFrequency;
        private readonly EqHighShelfFirGainInput _defaultGain;
        private readonly EqHighShelfFirEnableInput _defaultEnable;

        /// <summary>
        /// There is a single FIR high shelf per input, so the observer ids are fixed rather than
        /// built from an index.
        /// </summary>
        public MultiValueInputFirHighShelfResponseCurveParamViewModel(InputFirHighShelfEqCurveViewModel curve,
            EqHighShelfFirFrequencyInput defaultFrequency, EqHighShelfFirGainInput defaultGain, EqHighShelfFirEnableInput defaultEnable,
            ExportFactory<IIsConcealedProvider> concealedProviderFactory)
        {
            Curve = curve;
            _defaultFrequency = defaultFrequency;
            _defaultGain = defaultGain;
            _defaultEnable = defaultEnable;
            Frequency = Observe<EqHighShelfFirFrequencyInput, EqHighShelfFirHideFrequencyInput>("fir.high.shelf.multi.freq", e => e.Value, h => h.Value, concealedProviderFactory.CreateExport());
            Gain = Observe<EqHighShelfFirGainInput, EqHighShelfFirHideGainInput>("fir.high.shelf.multi.gain", e => e.Value, h => h.Value, concealedProviderFactory.CreateExport());
            // Enable is compared on its Value directly instead of through Observe, because
            // Observe's getter has to return a double.
            Enable = Track(new MultipleEntityValueHidePairObserverViewModel<EqHighShelfFirEnableInput, EqHighShelfFirHideEnableInput>("fir.high.shelf.multi.enable",
                (a, b) => a.Value == b.Value, h => h.Value, concealedProviderFactory.CreateExport()));
            Curve.EqPointAltered += Curve_EqPointAltered;
        }

        public InputFirHighShelfEqCurveViewModel Curve { get; }

        public MultipleEntityValueHidePairObserverViewModel<EqHighShelfFirFrequencyInput, EqHighShelfFirHideFrequencyInput> Frequency { get; }

        public MultipleEntityValueHidePairObserverViewModel<EqHighShelfFirGainInput, EqHighShelfFirHideGainInput> Gain { get; }

        public MultipleEntityValueHidePairObserverViewModel<EqHighShelfFirEnableInput, EqHighShelfFirHideEnableInput> Enable { get; }


        public void Init(IEnumerable<IInputDspModel> channels)
        {
            Clear();
            foreach (var channel in channels)
            {
                // Single throws when a channel has no FirHighShelfEqParameters group, or more than
                // one.
                var picker = new EntityPickerProvider(channel.EqCurveParameters.OfType<FirHighShelfEqParameters>().Single().Values);
                Frequency.Register(picker.FetchOne<EqHighShelfFirFrequencyInput>(), picker.FetchOne<EqHighShelfFirHideFrequencyInput>());
                Gain.Register(picker.FetchOne<EqHighShelfFirGainInput>(), picker.FetchOne<EqHighShelfFirHideGainInput>());
                Enable.Register(picker.FetchOne<EqHighShelfFirEnableInput>(), picker.FetchOne<EqHighShelfFirHideEnableInput>());
            }
            Frequency.Start();
            Gain.Start();
            Enable.Start();

            IsLoading = true;
            try
            {
                // Each part is taken from the common entity or from the default entity's Value, so
                // Curve.IsEnabled shows the default when channels disagree.
                Curve.Frequency = (Frequency.UnambiguousValue ?? _defaultFrequency).Value;
                Curve.Gain = (Gain.UnambiguousValue ?? _defaultGain).Value;
                Curve.IsEnabled = (Enable.UnambiguousValue ?? _defaultEnable).Value;
            }
            finally
            {
                IsLoading = false;
            }
        }

        private void Curve_EqPointAltered(object sender, InputFirHighShelfCurveEqPointAlteredEventArgs e)
        {
            if (IsLoading) return;
            // These writes go straight to Value because this class keeps no setter delegates.
            if (e.IsFrequencyAltered) Frequency.ApplyAll(v => v.Value = e.Frequency);
            if (e.IsGainAltered) Gain.ApplyAll(v => v.Value = e.Gain);
            if (e.IsEnabledAltered) Enable.ApplyAll(v => v.Value = e.IsEnabled);
        }

        public override void Dispose()
        {
            Curve.EqPointAltered -= Curve_EqPointAltered;
            base.Dispose();
        }
    }

    /// <summary>
    /// High pass of several inputs: frequency and filter shape.
    /// </summary>
    internal sealed class MultiValueInputHighPassFilterParamViewModel : MultiValueResponseCurveParamViewModelBase
    {
        private readonly HpfFrequency _defaultFrequency;

        /// <summary>
        /// This takes one provider lifetime context instead of a factory, because the frequency and
        /// shape observers share that provider.
        /// </summary>
        public MultiValueInputHighPassFilterParamViewModel(InputHighPassCurveViewModel curve,
            ExportLifetimeContext<IIsConcealedProvider> concealedProvider, HpfFrequency defaultFrequency)
        {
            Curve = curve;
            _defaultFrequency = defaultFrequency;
            Frequency = Observe<HpfFrequency, HpfHideFrequency>("input.high.pass.multi.freq", e => e.Value, h => h.Value, concealedProvider);
            // Both observers use the one provider; only the frequency observer releases it.
            Shape = Track(new MultipleEntityValueHidePairObserverViewModel<HpfShape, HpfHideShape>("input.high.pass.multi.shape",
                (a, b) => a.Value == b.Value, h => h.Value, new ExportLifetimeContext<IIsConcealedProvider>(concealedProvider.Value, () => { })));
            // The palette works on the same Shape observer that Init registers, so it sees the
            // same channels.
            FilterPalette = new MultiHighPassFilterPaletteViewModel(curve, Shape);
            // Edits arrive through PropertyChanged, not through an EqPointAltered event, so
            // Curve_PropertyChanged tells the parts apart by property name.
            Curve.PropertyChanged += Curve_PropertyChanged;
        }

        public InputHighPassCurveViewModel Curve { get; }

        public MultipleEntityValueHidePairObserverViewModel<HpfFrequency, HpfHideFrequency> Frequency { get; }

        public MultipleEntityValueHidePairObserverViewModel<HpfShape, HpfHideShape> Shape { get; }

        public MultiHighPassFilterPaletteViewModel FilterPalette { get; }


        public void Init(IEnumerable<IInputDspModel> channels, IEnumerable<SupportedFilterViewModel> commonFilters)
        {
            Clear();
            foreach (var channel in channels)
            {
                var picker = new EntityPickerProvider(channel.EqCurveParameters.OfType<InputHighPassEqParameters>().Single().Values);
                Frequency.Register(picker.FetchOne<HpfFrequency>(), picker.FetchOne<HpfHideFrequency>());
                Shape.Register(picker.FetchOne<HpfShape>(), picker.FetchOne<HpfHideShape>());
            }
            Frequency.Start();
            Shape.Start();

            IsLoading = true;
            try
            {
                // The palette gets the filters common to the selection first, then the shared
                // shape, or -1 when the channels have no single shape.
                FilterPalette.Init(commonFilters);
                FilterPalette.Init(Shape.UnambiguousValue?.Value ?? -1);
                Curve.Frequency = (Frequency.UnambiguousValue ?? _defaultFrequency).Value;
                // Curve.Filter is set only when every channel agrees on a shape, so disagreeing
                // shapes leave the curve's current filter in place. FirstOrDefault gives null when
                // no supported filter has that device value.
                if (Shape.UnambiguousValue != null)
                    Curve.Filter = Curve.SupportedFilters.FirstOrDefault(i => i.DeviceValue == Shape.UnambiguousValue.Value);
            }
            finally
            {
                IsLoading = false;
            }
        }

        private void Curve_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (IsLoading) return;
            // A Filter change to null writes nothing, so unsetting the filter never overwrites the
            // channels' shapes.
            if (e.PropertyName == nameof(InputHighPassCurveViewModel.Frequency))
                Frequency.ApplyAll(v => v.Value = Curve.Frequency);
            else if (e.PropertyName == nameof(InputHighPassCurveViewModel.Filter) && Curve.Filter != null)
                Shape.ApplyAll(v => v.Value = Curve.Filter.DeviceValue);
        }

        public override void Dispose()
        {
            Curve.PropertyChanged -= Curve_PropertyChanged;
            base.Dispose();
        }
    }

    /// <summary>
    /// One side of the crossover of several outputs. Frequency and shape are applied to every
    /// selected channel on which they are not concealed.
    /// </summary>
    internal abstract class MultiValueXOverPassFilterParamViewModelBase<TFrequency, THideFrequency, TShape, THideShape, TParameters>
        : MultiValueResponseCurveParamViewModelBase, IMultiSelectXoverArtifact
        where TFrequency : EntityBase where THideFrequency : EntityBase
        where TShape : EntityBase where THideShape : EntityBase
        where TParameters : EntityGroupBase
    {
        private readonly TFrequency _defaultFrequency;
        private readonly TShape _defaultShape;
        private readonly Func<TFrequency, double> _getFrequency;
        private readonly Action<TFrequency, double> _setFrequency;
        private readonly Func<TShape, int> _getShape;
        private readonly Action<TShape, int> _setShape;
        /// <summary>
        /// The high or low side of the crossover curve; its PropertyChanged drives writes, while
        /// the get and set delegates read and write the same side.
        /// </summary>
        private readonly INotifyPropertyChanged _curveSide;
        private readonly Func<double> _getCurveFrequency;
        private readonly Action<double> _setCurveFrequency;
        private readonly Func<ISupportedFilter> _getCurveFilter;
        private readonly Action<int> _setCurveFilter;

        /// <summary>
        /// The caller builds both observers; passing them through Track here lets Clear and Dispose
        /// reach them.
        /// </summary>
        protected MultiValueXOverPassFilterParamViewModelBase(XOverCurveViewModel curve, INotifyPropertyChanged curveSide,
            Func<double> getCurveFrequency, Action<double> setCurveFrequency, Func<ISupportedFilter> getCurveFilter, Action<int> setCurveFilter,
            TFrequency defaultFrequency, Func<TFrequency, double> getFrequency, Action<TFrequency, double> setFrequency,
            TShape defaultShape, Func<TShape, int> getShape, Action<TShape, int> setShape,
            MultipleEntityValueHidePairObserverViewModel<TFrequency, THideFrequency> frequency,
            MultipleEntityValueHidePairObserverViewModel<TShape, THideShape> shape)
        {
            Curve = curve;
            _curveSide = curveSide;
            _getCurveFrequency = getCurveFrequency;
            _setCurveFrequency = setCurveFrequency;
            _getCurveFilter = getCurveFilter;
            _setCurveFilter = setCurveFilter;
            _defaultFrequency = defaultFrequency;
            _getFrequency = getFrequency;
            _setFrequency = setFrequency;
            _defaultShape = defaultShape;
            _getShape = getShape;
            _setShape = setShape;
            Frequency = Track(frequency);
            Shape = Track(shape);
            _curveSide.PropertyChanged += CurveSide_PropertyChanged;
        }

        public XOverCurveViewModel Curve { get; }

        public MultipleEntityValueHidePairObserverViewModel<TFrequency, THideFrequency> Frequency { get; }

        public MultipleEntityValueHidePairObserverViewModel<TShape, THideShape> Shape { get; }


        /// <summary>
        /// This may be null, because the subclasses return a FilterPalette that is assigned after
        /// construction.
        /// </summary>
        protected abstract MultiFilterPaletteViewModelBase Palette { get; }

        public void Init(IEnumerable<Tuple<DriveModule, IOutputDspModel>> selection)
        {
            Clear();
            foreach (var channel in selection)
            {
                // Single throws when an output channel has no TParameters group, or more than one.
                var picker = new EntityPickerProvider(channel.Item2.EqCurveParameters.OfType<TParameters>().Single().Values);
                Frequency.Register(picker.FetchOne<TFrequency>(), picker.FetchOne<THideFrequency>());
                Shape.Register(picker.FetchOne<TShape>(), picker.FetchOne<THideShape>());
            }
            Frequency.Start();
            Shape.Start();

            IsLoading = true;
            try
            {
                // The shape is resolved once and used for both the curve filter and the palette.
                // setCurveFilter looks up a supported filter by that device value and sets null
                // when none matches.
                var shape = _getShape(Shape.UnambiguousValue ?? _defaultShape);
                _setCurveFrequency(_getFrequency(Frequency.UnambiguousValue ?? _defaultFrequency));
                _setCurveFilter(shape);
                // When no FilterPalette has been assigned, this step is skipped and only the curve
                // is moved.
                Palette?.Init(shape);
            }
            finally
            {
                IsLoading = false;
            }
        }

        private void CurveSide_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (IsLoading) return;
            // The names are compared as literals, so they have to match the curve side's property
            // names exactly. A null filter is ignored, the same as for the input high pass.
            if (e.PropertyName == "Frequency")
                Frequency.ApplyAll(v => _setFrequency(v, _getCurveFrequency()));
            else if (e.PropertyName == "Filter" && _getCurveFilter() != null)
                Shape.ApplyAll(v => _setShape(v, _getCurveFilter().DeviceValue));
        }

        public override void Dispose()
        {
            _curveSide.PropertyChanged -= CurveSide_PropertyChanged;
            base.Dispose();
        }
    }

    internal sealed class MultiValueXOverHighPassFilterParamViewModel
        : MultiValueXOverPassFilterParamViewModelBase<HpfFrequency, HpfHideFrequency, HpfShape, HpfHideShape, XOverHighPassEqParameters>
    {
        public MultiValueXOverHighPassFilterParamViewModel(XOverCurveViewModel curve, HpfFrequency defaultFrequency, HpfShape defaultShape,
            MultipleEntityValueHidePairObserverViewModel<HpfFrequency, HpfHideFrequency> frequency,
            MultipleEntityValueHidePairObserverViewModel<HpfShape, HpfHideShape> shape)
            : base(curve, curve.HighPass, () => curve.HighPass.Frequency, v => curve.HighPass.Frequency = v,
                   () => curve.HighPass.Filter, id => curve.HighPass.Filter = curve.HighPass.SupportedFilters.FirstOrDefault(i => i.DeviceValue == id),
                   defaultFrequency, e => e.Value, (e, v) => e.Value = v,
                   defaultShape, e => e.Value, (e, v) => e.Value = v,
                   frequency, shape)
        {
        }

        /// <summary>
        /// Assigned by the creator after construction; until then Init does not initialise any
        /// palette.
        /// </summary>
        public MultiXoverHighPassFilterPaletteViewModel FilterPalette { get; set; }

        protected override MultiFilterPaletteViewModelBase Palette => FilterPalette;
    }

    internal sealed class MultiValueXOverLowPassFilterParamViewModel
        : MultiValueXOverPassFilterParamViewModelBase<LpfFrequency, LpfHideFrequency, LpfShape, LpfHideShape, XOverLowPassEqParameters>
    {
        public MultiValueXOverLowPassFilterParamViewModel(XOverCurveViewModel curve, LpfFrequency defaultFrequency, LpfShape defaultShape,
            MultipleEntityValueHidePairObserverViewModel<LpfFrequency, LpfHideFrequency> frequency,
            MultipleEntityValueHidePairObserverViewModel<LpfShape, LpfHideShape> shape)
            : base(curve, curve.LowPass, () => curve.LowPass.Frequency, v => curve.LowPass.Frequency = v,
                   () => curve.LowPass.Filter, id => curve.LowPass.Filter = curve.LowPass.SupportedFilters.FirstOrDefault(i => i.DeviceValue == id),
                   defaultFrequency, e => e.Value, (e, v) => e.Value = v,
                   defaultShape, e => e.Value, (e, v) => e.Value = v,
                   frequency, shape)
        {
        }

        public MultiXoverLowPassFilterPaletteViewModel FilterPalette { get; set; }

        protected override MultiFilterPaletteViewModelBase Palette => FilterPalette;
    }
}
