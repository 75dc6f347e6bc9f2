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
        double? MasterGain { get; }
        double? MasterDelayTime { get; }
        bool? IsMasterMuted { get; }
        List<GroupMemberSessionInfo> Members { get; }
        List<GroupMemberSessionInfo> ProvisionalMembers { get; set; }

        void SetCurves(List<GroupBellCurveParamsState> bells, GroupHighShelfFirCurveParamsState high, List<GroupLowShelfCurveParamsState> lows);
        void SetStripState(double masterGain, double masterDelayTime, bool isMasterMuted);
        void SetMembers(List<GroupMemberSessionInfo> members);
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
        void StartLoop(bool doInitialCheck, bool forceInitialCheck);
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
