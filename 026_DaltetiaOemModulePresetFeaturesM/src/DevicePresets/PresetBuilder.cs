/*
 * Builds the byte image of a library preset for a given device model. It makes a mock device with
 * the model's layout and a drive module on the first input channel. It then rebuilds the module's
 * outputs to match the preset's output count, lets the model's policy apply the preset, and
 * serialises the module through the preset factory. Every dependency is a MEF export factory, so
 * each export is created for one step and disposed afterward.
 */
using Daltetia.Data;
using Daltetia.Host.Infrastructure;
using Daltetia.Host.Infrastructure.IoC;
using Daltetia.Host.Infrastructure.Policies;
using Daltetia.IO;
using Daltetia.ModuleConfig;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Daltetia.Diagnostics;

namespace Daltetia.OemModulePreset.Features.Module.DevicePresets
{
    /// <summary>
    /// NonShared gives each importer its own builder. Build keeps no state between calls.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IPresetBuilder))]
    internal sealed class PresetBuilder : IPresetBuilder
    {
        private readonly IEnumerable<ExportFactory<IDriveModulePresetPolicy, IPresetPolicyFeatureMetadata>> _presetPolicies;
        private readonly ExportFactory<IDevicePresetFactory> _devicePresetFactory;
        private readonly ExportFactory<IDeviceModelFactory> _deviceModelFactory;
        private readonly ExportFactory<IDevicePresetParseMetadataProvider> _devicePresetMetadataProvider;
        private readonly ExportFactory<IInitialiseDeviceEntityProvider> _initializerProvider;

        [ImportingConstructor]
        public PresetBuilder([ImportMany] IEnumerable<ExportFactory<IDriveModulePresetPolicy, IPresetPolicyFeatureMetadata>> presetPolicies, ExportFactory<IDevicePresetFactory> devicePresetFactory, ExportFactory<IDeviceModelFactory> deviceModelFactory, ExportFactory<IDevicePresetParseMetadataProvider> devicePresetMetadataProvider, ExportFactory<IInitialiseDeviceEntityProvider> initializerProvider)
        {
            _presetPolicies = presetPolicies;
            _devicePresetFactory = devicePresetFactory;
            _deviceModelFactory = deviceModelFactory;
            _devicePresetMetadataProvider = devicePresetMetadataProvider;
            _initializerProvider = initializerProvider;
        }

        public byte[] Build(IDeviceInfo deviceInfo, Func<IDriveModuleLibraryPreset> presetLoader,  bool isForDeviceMemory)
        {
            // The layout is built on a MockDevice instead of a connected device, so no device is
            // needed.
            var device = new MockDevice();

            IDeviceModelLayout layout;
            IDriveModuleLibraryPreset selectedPreset;

            using (var factory = _deviceModelFactory.CreateExport())
            using (var initializer = _initializerProvider.CreateExport())
            {
                // The layout is created and then parsed by the initializer while both exports are
                // alive. Both are disposed before the preset is loaded.
                layout = factory.Value.Create(deviceInfo.ModelNo, deviceInfo.InterfaceNo, deviceInfo.IsDanteInstalled);
                initializer.Value.Parse(deviceInfo.ModelNo, deviceInfo.InterfaceNo, layout.AllEntities);
            }

            // The loader runs only after the layout is ready, and its OutputChannels count decides
            // how many outputs the module gets.
            selectedPreset = presetLoader();

            device.Layout = layout;

            var module = new DriveModule(device, device.Layout.InputChannels[0]);

            //This is necessary to create an ouput model enumeration that matches the number of channels required.
            module.Outputs.ToList().ForEach(module.Remove);

            // Takes the lowest-numbered output DSPs, one per preset output. If the layout has DSPs
            // 3, 1, 4, 2 and the preset has two outputs, channels 1 and 2 are added. If the layout
            // has fewer DSPs than the preset has outputs, only the available ones are added.
            var outputDsps = device.Layout.OutputDsps
                .OrderBy(i => i.ChannelNo)
                .Take(selectedPreset.OutputChannels.Count)
                .ToList();

            outputDsps.ForEach(i => module.Add(i));
            
            // The model number is cast straight to the enum, so the cast itself does not check the
            // value.
            var supportedModel = (SupportedModelTypes)deviceInfo.ModelNo;
            DevicePresetParseMetadata metadata;
            using (var metadataProvider = _devicePresetMetadataProvider.CreateExport())
            using (var builder = _devicePresetFactory.CreateExport())
            using (var policy = _presetPolicies.First(i => i.Metadata.SupportedModels.Contains(supportedModel)).CreateExport())
            {
                metadata = metadataProvider.Value.Fetch(deviceInfo.ModelNo, deviceInfo.InterfaceNo);
                policy.Value.Apply(selectedPreset, module, isForDeviceMemory);
                // The result is returned from inside the using block, so all three exports are
                // disposed only after CreateDevicePreset finishes.
                return builder.Value.CreateDevicePreset(module, metadata, deviceInfo);
            }
        }
    }
}
