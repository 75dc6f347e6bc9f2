using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Threading;
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.IO;
using Daltetia.ModuleConfig;
using Daltetia.ModuleConfig.Providers;
using Daltetia.ModulePreset.Explorer.Module.DevicePresets;
using Daltetia.ModulePreset.Infrastructure;
using Prism.Events;
using Xunit;

namespace Daltetia.Tests
{
    /// <summary>
    /// A library preset onto a device's memory slot (009): the Host's catalogs build a virtual 3548/2 and a new 2-output
    /// library preset, and 009's PresetBuilder turns it into the device preset that the slot's ProgData takes, through 033's
    /// shipped preset members for that model.
    /// </summary>
    [Collection(DeviceSupervisionCollection.Name)]
    public sealed class DevicePresetTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "daltetia-dpreset-" + Guid.NewGuid().ToString("N"));
        readonly CompositionContainer _container;
        readonly EventAggregator _events = new EventAggregator();
        readonly IDeviceSupervisorProvider _supervisor;

        public DevicePresetTests()
        {
            _container = new CompositionContainer(new AggregateCatalog(
                HostCatalog.Create(typeof(DriveModuleLibraryFoldersProvider).FullName, "Daltetia.Session.Providers.SessionDatabaseInfo"),
                new TypeCatalog(typeof(PresetLibraryTests.TestFolders), typeof(SessionStateTests.SessionFolderPart))), true);
            _container.ComposeExportedValue<IEventAggregator>(_events);
            _container.ComposeExportedValue("test.library.root", _dir);
            _container.ComposeExportedValue(SessionStateTests.FolderContract, _dir);
            _container.GetExportedValue<Daltetia.Session.IBootstrapProvider>().Execute();
            _supervisor = _container.GetExports<IDeviceSupervisorProvider, IDeviceSupervisorProviderMetaData>()
                .Single(s => s.Metadata.IsVirtual && s.Metadata.Name == "virtual.device.supervisor.1").Value;
            _supervisor.Start();
        }

        public void Dispose()
        {
            foreach (var device in _supervisor.DevicesCopy)
                device.Terminate();
            SpinWait.SpinUntil(() => !_supervisor.AnyDevices, 10000);
            (_container.GetExportedValue<Daltetia.Session.IGroupSessionInfoProvider>() as IDisposable)?.Dispose();
            _container.Dispose();
            if (Directory.Exists(_dir))
                Directory.Delete(_dir, true);
        }

        [Fact]
        public void A_two_output_library_preset_built_for_a_virtual_3548_lands_in_its_first_slot()
        {
            IDevice device = null;
            var found = new ManualResetEventSlim();
            _supervisor.NewDeviceFound += (s, e) => { device = e.Device; found.Set(); };
            _events.GetEvent<CreateVirtualDeviceInRackEvent>().Publish(new NewRackedVirtualDeviceInfo
            {
                ModelNo = 3548, InterfaceNo = 2, DeviceName = "Stage L", OemModelName = "V", RackLocation = "03", RackPosition = "01"
            });
            Assert.True(found.Wait(10000), "no NewDeviceFound");

            // A new 2-output preset stored in a user library, dragged from there as 017's FolderViewModel does.
            var preset = _container.GetExportedValue<INewDriveModuleLibraryPresetFactory>().Create("Top", 2);
            preset.InputChannel.Gain = -6;
            var library = _container.GetExportedValue<ICreateUserDriveModulePresetLibraryProvider>().Create("Mine");
            var stored = ((IDriveModulePresetLibraryAmendable)library).Insert(preset);
            var built = _container.GetExportedValue<IPresetBuilder>().Build(device, new PresetDragDropDataObject(null, () => library.FetchById(stored.Id), "Top", 2, 0));
            library.DisposeOf();

            // What DevicePresetName.SetPresetData does on a drop (its drop handler needs WPF, which Mono lacks).
            var slot = device.Layout.Presets[0].Items.OfType<ProgData>().Single();
            slot.Value = built;

            // The slot holds a 2-output device preset whose input path carries the input gain (-6 dB, in 0.005 dB steps).
            var parsed = _container.GetExportedValue<IDevicePresetParser>().Parse(slot.Value);
            Assert.Equal(2, parsed.OutputCount);
            Assert.Equal((short)-1200, parsed.Items.Single(i => i.ObjectNumber == 10 && i.MethodNumber == 1).Value);
            // Every value reads back onto one of the device's own entities (the output paths too), names as blobs.
            Assert.All(parsed.Items, i => Assert.Contains(device.Layout.AllEntities, e => e.ObjectNumber == i.ObjectNumber && e.MethodNumber == i.MethodNumber));
            Assert.Equal(2, parsed.Items.Count(i => i.Value is byte[] && i.ObjectNumber != 10));
        }
    }
}
