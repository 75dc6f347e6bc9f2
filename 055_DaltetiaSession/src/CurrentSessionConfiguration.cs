/*
 * Holds the session-wide display and layout settings as static state shared by every caller. Each
 * setting changes only through its public Set method, which goes through a private setter that
 * ignores an equal value, writes the new one through to the session store once Init has supplied
 * one, and raises StaticPropertyChanged. Init, and later UpdateValues on the provider's
 * SessionInformationChanged event, reload the stored settings straight into the backing fields, so
 * nothing is written back, and then announce six of them. StepSortAlgorithm cycles the sort order
 * through the enum's declared values.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Daltetia.Session
{
    public static class CurrentSessionConfiguration
    {
        /// <summary>
        /// Declaration order is the cycle order of StepSortAlgorithm, which treats each member's
        /// implicit value (0 to 6) as its index in Enum.GetValues; reordering or numbering members
        /// explicitly changes that cycle.
        /// </summary>
        public enum PrepareDriveModuleSortTypeEnum
        {
            Unsorted,
            NameAscending,
            NameDescending,
            IpAscending,
            IpDescending,
            RackAscending,
            RackDescending,
        }

        private static DelayDisplayUnits _delayDisplayUnits;
        #region DelayDisplayUnits

        public static DelayDisplayUnits DelayDisplayUnits
        {
            get => _delayDisplayUnits;

            // Every setter with a store call follows this pattern: an equal value returns at once,
            // so there is no write and no event; otherwise the field changes, the value goes to
            // sessionDatabaseProvider unless it is still null, and the event carries this
            // property's name through CallerMemberName.
            private set
            {
                if (_delayDisplayUnits == value) return;
                _delayDisplayUnits = value;
                sessionDatabaseProvider?.SetDelayDisplayUnits(value);
                NotifyStaticPropertyChanged();
            }
        }
        #endregion

        #region BandwidthDisplayUnits

        private static BandwidthDisplayUnits _bandwidthDisplayUnits;
        public static BandwidthDisplayUnits BandwidthDisplayUnits
        {
            get => _bandwidthDisplayUnits;

            private set
            {
                if (_bandwidthDisplayUnits == value) return;
                _bandwidthDisplayUnits = value;
                sessionDatabaseProvider?.SetBandwidthDisplayUnits(value);
                NotifyStaticPropertyChanged();
            }
        } 
        #endregion

        #region UIScale

        /// <summary>
        /// UIScaleRatio and UIScalePercent stay separate values; only CalculatedUIScale combines
        /// them.
        /// </summary>
        private static double _uiScaleRatio = 1.0;
        public static double UIScaleRatio
        {
            get => _uiScaleRatio;

            private set
            {
                // Doubles are compared exactly, so NaN never equals itself and setting it always
                // raises the event.
                if (_uiScaleRatio == value) return;
                _uiScaleRatio = value;
                sessionDatabaseProvider?.SetUIScaleRatio(value);
                NotifyStaticPropertyChanged();
            }
        }

        private static double _uiScalePercent = 1;
        public static double UIScalePercent
        {
            get => _uiScalePercent;

            private set
            {
                if (_uiScalePercent == value) return;
                _uiScalePercent = value;
                sessionDatabaseProvider?.SetUIScalePercent(value);
                NotifyStaticPropertyChanged();
            }
        }

        /// <summary>
        /// Multiplies the two scale values and floors the product at 0.1: percent 0.5 with ratio
        /// 0.1 gives 0.05, raised to 0.1; percent 1.25 with ratio 2 gives 2.5.
        /// </summary>
        public static double CalculatedUIScale()
        {
            return Math.Max(0.1, _uiScalePercent * _uiScaleRatio);
        }

        #endregion

        #region AmbientTemperature

        private static double _ambientTemperature;

        public static double AmbientTemperature
        {
            get => _ambientTemperature;

            private set
            {
                if (_ambientTemperature == value) return;
                _ambientTemperature = value;
                sessionDatabaseProvider?.SetAmbientTemp(value);
                NotifyStaticPropertyChanged();
            }
        } 
        #endregion

        #region CurrentSortOrder

        private static PrepareDriveModuleSortTypeEnum _currentSortOrder;

        public static PrepareDriveModuleSortTypeEnum CurrentSortOrder
        {
            get => _currentSortOrder;

            private set
            {
                if (_currentSortOrder == value) return;
                _currentSortOrder = value;
                sessionDatabaseProvider?.SetCurrentSortOrder(value);
                NotifyStaticPropertyChanged();
            }
        }
        #endregion

        /// <summary>
        /// Null until Init runs, so changes made before then only update memory; UpdateValues swaps
        /// in the freshly fetched object each time.
        /// </summary>
        private static ICurrentSessionDisplayUnitsInfo
            sessionDatabaseProvider;

        #region TuneViewCellSize

        /// <summary>
        /// Init and UpdateValues do not load the tune-view values, so they keep these defaults or
        /// whatever their Set methods last stored.
        /// </summary>
        private static double _tuneViewCellSize = 145;

        public static double TuneViewCellSize
        {
            get => _tuneViewCellSize;

            private set
            {
                if (_tuneViewCellSize == value) return;
                _tuneViewCellSize = value;
                sessionDatabaseProvider?.SetTuneViewCellSize(value);
                NotifyStaticPropertyChanged();
            }
        }

        private static double _tuneViewCellSplit = 12;

        public static double TuneViewCellSplit
        {
            get => _tuneViewCellSplit;

            private set
            {
                if (_tuneViewCellSplit == value) return;
                _tuneViewCellSplit = value;
                sessionDatabaseProvider?.SetTuneViewCellSplit(value);
                NotifyStaticPropertyChanged();
            }
        }

        private static double _tuneViewCellMargin = 1;

        public static double TuneViewCellMargin
        {
            get => _tuneViewCellMargin;

            private set
            {
                if (_tuneViewCellMargin == value) return;
                _tuneViewCellMargin = value;
                sessionDatabaseProvider?.SetTuneViewCellMargin(value);
                NotifyStaticPropertyChanged();
            }
        }

        private static double _tuneViewGridCellWidth;

        public static double TuneViewGridCellWidth
        {
            get => _tuneViewGridCellWidth;

            private set
            {
                if (_tuneViewGridCellWidth == value) return;
                _tuneViewGridCellWidth = value;
                sessionDatabaseProvider?.SetTuneViewGridCellWidth(value);
                NotifyStaticPropertyChanged();
            }
        }

        private static double _tuneViewGridCellHeight;

        public static double TuneViewGridCellHeight
        {
            get => _tuneViewGridCellHeight;

            private set
            {
                if (_tuneViewGridCellHeight == value) return;
                _tuneViewGridCellHeight = value;
                sessionDatabaseProvider?.SetTuneViewGridCellHeight(value);
                NotifyStaticPropertyChanged();
            }
        }

        private static double _tuneViewGridLineThickness = 1;

        public static double TuneViewGridLineThickness
        {
            get => _tuneViewGridLineThickness;

            private set
            {
                if (_tuneViewGridLineThickness == value) return;
                _tuneViewGridLineThickness = value;
                sessionDatabaseProvider?.SetTuneViewGridLineThickness(value);
                NotifyStaticPropertyChanged();
            }
        }
        #endregion

        #region ShowOutputFlyoutOnException

        /// <summary>
        /// Never written to the store, and Init and UpdateValues reset it to false on every load
        /// without raising the event.
        /// </summary>
        private static bool _showOutputFlyoutOnException = false;

        public static bool ShowOutputFlyoutOnException
        {
            get => _showOutputFlyoutOnException;
            private set
            {
                if (_showOutputFlyoutOnException == value) return;
                _showOutputFlyoutOnException = value;
                NotifyStaticPropertyChanged();
            }
        }

        #endregion

        #region LastSelectedPresetChannel
        /// <summary>
        /// One instance for the whole session; callers change its contents, never the reference.
        /// </summary>
        private static readonly IPresetPaneSelection _lastSelectedPresetChannel = new PresetPaneSelection();
        public static IPresetPaneSelection LastSelectedPresetChannel { get => _lastSelectedPresetChannel; }
        #endregion

        /// <summary>
        /// IsDebugMode, IsFullMode and IsServiceMode are plain auto-properties: no change event and
        /// no write to the store.
        /// </summary>
        public static bool IsDebugMode { get; set; } = false;

        /// <summary>
        /// Full licencing session, if false it is a
        /// lite mode.
        /// </summary>
        public static bool IsFullMode { get; set; }=false;

        /// <summary>
        /// Internal testing session, with access to
        /// access to all functionality as full + service
        /// but will connect to test data.
        /// </summary>
        public static bool IsServiceMode { get; set; } = false;

        #region AlmevioLoggingLevel

        /// <summary>
        /// Neither stored nor reloaded by Init, so it keeps this default until
        /// SetAlmevioLoggingLevel changes it.
        /// </summary>
        private static string _almevioLoggingLevel = "WARN";

        public static string AlmevioLoggingLevel
        {
            get => _almevioLoggingLevel;
            private set
            {
                if (_almevioLoggingLevel != value)
                {
                    _almevioLoggingLevel = value;
                    NotifyStaticPropertyChanged();
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs before any other static member is used, while sessionDatabaseProvider and the event
        /// are still null, so these assignments persist nothing and notify no one.
        /// </summary>
        static CurrentSessionConfiguration()
        {
            DelayDisplayUnits = DelayDisplayUnits.Metric;
            BandwidthDisplayUnits = BandwidthDisplayUnits.Octave;
        }

        /// <summary>
        /// Name and signature match what WPF looks for when binding to static properties; the
        /// sender is always null.
        /// </summary>
        public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;

        /// <summary>
        /// Called from a setter, the compiler fills in that property's name; Init and UpdateValues
        /// pass names explicitly because they run outside the properties.
        /// </summary>
        private static void NotifyStaticPropertyChanged([CallerMemberName] string propertyName = null)
        {
            StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Each public Set method routes through its private setter, so it persists and notifies
        /// exactly as that setter does.
        /// </summary>
        public static void SetDelayDisplayUnits(DelayDisplayUnits value)
        {
            DelayDisplayUnits = value;
        }

        public static void SetBandwidthDisplayUnits(BandwidthDisplayUnits value)
        {
            BandwidthDisplayUnits = value;
        }

        public static void SetAmbientTemperature(double value)
        {
            AmbientTemperature = value;
        }

        /// <summary>
        /// Sets the ratio, not the percent.
        /// </summary>
        public static void SetUIScale(double value)
        {
            UIScaleRatio = value;
        }

        public static void SetUIScalePercent(double value)
        {
            UIScalePercent = value;
        }

        public static void SetTuneViewCellSize(double value)
        {
            TuneViewCellSize = value;
        }

        public static void SetTuneViewCellSplit(double value)
        {
            TuneViewCellSplit = value;
        }

        public static void SetTuneViewCellMargin(double value)
        {
            TuneViewCellMargin = value;
        }

        public static void SetTuneViewGridCellWidth(double value)
        {
            TuneViewGridCellWidth = value;
        }

        public static void SetTuneViewGridCellHeight(double value)
        {
            TuneViewGridCellHeight = value;
        }

        public static void SetTuneViewGridLineThickness(double value)
        {
            TuneViewGridLineThickness = value;
        }

        public static void SetShowOutputFlyoutOnException(bool value)
        {
            ShowOutputFlyoutOnException = value;
        }

        /// <summary>
        /// Must run before stored settings are used; until then the defaults above apply.
        /// </summary>
        public static void Init(ICurrentSessionDisplayUnitsInfoProvider provider)
        {
            ICurrentSessionDisplayUnitsInfo info;

            // The returned success flag is discarded; info is used as TryFetch leaves it.
            _ = provider.TryFetch(out info);

            sessionDatabaseProvider = info;

            // Writing backing fields skips the setters, so loaded values are not written back, and
            // the notifications below fire even when a value is unchanged.
            _ambientTemperature = info.AmbientTemprature;
            _delayDisplayUnits = info.DelayDisplayUnits;
            _bandwidthDisplayUnits = info.BandwidthDisplayUnits;
            _currentSortOrder = info.CurrentSortOrder;
            // Floors apply only to loaded values: a stored ratio of 0.05 becomes 0.1, a stored
            // percent of 0.3 becomes 0.5, whereas the Set methods store what they are given.
            _uiScaleRatio = Math.Max(0.1, info.UIScaleRatio);
            _uiScalePercent = Math.Max(0.5, info.UIScalePercent);
            _showOutputFlyoutOnException = false;

            // From here on, every change the provider announces is reloaded by UpdateValues.
            provider.SessionInformationChanged += UpdateValues;

            // Only these six names are announced; bindings to other settings are not refreshed by
            // a load.
            NotifyStaticPropertyChanged(nameof(AmbientTemperature));
            NotifyStaticPropertyChanged(nameof(DelayDisplayUnits));
            NotifyStaticPropertyChanged(nameof(BandwidthDisplayUnits));
            NotifyStaticPropertyChanged(nameof(CurrentSortOrder));
            NotifyStaticPropertyChanged(nameof(UIScaleRatio));
            NotifyStaticPropertyChanged(nameof(UIScalePercent));
        }

        /// <summary>
        /// Repeats Init's reload without subscribing again.
        /// </summary>
        private static void UpdateValues(object sender, EventArgs e)
        {
            // Any sender that is not the provider type is ignored, leaving every value as it was.
            if (sender is ICurrentSessionDisplayUnitsInfoProvider provider)
            {
                _ = provider.TryFetch(out ICurrentSessionDisplayUnitsInfo info);

                sessionDatabaseProvider = info;

                _ambientTemperature = info.AmbientTemprature;
                _delayDisplayUnits = info.DelayDisplayUnits;
                _bandwidthDisplayUnits = info.BandwidthDisplayUnits;
                _currentSortOrder = info.CurrentSortOrder;
                _uiScaleRatio = Math.Max(0.1, info.UIScaleRatio);
                _uiScalePercent = Math.Max(0.5, info.UIScalePercent);
                _showOutputFlyoutOnException = false;

                NotifyStaticPropertyChanged(nameof(AmbientTemperature));
                NotifyStaticPropertyChanged(nameof(DelayDisplayUnits));
                NotifyStaticPropertyChanged(nameof(BandwidthDisplayUnits));
                NotifyStaticPropertyChanged(nameof(CurrentSortOrder));
                NotifyStaticPropertyChanged(nameof(UIScaleRatio));
                NotifyStaticPropertyChanged(nameof(UIScalePercent));
            }
        }

        /// <summary>
        /// Advances CurrentSortOrder one step through the enum, wrapping from the last member back
        /// to Unsorted.
        /// </summary>
        public static void StepSortAlgorithm()
        {
            var v = Enum.GetValues(typeof(PrepareDriveModuleSortTypeEnum));

            // With seven members v.Length - 1 is 6: NameDescending (2) reads index 3 and becomes
            // IpAscending, RackDescending (6) wraps to Unsorted; the setter then stores and
            // announces the result.
            CurrentSortOrder = (int)(CurrentSortOrder) == (v.Length - 1)
                ? PrepareDriveModuleSortTypeEnum.Unsorted
                : (PrepareDriveModuleSortTypeEnum)v.GetValue((int)CurrentSortOrder + 1);
        }

        /// <summary>
        /// Any string is taken as given.
        /// </summary>
        public static void SetAlmevioLoggingLevel(string value)
        {
            AlmevioLoggingLevel = value;
        }
    }
}

