using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using Daltetia.Branding;
using Daltetia.Data;
using Daltetia.FullMode.Module.DdnProviders;
using Daltetia.FullMode.Module.DdnProviders.Exceptions;
using Daltetia.FullMode.Module.Models;
using Daltetia.IO;
using Xunit;
using DeviceInfo = Daltetia.FullMode.Module.Models.DeviceInfo;

namespace Daltetia.Tests
{
    /// <summary>J34 (053): full mode reads a device's .ddn diagnostics file and sums up the health of the connected devices.</summary>
    public sealed class FullModeTests : IDisposable
    {
        readonly string _folder = Path.Combine(Path.GetTempPath(), "FullModeTests." + Guid.NewGuid().ToString("N"));

        public FullModeTests() => Directory.CreateDirectory(_folder);

        public void Dispose() => Directory.Delete(_folder, true);

        /// <summary>Writes the two mapped types under the legacy names the old program serialised them with.</summary>
        sealed class LegacyNames : SerializationBinder
        {
            /// <summary>
            /// Maps the two test types to the old assembly and type names the reader expects. A
            /// null pair keeps the default names for every other type.
            /// </summary>
            public override void BindToName(Type type, out string assemblyName, out string typeName)
            {
                (assemblyName, typeName) = type == typeof(LegacyFileInfo) ? ("SerializeLib", "SerializeLib.sFileInfo")
                    : type == typeof(LegacyMethod) ? ("GarsanixLib", "GarsanixLib.cMethod")
                    : ((string)null, (string)null);
            }

            /// <summary>
            /// Only used for writing; the tests never deserialize through it.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName) => throw new NotSupportedException();
        }

        /// <summary>
        /// Each password character XOR 0xFF, then a 0xFF terminator, then any bytes after it: "ABC"
        /// gives BE BD BC FF.
        /// </summary>
        static byte[] Encrypted(string password, params byte[] after) =>
            password.Select(c => (byte)(c ^ 0xFF)).Concat(new byte[] { 0xFF }).Concat(after).ToArray();

        static byte[] Ascii(string text) => Encoding.ASCII.GetBytes(text);

        /// <summary>Password, file information, object count, then per object its number, method count and (key, method) pairs.</summary>
        string Ddn(string name, object password, object fileInfo, params (int number, (int key, LegacyMethod method)[] methods)[] objects)
        {
            // Every value is a separate BinaryFormatter record, written back to back in the order
            // the reader takes them.
            var path = Path.Combine(_folder, name);
            var bf = new BinaryFormatter { Binder = new LegacyNames() };
            using (var fs = File.Create(path))
            {
                // Written as whatever object is passed, so a test can supply any byte array.
                bf.Serialize(fs, password);
                bf.Serialize(fs, fileInfo);
                bf.Serialize(fs, objects.Length);
                foreach (var (number, methods) in objects)
                {
                    bf.Serialize(fs, number);
                    bf.Serialize(fs, methods.Length);
                    foreach (var (key, method) in methods)
                    {
                        bf.Serialize(fs, key);
                        bf.Serialize(fs, method);
                    }
                }
            }
            return path;
        }

        /// <summary>
        /// uFileVersion 65537 is 0x00010001; FileVersion reads back as 1, its low 16 bits.
        /// </summary>
        static readonly LegacyFileInfo Info = new LegacyFileInfo { uModel = 3544, uPanelType = 2, uFileVersion = 65537, strAppVersion = "4.1", uDeviceVersion = 1580 };

        /// <summary>
        /// Type 1 carries a parameter, type 2 a blob.
        /// </summary>
        static LegacyMethod Param(short value) => new LegacyMethod { param = value, type = 1 };
        static LegacyMethod Blob(string text) => new LegacyMethod { blob = Ascii(text), type = 2 };

        [Fact]
        public void A_ddn_file_reads_back_with_its_password_header_and_methods_keyed_by_the_low_16_bits()
        {
            // The 0xBE after the terminator would decode to 'A', yet the password reads "ABC":
            // reading stops at 0xFF.
            var path = Ddn("amp.ddn", Encrypted("ABC", 0xBE), Info,
                (1, new[] { (7, Blob("Stage left\0junk")), (2, Blob("Stamp44MF")) }),
                (4, new[] { (0x210017, Param(15000)), (28, Param(3)) }),
                (77, new[] { (1, Param(1)) }));

            var data = new DdnFileReader().Read(path);

            Assert.Equal("ABC", data.Password);
            Assert.Equal((3544, (ushort)2, (ushort)1, "4.1", 1580), (data.ModelNumber, data.PanelType, data.FileVersion, data.AppVersion, data.DeviceVersion));
            // Key 0x210017 is kept as 23, its low 16 bits (0x0017); 28 stays 28.
            Assert.Equal(new[] { 23, 28 }, data.Objects[4].Methods.Keys.OrderBy(k => k));
            Assert.Equal((short)15000, data.GetMethod(4, 23).Parameter);
            // The name stops at the first NUL, so "junk" is dropped.
            Assert.Equal("Stage left", data.GetDeviceName());
            Assert.Equal("Stamp44MF", data.GetModelName());
            // Three objects with 2 + 2 + 1 methods.
            Assert.Equal((3, 5), (data.ObjectCount, data.TotalMethodCount));
            Assert.Equal(4, new DdnToEntityConverter().Convert(data).Count);
        }

        static DdnMethod Method(int mindex, short parameter = 0, string blob = null) =>
            new DdnMethod { Mindex = mindex, Parameter = parameter, Blob = blob == null ? null : Ascii(blob) };

        static DdnObject Object(int number, params DdnMethod[] methods) =>
            new DdnObject { ObjectNumber = number, Methods = methods.ToDictionary(m => m.Mindex) };

        [Fact]
        public void Ddn_objects_convert_to_the_entities_of_their_object_and_method_and_unknown_ones_are_dropped()
        {
            // Object 5 has no methods at all, and method 99 and object 77 map to no entity;
            // conversion must skip all three.
            var data = new DdnFileData
            {
                ModelNumber = 3544,
                Objects = new[]
                {
                    Object(1, Method(7, blob: "Stage left\0junk"), Method(2, blob: "Stamp44MF"), Method(19, -3)),
                    Object(4, Method(23, 15000), Method(28, 3), Method(99, 1)),
                    Object(9, Method(16, 6)),
                    Object(77, Method(1, 1)),
                    new DdnObject { ObjectNumber = 5, Methods = null },
                }.ToDictionary(o => o.ObjectNumber),
            };

            var entities = new DdnToEntityConverter().Convert(data);

            Assert.Equal(6, entities.Count);
            var heatsink = entities.OfType<HeatsinkTemperature>().Single();
            // The raw parameter 15000 comes out as 75.0 and keeps its object number 4.
            Assert.Equal((75.0, 4u), (heatsink.Value, heatsink.ObjectNumber));
            Assert.Equal(3, entities.OfType<HeatsinkTemperatureCounter>().Single().Value);
            Assert.Equal(6, entities.OfType<BrownOutCounter>().Single().Value);
            Assert.True(entities.OfType<DevSecure>().Single().Value);
            Assert.Equal("Stage left", entities.OfType<DevName>().Single().Value);
            Assert.Equal(("Stage left", "Stamp44MF"), (data.GetDeviceName(), data.GetModelName()));
            // With no objects the names fall back to "Unknown Device" and "Model " plus the model
            // number.
            Assert.Equal(("Unknown Device", "Model 3544"), (new DdnFileData { ModelNumber = 3544 }.GetDeviceName(), new DdnFileData { ModelNumber = 3544 }.GetModelName()));
            Assert.Throws<ArgumentNullException>(() => new DdnToEntityConverter().Convert(null));
        }

        [Fact]
        public void A_missing_path_or_file_and_a_malformed_file_are_refused()
        {
            var reader = new DdnFileReader();
            Assert.Throws<ArgumentNullException>(() => reader.Read(null));
            // A blank path counts as missing and throws the same as null.
            Assert.Throws<ArgumentNullException>(() => reader.Read(" "));
            Assert.Throws<FileNotFoundException>(() => reader.Read(Path.Combine(_folder, "absent.ddn")));

            // A 257-byte password is refused and its length recorded in Data; the file has no
            // objects.
            var longPassword = Assert.Throws<DdnFileException>(() => reader.Read(Ddn("pw.ddn", new byte[257], Info)));
            Assert.Equal(257, longPassword.Data["PasswordLength"]);

            // A header of the wrong type fails deserialization. The SerializationException is kept
            // as the inner exception and the file name recorded in Data.
            var foreign = Assert.Throws<DdnFileException>(() => reader.Read(Ddn("foreign.ddn", new byte[0], new Version(1, 2))));
            Assert.IsType<SerializationException>(foreign.InnerException);
            Assert.Equal("foreign.ddn", foreign.Data["FilePath"]);

        }

        sealed class Info4 : IDeviceInfo
        {
            public DeviceArchitecture Architecture => DeviceArchitecture.Stamp;
            public uint DeviceHandle { get; set; }
            public string DeviceName => "amp";
            public int FirmwareVersion => 1580;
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

        sealed class Layout : IDeviceModelLayout
        {
            public IInterfaceInfo InterfaceInfo => null;
            public IReadOnlyList<IPhysicalInputChannelModel> PhysicalInputChannels => new IPhysicalInputChannelModel[0];
            public IReadOnlyList<IInputChannel> InputChannels => new IInputChannel[0];
            public IReadOnlyList<IOutputDspModel> OutputDsps => new IOutputDspModel[0];
            public IReadOnlyList<EntityBase> UncategorizedEntities => AllEntities;
            public IReadOnlyList<EntityBase> AllEntities { get; set; }
            public IReadOnlyList<IDevicePreset> Presets => new IDevicePreset[0];
            public DevName DeviceName => null;
            public DeviceIdRackLocation RackLocation => null;
            public DeviceIdRackPosition RackPosition => null;
        }

        /// <summary>A connected device with no connection: its readings come from its layout.</summary>
        sealed class Device : IDevice
        {
            /// <summary>
            /// The device's readings are given as its layout's entities; it has no connection.
            /// </summary>
            public Device(uint handle, params EntityBase[] entities)
            {
                DeviceInfo = new Info4 { DeviceHandle = handle };
                Layout = new Layout { AllEntities = entities };
            }
            public IDeviceInfo DeviceInfo { get; }
            public IConnection Connection => null;
            public IDeviceModelLayout Layout { get; }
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

        sealed class NoPassword : IOemPasswordFetchProvider
        {
            public event EventHandler<OemPasswordReceivedEventArgs> PasswordReceived { add { } remove { } }
            public void Fetch(IConnection connection) { }
        }

        /// <summary>
        /// DeviceInfo gets a password fetch factory whose provider never raises PasswordReceived;
        /// its other dependencies are null.
        /// </summary>
        static DeviceInfo Live(uint handle, params EntityBase[] entities) => new DeviceInfo(new Device(handle, entities), null, null, null,
            new ExportFactory<IOemPasswordFetchProvider>(() => Tuple.Create<IOemPasswordFetchProvider, Action>(new NoPassword(), () => { })), null, null);

        static HeatsinkTemperature Heatsink(double celsius) => new HeatsinkTemperature { Value = celsius };

        [Fact]
        public void Health_summary_counts_connected_devices_above_85C_or_10_events_critical_and_above_70C_or_5_brownouts_warning()
        {
            var summary = new DeviceHealthSummary();

            // Limits are strict: device 1 (90 °C) and device 4 (11 events) are critical. Device 2
            // (85 °C, above 70) and device 5 (6 brownouts) warn. Device 3 at 70 °C is healthy.
            summary.UpdateFromDevices(new[]
            {
                Live(1, Heatsink(90)),
                Live(2, Heatsink(85)),
                Live(3, Heatsink(70), new DspTemperature { Value = 60 }),
                Live(4, new HeatsinkTemperatureCounter { Value = 11 }),
                Live(5, new BrownOutCounter { Value = 6 }),
            });

            Assert.Equal((5, 2, 2, 1), (summary.TotalDevices, summary.CriticalDevices, summary.WarningDevices, summary.HealthyDevices));
            Assert.Equal(("Critical", "#FFD32F2F"), (summary.OverallStatus, summary.StatusColor));
            // Counters add up across devices.
            Assert.Equal((11, 6), (summary.TotalOverTempEvents, summary.TotalBrownoutEvents));
            // The DSP average is over the one device that has a DSP reading.
            Assert.Equal((90.0, 60.0), (summary.MaxHeatsinkTemp, summary.AvgDspTemp));
            // Only devices with a heatsink reading count: (90 + 85 + 70) / 3 ≈ 81.67.
            Assert.Equal(245.0 / 3, summary.AvgHeatsinkTemp, 9);

            // A new update replaces the old figures: 85 °C warns, 70 °C is healthy.
            summary.UpdateFromDevices(new[] { Live(2, Heatsink(85)), Live(3, Heatsink(70)) });
            Assert.Equal(("Warning", 1, 1), (summary.OverallStatus, summary.WarningDevices, summary.HealthyDevices));

            // An empty list gives "No Devices" and zeroed figures.
            summary.UpdateFromDevices(new DeviceInfo[0]);
            Assert.Equal(("No Devices", 0, 0, 0.0), (summary.OverallStatus, summary.TotalDevices, summary.WarningDevices, summary.MaxHeatsinkTemp));
        }
    }
}
