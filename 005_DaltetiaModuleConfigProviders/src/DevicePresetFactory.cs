using Daltetia.Data;
using Daltetia.Diagnostics;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.IO;
using Daltetia.Session;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;

namespace Daltetia.ModuleConfig.Providers
{
    /// <summary>
    /// NonShared gives each importer its own instance.
    /// </summary>
    [Export(typeof(IDevicePresetFactory))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class DevicePresetFactory : IDevicePresetFactory
    {
        /// <summary>
        /// Each dependency is an ExportFactory, so a call can create its own export and dispose it
        /// with using.
        /// </summary>
        private readonly ExportFactory<IInitialiseDeviceEntityProvider> _initializerProvider;

        private readonly ExportFactory<IDeviceModelFactory> _deviceModelFactory;

        private readonly Prism.Events.IEventAggregator _eva;

        private readonly ExportFactory<IDriveModuleToLibraryPresetConverterFactory> _libraryPresetFactory;

        private readonly ExportFactory<IDevicePresetParser> _parser;

        [ImportingConstructor]
        public DevicePresetFactory(
            ExportFactory<IInitialiseDeviceEntityProvider> initializerProvider,
            ExportFactory<IDeviceModelFactory> deviceModelFactory,
            Prism.Events.IEventAggregator eventAggregator,
            ExportFactory<IDriveModuleToLibraryPresetConverterFactory> libraryPresetFactory,
            ExportFactory<IDevicePresetParser> parser)
        {
            _initializerProvider = initializerProvider;
            _deviceModelFactory = deviceModelFactory;
            _eva = eventAggregator;
            _libraryPresetFactory = libraryPresetFactory;
            _parser = parser;
        }

        public byte[] CreateDevicePreset(DriveModule driveModule, DevicePresetParseMetadata presetMetadata, IDeviceInfo deviceInfo)
        {
            using (var session = _parser.CreateExport())
            {
                var devicePreset = session.Value.Parse(driveModule, presetMetadata, deviceInfo);

                return devicePreset;
            }
        }

        public IDriveModuleLibraryPreset CreateDaltetiaPreset(
            byte[] progDataValue,
            IDevice device,
            int position,
            string presetName,
            IEnumerable<PresetComponentNameIndex> componentNameIndices)
        {
            // Holds the last short value met on a blob binding; it is only used to build that
            // item's payload.
            var oldFormatVersion = (short)0;

            var mockPresetDevice = new MockPresetDevice
            {
                DeviceInfo = device.DeviceInfo,
            };

            DevicePresetData devicePresetData;

            using (var session = _parser.CreateExport())
            {
                devicePresetData = session.Value.Parse(progDataValue);
            }

            // Zero-length blobs are still applied below; they are only reported once, listing each
            // as object.method, for example "3.12, 3.14".
            var emptyBlobItems = devicePresetData.Items
                .Where(i => i.Value is byte[] bytes && bytes.Length == 0)
                .ToList();

            if (emptyBlobItems.Any())
            {
                _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation
                {
                    Title = $"Preset [{presetName}] holds {emptyBlobItems.Count} empty blob(s), kept as empty. Object.method: {string.Join(", ", emptyBlobItems.Select(i => $"{i.ObjectNumber}.{i.MethodNumber}"))}",
                    Details = $"Model [{device.DeviceInfo.ModelNo}], interface [{device.DeviceInfo.InterfaceNo}]",
                });
            }

            var deviceInfo = device.DeviceInfo;

            // Component names come from the live device's layout, not from the fresh one built
            // next.
            var componentNames = device.Layout.AllEntities.OfType<ComponentName>().ToList();

            IDeviceModelLayout layout;

            using (var deviceModelProvider = _deviceModelFactory.CreateExport())
            using (var provider = _initializerProvider.CreateExport())
            {
                // The new layout is matched to model, interface and Dante presence, and its
                // entities go through the initialiser before any preset value is applied; both
                // exports are disposed at the end of the block while the layout is kept.
                layout = deviceModelProvider.Value.Create(deviceInfo.ModelNo, deviceInfo.InterfaceNo, deviceInfo.IsDanteInstalled);

                provider.Value.Parse(deviceInfo.ModelNo, deviceInfo.InterfaceNo, layout.AllEntities);
            }

            foreach (var presetGarsanixItem in devicePresetData.Items)
            {
                EntityBase targetEntity;

                try
                {
                    // Single throws when no entity or more than one matches the object and method
                    // numbers; either way the item is logged with the exception text and skipped,
                    // so the rest of the preset is still applied.
                    targetEntity = layout.AllEntities.Single(i => i.MethodNumber == presetGarsanixItem.MethodNumber && i.ObjectNumber == presetGarsanixItem.ObjectNumber);
                }
                catch (Exception e)
                {
                    _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation
                    {
                        Title = $"An exception was thrown while trying to find a matching garsanix item. Object Number: [{presetGarsanixItem.ObjectNumber}], Method number: [{presetGarsanixItem.MethodNumber}]",
                        Details = e.ToString(),
                    });

                    continue;
                }

                switch (targetEntity.InboundBinding)
                {
                    case IInboundScalarBinding inboundScalarBinding:
                        // The item's Value must be a boxed short, since unboxing any other type
                        // throws InvalidCastException, which is not caught here; the layer is
                        // always 0.
                        inboundScalarBinding.Parse(new GarsanixScalarMessageEventArgs
                        {
                            MethodNumber = presetGarsanixItem.MethodNumber,
                            ObjectNumber = presetGarsanixItem.ObjectNumber,
                            LayerNumber = 0,
                            Payload = (short)presetGarsanixItem.Value,
                            TypeId = targetEntity.MethodDataType
                        });

                        break;

                    case IInboundBlobBinding blobBinding:
                        byte[] payload;

                        // A short value on a blob binding is sent as two bytes, high byte first on
                        // a little-endian host: 258 (0x0102) comes from BitConverter as {0x02,
                        // 0x01} and is reversed to {0x01, 0x02}.
                        if (presetGarsanixItem.Value is short value)
                        {
                            oldFormatVersion = value;
                            var bytes = BitConverter.GetBytes(oldFormatVersion);
                            Array.Reverse(bytes);
                            payload = bytes;
                        }
                        else
                        {
                            payload = (byte[])presetGarsanixItem.Value;
                        }

                        // NumBytes is the payload length cast to short, so lengths above 32767
                        // wrap, for example 40000 becomes -25536.
                        blobBinding.Parse(new GarsanixBinaryMessageEventArgs
                        {
                            MethodNumber = presetGarsanixItem.MethodNumber,
                            ObjectNumber = presetGarsanixItem.ObjectNumber,
                            LayerNumber = 0,
                            NumBytes = (short)payload.Length,
                            Payload = payload,
                            TypeId = targetEntity.MethodDataType
                        });

                        break;

                    default:
                        // Entities whose binding is neither scalar nor blob keep their initialised
                        // value, and the skip is logged with preset, model and interface.
                        _eva.GetEvent<InsertInfoEvent>().Publish(new LogInformation
                        {
                            Title = $"Preset value skipped: entity [{targetEntity.GetType().Name}] has no inbound binding. Object Number: [{presetGarsanixItem.ObjectNumber}], Method number: [{presetGarsanixItem.MethodNumber}]",
                            Details = $"Preset [{presetName}], model [{deviceInfo.ModelNo}], interface [{deviceInfo.InterfaceNo}]",
                        });

                        break;
                }
            }

            mockPresetDevice.Layout = layout;
            // The drive module uses the layout's first input channel, so the layout must expose at
            // least one.
            var driveModule = new DriveModule(mockPresetDevice, mockPresetDevice.Layout.InputChannels[0]);

            // Clear default outputs.
            driveModule.Outputs.ToList().ForEach(driveModule.Remove);

            // Output DSPs are ordered by channel number and cut to the preset's output count; if
            // the count exceeds the number of DSPs, all of them are used.
            var outputDspModels = layout.OutputDsps
                .OrderBy(i => i.ChannelNo)
                .Take(devicePresetData.OutputCount)
                .ToList();

            // An output whose name is unset is seeded from the matching component name;
            // names the preset holds itself are left untouched.
            var nameIndices = componentNameIndices?.ToArray() ?? Array.Empty<PresetComponentNameIndex>();

            foreach (var outputDspModel in outputDspModels)
            {
                // Each output DSP must hold exactly one InfoBandName, otherwise Single throws.
                var infoBandName = outputDspModel.Values.OfType<InfoBandName>().Single();

                if (ChannelNameSeeding.IsUnset(infoBandName.Value))
                {
                    // A null result, from no usable index, keeps the unset name.
                    var seededName = SeedComponentName(componentNames, nameIndices, outputDspModel.ChannelNo);

                    if (seededName != null)
                    {
                        infoBandName.Value = seededName;
                    }
                }

                driveModule.Add(outputDspModel);
            }

            using (var factory = _libraryPresetFactory.CreateExport())
            {
                // The converter gets the assembled drive module together with the slot position
                // and preset name.
                return factory.Value.Parse(driveModule, position, presetName);
            }
        }

        /// <summary>
        /// Maps a 1-based channel number to an entry of componentNameIndices, whose Value selects a
        /// name from the live device's component names. An out-of-range value for either index
        /// returns null, and with null indices the empty array makes every channel return null.
        /// Example: channel 2 with indices whose Values are [4, 0] picks componentNames[0], cleaned
        /// by RackFormatter.CleanEntityString.
        /// </summary>
        private static string SeedComponentName(List<ComponentName> componentNames, PresetComponentNameIndex[] componentNameIndices, int channelNo)
        {
            if (channelNo < 1 || channelNo > componentNameIndices.Length)
            {
                return null;
            }

            var componentIndex = componentNameIndices[channelNo - 1].Value;

            if (componentIndex < 0 || componentIndex >= componentNames.Count)
            {
                return null;
            }

            return RackFormatter.CleanEntityString(componentNames[componentIndex].Value);
        }

        /// <summary>
        /// Minimal IDevice used only to host the offline layout. Members that need a live device
        /// (Connection, DeviceId and CallWhenReady) throw NotSupportedException, and alarm state
        /// always reads as none.
        /// </summary>
        private sealed class MockPresetDevice : IDevice, IVirtualDevice
        {
            public IConnection Connection => throw new NotSupportedException();

            public Guid DeviceId => throw new NotSupportedException();

            public IDeviceInfo DeviceInfo { get; internal set; }

            public bool IsReady { get; internal set; }

            public bool IsUnavailable { get; internal set; }

            public IDeviceModelLayout Layout { get; set; }

            public bool RequiresFirmwareUpdate { get; internal set; }

            public WorstAlarmReason WorstAlarmReason => WorstAlarmReason.No_Alarm;

            public WorstAlarmSeverity WorstAlarmSeverity => WorstAlarmSeverity.None;

            public event EventHandler<DeviceDisconnectedEventArgs> DeviceDisconnected;

            public event EventHandler<EventArgs> Ready;

            public event EventHandler<EventArgs> Terminated;

            public event EventHandler<EventArgs> Unavailable;

            public event EventHandler<WorstAlarmEventArgs> WorstAlarmEvent;

            public StringBuilder BuildReport() => new StringBuilder(string.Empty);

            /// <summary>
            /// Mirrors IsReady, which stays false unless set.
            /// </summary>
            public bool IsConnected() => IsReady;

            public void Terminate()
            {
            }

            public void CallWhenReady(Action value)
            {
                throw new NotSupportedException();
            }
        }
    }
}
