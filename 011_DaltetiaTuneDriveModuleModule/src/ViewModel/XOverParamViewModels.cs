/*
 * Keeps a crossover side's frequency entity and its drawn response curve in step, and lets the
 * user pick that side's filter shape. The base class subscribes to the entity and to one curve
 * side, and copies a change of either onto the other. The high and low pass classes differ only in
 * the entity type and curve side their constructors pass in through lambdas. Each palette writes a
 * chosen shape to its shape entity and to its curve side. Dispose is what drops the two
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Daltetia.Core.Behaviors;
using Daltetia.Data;
using Daltetia.Security;
using Daltetia.Tune.Charting.Curves;

namespace Daltetia.TuneDriveModule.Module.ViewModel
{
    /// <summary>
    /// Frequency of one side of a channel's crossover. Moving the curve writes the entity and a
    /// change of the entity moves the curve; the hide observers tell the view what to conceal.
    /// </summary>
    internal abstract class XOverPassFilterParamViewModelBase : ResponseCurveParamViewModelBase
    {
        /// <summary>
        /// Typed as EntityBase only for its PropertyChanged event; the value itself is read and
        /// written through the two delegates below, so subclasses can bind HpfFrequency or
        /// LpfFrequency.
        /// </summary>
        private readonly EntityBase _frequency;
        private readonly Func<double> _getFrequency;
        private readonly Action<double> _setFrequency;
        /// <summary>
        /// The curve half this side draws; only its changes named "Frequency" are copied back into
        /// the entity.
        /// </summary>
        private readonly INotifyPropertyChanged _curveSide;
        private readonly Func<double> _getCurveFrequency;
        private readonly Action<double> _setCurveFrequency;

        protected XOverPassFilterParamViewModelBase(EntityBase frequency, Func<double> getFrequency, Action<double> setFrequency,
                                                    IHideObserver frequencyHide, IAggregateHideObservers frequencyAndShapeHide,
                                                    XOverCurveViewModel curve, INotifyPropertyChanged curveSide,
                                                    Func<double> getCurveFrequency, Action<double> setCurveFrequency)
        {
            _frequency = frequency;
            _getFrequency = getFrequency;
            _setFrequency = setFrequency;
            FrequencyHide = frequencyHide;
            FrequencyAndShapeHide = frequencyAndShapeHide;
            Curve = curve;
            _curveSide = curveSide;
            _getCurveFrequency = getCurveFrequency;
            _setCurveFrequency = setCurveFrequency;
            // Both subscriptions keep this object reachable from the entity and the curve side
            // until Dispose removes them.
            _frequency.PropertyChanged += Frequency_PropertyChanged;
            _curveSide.PropertyChanged += CurveSide_PropertyChanged;
        }

        public XOverCurveViewModel Curve { get; }

        public IHideObserver FrequencyHide { get; }

        public IAggregateHideObservers FrequencyAndShapeHide { get; }

        public IDialBehaviourCursorProvider FrequencyDialCursor { get; set; }

        public double Frequency
        {
            get => _getFrequency();
            // Writing goes to the curve, not the entity, so the getter keeps returning the old
            // entity value until the curve side raises "Frequency" and CurveSide_PropertyChanged
            // copies the value back. For example, setting 120 puts 120 on the curve, and only that
            // notice writes 120 into the entity.
            set => _setCurveFrequency(value);
        }

        private void Frequency_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts to every property name the entity raises, not just its value: the curve is
            // set to the entity's value, and views bound to Frequency are told to read it again.
            _setCurveFrequency(_getFrequency());
            RaisePropertyChanged(nameof(Frequency));
        }

        private void CurveSide_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Compares against the literal property name, so renaming the curve side's property
            // would stop the write-back without any error.
            if (e.PropertyName == "Frequency") _setFrequency(_getCurveFrequency());
        }

        public override void Dispose()
        {
            // Removes exactly the two handlers added in the constructor and disposes both hide
            // observers; Curve itself is not disposed here.
            _frequency.PropertyChanged -= Frequency_PropertyChanged;
            _curveSide.PropertyChanged -= CurveSide_PropertyChanged;
            FrequencyHide.Dispose();
            FrequencyAndShapeHide.Dispose();
        }
    }

    internal sealed class XOverHighPassFilterParamViewModel : XOverPassFilterParamViewModelBase
    {
        public XOverHighPassFilterParamViewModel(HpfFrequency frequency, IHideObserver frequencyHide,
                                                 IAggregateHideObservers frequencyAndShapeHide, XOverCurveViewModel curve)
            : base(frequency, () => frequency.Value, v => frequency.Value = v, frequencyHide, frequencyAndShapeHide,
                   curve, curve.HighPass, () => curve.HighPass.Frequency, v => curve.HighPass.Frequency = v)
        {
        }

        public XOverHighPassFilterPaletteViewModel FilterPalette { get; set; }
    }

    internal sealed class XOverLowPassFilterParamViewModel : XOverPassFilterParamViewModelBase
    {
        public XOverLowPassFilterParamViewModel(LpfFrequency frequency, IHideObserver frequencyHide,
                                                IAggregateHideObservers frequencyAndShapeHide, XOverCurveViewModel curve)
            : base(frequency, () => frequency.Value, v => frequency.Value = v, frequencyHide, frequencyAndShapeHide,
                   curve, curve.LowPass, () => curve.LowPass.Frequency, v => curve.LowPass.Frequency = v)
        {
        }

        public XOverLowPassFilterPaletteViewModel FilterPalette { get; set; }
    }

    /// <summary>
    /// Filter shapes of the crossover's high pass: a choice is written to the channel and drawn.
    /// </summary>
    internal sealed class XOverHighPassFilterPaletteViewModel : FilterPaletteViewModelBase
    {
        private readonly XOverCurveViewModel _curve;
        private readonly HpfShape _shape;

        public XOverHighPassFilterPaletteViewModel(XOverCurveViewModel curve, HpfShape shape, IEnumerable<SupportedFilterViewModel> filters, IHideObserver shapeHide)
            : base(filters)
        {
            _curve = curve;
            _shape = shape;
            ShapeHide = shapeHide;
            // Picks the palette entry whose ShapeId matches the stored shape; with no match,
            // Filter is null. The shape entity is read only here, so this class does not follow
            // later changes to it.
            Filter = AllFilters.FirstOrDefault(i => i.ShapeId == shape.Value);
        }

        public IHideObserver ShapeHide { get; }

        protected override void FilterSelected(SupportedFilterViewModel filter)
        {
            // The entity and the curve side receive the same ShapeId, so the stored shape and the
            // drawn filter agree.
            _shape.Value = filter.ShapeId;
            _curve.HighPass.SetFilterById(filter.ShapeId);
        }
    }

    /// <summary>
    /// Filter shapes of the crossover's low pass.
    /// </summary>
    internal sealed class XOverLowPassFilterPaletteViewModel : FilterPaletteViewModelBase
    {
        private readonly XOverCurveViewModel _curve;
        private readonly LpfShape _shape;

        public XOverLowPassFilterPaletteViewModel(XOverCurveViewModel curve, LpfShape shape, IEnumerable<SupportedFilterViewModel> filters, IHideObserver shapeHide)
            : base(filters)
        {
            _curve = curve;
            _shape = shape;
            ShapeHide = shapeHide;
            Filter = AllFilters.FirstOrDefault(i => i.ShapeId == shape.Value);
        }

        public IHideObserver ShapeHide { get; }

        protected override void FilterSelected(SupportedFilterViewModel filter)
        {
            // Same two writes as the high pass palette, aimed at the LowPass curve side.
            _shape.Value = filter.ShapeId;
            _curve.LowPass.SetFilterById(filter.ShapeId);
        }
    }
}
