using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Text;
using Daltetia.Branding;
using Daltetia.Data;
using Daltetia.Diagnostics;
using Daltetia.Firmware.Update;
using Daltetia.Firmware.Update.Providers;
using Daltetia.IO;
using Prism.Events;
using Xunit;

namespace Daltetia.Tests
{
    /// <summary>
    /// J33 firmware: .dfw files are read and checked by the providers the Host composes. The FTP steps
    /// (BootLoaderVersionValidator.IsValid by address, FirmwareFileUploader) need a device's FTP server on port 21 and are not tested.
    /// </summary>
    public class FirmwareUpdateTests : IDisposable
    {
        readonly EventAggregator _events = new EventAggregator();
        readonly List<LogInformation> _logged = new List<LogInformation>();
        readonly CompositionContainer _container;
        readonly string _folder = Path.Combine(Path.GetTempPath(), "FirmwareUpdateTests." + Guid.NewGuid().ToString("N"));

        public FirmwareUpdateTests()
        {
            // The whole firmware assembly is composed; only the event aggregator comes from
            // outside.
            _container = new CompositionContainer(new AssemblyCatalog(typeof(BootLoaderVersionValidator).Assembly));
            _container.ComposeExportedValue<IEventAggregator>(_events);
            // Collects what the providers log as information, to check when the reader logs and
            // when it does not.
            _events.GetEvent<InsertInfoEvent>().Subscribe(_logged.Add);
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            _container.Dispose();
            Directory.Delete(_folder, true);
        }

        /// <summary>CRC-16/XMODEM: polynomial 0x1021, MSB first, starting from 0.</summary>
        static ushort Crc(byte[] data, int length)
        {
            // XMODEM starts from 0, not 0xFFFF.
            ushort crc = 0;
            for (var i = 0; i < length; i++)
            {
                // Each byte enters the high half of the register, so bits are taken MSB first.
                crc ^= (ushort)(data[i] << 8);
                for (var bit = 0; bit < 8; bit++)
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
            }
            return crc;
        }

        /// <summary>ID, model and version (little-endian), image count, 13-byte image entries, a body, then the CRC of all before it.</summary>
        string Dfw(string name, string id, ushort model, params string[] imageTypes)
        {
            var bytes = new List<byte>(Encoding.ASCII.GetBytes(id));
            // Model low byte first, then the version bytes 0x2C, 0x06, which read little-endian as
            // 0x062C = 1580, then the one-byte image count.
            bytes.AddRange(new[] { (byte)model, (byte)(model >> 8), (byte)0x2C, (byte)0x06, (byte)imageTypes.Length });
            foreach (var type in imageTypes)
                bytes.AddRange(Encoding.ASCII.GetBytes(type).Concat(new byte[10]));
            bytes.AddRange(Enumerable.Range(0, 40).Select(i => (byte)(i * 7)));
            // The CRC covers everything written so far and is appended low byte first. With two
            // images the file is 4 + 5 + 26 + 40 + 2 = 77 bytes.
            var crc = Crc(bytes.ToArray(), bytes.Count);
            bytes.Add((byte)crc);
            bytes.Add((byte)(crc >> 8));
            var path = Path.Combine(_folder, name);
            File.WriteAllBytes(path, bytes.ToArray());
            return path;
        }

        [Fact]
        public void A_good_file_reads_with_its_model_version_and_architecture_and_is_valid_only_for_its_model_and_unaltered()
        {
            var reader = _container.GetExportedValue<IFirmwareFileReader>();
            var validation = _container.GetExportedValue<IFirmwareFileValidation>();
            var path = Dfw("amp.dfw", "NGIN", 3544, "BLD", "MAI");

            var file = reader.ReadFile(path);

            Assert.True(file.IsSuccess, file.ErrorMessage);
            Assert.Equal((ushort)3544, file.FirmwareModel);
            Assert.Equal((ushort)1580, file.MainFirmwareVersion);
            Assert.Equal((ushort)2, file.ImageCount);
            Assert.Equal(DeviceArchitecture.Stamp, file.DeviceArchitecture);
            Assert.Equal(("amp.dfw", path), (file.FileName, file.FileLocation));
            Assert.True(validation.IsValid(file, 3544));
            Assert.False(validation.IsValid(file, 3548));

            var bytes = File.ReadAllBytes(path);
            // Byte 40 is in the body (bytes 35 to 74 with two images), so the header still reads
            // but the CRC no longer matches.
            bytes[40] ^= 0x01;
            File.WriteAllBytes(path, bytes);
            var altered = reader.ReadFile(path);
            // Reading does not check the CRC; only the validation does.
            Assert.True(altered.IsSuccess);
            Assert.False(validation.IsValid(altered, 3544));
            // Neither the good nor the altered file logs anything.
            Assert.Empty(_logged);
        }

        [Fact]
        public void A_file_with_another_id_no_main_image_an_unknown_model_or_no_file_is_not_read()
        {
            var reader = _container.GetExportedValue<IFirmwareFileReader>();

            Assert.False(reader.ReadFile(Dfw("id.dfw", "NGXX", 3544, "MAI")).IsSuccess);

            var noMain = reader.ReadFile(Dfw("nomain.dfw", "NGIN", 4010, "BLD"));
            Assert.False(noMain.IsSuccess);
            Assert.Contains("main image", noMain.ErrorMessage);

            // Cleared so only the unknown model's message is counted.
            _logged.Clear();
            var unknown = reader.ReadFile(Dfw("unknown.dfw", "NGIN", 1234, "MAI"));
            Assert.False(unknown.IsSuccess);
            Assert.Contains("unknown.dfw", unknown.ErrorMessage);
            // The error names the file; the logged details name the model.
            Assert.Contains("1234", Assert.Single(_logged).Details);

            // A missing file gives an unsuccessful result rather than an exception.
            Assert.False(reader.ReadFile(Path.Combine(_folder, "absent.dfw")).IsSuccess);
        }

        sealed class Info : IDeviceInfo
        {
            public DeviceArchitecture Architecture { get; set; }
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
            public string OemModelName => "";
            public int OutputChannelCount => 4;
        }

        /// <summary>A device with no TCP/IP connection: only its information is read.</summary>
        sealed class Device : IDevice
        {
            /// <summary>
            /// Connection stays null, so anything that needs the device's TCP/IP connection fails.
            /// </summary>
            public Device(DeviceArchitecture architecture, int firmware) =>
                DeviceInfo = new Info { Architecture = architecture, FirmwareVersion = firmware };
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
        public void Boot_loader_check_is_skipped_for_non_handhelds_and_handhelds_above_1527_and_otherwise_needs_a_tcpip_connection()
        {
            var validator = _container.GetExportedValue<IBootLoaderVersionValidator>();

            // Non-Stamp devices pass at any version; for Stamp the minimum is 1528.
            Assert.True(validator.HasMinimumFirmwareVersion(new Device(DeviceArchitecture.Asc, 100)));
            Assert.True(validator.HasMinimumFirmwareVersion(new Device(DeviceArchitecture.Stamp, 1528)));
            Assert.False(validator.HasMinimumFirmwareVersion(new Device(DeviceArchitecture.Stamp, 1527)));

            // At 1528 IsValid returns true without the connection.
            Assert.True(validator.IsValid(new Device(DeviceArchitecture.Stamp, 1528)));
            // At 1527 IsValid goes on to the device's TCP/IP connection, which this device lacks,
            // and throws.
            Assert.Throws<InvalidCastException>(() => validator.IsValid(new Device(DeviceArchitecture.Stamp, 1527)));
        }
    }
}
