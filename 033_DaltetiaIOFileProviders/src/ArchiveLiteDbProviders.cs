/*
 * Creates, opens and checks LiteDB-backed device-state archives, and turns an archive's stored
 * entities into a bulk update for a target device. ArchiveFactoryLiteDbProvider and
 * FileReaderFactoryLiteDbProvider each wrap an ILiteDatabase in DeviceStateArchiveLiteDbProvider,
 * which hands out named collections. The reader classifies a file by the type of the intent
 * document stored under id 1. The clone authorization and compatibility providers cast the same
 * archive provider, read the intent and source-device documents with id 1, and report problems as
 * violations and warnings instead of throwing. The restore adapter factory pairs archived and
 * destination entities by object, method and layer number. Every exported part here is NonShared,
 * so each import gets its own instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using LiteDB;
using Daltetia.Session;
using Daltetia.Data;
using Daltetia.Database;
using Daltetia.IO;
using Daltetia.Xml;
using Daltetia.IO.File.Providers.Properties;

namespace Daltetia.IO.File.Providers {


    /// <summary>
    /// Restore factory used for DeviceSettings archives; Create sets the inherited DbProvider
    /// before calling FetchSourceDevice, so an instance holds the archive of its latest call.
    /// </summary>
    [Export(typeof(IDeviceBulkUpdateAdapterFactoryProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [DeviceBulkUpdateAdapterFactoryProviderMetadata(ArchiveContentType.DeviceSettings)]
    internal sealed class RestoreDeviceSettingsAdapterFactoryLiteDbProvider: ArchiveRestorerLiteDbProviderBase, IDeviceBulkUpdateAdapterFactoryProvider {

        #region fields

        /// <summary>
        /// Gives, per destination model and interface number, the DirectCopyMembers that decide
        /// which archived entities may be copied at all.
        /// </summary>
        private readonly IDeviceSettingsArchiveParseMetadataProvider _membersProvider;

        /// <summary>
        /// Used only when presets are excluded, passed to PresetSlotRemapTable.Build.
        /// </summary>
        private readonly IPresetSlotRemapper _presetSlotRemapper;

        private readonly ISnapshotBlobPresetSlotRemapper _snapshotBlobRemapper;

        /// <summary>
        /// Looked up once per type; it is null when DevBanner has no non-public instance field of
        /// that name, and Create checks for that before writing.
        /// </summary>
        private static readonly System.Reflection.FieldInfo DevBannerValueField = typeof(DevBanner).GetField(
            "_value",
            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

        #endregion

        #region ctors

        [ImportingConstructor]
        public RestoreDeviceSettingsAdapterFactoryLiteDbProvider(
            IDeviceSettingsArchiveParseMetadataProvider membersProvider,
            ExportFactory<IDataContractSerializerEntityTypesProvider> typesProviderFactory,
            IPresetSlotRemapper presetSlotRemapper,
            ISnapshotBlobPresetSlotRemapper snapshotBlobRemapper):
            base(typesProviderFactory) {
            _membersProvider = membersProvider;
            _presetSlotRemapper = presetSlotRemapper;
            _snapshotBlobRemapper = snapshotBlobRemapper;
        }

        #endregion

        #region methods

        /// <summary>
        /// Joins the archived entities to the allowed members, may add config names and rewrite the
        /// banner in privileged sessions, may drop preset entities, then pairs what is left with
        /// destination entities and wraps each pair in an ActionItem.
        /// </summary>
        public IDeviceBulkUpdateAdapter Create(IArchiveProvider archive, IDevice destinationDevice, bool includePresets) {

            // The cast throws InvalidCastException for any other IArchiveProvider, so only
            // archives from this file's factories work here.
            DbProvider = (DeviceStateArchiveLiteDbProvider)archive;

            var sourceDeviceState = FetchSourceDevice();
            var archiveParseMetadata = _membersProvider.Fetch(destinationDevice.DeviceInfo.ModelNo, destinationDevice.DeviceInfo.InterfaceNo);

                // Inner join on the (ObjectNumber, MethodNumber, LayerNumber) triple: a source
                // entity (12, 3, 0) is kept only if a member with object 12, method 3, layer 0
                // exists, and it appears once per matching member.
                var sourceList = sourceDeviceState.AllEntities.Join(
                        archiveParseMetadata.DirectCopyMembers,
                        d => new { d.ObjectNumber, d.MethodNumber, d.LayerNumber },
                        c => new { c.ObjectNumber, c.MethodNumber, c.LayerNumber },
                        (d, c) => d
                    ).ToList();

            // Config names and the banner get extra handling only with a debugger attached or in
            // service mode; otherwise they count only if the join above kept them.
            if (System.Diagnostics.Debugger.IsAttached || CurrentSessionConfiguration.IsServiceMode) {
                foreach (var configName in sourceDeviceState.AllEntities.OfType<DevConfigName>()) {
                    if (string.IsNullOrWhiteSpace(configName.Value)) { 
                        continue; 
                    }
                    // Skips names the join already kept; Contains uses EntityBase equality, which
                    // is reference equality unless the type overrides it.
                    if (!sourceList.Contains(configName)) {
                        sourceList.Add(configName);
                    }
                }

                // Single throws unless the archive and the destination layout each hold exactly
                // one DevBanner.
                var sourceBanner = sourceDeviceState.AllEntities.OfType<DevBanner>().Single();
                var targetBanner = destinationDevice.Layout.AllEntities.OfType<DevBanner>().Single();
                // A blank archived banner falls back to the OEM model name, which is null when
                // DeviceInfo is null; if both are blank, the target banner is left as it is.
                var bannerOverride = !string.IsNullOrWhiteSpace(sourceBanner.Value)
                        ? sourceBanner.Value
                        : sourceDeviceState.DeviceInfo?.OemModelName;

                if (!string.IsNullOrWhiteSpace(bannerOverride)) {
                    // Writes the text into the target banner's binding at once, during Create, not
                    // through the returned adapter; the cast throws if the binding is of another
                    // type, and the parse callback ignores its result.
                    var outboundBinding = (OutboundBindingBinaryString)targetBanner.OutboundBinding;
                    outboundBinding.Parse(bannerOverride,
                        targetBanner.ObjectNumber,
                        targetBanner.MethodNumber,
                        targetBanner.MethodDataType,
                        targetBanner.LayerNumber,
                        _ => { });

                    // Also writes the text into the private field so the entity's own Value agrees
                    // with the binding; without the field, only a debug message is written and
                    // Value may keep the old text.
                    if (DevBannerValueField != null) {
                        DevBannerValueField.SetValue(targetBanner, bannerOverride);
                    } else {
                        System.Diagnostics.Debug.WriteLine(
                            "DevBanner._value field not found; local entity value may be stale.");
                    }
                }
            }

            // Without presets, every ProgData, ProgName and ProgFlags entity leaves sourceList;
            // keying the dictionary by entity records each one once.
            if (!includePresets) {
                var itemsToRemove = new Dictionary<EntityBase, EntityBase>();
                foreach (var presetConfig in sourceList.OfType<ProgData>()) {
                    itemsToRemove[presetConfig] = presetConfig;
                }

                foreach (var presetName in sourceList.OfType<ProgName>()) {
                    itemsToRemove[presetName] = presetName;
                }

                foreach (var presetFlag in sourceList.OfType<ProgFlags>()) {
                    itemsToRemove[presetFlag] = presetFlag;
                }

                // RemoveAll removes every occurrence, including duplicates the member join
                // produced.
                sourceList.RemoveAll(item => itemsToRemove.ContainsKey(item));
            }

            // Destination entities with no archived counterpart, and archived entities with no
            // destination counterpart, form no pair and are not touched.
            var pairs = destinationDevice.Layout.AllEntities.ToList()
                                         .Join(sourceList, 
                                              d=>new { d.ObjectNumber, d.MethodNumber, d.LayerNumber }, 
                                              s=>new { s.ObjectNumber, s.MethodNumber, s.LayerNumber }, 
                                              (d, s)=>new { DestinationEntity = d, SourceEntity = s }).ToList();

            // Debug-only guard: any pair whose CLR types differ, or whose source and destination
            // compare equal, throws.
            if (System.Diagnostics.Debugger.IsAttached || CurrentSessionConfiguration.IsDebugMode) {
                // Snapshot materialization must only pair entities of matching CLR types.
                if (!pairs.All(i=>i.SourceEntity.GetType() == i.DestinationEntity.GetType() && i.SourceEntity != i.DestinationEntity)) {
                    throw new InvalidOperationException();
                }
            }

            // With presets included, no value is remapped; otherwise the table is built from the
            // reduced list plus every archived entity, so it can still see preset data.
            var presetRemapTable = includePresets
                ? PresetSlotRemapTable.Empty
                : PresetSlotRemapTable.Build(
                    sourceList,
                    sourceDeviceState.AllEntities,
                    destinationDevice,
                    _presetSlotRemapper,
                    _snapshotBlobRemapper
                );

            // The Value property is found by reflection on the destination's runtime type; p is
            // null for a type without a public Value.
            var adapters = new List<ActionItem>();
            foreach (var entities in pairs) {
                var t = entities.DestinationEntity.GetType();
                var p = entities.DestinationEntity
                    .GetType()
                    .GetProperty("Value"); 
                var target = entities.DestinationEntity;
                var adapterItem = new ActionItem { Property = p, Source = entities.SourceEntity, Target = target };
                // HasRemappedValue marks a remap even when the remapped value is null, so the
                // adapter can tell that apart from no remap.
                if (presetRemapTable.TryGetRemappedValue(entities.SourceEntity, out object remappedValue)) {
                    adapterItem.RemappedValue = remappedValue;
                    adapterItem.HasRemappedValue = true;
                }
                adapters.Add(adapterItem);
            }

            // Apart from the banner above, no destination value is written here; the pairs go to
            // the adapter.
            return new DeviceBulkUpdateAdapter(destinationDevice, adapters);
        }

        #endregion


    }




    /// <summary>
    /// Serializable pairing of a device's info with its full entity collection.
    /// </summary>
    [Serializable]
    public class DeviceState {

        public DeviceInfo DeviceInfo {
            get;
            set;
        }

        public System.Collections.ObjectModel.Collection<EntityBase> AllEntities {
            get;
            set;
        }
    }



    /// <summary>
    /// Index item type that adds no members to ArchiveResourceIndexItemBase.
    /// </summary>
    [Serializable]
    public sealed class EntireDeviceState
    : ArchiveResourceIndexItemBase 
    {
    }



    /// <summary>
    /// Creates new archive files and stamps them with an ArchiveInfo document.
    /// </summary>
    [Export(typeof(IArchiveFactoryProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class ArchiveFactoryLiteDbProvider
    :IArchiveFactoryProvider 
    ,IDisposable {

        #region fields


       /// <summary>
       /// The export is created once in the constructor and owned by this instance until Dispose.
       /// </summary>
       private ExportLifetimeContext<ISecureLiteDatabaseProvider> _dbFactory;

        #endregion

        #region CTORS

        [ImportingConstructor]
        public ArchiveFactoryLiteDbProvider(ExportFactory<ISecureLiteDatabaseProvider> dbFactory) {
            _dbFactory = dbFactory.CreateExport();
        }

        #endregion

        /// <summary>
        /// The returned provider takes the database and disposes it with itself; the ArchiveInfo
        /// document records the name, the local time and the current user's account details.
        /// </summary>
        public IArchiveProvider Create(string filePath, string name) {
            var db = _dbFactory.Value.Create(filePath);
            var col = db.GetCollection<ArchiveInfoLiteDb>("ArchiveInfo", BsonAutoId.ObjectId);
            col.Insert(new ArchiveInfoLiteDb {
                Name = name,
                CreatedByInfo = new CreatedByUserInfo {
                    CreatedOn = DateTime.Now,
                    AccountId = Security.CurrentUserSecuityPrincipal.AccountId,
                    AccountName = Security.CurrentUserSecuityPrincipal.AccountName,
                    HideLevel = Security.CurrentUserSecuityPrincipal.HideLevel
                }
             
            });

            return new DeviceStateArchiveLiteDbProvider(db, filePath);
        }

        /// <summary>
        /// GetTempFileName creates an empty file; deleting it leaves a unique path with no file, so
        /// Create starts from nothing.
        /// </summary>
        public IArchiveProvider CreateTemporary(string name) {
            var pathXml = Path.GetTempFileName();
            System.IO.File.Delete(pathXml);
            return this.Create(pathXml, name);
        }

        #region "IDisposable Support"

        /// <summary>
        /// Safe to call twice; after it, Create throws because _dbFactory is null.
        /// </summary>
        public void Dispose() {
            if (_dbFactory != null) {
                _dbFactory.Dispose();
                _dbFactory = null;
            }
        }
        #endregion
    }



    /// <summary>
    /// Base for intent documents; readers fetch the one with id 1 and test or cast it to a
    /// subclass.
    /// </summary>
    [Serializable]
    public abstract class ArchiveIntentBaseLiteDb {
        public int Id { get; set; }
    }


    /// <summary>
    /// Opens existing archive files, upgrading an old format first, and reports what kind of
    /// content they hold.
    /// </summary>
    [Export(typeof(IArchiveReaderFactoryProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class FileReaderFactoryLiteDbProvider
    : IArchiveReaderFactoryProvider,
    IDisposable{

        #region fields

       private readonly ExportLifetimeContext<ISecureLiteDatabaseProvider> _dbFactory;
       private readonly ExportFactory<IUpgradeDatabaseFormatProvider> _upgradeFormatFactory;
        #endregion
       


        #region CTORS

        [ImportingConstructor]
        public FileReaderFactoryLiteDbProvider(ExportFactory<ISecureLiteDatabaseProvider> dbFactory, ExportFactory<IUpgradeDatabaseFormatProvider> upgradeFormatFactory) {
            _dbFactory = dbFactory.CreateExport();           
            _upgradeFormatFactory = upgradeFormatFactory;
        }

        #endregion

        /// <summary>
        /// Result returned by OpenAsync; Provider is null whenever ContentType is Unknown because
        /// of an open failure.
        /// </summary>
        private class Result :IOpenArchiveReaderResult {

            public ArchiveContentType ContentType { get; internal set; }

            public IArchiveProvider Provider { get; internal set; }
        }

        public void Dispose() {
           _dbFactory?.Dispose();
       }

    /// <summary>
    /// Every failure to open returns Unknown with no provider, except a failure during upgrade or
    /// reopen, which escapes because the sibling catch covers only the try block.
    /// </summary>
    public async Task<IOpenArchiveReaderResult> OpenAsync(string filePath) {

        LiteDB.ILiteDatabase db;

        try {
            
            db = _dbFactory.Value.Open(filePath);
        } catch (Daltetia.Database.FormatException) {

            // The upgrade runs on the thread pool; at the CopyToOriginalSource step the callback
            // writes a readme beside the file it names, then the upgraded file is opened again.
            using (var upgradeProvider = _upgradeFormatFactory.CreateExport()) {
                var upgradResult = await Task.Run(() => upgradeProvider.Value.Upgrade(filePath, feedback => {
                    if (feedback.Step == UpgradeStep.CopyToOriginalSource) {
                        // CreateText overwrites any readme already there.
                        using(var tw = System.IO.File.CreateText(feedback.Filename + ".readme.txt"))
                        {
                            tw.WriteLine("You have recently upgraded this application.");
                            tw.WriteLine("The archive has been automatically upgraded to latest format.");
                            tw.WriteLine("The values contained in it have not be modified.");
                            tw.WriteLine("You can discard [" + feedback.Filename + "] or back it up elsewhere in case you wish to revert to previous application version");
                            tw.WriteLine(String.Format("File Upgraded on {0}", DateTime.Now));
                        }
                        

                    }
                 }));
                

                db = _dbFactory.Value.Open(filePath);
            }
        } catch(Exception) {
            return new Result {
                    ContentType = ArchiveContentType.Unknown,
                    Provider = null
                };
        }

        DeviceStateArchiveLiteDbProvider provider;
        ArchiveInfoLiteDb result;

        // No ArchiveInfo document with id 1 means the file is not an archive: the provider and its
        // database are disposed and Unknown is returned.
        provider = new DeviceStateArchiveLiteDbProvider(db, filePath);
        result = provider.ArchiveInfoCollection.FindById(1);

        if (result is null) {
            provider.Dispose();
            return new Result {
                ContentType = ArchiveContentType.Unknown,
                Provider = null
            };

        }

        // Intent types are tested in the order clone, factory settings, settings, diagnostics and
        // the first match wins; a missing or other intent still returns the open provider with
        // Unknown.
        var intent = provider.FileIntentCollection.FindById(1);

        var ct = ArchiveContentType.Unknown;
        var clone = intent as DeviceCloneSettingsIntentionLiteDb;

        if (clone != null) {
            ct = ArchiveContentType.DeviceClone;
        } else {
            var factorySetting = intent as DeviceFactorySettingsIntentionLiteDb;
            if (factorySetting != null) {
                ct = ArchiveContentType.DeviceFactorySettings;
            } else {
                var deviceSetting = intent as DeviceSettingsIntentionLiteDb;
                if (deviceSetting != null) {
                    ct = ArchiveContentType.DeviceSettings;
                } else {
                    var diagnostics = intent as DeviceDiagnosticsIntentionLiteDb;
                    if (diagnostics != null) {
                        ct = ArchiveContentType.Diagnostics;
                    }
                }
                
            }
        }
        
        // The caller now owns the provider and must dispose it.
        return new Result {
            ContentType = ct,
            Provider = provider
        };
        
}

    }


    /// <summary>
    /// Owns one LiteDB database and hands out its collections by fixed names.
    /// </summary>
    internal sealed class DeviceStateArchiveLiteDbProvider
    :IArchiveProvider
    ,IDisposable {

        #region fields

        private bool _disposed = false;

        /// <summary>
        /// Same name as the literal ArchiveFactoryLiteDbProvider.Create uses, so both reach one
        /// collection.
        /// </summary>
        public const string ArchiveInfoColName = "ArchiveInfo";

        #endregion

        #region Ctors 
        public DeviceStateArchiveLiteDbProvider(LiteDB.ILiteDatabase db, string filePath) {
            DB = db;
            FilePath = filePath;
        }
        #endregion

        /// <summary>
        /// Close does not set _disposed, but the later Dispose finds DB null and skips it; any
        /// collection getter used after Close throws NullReferenceException.
        /// </summary>
        public void Close() {
            DB.Dispose();
            DB = null;
        }

    public string FilePath {
        get;
    }

    internal LiteDB.ILiteDatabase DB {
        get; private set;
    }

    /// <summary>
    /// Each getter calls GetCollection on every access; nothing is cached.
    /// </summary>
    public LiteDB.ILiteCollection<ArchiveInfoLiteDb> ArchiveInfoCollection {
        get {
               return DB.GetCollection<ArchiveInfoLiteDb>(ArchiveInfoColName, BsonAutoId.ObjectId);
        }
    }

    /// <summary>
    /// Holds ArchiveIntentBaseLiteDb subclasses; the reader and the restore providers read only id
    /// 1.
    /// </summary>
    public LiteDB.ILiteCollection<ArchiveIntentBaseLiteDb> FileIntentCollection {
        get {
               return DB.GetCollection<ArchiveIntentBaseLiteDb>("Intent", BsonAutoId.ObjectId);
        }
    }

    public LiteDB.ILiteCollection<SourceDeviceInfoLiteDb> SourceDeviceCollection {
        get {
               return DB.GetCollection<SourceDeviceInfoLiteDb>("SourceDeviceInfo", BsonAutoId.ObjectId);
        }
    }

        public LiteDB.ILiteCollection<ArchiveResourceIndexLiteDb> ResourcesCollection {
            get {
                return DB.GetCollection<ArchiveResourceIndexLiteDb>("Resources", BsonAutoId.ObjectId);
            }
        }


        /// <summary>
        /// With disposing false, only the flag is set; the database is released only through
        /// Dispose() or Close.
        /// </summary>
        private void Dispose(bool disposing) {
            if (!this._disposed) {
                if (disposing) {
                    if (DB != null) {
                        DB.Dispose();
                        DB = null;
                    }
                    
                }
                this._disposed = true;
            }
           
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }




    /// <summary>
    /// Index item that records the layer number its entities belong to.
    /// </summary>
    [Serializable]
    public sealed class LayerEntities
    : ArchiveResourceIndexItemBase {
        public int LayerNumber { get; set; }


    }





    [Serializable]
    public sealed class MachineInfo {
        public string UserDomainName {
            get;
            set;
        }

        public System.PlatformID Platform {
            get;
            set;
        }

        public string Version {
            get;
            set;
        }

        public string ServicePack {
            get;
            set;
        }

        public string MachineName {
            get;
            set;
        }
    }




    [Serializable]
    public class PhysicalDeviceConnectionInfo {
        public uint DeviceHandle { get; set; }

        public string MacAddress { get; set; }

        public ushort Port { get; set; }

        public string IPAddress { get; set; }
    }
    

    /// <summary>
    /// Checks whether a DeviceClone archive may be restored to a device and returns violations,
    /// warnings and the source brand.
    /// </summary>
    [Export(typeof(IRestoreDeviceStateAuthorizationProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [RestoreDeviceStateAuthorizationMetadata(ArchiveContentType.DeviceClone)]
    internal sealed class RestoreDeviceCloneAuthorizationLiteDbProvider
    :IRestoreDeviceStateAuthorizationProvider {

        #region fields
        
        private readonly ExportFactory<CopyChannelStateAuditProvider> _copyChanAuditorFactory;

        #endregion

        #region CTORS

        [ImportingConstructor]
        public RestoreDeviceCloneAuthorizationLiteDbProvider(ExportFactory<CopyChannelStateAuditProvider> factory) {
            _copyChanAuditorFactory = factory;
        }



        #endregion

#region methods

        /// <summary>
        /// A violation blocks the restore, while warnings only inform; the auditor and the firmware
        /// checks add to the same warnings list.
        /// </summary>
        public IRestoreDeviceStateAuthorizationResult Parse(
            IArchiveProvider sourceFile, 
            IDevice destinationDevice) {
            var violations = new List<string>();
            var warnings = new List<string>();
            SourceDeviceInfoLiteDb sourceDevice = null;
            try {

                // A wrong provider or intent type, or a missing source-device document, throws and
                // ends up as the single failure violation below.
                var sourceFileCast = (DeviceStateArchiveLiteDbProvider)sourceFile;
                var intent = (DeviceCloneSettingsIntentionLiteDb)sourceFileCast.FileIntentCollection.FindById(1);
                sourceDevice = sourceFileCast.SourceDeviceCollection.FindById(1);

                //如果未签名，只允许在调试模式下操作
                if (!(System.Diagnostics.Debugger.IsAttached || Session.CurrentSessionConfiguration.IsDebugMode) && !Session.CurrentSessionConfiguration.IsServiceMode
                    && (!destinationDevice.DeviceInfo.IsAuthenticated || destinationDevice.DeviceInfo.OemBrandId != sourceDevice.OemBrandId)) {
                    // Outside debugger, debug and service mode, an unauthenticated target or a
                    // brand mismatch denies at once, and the architecture and firmware checks are
                    // skipped.
                    violations.Add(Resources.AuthorizationDenied);
                } else {
                    // Reached in privileged modes or when brands already match, so here a mismatch
                    // is only a warning.
                    if (sourceDevice.OemBrandId != destinationDevice.DeviceInfo.OemBrandId) {
                        warnings.Add(Resources.OemBrandMismatchWarning);
                    }

                    //两个体系结构必须相同
                    var sourceArch = Host.Infrastructure.Providers.DeviceArchitectureResolver.Resolve(sourceDevice.ModelNo, sourceDevice.Architecture);
                    // Architectures are resolved from model number plus stored architecture on
                    // both sides; unlike brand, a mismatch is always a violation.
                    var destinationArch = Host.Infrastructure.Providers.DeviceArchitectureResolver.Resolve(
                        destinationDevice.DeviceInfo.ModelNo,
                        destinationDevice.DeviceInfo.Architecture);
                    if (sourceArch != destinationArch) {
                        violations.Add(Resources.IncompatibleDeviceArchitectureViolation);
                    }
                    // Compares interface numbers: source 5 with destination 3 warns
                    // higher-to-lower, 3 with 5 warns lower-to-higher, equal numbers add nothing.
                    if (intent.InterfaceNo > destinationDevice.DeviceInfo.InterfaceNo) {
                        warnings.Add(Resources.HigherToLowerFirmwareWarning);
                    } else if (intent.InterfaceNo < destinationDevice.DeviceInfo.InterfaceNo) {
                        warnings.Add(Resources.LowerToHigherFirmwareWarning);
                    }
                    // A fresh auditor per call, disposed with its lifetime context; it appends to
                    // warnings.
                    using (ExportLifetimeContext<CopyChannelStateAuditProvider> lifetime = _copyChanAuditorFactory.CreateExport()) {
                        CopyChannelStateAuditProvider auditor = lifetime.Value;
                        auditor.Parse(sourceDevice, destinationDevice, warnings);
                    }
                }
            } catch (Exception) {
                // Warnings gathered before the exception are kept alongside this violation.
                violations.Add(Resources.RestoreStateAuthorizationProviderFailedMsg);
            }
            
            // SourceOemBrandId is null when the source-device document was never read.
            return new RestoreDeviceStatePolicyResult {
                Violations = violations,
                Warnings = warnings,
                SourceOemBrandId = sourceDevice?.OemBrandId
            };
        }

#endregion


    }


    /// <summary>
    /// Decides, from a compatibility matrix, whether presets from a DeviceClone archive may go to
    /// the destination model.
    /// </summary>
    [Export(typeof(IRestoreDeviceStateCompatibilityProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [RestoreDeviceStateCompatibilityMetadata(ArchiveContentType.DeviceClone)]
    internal sealed class RestoreDeviceCloneCompatibilityLiteDbProvider
    :IRestoreDeviceStateCompatibilityProvider {

        #region fields
        
        private readonly ExportFactory<DeviceCompatibilityMatrixProvider> _compatibilityMatrixFactory;

        #endregion
        
        #region CTORS

        [ImportingConstructor]
        public RestoreDeviceCloneCompatibilityLiteDbProvider(ExportFactory<DeviceCompatibilityMatrixProvider> factory) {
            _compatibilityMatrixFactory = factory;
        }


        #endregion

#region methods

        /// <summary>
        /// Presets stay allowed unless the matrix lists the source model and that list lacks the
        /// destination model; a source model missing from the matrix allows them.
        /// </summary>
        public IRestoreDeviceStateCompatibilityPolicyResult Parse(IArchiveProvider sourceFile, IDevice destinationDevice) {
            
            var violations = new List<string>();
            var warnings = new List<string>();
            var presets = true;
            try {
                var sourceFileCast = (DeviceStateArchiveLiteDbProvider)sourceFile;
                var intent = (DeviceCloneSettingsIntentionLiteDb)sourceFileCast.FileIntentCollection.FindById(1);
                var sourceDevice = sourceFileCast.SourceDeviceCollection.FindById(1);

                using (ExportLifetimeContext<DeviceCompatibilityMatrixProvider> lifetime = _compatibilityMatrixFactory
                           .CreateExport()) {
                    DeviceCompatibilityMatrixProvider matrixProvider = lifetime.Value;
                    var matrix = matrixProvider.Fetch();
                    // Both model numbers are cast to CompatibilityModels; a source model 7 whose
                    // list lacks destination 9 adds a warning and turns presets off.
                    if (matrix.TryGetValue((CompatibilityModels)sourceDevice.ModelNo, out var compatibleModels)) {
                        if (!compatibleModels.Contains((CompatibilityModels)destinationDevice.DeviceInfo.ModelNo)) {
                            warnings.Add(Resources
                                .RestoreStateCompatibilityProviderIncompatiblePresetsMsg);
                            presets = false;
                        }
                    }
                }

            } catch (Exception) {
                // Any failure, including a failed cast or a missing document, is a violation while
                // ArePresetsAllowed stays true.
                violations.Add(Resources.RestoreStateCompatibilityProviderFailedMsg);
            }

            return new RestoreDeviceStateCompatibilityPolicyResult {
                Violations = violations,
                Warnings = warnings,
                ArePresetsAllowed = presets
            };
        }

#endregion

    }
}
