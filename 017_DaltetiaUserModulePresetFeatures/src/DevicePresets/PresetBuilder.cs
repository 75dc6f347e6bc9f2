/*
 * Produces a device preset as bytes without a real device. Build first constructs a MockDevice
 * layout for the given model and interface and runs the entity initialiser on it. It then loads
 * the library preset and reshapes a DriveModule's outputs to match the preset's output count.
 * Finally it lets the first policy that supports the model apply the preset, and the preset
 * factory turns the module and the parse metadata into the result. Every collaborator is created
 * from a MEF ExportFactory per call and disposed when its using block ends.
 */
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.IoC;
using Daltetia.Host.Infrastructure.Policies;
using Daltetia.ModuleConfig;
using Daltetia.IO;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Daltetia.UserModulePreset.Features.Module.DevicePresets
{
    /// <summary>
    /// NonShared, so each import gets its own builder; the collaborators themselves are still
    /// created fresh inside every Build call.
    /// </summary>
    [Export(typeof(IPresetBuilder))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class PresetBuilder : IPresetBuilder
    {
        /// <summary>
        /// All policy exports, each with metadata; Build uses the first one whose SupportedModels
        /// list contains the device's model.
        /// </summary>
        private readonly IEnumerable<ExportFactory<IDriveModulePresetPolicy, IPresetPolicyFeatureMetadata>> _presetPolicies;
        private readonly ExportFactory<IDevicePresetFactory> _devicePresetFactory;
        private readonly ExportFactory<IDeviceModelFactory> _deviceModelFactory;
        private readonly ExportFactory<IDevicePresetParseMetadataProvider> _devicePresetMetadataProvider;
        private readonly ExportFactory<IInitialiseDeviceEntityProvider> _initializerProvider;

        [ImportingConstructor]
        public PresetBuilder([ImportMany] IEnumerable<ExportFactory<IDriveModulePresetPolicy, IPresetPolicyFeatureMetadata>> presetPolicies,
            ExportFactory<IDevicePresetFactory> devicePresetFactory,
            ExportFactory<IDeviceModelFactory> deviceModelFactory,
            ExportFactory<IDevicePresetParseMetadataProvider> devicePresetMetadataProvider,
            ExportFactory<IInitialiseDeviceEntityProvider> initializerProvider)
        {
            _presetPolicies = presetPolicies;
            _devicePresetFactory = devicePresetFactory;
            _deviceModelFactory = deviceModelFactory;
            _devicePresetMetadataProvider = devicePresetMetadataProvider;
            _initializerProvider = initializerProvider;
        }

        public byte[] Build(IDeviceInfo deviceInfo, Func<IDriveModuleLibraryPreset> presetLoader, bool isForDeviceMemory)
        {
            MockDevice device = new MockDevice();
            using (var factory = _deviceModelFactory.CreateExport())
            {
                using (var loader = _initializerProvider.CreateExport())
                {
                    device.Layout = factory.Value.Create(deviceInfo.ModelNo, deviceInfo.InterfaceNo, deviceInfo.IsDanteInstalled);
                    // The layout must exist before Parse, which receives all of the layout's
                    // entities for this model and interface.
                    loader.Value.Parse(deviceInfo.ModelNo, deviceInfo.InterfaceNo, device.Layout.AllEntities);
                }
            }

            // The loader is called once per Build, after the mock device is fully set up.
            IDriveModuleLibraryPreset preset = presetLoader();
            // Anchors the module on the first input channel, so the layout needs at least one
            // input channel.
            var driveModule = new DriveModule(device, device.Layout.InputChannels[0]);
            // ToList takes a snapshot first, so removing outputs does not change the collection
            // being enumerated.
            driveModule.Outputs.ToList().ForEach(driveModule.Remove);
            // Keeps the lowest-numbered output DSPs, one per preset output channel; for example, 8
            // DSPs and a 4-channel preset keep channels 1 to 4 in sort order. If the preset has
            // more channels than the device, only the available DSPs are added.
            var outputs = device.Layout.OutputDsps
                .OrderBy(i => i.ChannelNo)
                .Take(preset.OutputChannels.Count)
                .ToList();

            outputs.ForEach(i => driveModule.Add(i));
            // The model number is cast straight to the enum; if no policy lists this model, First
            // throws InvalidOperationException.
            var supportedModel = (SupportedModelTypes)deviceInfo.ModelNo;
            using (var metadataProvider = _devicePresetMetadataProvider.CreateExport())
            {
                using (var presetFactory = _devicePresetFactory.CreateExport())
                {
                    using (var policy = _presetPolicies.First(i => i.Metadata.SupportedModels.Contains(supportedModel)).CreateExport())
                    {
                        var metadata = metadataProvider.Value.Fetch(deviceInfo.ModelNo, deviceInfo.InterfaceNo);
                        // Apply changes driveModule, so it must run before CreateDevicePreset,
                        // which reads the module together with the fetched metadata.
                        policy.Value.Apply(preset, driveModule, isForDeviceMemory);
                        return presetFactory.Value.CreateDevicePreset(driveModule, metadata, deviceInfo);
                    }
                }
            }
        }
    }
}
