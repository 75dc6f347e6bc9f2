/*
 * Keeps the display settings of the current session in memory and reports each change through a
 * callback given at construction. The constructor copies its values from a stored document. After
 * that, every property setter and Set method compares the new value with the held one, stores it,
 * and passes this instance to the callback only when the value differed. The owning provider uses
 * that callback to queue a save. The property setters for the two UI scale values turn 0 into 1,
 * while the matching Set methods store the value unchanged.
 */
namespace Daltetia.Session.Providers
{
    using System;
    using System.Diagnostics;

    [DebuggerDisplay("{Name} - Group #{Number}  Position (x,y) = ({X}, {Y})")]
    internal sealed class CurrentSessionDisplayUnitsInfo : ICurrentSessionDisplayUnitsInfo
    {
        /// <summary>
        /// Called with this instance after any stored value changes; every change invokes it
        /// without a null check, so it has to be supplied.
        /// </summary>
        private readonly Action<CurrentSessionDisplayUnitsInfo> _altered;
        private double _ambientTemprature;
        private DelayDisplayUnits _delayDisplayUnits;
        private BandwidthDisplayUnits _bandwidthDisplayUnits;
        private CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum _currentSortOrder;
        /// <summary>
        /// Starts at 1 and is not read from the stored document, so each new instance begins with a
        /// ratio of 1 until a setter changes it.
        /// </summary>
        private double _uiScaleRatio = 1;
        private double _uiScalePercent = 1;
        private double _tuneViewCellSplit = 1;
        private double _tuneViewCellSize = -1;
        private double _tuneViewCellMargin = 1;
        private double _tuneViewGridCellWidth;
        private double _tuneViewGridCellHeight;
        private double _tuneViewGridLineThickness = 1;

        /// <summary>
        /// A zero in UIScalePercent, TuneViewCellSplit or TuneViewCellMargin is read as 1; zero is
        /// the value a freshly created document holds. The other values are copied as they are, so
        /// a stored TuneViewCellSize of 0 stays 0 rather than the field's initial -1.
        /// </summary>
        internal CurrentSessionDisplayUnitsInfo(CurrentSessionDisplayUnitsInfoLiteDb initialValues, Action<CurrentSessionDisplayUnitsInfo> altered)
        {
            _altered = altered;
            _ambientTemprature = initialValues.AmbientTemprature;
            _delayDisplayUnits = initialValues.DelayDisplayUnits;
            _bandwidthDisplayUnits = initialValues.BandwidthDisplayUnits;
            _currentSortOrder = initialValues.PrepareDriveModuleSortType;
            _uiScalePercent = 0 == initialValues.UIScalePercent ? 1 : initialValues.UIScalePercent;
            _tuneViewCellSplit = initialValues.TuneViewCellSplit == 0 ? 1 : initialValues.TuneViewCellSplit;
            _tuneViewCellSize = initialValues.TuneViewCellSize;
            _tuneViewCellMargin = initialValues.TuneViewCellMargin == 0 ? 1 : initialValues.TuneViewCellMargin;
            _tuneViewGridCellWidth = initialValues.TuneViewGridCellWidth;
            _tuneViewGridCellHeight = initialValues.TuneViewGridCellHeight;
            _tuneViewGridLineThickness = initialValues.TuneViewGridLineThickness;
        }

        public double AmbientTemprature
        {
            get => _ambientTemprature;
            internal set
            {
                // This is a plain double comparison, so storing NaN always counts as a change,
                // because NaN never equals itself.
                if (_ambientTemprature != value)
                {
                    _ambientTemprature = value;
                    _altered(this);
                }
            }
        }

        public DelayDisplayUnits DelayDisplayUnits
        {
            get => _delayDisplayUnits;
            set
            {
                if (_delayDisplayUnits != value)
                {
                    _delayDisplayUnits = value;
                    _altered(this);
                }
            }
        }

        public BandwidthDisplayUnits BandwidthDisplayUnits
        {
            get => _bandwidthDisplayUnits;
            set
            {
                if (_bandwidthDisplayUnits != value)
                {
                    _bandwidthDisplayUnits = value;
                    _altered(this);
                }
            }
        }


        public CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum CurrentSortOrder
        {
            get => _currentSortOrder;
            set
            {
                if (_currentSortOrder != value)
                {
                    _currentSortOrder = value;
                    _altered(this);
                }
            }
        }

        public double UIScaleRatio
        {
            get => _uiScaleRatio;
            set
            {
                // The comparison uses the raw value, but the stored value is mapped. With the
                // ratio already at 1, setting 0 stores 1 again and still invokes the callback.
                if (_uiScaleRatio != value)
                {
                    _uiScaleRatio = 0 == value ? 1 : value;
                    _altered(this);
                }
            }
        }

        public double UIScalePercent
        {
            get => _uiScalePercent;
            set
            {
                if (_uiScalePercent != value)
                {
                    // Uses the same mapping as UIScaleRatio: 0 is kept as 1, and setting 0 while
                    // the value is already 1 still invokes the callback.
                    _uiScalePercent = 0 == value ? 1 : value;
                    _altered(this);
                }
            }
        }

        /// <summary>
        /// Assigns unconditionally but calls back only when the value differs, giving the same
        /// result as the AmbientTemprature setter. That setter is internal, while this method is
        /// public.
        /// </summary>
        public void SetAmbientTemp(double ambientTemp)
        {
            var different = _ambientTemprature != ambientTemp;
            _ambientTemprature = ambientTemp;
            if (different)
            {
                _altered(this);
            }
        }

        public void SetDelayDisplayUnits(DelayDisplayUnits ddu)
        {
            var different = _delayDisplayUnits != ddu;
            _delayDisplayUnits = ddu;
            if (different)
            {
                _altered(this);
            }
        }

        public void SetBandwidthDisplayUnits(BandwidthDisplayUnits bdu)
        {
            var different = _bandwidthDisplayUnits != bdu;
            _bandwidthDisplayUnits = bdu;
            if (different)
            {
                _altered(this);
            }
        }

        public void SetCurrentSortOrder(CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum cso)
        {
            var different = _currentSortOrder != cso;
            _currentSortOrder = cso;
            if (different)
            {
                _altered(this);
            }
        }

        /// <summary>
        /// Unlike the UIScaleRatio setter, this stores 0 as 0, so a ratio of zero can only be
        /// reached through this method.
        /// </summary>
        public void SetUIScaleRatio(double scaleRatio)
        {
            var different = _uiScaleRatio != scaleRatio;
            _uiScaleRatio = scaleRatio;
            if (different)
            {
                _altered(this);
            }
        }

        /// <summary>
        /// Stores 0 unchanged, unlike the UIScalePercent setter and the constructor, which both
        /// turn 0 into 1.
        /// </summary>
        public void SetUIScalePercent(double scalePercent)
        {
            var different = _uiScalePercent != scalePercent;
            _uiScalePercent = scalePercent;
            if (different)
            {
                _altered(this);
            }
        }

        /// <summary>
        /// The tune view values have no property setters in this class, so these Set methods are
        /// the only way to change them after construction. Each one follows the same compare,
        /// assign, notify order.
        /// </summary>
        public void SetTuneViewCellSplit(double cellSplit)
        {
            var different = _tuneViewCellSplit != cellSplit;
            _tuneViewCellSplit = cellSplit;
            if (different)
            {
                _altered(this);
            }
        }

        public void SetTuneViewCellMargin(double cellMargin)
        {
            var different = _tuneViewCellMargin != cellMargin;
            _tuneViewCellMargin = cellMargin;
            if (different)
            {
                _altered(this);
            }
        }

        public void SetTuneViewCellSize(double cellSize)
        {
            var different = _tuneViewCellSize != cellSize;
            _tuneViewCellSize = cellSize;
            if (different)
            {
                _altered(this);
            }
        }

        public void SetTuneViewGridCellWidth(double gridCellWidth)
        {
            var different = _tuneViewGridCellWidth != gridCellWidth;
            _tuneViewGridCellWidth = gridCellWidth;
            if (different)
            {
                _altered(this);
            }
        }

        public void SetTuneViewGridCellHeight(double gridCellHeight)
        {
            var different = _tuneViewGridCellHeight != gridCellHeight;
            _tuneViewGridCellHeight = gridCellHeight;
            if (different)
            {
                _altered(this);
            }
        }

        public void SetTuneViewGridLineThickness(double gridLineThickness)
        {
            var different = _tuneViewGridLineThickness != gridLineThickness;
            _tuneViewGridLineThickness = gridLineThickness;
            if (different)
            {
                _altered(this);
            }
        }
    }
}
