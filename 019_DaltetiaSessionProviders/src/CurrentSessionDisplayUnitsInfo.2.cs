/*
 * Holds the session's display settings in memory and reports each change through a callback. The
 * constructor copies values from a stored LiteDB record. Each property setter and Set method
 * writes its field, then invokes the callback with this instance only when the new value differs
 * from the old one, so the owner receives the whole object. The callback runs synchronously after
 * the field is written, so it already sees the new value.
 */
using System;
using System.Diagnostics;

namespace Daltetia.Session.Providers
{
    [DebuggerDisplay("{Name} - Group #{Number}  Position (x,y) = ({X}, {Y})")]
    internal sealed class CurrentSessionDisplayUnitsInfo : ICurrentSessionDisplayUnitsInfo
    {
        /// <summary>
        /// Change callback supplied by the owner. It receives the whole instance rather than the
        /// changed field, and it is invoked without a null check, so the constructor needs a
        /// non-null delegate.
        /// </summary>
        private readonly Action<CurrentSessionDisplayUnitsInfo> _altered;
        private double _ambientTemprature;
        private DelayDisplayUnits _delayDisplayUnits;
        private BandwidthDisplayUnits _bandwidthDisplayUnits;
        private CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum _currentSortOrder;
        /// <summary>
        /// The stored record has no scale ratio, so every new instance starts at 1.0 until a setter
        /// changes it.
        /// </summary>
        private double _uiScaleRatio = 1.0;
        private double _uiScalePercent = 1.0;
        private double _tuneViewCellSplit = 1.0;
        private double _tuneViewCellSize = -1.0;
        private double _tuneViewCellMargin = 1.0;
        private double _tuneViewGridCellWidth;
        private double _tuneViewGridCellHeight;
        private double _tuneViewGridLineThickness = 1.0;
        internal CurrentSessionDisplayUnitsInfo(CurrentSessionDisplayUnitsInfoLiteDb initialValues, Action<CurrentSessionDisplayUnitsInfo> altered)
        {
            _altered = altered;
            _ambientTemprature = initialValues.AmbientTemprature;
            _delayDisplayUnits = initialValues.DelayDisplayUnits;
            _bandwidthDisplayUnits = initialValues.BandwidthDisplayUnits;
            _currentSortOrder = initialValues.PrepareDriveModuleSortType;
            // A stored 0 is taken as unset and replaced by 1.0: UIScalePercent 0 gives 1.0, while
            // 1.25 is kept. The cell split and margin below follow the same rule.
            _uiScalePercent = 0.0 == initialValues.UIScalePercent ? 1.0 : initialValues.UIScalePercent;
            _tuneViewCellSplit = (initialValues.TuneViewCellSplit == 0.0) ? 1.0 : initialValues.TuneViewCellSplit;
            // Cell size and the grid width, height and line thickness are copied without the zero
            // check. The field initializers -1.0 and 1.0 therefore never survive construction, and
            // a stored 0 stays 0.
            _tuneViewCellSize = initialValues.TuneViewCellSize;
            _tuneViewCellMargin = (initialValues.TuneViewCellMargin == 0.0) ? 1.0 : initialValues.TuneViewCellMargin;
            _tuneViewGridCellWidth = initialValues.TuneViewGridCellWidth;
            _tuneViewGridCellHeight = initialValues.TuneViewGridCellHeight;
            _tuneViewGridLineThickness = initialValues.TuneViewGridLineThickness;
        }

        public double AmbientTemprature
        {
            get => _ambientTemprature;
            // Only code in the same assembly can use this setter; SetAmbientTemp below does the
            // same work publicly.
            internal set
            {
                // The != test skips the callback when nothing changes. Because NaN never equals
                // itself, assigning NaN raises the callback every time.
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
                // The comparison uses the raw value while the stored value replaces 0 with 1.0.
                // Assigning 0 when the ratio is already 1.0 therefore still raises the callback,
                // although the field stays 1.0.
                if (_uiScaleRatio != value)
                {
                    _uiScaleRatio = value == 0.0 ? 1.0 : value;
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
                    // Same zero rule as UIScaleRatio: assigning 0 stores 1.0 and reports a change
                    // unless the field already equals 0.
                    _uiScalePercent = value == 0.0 ? 1.0 : value;
                    _altered(this);
                }
            }
        }

        public void SetAmbientTemp(double ambientTemp)
        {
            // The Set methods compute the change flag before writing and notify afterwards. This
            // matches the property setters, except that no value is substituted.
            var changed = _ambientTemprature != ambientTemp;
            _ambientTemprature = ambientTemp;
            if (changed)
            {
                _altered(this);
            }
        }

        public void SetDelayDisplayUnits(DelayDisplayUnits ddu)
        {
            var changed = _delayDisplayUnits != ddu;
            _delayDisplayUnits = ddu;
            if (changed)
            {
                _altered(this);
            }
        }

        public void SetBandwidthDisplayUnits(BandwidthDisplayUnits bdu)
        {
            var changed = _bandwidthDisplayUnits != bdu;
            _bandwidthDisplayUnits = bdu;
            if (changed)
            {
                _altered(this);
            }
        }

        public void SetCurrentSortOrder(CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum cso)
        {
            var changed = _currentSortOrder != cso;
            _currentSortOrder = cso;
            if (changed)
            {
                _altered(this);
            }
        }

        public void SetUIScaleRatio(double scaleRatio)
        {
            var changed = _uiScaleRatio != scaleRatio;

            // Unlike the UIScaleRatio setter, this stores 0 as given. SetUIScaleRatio(0) leaves a
            // ratio of 0 that the property setter would have turned into 1.0.
            _uiScaleRatio = scaleRatio;
            if (changed)
            {
                _altered(this);
            }
        }

        public void SetUIScalePercent(double scalePercent)
        {
            var changed = _uiScalePercent != scalePercent;

            _uiScalePercent = scalePercent;
            if (changed)
            {
                _altered(this);
            }
        }

        public void SetTuneViewCellSplit(double cellSplit)
        {
            var changed = _tuneViewCellSplit != cellSplit;

            // No zero check here, although the constructor maps a stored 0 split or margin to 1.0.
            // A 0 set here stays 0 in this instance, while a record holding 0 is read back as 1.0.
            _tuneViewCellSplit = cellSplit;
            if (changed)
            {
                _altered(this);
            }
        }

        public void SetTuneViewCellMargin(double cellMargin)
        {
            var changed = _tuneViewCellMargin != cellMargin;

            _tuneViewCellMargin = cellMargin;
            if (changed)
            {
                _altered(this);
            }
        }

        public void SetTuneViewCellSize(double cellSize)
        {
            var changed = _tuneViewCellSize != cellSize;
            _tuneViewCellSize = cellSize;
            if (changed)
            {
                _altered(this);
            }
        }

        public void SetTuneViewGridCellWidth(double gridCellWidth)
        {
            var changed = _tuneViewGridCellWidth != gridCellWidth;
            _tuneViewGridCellWidth = gridCellWidth;
            if (changed)
            {
                _altered(this);
            }
        }

        public void SetTuneViewGridCellHeight(double gridCellHeight)
        {
            var changed = _tuneViewGridCellHeight != gridCellHeight;
            _tuneViewGridCellHeight = gridCellHeight;
            if (changed)
            {
                _altered(this);
            }
        }

        public void SetTuneViewGridLineThickness(double gridLineThickness)
        {
            var changed = _tuneViewGridLineThickness != gridLineThickness;
            _tuneViewGridLineThickness = gridLineThickness;
            if (changed)
            {
                _altered(this);
            }
        }
    }
}
