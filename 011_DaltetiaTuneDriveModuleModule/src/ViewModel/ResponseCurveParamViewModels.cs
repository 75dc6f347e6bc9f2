/*
 * Binds a channel's filter entities to the curves drawn on the response chart, in both directions.
 * A change of an entity's value is passed to the curve, either through an EntityValueLink or
 * through a direct PropertyChanged handler. A drag on the curve comes back as an EqPointAltered or
 * PropertyChanged event and is written to the entities. Bell and shelf types also flatten and
 * unflatten their curve and give a clipboard snapshot of that state. Each type subscribes in its
 * constructor and unsubscribes in Dispose, which must be called to release the entities'
 * references to it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using Prism.Mvvm;
using Daltetia.Core.Behaviors;
using Daltetia.Data;
using Daltetia.Security;
using Daltetia.Tune.Charting.Curves;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    /// <summary>
    /// Ties one double entity to a curve: a change of the entity's value is handed to the curve.
    /// </summary>
    internal sealed class EntityValueLink : IDisposable
    {
        /// <summary>
        /// Kept so that Dispose can remove the same handler that the constructor added.
        /// </summary>
        private readonly EntityBase _entity;
        /// <summary>
        /// _get reads the entity's value, _set writes it, and _changed gets the value again after
        /// the entity reports a "Value" change.
        /// </summary>
        private readonly Func<double> _get;
        private readonly Action<double> _set;
        private readonly Action<double> _changed;

        /// <summary>
        /// Subscribes at once, so the link is live from construction until Dispose.
        /// </summary>
        public EntityValueLink(EntityBase entity, Func<double> get, Action<double> set, Action<double> changed)
        {
            _entity = entity;
            _get = get;
            _set = set;
            _changed = changed;
            _entity.PropertyChanged += Entity_PropertyChanged;
        }

        /// <summary>
        /// Reads and writes go through the delegates, so the link needs no knowledge of the
        /// entity's concrete type.
        /// </summary>
        public double Value
        {
            get => _get();
            set => _set(value);
        }

        private void Entity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a property named "Value" is passed on. The value handed over is read again
            // through _get and is not taken from the event arguments.
            if (e.PropertyName == "Value") _changed(_get());
        }

        /// <summary>
        /// After this, changes of the entity no longer reach _changed.
        /// </summary>
        public void Dispose() => _entity.PropertyChanged -= Entity_PropertyChanged;
    }

    /// <summary>
    /// Parameters of one curve of the selected channel, shown beside the chart.
    /// </summary>
    internal abstract class ResponseCurveParamViewModelBase : BindableBase, IDisposable
    {
        /// <summary>
        /// Backing fields for the brushes. Prism's SetProperty raises PropertyChanged only when the
        /// new value differs.
        /// </summary>
        private Brush _curveColor;
        private Brush _curveColorHighOpacity;

        /// <summary>
        /// Title and Index raise no change notification, so a later assignment does not reach a
        /// view that is already bound.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Position of the curve among curves of its kind; it is copied into the clipboard
        /// snapshots.
        /// </summary>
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
        /// Each concrete type removes its own curve and entity handlers here.
        /// </summary>
        public abstract void Dispose();
    }

    /// <summary>
    /// Bell point: a drag on the curve writes frequency, gain and width to the channel's
    /// entities; a change of the entities moves the curve. Flattening puts the gain at 0 dB and
    /// keeps the gain it had.
    /// </summary>
    internal abstract class BellResponseCurveParamViewModelBase : ResponseCurveParamViewModelBase, IFlattenable
    {
        /// <summary>
        /// The three links belong to this instance and are disposed with it.
        /// </summary>
        private readonly EntityValueLink _frequency;
        private readonly EntityValueLink _gain;
        private readonly EntityValueLink _width;

        /// <summary>
        /// The links are built before the instance exists (see Create), so their callbacks must
        /// reach it through a captured variable.
        /// </summary>
        protected BellResponseCurveParamViewModelBase(int index, BellCurveViewModel curve,
                                                      EntityValueLink frequency, EntityValueLink gain, EntityValueLink width)
        {
            Index = index;
            Curve = curve;
            _frequency = frequency;
            _gain = gain;
            _width = width;
            Curve.EqPointAltered += Curve_EqPointAltered;
        }

        public BellCurveViewModel Curve { get; }

        /// <summary>
        /// Bound flat switch. The curve's flat state is the source of truth.
        /// </summary>
        public bool IsFlat
        {
            get => Curve.IsFlat;
            set
            {
                // The curve is switched first, so the gain read on the next line is the one the
                // curve holds after the switch, and that value goes to the device entity.
                Curve.IsFlat = value;
                _gain.Value = Curve.Gain;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Stored on the curve, not here.
        /// </summary>
        public double PreviousGain
        {
            get => Curve.PreviousGain;
            set => Curve.PreviousGain = value;
        }

        internal void OnFrequencyChanged(double value) => Curve.Frequency = value;

        /// <summary>
        /// While the curve is flat, gain changes from the entity are ignored, so the flat curve
        /// keeps its flat gain.
        /// </summary>
        internal virtual void OnGainChanged(double value)
        {
            if (!Curve.IsFlat) Curve.Gain = value;
        }

        internal void OnWidthChanged(double value) => Curve.Width = value;

        /// <summary>
        /// Writes only the parts the event marks as altered; the others keep their entity values.
        /// </summary>
        private void Curve_EqPointAltered(object sender, BellCurveEqPointAlteredEventArgs e)
        {
            if (e.IsFrequencyAltered) _frequency.Value = e.Frequency;
            if (e.IsGainAltered) _gain.Value = GainToWrite(e);
            if (e.IsWidthAltered) _width.Value = e.Width;
        }

        /// <summary>
        /// Hook that lets the output bell write a different gain value than the one drawn.
        /// </summary>
        protected virtual double GainToWrite(BellCurveEqPointAlteredEventArgs e) => e.Gain;

        /// <summary>
        /// Tagged as Bell for both input and output bells; Index tells curves apart.
        /// </summary>
        public CurveFlatStateClipboardTransferObject FetchFlatState()
        {
            return new CurveFlatStateClipboardTransferObject { Curve = EqCurveType.Bell, Index = Index, IsFlat = IsFlat, PreviousGain = PreviousGain };
        }

        /// <summary>
        /// PreviousGain is assigned after IsFlat, so the value copied from the snapshot is the last
        /// one written to the curve.
        /// </summary>
        public void FlattenCurve(CurveFlatStateClipboardTransferObject flatState)
        {
            IsFlat = true;
            PreviousGain = flatState.PreviousGain;
        }

        /// <summary>
        /// The gain entity is written twice: once by the IsFlat setter with the curve's gain at
        /// that moment, then here with the gain given.
        /// </summary>
        public void UnflattenCurve(double gain)
        {
            IsFlat = false;
            Curve.Gain = gain;
            _gain.Value = Curve.Gain;
        }

        /// <summary>
        /// The curve handler is removed first, then each link stops listening to its entity.
        /// </summary>
        public override void Dispose()
        {
            Curve.EqPointAltered -= Curve_EqPointAltered;
            _frequency.Dispose();
            _gain.Dispose();
            _width.Dispose();
        }
    }

    /// <summary>
    /// Input bell: a bell without the all-pass behaviour.
    /// </summary>
    internal sealed class InputBellResponseCurveParamViewModel : BellResponseCurveParamViewModelBase
    {
        /// <summary>
        /// Private, so that instances are built only through Create, which wires the links.
        /// </summary>
        private InputBellResponseCurveParamViewModel(int index, BellCurveViewModel curve, EntityValueLink frequency, EntityValueLink gain, EntityValueLink width)
            : base(index, curve, frequency, gain, width)
        {
        }

        /// <summary>
        /// vm is declared before the links so that the lambdas capture the variable, not its value.
        /// They see the instance once it is assigned, and they run only on later entity changes.
        /// </summary>
        public static InputBellResponseCurveParamViewModel Create(int index, BellCurveViewModel curve, BellFrequencyInput frequency, BellGainInput gain, BellWidthInput width)
        {
            InputBellResponseCurveParamViewModel vm = null;
            vm = new InputBellResponseCurveParamViewModel(index, curve,
                new EntityValueLink(frequency, () => frequency.Value, v => frequency.Value = v, v => vm.OnFrequencyChanged(v)),
                new EntityValueLink(gain, () => gain.Value, v => gain.Value = v, v => vm.OnGainChanged(v)),
                new EntityValueLink(width, () => width.Value, v => width.Value = v, v => vm.OnWidthChanged(v)));
            return vm;
        }
    }

    /// <summary>
    /// Output bell: may also run as an all-pass filter.
    /// </summary>
    internal sealed class OutputBellResponseCurveParamViewModel : BellResponseCurveParamViewModelBase, IAllPassCurve
    {
        private OutputBellResponseCurveParamViewModel(int index, BellCurveViewModel curve, EntityValueLink frequency, EntityValueLink gain, EntityValueLink width)
            : base(index, curve, frequency, gain, width)
        {
        }

        /// <summary>
        /// Same wiring as the input bell, with the output entity types.
        /// </summary>
        public static OutputBellResponseCurveParamViewModel Create(int index, BellCurveViewModel curve, BellFrequencyOutput frequency, BellGainOutput gain, BellWidthOutput width)
        {
            OutputBellResponseCurveParamViewModel vm = null;
            vm = new OutputBellResponseCurveParamViewModel(index, curve,
                new EntityValueLink(frequency, () => frequency.Value, v => frequency.Value = v, v => vm.OnFrequencyChanged(v)),
                new EntityValueLink(gain, () => gain.Value, v => gain.Value = v, v => vm.OnGainChanged(v)),
                new EntityValueLink(width, () => width.Value, v => width.Value = v, v => vm.OnWidthChanged(v)));
            return vm;
        }

        /// <summary>
        /// The device marks an all-pass bell by its gain: the marker value.
        /// </summary>
        internal override void OnGainChanged(double value)
        {
            // A gain equal to the marker switches all-pass mode on and is never applied as a bell
            // gain. Any other value switches it off and is applied through the base rule, which
            // still ignores it while flat.
            Curve.IsAllPassFilterMode = value == AllPassFilterMarker.Value;
            if (!Curve.IsAllPassFilterMode) base.OnGainChanged(value);
        }

        /// <summary>
        /// While a dragged point is in all-pass mode, the entity gets the marker value instead of
        /// the curve's gain. This is the inverse of OnGainChanged.
        /// </summary>
        protected override double GainToWrite(BellCurveEqPointAlteredEventArgs e) => e.IsAllPassFilterMode ? AllPassFilterMarker.Value : e.Gain;

        /// <summary>
        /// The setter changes only the curve; it writes nothing to the gain entity itself.
        /// </summary>
        public bool IsAllPassFilterMode
        {
            get => Curve.IsAllPassFilterMode;
            set
            {
                Curve.IsAllPassFilterMode = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The snapshot also carries the curve's stored all-pass gain.
        /// </summary>
        public AllPassStateClipboardTransferObject FetchAllPassState()
        {
            return new AllPassStateClipboardTransferObject { Index = Index, IsAllPassFilterMode = IsAllPassFilterMode, PreviousAllPassGain = Curve.PreviousAllPassGain };
        }
    }

    /// <summary>
    /// Shelf point (low or high): frequency, gain and slope, flattened like a bell.
    /// </summary>
    internal abstract class ShelfResponseCurveParamViewModelBase : ResponseCurveParamViewModelBase, IFlattenable
    {
        /// <summary>
        /// Tags the clipboard snapshot as LowShelf or HighShelf.
        /// </summary>
        private readonly EqCurveType _type;
        private readonly EntityValueLink _frequency;
        private readonly EntityValueLink _gain;
        private readonly EntityValueLink _slope;
        /// <summary>
        /// These delegates reach the concrete curve's flat state, gain and previous gain, since low
        /// and high shelf curves are separate types.
        /// </summary>
        private readonly Func<bool> _getIsFlat;
        private readonly Action<bool> _setIsFlat;
        private readonly Func<double> _getCurveGain;
        private readonly Action<double> _setCurveGain;

        /// <summary>
        /// The base does not subscribe to the curve. Each subclass subscribes and forwards the
        /// event to OnCurveAltered.
        /// </summary>
        protected ShelfResponseCurveParamViewModelBase(EqCurveType type, int index,
                                                       EntityValueLink frequency, EntityValueLink gain, EntityValueLink slope,
                                                       Func<bool> getIsFlat, Action<bool> setIsFlat,
                                                       Func<double> getCurveGain, Action<double> setCurveGain,
                                                       Func<double> getPreviousGain, Action<double> setPreviousGain)
        {
            _type = type;
            Index = index;
            _frequency = frequency;
            _gain = gain;
            _slope = slope;
            _getIsFlat = getIsFlat;
            _setIsFlat = setIsFlat;
            _getCurveGain = getCurveGain;
            _setCurveGain = setCurveGain;
            GetPreviousGain = getPreviousGain;
            SetPreviousGain = setPreviousGain;
        }

        /// <summary>
        /// Private, so callers use PreviousGain.
        /// </summary>
        private Func<double> GetPreviousGain { get; }

        private Action<double> SetPreviousGain { get; }

        /// <summary>
        /// Same order as the bell: the flat state is set on the curve first, then the curve's
        /// resulting gain is written to the entity.
        /// </summary>
        public bool IsFlat
        {
            get => _getIsFlat();
            set
            {
                _setIsFlat(value);
                _gain.Value = _getCurveGain();
                RaisePropertyChanged();
            }
        }

        public double PreviousGain
        {
            get => GetPreviousGain();
            set => SetPreviousGain(value);
        }

        /// <summary>
        /// Entry point for the subclasses' curve handlers; writes only the altered parts.
        /// </summary>
        protected void OnCurveAltered(ShelfCurveEqPointAlteredEventArgs e)
        {
            if (e.IsFrequencyAltered) _frequency.Value = e.Frequency;
            if (e.IsGainAltered) _gain.Value = e.Gain;
            if (e.IsSlopeAltered) _slope.Value = e.Slope;
        }

        public CurveFlatStateClipboardTransferObject FetchFlatState()
        {
            return new CurveFlatStateClipboardTransferObject { Curve = _type, Index = Index, IsFlat = IsFlat, PreviousGain = PreviousGain };
        }

        /// <summary>
        /// As for the bell, the snapshot's previous gain is written after the flat state.
        /// </summary>
        public void FlattenCurve(CurveFlatStateClipboardTransferObject flatState)
        {
            IsFlat = true;
            PreviousGain = flatState.PreviousGain;
        }

        /// <summary>
        /// The curve gain is set through the delegate, then read back for the entity. The entity
        /// thus receives whatever the curve kept.
        /// </summary>
        public void UnflattenCurve(double gain)
        {
            IsFlat = false;
            _setCurveGain(gain);
            _gain.Value = _getCurveGain();
        }

        /// <summary>
        /// Disposes only the links; subclasses remove their curve handler before calling this.
        /// </summary>
        public override void Dispose()
        {
            _frequency.Dispose();
            _gain.Dispose();
            _slope.Dispose();
        }
    }

    /// <summary>
    /// Shared by the input and output low shelves, which use the same curve type but different
    /// entity types.
    /// </summary>
    internal static class LowShelfLinks
    {
        /// <summary>
        /// Builds the entity links of a low shelf curve; the handlers reach the curve through the
        /// returned links.
        /// </summary>
        internal static (EntityValueLink, EntityValueLink, EntityValueLink) Link(LowShelfEqCurveViewModel curve,
            EntityBase frequency, Func<double> getFrequency, Action<double> setFrequency,
            EntityBase gain, Func<double> getGain, Action<double> setGain,
            EntityBase slope, Func<double> getSlope, Action<double> setSlope)
        {
            // The handlers close over the curve directly. The gain handler skips while flat,
            // matching the bell rule.
            return (new EntityValueLink(frequency, getFrequency, setFrequency, v => curve.Frequency = v),
                    new EntityValueLink(gain, getGain, setGain, v => { if (!curve.IsFlat) curve.Gain = v; }),
                    new EntityValueLink(slope, getSlope, setSlope, v => curve.Slope = v));
        }
    }

    /// <summary>
    /// Input low shelf: input entities, low shelf curve.
    /// </summary>
    internal sealed class InputLowShelfResponseCurveParamViewModel : ShelfResponseCurveParamViewModelBase
    {
        /// <summary>
        /// Chains to a private constructor so the tuple of links, built once, can feed both the
        /// base call and the curve.
        /// </summary>
        public InputLowShelfResponseCurveParamViewModel(int index, LowShelfEqCurveViewModel curve,
                                                        EqLowShelfFrequencyInput frequency, EqLowShelfGainInput gain, EqLowShelfSlopeInput slope)
            : this(index, curve, LowShelfLinks.Link(curve,
                frequency, () => frequency.Value, v => frequency.Value = v,
                gain, () => gain.Value, v => gain.Value = v,
                slope, () => slope.Value, v => slope.Value = v))
        {
        }

        /// <summary>
        /// The base gets closures over this curve for flat state, gain and previous gain.
        /// </summary>
        private InputLowShelfResponseCurveParamViewModel(int index, LowShelfEqCurveViewModel curve, (EntityValueLink f, EntityValueLink g, EntityValueLink s) links)
            : base(EqCurveType.LowShelf, index, links.f, links.g, links.s,
                   () => curve.IsFlat, v => curve.IsFlat = v, () => curve.Gain, v => curve.Gain = v,
                   () => curve.PreviousGain, v => curve.PreviousGain = v)
        {
            // Assigned after the base constructor has run, then subscribed.
            Curve = curve;
            Curve.EqPointAltered += Curve_EqPointAltered;
        }

        public LowShelfEqCurveViewModel Curve { get; }

        private void Curve_EqPointAltered(object sender, ShelfCurveEqPointAlteredEventArgs e) => OnCurveAltered(e);

        public override void Dispose()
        {
            Curve.EqPointAltered -= Curve_EqPointAltered;
            base.Dispose();
        }
    }

    /// <summary>
    /// Same as the input low shelf, with output entity types.
    /// </summary>
    internal sealed class OutputLowShelfResponseCurveParamViewModel : ShelfResponseCurveParamViewModelBase
    {
        public OutputLowShelfResponseCurveParamViewModel(int index, LowShelfEqCurveViewModel curve,
                                                         EqLowShelfFrequencyOutput frequency, EqLowShelfGainOutput gain, EqLowShelfSlopeOutput slope)
            : this(index, curve, LowShelfLinks.Link(curve,
                frequency, () => frequency.Value, v => frequency.Value = v,
                gain, () => gain.Value, v => gain.Value = v,
                slope, () => slope.Value, v => slope.Value = v))
        {
        }

        private OutputLowShelfResponseCurveParamViewModel(int index, LowShelfEqCurveViewModel curve, (EntityValueLink f, EntityValueLink g, EntityValueLink s) links)
            : base(EqCurveType.LowShelf, index, links.f, links.g, links.s,
                   () => curve.IsFlat, v => curve.IsFlat = v, () => curve.Gain, v => curve.Gain = v,
                   () => curve.PreviousGain, v => curve.PreviousGain = v)
        {
            Curve = curve;
            Curve.EqPointAltered += Curve_EqPointAltered;
        }

        public LowShelfEqCurveViewModel Curve { get; }

        private void Curve_EqPointAltered(object sender, ShelfCurveEqPointAlteredEventArgs e) => OnCurveAltered(e);

        public override void Dispose()
        {
            Curve.EqPointAltered -= Curve_EqPointAltered;
            base.Dispose();
        }
    }

    /// <summary>
    /// The high shelf builds its links inline with the same rules, including the gain skip while
    /// flat.
    /// </summary>
    internal sealed class OutputHighShelfResponseCurveParamViewModel : ShelfResponseCurveParamViewModelBase
    {
        /// <summary>
        /// The three links are passed separately rather than as a tuple.
        /// </summary>
        public OutputHighShelfResponseCurveParamViewModel(int index, HighShelfEqCurveViewModel curve,
                                                          EqHighShelfFrequencyOutput frequency, EqHighShelfGainOutput gain, EqHighShelfSlopeOutput slope)
            : this(index, curve,
                   new EntityValueLink(frequency, () => frequency.Value, v => frequency.Value = v, v => curve.Frequency = v),
                   new EntityValueLink(gain, () => gain.Value, v => gain.Value = v, v => { if (!curve.IsFlat) curve.Gain = v; }),
                   new EntityValueLink(slope, () => slope.Value, v => slope.Value = v, v => curve.Slope = v))
        {
        }

        /// <summary>
        /// Tags snapshots as HighShelf.
        /// </summary>
        private OutputHighShelfResponseCurveParamViewModel(int index, HighShelfEqCurveViewModel curve, EntityValueLink f, EntityValueLink g, EntityValueLink s)
            : base(EqCurveType.HighShelf, index, f, g, s,
                   () => curve.IsFlat, v => curve.IsFlat = v, () => curve.Gain, v => curve.Gain = v,
                   () => curve.PreviousGain, v => curve.PreviousGain = v)
        {
            Curve = curve;
            Curve.EqPointAltered += Curve_EqPointAltered;
        }

        public HighShelfEqCurveViewModel Curve { get; }

        private void Curve_EqPointAltered(object sender, ShelfCurveEqPointAlteredEventArgs e) => OnCurveAltered(e);

        public override void Dispose()
        {
            Curve.EqPointAltered -= Curve_EqPointAltered;
            base.Dispose();
        }
    }

    /// <summary>
    /// FIR high shelf of an input: frequency, gain and an enable switch. Flat means switched off;
    /// the gain is kept.
    /// </summary>
    internal sealed class InputFirHighShelfResponseCurveParamViewModel : ResponseCurveParamViewModelBase, IFlattenable
    {
        /// <summary>
        /// Entities are held directly instead of through EntityValueLink, and the previous gain
        /// lives here rather than on the curve.
        /// </summary>
        private readonly EqHighShelfFirFrequencyInput _frequency;
        private readonly EqHighShelfFirGainInput _gain;
        private readonly EqHighShelfFirEnableInput _enable;
        private double _previousGain;

        /// <summary>
        /// Only frequency and gain are watched. A change of the enable entity does not update
        /// IsFlat's binding, except when IsFlat itself is set.
        /// </summary>
        public InputFirHighShelfResponseCurveParamViewModel(int index, InputFirHighShelfEqCurveViewModel curve,
                                                            EqHighShelfFirFrequencyInput frequency, EqHighShelfFirGainInput gain, EqHighShelfFirEnableInput enable)
        {
            Index = index;
            Curve = curve;
            _frequency = frequency;
            _gain = gain;
            _enable = enable;
            Curve.EqPointAltered += Curve_EqPointAltered;
            _frequency.PropertyChanged += Frequency_PropertyChanged;
            _gain.PropertyChanged += Gain_PropertyChanged;
        }

        public InputFirHighShelfEqCurveViewModel Curve { get; }

        /// <summary>
        /// Inverted from the enable entity: enabled means not flat. The setter writes the entity,
        /// then raises the change.
        /// </summary>
        public bool IsFlat
        {
            get => !_enable.Value;
            set
            {
                _enable.Value = !value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// SetProperty raises the change only if the value differs.
        /// </summary>
        public double PreviousGain
        {
            get => _previousGain;
            set => SetProperty(ref _previousGain, value);
        }

        /// <summary>
        /// Besides frequency and gain, a drag may also switch the filter on or off.
        /// </summary>
        private void Curve_EqPointAltered(object sender, InputFirHighShelfCurveEqPointAlteredEventArgs e)
        {
            if (e.IsFrequencyAltered) _frequency.Value = e.Frequency;
            if (e.IsGainAltered) _gain.Value = e.Gain;
            if (e.IsEnabledAltered) _enable.Value = e.IsEnabled;
        }

        /// <summary>
        /// These handlers react to any property change of the entity, not only "Value", unlike
        /// EntityValueLink.
        /// </summary>
        private void Frequency_PropertyChanged(object sender, PropertyChangedEventArgs e) => Curve.Frequency = _frequency.Value;

        /// <summary>
        /// The gain is applied to the curve even while the filter is switched off; there is no flat
        /// check here.
        /// </summary>
        private void Gain_PropertyChanged(object sender, PropertyChangedEventArgs e) => Curve.Gain = _gain.Value;

        public CurveFlatStateClipboardTransferObject FetchFlatState()
        {
            // PreviousGain in the snapshot is the current gain entity value, not _previousGain.
            return new CurveFlatStateClipboardTransferObject { Curve = EqCurveType.FirHighShelf, Index = Index, IsFlat = IsFlat, PreviousGain = _gain.Value };
        }

        /// <summary>
        /// Only the stored previous gain and the enable switch change; the gain entity is left as
        /// it is.
        /// </summary>
        public void FlattenCurve(CurveFlatStateClipboardTransferObject flatState)
        {
            PreviousGain = flatState.PreviousGain;
            IsFlat = true;
        }

        /// <summary>
        /// The argument is written to the frequency entity before enabling. For example,
        /// UnflattenCurve(8000) sets the frequency to 8000, then the enable entity to true; the
        /// gain is untouched.
        /// </summary>
        public void UnflattenCurve(double frequency)
        {
            _frequency.Value = frequency;
            IsFlat = false;
        }

        /// <summary>
        /// Removes all three handlers added in the constructor.
        /// </summary>
        public override void Dispose()
        {
            Curve.EqPointAltered -= Curve_EqPointAltered;
            _frequency.PropertyChanged -= Frequency_PropertyChanged;
            _gain.PropertyChanged -= Gain_PropertyChanged;
        }
    }
}

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    /// <summary>
    /// High pass of an input: frequency and filter shape follow the curve and the entities both
    /// ways; the palette picks the shape on the curve.
    /// </summary>
    internal sealed class InputHighPassFilterParamViewModel : ResponseCurveParamViewModelBase
    {
        /// <summary>
        /// The frequency and shape entities, watched for the curve's sake.
        /// </summary>
        private readonly HpfFrequency _frequency;
        private readonly HpfShape _shape;

        /// <summary>
        /// FilterPalette is not set here; it may be assigned later.
        /// </summary>
        public InputHighPassFilterParamViewModel(InputHighPassCurveViewModel curve, HpfFrequency frequency, HpfShape shape)
        {
            Curve = curve;
            _frequency = frequency;
            _shape = shape;
            Curve.PropertyChanged += Curve_PropertyChanged;
            _frequency.PropertyChanged += Frequency_PropertyChanged;
            _shape.PropertyChanged += Shape_PropertyChanged;
        }

        public InputHighPassCurveViewModel Curve { get; }

        /// <summary>
        /// Optional; Shape_PropertyChanged skips it while null.
        /// </summary>
        public MultiHighPassFilterPaletteViewModel FilterPalette { get; set; }

        /// <summary>
        /// A curve frequency change goes to the frequency entity, and a filter change goes to the
        /// shape entity as the filter's DeviceValue. A null filter leaves the shape entity
        /// unchanged.
        /// </summary>
        private void Curve_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(InputHighPassCurveViewModel.Frequency))
                _frequency.Value = Curve.Frequency;
            else if (e.PropertyName == nameof(InputHighPassCurveViewModel.Filter) && Curve.Filter != null)
                _shape.Value = Curve.Filter.DeviceValue;
        }

        private void Frequency_PropertyChanged(object sender, PropertyChangedEventArgs e) => Curve.Frequency = _frequency.Value;

        /// <summary>
        /// The curve gets the first supported filter whose DeviceValue equals the shape. If none
        /// matches, Filter becomes null, and Curve_PropertyChanged then writes nothing back. The
        /// palette is initialised with the raw shape value either way.
        /// </summary>
        private void Shape_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Curve.Filter = Curve.SupportedFilters.FirstOrDefault(i => i.DeviceValue == _shape.Value);
            FilterPalette?.Init(_shape.Value);
        }

        /// <summary>
        /// Removes the curve and entity handlers; FilterPalette is not touched.
        /// </summary>
        public override void Dispose()
        {
            Curve.PropertyChanged -= Curve_PropertyChanged;
            _frequency.PropertyChanged -= Frequency_PropertyChanged;
            _shape.PropertyChanged -= Shape_PropertyChanged;
        }
    }
}
