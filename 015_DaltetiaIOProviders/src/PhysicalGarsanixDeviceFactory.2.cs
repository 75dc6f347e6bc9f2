/*
 * Builds Garsanix devices and connects them to their hardware. Create and ReplaceConnection both
 * run SetDeviceComms, which gets or builds the device layout, parses the layout's special entities
 * and bindings, attaches the connection and layers mediators to a shared traffic journal, hands
 * every part to the device and starts its synchronization without waiting. CreateWithoutSync
 * builds a lighter device that has a fresh layout but no mediators, with a firmware update flagged
 * as required. The device's Layout property is the shared state: a non-null layout is reused, and
 * ReplaceConnection clears it when the firmware version changes so that it is rebuilt.
 */
using Daltetia.Configuration;
using Daltetia.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Daltetia.IO.Providers
{
    /// <summary>
    /// Builds a PhysicalGarsanixDevice for a connection and wires it to the hardware. NonShared, so
    /// each import gets its own factory instance.
    /// </summary>
    [Export(typeof (IDeviceFactory))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class PhysicalGarsanixDeviceFactory : IDeviceFactory
    {
        private readonly ExportFactory<BindingsParser> _bindingsParserProviderFactory;

        private readonly ExportFactory<SpecialEntitiesParser> _specialEntitiesParserFactory;

        private readonly ExportFactory<IGarsanixConnectionMediator> _mediatorFactory;

        private readonly ExportFactory<IGarsanixConnectionLayersMediator> _layersMediatorFactory;

        private readonly IDeviceSyncInfoFactory _syncRequestsFactory;

        private readonly ExportFactory<IDeviceModelFactory> _deviceModelFactory;

        private readonly ExportFactory<PhysicalGarsanixDevice> _deviceFac;

        private readonly IDeviceModelLayoutBindingProvider _binder;

        private ExportFactory<IFetchInputChannelLayerValuesCommand> _fetchChanAutofac;

        /// <summary>
        /// The string names in the Import attributes choose which exported implementation fills
        /// each of those three factories.
        /// </summary>
        [ImportingConstructor]
        public PhysicalGarsanixDeviceFactory(ExportFactory<BindingsParser> bindingsParserProviderFactory,
            ExportFactory<SpecialEntitiesParser> specialEntitiesParserFactory,
            ExportFactory<IDeviceModelFactory> deviceModelFactory,
            ExportFactory<PhysicalGarsanixDevice> deviceFac,
            IDeviceSyncInfoFactory syncRequestsFactory,
            IDeviceModelLayoutBindingProvider binder,
            [Import("live")]ExportFactory<IFetchInputChannelLayerValuesCommand> fetchChanAutofac,
            [Import("conn.mediator.pass.thru")]ExportFactory<IGarsanixConnectionMediator> mediatorFactory,
            [Import("layer.conn.med.concurrent")]ExportFactory<IGarsanixConnectionLayersMediator> layersMediatorFactory)
        {
            _bindingsParserProviderFactory = bindingsParserProviderFactory;
            _specialEntitiesParserFactory = specialEntitiesParserFactory;
            _syncRequestsFactory = syncRequestsFactory;
            _deviceModelFactory = deviceModelFactory;
            _deviceFac = deviceFac;
            _binder = binder;
            _fetchChanAutofac = fetchChanAutofac;
            _mediatorFactory = mediatorFactory;
            _layersMediatorFactory = layersMediatorFactory;
        }

        /// <summary>
        /// The connection's DeviceInfo must implement ICoerceInterfaceNumber; otherwise the cast
        /// throws before any device is created.
        /// </summary>
        public ExportLifetimeContext<PhysicalGarsanixDevice> CreateFallbackDevice(IConnection connection, int interfaceNumber)
        {
            ((ICoerceInterfaceNumber)connection.DeviceInfo).Coerce(interfaceNumber);
            return Create(connection, interfaceNumber);
        }

        public ExportLifetimeContext<PhysicalGarsanixDevice> Create(IConnection connection, int interfaceNumber)
        {
            Console.WriteLine(string.Format("PhysicalGarsanixDeviceFactory.Create {0:x}", connection.DeviceInfo.DeviceHandle));
            ExportLifetimeContext<PhysicalGarsanixDevice> result = 
                _deviceFac.CreateExport();

            // The connection is passed both as IConnection and as IGarsanixEndpoint; if it is not an
            // endpoint, null goes through as the endpoint.
            return SetDeviceComms(connection, connection as IGarsanixEndpoint, interfaceNumber, result);
        }

        /// <summary>
        /// The caller passes in the device lifetime context, and this method returns that same
        /// context, so disposing it remains the caller's job.
        /// </summary>
        private ExportLifetimeContext<PhysicalGarsanixDevice> SetDeviceComms(IConnection connection, 
            IGarsanixEndpoint garsanixEndpoint,
            int interfaceNumber,
            ExportLifetimeContext<PhysicalGarsanixDevice> deviceLtc)
        {

            PhysicalGarsanixDevice device = deviceLtc.Value;
            GarsanixTrafficJournal journal = new GarsanixTrafficJournal();
            Console.WriteLine(string.Format("PhysicalGarsanixDeviceFactory.SetDeviceComms {0} {1:x} getting layout {2}",
                Thread.CurrentThread.ManagedThreadId,
                connection.DeviceInfo.DeviceHandle, 
                DateTime.UtcNow));
            // This has to be read before CreateOrGetLayout, because that call assigns
            // device.Layout whenever it was null, and afterwards the layout would always look
            // reused.
            bool layoutReused = device.Layout != null;
            IDeviceModelLayout layout = CreateOrGetLayout(connection, interfaceNumber, device);

            Console.WriteLine(string.Format("PhysicalGarsanixDeviceFactory.SetDeviceComms {0} {1:x} generating bindings {2}",
                Thread.CurrentThread.ManagedThreadId,
                connection.DeviceInfo.DeviceHandle, 
                DateTime.UtcNow));

            SpecialEntitiesResult specialEntities;
            BindingsParserResult bindings;

            using (ExportLifetimeContext<BindingsParser> bindingsParserLtc = _bindingsParserProviderFactory.CreateExport())
            {
                using (ExportLifetimeContext<SpecialEntitiesParser> specParsLtc = _specialEntitiesParserFactory.CreateExport())
                {
                    specialEntities = specParsLtc.Value.Parse(layout.AllEntities);
                    // The bindings parser receives the special entities as well, in the fixed
                    // order set by SpecialEntitiesResult.ToList.
                    bindings = bindingsParserLtc.Value.Parse(layout.AllEntities, specialEntities.ToList());

                    IGarsanixConnectionMediator connMediator = _mediatorFactory.CreateExport().Value;
                    connMediator.Attach(journal);
                    // When the connection is not an endpoint, the endpoint handed to the mediators
                    // here is null.
                    connMediator.Attach(garsanixEndpoint, connection);
                    connMediator.Attach(bindings);

                    IGarsanixConnectionLayersMediator connLayersMediator = _layersMediatorFactory.CreateExport().Value;
                    connLayersMediator.Attach(journal);
                    connLayersMediator.Start(garsanixEndpoint);

                    // Sync information is looked up by model number and interface number, not by
                    // the firmware of the live device.
                    IDeviceLayerSyncInfo firmwareInfo = _syncRequestsFactory.Fetch(connection.DeviceInfo.ModelNo, interfaceNumber);
                    IFetchInputChannelLayerValuesCommand fetchChannels = _fetchChanAutofac.CreateExport().Value;
                    fetchChannels.Init(specialEntities, garsanixEndpoint);

                    // Only the first WorstAlarm entity gets the handler. The lambda captures
                    // device, so the device is kept reachable for as long as the entity lives.
                    // A reused layout already forwards its alarm to this same device.
                    var entry = device.Layout.AllEntities.OfType<WorstAlarm>().FirstOrDefault();
                    if (entry != null && !layoutReused)
                    {
                        entry.PropertyChanged += (sender, args) =>
                        {
                            device.WorstAlarmFired(sender);
                        };
                    }

                    // Every part built above is handed to the device in one call, while the two
                    // parser contexts are still open.
                    device.SetDeviceFields(connection, garsanixEndpoint, journal, specialEntities, connMediator, connLayersMediator, firmwareInfo, fetchChannels);
                }
            }

            device.RequiresFirmwareUpdate = false; // NP-1437 Always setting device sync to false initially

            // The returned task is not awaited, so this method returns the device while
            // synchronization may still be running.
            Task syncer = device.Synchronize(); // Will fetch all Entities in the linear layout from device

            Console.WriteLine(string.Format("PhysicalGarsanixDeviceFactory.SetDeviceComms {0} {1:x} generating bindings {2}",
                Thread.CurrentThread.ManagedThreadId,
                connection.DeviceInfo.DeviceHandle,
                DateTime.UtcNow));

            return deviceLtc;
        }

        /// <summary>
        /// An existing layout is returned unchanged, without rebinding and without reapplying
        /// limits. A new layout is bound to the device and stored on it, and each entity whose
        /// object and method numbers match a legal range gets that range as its constraint.
        /// </summary>
        private IDeviceModelLayout CreateOrGetLayout(IConnection connection, int interfaceNumber, PhysicalGarsanixDevice device)
        {
            IDeviceModelLayout result;

            if (device.Layout != null)
            {
                result = device.Layout;
            }
            else
            {
                IDeviceModelLayout layout;
                IEnumerable<EntityLegalRange> limits;

                using (ExportLifetimeContext<IDeviceModelFactory> deviceModelLifetimeContext = _deviceModelFactory.CreateExport())
                {
                    layout = deviceModelLifetimeContext.Value.Create(connection.DeviceInfo.ModelNo, interfaceNumber, connection.DeviceInfo.IsDanteInstalled);
                    // ToList reads the limits while the model factory context is still open,
                    // before the using block disposes it.
                    limits = deviceModelLifetimeContext.Value.FetchEntityValueLimits(connection.DeviceInfo.ModelNo, interfaceNumber).ToList();
                }

                _binder.BindDevice(device, layout);
                device.Layout = layout;

                // This is an inner join, so entities with no matching limit keep whatever
                // constraint they had. If two limits share one key, ForEach assigns them in order
                // and the last one wins.
                layout.AllEntities.Join(limits,
                    v => new { v.ObjectNumber, v.MethodNumber },
                    limit => new { limit.ObjectNumber, limit.MethodNumber },
                    (v, limit) => new { entity = v, constraint = limit })
                .ToList()
                .ForEach(j => j.entity.Contraints = j.constraint);

                result = layout;
            }

            return result;
        }

        /// <summary>
        /// Unlike Create, this always builds a new layout and skips bindings, mediators, the
        /// journal, value limits, the alarm handler and Synchronize, and it marks the device as
        /// needing a firmware update.
        /// </summary>
        public ExportLifetimeContext<PhysicalGarsanixDevice> CreateWithoutSync(IConnection connection, int interfaceNumber)
        {
            IDeviceModelLayout layout;

            using (ExportLifetimeContext<IDeviceModelFactory> deviceModelLifetimeContext = _deviceModelFactory.CreateExport())
            {
                layout = deviceModelLifetimeContext.Value.
                    Create(connection.DeviceInfo.ModelNo, interfaceNumber, connection.DeviceInfo.IsDanteInstalled);
            }

            using (ExportLifetimeContext<SpecialEntitiesParser> specParsLtc = _specialEntitiesParserFactory.CreateExport())
            {
                // Parsing happens before the device export is created, so a layout that lacks a
                // special entity throws before any device exists.
                SpecialEntitiesResult specialEntities = specParsLtc.Value.Parse(layout.AllEntities);

                ExportLifetimeContext<PhysicalGarsanixDevice> result = _deviceFac.CreateExport();
                PhysicalGarsanixDevice device = result.Value;
                device.RequiresFirmwareUpdate = true;

                _binder.BindDevice(device, layout);
                device.Layout = layout;
                device.SetConnection(connection);
                device.AssignToAllObjectsCommand = new AssignToAllObjectsCommand(specialEntities, 
                    connection as IGarsanixEndpoint);
                device.OverlayFlusher = specialEntities.OverlayFlusher;

                device.BasicDeviceSetup();

                return result;
            }
        }

        /// <summary>
        /// The interface number comes from the device's stored DeviceInfo, which is read before
        /// SetDeviceComms attaches the new connection.
        /// </summary>
        public ExportLifetimeContext<PhysicalGarsanixDevice> ReplaceConnection(IConnection connection, ExportLifetimeContext<PhysicalGarsanixDevice> deviceLtc)
        {
            PhysicalGarsanixDevice device = deviceLtc.Value; // Retrieves device exported
            if (device.DeviceInfo.FirmwareVersion != connection.DeviceInfo.FirmwareVersion)
            {
                // Clearing the layout makes CreateOrGetLayout build a new one and attach a new
                // alarm handler. When the firmware version is unchanged, the old layout and its
                // handler are kept.
                device.Layout = null;
            }

            return SetDeviceComms(connection, connection as IGarsanixEndpoint, device.DeviceInfo.InterfaceNo, deviceLtc);
        }
    }
}
