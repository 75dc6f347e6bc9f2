/*
 * Turns devices reported by an AlmeVio discovery instance into DiscoveredAlmevioDevice entries
 * keyed by their uint handle, and opens connections to them on request. Start has to run before
 * the other calls: it reads the OEM branding used to resolve model numbers, gets the log event and
 * subscribes to the discovery collection. Added items become DeviceFound entries; removed items
 * only stamp LastSeen and raise DeviceLost. RequestConnection runs one connect attempt per device
 * in parallel and keeps each live connection under the same handle. When a connection reports a
 * disconnect, Close drops both that connection and the discovered entry, and Dispose unhooks and
 * releases everything.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

using System.Net;

using System.ComponentModel.Composition;
using Prism.Events;
using Daltetia.Diagnostics;
using Daltetia.Branding;
using Almevio.NET;

namespace Daltetia.IO.Providers
{
  /// <summary>
  /// Exported as one shared instance, so every importer sees the same device dictionaries,
  /// connections and events.
  /// </summary>
  [Export(typeof(IDeviceDiscoveryService))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  [DeviceDiscoveryServiceMetaData("garsanix.physical.device.discovery.retail.almevio", isDefault: false)]
  internal sealed class PhysicalDeviceDiscoveryServiceAlmevio : IDeviceDiscoveryService, IDisposable
  {
    private readonly IEventAggregator _eventAggregator;
    private IOemBrandingInfoProvider _brandInfoProvider;
    private List<IOemInfo> _oemInfo;
    private bool _isDisposed;
    /// <summary>
    /// Keyed by the device's GarsanixHandle cast to uint. An entry is replaced when the same handle
    /// is discovered again, and is removed only by Close or Dispose, not when the device is lost.
    /// </summary>
    private readonly ConcurrentDictionary<UInt32, DiscoveredAlmevioDevice> _discoveredDevicesDict = new ConcurrentDictionary<UInt32, DiscoveredAlmevioDevice>();
    private InsertInfoEvent _logInfoEvent;
    private AlmeVio _almeVio;


    /// <summary>
    /// Devices with these model numbers are skipped entirely by AddDiscoveredDevice: they are never
    /// tracked or announced.
    /// </summary>
    private readonly HashSet<int> _lorreRoModels = new HashSet<int>(new List<int>() { 3520, 3967, 3521, 3522 });
    /// <summary>
    /// Live connections owned by this service, keyed by the same uint handle as the discovered
    /// devices. Every path that removes one also disposes it.
    /// </summary>
    private readonly ConcurrentDictionary<uint, AlmevioConnection> _physicalConnections;
    private const int ConnectionTimePeriod = 8000;

    /// <summary>
    /// Events with an empty default handler can be raised without a null check; DeviceFound,
    /// DeviceLost and DeviceDisconnected have none and are raised with ?.Invoke.
    /// </summary>
    public event EventHandler<DeviceConnectedEventArgs> DeviceConnected = (a, b) => { };
    public event EventHandler<IDeviceDiscoveredInfo> DeviceFound;
    public event EventHandler<IDeviceDiscoveredInfo> DeviceLost;
    public event EventHandler Started = (a, b) => { };
    public event EventHandler Stopped = (a, b) => { };

    [ImportingConstructor]
    public PhysicalDeviceDiscoveryServiceAlmevio(IOemBrandingInfoProvider brandInfoProvider, IEventAggregator eventAggregator)
    {
      _brandInfoProvider = brandInfoProvider;
      _eventAggregator = eventAggregator;
      _physicalConnections = new ConcurrentDictionary<uint, AlmevioConnection>();
    }


    public bool IsRunning { get; private set; }

    public ReadOnlyCollection<IDeviceDiscoveredInfo> DiscoveredDevices()
    {
      // Returns a snapshot list, so devices found or closed later do not show up in a collection
      // already returned.
      return new ReadOnlyCollection<IDeviceDiscoveredInfo>(_discoveredDevicesDict.Values.Cast<IDeviceDiscoveredInfo>().ToList());
    }


    public event EventHandler<DeviceDisconnectedEventArgs> DeviceDisconnected;

    public void Start()
    {
      _logInfoEvent = _eventAggregator.GetEvent<InsertInfoEvent>();
      // When the provider is already null, as on a second Start, ?. yields null and the earlier
      // list is kept.
      _oemInfo = _brandInfoProvider?.Fetch().ToList() ?? _oemInfo;
      // Branding is read on the first Start and the provider reference is dropped; later Starts
      // reuse the list already read.
      _brandInfoProvider = null;

      IsRunning = true;

      var reportFormat = new LoggingProviderReportFormatter();
      var reportMessage = reportFormat.Build();
      _logInfoEvent.Publish(new LogInformation { Title = Properties.Resources.String26, Details = reportMessage.ToString() });

      AlmeVio.DisableGarsanixLog();
      // A new AlmeVio instance is created on each Start, and its handler is attached before Start
      // so the items it adds once running reach AddDiscoveredDevice.
      _almeVio = new AlmeVio();
      _almeVio.DiscoveredDevices.CollectionChanged += AlmeVio_DiscoveredDevices_CollectionChanged;

      _almeVio.Start();
      Started(this, EventArgs.Empty);
    }

    private void AlmeVio_DiscoveredDevices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      // One change event can carry both new and old items, as a Replace does, so both lists are
      // handled. Null lists become empty, and items that are not IDeviceConnectionDetails are
      // dropped by OfType.
      var addedItems = e.NewItems == null ? new List<IDeviceConnectionDetails>() : e.NewItems.OfType<IDeviceConnectionDetails>().ToList();  
      addedItems.ForEach(AddDiscoveredDevice);

      var removedItems = e.OldItems == null ? new List<IDeviceConnectionDetails>() : e.OldItems.OfType<IDeviceConnectionDetails>().ToList();  
      removedItems.ForEach(UpdateLastSeenTime);
    }

    private void UpdateLastSeenTime(IDeviceConnectionDetails deviceConnectionDetails)
    {
      // Unknown handles, including those of skipped models, are ignored. A known device stays in
      // the dictionary and only gets a local-time LastSeen before DeviceLost is raised.
      if (_discoveredDevicesDict.TryGetValue((uint)deviceConnectionDetails.GarsanixHandle, out var deviceLost))
      {
        var lost = DateTime.Now;
        deviceLost.LastSeen = lost;
        DeviceLost?.Invoke(this, deviceLost);
      }
    }


    /// <summary>
    /// Each check compares the library's lindex type code with one fixed value. Within this class
    /// only IsDanteInstalled feeds a DeviceInfo.
    /// </summary>
    public bool IsDanteInstalled(short lindexType) => lindexType == 1;
    public bool IsAes67Installed(short lindexType) => lindexType == 2;
    public bool IsDanteExInstalled(short lindexType) => lindexType == 3;

    private void AddDiscoveredDevice(IDeviceConnectionDetails deviceConnDetails)
    {
      if (_lorreRoModels.Contains(deviceConnDetails.ModelNumber))
        return;

      var supportModels = new List<ISupportedDeviceModel>();
      // Matches are gathered across all OEMs, so one model number can yield several
      // supported-model entries.
      _oemInfo.ForEach(oem => supportModels.AddRange(oem.SupportedModels.Where(m => m.ModelNumber == deviceConnDetails.ModelNumber)));

      var unknownModel = false;

      // An unmatched model is still announced, flagged as unresolvable and with a descriptive
      // OemModelName, but without architecture, channel counts or Dante flag. For example, model
      // 1234 with OEMs A and B gives "Unknown model 1234 (not found for OEM(s): A, B)".
      if (!supportModels.Any())
      {
        unknownModel = true;
        var oemNames = string.Join(", ", _oemInfo.Select(o => o.OemName));
        var oemModelNum = $"Unknown model {deviceConnDetails.ModelNumber} (not found for OEM(s): {oemNames})";
        _eventAggregator.GetEvent<InsertErrorEvent>().Publish(new LogInformation
        {
          Title = "Failed to resolve model",
          Details = $"No supported model found for model number {deviceConnDetails.ModelNumber} oem info loaded {_oemInfo.Count} entries, {_oemInfo.Sum(a => a?.SupportedModels?.Count() ?? 0)} supported models in total"
        });

        var unknownDevice = new DeviceInfo()
        {
          ModelNo = deviceConnDetails.ModelNumber,
          FirmwareVersion = deviceConnDetails.FirmwareVersion,
          InterfaceNo = deviceConnDetails.InterfaceVersion,
          ReportedInterfaceNo = deviceConnDetails.InterfaceVersion,
          DeviceName = deviceConnDetails.DeviceName.Trim(),
          OemModelName = oemModelNum,
          DeviceHandle = (UInt32)deviceConnDetails.GarsanixHandle,
        };

        CreateDiscoveredDevice(deviceConnDetails, unknownDevice, unknownModel);
      }
      else
      {
        // The name the device reports wins, and the first matching model's name is used only when
        // that name is blank.
        var modelName = string.IsNullOrWhiteSpace(deviceConnDetails.ModelName)
          ? supportModels.First().ModelName
          : deviceConnDetails.ModelName;

        // Anonymous types compare by value, so Distinct merges matches that share Architecture,
        // Inputs and Outputs. If OEMs disagree, the first distinct combination is used.
        var deviceSpecifications = supportModels.Select(i => new { i.Architecture, i.Inputs, i.Outputs }).Distinct();
        var deviceSpecification = deviceSpecifications.FirstOrDefault();

        if (deviceSpecification == null)
        {
          _eventAggregator.GetEvent<InsertErrorEvent>().Publish(new LogInformation
          {
            Title = "Failed to resolve model",
            Details = $"No supported model found for model number {deviceConnDetails.ModelNumber} oem info loaded {_oemInfo.Count} entries, {_oemInfo.Sum(a => a?.SupportedModels?.Count() ?? 0)} supported models in total",
          });

          return;
        }

        var device = new DeviceInfo()
        {
          ModelNo = deviceConnDetails.ModelNumber,
          FirmwareVersion = deviceConnDetails.FirmwareVersion,
          InterfaceNo = deviceConnDetails.InterfaceVersion,
          ReportedInterfaceNo = deviceConnDetails.InterfaceVersion,
          DeviceName = deviceConnDetails.DeviceName.Trim(),
          OemModelName = modelName,
          DeviceHandle = (UInt32)deviceConnDetails.GarsanixHandle,
          IsDanteInstalled = IsDanteInstalled((short)deviceConnDetails.LindexType),
          Architecture = deviceSpecification.Architecture,
          InputChannelCount = deviceSpecification.Inputs,
          OutputChannelCount = deviceSpecification.Outputs
        };

        CreateDiscoveredDevice(deviceConnDetails, device, unknownModel);
      }
    }

    private void CreateDiscoveredDevice(IDeviceConnectionDetails deviceConnDetails, DeviceInfo deviceInfo, bool isUnResolvable)
    {
      // IPAddress accepts 4 bytes for IPv4 or 16 for IPv6 and throws on any other length.
      var discoveredDevice = new DiscoveredAlmevioDevice()
      {
        InterfaceVersion = (short)deviceConnDetails.InterfaceVersion,
        DeviceInfo = deviceInfo,
        LocalIpAddress = new IPAddress(deviceConnDetails.DeviceIpAddressBytes),
        Port = deviceConnDetails.PortNumber,
        ConnectionDetails = deviceConnDetails,
        IsUnresolvable = isUnResolvable
      };

      // The indexer overwrites an existing entry with the same handle, so a rediscovered device
      // replaces its old entry and DeviceFound is raised again.
      _discoveredDevicesDict[discoveredDevice.DeviceHandle] = discoveredDevice;

      DeviceFound?.Invoke(this, discoveredDevice);
    }

    public void Stop()
    {
      // Stopping leaves discovered devices and open connections in place, and needs the AlmeVio
      // instance created by Start.
      _almeVio.Stop();
      IsRunning = false;
      Stopped(this, EventArgs.Empty);
    }

    private void NetNodeConnectedChanged(object sender, DeviceDisconnectedEventArgs args)
    {
      // Subscribers are told first, with the connection as sender, and then Close removes and
      // disposes that connection and forgets the device.
      DeviceDisconnected?.Invoke(sender, args);
      _physicalConnections.TryGetValue(args.DeviceHandle, out var connection);

      Close(args.DeviceHandle);
    }

    /// <summary>
    /// Every exception is caught and logged, so one failing device makes this return false instead
    /// of faulting the WhenAll in RequestConnection. ExternalException is only logged under a
    /// separate title.
    /// </summary>
    private async Task<bool> TryConnectToDevice(DiscoveredAlmevioDevice discoveredDeviceAlmevio)
    {
      Console.WriteLine($"PhysicalDeviceDiscoveryServiceAlmevio.TryConnectToDevice {discoveredDeviceAlmevio.DeviceHandle:x} {DateTime.UtcNow}");

      try
      {
        await ConnectToDevice(discoveredDeviceAlmevio).ConfigureAwait(false);
        return true; // connected
      }
      catch (ExternalException ex)
      {
        Console.WriteLine($"PhysicalDeviceDiscoveryServiceAlmevio.TryConnectToDevice {discoveredDeviceAlmevio.DeviceHandle:x} ExternalException: {ex.Message}");
        _eventAggregator.GetEvent<InsertErrorEvent>().Publish(new LogInformation
        {
          Title = $"External exception connecting to {discoveredDeviceAlmevio.DeviceHandle:x} at {discoveredDeviceAlmevio.LocalIpAddress}",
          Details = ex.Message
        });
      }
      catch (Exception ex)
      {
        Console.WriteLine($"PhysicalDeviceDiscoveryServiceAlmevio.TryConnectToDevice {discoveredDeviceAlmevio.DeviceHandle:x} {ex.GetType().Name}: {ex.Message}");
        _eventAggregator.GetEvent<InsertErrorEvent>().Publish(new LogInformation
        {
          Title = $"Exception connecting to {discoveredDeviceAlmevio.DeviceHandle:x} at {discoveredDeviceAlmevio.LocalIpAddress}",
          Details = ex.Message
        });
      }

      return false; // not connected
    }

    private async Task ConnectToDevice(DiscoveredAlmevioDevice discoveredDeviceAlmevio)
    {
      Console.WriteLine($"PhysicalDeviceDiscoveryServiceAlmevio.ConnectToDevice: {discoveredDeviceAlmevio.DeviceHandle:x} {DateTime.UtcNow}");

      // Same uint cast of GarsanixHandle as discovery uses, so connections and discovered devices
      // share keys.
      var deviceKey = (uint)discoveredDeviceAlmevio.ConnectionDetails.GarsanixHandle;
      var newConnection = new AlmevioConnection(discoveredDeviceAlmevio.ConnectionDetails, discoveredDeviceAlmevio.DeviceInfo);
      newConnection.DeviceDisconnected += NetNodeConnectedChanged;

      Console.WriteLine($"PhysicalDeviceDiscoveryServiceAlmevio.ConnectToDevice: {discoveredDeviceAlmevio.DeviceHandle:x}  {DateTime.UtcNow} connecting....");

      var report = new LoggingProviderReportFormatter();
      var reportMessage = report.Build();
      _logInfoEvent.Publish(new LogInformation { Title = Properties.Resources.TraceTitle, Details = reportMessage.ToString() });
               
      try
      {
        // If Connect throws, the key/value Remove deletes an entry only when it holds this exact
        // instance, so an earlier connection for the same handle stays. The new one is unhooked
        // and disposed, and the rethrow lets TryConnectToDevice log the failure.
        await newConnection.Connect().ConfigureAwait(false);
      }
      catch
      {
        ((ICollection<KeyValuePair<uint, AlmevioConnection>>)_physicalConnections).Remove(
          new KeyValuePair<uint, AlmevioConnection>(deviceKey, newConnection));
        newConnection.DeviceDisconnected -= NetNodeConnectedChanged;
        newConnection.Dispose();

        throw;
      }

      Console.WriteLine($"PhysicalDeviceDiscoveryServiceAlmevio.ConnectToDevice: {discoveredDeviceAlmevio.DeviceHandle:x}  {DateTime.UtcNow} connected");

      // Stored under the same uint handle that Close and NetNodeConnectedChanged use for removal.
      // A connection it replaces is released.
      AlmevioConnection replacedConnection = null;
      // Under contention the update delegate can run more than once; replacedConnection keeps the
      // last existing value seen. The reference check keeps the new connection from being
      // disposed.
      _physicalConnections.AddOrUpdate(deviceKey, newConnection, (_, existing) =>
      {
        replacedConnection = existing;
        return newConnection;
      });
      if (replacedConnection != null && !ReferenceEquals(replacedConnection, newConnection))
      {
        replacedConnection.DeviceDisconnected -= NetNodeConnectedChanged;
        replacedConnection.Dispose();
      }
      // Raised only after the connection is stored, so handlers can already reach it through its
      // handle.
      DeviceConnected?.Invoke(this, new DeviceConnectedEventArgs(newConnection));

      Console.WriteLine($"PhysicalDeviceDiscoveryServiceAlmevio.ConnectToDevice: {discoveredDeviceAlmevio.DeviceHandle:x}  {DateTime.UtcNow} DeviceConnected invoked");
    }

    public void Dispose()
    {
      // A second call returns at once, so nothing is stopped or disposed twice.
      if (_isDisposed) return;

      _isDisposed = true;

      if (_almeVio != null)
      {
        if (_almeVio.DiscoveredDevices != null)
        {
          _almeVio.DiscoveredDevices.CollectionChanged -= AlmeVio_DiscoveredDevices_CollectionChanged;
        }
        _almeVio.Stop();
      }

      // Each handler is detached before disposal, so a disconnect raised while disposing does not
      // re-enter Close.
      foreach (var connection in _physicalConnections.Values)
      {
        connection.DeviceDisconnected -= NetNodeConnectedChanged;
        connection.Dispose();
      }
      _physicalConnections.Clear();
      _discoveredDevicesDict.Clear();
    }

    public async Task<Dictionary<IDeviceInfo, bool>> RequestConnection(IEnumerable<IDeviceInfo> devicesToConnect)
    {
      Console.WriteLine($"PhysicalDeviceDiscoveryServiceAlmevio.RequestConnection {devicesToConnect.Count()}");

      // Only DiscoveredAlmevioDevice instances are attempted; other IDeviceInfo items are left out
      // of the result without notice.
      var connectableDevicesAlmevio = devicesToConnect.OfType<DiscoveredAlmevioDevice>().ToList();

      var connectionTasks = new ConcurrentDictionary<IDeviceInfo, Task<bool>>();

      // The body runs on several threads, hence the concurrent dictionary. The same device object
      // listed twice starts two attempts, but only the last stored task is awaited and reported.
      Parallel.ForEach(connectableDevicesAlmevio, (device) =>
      {
        connectionTasks[device] = Task.Run(async () => await TryConnectToDevice(device));
      });

      await Task.WhenAll(connectionTasks.Values.ToArray()).ConfigureAwait(false);

      // Every task has completed by now, so Result does not block. TryConnectToDevice catches all
      // exceptions, so no task is faulted.
      return connectionTasks.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Result);
    }

    /// <summary>
    /// Releases the connection for a handle, if there is one, and forgets the discovered device. An
    /// unknown handle does nothing.
    /// </summary>
    public void Close(UInt32 deviceHandle)
    {
      var now = DateTime.UtcNow;

      Console.WriteLine($"PhysicalDeviceDiscoveryServiceAlmevio.CloseStreams : removing physical connection {deviceHandle:X}...");

      if (_physicalConnections.TryRemove(deviceHandle, out var connection))
      {
        Console.WriteLine($"PhysicalDeviceDiscoveryServiceAlmevio.CloseStreams : closing stream {deviceHandle:X} {connection.CreationTime():x}...");
        connection.Dispose();
      }

      // The discovered entry goes too, so the device is missing from DiscoveredDevices until
      // discovery reports it again.
      _discoveredDevicesDict.TryRemove(deviceHandle, out var _);
    }
  }
}
