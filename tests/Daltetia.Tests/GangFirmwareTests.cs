using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Text;
using Daltetia.Branding;
using Daltetia.Data;
using Daltetia.Firmware.Update.Module.ViewModel;
using Daltetia.Firmware.Update.Providers;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.IO;
using Prism.Events;
using Xunit;

namespace Daltetia.Tests
{
    /// <summary>
    /// J33 (051): the gang firmware view keeps only .dfw files that are intact and made for the selected devices' model.
    /// The view stores accepted files under ~/FirmwareFileStorage (Mono reads HOME once, so it is the real home folder):
    /// the test uses a firmware version no real file has and removes what it adds.
    /// </summary>
    public sealed class GangFirmwareTests : IDisposable
    {
        /// <summary>
        /// 0xFEDC = 65244, so the stored folder is "Stamp - 65244", a version no real file has.
        /// </summary>
        const ushort Version = 0xFEDC;
        static readonly string Storage = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "FirmwareFileStorage");
        /// <summary>
        /// Remembered so Dispose removes the storage folder only if this test created it and left
        /// it empty.
        /// </summary>
        readonly bool _storageExisted = Directory.Exists(Storage);
        readonly string _stored = Path.Combine(Storage, "Stamp - " + Version);
        readonly string _folder = Path.Combine(Path.GetTempPath(), "GangFirmwareTests." + Guid.NewGuid().ToString("N"));
        readonly EventAggregator _events = new EventAggregator();
        readonly CompositionContainer _container;

        public GangFirmwareTests()
        {
            Directory.CreateDirectory(_folder);
            // The view model and its IP formatter come in by type, the firmware providers from
            // their whole assembly.
            _container = new CompositionContainer(new AggregateCatalog(
                new TypeCatalog(typeof(GangFirmwareUpdateViewModel), typeof(Ip4AddressLenientFormatterProvider)),
                new AssemblyCatalog(typeof(BootLoaderVersionValidator).Assembly)));
            _container.ComposeExportedValue<IEventAggregator>(_events);
        }

        public void Dispose()
        {
            _container.Dispose();
            Directory.Delete(_folder, true);
            if (Directory.Exists(_stored))
                Directory.Delete(_stored, true);
            // A storage folder that existed before, or still holds anything, is never deleted.
            if (!_storageExisted && Directory.Exists(Storage) && !Directory.EnumerateFileSystemEntries(Storage).Any())
                Directory.Delete(Storage);
        }

        /// <summary>CRC-16/XMODEM of all bytes before the two-byte trailer.</summary>
        static ushort Crc(IReadOnlyList<byte> data)
        {
            ushort crc = 0;
            foreach (var b in data)
            {
                crc ^= (ushort)(b << 8);
                for (var bit = 0; bit < 8; bit++)
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
            }
            return crc;
        }

        /// <summary>ID, model and version (little-endian), one main image entry, a body, then the CRC.</summary>
        string Dfw(string name, ushort model, bool corrupt = false)
        {
            var bytes = new List<byte>(Encoding.ASCII.GetBytes("NGIN"));
            // unchecked because (byte)Version is a constant conversion that would not compile out
            // of range; Version >> 8 is 0xFE and fits.
            bytes.AddRange(new[] { (byte)model, (byte)(model >> 8), unchecked((byte)Version), (byte)(Version >> 8), (byte)1 });
            bytes.AddRange(Encoding.ASCII.GetBytes("MAI").Concat(new byte[10]));
            bytes.AddRange(Enumerable.Range(0, 40).Select(i => (byte)(i * 7)));
            // The CRC is taken before the flip, so a corrupt file carries the CRC of the intact
            // bytes and fails the check.
            var crc = Crc(bytes);
            if (corrupt)
                bytes[30] ^= 0x01;
            bytes.Add((byte)crc);
            bytes.Add((byte)(crc >> 8));
            var path = Path.Combine(_folder, name);
            File.WriteAllBytes(path, bytes.ToArray());
            return path;
        }

        sealed class Info : IDeviceInfo
        {
            public DeviceArchitecture Architecture => DeviceArchitecture.Stamp;
            public uint DeviceHandle => 1;
            public string DeviceName => "amp";
            public int FirmwareVersion { get; set; }
            public int InputChannelCount => 4;
            public int InterfaceNo => 1;
            public int ReportedInterfaceNo => 1;
            public bool IsAuthenticated => true;
            public bool IsDanteInstalled => false;
            public int ModelNo => 3544;
            public string OemBrandId => "";
            public string OemBrandName => "";
            public string OemModelName => "Amp";
            public int OutputChannelCount => 4;
        }

        /// <summary>A Stamp 3544 with no TCP/IP connection: it sets the model and gets no row.</summary>
        sealed class Device : IDevice
        {
            /// <summary>
            /// Always a Stamp of model 3544; only the firmware version varies.
            /// </summary>
            public Device(int firmware) => DeviceInfo = new Info { FirmwareVersion = firmware };
            public IDeviceInfo DeviceInfo { get; }
            public IConnection Connection => null;
            public IDeviceModelLayout Layout => null;
            public bool IsReady => true;
            public bool IsConnected() => true;
            public bool IsUnavailable => false;
            public bool RequiresFirmwareUpdate => false;
            public WorstAlarmSeverity WorstAlarmSeverity => WorstAlarmSeverity.None;
            public WorstAlarmReason WorstAlarmReason => default;
            public event EventHandler<EventArgs> Ready { add { } remove { } }
            public event EventHandler<EventArgs> Unavailable { add { } remove { } }
            public event EventHandler<EventArgs> Terminated { add { } remove { } }
            public event EventHandler<DeviceDisconnectedEventArgs> DeviceDisconnected { add { } remove { } }
            public event EventHandler<WorstAlarmEventArgs> WorstAlarmEvent { add { } remove { } }
            public void Terminate() { }
            public void CallWhenReady(Action action) => action();
        }

        [Fact]
        public void Only_an_intact_file_for_the_selected_model_is_stored_under_its_architecture_and_version()
        {
            var vm = _container.GetExportedValue<GangFirmwareUpdateViewModel>();
            var key = "Stamp - " + Version;
            // Below 1528 the boot loader check fails.
            _events.GetEvent<MultipleDevicesSelectedEvent>().Publish(new List<IDevice> { new Device(1527) });
            Assert.False(vm.ValidBootLoaderVersion);
            _events.GetEvent<MultipleDevicesSelectedEvent>().Publish(new List<IDevice> { new Device(1580) });
            Assert.True(vm.ValidBootLoaderVersion);
            // With no TCP/IP connection the device sets the model but gets no row.
            Assert.Empty(vm.FilteredDevices);

            // Not a .dfw file at all; rejected like the corrupt file and the one for model 3548.
            File.WriteAllText(Path.Combine(_folder, "notes.txt"), "");
            foreach (var rejected in new[] { Dfw("corrupt.dfw", 3544, corrupt: true), Dfw("other.dfw", 3548), Path.Combine(_folder, "notes.txt") })
            {
                vm.LoadFileCommand.Execute(rejected);
                Assert.False(vm.FirmwareDictionary.ContainsKey(key));
                Assert.True(vm.IsErrorMessage);
                // The message covers only the latest load: count, newline, path.
                Assert.Equal("Skipped 1 files:\n" + rejected, vm.ErrorMessage);
            }
            // Nothing rejected reaches storage.
            Assert.False(Directory.Exists(_stored));

            var good = Dfw("good.dfw", 3544);
            vm.LoadFileCommand.Execute(good);

            // An accepted file clears the earlier error.
            Assert.Equal((false, ""), (vm.IsErrorMessage, vm.ErrorMessage));
            var stored = Assert.Single(vm.FirmwareDictionary[key]);
            // The copy goes under FirmwareFileStorage, in the folder named by architecture and
            // version.
            Assert.Equal(Path.Combine(_stored, "good.dfw"), stored.FileLocation);
            Assert.Equal(File.ReadAllBytes(good), File.ReadAllBytes(stored.FileLocation));
            Assert.Contains(key, vm.FirmwareVersions);

            // After a restart the view reads the stored copy back from its version's folder.
            using (var restarted = new CompositionContainer(_container.Catalog))
            {
                // A new container from the same catalog, with its own aggregator: the view model
                // finds the stored copy by itself.
                restarted.ComposeExportedValue<IEventAggregator>(new EventAggregator());
                var listed = Assert.Single(restarted.GetExportedValue<GangFirmwareUpdateViewModel>().FirmwareDictionary[key]);
                Assert.Equal(stored.FileLocation, listed.FileLocation);
            }
        }
    }
}
