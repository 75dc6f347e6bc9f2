/*
 * Builds PhysicalGarsanixDevice instances and rebuilds their communication stack. Create and
 * ReplaceConnection both go through SetDeviceComms. It gets or builds the model layout, then
 * parses the layout's special entities and bindings. It then creates a connection mediator and a
 * layers mediator that share one traffic journal and the endpoint, hands them all to the device,
 * and starts Synchronize. CreateOrGetLayout keeps a layout the device already has; otherwise it
 * builds one, binds the device and copies legal value ranges onto matching entities.
 * CreateWithoutSync instead builds a device flagged as needing a firmware update, with no
 * mediators and no synchronisation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Daltetia.Data;
using Daltetia.IO.Providers.Properties;

namespace Daltetia.IO.Providers
{
    /// <summary>
    /// NonShared part, so every import gets its own factory. Each returned ExportLifetimeContext
    /// owns its PhysicalGarsanixDevice, and disposing it releases that export.
    /// </summary>
    [Export(typeof(IDeviceFactory))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class PhysicalGarsanixDeviceFactory : IDeviceFactory
    {
        /// <summary>
        /// Most collaborators are ExportFactory instances, so each call creates fresh instances of
        /// them. _syncRequestsFactory and _binder are single imports shared across calls.
        /// </summary>
        private readonly ExportFactory<BindingsParser> _bindingsParserProviderFactory;
        private readonly ExportFactory<SpecialEntitiesParser> _specialEntitiesParserFactory;
        private readonly ExportFactory<IGarsanixConnectionMediator> _mediatorFactory;
        private readonly ExportFactory<IGarsanixConnectionLayersMediator> _layersMediatorFactory;
        private readonly IDeviceSyncInfoFactory _syncRequestsFactory;
        private readonly ExportFactory<IDeviceModelFactory> _deviceModelFactory;
        private readonly ExportFactory<PhysicalGarsanixDevice> _deviceFac;
        private readonly IDeviceModelLayoutBindingProvider _binder;
        private readonly ExportFactory<IFetchInputChannelLayerValuesCommand> _fetchChanAutofac;

        /// <summary>
        /// The three named imports pick specific exports by contract name for the fetch command,
        /// the connection mediator and the layers mediator.
        /// </summary>
        [ImportingConstructor]
        public PhysicalGarsanixDeviceFactory(
            ExportFactory<BindingsParser> bindingsParserProviderFactory,
            ExportFactory<SpecialEntitiesParser> specialEntitiesParserFactory,
            ExportFactory<IDeviceModelFactory> deviceModelFactory,
            ExportFactory<PhysicalGarsanixDevice> deviceFac,
            IDeviceSyncInfoFactory syncRequestsFactory,
            IDeviceModelLayoutBindingProvider binder,
            [Import("live")]ExportFactory<IFetchInputChannelLayerValuesCommand> fetchChanAutofac,
            [Import("conn.mediator.pass.thru")] ExportFactory<IGarsanixConnectionMediator> mediatorFactory,
            [Import("layer.conn.med.concurrent")] ExportFactory<IGarsanixConnectionLayersMediator> layersMediatorFactory)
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
        /// Sets the interface number on the connection's DeviceInfo and then runs a normal Create.
        /// The cast throws InvalidCastException when DeviceInfo does not implement
        /// ICoerceInterfaceNumber.
        /// </summary>
        public ExportLifetimeContext<PhysicalGarsanixDevice> CreateFallbackDevice(IConnection connection, int interfaceNumber)
        {
            ((ICoerceInterfaceNumber)connection.DeviceInfo).Coerce(interfaceNumber);
            return Create(connection, interfaceNumber);
        }

        /// <summary>
        /// Each call creates a new device export. The returned lifetime context belongs to the
        /// caller.
        /// </summary>
        public ExportLifetimeContext<PhysicalGarsanixDevice> Create(IConnection connection, int interfaceNumber)
        {
            // The device handle is logged in hexadecimal.
            Console.WriteLine($"PhysicalGarsanixDeviceFactory.Create {connection.DeviceInfo.DeviceHandle:x}");

            ExportLifetimeContext<PhysicalGarsanixDevice> deviceLtc = _deviceFac.CreateExport();

            // If the connection is not an IGarsanixEndpoint, null is passed on to the mediators and
            // the command.
            return SetDeviceComms(connection, connection as IGarsanixEndpoint, interfaceNumber, deviceLtc);
        }

        /// <summary>
        /// Wires a device to a connection and returns the same lifetime context it was given.
        /// Create and ReplaceConnection both use it, so a reused device gets a completely new
        /// journal, mediators, sync info and fetch command.
        /// </summary>
        private ExportLifetimeContext<PhysicalGarsanixDevice> SetDeviceComms(IConnection connection, IGarsanixEndpoint garsanixEndpoint,int interfaceNumber,ExportLifetimeContext<PhysicalGarsanixDevice> deviceLtc)
        {
            PhysicalGarsanixDevice device = deviceLtc.Value;

            // A new journal per call; both mediators and the device all record to this same
            // instance.
            var journal = new GarsanixTrafficJournal();

            // Get existing layout or create one
            Console.WriteLine($"PhysicalGarsanixDeviceFactory.SetDeviceComms {Thread.CurrentThread.ManagedThreadId} {connection.DeviceInfo.DeviceHandle:x} getting layout {DateTime.UtcNow}");
            // This must be read before CreateOrGetLayout, because that method assigns
            // device.Layout. Read afterwards it would always be true, and a fresh layout would
            // never get its alarm handler.
            bool layoutReused = device.Layout != null;
            IDeviceModelLayout layout = CreateOrGetLayout(connection, interfaceNumber, device);

            Console.WriteLine($"PhysicalGarsanixDeviceFactory.SetDeviceComms {Thread.CurrentThread.ManagedThreadId} {connection.DeviceInfo.DeviceHandle:x} generating bindings {DateTime.UtcNow}");
            Task genJournal;
            SpecialEntitiesResult specialEntitiesPass1;
            BindingsParserResult bindingsParserResult;
            IGarsanixConnectionMediator mediator;
            IGarsanixConnectionLayersMediator layersMediator;
            IDeviceLayerSyncInfo info;
            IFetchInputChannelLayerValuesCommand cmd;

            // Only the two parser exports are disposed when this block ends. The parse results and
            // the mediator and command instances live on inside the device.
            using (ExportLifetimeContext<BindingsParser> bindingsParserExportFactory =_bindingsParserProviderFactory.CreateExport())                                               
            using (ExportLifetimeContext<SpecialEntitiesParser> bindingsParserExportFactory2 =_specialEntitiesParserFactory.CreateExport())
            {
                // Special entities are parsed first because the bindings parser takes them as
                // input. The parse throws DeviceCompositionException when any of the four required
                // entities is missing, which stops the whole setup.
                specialEntitiesPass1 = bindingsParserExportFactory2.Value.Parse(layout.AllEntities);

                bindingsParserResult = bindingsParserExportFactory.Value.Parse(layout.AllEntities,specialEntitiesPass1.ToList());

                //Connection mediator.
                mediator = _mediatorFactory.CreateExport().Value;

                // The mediator is given the journal, then the endpoint and connection, then the
                // parsed bindings.
                mediator.Attach(journal);

                mediator.Attach(garsanixEndpoint, connection);
                mediator.Attach(bindingsParserResult);

                //Input Channel layer mediator.
                layersMediator = _layersMediatorFactory.CreateExport().Value;

                layersMediator.Attach(journal);

                // When the connection is not an endpoint, Start receives null.
                layersMediator.Start(garsanixEndpoint);

                // Sync info is looked up by model number and interface number.
                info = _syncRequestsFactory.Fetch(connection.DeviceInfo.ModelNo,interfaceNumber);

                cmd = _fetchChanAutofac.CreateExport().Value;

                cmd.Init(specialEntitiesPass1, garsanixEndpoint);

               
                //add property fire watchers
                var alarmRow = device.Layout.AllEntities.OfType<WorstAlarm>().FirstOrDefault();
                // A WorstAlarm entity is optional. Without one, no alarm forwarding is wired.
                // A reused layout already forwards its alarm to this same device.
                if (alarmRow != null && !layoutReused)
                    alarmRow.PropertyChanged += (sender, args) => device.WorstAlarmFired(sender);

                // Every piece built above reaches the device in this one call, before any
                // synchronisation starts.
                device.SetDeviceFields(connection, garsanixEndpoint, journal, specialEntitiesPass1, mediator, layersMediator, info, cmd);
               
            }

            // The flag is cleared after the device has its fields and before Synchronize runs.
            // CreateWithoutSync sets it to true instead.
            device.RequiresFirmwareUpdate = false; //DO NOT switch. Order is important.

            // The task is not awaited, so the device is returned while synchronisation may still
            // be running.
            genJournal = device.Synchronize();

            Console.WriteLine($"PhysicalGarsanixDeviceFactory.SetDeviceComms {Thread.CurrentThread.ManagedThreadId} {connection.DeviceInfo.DeviceHandle:x} generating bindings {DateTime.UtcNow}");

            return deviceLtc;
        }

        /// <summary>
        /// Returns the device's existing layout unchanged, without reapplying bindings or limits.
        /// Otherwise it builds a layout for the model and interface, binds the device to it, stores
        /// it and applies value limits.
        /// </summary>
        private IDeviceModelLayout CreateOrGetLayout(IConnection connection, int interfaceNumber, PhysicalGarsanixDevice device)
        {
            if (device.Layout != null)
                return device.Layout;

            IDeviceModelLayout layout;
            IEnumerable<EntityLegalRange> limits;

            using (var deviceModelFactory = _deviceModelFactory.CreateExport())
            {
                layout = deviceModelFactory.Value.Create(
                    connection.DeviceInfo.ModelNo,
                    interfaceNumber,
                    connection.DeviceInfo.IsDanteInstalled);

                // ToList reads the limits while the model-factory export is still alive, before
                // the using block disposes it.
                limits = deviceModelFactory.Value
                    .FetchEntityValueLimits(connection.DeviceInfo.ModelNo, interfaceNumber)
                    .ToList();
            }

            // Bind entities
            _binder.BindDevice(device, layout);

            // The layout is stored after binding. Then every entity whose ObjectNumber and
            // MethodNumber pair matches a limit gets that limit as its Contraints. If several
            // limits match one entity, the last one assigned wins; entities with no match are left
            // as they were.
            device.Layout = layout;

            // Apply constraints
            layout.AllEntities
                .Join(limits,
                      v => new { v.ObjectNumber, v.MethodNumber },
                      limit => new { limit.ObjectNumber, limit.MethodNumber },
                      (v, limit) => new { entity = v, constraint = limit })
                .ToList()
                .ForEach(j => j.entity.Contraints = j.constraint);

            return layout;
        }

        //Creates the device but without intialising it from the data fetched from device
        public ExportLifetimeContext<PhysicalGarsanixDevice> CreateWithoutSync(IConnection connection, int interfaceNumber)
        {
            // The layout here is always new and never reused, and no value limits are applied to
            // its entities.
            IDeviceModelLayout layout;
            using (ExportLifetimeContext<IDeviceModelFactory> factory = _deviceModelFactory.CreateExport())
            {
                layout = factory.Value.Create(connection.DeviceInfo.ModelNo, interfaceNumber, connection.DeviceInfo.IsDanteInstalled);
            }

            // The parse throws DeviceCompositionException when a required special entity is
            // missing, before any device export is created.
            using (ExportLifetimeContext<SpecialEntitiesParser> factory = _specialEntitiesParserFactory.CreateExport())
            {
                SpecialEntitiesResult specialEntitiesResult = factory.Value.Parse(layout.AllEntities);

                // The device export is returned, so it outlives this using block; only the parser
                // export is disposed.
                ExportLifetimeContext<PhysicalGarsanixDevice> deviceLtc = _deviceFac.CreateExport();
                PhysicalGarsanixDevice device = deviceLtc.Value;

                device.RequiresFirmwareUpdate = true;

                _binder.BindDevice(device, layout);

                device.Layout = layout;
                device.SetConnection(connection);

                // A connection that is not an IGarsanixEndpoint gives the command a null endpoint.
                device.AssignToAllObjectsCommand = new AssignToAllObjectsCommand(specialEntitiesResult,connection as IGarsanixEndpoint);
                // Besides the connection itself, the device gets only the assign-to-all command
                // and the overlay flusher entity from the parse.
                device.OverlayFlusher = specialEntitiesResult.OverlayFlusher;
              
                // Basic setup runs last, once the layout, connection and commands are all in
                // place.
                device.BasicDeviceSetup();
                return deviceLtc;
            }
        }      

        public ExportLifetimeContext<PhysicalGarsanixDevice> ReplaceConnection(IConnection connection, ExportLifetimeContext<PhysicalGarsanixDevice> deviceLtc)
        {
            // When the firmware versions differ, Layout is set to null. SetDeviceComms then builds
            // a new layout and attaches the alarm handler to its WorstAlarm. When the versions
            // match, the old layout and its existing handler are kept.
            PhysicalGarsanixDevice device = deviceLtc.Value;

            // A different firmware version needs a freshly built layout
            if (!(device.DeviceInfo.FirmwareVersion == connection.DeviceInfo.FirmwareVersion))
                device.Layout = null;

            // Recreates the entire comms stack with the existing PhysicalGarsanixDevice instance.
            return SetDeviceComms(connection, connection as IGarsanixEndpoint, device.DeviceInfo.InterfaceNo, deviceLtc);
        }
    }
}
