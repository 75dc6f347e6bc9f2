// ---- file: Models/Session/CurrentDeviceConnectionSnapshot.cs ----
namespace Daltetia.Session
{
    /// <summary>
    /// Immutable read model for connection status UI generation.
    /// </summary>
    public class DeviceConnectionSnapshot
    {
        public DefaultConnectionMode ConnectionMode { get; }

        public uint[] GreenList { get; }
        public uint[] AmberList { get; }
        public uint[] RedList { get; }

        /// <summary>
        /// Each list is cloned, so later changes to the caller's arrays do not reach the snapshot.
        /// A null list throws here, so callers pass empty arrays rather than null.
        /// </summary>
        public DeviceConnectionSnapshot(
            DefaultConnectionMode connectionMode,
            uint[] greenList,
            uint[] amberList,
            uint[] redList)
        {
            ConnectionMode = connectionMode;
            GreenList = (uint[])greenList.Clone();
            AmberList = (uint[])amberList.Clone();
            RedList = (uint[])redList.Clone();
        }
    }
}

// ---- file: Models/Session/CurveParamsState.cs ----
using System.Xml.Serialization;

namespace Daltetia.Session
{
    /// <summary>
    /// XmlSerializer only writes or reads a derived type through an EqTogglingCurveParamsStateBase
    /// reference if that type is listed here, so a new curve state subclass must be added to this
    /// list.
    /// </summary>
    [XmlInclude(typeof(InputLowShelfCurveParamsState))]
    [XmlInclude(typeof(OutputLowShelfCurveParamsState))]
    [XmlInclude(typeof(OutputHighShelfCurveParamsState))]
    [XmlInclude(typeof(OutputBellCurveParamsState))]
    [XmlInclude(typeof(InputHighShelFirCurveParamsState))]
    [XmlInclude(typeof(InputBellCurveParamsState))]
    [XmlInclude(typeof(GroupBellCurveParamsState))]
    [XmlInclude(typeof(GroupHighShelfFirCurveParamsState))]
    [XmlInclude(typeof(GroupLowShelfCurveParamsState))]
    [System.Serializable]
    public abstract class EqTogglingCurveParamsStateBase
    {
        public int Index { get; set; }
    }

    [System.Serializable]
    public sealed class GroupBellCurveParamsState : EqTogglingCurveParamsStateBase
    {
        public double Frequency { get; set; }
        public double Gain { get; set; }
        public double Width { get; set; }
    }

    [System.Serializable]
    public sealed class GroupHighShelfFirCurveParamsState : EqTogglingCurveParamsStateBase
    {
        public double Frequency { get; set; }
        public double Gain { get; set; }
    }

    [System.Serializable]
    public sealed class GroupLowShelfCurveParamsState : EqTogglingCurveParamsStateBase
    {
        public double Frequency { get; set; }
        public double Gain { get; set; }
        public double Slope { get; set; }
    }

    [System.Serializable]
    public sealed class InputBellCurveParamsState : EqTogglingCurveParamsStateBase
    {
        public double Frequency { get; set; }
        public double Width { get; set; }
        public double Gain { get; set; }

        public bool IsFrequencyHidden { get; set; }
        public bool IsWidthHidden { get; set; }
        public bool IsGainHidden { get; set; }
        public double UnflattenedGain { get; set; }
        public bool IsFlat { get; set; }
    }

    [System.Serializable]
    public sealed class InputHighShelFirCurveParamsState : EqTogglingCurveParamsStateBase
    {
        public double Frequency { get; set; }
        public bool IsEnabled { get; set; }
        public double Gain { get; set; }

        public bool IsFrequencyHidden { get; set; }
        public bool IsGainHidden { get; set; }
        public bool IsEnabledHidden { get; set; }
        public double UnflattenedGain { get; set; }
        public bool IsFlat { get; set; }
    }

    [System.Serializable]
    public sealed class InputLowShelfCurveParamsState : EqTogglingCurveParamsStateBase
    {
        public double Frequency { get; set; }
        public double Slope { get; set; }
        public double Gain { get; set; }

        public bool IsFrequencyHidden { get; set; }
        public bool IsSlopeHidden { get; set; }
        public bool IsGainHidden { get; set; }
        public double UnflattenedGain { get; set; }
        public bool IsFlat { get; set; }
    }

    [System.Serializable]
    public sealed class OutputBellCurveParamsState : EqTogglingCurveParamsStateBase
    {
        public double Frequency { get; set; }
        public double Width { get; set; }
        public double Gain { get; set; }

        public bool IsFrequencyHidden { get; set; }
        public bool IsWidthHidden { get; set; }
        public bool IsGainHidden { get; set; }
        public double UnflattenedGain { get; set; }
        public bool IsFlat { get; set; }
    }

    [System.Serializable]
    public sealed class OutputHighShelfCurveParamsState : EqTogglingCurveParamsStateBase
    {
        public double Frequency { get; set; }
        public double Slope { get; set; }
        public double Gain { get; set; }

        public bool IsFrequencyHidden { get; set; }
        public bool IsSlopeHidden { get; set; }
        public bool IsGainHidden { get; set; }
        public double UnflattenedGain { get; set; }
        public bool IsFlat { get; set; }
    }

    [System.Serializable]
    public sealed class OutputLowShelfCurveParamsState : EqTogglingCurveParamsStateBase
    {
        public double Frequency { get; set; }
        public double Slope { get; set; }
        public double Gain { get; set; }

        public bool IsFrequencyHidden { get; set; }
        public bool IsSlopeHidden { get; set; }
        public bool IsGainHidden { get; set; }
        public double UnflattenedGain { get; set; }
        public bool IsFlat { get; set; }
    }
}

// ---- file: Models/Session/CurrentSessionConfiguration.cs ----
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Daltetia.Session
{
    public static class CurrentSessionConfiguration
    {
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

            // The equality guard skips both the persistence call and the change event when the
            // value is unchanged. The null-conditional call lets the setter work before Init has
            // supplied a provider.
            private set
            {
                if (_delayDisplayUnits == value) return;
                _delayDisplayUnits = value;
                // Persisting happens before the notification, so handlers that react to the event
                // see a value that has already been handed to the provider.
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

        private static double _uiScaleRatio = 1.0;
        public static double UIScaleRatio
        {
            get => _uiScaleRatio;

            private set
            {
                if (_uiScaleRatio == value) return;
                _uiScaleRatio = value;
                sessionDatabaseProvider?.SetUIScaleRatio(value);
                NotifyStaticPropertyChanged();
            }
        }

        /// <summary>
        /// Stored as a multiplier, not a percentage. The default 1 combined with ratio 1.0 gives a
        /// scale of 1.
        /// </summary>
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
        /// The result is never below 0.1, so a zero or negative stored value cannot collapse the
        /// UI. For example, percent 1.25 × ratio 1.2 gives 1.5, and percent 0.5 × ratio 0.1 gives
        /// 0.05, which becomes 0.1.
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
        /// Null until Init runs. All setters tolerate that and then only update memory.
        /// </summary>
        private static ICurrentSessionDisplayUnitsInfo
            sessionDatabaseProvider;

        #region TuneViewCellSize

        /// <summary>
        /// These defaults apply until a setter changes them. Init and UpdateValues never load
        /// tune-view values, because ICurrentSessionDisplayUnitsInfo exposes setters for them but
        /// no getters.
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

        /// <summary>
        /// Starts at 0 until it is set.
        /// </summary>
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
        /// Kept in memory only. Its setter never calls the provider.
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
        /// A single shared instance for the lifetime of the process. Callers change it through its
        /// methods and never replace it.
        /// </summary>
        private static readonly IPresetPaneSelection _lastSelectedPresetChannel = new PresetPaneSelection();
        public static IPresetPaneSelection LastSelectedPresetChannel { get => _lastSelectedPresetChannel; }
        #endregion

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
        /// Kept in memory only and starts at "WARN". The setter compares strings by value, so
        /// assigning an equal string raises no event.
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
        /// Runs before Init, while sessionDatabaseProvider is still null, so these defaults are not
        /// persisted. They change the fields away from the enum zero values (Time and Q), and Init
        /// later overwrites them with the stored values.
        /// </summary>
        static CurrentSessionConfiguration()
        {
            DelayDisplayUnits = DelayDisplayUnits.Metric;
            BandwidthDisplayUnits = BandwidthDisplayUnits.Octave;
        }

        /// <summary>
        /// Static events have a null sender. WPF binds to static properties through an event with
        /// this name and signature.
        /// </summary>
        public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name when the argument is omitted. Init
        /// and UpdateValues pass names explicitly because they run outside the properties.
        /// </summary>
        private static void NotifyStaticPropertyChanged([CallerMemberName] string propertyName = null)
        {
            StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(propertyName));
        }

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
        /// Loads the persisted values straight into the backing fields. This skips the setters, so
        /// nothing is written back to the provider and no change events fire per field. The events
        /// are raised explicitly after all the values are loaded.
        /// </summary>
        public static void Init(ICurrentSessionDisplayUnitsInfoProvider provider)
        {
            ICurrentSessionDisplayUnitsInfo info;

            _ = provider.TryFetch(out info);

            sessionDatabaseProvider = info;

            _ambientTemperature = info.AmbientTemprature;
            _delayDisplayUnits = info.DelayDisplayUnits;
            _bandwidthDisplayUnits = info.BandwidthDisplayUnits;
            _currentSortOrder = info.CurrentSortOrder;
            // Ratio is floored at 0.1 and percent at 0.5, so a stored zero or a missing value
            // still gives a usable scale.
            _uiScaleRatio = Math.Max(0.1, info.UIScaleRatio);
            _uiScalePercent = Math.Max(0.5, info.UIScalePercent);
            // The flyout flag is never loaded from the provider, so every load or reload resets it
            // to false.
            _showOutputFlyoutOnException = false;

            // Later changes raised by the provider reload the values through UpdateValues.
            provider.SessionInformationChanged += UpdateValues;

            // Only these six are announced. The tune-view values are not read from the provider
            // and keep their current values.
            NotifyStaticPropertyChanged(nameof(AmbientTemperature));
            NotifyStaticPropertyChanged(nameof(DelayDisplayUnits));
            NotifyStaticPropertyChanged(nameof(BandwidthDisplayUnits));
            NotifyStaticPropertyChanged(nameof(CurrentSortOrder));
            NotifyStaticPropertyChanged(nameof(UIScaleRatio));
            NotifyStaticPropertyChanged(nameof(UIScalePercent));
        }

        /// <summary>
        /// Mirrors Init for reloads. Events from a sender that is not an
        /// ICurrentSessionDisplayUnitsInfoProvider are ignored.
        /// </summary>
        private static void UpdateValues(object sender, EventArgs e)
        {
            if (sender is ICurrentSessionDisplayUnitsInfoProvider provider)
            {
                _ = provider.TryFetch(out ICurrentSessionDisplayUnitsInfo info);

                // The fresh info object replaces the previous one as the target for later writes
                // from the setters.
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
        /// Moves the sort order one step along the enum and wraps back to Unsorted after the last
        /// member. This relies on the members having the values 0..n-1 in declaration order. With
        /// seven members, RackDescending (6) equals Length - 1 and wraps to Unsorted, while
        /// NameAscending (1) steps to NameDescending (2).
        /// </summary>
        public static void StepSortAlgorithm()
        {
            var v = Enum.GetValues(typeof(PrepareDriveModuleSortTypeEnum));

            // Assigns through the property, so the new order is persisted and
            // StaticPropertyChanged is raised.
            CurrentSortOrder = (int)(CurrentSortOrder) == (v.Length - 1)
                ? PrepareDriveModuleSortTypeEnum.Unsorted
                : (PrepareDriveModuleSortTypeEnum)v.GetValue((int)CurrentSortOrder + 1);
        }

        public static void SetAlmevioLoggingLevel(string value)
        {
            AlmevioLoggingLevel = value;
        }
    }
}

// ---- file: Models/Session/EqToggleSessionInfo.cs ----
using System.Collections.Generic;

namespace Daltetia.Session
{
    /// <summary>
    /// Starts on the Input pane with the Eq chart and output channel 0.
    /// </summary>
    class PresetPaneSelection : IPresetPaneSelection
    {
        public Pane SelectedPane { get; private set; } = Pane.Input;
        public ChartTypes ChartType { get; private set; } = ChartTypes.Eq;
        public int SelectedOutputChannel { get; private set; }

        /// <summary>
        /// Selecting All or Input resets the output channel to 0, because the channel only applies
        /// to the Output pane.
        /// </summary>
        public void SetAllSelected()
        {
            SelectedPane = Pane.All;
            SelectedOutputChannel = 0;
        }

        /// <summary>
        /// The chart type is independent of the pane and survives pane changes.
        /// </summary>
        public void SetChartSelection(ChartTypes chartType)
        {
            ChartType = chartType;
        }
        public void SetInputSelected()
        {
            SelectedPane = Pane.Input;
            SelectedOutputChannel = 0;
        }
        /// <summary>
        /// The channel number is stored as given without any range check.
        /// </summary>
        public void SetOutputSelected(int channelNumber)
        {
            SelectedPane = Pane.Output;
            SelectedOutputChannel = channelNumber;
        }
    }
}

// ---- file: ConfigurationService/IConfigurationService.cs ----
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Serialization;

namespace Daltetia.Session
{
    /// <summary>  
    /// Friendly unit names.  
    /// Note: Conversion from these names to actual unit measurements  
    /// is done in DisplayUnitConversionStrategy component.  
    /// </summary>  
    public enum BandwidthDisplayUnits
    {
        Q,
        Octave
    }

    public enum ChartTypes
    {
        XOver,
        Eq,
        HighPass,
    }

    public enum DefaultConnectionMode { AmberFirst, GreenByDefault }

    /// <summary>  
    /// Friendly unit names.  
    /// Note: Conversion from these names to actual unit measurements  
    /// is done in DisplayUnitConversionStrategy component.  
    /// </summary>  
    public enum DelayDisplayUnits
    {
        Time,
        /// <summary>  
        /// Metric (Millimeters)  
        /// </summary>  
        Metric,
        /// <summary>  
        /// Imperial (Feet and Fractional Inches)  
        /// </summary>  
        Imperial
    }

    public enum Pane
    {
        All,
        Input,
        Output
    }

    public interface IBootstrapProvider
    {
        void Execute();
    }

    public interface IBrandAuthorisationRegisterProvider
    {
        /// <summary>
        /// Adds a brand to the session information
        /// </summary>
        /// <param name="brandId"></param>
        void Add(string brandId);

        /// <summary>
        /// Removes a brand from the session information
        /// </summary>
        /// <param name="brandId"></param>
        void Remove(string brandId);

        /// <summary>
        /// Removes all currently held brand information
        /// </summary>
        void Clear();

        IEnumerable<string> FetchAll();
    }

    public interface ICurrentSessionDisplayUnitsInfo
    {
        /// <summary>
        /// The spelling must match implementers. CurrentSessionConfiguration reads this member
        /// under this name.
        /// </summary>
        double AmbientTemprature { get; }
        DelayDisplayUnits DelayDisplayUnits { get; }
        BandwidthDisplayUnits BandwidthDisplayUnits { get; }
        CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum CurrentSortOrder { get; }
        double UIScaleRatio { get; }
        double UIScalePercent { get; }
        void SetAmbientTemp(double ambientTemp);
        void SetDelayDisplayUnits(DelayDisplayUnits ddu);
        void SetBandwidthDisplayUnits(BandwidthDisplayUnits bdu);
        void SetCurrentSortOrder(CurrentSessionConfiguration.PrepareDriveModuleSortTypeEnum cso);
        void SetUIScaleRatio(double scaleRatio);
        void SetUIScalePercent(double scalePercent);

        /// <summary>
        /// Write-only here: these tune-view values are persisted but never read back through this
        /// interface.
        /// </summary>
        void SetTuneViewCellSplit(double cellSplit);
        void SetTuneViewCellMargin(double cellMargin);
        void SetTuneViewCellSize(double cellSize);
        void SetTuneViewGridCellWidth(double gridCellWidth);
        void SetTuneViewGridCellHeight(double gridCellHeight);
        void SetTuneViewGridLineThickness(double gridLineThickness);
    }

    public interface ICurrentSessionDisplayUnitsInfoProvider
    {
        /// <summary>
        /// CurrentSessionConfiguration ignores the return value and uses info directly.
        /// </summary>
        bool TryFetch(out ICurrentSessionDisplayUnitsInfo info);

        /// <summary>
        /// Note:
        /// Create() can cause a database record to be created when
        ///   the User preferences are not found 
        /// Unless you're a Database provider operation, use TryFetch() insted 
        /// </summary>
        /// <returns></returns>
        ICurrentSessionDisplayUnitsInfo Create();

        event EventHandler SessionInformationChanged;
    }

    public interface IDeviceChannelEqToggleSessionInfo
    {
        string Key { get; set; }
        DateTime LastAccessedOn { get; set; }
        int ChannelNumber { get; set; }
        int DeviceHandle { get; set; }
        List<IEqToggleSessionInfo> Items { get; set; }
        int SelectedId { get; set; }

        void SetEqToggle(int key, string name, bool isLocked, IEnumerable<EqTogglingCurveParamsStateBase> curveStates, IEnumerable<EqTogglingCurveParamsStateBase> resetCurveStates);

        void RemoveEqToggle(int key);
    }

    public interface IDeviceConnectionSessionInfo
    {
        void AddAmberItems(List<uint> list);

        void AddGreenItems(List<uint> list);

        void AddRedItems(List<uint> list);

        DefaultConnectionMode ConnectionMode { get; set; }

        /// <summary>
        /// Snapshot details used to inform the
        /// visual elements for UI when Live Conection
        /// details change
        /// </summary>
        /// <returns></returns>
        DeviceConnectionSnapshot GetSnapshot();
    }

    public interface IDeviceConnectionSessionInfoProvider
    {
        IDeviceConnectionSessionInfo Fetch();

        /// <summary>
        /// A settable delegate property rather than an event, so assigning it replaces any existing
        /// handlers.
        /// </summary>
        EventHandler<IDeviceConnectionSessionInfo> SessionChanged { get; set; }
    }

    /// <summary>
    /// Remembers where a drive module was placed on the Tune Tab canvas
    /// </summary>
    public interface IDriveModuleSessionInfo
    {
        /// <summary>
        /// An IP address; identical to the key used in ConfiguredDevices and Pane1Output
        /// </summary>
        string Key { get; }
        double X { get; }
        double Y { get; }

        /// <summary>
        /// Position is changed only through this method, because X and Y have no setters.
        /// </summary>
        void SetPosition(double x, double y);
    }

    public interface IDriveModuleSessionInfoProvider
    {
        bool TryFetch(string key, out IDriveModuleSessionInfo info);
        bool TryFetch(out IEnumerable<IDriveModuleSessionInfo> infos);

        /// <summary>
        /// Absorbs side effects relating to creating IDriveModuleSessionInfo records
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        IDriveModuleSessionInfo Create(string key);

        void RemoveByKeyPrefix(string keyPrefix);

        void ClearAll();

        /// <summary>
        /// Migrates legacy IP-based session keys to owner-rack/current-rack-based keys.
        /// </summary>
        /// <param name="legacyMappings">
        /// Tuple values: (serialNumber, legacyIp, currentRackLocation, ownerRack, ownerPosition).
        /// Only mappings with owner identity are migrated.
        /// </param>
        void MigrateLegacyKeysToRackBased(IReadOnlyList<(uint serialNumber, string legacyIp, string currentRackLocation, int ownerRack, int ownerPosition)> legacyMappings);

        /// <summary>
        /// Attempts to find a legacy/fallback persisted position for a module by key suffix,
        /// excluding the current key and optionally preferring a specific rack segment.
        /// </summary>
        /// <param name="suffix">"In" or "Out".</param>
        /// <param name="excludeKey">Current device key that must not be selected as fallback.</param>
        /// <param name="preferredRackSegment">Preferred rack segment, e.g. "Rack1"; null for no preference.</param>
        /// <param name="x">Resolved X coordinate.</param>
        /// <param name="y">Resolved Y coordinate.</param>
        /// <param name="sourceKey">Key used as fallback source.</param>
        bool TryFindFallbackPositionBySuffix(string suffix, string excludeKey, string preferredRackSegment, out double x, out double y, out string sourceKey);
    }

    /// <summary>
    /// A device sends notification to an interested party that it has some
    /// Extended Eq Toggle data to update or apply.
    /// </summary>
    public interface IEqCurveParametersToggleParticipant
    {
        /// <summary>
        /// This is used when the UI applies the stored settings to a device  
        /// </summary>
        /// <returns></returns>
        /// <exception cref="OperationCanceledException"></exception>
        IToggleEqMemento CreateMemento();

        IToggleEqMemento CreateMemento(IReadOnlyList<Daltetia.Data.EntityGroupBase> initialState);
        /// <summary>
        /// This is used when a direction was selected before it was known whether the
        /// state data was available. It is called on the listener's UI thread.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="OperationCanceledException"></exception>
        IToggleEqMemento CreateMemento(IEnumerable<EqTogglingCurveParamsStateBase> curveStates);

        IToggleResetEqMemento CreateResetMemento(IReadOnlyList<Daltetia.Data.EntityGroupBase> initialState);

        IToggleResetEqMemento CreateResetMemento(IEnumerable<EqTogglingCurveParamsStateBase> resetCurveStates);
    }

    public interface IEqToggleSessionInfo
    {
        int Key { get; }
        string Name { get; set; }
        Boolean IsLocked { get; set; }
        IEnumerable<EqTogglingCurveParamsStateBase> CurveStates { get; set; }
        IEnumerable<EqTogglingCurveParamsStateBase> ResetCurveStates { get; set; }

        void SetEqToggle(string name, bool isLocked, IEnumerable<EqTogglingCurveParamsStateBase> curveStates, IEnumerable<EqTogglingCurveParamsStateBase> resetCurveStates);
    }

    public interface IEqToggleSessionInfoProvider
    {
        /// <summary>
        /// Do not use - testing only
        /// </summary>
        /// <param name="key"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        bool TryFetch(string key, out IDeviceChannelEqToggleSessionInfo info);

        /// <summary>
        /// Use this one instead of the TryFetch one
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        IDeviceChannelEqToggleSessionInfo FetchOrCreate(string key);

        void Update(IDeviceChannelEqToggleSessionInfo info);
    }

    public interface IGroupSessionInfo
    {
        int Number { get; }
        double X { get; set; }
        double Y { get; set; }
        string Name { get; set; }
        string Color { get; set; }
        int MixerPosition { get; set; }
        bool IsVisible { get; set; }
        /// <summary>
        /// SetCurves replaces all three curve collections together.
        /// </summary>
        List<GroupBellCurveParamsState> BellCurves { get; set; }
        GroupHighShelfFirCurveParamsState HighShelfCurve { get; set; }
        List<GroupLowShelfCurveParamsState> LowShelfCurves { get; set; }

        void SetCurves(List<GroupBellCurveParamsState> bellCurves, GroupHighShelfFirCurveParamsState highShelfCurve, List<GroupLowShelfCurveParamsState> lowShelfCurves);
    }

    public interface IGroupSessionInfoProvider
    {
        IEnumerable<IGroupSessionInfo> Fetch();

        /// <summary>
        /// Raised after session group data has
        /// been populated and should be re-fetched.
        /// </summary>
        event Action SessionDataApplied;

    }

    public interface IInstallerBackupInfo
    {
        DirectoryInfo InstallerBackupDirectory { get; }

        IEnumerable<FileInfo> ListInstallers();

        Task<string> SelectPreviousVersion(string currentVersion);
    }

    public interface INetworkConnectionSessionInfo
    {
        uint[] GetNetworkRedList();

        /// <summary>
        /// Adds the device redlist to the network redlist
        /// </summary>
        /// <param name="value">The devices to add to the network redlist</param>
        void AddNetworksToRedList(uint[] value);

        /// <summary>
        /// Remove the device from the network redlist.
        /// </summary>
        /// <param name="addresses">The devices to remove</param>
        void RemoveNetworksFromRedList(uint[] addresses);
    }

    public interface INetworkConnectionSessionInfoProvider
    {
        INetworkConnectionSessionInfo Fetch();

        /// <summary>
        /// A settable delegate property like the one on IDeviceConnectionSessionInfoProvider, so
        /// assigning it replaces existing handlers.
        /// </summary>
        EventHandler<INetworkConnectionSessionInfo> SessionChanged { get; set; }
    }

    /// <summary>
    /// Stores the user's choices for items selected in Presets
    /// </summary>
    public interface IPresetPaneSelection
    {
        /// <summary>
        /// When configured with SetAllSelected or SetInputSelected,
        /// the SelectedOutputChannel is meaningless.  
        /// </summary>
        Pane SelectedPane { get; }

        ChartTypes ChartType { get; }

        int SelectedOutputChannel { get; }

        void SetAllSelected();
        void SetInputSelected();
        void SetOutputSelected(int channelNumber);
        void SetChartSelection(ChartTypes chartType);
    }

    public interface IRackLocationSessionInfo
    {
        bool MapName(string rackLocation, out string name);
        void SetNames(IReadOnlyDictionary<string, string> updates);
        void UpdateNameMap(IReadOnlyDictionary<string, string> updates);
        IReadOnlyDictionary<string, string> CopyMap();
    }

    public interface IRackLocationSessionInfoProvider
    {
        /// <summary>
        /// Note:
        /// Create() and attempts to Set* values can cause a database record to be created when
        ///   the Rack information is not found.
        /// 
        /// There is no TryFetch because caller can always handle null scenario
        /// </summary>
        /// <returns></returns>
        IRackLocationSessionInfo Fetch();
    }

    public interface IRestoreWindowStateProvider
    {
        void Execute(Window window);
    }

    public interface ISaveWindowStateProvider
    {
        void Save(Window window);
    }

    public interface IDaltetiaSparkleUpdate : IDisposable
    {
        Task<NetSparkleUpdater.UpdateInfo> CheckForUpdatesAtUserRequest(bool ignoreSkippedVersions = false);
        Task RunLocalInstaller(string downloadFilePath);
        void StartLoop(bool v1, bool v2);
    }

    public interface ISplashWindowPositionProvider
    {
        void Execute(Window window);
    }

    public interface ITemporaryFile : IDisposable
    {
        string FullName { get; }
        FileInfo Info { get; }
    }

    public interface ITemporaryFilesBootstrapProvider
    {
        void Execute();
    }

    public interface ITemporaryFilesProvider : IDisposable
    {
        ITemporaryFile Create();
    }

    /// <summary>
    /// Each memento carries the state it will reapply, and Restore applies it.
    /// </summary>
    public interface IToggleEqMemento
    {
        EqTogglingCurveParamsStateBase RestoreState { get; }
        void Restore();
    }

    public interface IToggleResetEqMemento
    {
        EqTogglingCurveParamsStateBase RestoreState { get; }
        void Restore();
    }

    public interface IUserSessionStateProvider
    {
        /// <summary>
        /// The paired Fetch returns an empty stream instead of null when nothing is stored, so
        /// callers check the length.
        /// </summary>
        void Store(string name, MemoryStream setting);

        /// <summary>
        /// Fetches the desired configuration.  This is NEVER null.  If no stored setting is found,
        /// the contents of the memory stream length is zero (which the caller manages)
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        MemoryStream Fetch(string name);

        void Clear(string name);
    }

    public interface IVirtualDeviceConfigurationSessionProvider
    {
        IEnumerable<IVirtualDeviceConfigurationState> Fetch();
        /// <summary>
        /// Calls are keyed by modelNo and interfaceNo. MakeSelected uses the same pair.
        /// </summary>
        void Update(int modelNo, int interfaceNo, bool isDanteSelected, int addOnDbugStartup, string brandId);
        void MakeSelected(int modelNo, int interfaceNo);
    }

    public interface IVirtualDeviceConfigurationState
    {
        int ModelNo { get; }
        int InterfaceNo { get; }
        bool IsDanteSelected { get; }
        /// <summary> Non-zero equals TRUE in Anet DLL</summary>
        int AddOnDbugStartup { get; }
        DateTime LastSelectedOn { get; }
        /// <summary>
        /// Brand Id of current virtual device config
        /// </summary>
        string BrandId { get; }
    }

}
