/*
 * Bundles the view models of a group's EQ view: the chart with its curves and side panels, the
 * toggle panel with the curve parameters it covers, three empty heading models, and one
 * control-point model per curve kind. Each control point links one chart curve to one group
 * parameter object in both directions. A drag on the curve copies only the altered values into the
 * subject, and any change event of the subject copies all of the subject's values back onto the
 * curve. The links are event subscriptions made in the constructor and removed in Dispose, so a
 * dropped control point must be disposed, or the curve and subject keep it reachable and keep
 * driving it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;
using Daltetia.Data;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.Session;
using Daltetia.Tune.Charting;
using Daltetia.Tune.Charting.Curves;
using Prism.Mvvm;

namespace Daltetia.Tune.Groups.Module.ViewModel
{
    /// <summary>
    /// A group's EQ chart as GroupEqViewModelFactory builds it: the curves drawn on the chart and the
    /// panels (A/B toggle, labels, control points) listed beside it.
    /// </summary>
    public sealed class GroupEqViewModel : BindableBase
    {
        /// <summary>
        /// A plain auto-property, like Curves and Points: replacing any of them after the view has
        /// bound raises no change notification, so the view keeps the old value; changes inside the
        /// two collections are still announced by ObservableCollection.
        /// </summary>
        public ChartStyleInfo ChartStyle { get; set; }

        public ObservableCollection<ResponseCurveBase> Curves { get; set; }

        /// <summary>
        /// Holds heading models and control points in one list, hence the shared BindableBase
        /// element type.
        /// </summary>
        public ObservableCollection<BindableBase> Points { get; set; }
    }

    /// <summary>
    /// The group's EQ toggle panel. It holds the curve parameters that the toggle covers and the
    /// session store of toggle states for the group's number. The device model factory is handed in
    /// for the constructor only (GroupEqViewModelFactory disposes it straight after).
    /// </summary>
    public sealed class GroupEqSwitchViewModel : BindableBase
    {
        /// <summary>
        /// Keeps the given curve parameters, toggle store and group number as read-only properties;
        /// the enumerables are stored as passed, not copied, so each read enumerates the caller's
        /// source again.
        /// </summary>
        public GroupEqSwitchViewModel(IEnumerable<GroupLowShelfCurveParams> lowShelfs, GroupHighShelfFirCurveParams firHighShelf, IEnumerable<GroupBellCurveParams> bells,
            IDeviceModelFactory deviceModelFactory, Lazy<IInitialiseDeviceEntityProvider> initializerProvider, IEqToggleSessionInfoProvider eqToggleSessionInfoProvider, int groupNumber)
        {
            LowShelfs = lowShelfs;
            FirHighShelf = firHighShelf;
            Bells = bells;
            EqToggleSessionInfoProvider = eqToggleSessionInfoProvider;
            GroupNumber = groupNumber;
        }

        public IEnumerable<GroupLowShelfCurveParams> LowShelfs { get; }

        public GroupHighShelfFirCurveParams FirHighShelf { get; }

        public IEnumerable<GroupBellCurveParams> Bells { get; }

        public IEqToggleSessionInfoProvider EqToggleSessionInfoProvider { get; }

        public int GroupNumber { get; }
    }

    /// <summary>Heading of the shelf control points.</summary>
    public sealed class ShelfEqLablesViewModel : BindableBase
    {
    }

    /// <summary>Heading of the bell control points.</summary>
    public sealed class BellCurveEqLabelsViewModel : BindableBase
    {
    }

    /// <summary>Heading of the input FIR high shelf control point.</summary>
    public sealed class InputFirHighShelfLabelViewModel : BindableBase
    {
    }

    /// <summary>
    /// Control point of one group EQ curve. A drag on the curve writes the group's value (the groups
    /// runtime takes it to the members); a change of the group's value moves the curve.
    /// </summary>
    public abstract class GroupCurveParamViewModelBase : BindableBase, IDisposable
    {
        /// <summary>
        /// Backing fields for the bindable properties; SetProperty raises PropertyChanged only when
        /// the new value differs from the stored one.
        /// </summary>
        private string _title;
        private Brush _curveColor;
        private Brush _curveColorHighOpacity;

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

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
        /// Each subclass removes exactly the handlers its constructor added; a repeat call only
        /// removes handlers that are no longer attached, which C# events ignore.
        /// </summary>
        public abstract void Dispose();
    }

    public sealed class BellResponseCurveParamViewModel : GroupCurveParamViewModelBase
    {
        /// <summary>
        /// Takes its brushes from the palette, RestingStroke as the normal one and InputFocusStroke
        /// as the high-opacity one; the two shelf control points set no colours in their
        /// constructors.
        /// </summary>
        public BellResponseCurveParamViewModel(GroupBellCurveParams subject, BellCurveViewModel curve, IEqCurveColors colors)
        {
            Subject = subject;
            Curve = curve;
            CurveColor = colors.RestingStroke;
            CurveColorHighOpacity = colors.InputFocusStroke;

            Curve.EqPointAltered += Curve_EqPointAltered;
            Subject.FrequencyChanged += Subject_Changed;
            Subject.GainChanged += Subject_Changed;
            Subject.WidthChanged += Subject_Changed;
        }

        public GroupBellCurveParams Subject { get; }

        public BellCurveViewModel Curve { get; }

        private void Curve_EqPointAltered(object sender, BellCurveEqPointAlteredEventArgs e)
        {
            // Only flagged values are written: a drag that moves just the frequency, say from 1000
            // to 1200, leaves the subject's gain and width untouched.
            if (e.IsFrequencyAltered) Subject.Frequency = e.Frequency;
            if (e.IsGainAltered) Subject.Gain = e.Gain;
            if (e.IsWidthAltered) Subject.Width = e.Width;
        }

        private void Subject_Changed(object sender, EventArgs e)
        {
            // Frequency, gain and width events share this handler, so all three are copied
            // whichever one fired, and after any subject change the curve matches the subject
            // completely.
            Curve.Frequency = Subject.Frequency;
            Curve.Gain = Subject.Gain;
            Curve.Width = Subject.Width;
        }

        public override void Dispose()
        {
            Curve.EqPointAltered -= Curve_EqPointAltered;
            Subject.FrequencyChanged -= Subject_Changed;
            Subject.GainChanged -= Subject_Changed;
            Subject.WidthChanged -= Subject_Changed;
        }
    }

    public sealed class LowShelfCurveParamViewModel : GroupCurveParamViewModelBase
    {
        /// <summary>
        /// Same two-way link as the bell point, with slope in place of width.
        /// </summary>
        public LowShelfCurveParamViewModel(GroupLowShelfCurveParams subject, LowShelfEqCurveViewModel curve)
        {
            Subject = subject;
            Curve = curve;

            Curve.EqPointAltered += Curve_EqPointAltered;
            Subject.FrequencyChanged += Subject_Changed;
            Subject.GainChanged += Subject_Changed;
            Subject.SlopeChanged += Subject_Changed;
        }

        public GroupLowShelfCurveParams Subject { get; }

        public LowShelfEqCurveViewModel Curve { get; }

        private void Curve_EqPointAltered(object sender, ShelfCurveEqPointAlteredEventArgs e)
        {
            if (e.IsFrequencyAltered) Subject.Frequency = e.Frequency;
            if (e.IsGainAltered) Subject.Gain = e.Gain;
            if (e.IsSlopeAltered) Subject.Slope = e.Slope;
        }

        private void Subject_Changed(object sender, EventArgs e)
        {
            // Writes frequency, gain and slope in that order on every subject change event, even
            // when only one of them moved.
            Curve.Frequency = Subject.Frequency;
            Curve.Gain = Subject.Gain;
            Curve.Slope = Subject.Slope;
        }

        public override void Dispose()
        {
            Curve.EqPointAltered -= Curve_EqPointAltered;
            Subject.FrequencyChanged -= Subject_Changed;
            Subject.GainChanged -= Subject_Changed;
            Subject.SlopeChanged -= Subject_Changed;
        }
    }

    public sealed class InputFirHighShelfResponseCurveParamViewModel : GroupCurveParamViewModelBase
    {
        /// <summary>
        /// The FIR high shelf has only frequency and gain, so it links two values and listens to
        /// two subject events.
        /// </summary>
        public InputFirHighShelfResponseCurveParamViewModel(GroupHighShelfFirCurveParams subject, InputFirHighShelfEqCurveViewModel curve)
        {
            Subject = subject;
            Curve = curve;

            Curve.EqPointAltered += Curve_EqPointAltered;
            Subject.FrequencyChanged += Subject_Changed;
            Subject.GainChanged += Subject_Changed;
        }

        public GroupHighShelfFirCurveParams Subject { get; }

        public InputFirHighShelfEqCurveViewModel Curve { get; }

        private void Curve_EqPointAltered(object sender, InputFirHighShelfCurveEqPointAlteredEventArgs e)
        {
            if (e.IsFrequencyAltered) Subject.Frequency = e.Frequency;
            if (e.IsGainAltered) Subject.Gain = e.Gain;
        }

        private void Subject_Changed(object sender, EventArgs e)
        {
            Curve.Frequency = Subject.Frequency;
            Curve.Gain = Subject.Gain;
        }

        /// <summary>
        /// Removes the three subscriptions made in the constructor; the curve and subject
        /// themselves are left undisposed.
        /// </summary>
        public override void Dispose()
        {
            Curve.EqPointAltered -= Curve_EqPointAltered;
            Subject.FrequencyChanged -= Subject_Changed;
            Subject.GainChanged -= Subject_Changed;
        }
    }
}
