using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Threading;
using Daltetia.Data;
using Daltetia.Devices.Explorer.Module.Commands;
using Daltetia.Devices.Explorer.Module.Providers;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.Events;
using Daltetia.Host.Infrastructure.IoC;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.IO;
using Daltetia.ModuleConfig;
using Daltetia.ModuleConfig.Providers;
using Daltetia.ModulePreset.Infrastructure;
using Daltetia.Security;
using Daltetia.Session;
using Daltetia.UserModulePreset.Features.Module.DevicePresets;
using Daltetia.UserModulePreset.Features.Module.Providers;
using Daltetia.UserModulePreset.Features.Module.ViewModel;
using Prism.Events;
using Prism.Regions;
using Xunit;

namespace Daltetia.Tests
{
    /// <summary>
    /// A new preset from scratch (023's factory on the OEM model of 4 inputs and 8 outputs, 3548/2) added to a user library by
    /// 017's command, the library toolbars, and a virtual 3548/2's device memory copied into a user library (017), in the
    /// Host's catalogs with the shipped data.
    /// </summary>
    [Collection(DeviceSupervisionCollection.Name)]
    public sealed class NewPresetTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "daltetia-newpreset-" + Guid.NewGuid().ToString("N"));

        public NewPresetTests() => Directory.CreateDirectory(_dir);

        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>The Host's catalogs after its security and session start, with the library and session folders in the test's folder.</summary>
        CompositionContainer Host()
        {
            var container = new CompositionContainer(new AggregateCatalog(
                HostCatalog.Create(typeof(DriveModuleLibraryFoldersProvider).FullName, typeof(Daltetia.Session.Providers.SessionDatabaseInfo).FullName),
                new TypeCatalog(typeof(PresetLibraryTests.TestFolders), typeof(SessionStateTests.SessionFolderPart))),
                CompositionOptions.DisableSilentRejection | CompositionOptions.IsThreadSafe);
            container.ComposeExportedValue<IEventAggregator>(new EventAggregator());
            container.ComposeExportedValue<IRegionManager>(new RegionManager());
            container.ComposeExportedValue("test.library.root", _dir);
            container.ComposeExportedValue(SessionStateTests.FolderContract, _dir);
            container.GetExportedValue<Daltetia.Security.BootstrapProvider>().Execute();
            container.GetExportedValue<IBootstrapProvider>().Execute();
            return container;
        }

        /// <summary>The imports of <paramref name="part"/> that do not compose (by contract's last name).</summary>
        static IEnumerable<string> Uncomposed(CompositionContainer container, Type part) =>
            new TypeCatalog(part).Parts.Single().ImportDefinitions
                .Where(i => Record.Exception(() => container.GetExports(i).ToList().ForEach(e => _ = e.Value)) != null)
                .Select(i => i.ContractName.Split('.').Last());

        static IUserDriveModulePresetLibraryProvider Reopen(CompositionContainer container, IUserDriveModulePresetLibraryProvider library)
        {
            var path = ((IDriveModulePresetLibraryConnection)library).FilePath;
            library.DisposeOf();
            Assert.True(container.GetExportedValue<IDriveModulePresetLibraryConnectionFactoryProvider>().TryOpen(path, out var reopened));
            return (IUserDriveModulePresetLibraryProvider)reopened;
        }

        [Fact]
        public void New_presets_have_the_outputs_asked_for_and_one_added_to_a_user_library_reads_back_after_reopening()
        {
            using (var container = Host())
            {
                var factory = container.GetExportedValue<INewDriveModuleLibraryPresetFactory>();
                Assert.Equal((1, 8), (factory.Create("Top", 1).OutputChannels.Count, factory.Create("Top", 8).OutputChannels.Count));

                var library = container.GetExportedValue<ICreateUserDriveModulePresetLibraryProvider>().Create("Mine");
                var root = library.FetchFolderTree();
                var add = container.GetExportedValue<AddNewPresetCommand>();
                add.TargetFolder = root;
                add.Execute(new AddModuleConfigItem(8));
                Assert.True(SpinWait.SpinUntil(() => root.SubItems.OfType<DriveModulePresetInfo>().Any(), 10000), "no preset added");
                ((IDriveModulePresetLibraryAmendable)library).Update(root);   // as the library view's autosave does

                var reopened = Reopen(container, library);
                var info = (DriveModulePresetInfo)reopened.FetchFolderTree().SubItems.Single();
                Assert.Equal((8, 8), (info.OutputCount, reopened.FetchById(info.Id).OutputChannels.Count));
                reopened.DisposeOf();

                // The library toolbars: every import composes but those needing WPF, which Mono lacks (file dialogs, the
                // paste's drop provider, the background tasks view).
                Assert.Equal(new[] { "PasteRepositoryCommand", "UserImportPresetLibraryCommand", "ConvertToOemRepoCommand", "UserExportPresetLibraryCommand" },
                    Uncomposed(container, typeof(RepositoryToolbarViewModel)));
                Assert.Equal(new[] { "OemExportPresetLibraryCommand", "PasteRepositoryCommand" },
                    Uncomposed(container, typeof(Daltetia.OemModulePreset.Features.Module.ViewModel.RepositoryToolbarViewModel)));
            }
        }

        [Fact]
        public void A_new_preset_goes_into_the_folder_it_was_added_to_when_another_library_is_selected_meanwhile()
        {
            using (var container = Host())
            {
                var create = container.GetExportedValue<ICreateUserDriveModulePresetLibraryProvider>();
                var first = create.Create("First");
                var second = create.Create("Second");
                var firstRoot = first.FetchFolderTree();
                var secondRoot = second.FetchFolderTree();
                var add = container.GetExportedValue<AddNewPresetCommand>();

                // The user adds a preset to the first library, then selects the second while the preset is being built.
                add.TargetFolder = firstRoot;
                add.Execute(new AddModuleConfigItem(8));
                add.TargetFolder = secondRoot;

                Assert.True(SpinWait.SpinUntil(() => firstRoot.SubItems.Concat(secondRoot.SubItems).OfType<DriveModulePresetInfo>().Any(), 10000), "no preset added");
                var info = Assert.Single(firstRoot.SubItems.OfType<DriveModulePresetInfo>());
                Assert.Empty(secondRoot.SubItems.OfType<DriveModulePresetInfo>());
                Assert.Equal(8, first.FetchById(info.Id).OutputChannels.Count);
                first.DisposeOf();
                second.DisposeOf();
            }
        }

        /// <summary>
        /// Runs <paramref name="job"/> on a virtual 3548/2 inserted by 029's command, after
        /// start-up has started the discovery services and the drive modules observer.
        /// </summary>
        void OnVirtual3548(Action<CompositionContainer, IDevice, IModulesObserver> job)
        {
            using (var container = Host())
            {
                var modules = container.GetExportedValue<DriveModulesObserverProvider>();
                IDevice device = null;
                try
                {
                    // Start-up's order: the discovery services start (the availability they then report needs WPF), then the observer.
                    StartupTests.PlaceNativeLink();
                    StartupTests.NeedsWpf(() => container.GetExportedValue<IStartDeviceDiscoveryServicesExecutor>().Execute());
                    modules.Start();
                    var found = new ManualResetEventSlim();
                    container.GetExportedValue<AttachedDeviceSupervisors>().Virtual.NewDeviceFound += (s, e) => { device = e.Device; found.Set(); };
                    // As the flyout's insert: 029's list for the current brand, then its command.
                    var entry = container.GetExportedValue<VirtualDevicesFactory>().FetchAll(CurrentBrandPrincipal.CurrentBrand.Id).Single(v => v.ModelNumber == 3548);
                    container.GetExportedValue<InsertVirtualDeviceCommand>().Execute(entry);
                    Assert.True(found.Wait(10000), "no NewDeviceFound");
                    Assert.True(SpinWait.SpinUntil(() => modules.Virtual.ActiveModules.Count() == 4, 10000), "no 4 active modules");
                    job(container, device, modules.Virtual);
                }
                finally
                {
                    // As the Host's exit: the observer goes first (a module removed while it runs is announced through WPF).
                    modules.Dispose();
                    device?.Terminate();
                    SpinWait.SpinUntil(() => !container.GetExportedValue<AttachedDeviceSupervisors>().AnyDevices, 10000);
                    (container.GetExportedValue<IGroupSessionInfoProvider>() as IDisposable)?.Dispose();
                }
            }
        }

        static InputGain Input1Gain(IDevice device) => device.Layout.AllEntities.OfType<InputGain>().First(e => e.ObjectNumber == 10 && e.LayerNumber == 0);

        [Fact]
        public void A_virtual_3548s_input_1_module_saved_to_a_user_library_reads_back_with_its_gain_and_2_outputs()
        {
            OnVirtual3548((container, device, modules) =>
            {
                // Output k is routed from input (k + 1) / 2.
                Assert.Equal(new[] { "1:1,2", "2:3,4", "3:5,6", "4:7,8" }, modules.ActiveModules
                    .Select(m => m.Input.ChannelNo + ":" + string.Join(",", m.Outputs.Select(o => o.ChannelNo).OrderBy(n => n))).OrderBy(n => n));
                Input1Gain(device).Value = -3.5;

                // As the save branch of 017's apply dialog hands a selected module on.
                var library = container.GetExportedValue<ICreateUserDriveModulePresetLibraryProvider>().Create("Mine");
                var root = library.FetchFolderTree();
                var module = modules.ActiveModules.Single(m => m.Input.ChannelNo == 1);
                container.GetExportedValue<CopyDriveModule2FolderLevelProvider>().Apply(new DriveModuleDragDropPayload(module) { ActualName = " Stage L main " }, root);
                ((IDriveModulePresetLibraryAmendable)library).Update(root);

                var reopened = Reopen(container, library);
                var info = (DriveModulePresetInfo)reopened.FetchFolderTree().SubItems.Single();
                var back = reopened.FetchById(info.Id);
                Assert.Equal(("Stage L main", 2, -3.5), (info.Name, back.OutputChannels.Count, back.InputChannel.Gain));
                reopened.DisposeOf();
            });
        }

        [Fact]
        public void A_library_preset_loads_onto_a_virtual_3548s_module_of_as_many_outputs_and_is_refused_by_others()
        {
            OnVirtual3548((container, device, modules) =>
            {
                var module = modules.ActiveModules.Single(m => m.Input.ChannelNo == 1);
                var library = container.GetExportedValue<ICreateUserDriveModulePresetLibraryProvider>().Create("Mine");
                var factory = container.GetExportedValue<INewDriveModuleLibraryPresetFactory>();
                IDriveModuleLibraryPreset Stored(NewDriveModuleLibraryPreset preset) =>
                    ((IProvisionalPresetRepositoryProvider)library).FetchCurrent(((IDriveModulePresetLibraryAmendable)library).Insert(preset).Id);

                // As the load branch of 017's apply dialog runs a selected module, with a preset stored from this brand's module.
                var two = factory.Create(module);
                two.InputChannel.Gain = -7;
                var stored = Stored(two);
                Assert.True(module.CanApply(stored, out var reason), reason.ToString());
                var configurator = container.GetExportedValue<DriveModuleModelConfigurator>();
                var model = (SupportedModelTypes)device.DeviceInfo.ModelNo;
                Assert.True(string.IsNullOrWhiteSpace(configurator.Validate(stored, module, model)));
                configurator.Apply(stored, module, model, false);
                Assert.Equal(-7.0, Input1Gain(device).Value);

                Assert.False(module.CanApply(Stored(factory.Create("Top", 8)), out reason));
                Assert.Equal(DriveModulePresetApplicationReason.OutputChannelsMismatched, reason);
                library.DisposeOf();
            });
        }

        [Fact]
        public void A_virtual_3548s_device_memory_preset_is_stored_in_a_user_library_and_reads_back()
        {
            OnVirtual3548((container, device, modules) =>
            {
                // The first memory slot takes a 4-output library preset as 017's memory apply writes it; the second stays empty.
                var create = container.GetExportedValue<ICreateUserDriveModulePresetLibraryProvider>();
                var source = create.Create("Source");
                var top = container.GetExportedValue<INewDriveModuleLibraryPresetFactory>().Create("Top", 4);
                top.InputChannel.Gain = -6;
                var stored = source.FetchById(((IDriveModulePresetLibraryAmendable)source).Insert(top).Id);
                var slots = device.Layout.Presets.Select(p => new DevicePresetName(p)).ToList();
                slots[0].SetPresetData(container.GetExportedValue<IPresetBuilder>().Build(device.DeviceInfo, () => stored, true));
                slots[0].PresetName = "Top";
                slots[0].SetModuleType(4);
                source.DisposeOf();

                // The slots copied into a device folder of a new library, as 017's memory apply does.
                var library = create.Create("Mine");
                var root = library.FetchFolderTree();
                var folder = root.AddFolder("Stage L", true);
                folder.IsDeviceFolder = true;
                var copy = container.GetExportedValue<CopyDevicePreset2FolderLevelProvider>();
                CopyDevicePreset2FolderResult result = null;
                copy.CompleteDevice += (s, r) => result = r;
                copy.Apply(slots.Select(d => new DeviceDragDropPreset
                {
                    Name = d.PresetName, LockedFlag = d.LockedFlag, SlotNumber = d.SlotNumber, PresetData = d.GetPresetData(), PresetComponentNameIndices = d.PresetComponentNameIndices
                }).ToList(), device, folder, CancellationToken.None);
                ((IDriveModulePresetLibraryAmendable)library).Update(root);

                // The stored preset's folder entry is added through the WPF dispatcher, which Mono lacks: that step alone fails.
                var failure = Assert.Single(result.Exceptions);
                Assert.Contains("PresentationFramework", failure.InnerException.Message);
                var reopened = Reopen(container, library);
                var empty = (DriveModulePresetInfo)reopened.FetchFolderTree().SubItems.OfType<Folder>().Single().SubItems.Single();
                Assert.Equal(2, empty.SlotNumber);
                // The device's preset is the first one stored in the new library.
                var back = reopened.FetchById(1);
                Assert.Equal((4, -6.0), (back.OutputChannels.Count, back.InputChannel.Gain));
                reopened.DisposeOf();
            });
        }
    }
}
