namespace Daltetia.ModuleConfig.Providers {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Linq;
    using Prism.Events;
    using Daltetia.Data;
    using Daltetia.Diagnostics;
    using Daltetia.Host.Infrastructure;
    using Daltetia.IO;
    using ExportInitialiseDeviceEntityProvider = System.ComponentModel.Composition.ExportFactory<Data.IInitialiseDeviceEntityProvider>;
    using ExportProviderDeviceModelLayout = System.ComponentModel.Composition.ExportFactory<Data.IDeviceModelFactory>;

    [Export( typeof( IDevicePresetFactory ) )]
    [PartCreationPolicy( CreationPolicy.NonShared )]
    internal sealed class DevicePresetFactory : IDevicePresetFactory {
        private readonly ExportInitialiseDeviceEntityProvider _initializerProvider;
        private readonly ExportProviderDeviceModelLayout _deviceModelFactory;
        private readonly IEventAggregator _eva;
        /// <summary>
        /// Creates the converter that turns the assembled DriveModule into the returned
        /// IDriveModuleLibraryPreset.
        /// </summary>
        private readonly ExportFactory<IDriveModuleToLibraryPresetConverterFactory> _libraryPresetFactory;
        private readonly ExportFactory<IDevicePresetParser> _parser;

        [ImportingConstructor]
        public DevicePresetFactory( ExportInitialiseDeviceEntityProvider initializerProvider, ExportProviderDeviceModelLayout deviceModelFactory, IEventAggregator eventAggregator, ExportFactory<IDriveModuleToLibraryPresetConverterFactory> libraryPresetFactory, ExportFactory<IDevicePresetParser> parser ) {
            _initializerProvider = initializerProvider;
            _deviceModelFactory = deviceModelFactory;
            _eva = eventAggregator;
            _libraryPresetFactory = libraryPresetFactory;
            _parser = parser;
        }

        /// <summary>
        /// Delegates the whole serialization to a per-call parser instance. The header, path and
        /// checksum layout is therefore decided entirely by the parser's Parse overload for drive
        /// modules.
        /// </summary>
        public byte[] CreateDevicePreset( DriveModule driveModule, DevicePresetParseMetadata presetMetadata, IDeviceInfo deviceInfo ) {
            using( var exportLifetimeContext = _parser.CreateExport() ) {
                var parser = exportLifetimeContext.Value;
                return parser.Parse( driveModule, presetMetadata, deviceInfo );
            }
        }

        /// <summary>
        /// The progDataValue bytes only supply the values. The device supplies the model
        /// information, and its current layout supplies the ComponentName entities used for output
        /// names. componentNameIndices is read by output channel number: its element [ChannelNo -
        /// 1].Value indexes those ComponentName entities.
        /// </summary>
        public IDriveModuleLibraryPreset CreateDaltetiaPreset( byte[] progDataValue, IDevice device, int position, string presetName,
                                                             IEnumerable<PresetComponentNameIndex> componentNameIndices ) {
            // Stands in for a real device so that a DriveModule can be built over a layout that is
            // not bound to any live connection. Only DeviceInfo and, later, Layout are set.
            var mockPresetDevice = new MockPresetDevice {
                DeviceInfo = device.DeviceInfo
            };

            DevicePresetData parsedPreset;
            using( var exportLifetimeContext = _parser.CreateExport() ) {
                var parser = exportLifetimeContext.Value;
                parsedPreset = parser.Parse( progDataValue );
            }
            var visitedNullables = parsedPreset.Items.Where( i => i.GetType() == typeof( byte[] ) );
            var zeroLengthArrays = visitedNullables.Where( i => ( (byte[] ) i.Value ).Length == 0 );
            if( zeroLengthArrays.Any() ) {
                throw new InvalidOperationException();
            }
            var deviceInfo = device.DeviceInfo;
            // Snapshot of the real device's ComponentName entities, in layout order. The naming
            // loop near the end indexes this list by position.
            var presetDeviceLayOutEntities = device.Layout.AllEntities.OfType<ComponentName>().ToList();
            IDeviceModelLayout layout;
            using( var exportLifetimeContext = _deviceModelFactory.CreateExport() ) {
                var deviceModelLayout = exportLifetimeContext.Value;
                using( var lifetimeContext = _initializerProvider.CreateExport() ) {
                    var initializer = lifetimeContext.Value;
                    // A new layout is built from the model number, interface number and Dante
                    // flag. The initializer then populates its entities, so the preset values are
                    // applied to this copy rather than to the real device's layout.
                    layout = deviceModelLayout.Create( deviceInfo.ModelNo, deviceInfo.InterfaceNo, deviceInfo.IsDanteInstalled );
                    initializer.Parse( deviceInfo.ModelNo, deviceInfo.InterfaceNo, layout.AllEntities );
                }
            }

            var ignored = new List<GarsanixObjectMethodNumber>();

            foreach( var presetGarsanixItem in parsedPreset.Items ) {
                EntityBase entity;

                try {
                    // Single requires exactly one entity with the same method and object number.
                    // Zero matches or several matches throw, and the catch below turns either case
                    // into a log entry instead of failing the whole preset.
                    entity = layout.AllEntities.Single( i => i.MethodNumber == presetGarsanixItem.MethodNumber && i.ObjectNumber == presetGarsanixItem.ObjectNumber );
                } catch( Exception exc ) {
                    // The failure is published through the event aggregator as log information.
                    // The item is then skipped, so a preset that contains objects this model lacks
                    // still loads its other values.
                    _eva.GetEvent<InsertInfoEvent>()
                        .Publish( new LogInformation {
                                                         Title =
                                                             string.Format( "An exception was thrown while trying to find a matching garsanix item. Object Number: [{0}], Method number: [{1}]", presetGarsanixItem.ObjectNumber, presetGarsanixItem.MethodNumber ),
                                                         Details = exc.ToString()
                                                     } );
                    ignored.Add( presetGarsanixItem );
                    continue;
                }
                // Each item is delivered as if it were an inbound device message on layer 0. The
                // entity's binding then parses the payload exactly as it would for live traffic.
                switch( entity.InboundBinding ) {
                    // Scalar bindings expect a short payload. The parser stores a boxed short for
                    // every item that carries no length.
                    case var i when i is IInboundScalarBinding:
                        ( (IInboundScalarBinding) i ).Parse( new GarsanixScalarMessageEventArgs {
                                                                                                 MethodNumber = presetGarsanixItem.MethodNumber,
                                                                                                 ObjectNumber = presetGarsanixItem.ObjectNumber,
                                                                                                 LayerNumber = 0,
                                                                                                 Payload = (short) presetGarsanixItem.Value,
                                                                                                 TypeId = entity.MethodDataType
                                                                                             } );
                        break;
                    case var i when i is IInboundBlobBinding:
                        byte[] payload;

                        // Blob bindings accept either kind of parsed value. A short is turned into
                        // two bytes with the order reversed from BitConverter's: on a
                        // little-endian host, 0x0102 gives {02, 01}, which is reversed to {01,
                        // 02}. A byte array is passed through unchanged.
                        switch( presetGarsanixItem.Value ) {
                            case short value:
                            var shortValue = value;
                                var reversedValue = BitConverter.GetBytes( shortValue );
                                    Array.Reverse( reversedValue );
                                    payload = reversedValue;
                                break;

                            default:
                                payload = (byte[]) presetGarsanixItem.Value;
                                break;
                        }

                        ( (IInboundBlobBinding) i ).Parse( new GarsanixBinaryMessageEventArgs {
                                                                                               MethodNumber = presetGarsanixItem.MethodNumber,
                                                                                               ObjectNumber = presetGarsanixItem.ObjectNumber,
                                                                                               LayerNumber = 0,
                                                                                               NumBytes = (short) payload.Length,
                                                                                               Payload = payload,
                                                                                               TypeId = entity.MethodDataType
                                                                                           } );
                        break;

                    default:
                        // An entity whose binding is neither scalar nor blob stops the whole
                        // conversion. Unlike a missing entity, this is not caught here.
                        throw new InvalidCastException();
                }
            }
            mockPresetDevice.Layout = layout;
            // The DriveModule is built on input channel 0 of the new layout. The outputs it picks
            // up are cleared first; ToList copies them, so removing items does not change the
            // sequence being enumerated.
            var driveModule = new DriveModule( mockPresetDevice, mockPresetDevice.Layout.InputChannels[0] );
            driveModule.Outputs.ToList()
                .ForEach( driveModule.Remove );

            // Only as many output DSPs as the preset has output paths are added, lowest channel
            // numbers first. For example, a preset with 3 paths has OutputCount 2, so only
            // channels 1 and 2 are used.
            var sortedSubModels = mockPresetDevice.Layout.OutputDsps.OrderBy( i => i.ChannelNo )
                .Take( parsedPreset.OutputCount )
                .ToList();

            var componentNames = componentNameIndices.ToArray();

            foreach( var subModel in sortedSubModels ) {
                // Two-step lookup. For channel 2, componentNames[1].Value might be 5, which
                // selects the sixth ComponentName entity of the real device. The cleaned text of
                // that entity becomes the output's band name.
                var corresText = presetDeviceLayOutEntities[componentNames[ subModel.ChannelNo - 1 ].Value].Value;
                // Single requires each output sub-model to hold exactly one InfoBandName value;
                // otherwise it throws.
                var presetName1 = subModel.Values.OfType<InfoBandName>()
                    .Single();
                presetName1.Value = RackFormatter.CleanEntityString( corresText );
                driveModule.Add( subModel );
            }
            using( var exportLifetimeContext = _libraryPresetFactory.CreateExport() ) {
                var presetFactory = exportLifetimeContext.Value;
                return presetFactory.Parse( driveModule, position, presetName );
            }
        }

        /// <summary>
        /// Minimal IDevice that the DriveModule can be built over. The class itself raises none of
        /// its events. Connection, DeviceId and CallWhenReady throw NotImplementedException, so
        /// code that reaches them through this instance fails.
        /// </summary>
        private sealed class MockPresetDevice : IDevice, IVirtualDevice {
            public event EventHandler<DeviceDisconnectedEventArgs> DeviceDisconnected;
            public event EventHandler<EventArgs> Ready;
            public event EventHandler<EventArgs> Terminated;
            public event EventHandler<EventArgs> Unavailable;
            public event EventHandler<WorstAlarmEventArgs> WorstAlarmEvent;

            /// <summary>
            /// IsReady is never set inside this class, so IsConnected reports false unless some
            /// other code assigns it.
            /// </summary>
            public bool IsConnected() {
                return IsReady;
            }

            public IConnection Connection {
                get {
                    throw new NotImplementedException();
                }
            }

            public Guid DeviceId {
                get {
                    throw new NotImplementedException();
                }
            }

            public IDeviceInfo DeviceInfo { get; internal set; }

            public bool IsReady { get; internal set; }

            public bool IsUnavailable { get; internal set; }

            public IDeviceModelLayout Layout { get; set; }

            public bool RequiresFirmwareUpdate { get; internal set; }

            /// <summary>
            /// The alarm state is fixed: the reason is always Communication and the severity is
            /// always Error.
            /// </summary>
            public WorstAlarmReason WorstAlarmReason {
                get {
                    return WorstAlarmReason.Communication;
                }
            }

            public WorstAlarmSeverity WorstAlarmSeverity {
                get {
                    return WorstAlarmSeverity.Error;
                }
            }

            public System.Text.StringBuilder BuildReport() {
                return new System.Text.StringBuilder( string.Empty );
            }

            public void Terminate() { }

            public void CallWhenReady( Action value ) {
                throw new NotImplementedException();
            }
        }
    }
}
